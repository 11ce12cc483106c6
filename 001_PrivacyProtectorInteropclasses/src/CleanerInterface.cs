using System;

namespace PrivacyProtector.Interop.classes
{
    /// <summary>
    /// The explicit values 0 and 1 are what travel as message types.
    /// </summary>
    public enum CleanerMessageType
    {
        cmt_ObjectCleanEnabled = 0
        , cmt_UpdateCleanState = 1
    }
    public enum DeleteStatustype
    {
        dst_UseFileAsStateText // = 0
        , dst_wipe // = 1
        , dst_delete // = 2
        // do not change! must be the same as in mailmessage.h ff.
    }

    /// <summary>
    /// cs_BeginScan to cs_EndScan are 0 to 6. cs_BeginClean restarts at 10, so cs_NewGroupClean is
    /// 11 and cs_EndClean is 16. The action-text states are 7 (scan) and 17 (clean); values 8 and
    /// 9 have no name.
    /// </summary>
    public enum CleanerState {cs_BeginScan,cs_NewGroupScan,cs_NewObjectScan,cs_ObjectUpdateScan
                                        ,cs_ObjectEndScan,cs_GroupEndScan,cs_EndScan
                                        ,cs_BeginClean = 10 ,cs_NewGroupClean ,cs_NewObjectClean,cs_ObjectUpdateClean
                                        ,cs_ObjectEndClean,cs_GroupEndClean,cs_EndClean
                                        ,CleanerStateUpdateActionText = 7 ,CleanerStateCleanUpdateActionText = 17
    }
    /// <summary>
    /// Only cr_ok is positive and cr_notNecassary is 0. Every failure, abort or reboot deferral is
    /// negative, so a sign test separates them.
    /// </summary>
    public enum CleanerResult { cr_unknown = -100, cr_AbortedByUser = -5, cr_Error = -4, cr_Exception = -3, cr_peru_Exception = -2, cr_DelayToReboot = -1, cr_notNecassary = 0, cr_ok = 1 }

    public interface IDeleteFileOnRebootCallbackMessageHandler
    {
        void HandleDelayFileToReboot(string sFileUri);
    }
    public interface ICleanCallbackMessageHandler
    {
        // returns true if clean is enabled false if not
        bool IsObjectCleanEnabled(int nUniqueId);
        int UpdateObjectCleanState(int nUniqueId, CleanerResult nResult);
    }
    public interface IDeleteProgressHandler
    {
        int UpdateDeletionProgress(DeleteStatustype state, string sActualFileName, Double fValue);
    }

    public interface IUpdateStateMessageHandler
    {
        // does the same like OnObjectBeginScan ,OnObjectScan, OnObjectEndScan BeginClean OnObjectClean ,OnObjectEndClean,OnGroupBeginScan
        // will allow to anotate different states in scouse of progress bar
        int UpdateObjectProgressState(CleanerState state, int nUniqueId, string sText, Double fValue, int nCount);

    }

}
