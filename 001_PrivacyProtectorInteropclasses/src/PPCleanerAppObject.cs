using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

namespace PrivacyProtector.Interop.classes
{
    /// <summary>
    /// Scans and cleans the privacy traces of the current user: everything in the temporary-files
    /// folder and in the recently-used-documents folder. Group ids are multiples of 1000 and the
    /// ids of a group's objects lie under it (1001, 1002), as SystemCleanerPage maps them back.
    /// Every callback answer of -1 stops the run, which then returns -1.
    /// </summary>
    public class PPCleanerAppObject : IDisposable
    {
        private class TraceObject
        {
            public int nUniqueId;
            public string sText;
            public PrivacyLevel level;
            public string sFolder;
        }

        private const int SYSTEM_GROUP_ID = 1000;
        private const string SYSTEM_GROUP_NAME = "System";

        private ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        // What the last scan found, by object id; DoClean deletes these.
        private Dictionary<int, List<FileSystemInfo>> m_aFoundTraces = new Dictionary<int, List<FileSystemInfo>>();

        /// <summary>
        /// Built on each run, so the folders follow the environment of the moment.
        /// </summary>
        private static TraceObject[] GetTraceObjects()
        {
            string sRecentFolder = OperatingSystem.IsWindows()
                ? Environment.GetFolderPath(Environment.SpecialFolder.Recent, Environment.SpecialFolderOption.DoNotVerify)
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "RecentDocuments");
            return new TraceObject[] {
                new TraceObject { nUniqueId = SYSTEM_GROUP_ID + 1, sText = "Temporary files", level = PrivacyLevel.pl_dubious, sFolder = Path.GetTempPath() },
                new TraceObject { nUniqueId = SYSTEM_GROUP_ID + 2, sText = "Recently used documents", level = PrivacyLevel.pl_critical, sFolder = sRecentFolder } };
        }

        /// <summary>
        /// Every file and folder below the folder, each folder before its contents. A link to a
        /// folder is a trace itself; what it points to is not searched.
        /// </summary>
        private static void FindTraces(DirectoryInfo folder, List<FileSystemInfo> aTraces)
        {
            foreach (FileSystemInfo entry in folder.EnumerateFileSystemInfos("*", new EnumerationOptions { IgnoreInaccessible = true, AttributesToSkip = 0 }))
            {
                aTraces.Add(entry);
                if (entry is DirectoryInfo && entry.LinkTarget == null)
                    FindTraces((DirectoryInfo)entry, aTraces);
            }
        }

        private static List<FileSystemInfo> FindTraces(string sFolder)
        {
            List<FileSystemInfo> aTraces = new List<FileSystemInfo>();
            if (Directory.Exists(sFolder))
                FindTraces(new DirectoryInfo(sFolder), aTraces);
            return aTraces;
        }

        // true when the handler answers -1
        private static bool Stopped(IUpdateStateMessageHandler pUpdateStateHandler, CleanerState state, int nUniqueId, string sText, double fValue, int nCount)
        {
            return pUpdateStateHandler.UpdateObjectProgressState(state, nUniqueId, sText, fValue, nCount) == -1;
        }

        public string GetUniqueGroupName(int nUniqueId)
        {
            return nUniqueId == SYSTEM_GROUP_ID ? SYSTEM_GROUP_NAME : "";
        }

        /// <summary>
        /// Reports begin, the group, then per object its start (with its PrivacyLevel), the folder
        /// it searches as action text, trace count and end (with the count), then the group's end
        /// and the end (with the total). Returns the number of traces found.
        /// </summary>
        public int DoScan(IUpdateStateMessageHandler pUpdateStateHandler)
        {
            TraceObject[] aObjects = GetTraceObjects();
            int nTotal = 0;
            m_aFoundTraces.Clear();
            if (Stopped(pUpdateStateHandler, CleanerState.cs_BeginScan, 0, "Scanning the system...", 0, 0)
                || Stopped(pUpdateStateHandler, CleanerState.cs_NewGroupScan, SYSTEM_GROUP_ID, SYSTEM_GROUP_NAME, 0, 0))
                return -1;
            for (int i = 0; i < aObjects.Length; i++)
            {
                TraceObject obj = aObjects[i];
                double fStart = (double)i / aObjects.Length, fProgress = (double)(i + 1) / aObjects.Length;
                if (Stopped(pUpdateStateHandler, CleanerState.cs_NewObjectScan, obj.nUniqueId, obj.sText, fStart, (int)obj.level)
                    || Stopped(pUpdateStateHandler, CleanerState.CleanerStateUpdateActionText, obj.nUniqueId, "Scanning: " + obj.sFolder, fStart, 0))
                    return -1;
                List<FileSystemInfo> aTraces = FindTraces(obj.sFolder);
                m_aFoundTraces[obj.nUniqueId] = aTraces;
                nTotal += aTraces.Count;
                if (Stopped(pUpdateStateHandler, CleanerState.cs_ObjectUpdateScan, obj.nUniqueId, obj.sText, fProgress, aTraces.Count)
                    || Stopped(pUpdateStateHandler, CleanerState.cs_ObjectEndScan, obj.nUniqueId, obj.sText, fProgress, aTraces.Count))
                    return -1;
            }
            if (Stopped(pUpdateStateHandler, CleanerState.cs_GroupEndScan, SYSTEM_GROUP_ID, SYSTEM_GROUP_NAME, 1.0, nTotal)
                || Stopped(pUpdateStateHandler, CleanerState.cs_EndScan, 0, "", 1.0, nTotal))
                return -1;
            log.Info("scan found " + nTotal + " traces");
            return nTotal;
        }

