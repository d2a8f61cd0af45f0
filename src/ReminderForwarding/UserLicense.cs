/*
 * Holds the license state the add-in displays and checks, as plain public fields.
 */
namespace ReminderForwarding
{
    /// <summary>
    /// Summary description for UserLicense.
    /// </summary>
    public class UserLicense
    {
        public enum LicenseStatus { ValidTrial, ExpiredTrial, RetailProduct };

        public string LicenseFileName = "";
        
        public string DaysLeftString = "0";
        public int DaysLeftInt = 0;

        /// <summary>
        /// Stays ExpiredTrial until the license status handler sets it.
        /// </summary>
        public LicenseStatus Status = LicenseStatus.ExpiredTrial;
    }
}
