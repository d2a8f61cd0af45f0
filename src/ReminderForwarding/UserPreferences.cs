/*
 * A preferences dialog whose four inputs are filled from SettingsUtil when it is built and written
 * back only from the OK click handler. The booleans travel as the strings "true" and "false", and
 * the expiration time and address as free text, so whatever reads these keys must parse them
 * itself. The license line is computed once in the constructor and is not updated while the dialog
 * is open.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SKCLNET;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace ReminderForwarding
{
    /// <summary>
    /// Edits the four settings that Connect reads: they are saved on OK and left as they were on
    /// Cancel. Also shows the license state.
    /// </summary>
    public class UserPreferences : Form
    {
        private CheckBox checkBoxEnabled;
        private TextBox textBoxExpirationTime;
        private TextBox textBoxNotificationAddress;
        private CheckBox checkBoxDebug;

        public UserPreferences(Outlook.Application application, UserLicense userLicense, ref LFile lfile, string licenseFileName, string password)
        {
            checkBoxEnabled = new CheckBox();
            checkBoxEnabled.Name = "checkBoxEnabled";
            checkBoxEnabled.Text = "Forward reminders that nobody answers";
            // The match ignores case: "True" or "TRUE" checks the box, while "false", an empty
            // string or any other text leaves it unchecked.
            checkBoxEnabled.Checked = SettingsUtil.getUserPreference("enabled").ToLower() == "true";
            checkBoxEnabled.Location = new Point(12, 12);
            checkBoxEnabled.Size = new Size(360, 20);

            Label labelExpirationTime = new Label();
            labelExpirationTime.Text = "Forward after (seconds):";
            labelExpirationTime.Location = new Point(12, 42);
            labelExpirationTime.Size = new Size(150, 20);

            textBoxExpirationTime = new TextBox();
            textBoxExpirationTime.Name = "textBoxExpirationTime";
            // Shown and later stored as plain text with no numeric check; only surrounding spaces
            // are removed on OK, so " 30 " is saved as "30".
            textBoxExpirationTime.Text = SettingsUtil.getUserPreference("expiration_time");
            textBoxExpirationTime.Location = new Point(170, 40);
            textBoxExpirationTime.Size = new Size(80, 20);

            Label labelNotificationAddress = new Label();
            labelNotificationAddress.Text = "Forward to address:";
            labelNotificationAddress.Location = new Point(12, 72);
            labelNotificationAddress.Size = new Size(150, 20);

            textBoxNotificationAddress = new TextBox();
            textBoxNotificationAddress.Name = "textBoxNotificationAddress";
            textBoxNotificationAddress.Text = SettingsUtil.getUserPreference("notification_address");
            textBoxNotificationAddress.Location = new Point(170, 70);
            textBoxNotificationAddress.Size = new Size(202, 20);

            checkBoxDebug = new CheckBox();
            checkBoxDebug.Name = "checkBoxDebug";
            checkBoxDebug.Text = "Write a debug log";
            checkBoxDebug.Checked = SettingsUtil.getUserPreference("debug").ToLower() == "true";
            checkBoxDebug.Location = new Point(12, 100);
            checkBoxDebug.Size = new Size(360, 20);

            Label labelLicense = new Label();
            labelLicense.Name = "labelLicense";
            // Uses UserLicenseInfo.Describe, so the wording matches the license dialog.
            labelLicense.Text = UserLicenseInfo.Describe(userLicense.Status, userLicense.DaysLeftString);
            labelLicense.Location = new Point(12, 130);
            labelLicense.Size = new Size(360, 40);

            Button buttonOK = new Button();
            buttonOK.Name = "buttonOK";
            buttonOK.Text = "OK";
            buttonOK.Location = new Point(216, 176);
            buttonOK.DialogResult = DialogResult.OK;
            // The Click handler saves before the form closes with DialogResult.OK, and because OK
            // is also the AcceptButton, pressing Enter saves too.
            buttonOK.Click += new EventHandler(buttonOK_Click);

            Button buttonCancel = new Button();
            buttonCancel.Name = "buttonCancel";
            buttonCancel.Text = "Cancel";
            buttonCancel.Location = new Point(297, 176);
            // Cancel, Escape or closing the window never reaches buttonOK_Click, so the stored
            // settings stay as they were.
            buttonCancel.DialogResult = DialogResult.Cancel;

            Text = "Reminder Forwarding Preferences";
            ClientSize = new Size(384, 211);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            Controls.AddRange(new Control[] { checkBoxEnabled, labelExpirationTime, textBoxExpirationTime,
                labelNotificationAddress, textBoxNotificationAddress, checkBoxDebug, labelLicense, buttonOK, buttonCancel });
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // Writes lowercase "true" or "false", which the constructor's ToLower comparison
            // accepts on the next open.
            SettingsUtil.setUserPreference("enabled", checkBoxEnabled.Checked ? "true" : "false");
            SettingsUtil.setUserPreference("expiration_time", textBoxExpirationTime.Text.Trim());
            SettingsUtil.setUserPreference("notification_address", textBoxNotificationAddress.Text.Trim());
            SettingsUtil.setUserPreference("debug", checkBoxDebug.Checked ? "true" : "false");
        }
    }
}
