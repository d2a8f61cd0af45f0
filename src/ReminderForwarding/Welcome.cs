/*
 * A fixed greeting with one OK button and no input, whose only result is its DialogResult. Enter
 * or OK gives DialogResult.OK; because no CancelButton is set, Escape does nothing, while the
 * title-bar close gives Cancel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ReminderForwarding
{
    /// <summary>
    /// The greeting shown on first use, before the settings are written.
    /// </summary>
    public class Welcome : Form
    {
        public Welcome()
        {
            Label labelWelcome = new Label();
            labelWelcome.Text = "Welcome to Reminder Forwarding." + Environment.NewLine + Environment.NewLine +
                                "When a reminder for an appointment or a task is not answered within the time you set, " +
                                "it is mailed to your address, so it reaches you away from your desk." +
                                Environment.NewLine + Environment.NewLine +
                                "Set the address and the time in the next window.";
            labelWelcome.Location = new Point(12, 12);
            // The label keeps this fixed size rather than growing, so its long text wraps within
            // 360 pixels and needs the 110-pixel height for its lines.
            labelWelcome.Size = new Size(360, 110);

            Button buttonOK = new Button();
            buttonOK.Text = "OK";
            buttonOK.Location = new Point(297, 130);
            buttonOK.DialogResult = DialogResult.OK;

            Text = "Reminder Forwarding";
            ClientSize = new Size(384, 165);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            AcceptButton = buttonOK;
            Controls.Add(labelWelcome);
            Controls.Add(buttonOK);
        }
    }
}
