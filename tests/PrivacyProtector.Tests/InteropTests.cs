/*
 * Drives the encoder, decoder and cleaner through a single Handler that answers every callback
 * from preset fields and records most of them as short text lines in aEvents, so a test can
 * compare the callbacks against an expected list. Each test gets a fresh InteropTests instance,
 * which means its own temporary folder (deleted in Dispose) and its own Handler. Sample archives
 * are made with the Jobs helpers, which follow the same steps as the wizards. Before any test
 * runs, a module initializer points HOME and TMPDIR at a folder belonging to this process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using PrivacyProtector.Interop.classes;
using PrivacyProtector.wizard.classes;
using Xunit;
using PassType = PrivacyProtector.Interop.classes.PPEncoderObject.PassType;
using Uri = Peru.Uri;

// The cleaner test points the temporary folder elsewhere for a while, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrivacyProtector.Tests
{
    internal static class TestEnvironment
    {
        // Settings, logs and temporary files of the test process stay away from the real user's.
        [ModuleInitializer]
        internal static void Redirect()
        {
            // The root folder's name includes the process id, so two test processes running at the
            // same time never share it. The folders are created before the variables point at
            // them.
            string sRoot = Path.Combine(Path.GetTempPath(), "pptests-" + Environment.ProcessId);
            Environment.SetEnvironmentVariable("HOME", Directory.CreateDirectory(Path.Combine(sRoot, "home")).FullName);
            Environment.SetEnvironmentVariable("TMPDIR", Directory.CreateDirectory(Path.Combine(sRoot, "tmp")).FullName);
            // Setting a variable to null removes it from the process environment. On Unix, .NET
            // then derives the config and data folders from the new HOME.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            // The root is removed recursively when the process exits, together with everything the
            // tests left in HOME and TMPDIR.
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Directory.Delete(sRoot, true);
        }
    }

    // Plays every role a worker plays towards part 001.
    internal class Handler : IShowMessageHandler, IWrongPasswordHandler, IStatusProgressMessagehandler, IGetCancelMessageHandler,
        IDeleteFileOnRebootCallbackMessageHandler, IDeleteProgressHandler, ICleanCallbackMessageHandler, IUpdateStateMessageHandler
    {
        /// <summary>
        /// Returned by getCancel. The cancel test sets it before a job starts, and that job then
        /// returns -1.
        /// </summary>
        public bool bCancel;
        /// <summary>
        /// Returned on every wrong-password callback. When it is null, the decoder gives up and
        /// Decrypt returns -1.
        /// </summary>
        public string sRetryPassword;
        public int nWrongPasswords;
        /// <summary>
        /// The cleaner state at which UpdateObjectProgressState answers -1. While it is null, no
        /// state matches, so every call answers 0.
        /// </summary>
        public CleanerState? stopAt;
        /// <summary>
        /// Ids of the cleaner objects whose clean is enabled. The array starts empty, so no object
        /// is cleaned until a test fills it.
        /// </summary>
        public int[] aEnabled = new int[0];
        public List<string> aEvents = new List<string>();
        /// <summary>
        /// Each dst_delete report replaces this array, so after a job it holds the file reported
        /// last.
        /// </summary>
        public byte[] aBytesBeforeDelete; // what the file held when its delete was reported

        /// <summary>
        /// The overwrite test uses 7 to skip the file, 6 to overwrite it and 2 to cancel.
        /// </summary>
        public int nMessageAnswer;
        public int showMessage(int nButtonType, string sText1, string sText2) { aEvents.Add("message " + nButtonType + " " + sText1); return nMessageAnswer; }
        public int handleStatusProgressMessage(Statustype nType, double fValue1, double fValue2, string sText) { return 0; }
        public bool getCancel() { return bCancel; }
        public void HandleDelayFileToReboot(string sFileUri) { aEvents.Add("reboot " + sFileUri); }
        public bool IsObjectCleanEnabled(int nUniqueId) { return aEnabled.Contains(nUniqueId); }

        /// <summary>
        /// Each call counts one wrong password. It always sets nResult to 1 and the type to a
        /// string password, whatever the retry text is.
        /// </summary>
        public string handleWrongPassword(ref int nResult, ref int nPasswordType, string sFileInArchive)
        {
            nWrongPasswords++;
            nResult = 1;
            nPasswordType = (int)PassType.ptString;
            return sRetryPassword;
        }

        public int UpdateDeletionProgress(DeleteStatustype state, string sActualFileName, double fValue)
        {
            aEvents.Add(state + " " + fValue);
            // The file is read while its delete is being reported, so the bytes show whether a
            // wipe changed the file before it disappeared.
            if (state == DeleteStatustype.dst_delete && File.Exists(sActualFileName))
                aBytesBeforeDelete = File.ReadAllBytes(sActualFileName);
            return 0;
        }

        public int UpdateObjectCleanState(int nUniqueId, CleanerResult nResult) { aEvents.Add("result " + nUniqueId + " " + nResult); return 0; }

        public int UpdateObjectProgressState(CleanerState state, int nUniqueId, string sText, double fValue, int nCount)
        {
            aEvents.Add(state + " " + nUniqueId + " " + nCount);
            // A -1 answer makes the cleaner stop. DoClean then returns -1, as the cleaner test
            // checks.
            return state == stopAt ? -1 : 0;
        }
    }

    public class InteropTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts with a new folder and a
        /// fresh Handler.
        /// </summary>
        private readonly string m_sDir = Directory.CreateTempSubdirectory("interop").FullName;
        private readonly Handler m_Handler = new Handler();

        public void Dispose() { Directory.Delete(m_sDir, true); }

        private string At(string sRelative) { return Path.Combine(m_sDir, sRelative); }

        // Encrypts src/a.txt and src/sub/ü.txt with the password into the test's folder.
        private Uri EncryptSample(string sPassword, bool bSelfExtract)
        {
            // With src as the base folder, the files are restored as a.txt and sub/ü.txt below the
            // chosen destination. AssertRestored relies on that layout.
            EncryptionData data = Jobs.NewEncryptionData(At("src"), m_sDir, sPassword,
                Jobs.MakeFile(At("src/a.txt"), "first"), Jobs.MakeFile(At("src/sub/ü.txt"), "second"));
            data.MakeSelfExtract = bSelfExtract;
            // After this call, a self-extracting destination ends in .exe, which
            // MakesASelfExtractingFileThatRestoresWithItsPassword checks.
            data.AutocorrectFileName(data.MakeSelfExtract, false);
            Assert.Equal(2, Jobs.Encrypt(data, m_Handler));
            return data.DestinationUri;
        }

        private void AssertRestored(string sFolder)
        {
            Assert.Equal("first", File.ReadAllText(At(sFolder + "/a.txt")));
            Assert.Equal("second", File.ReadAllText(At(sFolder + "/sub/ü.txt")));
        }

        [Fact]
        public void AsksTheHandlerForTheRightPassword()
        {
            Uri archive = EncryptSample("right one", false);
            m_Handler.sRetryPassword = "right one";
            // The wrong password leads to exactly one handler call. The handler's retry password
            // then restores both files.
            Assert.Equal(2, Jobs.Decrypt(archive, new Uri(At("out")), "wrong one", PassType.ptString, m_Handler));
            Assert.Equal(1, m_Handler.nWrongPasswords);
            AssertRestored("out");

            m_Handler.sRetryPassword = null;
            // Without a retry password, the same decrypt fails as a whole.
            Assert.Equal(-1, Jobs.Decrypt(archive, new Uri(At("out2")), "wrong one", PassType.ptString, m_Handler));
        }

        [Fact]
        public void CancelStopsEncryptionAndDecryption()
        {
            Uri archive = EncryptSample("pass word", false);
            m_Handler.bCancel = true;
            Assert.Equal(-1, Jobs.Decrypt(archive, new Uri(At("out")), "pass word", PassType.ptString, m_Handler));
            EncryptionData data = Jobs.NewEncryptionData(At("src"), m_sDir, "pass word", new Uri(At("src/a.txt")));
            Assert.Equal(-1, Jobs.Encrypt(data, m_Handler));
            // A cancelled encryption leaves no archive at its destination.
            Assert.False(File.Exists(data.DestinationUri.LocalPath));
        }

        [Fact]
        public void AsksBeforeOverwritingAFile()
        {
            Uri archive = EncryptSample("pass word", false), back = new Uri(At("back"));
            Jobs.MakeFile(At("back/a.txt"), "old");
            // The archive holds a.txt and sub/ü.txt, but only back/a.txt exists, so only one
            // overwrite question comes (button type 35).
            m_Handler.nMessageAnswer = 7; // No: the file is skipped
            Assert.Equal(2, Jobs.Decrypt(archive, back, "pass word", PassType.ptString, m_Handler));
            Assert.Equal("old", File.ReadAllText(At("back/a.txt")));
            Assert.Equal("second", File.ReadAllText(At("back/sub/ü.txt")));
            Assert.Single(m_Handler.aEvents, s => s.StartsWith("message 35 The file \"") && s.EndsWith("a.txt\" already exists.\nDo you want to overwrite it?"));

            m_Handler.nMessageAnswer = 6; // Yes
            // On this run, both back/a.txt and back/sub/ü.txt exist, so two more questions come: 1
            // + 2 = 3 events.
            Assert.Equal(2, Jobs.Decrypt(archive, back, "pass word", PassType.ptString, m_Handler));
            AssertRestored("back");
            Assert.Equal(3, m_Handler.aEvents.Count);

            m_Handler.nMessageAnswer = 2; // Cancel
            // Answering Cancel ends the whole decrypt with -1.
            Assert.Equal(-1, Jobs.Decrypt(archive, back, "pass word", PassType.ptString, m_Handler));
        }

        [Fact]
        public void MakesASelfExtractingFileThatRestoresWithItsPassword()
        {
            Uri program = EncryptSample("pass word", true);
            Assert.EndsWith(".exe", program.LocalPath);
            var start = new System.Diagnostics.ProcessStartInfo(program.LocalPath) { RedirectStandardInput = true, RedirectStandardOutput = true };
            using (var process = System.Diagnostics.Process.Start(start))
            {
                // Standard input takes the password, then the destination folder, one per line.
                // Closing the input ends it for the program.
                process.StandardInput.Write("pass word\n" + At("back") + "\n");
                process.StandardInput.Close();
                // The output is read to its end before WaitForExit, so a full output pipe cannot
                // block the child while the test waits.
                Assert.Contains("2 file(s) restored.", process.StandardOutput.ReadToEnd());
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
            AssertRestored("back");
        }

        [Fact]
        public void ScansAndCleansTheUsersTraces()
        {
            // Both variables are saved so that the finally block can restore them for the tests
            // that run later.
            string sTmp = Environment.GetEnvironmentVariable("TMPDIR"), sHome = Environment.GetEnvironmentVariable("HOME");
            // The settings file's place is fixed when PPApp is first made: not in this test's HOME.
            Assert.NotNull(PPApp.Instance);
            Environment.SetEnvironmentVariable("TMPDIR", At("tmp"));
            Environment.SetEnvironmentVariable("HOME", At("home"));
            try
            {
                Jobs.MakeFile(At("tmp/a.tmp"), "trace");
                Jobs.MakeFile(At("tmp/sub/b.tmp"), "trace");
                Jobs.MakeFile(At("home/.local/share/RecentDocuments/doc.desktop"), "trace");
                // A link is a trace; the folder it points to is not.
                Jobs.MakeFile(At("keep/k.txt"), "keep");
                // The link lives in tmp, so the clean removes it, but keep/k.txt must survive.
                Directory.CreateSymbolicLink(At("tmp/link"), At("keep"));
                PPCleanerAppObject cleaner = PPApp.Instance.CreateCleanerAppObject();
                // The scan counts 4 traces for object 1001 and 1 for object 1002, making 5 for
                // group 1000 and for the scan as a whole.
                Assert.Equal(5, cleaner.DoScan(m_Handler));
                Assert.Equal(new[] { "cs_BeginScan 0 0", "cs_NewGroupScan 1000 0",
                    "cs_NewObjectScan 1001 0", "CleanerStateUpdateActionText 1001 0", "cs_ObjectUpdateScan 1001 4", "cs_ObjectEndScan 1001 4",
                    "cs_NewObjectScan 1002 1", "CleanerStateUpdateActionText 1002 0", "cs_ObjectUpdateScan 1002 1", "cs_ObjectEndScan 1002 1",
                    "cs_GroupEndScan 1000 5", "cs_EndScan 0 5" }, m_Handler.aEvents);

                m_Handler.aEvents.Clear();
                m_Handler.aEnabled = new[] { 1001 };
                int nFound = 0;
                Assert.Equal(0, cleaner.DoClean(m_Handler, m_Handler, m_Handler, ref nFound));
                // The clean reports the same 4 traces that the scan found for object 1001, and tmp
                // is left empty.
                Assert.Equal(4, nFound);
                Assert.Empty(Directory.GetFileSystemEntries(At("tmp")));
                Assert.True(File.Exists(At("keep/k.txt")));
                Assert.Contains("CleanerStateCleanUpdateActionText 1001 0", m_Handler.aEvents);
                Assert.Contains("result 1001 cr_ok", m_Handler.aEvents);
                Assert.Contains("cs_ObjectEndClean 1001 1", m_Handler.aEvents);

                // Cleaned again, the object has nothing left to clean.
                m_Handler.aEvents.Clear();
                Assert.Equal(0, cleaner.DoClean(m_Handler, m_Handler, m_Handler, ref nFound));
                Assert.Contains("result 1001 cr_notNecassary", m_Handler.aEvents);

                m_Handler.aEnabled = new[] { 1002 };
                // Object 1002 is stopped as soon as its clean begins, so its recent-documents file
                // stays.
                m_Handler.stopAt = CleanerState.cs_NewObjectClean;
                Assert.Equal(-1, cleaner.DoClean(m_Handler, m_Handler, m_Handler, ref nFound));
                Assert.True(File.Exists(At("home/.local/share/RecentDocuments/doc.desktop")));
                cleaner.Dispose();
            }
            finally
            {
                Environment.SetEnvironmentVariable("TMPDIR", sTmp);
                Environment.SetEnvironmentVariable("HOME", sHome);
            }
        }
    }
}
