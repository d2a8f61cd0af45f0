/*
 * A small license dialog built entirely in code: the constructor lays out a status label with
 * Activate and Close buttons, and Activate runs a purchase and then rewrites the label from the
 * license object. Describe is static, so other forms can word the license state the same way
 * without opening this dialog.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SKCLNET;

namespace ReminderForwarding
{
    /// <summary>
    /// Tells how many trial days are left, or that the trial has expired, and offers activation.
    /// </summary>
    public class UserLicenseInfo : Form
    {
        private LFile m_lfile;
        private UserLicense m_userLicense;
        private string m_licenseFileName;
        private Label labelStatus;

        public UserLicenseInfo(string daysLeft, ref LFile lfile, ref UserLicense userLicense, string licenseFileName, string password)
        {
            m_lfile = lfile;
            m_userLicense = userLicense;
            m_licenseFileName = licenseFileName;

            labelStatus = new Label();
            labelStatus.Name = "labelStatus";
            // The first text uses the caller's daysLeft string, and later refreshes read
            // DaysLeftString from the license instead.
            labelStatus.Text = Describe(userLicense.Status, daysLeft);
            labelStatus.Location = new Point(12, 12);
            labelStatus.Size = new Size(360, 60);

            Button buttonActivate = new Button();
            buttonActivate.Name = "buttonActivate";
            buttonActivate.Text = "Activate";
            buttonActivate.Location = new Point(216, 80);
            buttonActivate.Click += new EventHandler(buttonActivate_Click);

            Button buttonClose = new Button();
            buttonClose.Text = "Close";
            buttonClose.Location = new Point(297, 80);
            // Close carries DialogResult.Cancel and is the CancelButton, so both it and Escape end
            // ShowDialog with Cancel. Activate has no DialogResult, so the dialog stays open after
            // a purchase attempt.
            buttonClose.DialogResult = DialogResult.Cancel;

            Text = "Reminder Forwarding License";
            ClientSize = new Size(384, 115);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            CancelButton = buttonClose;
            Controls.Add(labelStatus);
            Controls.Add(buttonActivate);
            Controls.Add(buttonClose);
        }

        /// <summary>
        /// The license state in words, as this dialog and the preferences show it.
        /// </summary>
        public static string Describe(UserLicense.LicenseStatus status, string daysLeft)
        {
            switch (status)
            {
                case UserLicense.LicenseStatus.RetailProduct:
                    return "Reminder Forwarding is activated. Thank you.";
                case UserLicense.LicenseStatus.ExpiredTrial:
                    return "Your trial of Reminder Forwarding has expired. Reminders are not forwarded until you activate it.";
                // Any status other than the two above falls here. For example, daysLeft "12" reads
                // "Your trial of Reminder Forwarding has 12 days left.", with the string inserted
                // as given.
                default:
                    return "Your trial of Reminder Forwarding has " + daysLeft + " days left.";
            }
        }

        /// <summary>
        /// Purchase nulls the LFile it is given, so it gets a copy and the dialog can try again.
        /// </summary>
        private void buttonActivate_Click(object sender, EventArgs e)
        {
            LFile lfile = m_lfile;
            new Esell().Purchase(ref lfile, m_licenseFileName);
            // Status is read again after Purchase returns, so the label shows whatever state the
            // shared license object holds then, whether or not the purchase completed.
            labelStatus.Text = Describe(m_userLicense.Status, m_userLicense.DaysLeftString);
        }
    }
}
