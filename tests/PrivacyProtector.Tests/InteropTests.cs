using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using PrivacyProtector.Interop.classes;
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
            string sRoot = Path.Combine(Path.GetTempPath(), "pptests-" + Environment.ProcessId);
            Environment.SetEnvironmentVariable("HOME", Directory.CreateDirectory(Path.Combine(sRoot, "home")).FullName);
            Environment.SetEnvironmentVariable("TMPDIR", Directory.CreateDirectory(Path.Combine(sRoot, "tmp")).FullName);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Directory.Delete(sRoot, true);
        }
    }

    // Plays every role a worker plays towards part 001.
    internal class Handler : IShowMessageHandler, IWrongPasswordHandler, IStatusProgressMessagehandler, IGetCancelMessageHandler,
        IDeleteFileOnRebootCallbackMessageHandler, IDeleteProgressHandler, ICleanCallbackMessageHandler, IUpdateStateMessageHandler
    {
        public bool bCancel;
        public string sRetryPassword;
        public int nWrongPasswords;
        public CleanerState? stopAt;
        public int[] aEnabled = new int[0];
        public List<string> aEvents = new List<string>();
        public byte[] aBytesBeforeDelete; // what the file held when its delete was reported

        public int nMessageAnswer;
        public int showMessage(int nButtonType, string sText1, string sText2) { aEvents.Add("message " + nButtonType + " " + sText1); return nMessageAnswer; }
        public int handleStatusProgressMessage(Statustype nType, double fValue1, double fValue2, string sText) { return 0; }
        public bool getCancel() { return bCancel; }
        public void HandleDelayFileToReboot(string sFileUri) { aEvents.Add("reboot " + sFileUri); }
        public bool IsObjectCleanEnabled(int nUniqueId) { return aEnabled.Contains(nUniqueId); }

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
            if (state == DeleteStatustype.dst_delete && File.Exists(sActualFileName))
                aBytesBeforeDelete = File.ReadAllBytes(sActualFileName);
            return 0;
        }

        public int UpdateObjectCleanState(int nUniqueId, CleanerResult nResult) { aEvents.Add("result " + nUniqueId + " " + nResult); return 0; }

        public int UpdateObjectProgressState(CleanerState state, int nUniqueId, string sText, double fValue, int nCount)
        {
            aEvents.Add(state + " " + nUniqueId + " " + nCount);
            return state == stopAt ? -1 : 0;
        }
    }

    public class InteropTests : IDisposable
    {
        private readonly string m_sDir = Directory.CreateTempSubdirectory("interop").FullName;
        private readonly Handler m_Handler = new Handler();

        public void Dispose() { Directory.Delete(m_sDir, true); }

        private string At(string sRelative) { return Path.Combine(m_sDir, sRelative); }

        private Uri MakeFile(string sRelative, int nSize)
        {
            string sPath = At(sRelative);
            Directory.CreateDirectory(Path.GetDirectoryName(sPath));
            File.WriteAllBytes(sPath, Pattern(nSize));
            return new Uri(sPath);
        }

        private static byte[] Pattern(int nSize) { return Enumerable.Range(0, nSize).Select(i => (byte)(i * 7 % 251)).ToArray(); }

        // The steps and checks of EncryptingBackgroundWorker.
        private int Encrypt(Uri archive, string sPassword, PassType passwordType, Uri baseUri, params Uri[] aFiles)
        {
            using (PPEncoderObject encoder = PPApp.Instance.CreateEncoderObject())
            {
                int nResult = encoder.Init(m_Handler, m_Handler, m_Handler, m_Handler);
                if (nResult >= 0)
                    nResult = encoder.StartTask(archive, true, false, true);
                if (nResult > 0)
                    nResult = encoder.SetPassword(sPassword, passwordType);
                if (nResult > 0)
                    nResult = encoder.SetBaseFolder(baseUri);
                for (int i = 0; i < aFiles.Length && nResult > 0; i++)
                    nResult = encoder.AddFile(aFiles[i]);
                if (nResult > 0)
                {
                    nResult = encoder.DoTask();
                    encoder.DeInit();
                }
                return nResult;
            }
        }

        // The steps of DecryptingBackgroundWorker.
        private int Decrypt(Uri archive, string sPassword, PassType passwordType, Uri destination)
        {
            using (PPDecoderObject decoder = PPApp.Instance.CreateDecoderObject())
            {
                int nResult = decoder.Init(m_Handler, m_Handler, m_Handler, m_Handler, m_Handler);
                return nResult >= 0 ? decoder.DoTask(archive, sPassword, passwordType, destination) : nResult;
            }
        }

        // Encrypts base/a.txt and base/sub dir/ü b.bin into my.ppx with the password.
        private Uri EncryptSample(string sPassword, PassType passwordType)
        {
            Uri archive = new Uri(At("my" + PPApp.Instance.GetFileExtensionSave()));
            Assert.Equal(2, Encrypt(archive, sPassword, passwordType, new Uri(At("base")),
                MakeFile("base/a.txt", 1000), MakeFile("base/sub dir/ü b.bin", 200000)));
            Assert.True(PPApp.Instance.IsEncryptedFile(archive));
            return archive;
        }

        private void AssertRestored(string sFolder)
        {
            foreach (string sFile in new[] { "a.txt", "sub dir/ü b.bin" })
                Assert.Equal(File.ReadAllBytes(At("base/" + sFile)), File.ReadAllBytes(At(sFolder + "/" + sFile)));
        }

        [Fact]
        public void EncryptsNestedFilesAndDecryptsThemIntoAnotherFolder()
        {
            Uri archive = EncryptSample("Typed pässword 1", PassType.ptString);
            Assert.Equal(2, Decrypt(archive, "Typed pässword 1", PassType.ptString, new Uri(At("out"))));
            AssertRestored("out");
        }

        [Fact]
        public void EncryptsWithAKeyFile()
        {
            Uri key = new Uri(At("key.bin"));
            Assert.Equal(1, PPApp.Instance.TryCreatePasswordFile(key));
            Uri archive = EncryptSample(key.LocalPath, PassType.ptUri);
            Assert.Equal(2, Decrypt(archive, key.ToString(), PassType.ptUri, new Uri(At("out"))));
            AssertRestored("out");
        }

        [Fact]
        public void AsksTheHandlerForTheRightPassword()
        {
            Uri archive = EncryptSample("right one", PassType.ptString);
            m_Handler.sRetryPassword = "right one";
            Assert.Equal(2, Decrypt(archive, "wrong one", PassType.ptString, new Uri(At("out"))));
            Assert.Equal(1, m_Handler.nWrongPasswords);
            AssertRestored("out");

            m_Handler.sRetryPassword = null;
            Assert.Equal(-1, Decrypt(archive, "wrong one", PassType.ptString, new Uri(At("out2"))));
        }

        [Fact]
        public void CancelStopsEncryptionAndDecryption()
        {
            Uri archive = EncryptSample("pass word", PassType.ptString);
            m_Handler.bCancel = true;
            Assert.Equal(-1, Decrypt(archive, "pass word", PassType.ptString, new Uri(At("out"))));
            Uri archive2 = new Uri(At("second.ppx"));
            Assert.Equal(-1, Encrypt(archive2, "pass word", PassType.ptString, new Uri(At("base")), MakeFile("base/c.txt", 10)));
            Assert.False(File.Exists(archive2.LocalPath));
        }

        [Fact]
        public void DeletesFilesWithAndWithoutWipeAndEmptyFolders()
        {
            Uri wiped = MakeFile("del/wiped.bin", 3000000), plain = MakeFile("del/sub/plain.txt", 10);
            Assert.Equal(1, PPApp.Instance.HandleDeleteFile(wiped, true, false, m_Handler));
            Assert.False(File.Exists(wiped.LocalPath));
            Assert.Equal(3000000, m_Handler.aBytesBeforeDelete.Length);
            Assert.NotEqual(Pattern(3000000), m_Handler.aBytesBeforeDelete);
            Assert.Equal("dst_wipe 0", m_Handler.aEvents[0]);
            Assert.Equal("dst_delete 1", m_Handler.aEvents.Last());

            m_Handler.aEvents.Clear();
            Assert.Equal(1, PPApp.Instance.HandleDeleteFile(plain, false, true, m_Handler));
            Assert.Equal(new[] { "dst_delete 1" }, m_Handler.aEvents);

            // Folders go last to first, as the workers list them: a folder keeps what was left out.
            MakeFile("del/hidden.txt", 1);
            Assert.Equal(1, PPApp.Instance.HandleDeleteFolder1(new Uri(At("del/sub")), false, true, true, m_Handler));
            Assert.Equal(-3, PPApp.Instance.HandleDeleteFolder1(new Uri(At("del")), false, true, true, m_Handler));
            Assert.True(File.Exists(At("del/hidden.txt")));
        }

        [Fact]
        public void ScansAndCleansTheUsersTraces()
        {
            string sTmp = Environment.GetEnvironmentVariable("TMPDIR"), sHome = Environment.GetEnvironmentVariable("HOME");
            // The settings file's place is fixed when PPApp is first made: not in this test's HOME.
            Assert.NotNull(PPApp.Instance);
            Environment.SetEnvironmentVariable("TMPDIR", At("tmp"));
            Environment.SetEnvironmentVariable("HOME", At("home"));
            try
            {
                MakeFile("tmp/a.tmp", 5);
                MakeFile("tmp/sub/b.tmp", 5);
                MakeFile("home/.local/share/RecentDocuments/doc.desktop", 5);
                // A link is a trace; the folder it points to is not.
                MakeFile("keep/k.txt", 5);
                Directory.CreateSymbolicLink(At("tmp/link"), At("keep"));
                PPCleanerAppObject cleaner = PPApp.Instance.CreateCleanerAppObject();
                Assert.Equal(5, cleaner.DoScan(m_Handler));
                Assert.Equal(new[] { "cs_BeginScan 0 0", "cs_NewGroupScan 1000 0",
                    "cs_NewObjectScan 1001 0", "cs_ObjectUpdateScan 1001 4", "cs_ObjectEndScan 1001 4",
                    "cs_NewObjectScan 1002 1", "cs_ObjectUpdateScan 1002 1", "cs_ObjectEndScan 1002 1",
                    "cs_GroupEndScan 1000 5", "cs_EndScan 0 5" }, m_Handler.aEvents);

                m_Handler.aEvents.Clear();
                m_Handler.aEnabled = new[] { 1001 };
                int nFound = 0;
                Assert.Equal(0, cleaner.DoClean(m_Handler, m_Handler, m_Handler, ref nFound));
                Assert.Equal(4, nFound);
                Assert.Empty(Directory.GetFileSystemEntries(At("tmp")));
                Assert.True(File.Exists(At("keep/k.txt")));
                Assert.Contains("result 1001 cr_ok", m_Handler.aEvents);
                Assert.Contains("cs_ObjectEndClean 1001 1", m_Handler.aEvents);

                m_Handler.aEnabled = new[] { 1002 };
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

    public class EngineTests : IDisposable
    {
        private readonly string m_sDir = Directory.CreateTempSubdirectory("engine").FullName;
        private readonly Handler m_Handler = new Handler();

        public void Dispose() { Directory.Delete(m_sDir, true); }

        private string At(string sRelative) { return Path.Combine(m_sDir, sRelative); }

        private Uri Encrypt(bool bSelfExtract)
        {
            var data = new PrivacyProtector.wizard.classes.EncryptionData(PrivacyProtector.classes.Globals.REG_ENCRYPT_BASEKEY);
            data.InitDefaultValues();
            Jobs.Collect(data, Jobs.MakeFile(At("src/a.txt"), "first"), Jobs.MakeFile(At("src/sub/ü.txt"), "second"));
            data.BaseUri = new Uri(At("src"));
            data.DestinationFolderUri = new Uri(m_sDir);
            data.AutoInitDefaultName();
            data.MakeSelfExtract = bSelfExtract;
            data.AutocorrectFileName(data.MakeSelfExtract, false);
            data.PasswordType = PassType.ptString;
            data.PasswordString = "pass word";
            Assert.Equal(2, Jobs.Encrypt(data, m_Handler));
            return data.DestinationUri;
        }

        [Fact]
        public void AsksBeforeOverwritingAFile()
        {
            Uri archive = Encrypt(false), back = new Uri(At("back"));
            Jobs.MakeFile(At("back/a.txt"), "old");
            m_Handler.nMessageAnswer = 7; // No: the file is skipped
            Assert.Equal(2, Jobs.Decrypt(archive, back, "pass word", PassType.ptString, m_Handler));
            Assert.Equal("old", File.ReadAllText(At("back/a.txt")));
            Assert.Equal("second", File.ReadAllText(At("back/sub/ü.txt")));
            Assert.Single(m_Handler.aEvents, s => s.StartsWith("message 35 The file \"") && s.EndsWith("a.txt\" already exists.\nDo you want to overwrite it?"));

            m_Handler.nMessageAnswer = 6; // Yes
            Assert.Equal(2, Jobs.Decrypt(archive, back, "pass word", PassType.ptString, m_Handler));
            Assert.Equal("first", File.ReadAllText(At("back/a.txt")));
            Assert.Equal(3, m_Handler.aEvents.Count);

            m_Handler.nMessageAnswer = 2; // Cancel
            Assert.Equal(-1, Jobs.Decrypt(archive, back, "pass word", PassType.ptString, m_Handler));
        }

        [Fact]
        public void MakesASelfExtractingFileThatRestoresWithItsPassword()
        {
            Uri program = Encrypt(true);
            Assert.EndsWith(".exe", program.LocalPath);
            var start = new System.Diagnostics.ProcessStartInfo(program.LocalPath) { RedirectStandardInput = true, RedirectStandardOutput = true };
            using (var process = System.Diagnostics.Process.Start(start))
            {
                process.StandardInput.Write("pass word\n" + At("back") + "\n");
                process.StandardInput.Close();
                Assert.Contains("2 file(s) restored.", process.StandardOutput.ReadToEnd());
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
            Assert.Equal("first", File.ReadAllText(At("back/a.txt")));
            Assert.Equal("second", File.ReadAllText(At("back/sub/ü.txt")));
        }
    }
}
