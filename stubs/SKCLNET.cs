// Stand-in for SKCLNET, the licence library: LFile keeps a trial licence in an INI file beside the add-in.
// Setting LFName (always last) opens the file, or, with EZTrial set, creates it and starts a trial of TrialDays
// there. Every write signs the file's values with LFPassword: a file whose signature does not match what it holds
// (written or changed by hand) is an expired demo. Only ExpireMode "N" with a copy-protection entry for this
// machine, both written through this class, makes a licence that is not a demo.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace SKCLNET
{
    public enum SKLFTYPES
    {
        LFT_INI
    }

    public enum SKLFOPENFLAGS
    {
        LFOF_RW
    }

    public enum SKGETVARCHAR
    {
        VN_SWKEY
    }

    public delegate void StatusChangedEventHandler(bool startup);
    public delegate void ErrorEventHandler();

    public class LFile : IDisposable
    {
        public const int TrialDays = 30;
        private const string DateFormat = "yyyy-MM-dd";

        private string m_name;
        private SortedDictionary<string, string> m_values;

        public LFile()
        {
            Enabled = true;
        }

        public event StatusChangedEventHandler StatusChanged;
        public event ErrorEventHandler Error;

        public int CPAlgorithm { get; set; }
        public int CPTolerance { get; set; }
        public SKLFTYPES LFType { get; set; }
        public int TCRegKey2Seed { get; set; }
        public int TCSeed { get; set; }
        public SKLFOPENFLAGS LFOpenFlags { get; set; }
        public bool EZTrial { get; set; }
        public string LFPassword { get; set; }

        /// <summary>While false, no StatusChanged is raised.</summary>
        public bool Enabled { get; set; }

        public string LFName
        {
            get { return m_name; }
            set
            {
                m_name = value;
                Open(true);
            }
        }

        public bool IsLFOpen
        {
            get { return m_values != null; }
        }

        public bool IsDemo
        {
            get { return !(IsSigned && Read("ExpireMode") == "N" && Read("CP") == Environment.MachineName); }
        }

        public int DaysLeft
        {
            get
            {
                if (!IsSigned)
                {
                    return 0;
                }
                DateTime start = DateTime.ParseExact(Read("TrialStart"), DateFormat, CultureInfo.InvariantCulture);
                return Math.Max(0, (start.AddDays(TrialDays) - DateTime.Today).Days);
            }
        }

        public bool IsExpired
        {
            get { return IsDemo && DaysLeft == 0; }
        }

        public string ExpireMode
        {
            get { return Read("ExpireMode"); }
            set { Write("ExpireMode", value); }
        }

        /// <summary>Binds the licence to this machine.</summary>
        public void CPAdd(int count, int flags)
        {
            Write("CP", Environment.MachineName);
        }

        public void SetVarChar(SKGETVARCHAR variable, string value)
        {
            Write(variable.ToString(), value);
        }

        public void ForceStatusChanged()
        {
            OnStatusChanged(false);
        }

        public void ReOpen()
        {
            Open(false);
        }

        public void Dispose()
        {
            m_values = null;
        }

        private void Open(bool startup)
        {
            m_values = null;
            try
            {
                SortedDictionary<string, string> values = new SortedDictionary<string, string>();
                if (File.Exists(m_name))
                {
                    foreach (string line in File.ReadAllLines(m_name))
                    {
                        int equals = line.IndexOf('=');
                        if (equals > 0)
                        {
                            values[line.Substring(0, equals)] = line.Substring(equals + 1);
                        }
                    }
                    DateTime.ParseExact(values["TrialStart"], DateFormat, CultureInfo.InvariantCulture);
                    m_values = values;
                }
                else if (EZTrial)
                {
                    m_values = values;
                    Write("ExpireMode", "D");
                    Write("TrialStart", DateTime.Today.ToString(DateFormat, CultureInfo.InvariantCulture));
                }
                else
                {
                    throw new FileNotFoundException("No licence file", m_name);
                }
            }
            catch (Exception)
            {
                m_values = null;
                if (Error != null)
                {
                    Error();
                }
                return;
            }
            OnStatusChanged(startup);
        }

        private void OnStatusChanged(bool startup)
        {
            if (Enabled && StatusChanged != null)
            {
                StatusChanged(startup);
            }
        }

        private string Read(string name)
        {
            string value;
            return m_values.TryGetValue(name, out value) ? value : "";
        }

        private void Write(string name, string value)
        {
            m_values[name] = value;
            m_values["Check"] = Signature();
            StringBuilder file = new StringBuilder("[License]" + Environment.NewLine);
            foreach (KeyValuePair<string, string> pair in m_values)
            {
                file.Append(pair.Key + "=" + pair.Value + Environment.NewLine);
            }
            File.WriteAllText(m_name, file.ToString());
        }

        private bool IsSigned
        {
            get { return Read("Check") == Signature(); }
        }

        private string Signature()
        {
            StringBuilder text = new StringBuilder();
            foreach (KeyValuePair<string, string> pair in m_values)
            {
                if (pair.Key != "Check")
                {
                    text.Append(pair.Key + "=" + pair.Value + "\n");
                }
            }
            using (HMACSHA256 mac = new HMACSHA256(Encoding.UTF8.GetBytes(LFPassword)))
            {
                return Convert.ToBase64String(mac.ComputeHash(Encoding.UTF8.GetBytes(text.ToString())));
            }
        }
    }
}
