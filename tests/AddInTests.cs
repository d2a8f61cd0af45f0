/*
 * Drives the add-in end to end through Host, which plays the mail client. Each test writes the
 * settings key (and sometimes the licence file), starts the add-in, fires reminders or clicks its
 * toolbar button, and pumps the message loop with WaitFor. It then checks the sent items, the
 * recorded dialog texts, the registry settings or the licence file. Host's Answer delegate scripts
 * the dialogs, and Host closes any dialog left open. The tests share one registry key, licence
 * file and debug log, so Host.cs turns off parallel runs.
 */
using System;
using System.IO;
using System.Windows.Forms;
using ESELLERATECONTROL350Lib;
using Extensibility;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace ReminderForwarding.Tests
{
    public class AddInTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with no licence file and
        /// no debug log.
        /// </summary>
        public AddInTests()
        {
            File.Delete(Host.LicenseFile);
            File.Delete(Path.Combine(Host.Folder, "debug.txt"));
        }

        [Fact]
        public void UnansweredRemindersAreForwardedOnceDuringATrial()
        {
            using (Host host = new Host("me@example.org", "1"))
            {
                // Set after the Host constructor wrote "false", so that the add-in writes the
                // debug.txt checked at the end.
                SettingsUtil.setUserPreference("debug", "true");
                host.Start();
                // With no licence file, the first dialog is expected to report a fresh trial.
                host.WaitFor(() => host.Dialogs.Count > 0, 5);
                Assert.Contains("30 days left", host.Dialogs[0]);

                host.Fire(Outlook.OlItemType.olAppointmentItem, "Dentist at 3");
                host.Fire(Outlook.OlItemType.olTaskItem, "Send the report");
                // Only two mails are expected below, so a due mail item is not forwarded.
                host.Fire(Outlook.OlItemType.olMailItem, "Not a reminder");
                // Nothing may be sent within half a second, because forwarding waits out the
                // expiration time of "1" first.
                host.WaitFor(() => false, 0.5);
                Assert.Empty(host.Client.SentItems);

                Assert.True(host.WaitFor(() => host.Client.SentItems.Count == 2, 5));
                // After a further 2.5 seconds the count must still be 2, so each reminder is
                // forwarded only once.
                host.WaitFor(() => false, 2.5);
                Assert.Equal(2, host.Client.SentItems.Count);
                Assert.All(host.Client.SentItems, mail => Assert.Equal("me@example.org", mail.To));
                // The two mails may arrive in either order, so the subjects (and below, the
                // bodies) are joined before searching.
                Assert.Contains("Dentist at 3", host.Client.SentItems[0].Subject + host.Client.SentItems[1].Subject);
                Assert.Contains("Send the report", host.Client.SentItems[0].Body + host.Client.SentItems[1].Body);
                Assert.Contains("Send Reminder. Subject:Reminder: Dentist at 3", File.ReadAllText(Path.Combine(Host.Folder, "debug.txt")));
            }
        }

        [Fact]
        public void AnAddressShorterThanThreeCharactersSendsNothing()
        {
            // An expiration time of "0" means that a valid address would send at once. So the
            // empty outbox after 2.5 seconds comes from the two-character address.
            using (Host host = new Host("ab", "0"))
            {
                host.Start();
                host.Fire(Outlook.OlItemType.olAppointmentItem, "Dentist at 3");
                host.WaitFor(() => false, 2.5);
                Assert.Empty(host.Client.SentItems);
            }
        }

        [Theory]
        [InlineData("snooze")]
        [InlineData("dismiss")]
        [InlineData("change")]
        public void UserActivityClearsWhatIsQueued(string activity)
        {
            using (Host host = new Host("me@example.org", "1"))
            {
                host.Start();
                Outlook.Reminder reminder = host.Fire(Outlook.OlItemType.olAppointmentItem, "Dentist at 3");
                if (activity == "snooze")
                {
                    reminder.Snooze(Type.Missing);
                }
                else if (activity == "dismiss")
                {
                    reminder.Dismiss();
                }
                else
                {
                    // Changing and saving the reminder's own appointment counts as user activity,
                    // like snooze and dismiss.
                    Outlook.AppointmentItem appointment = (Outlook.AppointmentItem)reminder.Item;
                    appointment.Location = "Room 2";
                    appointment.Save();
                }
                // Three seconds is longer than the 5-second-capped wait that forwarded mail in the
                // first test needed. A mail sent here would therefore have shown up.
                host.WaitFor(() => false, 3);
                Assert.Empty(host.Client.SentItems);
            }
        }

        [Fact]
        public void UnloadingByTheUserRemovesTheButtonWithoutAnError()
        {
            using (Host host = new Host("me@example.org", "1"))
            {
                host.Start();
                // The control collection is kept so that the same toolbar can be checked after
                // disconnecting.
                Microsoft.Office.Core.CommandBarControls controls = host.Client.ActiveExplorer().CommandBars["Standard"].Controls;
                Assert.NotNull(controls["ReminderForwarding"]);
                // Disconnecting must not open any dialog, for example an error box, so the count
                // is taken beforehand.
                int dialogs = host.Dialogs.Count;
                host.Disconnect(ext_DisconnectMode.ext_dm_UserClosed);
                host.WaitFor(() => false, 0.5);
                Assert.Null(controls["ReminderForwarding"]);
                Assert.Equal(dialogs, host.Dialogs.Count);
            }
        }

        [Fact]
        public void AnExpiredTrialShowsTheDialogAndForwardsNothing()
        {
            // Written by hand, with no Check entry. In the SKCLNET stub, Read("Check") gives "",
            // which never equals the Base64 signature. So IsSigned is false, DaysLeft is 0, IsDemo
            // is true, and the licence counts as expired.
            File.WriteAllText(Host.LicenseFile, "[License]\nExpireMode=D\nTrialStart=" +
                DateTime.Today.AddDays(-31).ToString("yyyy-MM-dd") + "\n");
            // Expiration time "0" makes any forward immediate, so the 2.5-second wait is enough to
            // show that nothing goes out.
            using (Host host = new Host("me@example.org", "0"))
            {
                host.Start();
                host.Fire(Outlook.OlItemType.olAppointmentItem, "Dentist at 3");
                host.WaitFor(() => false, 2.5);
                Assert.Contains("has expired", host.Dialogs[0]);
                Assert.Empty(host.Client.SentItems);
            }
        }

        /// <summary>Starts the add-in and clicks Activate in its licence dialog; returns what the dialog says then.</summary>
        static string StartAndActivate(Host host)
        {
            // Stays null if no UserLicenseInfo form is ever shown.
            string afterPurchase = null;
            // Set before Start because the licence dialog opens during startup.
            host.Answer = delegate (Form form)
            {
                if (form is UserLicenseInfo)
                {
                    Host.Find<Button>(form, "buttonActivate").PerformClick();
                    // Read right after the click, so it shows the status that the activation left
                    // on the form.
                    afterPurchase = Host.Find<Label>(form, "labelStatus").Text;
                }
            };
            host.Start();
            return afterPurchase;
        }

        [Fact]
        public void ActivatingUnpaidShowsTheFailureAndKeepsTheTrial()
        {
            using (Host host = new Host("me@example.org", "1"))
            {
                Assert.Contains("30 days left", StartAndActivate(host));
                Assert.Contains("did not complete", host.Dialogs[1]);
                // A failed activation must leave the licence file without a software key.
                Assert.DoesNotContain("VN_SWKEY", File.ReadAllText(Host.LicenseFile));
            }
        }

        [Fact]
        public void ActivatingPaidMakesARetailLicense()
        {
            // A static switch, so it is reset in finally. Otherwise later tests would also see a
            // paid purchase, even when an assert here fails.
            eSellerClass.AnswerPaidForTest("RF-1234-5678");
            try
            {
                using (Host host = new Host("me@example.org", "1"))
                {
                    Assert.Contains("is activated", StartAndActivate(host));
                    Assert.Contains("VN_SWKEY=RF-1234-5678", File.ReadAllText(Host.LicenseFile));
                }
            }
            finally
            {
                eSellerClass.AnswerPaidForTest(null);
            }
            // The licence file from the first host is kept. A retail licence must then start
            // without any dialog.
            using (Host host = new Host("me@example.org", "1"))
            {
                host.Start();
                host.WaitFor(() => false, 0.5);
                Assert.Empty(host.Dialogs);
            }
        }

        [Fact]
        public void FirstRunWritesTheDefaultsAndForwardsToTheSavedAddress()
        {
            // With no address, the settings key is missing and the add-in takes this as a first
            // run.
            using (Host host = new Host())
            {
                string shown = null;
                host.Answer = delegate (Form form)
                {
                    if (form is UserPreferences)
                    {
                        // Records the defaults that the form shows before they are edited;
                        // expected to be "True 60".
                        shown = Host.Find<CheckBox>(form, "checkBoxEnabled").Checked + " " +
                                Host.Find<TextBox>(form, "textBoxExpirationTime").Text;
                        // "0" lets the forwarded mail arrive within the 5-second wait below.
                        Host.Find<TextBox>(form, "textBoxExpirationTime").Text = "0";
                        Host.Find<TextBox>(form, "textBoxNotificationAddress").Text = "first@example.org";
                        Host.Find<Button>(form, "buttonOK").PerformClick();
                    }
                };
                host.Start();
                Assert.Equal("True 60", shown);
                // The welcome text is expected in the second dialog recorded.
                Assert.Contains("Welcome", host.Dialogs[1]);

                host.Fire(Outlook.OlItemType.olAppointmentItem, "Dentist at 3");
                Assert.True(host.WaitFor(() => host.Client.SentItems.Count == 1, 5));
                Assert.Equal("first@example.org", host.Client.SentItems[0].To);
                // The first run must also have saved the debug default into the settings key.
                Assert.Equal("false", Host.Settings()["debug"]);
            }
        }

        [Fact]
        public void TheButtonWithForwardingUntickedClearsWhatIsQueued()
        {
            using (Host host = new Host("me@example.org", "1"))
            {
                host.Start();
                host.Fire(Outlook.OlItemType.olAppointmentItem, "Dentist at 3");
                // Set after Start, so Host simply closes the startup dialogs. This answer then
                // handles the preferences form that the button opens.
                host.Answer = delegate (Form form)
                {
                    Host.Find<CheckBox>(form, "checkBoxEnabled").Checked = false;
                    Host.Find<Button>(form, "buttonOK").PerformClick();
                };
                // Unticking forwarding and pressing OK must drop the reminder already waiting.
                host.ClickAddInButton();
                host.WaitFor(() => false, 2.5);
                Assert.Empty(host.Client.SentItems);
                Assert.Equal("false", Host.Settings()["enabled"]);
            }
        }

        [Fact]
        public void CancelLeavesTheSettingsAsTheyWere()
        {
            using (Host host = new Host("me@example.org", "1"))
            {
                host.Start();
                host.Answer = delegate (Form form)
                {
                    Host.Find<TextBox>(form, "textBoxNotificationAddress").Text = "other@example.org";
                    Host.Find<CheckBox>(form, "checkBoxEnabled").Checked = false;
                    // Cancel after editing: neither the address nor the enabled flag may reach the
                    // registry.
                    Host.Find<Button>(form, "buttonCancel").PerformClick();
                };
                host.ClickAddInButton();
                Assert.Equal("me@example.org", Host.Settings()["notification_address"]);
                Assert.Equal("true", Host.Settings()["enabled"]);
            }
        }
    }
}
