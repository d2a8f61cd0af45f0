// Stand-in support: the base of every stand-in object that the add-in hands to Marshal.ReleaseComObject.
// Under Mono a class derived from a [ComImport] class is a COM wrapper, so releasing it works as it does
// with the real COM libraries; each derived class registers the creation callback in its static constructor.
using System;
using System.Runtime.InteropServices;

namespace Stubs
{
    [ComImport, Guid("6F1C2A4E-3B7D-4E59-9A10-2C8D5E7F4B31")]
    public class ComObject
    {
    }

    public static class ComWrapper
    {
        /// <summary>Called from the static constructor of each class derived from ComObject.</summary>
        public static void Register()
        {
            ExtensibleClassFactory.RegisterObjectCreationCallback(
                delegate (IntPtr outer) { return Marshal.GetIUnknownForObject(new object()); });
        }
    }
}
