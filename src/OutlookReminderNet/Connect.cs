/*
 * Forwards Outlook appointment and task reminders by mail when nobody reacts to them within a set
 * number of seconds. The reminder handler wraps each fired item in an AlertMessage and queues it
 * in two static Hashtables keyed by EntryID: one holds the message and one the time it was first
 * queued. A one-second WinForms timer runs CheckForStaleMessages, which mails each entry older
 * than m_timeOut through SendReminder and then removes it. Snoozing, changing or removing a
 * reminder, and changing or opening the last fired items count as user activity and call
 * ClearPendingAlerts, which empties both tables. Preferences come from the registry through
 * SettingsUtil, and the license status that m_lfile_StatusChanged writes into m_userLicense can
 * switch forwarding off.
 */
using System;
using System.Collections;
using Extensibility;
using System.Runtime.InteropServices;
using Outlook = Microsoft.Office.Interop.Outlook;
using Office = Microsoft.Office.Core;
using Microsoft.Office.Core;
using System.Reflection;
using SKCLNET;
using System.IO;
using Microsoft.Win32;
using System.Windows.Forms;
using System.ComponentModel;
using System.Resources;
using System.Drawing;
using System.Threading;
using Redemption;
using ReminderForwarding;

namespace OutlookReminderNet
{
    /// <summary>
    ///   The object for implementing an Add-in.
    /// </summary>
    [GuidAttribute("32141CAF-0FC0-4A1F-906F-A7DE57F57D12"), ProgId("OutlookReminderNet.Connect")]
    
    public partial class Connect : Object, Extensibility.IDTExtensibility2
    {
        /// <summary>
        /// Title for every message box this class shows.
        /// </summary>
        public static String m_appName = "Reminder Forwarding";
        /// <summary>
        /// Master switch read by the reminder handler and the timer tick; while it is false no
        /// reminder is queued and nothing is forwarded. It follows the "enabled" preference, and
        /// EnforceLicense and InitializeUserSettings also force it to false for non-retail or
        /// expired-trial licenses.
        /// </summary>
        public static bool m_enable = true;
        /// <summary>
        /// When true, errors and progress notes are appended to the log through TraceWrite;
        /// InitializeUserSettings takes it from the "debug" preference.
        /// </summary>
        private static bool m_debug = false;
        /// <summary>
        /// Log file path, set to debug.txt beside the add-in assembly at the end of
        /// InitializeUserSettings; TraceWrite appends to it.
        /// </summary>
        private static string m_debugPath = null;
        /// <summary>
        /// Password handed to the license file object and to the license and preference dialogs.
        /// </summary>
        private const string LFP = "LICENSE_FILE_PASSWORD";

        /// <summary>
        /// Re-entrancy guard that timer1_Tick holds for the duration of one CheckForStaleMessages
        /// run.
        /// </summary>
        bool m_checkingForStaleMessages = false;
        /// <summary>
        /// Drives CheckForStaleMessages; InitializeUserSettings sets it to fire every 1000 ms, and
        /// OnDisconnection turns it off before anything else.
        /// </summary>
        private System.Windows.Forms.Timer timer1;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Recipient of forwarded reminders, reloaded from the "notification_address" preference
        /// whenever settings change; SendReminder sends nothing unless it is longer than two
        /// characters.
        /// </summary>
        string m_notificationAddress = null;

        /// <summary>
        /// Command bar button whose face SetButtonDisplayStatus swaps between the enabled and
        /// disabled icons, and whose click opens the preferences dialog.
        /// </summary>
        private Office.CommandBarButton btnPreferences;

        /// <summary>
        /// Full path of ReminderForwarding.ini next to the add-in assembly, set by GetLicenseInfo
        /// and handed to the license dialogs.
        /// </summary>
        private string m_licenseFileName = null;
        /// <summary>
        /// License file object configured by GetLicenseInfo, passed by reference to the license and
        /// preference dialogs, and disposed in OnDisconnection.
        /// </summary>
        private SKCLNET.LFile m_lfile = null;
        /// <summary>
        /// Seconds a queued alert waits before CheckForStaleMessages forwards it; it stays 60 until
        /// GetExpirationTime reads the preference.
        /// </summary>
        private int m_timeOut = 60;


