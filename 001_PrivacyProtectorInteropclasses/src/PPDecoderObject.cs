/*
 * Bridges the native decryption routine in privprot_shared.dll to managed handler interfaces. Init
 * stores the caller's handlers in static fields and registers a set of static delegates with the
 * library. While a task runs, the library calls back through those delegates, which turn native
 * UTF-16 pointers into strings and forward them to the stored handlers. DoTask starts the
 * decryption with a source, a password, a password type and a destination. DeInit unregisters the
 * callbacks and drops the handler references. Because the handler fields are static, every
 * PPDecoderObject instance shares one set of handlers, and the latest Init replaces them for all.
 */
using System;
using System.Runtime.InteropServices;
using PrivacyProtector.Interop.classes;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

namespace PrivacyProtector.Interop.classes
{
    public class PPDecoderObject : PPBase
    {
        // delegates
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        private delegate int ShowMessageHandlerCallbackFunc(
            int nButtonType,
            IntPtr sText1,
            IntPtr sText2
);
        /// <summary>
        /// Lets the library ask for a replacement password. The two ref ints are read and written
        /// in place, and the returned pointer is a CoTaskMem block that the DeleteString callback
        /// frees.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        private delegate IntPtr WrongPasswordHandlerCallbackFunc(
            ref int nResult,
            ref int nPasswordType,
            IntPtr sPathInArchive
);
        /// <summary>
        /// Receives a string pointer to release, which ties it to the allocation made in the
        /// wrong-password callback.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        private delegate int DeleteStringHandlerCallbackFunc(
            IntPtr sText
);
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        private delegate int HandleStatusMessageHandlerCallbackFunc(
            int nMsgType,
            double fValue1,
            double fValue2,
            IntPtr sText
);
        /// <summary>
        /// Polled by the library for cancellation: 1 means cancel and 0 means continue.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        private delegate int HandleGetCancelHandlerCallbackFunc(
);
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        private delegate void DeleteFileOnRebootCallbackFunc(
            IntPtr sFileName
);
        // eof delegates
        // imports

        [DllImport("privprot_shared.dll", EntryPoint = "PPROT_DE_InitCallbacks", ExactSpelling = true, CallingConvention = CallingConvention.Winapi)]
        private static extern int PPROT_DE_InitCallbacks(/*HANDLE*/
            System.IntPtr pEncoderDecoderObject,
            [MarshalAs(UnmanagedType.FunctionPtr)] PPDecoderObject.ShowMessageHandlerCallbackFunc ShowMessageHandlerCallbackPtr,
            [MarshalAs(UnmanagedType.FunctionPtr)] PPDecoderObject.WrongPasswordHandlerCallbackFunc WrongPasswordHandlerCallbackPtr,
            [MarshalAs(UnmanagedType.FunctionPtr)] PPDecoderObject.DeleteStringHandlerCallbackFunc DeleteStringHandlerCallbackPtr,
            [MarshalAs(UnmanagedType.FunctionPtr)] PPDecoderObject.HandleStatusMessageHandlerCallbackFunc HandleStatusMessageHandlerCallbackPtr,
            [MarshalAs(UnmanagedType.FunctionPtr)] PPDecoderObject.HandleGetCancelHandlerCallbackFunc HandleGetCancelHandlerCallbackPtr,
            [MarshalAs(UnmanagedType.FunctionPtr)] PPDecoderObject.DeleteFileOnRebootCallbackFunc deleteFileOnRebootCallbackPtr
);
        /// <summary>
        /// DeInit calls this before it clears the handler fields.
        /// </summary>
        [DllImport("privprot_shared.dll", EntryPoint = "PPROT_DE_BreakCallbacks", ExactSpelling = true, CallingConvention = CallingConvention.Winapi)]
        private static extern int PPROT_DE_BreakCallbacks(/*HANDLE*/
            System.IntPtr pEncoderDecoderObject
);
        /// <summary>
        /// Marshals all three strings as null-terminated UTF-16. nPasswordType carries a PassType
        /// number from 0 to 2.
        /// </summary>
        [DllImport("privprot_shared.dll", EntryPoint = "PPROT_DE_DoTask", ExactSpelling = true, CallingConvention = CallingConvention.Winapi)]
        private static extern int PPROT_DE_DoTask(/*HANDLE*/
            System.IntPtr pEncoderDecoderObject,
            [MarshalAs(UnmanagedType.LPWStr)] string sSrcFile,
            [MarshalAs(UnmanagedType.LPWStr)] string sPassword,
            int nPasswordType,
            [MarshalAs(UnmanagedType.LPWStr)] string sNewDest
);
        // eof imports

        // variables
        private ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Holding each delegate in a static field keeps it reachable while the type is loaded, so
        /// the garbage collector cannot reclaim a delegate whose function pointer the library still
        /// holds.
        /// </summary>
        private static PPDecoderObject.ShowMessageHandlerCallbackFunc m_PPROT_ShowMessageHandlerCallbackFunc =
            delegate(int value1, IntPtr value2, IntPtr value3) {
                return PPROT_ShowMessageCallback(value1, value2, value3);
            };

        private static PPDecoderObject.WrongPasswordHandlerCallbackFunc m_PPROT_WrongPasswordHandlerCallbackFunc =
            delegate(ref int value1, ref int value2, IntPtr value3) {
                return PPROT_WrongPasswordHandlerCallback(ref value1, ref value2, value3);
            };

        private static PPDecoderObject.DeleteStringHandlerCallbackFunc m_PPROT_DeleteStringHandlerCallbackFunc =
            delegate(IntPtr value1) {
                return PPROT_DeleteStringHandlerCallback(value1);
            };

        private static PPDecoderObject.HandleStatusMessageHandlerCallbackFunc m_PPROT_HandleStatusMessageHandlerCallbackFunc =
            delegate(int value1, double value2, double value3, IntPtr value4) {
                return PPROT_HandleStatusMessageHandlerCallback(value1, value2, value3, value4);
            };

        private static PPDecoderObject.HandleGetCancelHandlerCallbackFunc m_PPROT_HandleGetCancelMessageHandlerCallbackFunc =
            delegate() {
                return PPROT_GetCancelMessageHandlerCallback();
            };
        /// <summary>
        /// Returns nothing to the library, and forwards the file name only when a reboot handler is
        /// set.
        /// </summary>
        private static PPDecoderObject.DeleteFileOnRebootCallbackFunc m_PPROT_DeleteFileOnRebootCallbackFunc =
            delegate(IntPtr value1) {
                PPROT_DeleteFileOnRebootCallback(value1);
            };
        // eof variables
        public PPDecoderObject(IntPtr _Instance) : base(_Instance){
        }
        #region intern(public), abstract public 
        /// <summary>
        /// Stores the handlers before registering the callbacks, so a callback raised right after
        /// registration already finds them. The library's result is returned unchanged. Null
        /// handlers are accepted, and each callback then falls back to its own default value.
        /// </summary>
        public int Init(
            IShowMessageHandler pMessageHandler,
            IWrongPasswordHandler pWrongPasswordHandler,
            IStatusProgressMessagehandler pStatusProgressMessageHandler,
            IGetCancelMessageHandler pGetCancelMessageHandler,
            IDeleteFileOnRebootCallbackMessageHandler pDeleteFileOnRebootCallbackMessageHandler
)
        {
            m_pStatusProgressMessageHandler = pStatusProgressMessageHandler;
            m_pShowMessageHandler = pMessageHandler;
            m_pWrongPasswordHandler = pWrongPasswordHandler;
            m_pGetCancelMessageHandler = pGetCancelMessageHandler;
            m_pDeleteFileOnRebootCallbackMessageHandler = pDeleteFileOnRebootCallbackMessageHandler;
            int result = PPROT_DE_InitCallbacks(
                instance,
                m_PPROT_ShowMessageHandlerCallbackFunc,
                m_PPROT_WrongPasswordHandlerCallbackFunc,
                m_PPROT_DeleteStringHandlerCallbackFunc,
                m_PPROT_HandleStatusMessageHandlerCallbackFunc,
                m_PPROT_HandleGetCancelMessageHandlerCallbackFunc,
                m_PPROT_DeleteFileOnRebootCallbackFunc);
            return result;

        }
        public int DeInit()
        {
            // The return value of the break call is kept and returned after the fields are
            // cleared.
            int result = PPROT_DE_BreakCallbacks(instance);
            // release references
            m_pStatusProgressMessageHandler = null;
            // Callbacks that still arrive after this point see null handlers and return their
            // fallbacks: -1, 1, or a zero pointer.
            m_pShowMessageHandler = null;
            m_pWrongPasswordHandler = null;
            m_pGetCancelMessageHandler = null;
            m_pDeleteFileOnRebootCallbackMessageHandler = null;
            return result;
        }
        /// <summary>
        /// Converts both URIs with ToString and passes the PassType as a number, so ptUri becomes
        /// 1. A null URI throws NullReferenceException before the library is reached.
        /// </summary>
        public int DoTask(Peru.Uri srcFile, string sPassword, PPEncoderObject.PassType passwordType, Peru.Uri destinationUri)
        {
            string x = destinationUri.ToString();
            return PPROT_DE_DoTask(instance, srcFile.ToString(), sPassword, (int)passwordType, x);
        }
        #endregion

        #region direct callbackmethod
        /// <summary>
        /// Maps getCancel to 1 (true) or 0 (false).
        /// </summary>
        private static  int PPROT_GetCancelMessageHandlerCallback()
        {
            if (m_pGetCancelMessageHandler != null)
            {
                // bool "convert" to int:
                if (m_pGetCancelMessageHandler.getCancel()==false)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
            else
            {
                // With no handler set, for example after DeInit, the library is told to cancel.
                return 1;
            }
        }
        private static void PPROT_DeleteFileOnRebootCallback(
            IntPtr sFileName
)
        {
            // A null pointer is passed on as an empty string rather than being skipped.
            if(m_pDeleteFileOnRebootCallbackMessageHandler!=null) {
                string g = "";
                if (sFileName!=System.IntPtr.Zero) {
                    g = PPBase.getStringFromIntPtr(sFileName);
                }
                m_pDeleteFileOnRebootCallbackMessageHandler.HandleDelayFileToReboot(g);
            }
        }
        /// <summary>
        /// Decodes the optional text, then casts nMsgType to Statustype without a range check. For
        /// example, 10 becomes STATUS_ENDOFDIR, while 20 is passed through as an unnamed Statustype
        /// value.
        /// </summary>
        private static int PPROT_HandleStatusMessageHandlerCallback(int nMsgType, double fValue1, double fValue2, IntPtr sText)
        {
            string text = "";
            if (sText != System.IntPtr.Zero)
            {
                text = PPBase.getStringFromIntPtr(sText);
            }

            // call the excess method:
            if (m_pStatusProgressMessageHandler != null)
            {
                return m_pStatusProgressMessageHandler.handleStatusProgressMessage((Statustype)nMsgType, fValue1, fValue2, text);
            }
            else
            {
                // Without a handler the library receives -1 instead of a handler answer.
                return -1;
            }

        }
        /// <summary>
        /// Converts both optional texts, with a null pointer giving an empty string, and passes
        /// nButtonType through unchanged. The handler's int goes back to the library.
        /// </summary>
        private static int PPROT_ShowMessageCallback(int nButtonType, IntPtr sText1, IntPtr sText2)
        {
            string text1 = "";
            if (sText1 != System.IntPtr.Zero)
            {
                text1 = PPBase.getStringFromIntPtr(sText1);
            }

            string text2 = "";
            if (sText2 != System.IntPtr.Zero)
            {
                text2 = PPBase.getStringFromIntPtr(sText2);
            }
            if (m_pShowMessageHandler != null)
            {
                return m_pShowMessageHandler.showMessage(nButtonType, text1, text2);
            }
            else
            {
                return -1;
            }
        }
        /// <summary>
        /// nResult and nPasswordType are passed by reference, so any change the handler makes
        /// reaches the library when the call returns.
        /// </summary>
        private static IntPtr PPROT_WrongPasswordHandlerCallback(
            ref int nResult,
            ref int nPasswordType,
            IntPtr sPathInArchive
)
        {
            string msg = "";
            if (sPathInArchive != System.IntPtr.Zero)
            {
                msg = PPBase.getStringFromIntPtr(sPathInArchive);
            }
            if (m_pWrongPasswordHandler != null)
            {
                string sNewPwd = m_pWrongPasswordHandler.handleWrongPassword(ref nResult, ref nPasswordType, msg);

                // Copies the new password into CoTaskMem as UTF-16, and a null password yields a
                // zero pointer. The block stays allocated until FreeCoTaskMem runs on it, as the
                // DeleteString callback does.
                IntPtr sData = Marshal.StringToCoTaskMemUni(sNewPwd); // return allocated memory for MarshalAs(UnmanagedType.LPWStr) in struct sending back to the dll
                return sData;
            }
            else
            {
                // Without a handler, nothing is allocated and the library gets a zero pointer.
                IntPtr null_ptr = IntPtr.Zero;
                return null_ptr;
            }
        }
        private static int PPROT_DeleteStringHandlerCallback(IntPtr sText)
        {
            // A zero pointer is ignored. Any other pointer is freed, so the same pointer must not
            // be handed back a second time.
            if (sText != System.IntPtr.Zero)
            {
                // mem is allocated with Marshal.StringToCoTaskMemUni
                Marshal.FreeCoTaskMem(sText);
            }
            // Reports 0 whether or not anything was freed.
            return 0;
        }
        #endregion

        #region Members
        /// <summary>
        /// Set by Init, cleared by DeInit, and read only from the static callbacks. Being static,
        /// these fields are shared by every instance.
        /// </summary>
        private static IShowMessageHandler m_pShowMessageHandler; // a interface to handle the message callback
        private static IWrongPasswordHandler m_pWrongPasswordHandler; // a interface to handle the wrong pass callback
        private static IStatusProgressMessagehandler m_pStatusProgressMessageHandler;
        private static IGetCancelMessageHandler m_pGetCancelMessageHandler;
        private static IDeleteFileOnRebootCallbackMessageHandler m_pDeleteFileOnRebootCallbackMessageHandler;
        #endregion
    }
}
