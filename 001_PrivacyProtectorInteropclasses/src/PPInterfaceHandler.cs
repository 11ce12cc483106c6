using System;

namespace PrivacyProtector.Interop.classes
{
    #region interface methodes

    ///////////////////////////////////////////
    // shows a mesagebox ans returns a value //
    ///////////////////////////////////////////
    public interface IShowMessageHandler
    {
        int showMessage(int nButtonType, string sText1, string sText2);
    }

    ////////////////////////////////////////////
    // creats status messages to display them //
    ////////////////////////////////////////////
    public enum Statustype { st_DoProgress , st_BeginAction , st_EndAction 
                                , st_ChangeActionText , st_SkippedActions
                                , st_GetCancel, st_InitializeEncoder, st_FinishedEncoder
                                , st_StartMail, st_FinishedMail
                                , STATUS_ENDOFDIR = 10, STATUS_BEGINCRYPT, STATUS_BEGINDECRYPT, STATUS_BEGINDELETE }

    /// <summary>
    /// Statustype runs from st_DoProgress 0 to st_FinishedMail 9, then STATUS_ENDOFDIR 10 to
    /// STATUS_BEGINDELETE 13. Values arrive cast straight from the library's int.
    /// </summary>
    public interface IStatusProgressMessagehandler
    {
        int handleStatusProgressMessage(Statustype nType, double fValue1, double fValue2, string sText); 
    }


    public enum PrivacyLevel
    {
                /// <summary>
                /// Starting at -2 makes the implicit values pl_okay -1, pl_dubious 0 and
                /// pl_critical 1.
                /// </summary>
                pl_unknown = -2 
                , pl_okay // =-1,
                , pl_dubious, // = 0,
                 pl_critical // = 1
    }


    ///////////////////////////////////
    // create a callback for password//
    ///////////////////////////////////
    public interface IWrongPasswordHandler
    {
        /// <summary>
        /// The returned string is copied into COM task memory for the library. Returning null
        /// offers no password.
        /// </summary>
        String handleWrongPassword(ref int nResult, ref int nPasswordType, string sFileInArchive); 
    }

    public interface IGetCancelMessageHandler
    {
        /// <summary>
        /// true is sent to the library as 1 (cancel), and false as 0.
        /// </summary>
        bool getCancel();
    }
    #endregion    
}
