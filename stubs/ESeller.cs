// Stand-in for the eSellerate purchase engine (ESELLERATECONTROL350Lib), a billing service that is not rebuilt:
// it answers unpaid (-1, a purchase that did not complete). Only a test's own call to AnswerPaidForTest makes it
// answer paid, issuing the serial number that the test gives.
using System.Collections.Generic;

namespace ESELLERATECONTROL350Lib
{
    public class eSellerClass
    {
        private static string s_paidSerialNumber;
        private readonly List<string> m_serialNumbers = new List<string>();

        /// <summary>For tests only: purchases succeed and issue this serial number; null makes them unpaid again.</summary>
        public static void AnswerPaidForTest(string serialNumber)
        {
            s_paidSerialNumber = serialNumber;
        }

        public int Purchase(string PublisherID, string SkuID, string PreviewCertificate, string ErrorURL, string Title,
            string Message, int Flags, string AffiliateID, string CouponID, string ActivationID, string ValidationURL,
            string Parameters)
        {
            if (s_paidSerialNumber == null)
            {
                return -1;
            }
            m_serialNumbers.Add(s_paidSerialNumber);
            return 0;
        }

        public int GetSerialNumberCount()
        {
            return m_serialNumbers.Count;
        }

        /// <summary>Serial numbers are numbered from 1.</summary>
        public string GetSerialNumber(int Index)
        {
            return m_serialNumbers[Index - 1];
        }
    }
}
