/*
 * Runs the in-app purchase through the purchase control's eSeller object and turns its return code
 * into a message for the user. On success, it takes a serial number from the control, switches the
 * license file from trial to a non-expiring license, stores the serial as the software key and
 * reopens the file. The caller's license object reference is cleared when Purchase returns,
 * because it is passed by reference and set to null in the finally block.
 */
using System;
using ESELLERATECONTROL350Lib;
using System.Windows.Forms;
using SKCLNET;

namespace ReminderForwarding
{
    /// <summary>
    /// Summary description for Esell.
    /// </summary>
    public class Esell
    {
        /// <summary>
        /// Title for every message box this class shows.
        /// </summary>
        private const string ACTIVATION_TITLE = "Reminder Forwarding Activation";

        private const string SUPPORT_URL = "www.obvivex.com";

        /// <summary>
        /// Generic failure text; each error branch appends its own code, and the exception handler
        /// appends the exception message.
        /// </summary>
        private string ACTIVATION_FAILED = "Product activation for Reminder Forwarding failed." + System.Environment.NewLine +
                                            "Please contact support at " + SUPPORT_URL + " with the following error code: " +
                                            System.Environment.NewLine;

        public Esell()
        {
        }

        public void Purchase(ref LFile lfile, string licenseFileName)
        {
            ESELLERATECONTROL350Lib.eSellerClass eSeller = new ESELLERATECONTROL350Lib.eSellerClass();
            try
            {
                // The returned integer selects the branch below; codes the switch does not list
                // show no message, and neither do -25006, -25007, -25008 or -3.
                int lRetValue = eSeller.Purchase("YOUR_PUBLISHER_ID", "YOUR_SKU_ID", null, "http://www.obvivex.com",
                    "Activate Reminder Forwarding", "Activation is quick and easy.  You will not have to re-install this software.", 0, null, null, null, null, null);

                switch (lRetValue)
                {
                    case -2: // purchase instance not created
                        MessageBox.Show("The eSellerate Purchase engine was not found!", ACTIVATION_TITLE,
                                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    case -25007: // server not licensed
                        break;
                    case -25006: // server configuration failed
                        break;
                    case -25008: // server service restricted
                        break;
                    case -25009: // internal server failure
                        MessageBox.Show(ACTIVATION_FAILED + "(Error = -25009)", ACTIVATION_TITLE,
                                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    case -25004: // order not found
                        MessageBox.Show(ACTIVATION_FAILED + "(Error = -25004)", ACTIVATION_TITLE,
                                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    case -25005: // invalid authentication key
                        MessageBox.Show(ACTIVATION_FAILED + "(Error = -25005)", ACTIVATION_TITLE,
                                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    case -25003: // product not found
                        MessageBox.Show(ACTIVATION_FAILED + "(Error = -25003)", ACTIVATION_TITLE,
                                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    case -25002: // unit count exceeded
                        MessageBox.Show(ACTIVATION_FAILED + "(Error = -25002)", ACTIVATION_TITLE,
                                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    case -25001: // invalid serial number, cannot generate
                        MessageBox.Show("Product activation for Reminder Forwarding failed. Our server may not have finished processing your order yet." +
                            System.Environment.NewLine +
                            "Please recheck your serial number and try again in a few minutes." + System.Environment.NewLine + "(Error = -25001)",
                            ACTIVATION_TITLE,
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    case -25000: // invalid serial number, cannot fulfill
                        MessageBox.Show(ACTIVATION_FAILED + "(Error = -25000)", ACTIVATION_TITLE,
                                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                    case 0: // purchase succeeded
                        int snCount = eSeller.GetSerialNumberCount();
                        string t = eSeller.GetSerialNumber(snCount);
                        // Trial mode is turned off and the file name is reassigned. The object is
                        // disabled while ExpireMode "N" and CPAdd(1, 0) are applied, then
                        // re-enabled, and ForceStatusChanged asks it to report its new status.
                        lfile.EZTrial = false;
                        lfile.LFName = licenseFileName;
                        lfile.Enabled = false;

                        // Apply the license once
                        lfile.ExpireMode = "N";
                        lfile.CPAdd(1, 0);
                        lfile.Enabled = true;
                        lfile.ForceStatusChanged();

                        // Write the unlock key
                        lfile.SetVarChar(SKGETVARCHAR.VN_SWKEY, t);
                        lfile.ReOpen();
                        break;
                    case -3:
                        break;
                    case -1: // purchase not successful
                        MessageBox.Show("Your purchase of Reminder Forwarding did not complete successfully", ACTIVATION_TITLE,
                                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ACTIVATION_FAILED + ex.Message, ACTIVATION_TITLE,
                                        MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // lfile is a ref parameter, so this also nulls the caller's variable, whether the
                // purchase succeeded or failed; the caller needs another reference to keep using
                // the license object.
                lfile = null;
                eSeller = null;
            }
        }
    }
}
