/*
 * Bridges a native crypting engine's callbacks to the UI. Each handler method raises its event
 * with this worker as sender and hands the subscriber's answer back to the caller. When nothing is
 * subscribed, message and status calls return 0, password requests return an empty string, and
 * getCancel returns true. The constructor enables cancellation but attaches no DoWork handler, so
 * a subclass must supply the work itself.
 */
using System.ComponentModel;
using Common.Logging;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using System.Windows.Forms;
using System.Windows.Controls;
using System.Windows;

namespace PrivacyProtector.wizard.classes
{
    [DesignerCategory("Code")]
    public class CryptingBackgroundWorker : Common.AshBackgroundWorker, PrivacyProtector.Interop.classes.IShowMessageHandler, PrivacyProtector.Interop.classes.IStatusProgressMessagehandler,
        PrivacyProtector.Interop.classes.IGetCancelMessageHandler
    {

        // delegates and event handler
        public delegate int UpdateStatusEventHandler(object sender, PrivacyProtector.Interop.classes.Statustype nType, double fValue1, double fValue2, string sText);
        public event UpdateStatusEventHandler UpdateStatus;

        public delegate int ShowMessageEventHandler(object sender, int nButtonType, string sText1, string sText2);
        public event ShowMessageEventHandler ShowMessage;

        public delegate bool GetCancelMessageEventHandler();
        public event GetCancelMessageEventHandler GetCancel;


        public delegate string WrongPasswordEventHandler(object sender, ref int nResult, ref int nPasswordType, string sFileInArchive);
        public event WrongPasswordEventHandler WrongPasswordHandler;



        private WizardBaseData m_data;
        private ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        
        public CryptingBackgroundWorker(WizardBaseData data)
        {
            m_data = data;

            this.WorkerSupportsCancellation = true;
        }
        /// <summary>
        /// Requests cancellation only when IsAborted has changed and is now true; any other
        /// property change is ignored.
        /// </summary>
        void data_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == WizardBaseData.IsAbortedPropertyName)
            {
                if (m_data.IsAborted)
                {
                    CancelAsync();
                }
            }
        }

        /// <summary>
        /// The subscriber's return value goes back to the engine unchanged; without a subscriber
        /// the answer is 0.
        /// </summary>
        public int showMessage(int nButtonType, string sText1, string sText2)
        {
            if (ShowMessage != null)
            {
                return ShowMessage(this, nButtonType, sText1, sText2);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Status and progress reports go to UpdateStatus; the answer is 0 when nobody listens.
        /// </summary>
        public int handleStatusProgressMessage(PrivacyProtector.Interop.classes.Statustype nType, double fValue1, double fValue2, string sText)
        {
            if (UpdateStatus != null)
            {
                return UpdateStatus(this, nType, fValue1, fValue2, sText);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// The result code and password type are passed by reference so the subscriber can change
        /// them for the caller; the returned string is the subscriber's answer, empty when none is
        /// attached.
        /// </summary>
        public string handleWrongPassword(ref int nResult, ref int nPasswordType, string sFileInArchive)
        {
            if (WrongPasswordHandler != null)
            {
                return WrongPasswordHandler(this, ref nResult, ref nPasswordType, sFileInArchive);
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// With no subscriber this answers true, unlike the other callbacks, whose defaults are 0
        /// or empty.
        /// </summary>
        public bool getCancel()
        {
            if (GetCancel != null)
            {
                return GetCancel();
            }
            else
            {
                return true;
            }
        }



    }
}
