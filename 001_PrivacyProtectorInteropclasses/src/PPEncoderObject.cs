/*
 * Bridges the native encryption routine in privprot_shared.dll to managed handler interfaces,
 * building the job up over several calls. Init stores handlers in static fields and registers five
 * static delegates. SetPassword, StartTask, SetBaseFolder, AddFile and DoTask each forward the
 * inherited instance and their arguments to one import and return its int unchanged. While the
 * library works, it calls back through the delegates, which decode UTF-16 pointers and forward to
 * the stored handlers. DeInit unregisters the callbacks and clears the handlers. The static
 * handler fields mean every instance shares one set, and a later Init replaces it.
 */
using System;
using System.Runtime.InteropServices;
using PrivacyProtector.Interop.classes;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

namespace PrivacyProtector.Interop.classes
{
    public class PPEncoderObject : PPBase
    {
        // enums
        public enum PassStrength {
             /// <summary>
             /// Weak to best rise from 0 to 3, so a higher number means a stronger rating.
             /// </summary>
             StrengthWeak // = 0
            , StrengthMedium // = 1
            , StrengthGood // = 2
            , StrengthBest // = 3
            , ppsNone = -1 // no strength to show
        }
        /// <summary>
        /// Sent to the library as int: ptString is 0, ptUri 1 and ptDrive 2. The decoder's DoTask
        /// uses this same enum.
        /// </summary>
        public enum PassType {
             ptString // = 0
            , ptUri // = 1
            , ptDrive // = 2
        }
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        private delegate int ShowMessageHandlerCallbackFunc(
             int nButtonType
            ,IntPtr sText1
            ,IntPtr sText2
);
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        private delegate IntPtr WrongPasswordHandlerCallbackFunc(
             ref int nResult
            ,ref int nPasswordType
            ,IntPtr sPathInArchive
);
        #region Imports
        /// <summary>
        /// Takes five callbacks in a fixed order: message, string release, status, cancel and
        /// reboot delete. Unlike the decoder's registration, there is no wrong-password slot.
        /// </summary>
        [DllImport("privprot_shared.dll", EntryPoint="PPROT_EN_InitCallbacks", ExactSpelling=true, CallingConvention=CallingConvention.Winapi)]
        private static extern int PPROT_EN_InitCallbacks(/*HANDLE*/ System.IntPtr pEncoderDecoderObject, [MarshalAs(UnmanagedType.FunctionPtr)] PPEncoderObject.ShowMessageHandlerCallbackFunc ShowMessageHandlerCallbackPtr, [MarshalAs(UnmanagedType.FunctionPtr)] PPEncoderObject.DeleteStringHandlerCallbackFunc DeleteStringHandlerCallbackPtr, [MarshalAs(UnmanagedType.FunctionPtr)] PPEncoderObject.HandleStatusMessageHandlerCallbackFunc HandleStatusMessageHandlerCallbackPtr, [MarshalAs(UnmanagedType.FunctionPtr)] PPEncoderObject.HandleGetCancelHandlerCallbackFunc HandleGetCancelHandlerCallbackPtr, [MarshalAs(UnmanagedType.FunctionPtr)] PPEncoderObject.DeleteFileOnRebootCallbackFunc deleteFileOnRebootCallbackPtr
);
        [DllImport("privprot_shared.dll", EntryPoint="PPROT_EN_BreakCallbacks", ExactSpelling=true, CallingConvention=CallingConvention.Winapi)]
        private static extern int PPROT_EN_BreakCallbacks(/*HANDLE*/ System.IntPtr pEncoderDecoderObject
);
        /// <summary>
        /// The password travels as UTF-16 together with its PassType number.
        /// </summary>
        [DllImport("privprot_shared.dll", EntryPoint="PPROT_EN_Encryption_SetPassword", ExactSpelling=true, CallingConvention=CallingConvention.Winapi)]
        private static extern int PPROT_EN_Encryption_SetPassword(/*HANDLE*/ System.IntPtr pEncoderDecoderObject, [MarshalAs(UnmanagedType.LPWStr)] string sPassword, int nPasswordType
);
        /// <summary>
        /// The three options are ints, which StartTask fills with 1 or 0 from its bools.
        /// </summary>
        [DllImport("privprot_shared.dll", EntryPoint="PPROT_EN_Encryption_StartTask", ExactSpelling=true, CallingConvention=CallingConvention.Winapi)]
        private static extern int PPROT_EN_Encryption_StartTask(/*HANDLE*/ System.IntPtr pEncoderDecoderObject, [MarshalAs(UnmanagedType.LPWStr)] string sDestinationFile, int nUseCompression, int nMakeSelfExtracting, int nVerify
);
        /// <summary>
        /// One import serves two wrappers: SetBaseFolder passes nMode 0 and AddFile passes 1.
        /// </summary>
        [DllImport("privprot_shared.dll", EntryPoint="PPROT_EN_Encryption_AddItem", ExactSpelling=true, CallingConvention=CallingConvention.Winapi)]
        private static extern int PPROT_EN_Encryption_AddItem(/*HANDLE*/ System.IntPtr pEncoderDecoderObject, [MarshalAs(UnmanagedType.LPWStr)] string sDestinationFile, int nMode
);
        [DllImport("privprot_shared.dll", EntryPoint="PPROT_EN_Encryption_DoTask", ExactSpelling=true, CallingConvention=CallingConvention.Winapi)]
        private static extern int PPROT_EN_Encryption_DoTask(/*HANDLE*/ System.IntPtr pEncoderDecoderObject
);
        #endregion
        /// <summary>
        /// Receives a string pointer to release, which the handler frees with FreeCoTaskMem.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        private delegate int DeleteStringHandlerCallbackFunc(
            IntPtr sText
);
        /// <summary>
        /// nMsgType is cast to Statustype on arrival, and the two doubles and the text are passed
        /// through.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        private delegate int HandleStatusMessageHandlerCallbackFunc(
             int nMsgType
            ,double fValue1
            ,double fValue2
            ,IntPtr sText
);
        /// <summary>
        /// Returns 1 to cancel and 0 to continue.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        private delegate int HandleGetCancelHandlerCallbackFunc(
);
        [UnmanagedFunctionPointer(CallingConvention.Winapi)]
        private delegate void DeleteFileOnRebootCallbackFunc(
            IntPtr sFileName
);
        // variables
        private ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        // eof variables
        public PPEncoderObject(IntPtr _Instance) : base(_Instance)
        {
        }
        #region intern(public), abstract public 
        /// <summary>
        /// Stores the handlers first, so callbacks raised as soon as registration happens find
        /// them. Null handlers are accepted, and their callbacks then return fallbacks. The
        /// library's result is returned as is.
        /// </summary>
        public int Init(
            IShowMessageHandler pMessageHandler,
            IStatusProgressMessagehandler pStatusProgressMessageHandler,
            IGetCancelMessageHandler pGetCancelMessageHandler,
            IDeleteFileOnRebootCallbackMessageHandler pDeleteFileOnRebootCallbackMessageHandler
)
        {
            m_pStatusProgressMessageHandler = pStatusProgressMessageHandler;
            m_pShowMessageHandler = pMessageHandler;

            m_pGetCancelMessageHandler = pGetCancelMessageHandler;
            m_pDeleteFileOnRebootCallbackMessageHandler = pDeleteFileOnRebootCallbackMessageHandler;

            // The argument order has to match the import's parameter order, because all five
            // arguments are delegates of different types.
            int result = PPROT_EN_InitCallbacks(
                instance,
                m_PPROT_ShowMessageHandlerCallbackFunc,
                m_PPROT_DeleteStringHandlerCallbackFunc,
                m_PPROT_HandleStatusMessageHandlerCallbackFunc,
                m_PPROT_HandleGetCancelMessageHandlerCallbackFunc,
                m_PPROT_DeleteFileOnRebootCallbackFunc);
            return result;

        }
        public int DeInit()
        {
            // The break result is saved and returned after the handler fields are cleared.
            int result = PPROT_EN_BreakCallbacks(instance);
            // release references
            m_pStatusProgressMessageHandler = null;
            m_pShowMessageHandler = null;
            // Callbacks arriving after this see null handlers and fall back to -1 or 1.
            m_pGetCancelMessageHandler = null;
            m_pDeleteFileOnRebootCallbackMessageHandler = null;
            return result;
        }
        // direct callback methodes
        private static int PPROT_GetCancelMessageHandlerCallback()
        {
            // Maps getCancel to 1 (true) or 0 (false).
            if (m_pGetCancelMessageHandler!=null)
            {
                // bool "convert" to int:
                if (m_pGetCancelMessageHandler.getCancel() == false)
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
                // Without a handler, for example after DeInit, the library is told to cancel.
                return 1;
            }
        }
        private static void PPROT_DeleteFileOnRebootCallback(
            IntPtr sFileName
)
        {
            // A null pointer is forwarded as an empty file name.
            if(m_pDeleteFileOnRebootCallbackMessageHandler!=null) {
                string g = "";
                if (sFileName!=System.IntPtr.Zero) {
                    g = PPBase.getStringFromIntPtr(sFileName);
                }
                m_pDeleteFileOnRebootCallbackMessageHandler.HandleDelayFileToReboot(g);
            }
        }
        /// <summary>
        /// Casts nMsgType to Statustype without a range check, so 11 becomes STATUS_BEGINCRYPT and
        /// an unnamed number such as 20 passes through as is. Returns the handler's int, or -1 when
        /// no handler is set.
        /// </summary>
        private static int PPROT_HandleStatusMessageHandlerCallback(
            int nMsgType
            ,double fValue1
            ,double fValue2
            ,IntPtr sText
)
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
                return -1;
            }

        }
        /// <summary>
        /// Both texts default to an empty string when the library passes a null pointer.
        /// </summary>
        private static int PPROT_ShowMessageCallback(
             int nButtonType
            ,IntPtr sText1
            ,IntPtr sText2
)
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
            // call the excess method:
            if (m_pShowMessageHandler != null)
            {
                return m_pShowMessageHandler.showMessage(nButtonType, text1, text2);
            }
            else
            {
                // -1 tells the library that no message handler was available.
                return -1;
            }
        }
        /// <summary>
        /// Forwards the password and its PassType number, so ptDrive is sent as 2.
        /// </summary>
        public int SetPassword(string sPassword, PassType passwordType)
        {
            int value = PPROT_EN_Encryption_SetPassword(instance, sPassword, (int)passwordType);
            return value;
        }
        /// <summary>
        /// Turns each bool into 1 or 0. For example, (uri, true, false, true) sends 1, 0, 1. A null
        /// URI throws NullReferenceException before the library is called.
        /// </summary>
        public int StartTask(Peru.Uri destinationUri, bool bUseCompression, bool bMakeSelfExtracting, bool bVerify)
        {
            int value = PPROT_EN_Encryption_StartTask(
                instance,
                destinationUri.ToString(),
                bUseCompression == true ? 1 : 0,
                bMakeSelfExtracting == true ? 1 : 0,
                bVerify == true ? 1 : 0);
            return value;
        }
        /// <summary>
        /// Mode 0 of the shared add-item import, with the URI converted by ToString.
        /// </summary>
        public int SetBaseFolder(Peru.Uri uri)
        {
            int value = PPROT_EN_Encryption_AddItem(instance, uri.ToString(), 0);
            return value;
        }
        /// <summary>
        /// Mode 1 of the shared add-item import, used for each single file.
        /// </summary>
        public int AddFile(Peru.Uri Uri)
        {
            int value = PPROT_EN_Encryption_AddItem(instance, Uri.ToString(), 1);
            return value;
        }
        /// <summary>
        /// Runs the job set up by the earlier calls and returns the library's int unchanged.
        /// </summary>
        public int DoTask()
        {
            int value = PPROT_EN_Encryption_DoTask(instance);
            return value;
        }
        /// <summary>
        /// A zero pointer is ignored. Any other pointer is freed once, so it must not be handed
        /// back twice.
        /// </summary>
        private static int PPROT_DeleteStringHandlerCallback(IntPtr sText)
        {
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
        /// Set by Init and cleared by DeInit. Because these fields are static, all instances and
        /// the static callbacks share them.
        /// </summary>
        private static IShowMessageHandler m_pShowMessageHandler; // a interface to handle the message callback
        private static IStatusProgressMessagehandler m_pStatusProgressMessageHandler;

        private static IGetCancelMessageHandler m_pGetCancelMessageHandler;
        private static IDeleteFileOnRebootCallbackMessageHandler m_pDeleteFileOnRebootCallbackMessageHandler;

        /// <summary>
        /// Static fields keep these delegates reachable while the type is loaded, so the function
        /// pointers passed to PPROT_EN_InitCallbacks stay valid for the library.
        /// </summary>
        private static PPEncoderObject.HandleGetCancelHandlerCallbackFunc m_PPROT_HandleGetCancelMessageHandlerCallbackFunc =
            delegate() {
                return PPROT_GetCancelMessageHandlerCallback();
            };
        private static PPEncoderObject.ShowMessageHandlerCallbackFunc m_PPROT_ShowMessageHandlerCallbackFunc =
            delegate(int value1, IntPtr value2, IntPtr value3) {
                return PPROT_ShowMessageCallback(value1, value2, value3);
            };
        private static PPEncoderObject.DeleteStringHandlerCallbackFunc m_PPROT_DeleteStringHandlerCallbackFunc =
            delegate(IntPtr value1) {
                return PPROT_DeleteStringHandlerCallback(value1);
            };
        private static PPEncoderObject.HandleStatusMessageHandlerCallbackFunc m_PPROT_HandleStatusMessageHandlerCallbackFunc =
            delegate(int value1, double value2, double value3, IntPtr value4) {
                return PPROT_HandleStatusMessageHandlerCallback(value1, value2, value3, value4);
            };

        private static PPEncoderObject.DeleteFileOnRebootCallbackFunc m_PPROT_DeleteFileOnRebootCallbackFunc =
            delegate(IntPtr value1) {
                PPROT_DeleteFileOnRebootCallback(value1);
            };
        #endregion
    }
}
