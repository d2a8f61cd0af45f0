using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Extensibility;
using Microsoft.Win32;
using OutlookReminderNet;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ReminderForwarding.Tests
{
    /// <summary>
    /// Plays the mail client's part as the example does, with the stand-in client. Each dialog and
    /// message box that the add-in opens is recorded, handed to Answer, and closed if still open.
    /// The settings key is put back as it was found.
    /// </summary>
    sealed class Host : IDisposable
    {
        const string SettingsKey = @"Software\ObviVex\ReminderForwardingForOutlook";
        public static readonly string Folder = Path.GetDirectoryName(typeof(Connect).Assembly.Location);
        public static readonly string LicenseFile = Path.Combine(Folder, "ReminderForwarding.ini");

        public readonly Outlook.Application Client = new Outlook.Application();
        public readonly List<string> Dialogs = new List<string>();
        public Action<Form> Answer;
        readonly Connect m_addIn = new Connect();
        readonly System.Windows.Forms.Timer m_watcher = new System.Windows.Forms.Timer();
        readonly HashSet<Form> m_seen = new HashSet<Form>();
        readonly Dictionary<string, string> m_foundSettings = Settings();
        Array m_custom = new object[0];
        bool m_connected;

        /// <summary>With no address, the settings key is missing: a first run.</summary>
        public Host(string address = null, string expirationTime = "1")
        {
            Registry.CurrentUser.DeleteSubKeyTree(SettingsKey, false);
            if (address != null)
            {
                SettingsUtil.setUserPreference("enabled", "true");
                SettingsUtil.setUserPreference("expiration_time", expirationTime);
                SettingsUtil.setUserPreference("notification_address", address);
                SettingsUtil.setUserPreference("debug", "false");
            }
            m_watcher.Interval = 100;
            m_watcher.Tick += delegate { Watch(); };
            m_watcher.Start();
        }

        public static Dictionary<string, string> Settings()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SettingsKey))
            {
                if (key == null)
                {
                    return null;
                }
                Dictionary<string, string> values = new Dictionary<string, string>();
                foreach (string name in key.GetValueNames())
                {
                    values[name] = (string)key.GetValue(name);
                }
                return values;
            }
        }

        public static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        public void Start()
        {
            m_connected = true;
            m_addIn.OnConnection(Client, ext_ConnectMode.ext_cm_Startup, m_addIn, ref m_custom);
            m_addIn.OnStartupComplete(ref m_custom);
        }

        public void Disconnect(ext_DisconnectMode mode)
        {
            m_addIn.OnDisconnection(mode, ref m_custom);
            m_connected = false;
        }

        /// <summary>Lets the reminder of a new item with this subject come due.</summary>
        public Outlook.Reminder Fire(Outlook.OlItemType type, string subject)
        {
            Outlook.ItemBase item = (Outlook.ItemBase)Client.CreateItem(type);
            item.Subject = subject;
            item.Save();
            return Client.ReminderDue(item);
        }

        public void ClickAddInButton()
        {
            ((Microsoft.Office.Core.CommandBarButton)Client.ActiveExplorer().CommandBars["Standard"].Controls["ReminderForwarding"]).Execute();
        }

        /// <summary>Runs the client's message loop until the condition holds or the time is up.</summary>
        public bool WaitFor(Func<bool> condition, double seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return condition();
        }

        public void Dispose()
        {
            if (m_connected)
            {
                m_addIn.OnBeginShutdown(ref m_custom);
                Disconnect(ext_DisconnectMode.ext_dm_HostShutdown);
            }
            m_watcher.Dispose();
            Client.ActiveExplorer().Dispose();
            Registry.CurrentUser.DeleteSubKeyTree(SettingsKey, false);
            if (m_foundSettings != null)
            {
                foreach (KeyValuePair<string, string> setting in m_foundSettings)
                {
                    SettingsUtil.setUserPreference(setting.Key, setting.Value);
                }
            }
        }

        void Watch()
        {
            foreach (Form form in new ArrayList(Application.OpenForms))
            {
                if (form is Outlook.Explorer || !m_seen.Add(form))
                {
                    continue;
                }
                Dialogs.Add(Describe(form));
                // Answered from a timer of its own: the watcher does not tick again while its own Tick
                // runs, and an answer may open another dialog that must be watched.
                System.Windows.Forms.Timer answer = new System.Windows.Forms.Timer();
                answer.Interval = 1;
                answer.Tick += delegate
                {
                    answer.Dispose();
                    if (Answer != null)
                    {
                        Answer(form);
                    }
                    if (form.Visible && form.DialogResult == DialogResult.None)
                    {
                        form.Close();
                    }
                };
                answer.Start();
            }
        }

        /// <summary>The texts of a form and its controls; a message box's text is read from the runtime's form.</summary>
        static string Describe(Control control)
        {
            string text = control.Text;
            FieldInfo message = control.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            if (message != null)
            {
                text += " " + message.GetValue(control);
            }
            foreach (Control child in control.Controls)
            {
                text += " " + Describe(child);
            }
            return text;
        }
    }
}