        /// <summary>
        /// Cleans the objects the clean handler enables: deletes the traces the last scan found
        /// (found now if none ran), contents before their folders. An entry that cannot be deleted
        /// goes to the reboot handler, which makes the object's result cr_DelayToReboot; an object
        /// with no trace left ends as cr_notNecassary. The folder being cleaned goes out as action
        /// text. The object and group ends carry the CleanerResult; nTotalFoundCount gets the number
        /// of traces met.
        /// Returns the number of traces that could be neither deleted nor delayed.
        /// </summary>
        public int DoClean(ICleanCallbackMessageHandler pCleanHandler, IUpdateStateMessageHandler pUpdateStateHandler, IDeleteFileOnRebootCallbackMessageHandler pRebootHandler, ref int nTotalFoundCount)
        {
            TraceObject[] aObjects = GetTraceObjects();
            int nErrors = 0;
            CleanerResult groupResult = CleanerResult.cr_notNecassary;
            nTotalFoundCount = 0;
            if (Stopped(pUpdateStateHandler, CleanerState.cs_BeginClean, 0, "Cleaning the system...", 0, 0)
                || Stopped(pUpdateStateHandler, CleanerState.cs_NewGroupClean, SYSTEM_GROUP_ID, SYSTEM_GROUP_NAME, 0, 0))
                return -1;
            for (int i = 0; i < aObjects.Length; i++)
            {
                TraceObject obj = aObjects[i];
                double fStart = (double)i / aObjects.Length, fProgress = (double)(i + 1) / aObjects.Length;
                if (!pCleanHandler.IsObjectCleanEnabled(obj.nUniqueId))
                    continue;
                if (Stopped(pUpdateStateHandler, CleanerState.cs_NewObjectClean, obj.nUniqueId, obj.sText, fStart, (int)obj.level)
                    || Stopped(pUpdateStateHandler, CleanerState.CleanerStateCleanUpdateActionText, obj.nUniqueId, "Cleaning: " + obj.sFolder, fStart, 0))
                    return -1;
                List<FileSystemInfo> aTraces;
                if (!m_aFoundTraces.TryGetValue(obj.nUniqueId, out aTraces))
                    aTraces = FindTraces(obj.sFolder);
                CleanerResult result = CleanerResult.cr_ok;
                int nFound = 0;
                for (int j = aTraces.Count - 1; j >= 0; j--)
                {
                    int nResult = DeleteTrace(aTraces[j], pRebootHandler);
                    if (nResult != 0)
                        nFound++;
                    if (nResult == -2)
                        result = (CleanerResult)Math.Min((int)result, (int)CleanerResult.cr_DelayToReboot);
                    else if (nResult < 0)
                    {
                        nErrors++;
                        result = CleanerResult.cr_Error;
                    }
                }
                nTotalFoundCount += nFound;
                if (nFound == 0)
                    result = CleanerResult.cr_notNecassary;
                else
                    groupResult = groupResult == CleanerResult.cr_notNecassary ? result : (CleanerResult)Math.Min((int)groupResult, (int)result);
                if (Stopped(pUpdateStateHandler, CleanerState.cs_ObjectUpdateClean, obj.nUniqueId, obj.sText, fProgress, nFound)
                    || pCleanHandler.UpdateObjectCleanState(obj.nUniqueId, result) == -1
                    || Stopped(pUpdateStateHandler, CleanerState.cs_ObjectEndClean, obj.nUniqueId, obj.sText, fProgress, (int)result))
                    return -1;
            }
            if (Stopped(pUpdateStateHandler, CleanerState.cs_GroupEndClean, SYSTEM_GROUP_ID, SYSTEM_GROUP_NAME, 1.0, (int)groupResult)
                || Stopped(pUpdateStateHandler, CleanerState.cs_EndClean, 0, "", 1.0, nTotalFoundCount))
                return -1;
            log.Info("clean met " + nTotalFoundCount + " traces, errors: " + nErrors);
            return nErrors;
        }

        /// <summary>
        /// 1 deleted, 0 gone already, else the failure codes of PPApp.HandleDeleteFailure.
        /// </summary>
        private static int DeleteTrace(FileSystemInfo trace, IDeleteFileOnRebootCallbackMessageHandler pRebootHandler)
        {
            trace.Refresh();
            if (!trace.Exists)
                return 0;
            try
            {
                // Windows does not delete a read-only file; a link's target is left as it is.
                if (trace is FileInfo file && file.IsReadOnly && file.LinkTarget == null)
                    file.IsReadOnly = false;
                trace.Delete();
                return 1;
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return PPApp.Instance.HandleDeleteFailure(trace.FullName, e, pRebootHandler);
            }
        }

        /// <summary>
        /// Drops what the last scan found.
        /// </summary>
        public void Dispose()
        {
            m_aFoundTraces.Clear();
        }
    }
}
