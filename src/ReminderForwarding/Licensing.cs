/*
 * Provides P/Invoke wrappers over the native license libraries keylib32.dll and skca32.dll,
 * marshaling strings as ANSI. GetLicensingStatus opens a license file and returns a handle through
 * lfhandle, which GetDaysLeft, UpdateLicenseFile and CloseLicensFile then take. Each wrapper
 * returns the native return code unchanged, with any results written through ref parameters.
 */
using System.Runtime.InteropServices;

namespace ReminderForwarding
{
    /// <summary>
    /// Used for updating the license file supplied by eSellerate...
    /// </summary>
    public class Licensing
    {
        public Licensing()
        {
        }

        public const short VAR_EXP_LIMIT = 3; 

        [DllImport("keylib32.dll",CharSet = CharSet.Ansi)] 
        static extern int pp_eztrial1(string filename, string password, ref int errorcode, ref int lfhandle);

        /// <summary>
        /// Static, unlike most of the wrappers; lfresult receives the native error code, and
        /// lfhandle receives the handle used by the calls below.
        /// </summary>
        public static int GetLicensingStatus(string licenseName, string password, ref int lfresult, ref int lfhandle)
        {
            int retCode = pp_eztrial1(licenseName, password, ref lfresult, ref lfhandle);
            return retCode;
        }

        [DllImport("keylib32.dll",CharSet = CharSet.Ansi)] 
        public static extern int pp_daysleft(int handle, ref int daysleft);
        /// <summary>
        /// Writes the remaining trial days into numberOfDaysLeftInTrial.
        /// </summary>
        public int GetDaysLeft(int handle, ref int numberOfDaysLeftInTrial)
        {
            return pp_daysleft(handle, ref numberOfDaysLeftInTrial);
        }

        [DllImport("keylib32.dll", CharSet = CharSet.Ansi, EntryPoint = "pp_getvarnum")] 
        static extern int pp_getvarnum(int handle, int var_no, ref int val);

        [DllImport("keylib32.dll", CharSet = CharSet.Ansi, EntryPoint = "pp_lfclose")]
        static extern int pp_lfclose(int handle);
        public int CloseLicensFile(int handle)
        {
            return pp_lfclose(handle);
        }

        [DllImport("keylib32.dll", CharSet = CharSet.Ansi)] 
        static extern int pp_upddate(int handle, int flag);
        /// <summary>
        /// Always passes 0 as the flag.
        /// </summary>
        public int UpdateLicenseFile(int handle)
        {
            return pp_upddate(handle, 0);
        }

        [DllImport("skca32.dll", CharSet = CharSet.Ansi)] 
        static extern int SK_ProcEZTrig1(int hwnd, string filename, string password, int flags, ref int errorcode);
        /// <summary>
        /// Passes every argument straight through; the window handle travels as a plain int.
        /// </summary>
        public int ProcEZTrig1(int hwnd, string filename, string password, int flags, ref int errorcode)
        {
            return SK_ProcEZTrig1(hwnd, filename, password, flags, ref errorcode);
        }
    }
}