        /// <summary>
        /// Holds the status that m_lfile_StatusChanged derives from the license file;
        /// EnforceLicense, timer1_Tick and InitializeUserSettings read it.
        /// </summary>
        private UserLicense m_userLicense = null;

        /// <summary>
        /// Outlook application used to create mail items and find the active explorer; it is
        /// static, like the shared fields below, so the static event handlers can reach it.
        /// </summary>
        public static Outlook.Application m_applicationObject;
        public static Outlook.Reminders m_reminders = null;
        public static Outlook.RemindersClass m_remindersClass = null;
        /// <summary>
        /// Last appointment and task whose reminder fired; their PropertyChange and Open handlers
        /// clear pending alerts, and OnDisconnection releases them with Marshal.ReleaseComObject.
        /// </summary>
        private static Outlook.AppointmentItemClass m_lastAppointmentFired = null;
        private static Outlook.TaskItemClass m_lastTaskFired = null;
        /// <summary>
        /// Queue of fired reminders, mapping EntryID to AlertMessage. It is kept in step with
        /// m_alertedAppointmentByTime, which maps the same EntryID to the DateTime it was first
        /// queued; the two are filled, emptied and cleared together.
        /// </summary>
        public static System.Collections.Hashtable m_alertedAppointmentList = null;
        public static System.Collections.Hashtable m_alertedAppointmentByTime = null;
        public static object addInInstance = null;
        
        public Connect()
        {
        }

