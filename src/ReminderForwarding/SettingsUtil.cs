/*
 * Stores add-in preferences as string values in the add-in's own key under
 * HKEY_CURRENT_USER\Software. setUserPreference creates any missing key levels and shows a message
 * box on failure. getUserPreference never throws: it returns the trimmed value, or "" when the key
 * or value is missing or unreadable.
 */
using System;
using Microsoft.Win32;
using System.Windows.Forms;

namespace ReminderForwarding
{
    /// <summary>
    /// Summary description for SettingsUtil.
    /// </summary>
    public class SettingsUtil
    {
        public static string m_appName = "Reminder Forwarding";
        public static string m_errorPrefix = "An error has occurred: ";

        public SettingsUtil()
        {
        }

        public static void setUserPreference(string preferenceName, string val)
        {
            try
            {
                RegistryKey k = Registry.CurrentUser;
                RegistryKey k2 = k.OpenSubKey("Software", true);
                RegistryKey k3 = k2.OpenSubKey("ObviVex", true);
                // Missing key levels are created, so the first write also creates the key whose
                // presence marks settings as existing.
                if (k3 == null)
                {
                    k3 = k2.CreateSubKey("ObviVex");
                }

                RegistryKey k4 = k3.OpenSubKey("ReminderForwardingForOutlook", true);
                if (k4 == null)
                {
                    k4 = k3.CreateSubKey("ReminderForwardingForOutlook");
                }

                // Stored as a string value; callers parse numbers and booleans themselves.
                k4.SetValue(preferenceName, val);
                k4.Close();
                k3.Close();
                k2.Close();
            }
            catch (Exception x)
            {
                System.Windows.Forms.MessageBox.Show(m_errorPrefix + x.ToString(), m_appName);
            }
        }

        public static string getUserPreference(string userPreference)
        {
            string valReturn = "";
            RegistryKey foundKey;
            RegistryKey k = Registry.CurrentUser;
            try
            {
                // Registry key names are case-insensitive, so this opens the same key
                // setUserPreference writes, here read-only.
                foundKey = k.OpenSubKey(@"SOFTWARE\ObviVex\ReminderForwardingForOutlook");
                // A missing key makes foundKey null and a non-string value fails the cast; both
                // throw and end in the empty-string fallback.
                valReturn = (string)foundKey.GetValue(userPreference, "");
                foundKey.Close();
            }
            catch
            {
                valReturn = "";
            }
            return valReturn.Trim();
        }
    }
}
