// Stand-in for Redemption, the library through which the add-in sends mail: SafeMailItem submits a mail item to
// the client's outbox, and MAPIUtils.DeliverNow delivers what the outbox holds. Both are COM wrappers (see
// ComObject.cs).
using Microsoft.Office.Interop.Outlook;

namespace Redemption
{
    public interface SafeMailItem
    {
        object Item { get; set; }
        void Send();
    }

    public class SafeMailItemClass : Stubs.ComObject, SafeMailItem
    {
        static SafeMailItemClass()
        {
            Stubs.ComWrapper.Register();
        }

        public object Item { get; set; }

        public void Send()
        {
            Application.Running.Outbox.Add((MailItem)Item);
        }
    }

    public interface MAPIUtils
    {
        void DeliverNow(int Flags, int ParentWndHandle);
        void Cleanup();
    }

    public class MAPIUtilsClass : Stubs.ComObject, MAPIUtils
    {
        static MAPIUtilsClass()
        {
            Stubs.ComWrapper.Register();
        }

        public void DeliverNow(int Flags, int ParentWndHandle)
        {
            Application.Running.DeliverOutbox();
        }

        public void Cleanup()
        {
        }
    }
}