        /// <summary>
        /// Called when a reminder is fired
        /// </summary>
        /// <param name="item"></param>
        public static void m_applicationObject_Reminder(Object item)
        {
            // Only appointment and task items produce an AlertMessage; any other item leaves
            // alertMessage null, and nothing is queued.
            Outlook.AppointmentItem appointmentItem = null;
            Outlook.TaskItem taskItem = null;

            try
            {
                if (m_enable)
                {
                    AlertMessage alertMessage = null;

                    //Appointment reminder
                    appointmentItem = item as Outlook.AppointmentItem;

                    bool isAppointment = (null != appointmentItem);
                    bool isTask = false;

                    // The task cast is tried only when the item is not an appointment.
                    if (!isAppointment)
                    {
                        //Task Reminder
                        taskItem = item as Outlook.TaskItem;
                        isTask = (null != taskItem);
                    }

                    //Create Alert Message
                    if (isAppointment)
                    {
                        alertMessage = new AlertMessage(appointmentItem);
                    }
                    else if (isTask)
                    {
                        alertMessage = new AlertMessage(taskItem);
                    }
                    
                    //Store message by EntryID - don't forward a message twice
                    if (alertMessage != null)
                    {
                        // The first firing of an EntryID wins: if the same item fires again before
                        // it is forwarded, both its stored message and its queued time stay
                        // unchanged, so the wait is measured from the first firing.
                        if (!m_alertedAppointmentList.ContainsKey(alertMessage.EntryID))
                        {
                            m_alertedAppointmentList.Add(alertMessage.EntryID, alertMessage);
                        }
                        //Store time so we know when to clear alert message.
                        if (!m_alertedAppointmentByTime.ContainsKey(alertMessage.EntryID))
                        {
                            // The forwarding delay counts from this timestamp; for example, an
                            // item queued at 10:00:00 with a 60 s timeout is mailed on the first
                            // tick after 10:01:00.
                            m_alertedAppointmentByTime.Add(alertMessage.EntryID, DateTime.Now);
                        }
                    }
                }
            }
            catch (Exception x)
            {
                // Failures are shown to the user and, in debug mode, also appended to the log.
                string msg = "An error has occurred in _Reminder: " + x.ToString();
                System.Windows.Forms.MessageBox.Show(msg, m_appName);
                if (m_debug)
                {
                    TraceWrite(msg);
                }
            }
            finally
            {
                // Only the local references are dropped here; the COM items themselves are not
                // released.
                appointmentItem = null;
                taskItem = null;
            }
        }
        /// <summary>
        ///   Implements the OnDisconnection method of the IDTExtensibility2 interface.
        ///   Receives notification that the Add-in is being unloaded.
        /// </summary>
        /// <param term='disconnectMode'>Describes how the Add-in is being unloaded.</param>
        /// <param term='custom'>Array of parameters that are host application specific.</param>
        /// <seealso class='IDTExtensibility2' />
        public void OnDisconnection(Extensibility.ext_DisconnectMode disconnectMode, ref System.Array custom)
        {
            // Teardown order matters: the timer stops first, so no tick runs CheckForStaleMessages
            // against tables that are about to become null.
            try
            {
                timer1.Enabled = false;

                // On host shutdown the button removal is skipped; for every other disconnect mode,
                // OnBeginShutdown deletes the toolbar button.
                if (disconnectMode != Extensibility.ext_DisconnectMode.ext_dm_HostShutdown)
                    OnBeginShutdown(ref custom);

                m_userLicense = null;

                if (m_lfile != null)
                {
                    m_lfile.Dispose();
                }
                m_lfile = null;

                // Each COM reference is released only if it is set, then nulled, so a repeated
                // disconnect finds nothing left to release.
                if (m_reminders != null)
                {
                    Marshal.ReleaseComObject(m_reminders);
                }
                m_reminders = null;

                if (m_remindersClass != null)
                {
                    Marshal.ReleaseComObject(m_remindersClass);
                }
                m_remindersClass = null;

                if (m_lastAppointmentFired != null)
                {
                    Marshal.ReleaseComObject(m_lastAppointmentFired);
                }
                m_lastAppointmentFired = null;

                if (m_lastTaskFired != null)
                {
                    Marshal.ReleaseComObject(m_lastTaskFired);
                }
                m_lastTaskFired = null;

                m_alertedAppointmentList = null;
                m_alertedAppointmentByTime = null;

                m_applicationObject = null;

                // Forcing a collection and then waiting for finalizers lets any remaining runtime
                // callable wrappers release their Outlook objects before the add-in unloads.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            catch (Exception e)
            {
                string msg = "An error has occurred in OnDisconnect: " + e.ToString();
                System.Windows.Forms.MessageBox.Show(msg, m_appName);
            }
        }

        /// <summary>
        ///		Implements the OnAddInsUpdate method of the IDTExtensibility2 interface.
        /// </summary>
        /// <param name="custom">
        ///    Array of parameters that are host application specific.
        /// </param>
        /// <seealso class="IDTExtensibility2"/>
        public void OnAddInsUpdate(ref System.Array custom)
        {

        }


        /// <summary>
        /// Applies the license status. An expired trial shows the disabled icon, and any status
        /// other than RetailProduct, whether a valid or an expired trial, turns forwarding off and
        /// opens the license dialog modally. The license file and UserLicense are passed by
        /// reference so the dialog can update them, and m_enable stays false in this method after
        /// the dialog closes.
        /// </summary>
        private void EnforceLicense()
        {
            if (m_userLicense.Status == UserLicense.LicenseStatus.ExpiredTrial)
            {
                SetButtonDisplayStatus(false);
            }

            //Pop Up the licensing instructions - 2 conditions: trial or expired trial
            if (m_userLicense.Status !=
                UserLicense.LicenseStatus.RetailProduct)
            {
                m_enable = false;
                UserLicenseInfo u = new UserLicenseInfo(m_userLicense.DaysLeftString, ref m_lfile, ref m_userLicense, m_licenseFileName, LFP);
                u.ShowDialog();
                u.Dispose();
                u = null;
            }
        }

        /// <summary>
        /// Points m_lfile at ReminderForwarding.ini beside the add-in assembly and configures it.
        /// m_lfile must already exist; otherwise the exception handler shows the same error text.
        /// Failing to open the file only shows that message and leaves m_userLicense untouched.
        /// </summary>
        private void GetLicenseInfo()
        {
            String errMessage = "System is unable to obtain product license status.  This is a minor error." + Environment.NewLine +
                                "Please restart your computer to reset your license status." + Environment.NewLine +
                                "If this issue persists after you restart, please contact product support at: " + Environment.NewLine +
                                "http://www.obvivex.com" + Environment.NewLine +
                                "You will be assisted ASAP.  Thank you.";
            try
            {
                m_licenseFileName = (Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)) + @"\ReminderForwarding.ini";

                bool canUpdateFile = false;

                m_lfile.CPAlgorithm = 130;
                m_lfile.CPTolerance = 100;
                //how license file is stored
                m_lfile.LFType = SKLFTYPES.LFT_INI;
                //required for activation using eSellerate
                m_lfile.TCRegKey2Seed = 164;
                //required for activation using eSellerate
                m_lfile.TCSeed = 368;
                //Open License file read/write
                m_lfile.LFOpenFlags = SKLFOPENFLAGS.LFOF_RW;
                //Automatically start EZ-Trial if not already started
                m_lfile.EZTrial = true;
                //password to encrypt ini file
                m_lfile.LFPassword = LFP;

                //Required - always set last
                m_lfile.LFName = m_licenseFileName;

                //Return license status
                canUpdateFile = m_lfile.IsLFOpen;
                // IsLFOpen being false means the license file could not be opened read/write; the
                // user sees the error, but setup carries on.
                if (!canUpdateFile)
                {
                    MessageBox.Show(errMessage, m_appName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception)
            {
                MessageBox.Show(errMessage, m_appName);
            }
        }

        /// <summary>
        /// Maps the license file state onto m_userLicense. A demo that has not expired becomes
        /// ValidTrial, with its days left stored as both a number and text. An expired demo becomes
        /// ExpiredTrial with zero days. Anything else becomes RetailProduct, with the day fields
        /// left as they were.
        /// </summary>
        private void m_lfile_StatusChanged(bool startup)
        {
            if (m_lfile.IsDemo)
            {
                if (!m_lfile.IsExpired)
                {
                    m_userLicense.Status = UserLicense.LicenseStatus.ValidTrial;
                    m_userLicense.DaysLeftInt = m_lfile.DaysLeft;
                    m_userLicense.DaysLeftString = m_lfile.DaysLeft.ToString();
                }
                else
                {
                    m_userLicense.Status = UserLicense.LicenseStatus.ExpiredTrial;
                    m_userLicense.DaysLeftInt = 0;
                    m_userLicense.DaysLeftString = "0";
                }
            }
            else
            {
                m_userLicense.Status = UserLicense.LicenseStatus.RetailProduct;
            }
        }

        /// <summary>
        /// Loads preferences and starts the timer. With no registry key yet, the run is treated as
        /// first use: the welcome dialog appears, defaults are written (enabled, 60 s timeout,
        /// empty address, debug off), and the preferences dialog opens. Every run then re-reads
        /// debug and enabled, applies the expired-trial override, reloads the address and timeout,
        /// and starts the one-second timer.
        /// </summary>
        private void InitializeUserSettings()
        {

            try
            {
                // This check must come before the defaults, because setUserPreference creates the
                // key; once it exists, later runs skip this block.
                if (!hasUserPreferenceSettings())
                {
                    //Popup Welcome message
                    Welcome f = new Welcome();
                    f.ShowDialog();
                    f.Dispose();
                    f = null;

                    //Create necessary settings in registry...
                    SettingsUtil.setUserPreference("enabled", "true");
                    SettingsUtil.setUserPreference("expiration_time", "60");
                    SettingsUtil.setUserPreference("notification_address", "");
                    SettingsUtil.setUserPreference("debug", "false");
                    UserPreferences u = new UserPreferences(m_applicationObject, m_userLicense, ref m_lfile, m_licenseFileName, LFP);
                    u.ShowDialog();
                    u.Dispose();
                    u = null;

                    m_notificationAddress = SettingsUtil.getUserPreference("notification_address");
                    m_timeOut = GetExpirationTime();

                    string enabled = SettingsUtil.getUserPreference("enabled");
                    if (enabled.ToLower() == "true")
                    {
                        m_enable = true;
                    }
                    else
                    {
                        m_enable = false;
                        ClearPendingAlerts();
                    }
                    SetButtonDisplayStatus(m_enable);
                }

                String debugSetting = SettingsUtil.getUserPreference("debug");
                // Matching is case-insensitive; any value other than "true" or "false" leaves
                // m_debug as it was.
                switch (debugSetting.ToLower())
                {
                    case "true":
                        m_debug = true;
                        break;
                    case "false":
                        m_debug = false;
                        break;
                    default:
                        m_enable = false;
                        break;
                }

                String enableSetting = SettingsUtil.getUserPreference("enabled");
                // An empty or unreadable value, which getUserPreference returns as "", falls to
                // the default and keeps forwarding on; "false" also drops any queued alerts.
                switch (enableSetting.ToLower())
                {
                    case "true":
                        m_enable = true;
                        break;
                    case "false":
                        m_enable = false;
                        ClearPendingAlerts();
                        break;
                    default:
                        m_enable = true;
                        break;
                }
                // The icon follows the preference, before the license override below is applied.
                SetButtonDisplayStatus(m_enable);

                // An expired trial disables forwarding even when the preference says enabled; the
                // icon drawn above is not changed here.
                if (m_userLicense.Status == UserLicense.LicenseStatus.ExpiredTrial)
                {
                    m_enable = false;
                }

                m_notificationAddress = SettingsUtil.getUserPreference("notification_address");
                m_timeOut = GetExpirationTime();

                // With a 1000 ms interval, an alert is forwarded within about a second after its
                // timeout passes.
                timer1.Interval = 1000;
                timer1.Enabled = true;
                m_debugPath = (Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)) + @"\debug.txt";
            }
            catch (Exception e)
            {
                string msg = "An error has occurred in InitializeUserSettings: " + e.ToString();
                System.Windows.Forms.MessageBox.Show(msg, m_appName);
            }
        }


        /// <summary>
        /// Loads the "ReminderForwarding" or "disabled" icon from the ReminderForwarding.button
        /// resources, converts it to a bitmap, puts it on the clipboard and pastes it as the button
        /// face, replacing whatever the clipboard held. Failures are never shown to the user; they
        /// are only logged in debug mode.
        /// </summary>
        private void SetButtonDisplayStatus(bool enabled)
        {

            String iconName = "ReminderForwarding";
            if (!enabled)
            {
                iconName = "disabled";
            }

            try
            {
                //Get the  icon from the resources
                ResourceManager resourceManager = new ResourceManager("ReminderForwarding.button", this.GetType().Assembly);
                Icon icon = (Icon)resourceManager.GetObject(iconName);
                //Convert the icon into a bitmap
                Bitmap bitmap = icon.ToBitmap();
                //Put the bitmap on the clipboard
                Clipboard.SetDataObject(bitmap, true);
                //Replace the button with the clipboard
                btnPreferences.PasteFace();
            }
            catch (Exception e)
            {
                string msg = "An error has occurred in _Reminder: " + e.ToString();
                if (m_debug)
                {
                    TraceWrite(msg);
                }
            }
        }

        /// <summary>
        /// Appends one line (the current local time, four spaces, then the message), opening and
        /// closing the file on each call. If writing fails, for example while m_debugPath is still
        /// null, a message box reports it instead.
        /// </summary>
        public static void TraceWrite(String message)
        {
            try
            {
                StreamWriter logWriter = new StreamWriter(m_debugPath, true);
                logWriter.WriteLine(System.DateTime.Now.ToString() + "    " + message);
                logWriter.Flush();
                logWriter.Close();
                logWriter = null;
            }
            catch (Exception x)
            {
                string msg = "An error has occurred in TraceWrite: " + x.ToString();
                System.Windows.Forms.MessageBox.Show(msg, m_appName);
            }
        }

        /// <summary>
        ///     Implements the OnBeginShutdown method of the IDTExtensibility2 interface.
        ///     Receives notification that the host application is being unloaded.
        /// </summary>
        /// <param name="custom">Array of parameters that are host application specific.</param>
        /// <seealso class="IDTExtensibility2" />
        /// <remarks>
        /// This method is called when the host application is unload.
        /// It is only used with Extensibility.ext_DisconnectMode.ext_dm_UserClosed" and *not *with Extensibility.ext_DisconnectMode.ext_dm_HostShutdown.
        /// the user remove this Add-in.
        /// This is like attempting to clean up all the changes is being done in the OnConnectiion.  
        /// </remarks>
        public void OnBeginShutdown(ref System.Array custom)
        {
            if (m_debug)
            {
                TraceWrite("OnBeginShutdown Started.");
            }

            try
            {
                // Each lookup returns quietly when there is no application object, active explorer
                // or command bar collection, so in that case nothing is deleted.
                if (m_applicationObject == null)
                    return;

                Outlook.Explorer activeExplorer = m_applicationObject.ActiveExplorer();
                if (activeExplorer == null)
                    return;

                CommandBars commandBars = activeExplorer.CommandBars;
                if (commandBars == null)
                    return;

                // The control named "ReminderForwarding" on the "Standard" bar is deleted only if
                // it is found.
                CommandBarControl btn = commandBars["Standard"].Controls["ReminderForwarding"];
                if (btn != null)
                {
                    btn.Delete(System.Reflection.Missing.Value);
                }
            }
            catch (Exception x)
            {
                string msg = "An error has occurred in OnBeginShutdown: " + x.ToString();
                System.Windows.Forms.MessageBox.Show(msg, m_appName);
                if (m_debug)
                {
                    TraceWrite(msg);
                }
            }
        }

        /// <summary>
        /// Opens the preferences dialog modally, then reloads the address, timeout and enabled flag
        /// from the registry the dialog writes. Turning forwarding off clears queued alerts so they
        /// are not mailed later, and the button icon is updated either way.
        /// </summary>
        private void btnPreferences_Click(CommandBarButton Ctrl, ref bool CancelDefault)
        {
            try
            {
                UserPreferences u = new UserPreferences(m_applicationObject, m_userLicense, ref m_lfile, m_licenseFileName, LFP);
                u.ShowDialog();
                u.Dispose();
                u = null;

                m_notificationAddress = SettingsUtil.getUserPreference("notification_address");
                m_timeOut = GetExpirationTime();

                string enabled = SettingsUtil.getUserPreference("enabled");
                if (enabled.ToLower() == "true")
                {
                    m_enable = true;
                }
                else
                {
                    m_enable = false;
                    ClearPendingAlerts();
                }
                SetButtonDisplayStatus(m_enable);
            }
            catch (Exception x)
            {
                string msg = "An error has occurred in ButtonClick: " + x.ToString();
                System.Windows.Forms.MessageBox.Show(msg, m_appName);
                if (m_debug)
                {
                    TraceWrite(msg);
                }
            }
        }

        /// <summary>
        /// Sends one mail with the given subject and body to m_notificationAddress. The item is
        /// created and saved through Outlook, sent through Redemption's SafeMailItem and delivered
        /// with MAPIUtils.DeliverNow; then the command bar control with id 7095 is executed if it
        /// is found. The finally block releases the COM objects it created, including the
        /// Redemption objects made before the address check.
        /// </summary>
        private void SendReminder(String subject, String body)
        {
            SafeMailItem safeMessage = new SafeMailItemClass();
            MAPIUtils mapiUtilsObj = new MAPIUtilsClass();
            Office.CommandBarButton oBtn = null;
            Outlook.MailItem oMsg = null;
            try
            {
                if (m_debug)
                {
                    TraceWrite("Send Reminder. Subject:" + subject);
                }
                // Addresses of two characters or fewer, including the empty default, skip sending
                // entirely; "ab", for example, is ignored.
                if (m_notificationAddress.Length > 2)
                {
                    oMsg = (Outlook.MailItem)m_applicationObject.CreateItem(Outlook.OlItemType.olMailItem);
                    oMsg.Subject = subject;
                    oMsg.To = m_notificationAddress;
                    oMsg.Body = body;
                    oMsg.Save();

                    //Send message using Redemption
                    safeMessage.Item = oMsg;
                    safeMessage.Send();
                    mapiUtilsObj.DeliverNow(0, 0);
                    mapiUtilsObj.Cleanup();

                    //Send and Receive
                    oBtn = (Office.CommandBarButton)m_applicationObject.ActiveExplorer().CommandBars.FindControl(
                        Office.MsoControlType.msoControlButton, 7095, Type.Missing, Type.Missing);
                    if (oBtn != null)
                    {
                        oBtn.Execute();
                    }
                }
            }
            catch (Exception x)
            {
                string msg = "An error has occurred in SendReminder: " + x.ToString();
                MessageBox.Show(msg, m_appName);
                if (m_debug)
                {
                    TraceWrite(msg);
                }
            }
            finally
            {
                // The Redemption objects, the button and the mail item are released here.
                if (mapiUtilsObj != null)
                {
                    Marshal.ReleaseComObject(mapiUtilsObj);
                }
                if (safeMessage != null)
                {
                    Marshal.ReleaseComObject(safeMessage);
                }
                if (oBtn != null)
                {
                    Marshal.ReleaseComObject(oBtn);
                }
                if (oMsg != null)
                {
                    Marshal.ReleaseComObject(oMsg);
                }
            }
        }

        #region timer_tick

        /// <summary>
        /// Runs one stale check per tick unless forwarding is off, the trial has expired, or a
        /// previous check is still running.
        /// </summary>
        private void timer1_Tick(object sender, System.EventArgs e)
        {
            if (!m_enable)
            {
                return;
            }
            if (m_userLicense.Status == UserLicense.LicenseStatus.ExpiredTrial)
            {
                return;
            }

            // A modal MessageBox shown during the check pumps messages, so a WinForms timer tick
            // can arrive before the check returns; this flag stops a nested second run.
            if (m_checkingForStaleMessages)
            {
                return;
            }

            m_checkingForStaleMessages = true;

            // CheckForStaleMessages catches its own exceptions, so the flag below is reset after
            // it returns.
            CheckForStaleMessages();

            m_checkingForStaleMessages = false;
        }

        /// <summary>
        /// Returns startDate minus endDate in the unit chosen by a case-insensitive code: "m"
        /// minutes, "s" seconds, "t" ticks, "mm" milliseconds, "yyyy" days divided by 365, "q" that
        /// value divided by 4, and anything else days. For example, start 10:01:30 and end 10:00:00
        /// with "s" gives 90. An earlier start gives a negative value, and any exception yields -1.
        /// </summary>
        private double DateDiff(String howtocompare, System.DateTime startDate, System.DateTime endDate)
        {
            double diff = 0;
            try
            {
                System.TimeSpan TS = new System.TimeSpan(startDate.Ticks - endDate.Ticks);
                switch (howtocompare.ToLower())
                {
                    case "m":
                        diff = TS.TotalMinutes;
                        break;
                    case "s":
                        diff = TS.TotalSeconds;
                        break;
                    case "t":
                        diff = TS.Ticks;
                        break;
                    case "mm":
                        diff = TS.TotalMilliseconds;
                        break;
                    case "yyyy":
                        diff = TS.TotalDays / 365;
                        break;
                    case "q":
                        diff = (TS.TotalDays / 365) / 4;
                        break;
                    default:
                        diff = TS.TotalDays;
                        break;
                }
            }
            catch
            {
                diff = -1;
            }

            return diff;
        }

        #endregion



        #region reminders_functions
        /// <summary>
        /// Clear alerts if user clicks "snooze all"
        /// </summary>
        /// <param name="ReminderObject"></param>
        public static void m_reminders_Snooze(Outlook.Reminder ReminderObject)
        {
            // A snooze counts as the user being present, so all queued alerts are dropped.
            ClearPendingAlerts();
        }

        #endregion

        /// <summary>
        /// Determine out of office status...
        /// After a certain period of time, user must be out of office, so forward messages!
        /// </summary>
        private void CheckForStaleMessages()
        {
            // Forwards each queued alert whose first-firing time is more than m_timeOut seconds
            // ago, then removes the forwarded entries from both tables.
            if (m_debug)
            {
                TraceWrite("CheckForStaleMessages...");
            }

            DateTime startTime;
            double timeDiff;
            bool removeCache = false;
            // Forwarded keys are collected here and removed after the loop, because a Hashtable
            // cannot be changed while its Keys collection is being enumerated.
            ArrayList keysToDelete = new ArrayList();

            try
            {
                //				go through all items in notification Buffer, notify a bunch of them if needed
                foreach (String key in m_alertedAppointmentList.Keys)
                {
                    startTime = (DateTime)m_alertedAppointmentByTime[key];
                    // Seconds since queuing; with m_timeOut at 60, an alert queued at 10:00:00
                    // gives 60 at 10:01:00, which is not yet greater, so it is sent at 10:01:01 or
                    // later.
                    timeDiff = DateDiff("s", DateTime.Now, startTime);

                    if (timeDiff > m_timeOut)
                    {
                        AlertMessage alertMessage = (AlertMessage)m_alertedAppointmentList[key];
                        SendReminder(alertMessage.Subject, alertMessage.Message);

                        if (!keysToDelete.Contains(alertMessage.EntryID))
                        {
                            keysToDelete.Add(alertMessage.EntryID);
                        }

                        removeCache = true;
                    }
                }

                // removeCache is true only if at least one alert was sent during this pass.
                if (removeCache)
                {
                    for (int i = 0; i < keysToDelete.Count; i++)
                    {
                        if (m_alertedAppointmentByTime.ContainsKey(keysToDelete[i]))
                        {
                            m_alertedAppointmentByTime.Remove(keysToDelete[i]);
                        }
                        if (m_alertedAppointmentList.ContainsKey(keysToDelete[i]))
                        {
                            m_alertedAppointmentList.Remove(keysToDelete[i]);
                        }
                    }
                    if (m_debug)
                    {
                        TraceWrite("CheckForStaleMessages: Alert(s) have been sent.");
                    }
                }
            }
            catch (Exception x)
            {
                MessageBox.Show("An error has occurred: " + x.ToString(), m_appName);
                if (m_debug)
                {
                    TraceWrite("An error has occurred: in checkForStaleMessages :" + x.ToString());
                }
            }
        }

        /// <summary>
        /// Reports whether the add-in's registry key exists under HKEY_CURRENT_USER\Software, which
        /// InitializeUserSettings uses to detect first use. Any error shows a message and returns
        /// false, so that run is treated as first use.
        /// </summary>
        private bool hasUserPreferenceSettings()
        {

            bool hasUserPreferenceSettings = false;
            try
            {
                RegistryKey foundKey;
                RegistryKey k = Registry.CurrentUser;
                RegistryKey k2 = k.OpenSubKey("Software", true);
                foundKey = k2.OpenSubKey(@"ObviVex\ReminderForwardingForOutlook", true);
                if (foundKey == null)
                {
                    hasUserPreferenceSettings = false;
                }
                else
                {
                    hasUserPreferenceSettings = true;
                    foundKey.Close();
                }
                k2.Close();
            }
            catch (Exception x)
            {
                System.Windows.Forms.MessageBox.Show("An error has occurred: " + x.ToString(), m_appName);
            }

            return hasUserPreferenceSettings;
        }

        #region "outlook_reminder_functions"
        /// <summary>
        /// Clear alerts if new remidner, or if the user changes a reminder
        /// Both of these 2 scenarios indicate user activity on the computer
        /// </summary>
        /// <param name="ReminderObject"></param>
        public static void m_reminders_ReminderChange(Outlook.Reminder ReminderObject)
        {
            // A changed reminder shows user activity, so queued alerts are dropped.
            ClearPendingAlerts();
        }

        /// <summary>
        /// Removing a reminder counts as user activity and drops queued alerts.
        /// </summary>
        public static void m_reminders_ReminderRemove()
        {
            ClearPendingAlerts();
        }

        private void m_remindersClass_ReminderRemove()
        {
            ClearPendingAlerts();
        }

        private void m_lastAppointmentFired_PropertyChange(string Name)
        {
            ClearPendingAlerts();
        }

        /// <summary>
        /// Empties both queue tables; the null checks make it do nothing once OnDisconnection has
        /// set them to null.
        /// </summary>
        public static void ClearPendingAlerts()
        {
            if (m_alertedAppointmentByTime != null)
            {
                m_alertedAppointmentByTime.Clear();
            }
            if (m_alertedAppointmentList != null)
            {
                m_alertedAppointmentList.Clear();
            }
        }

        private void m_lfile_Error()
        {
        }

        #endregion
        /// <summary>
        /// Changing the last fired task counts as user activity.
        /// </summary>
        private void m_lastTaskFired_PropertyChange(string Name)
        {
            ClearPendingAlerts();
        }

        /// <summary>
        /// Opening the last fired appointment or task counts as user activity.
        /// </summary>
        private void m_lastAppointmentFired_Open(ref bool Cancel)
        {
            ClearPendingAlerts();
        }

        private void m_lastTaskFired_Open(ref bool Cancel)
        {
            ClearPendingAlerts();
        }

        /// <summary>
        /// Reads "expiration_time" as whole seconds. A missing value, which arrives as "", or any
        /// text that does not parse falls back to 60, so "90" gives 90 and "abc" gives 60.
        /// </summary>
        private int GetExpirationTime()
        {
            int time = 60;

            try
            {
                time = int.Parse(SettingsUtil.getUserPreference("expiration_time"));
            }
            catch
            {
                time = 60;
            }
            return time;
        }

    }
}
