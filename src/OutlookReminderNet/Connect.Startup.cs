using System;
using System.Collections;
using System.Reflection;
using Outlook = Microsoft.Office.Interop.Outlook;
using Office = Microsoft.Office.Core;
using ReminderForwarding;

namespace OutlookReminderNet
{
    /// <summary>
    ///   The add-in's start: what it creates and hooks when the client loads it.
    /// </summary>
    public partial class Connect
    {
        /// <summary>
        ///   Implements the OnConnection method of the IDTExtensibility2 interface.
        ///   Receives notification that the Add-in is being loaded.
        /// </summary>
        /// <remarks>
        /// Loaded after the client has started, the add-in goes on to OnStartupComplete itself.
        /// </remarks>
        public void OnConnection(object application, Extensibility.ext_ConnectMode connectMode, object addInInst, ref System.Array custom)
        {
            try
            {
                m_applicationObject = (Outlook.Application)application;
                addInInstance = addInInst;

                components = new System.ComponentModel.Container();
                timer1 = new System.Windows.Forms.Timer(components);
                timer1.Tick += new System.EventHandler(timer1_Tick);

                m_alertedAppointmentList = new Hashtable();
                m_alertedAppointmentByTime = new Hashtable();

                m_userLicense = new UserLicense();
                m_lfile = new SKCLNET.LFile();
                m_lfile.StatusChanged += new SKCLNET.StatusChangedEventHandler(m_lfile_StatusChanged);
                m_lfile.Error += new SKCLNET.ErrorEventHandler(m_lfile_Error);

                m_applicationObject.Reminder += new Outlook.ApplicationEvents_11_ReminderEventHandler(m_applicationObject_Reminder);
                m_reminders = m_applicationObject.Reminders;
                m_reminders.Snooze += new Outlook.ReminderCollectionEvents_SnoozeEventHandler(m_reminders_Snooze);
                m_reminders.ReminderChange += new Outlook.ReminderCollectionEvents_ReminderChangeEventHandler(m_reminders_ReminderChange);
                m_reminders.ReminderRemove += new Outlook.ReminderCollectionEvents_ReminderRemoveEventHandler(m_reminders_ReminderRemove);

                if (connectMode != Extensibility.ext_ConnectMode.ext_cm_Startup)
                {
                    OnStartupComplete(ref custom);
                }
            }
            catch (Exception x)
            {
                string msg = "An error has occurred in OnConnection: " + x.ToString();
                System.Windows.Forms.MessageBox.Show(msg, m_appName);
            }
        }

        /// <summary>
        ///   Implements the OnStartupComplete method of the IDTExtensibility2 interface.
        ///   Receives notification that the host application has completed loading.
        /// </summary>
        /// <remarks>
        /// Adds the button that OnBeginShutdown finds by its caption, then reads the license before the
        /// settings: EnforceLicense turns forwarding off and InitializeUserSettings decides it again.
        /// </remarks>
        public void OnStartupComplete(ref System.Array custom)
        {
            try
            {
                Office.CommandBars commandBars = m_applicationObject.ActiveExplorer().CommandBars;
                btnPreferences = (Office.CommandBarButton)commandBars["Standard"].Controls.Add(Office.MsoControlType.msoControlButton,
                    Missing.Value, Missing.Value, Missing.Value, true);
                btnPreferences.Caption = "ReminderForwarding";
                btnPreferences.Click += new Office._CommandBarButtonEvents_ClickEventHandler(btnPreferences_Click);

                GetLicenseInfo();
                EnforceLicense();
                InitializeUserSettings();
            }
            catch (Exception x)
            {
                string msg = "An error has occurred in OnStartupComplete: " + x.ToString();
                System.Windows.Forms.MessageBox.Show(msg, m_appName);
            }
        }
    }
}
