using System;
using System.Runtime.InteropServices;

namespace PrivacyProtector.Interop.classes
{
    /// <summary>
    /// Holds the handle of a native encoder or decoder object and gives it back to the library on
    /// Dispose. PPApp creates the handles.
    /// </summary>
    public class PPBase : IDisposable
    {
        [DllImport("privprot_shared.dll", EntryPoint="PPROT_DeleteObject", ExactSpelling=true, CallingConvention=CallingConvention.Winapi)]
        private static extern void PPROT_DeleteObject(/*HANDLE*/ System.IntPtr pEncoderDecoderObject
);

        protected IntPtr instance;

        public PPBase(IntPtr _Instance)
        {
            instance = _Instance;
        }

        /// <summary>
        /// Reads a zero-terminated UTF-16 string from the library.
        /// </summary>
        public static string getStringFromIntPtr(IntPtr sText)
        {
            return Marshal.PtrToStringUni(sText);
        }

        /// <summary>
        /// A second call does nothing, as the handle is cleared after the first.
        /// </summary>
        public void Dispose()
        {
            if (instance != IntPtr.Zero)
            {
                PPROT_DeleteObject(instance);
                instance = IntPtr.Zero;
            }
        }
    }
}
