/*
 * Jobs repeats the steps that the wizard pages and background workers take with their data
 * objects, so the tests can encrypt, decrypt, collect and delete without showing any window. A
 * module initializer registers an AssemblyResolve handler. When the WPF and Windows Forms
 * assemblies cannot be found, that handler builds them in memory with only the empty types the
 * classes name. Run starts a BackgroundWorker after putting an uninitialized main window, holding
 * a StatisticsManager, in place. JobTests uses these helpers with a Handler from the interop
 * tests. Each test works in its own temporary folder, which Dispose deletes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using Adav2.Interop;
using PrivacyProtector.classes;
using PrivacyProtector.Interop.classes;
using PrivacyProtector.wizard.classes;
using Xunit;
using PassType = PrivacyProtector.Interop.classes.PPEncoderObject.PassType;
using Stat = PrivacyProtector.wizard.classes.StatisticsManager.StatisticType;
using Uri = Peru.Uri;

namespace PrivacyProtector.Tests
{
    internal static class Jobs
    {
        /// <summary>
        /// Each fake assembly is built once and then reused. Every later resolve of the same name
        /// therefore gets the same types, and GetOrAdd keeps a single value even when the event is
        /// raised from worker threads.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Assembly> s_aWpfTypes = new ConcurrentDictionary<string, Assembly>();

        // WPF and Windows Forms are not on this machine. The classes beneath the views name some of
        // their types: Visibility fields in the wizards' data, DependencyObject in wizard.utils, and
        // on the workers' paths MainWindow (a Window and IComponentConnector with GridLength fields)
        // and the message box enums. Those types are made here, empty, so that the classes load.
        private static readonly Dictionary<string, string[]> s_aWpfTypeNames = new Dictionary<string, string[]>
        {
            { "WindowsBase", new[] { "class System.Windows.DependencyObject" } },
            { "PresentationCore", new[] { "enum System.Windows.Visibility" } },
            { "PresentationFramework", new[] { "class System.Windows.Window", "struct System.Windows.GridLength" } },
            { "System.Windows.Forms", new[] { "enum System.Windows.Forms.MessageBoxButtons", "enum System.Windows.Forms.MessageBoxIcon", "enum System.Windows.Forms.DialogResult" } },
            { "System.Xaml", new[] { "interface System.Windows.Markup.IComponentConnector" } },
        };

        [ModuleInitializer]
        internal static void ProvideWpfTypes()
        {
            AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
            {
                // Only the simple name is compared, so a request with any version or key token
                // matches. For names outside the table the handler returns null, and loading fails
                // as it would without it.
                string sName = new AssemblyName(e.Name).Name;
                return s_aWpfTypeNames.ContainsKey(sName) ? s_aWpfTypes.GetOrAdd(sName, MakeWpfTypes) : null;
            };
        }

        private static Assembly MakeWpfTypes(string sName)
        {
            AssemblyBuilder assembly = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName(sName), AssemblyBuilderAccess.Run);
            ModuleBuilder module = assembly.DefineDynamicModule(sName);
            foreach (string[] aType in s_aWpfTypeNames[sName].Select(s => s.Split(' ')))
            {
                if (aType[0] == "enum")
                {
                    // An enum with an int base and no members. The classes only need the type to
                    // exist.
                    module.DefineEnum(aType[1], TypeAttributes.Public, typeof(int)).CreateType();
                    continue;
                }
                if (aType[0] != "interface")
                {
                    // A class gets Object as its base (a null parent), and a struct gets
                    // ValueType.
                    module.DefineType(aType[1], TypeAttributes.Public, aType[0] == "struct" ? typeof(ValueType) : null).CreateType();
                    continue;
                }
                // MainWindow implements the connector's two methods explicitly.
                TypeBuilder connector = module.DefineType(aType[1], TypeAttributes.Public | TypeAttributes.Interface | TypeAttributes.Abstract);
                // Interface methods must be abstract and virtual. NewSlot gives each method its
                // own slot, which MainWindow's explicit implementations fill.
                MethodAttributes abstractMethod = MethodAttributes.Public | MethodAttributes.Abstract | MethodAttributes.Virtual | MethodAttributes.NewSlot | MethodAttributes.HideBySig;
                connector.DefineMethod("Connect", abstractMethod, typeof(void), new[] { typeof(int), typeof(object) });
                connector.DefineMethod("InitializeComponent", abstractMethod, typeof(void), Type.EmptyTypes);
                connector.CreateType();
            }
            return assembly;
        }

        internal static Uri MakeFile(string sPath, string sText)
        {
            // The parent folders are created first, so nested paths such as src/docs/sub dir work.
            // The text is written as UTF-8 without a byte-order mark, so "note" takes 4 bytes.
            Directory.CreateDirectory(Path.GetDirectoryName(sPath));
            File.WriteAllText(sPath, sText);
            return new Uri(sPath);
        }

        // What FileCollectorBackgroundWorker does with the selection.
        internal static void Collect(FileSelectorData data, params Uri[] aSelection)
        {
            // The raw selection is recorded before any output list is filled.
            data.SetInputFileList(aSelection.ToList());
            foreach (Uri uri in aSelection)
            {
                // IsFolder asks the disc, so a path that does not exist, such as
                // /usr/pptests-none/x.txt in the delete test, goes on as a file.
                if (uri.IsFolder)
                    CollectFolder(data, uri);
                else
                    data.AddFileToOutputList(uri);
            }
        }

        private static void CollectFolder(FileSelectorData data, Uri folder)
        {
            // When the data refuses a folder, its contents are not visited. The delete test
            // expects none of /usr/share's entries in the lists.
            if (!data.AddFolderToOutputList(folder))
                return;
            // The ordinal sort makes the order of the output lists the same on every system. The
            // tests compare those lists in order.
            foreach (string sEntry in Directory.GetFileSystemEntries(folder.LocalPath).OrderBy(s => s, StringComparer.Ordinal))
            {
                if (Directory.Exists(sEntry))
                    CollectFolder(data, new Uri(sEntry));
                else
                    data.AddFileToOutputList(new Uri(sEntry));
            }
        }

        // What the encrypt wizard's pages leave in its data: the selection with its base folder, the
        // destination folder with the default name, and a typed password.
        internal static EncryptionData NewEncryptionData(string sBase, string sDestination, string sPassword, params Uri[] aSelection)
        {
            EncryptionData data = new EncryptionData(Globals.REG_ENCRYPT_BASEKEY);
            data.InitDefaultValues();
            Collect(data, aSelection);
            data.BaseUri = new Uri(sBase);
            data.DestinationFolderUri = new Uri(sDestination);
            // The default name needs the destination folder first. For the plain encrypt test it
            // yields "My archive.ppx".
            data.AutoInitDefaultName();
            data.PasswordType = PassType.ptString;
            data.PasswordString = sPassword;
            return data;
        }

        // The encoder steps of EncryptingBackgroundWorker; its LastError.
        internal static int Encrypt(EncryptionData data, Handler handler)
        {
            Assert.True(data.CheckEncryptionPossible());
            using (PPEncoderObject encoder = PPApp.Instance.CreateEncoderObject())
            {
                // Init counts as success at zero or more, and every later step only when it
                // returns more than zero. The first failing result is kept through the AddFile
                // loop and returned. The using block disposes the encoder on every path, while
                // DeInit runs only after DoTask.
                int nResult = encoder.Init(handler, handler, handler, handler);
                if (nResult >= 0)
                    nResult = encoder.StartTask(data.DestinationUri, data.Compress, data.MakeSelfExtract, data.Verify);
                if (nResult > 0)
                    nResult = encoder.SetPassword(data.ResultPassword, data.PasswordType);
                if (nResult > 0)
                    nResult = encoder.SetBaseFolder(data.BaseUri);
                foreach (Uri file in data.GetOutputFileListOk())
                    nResult = nResult > 0 ? encoder.AddFile(file) : nResult;
                if (nResult > 0)
                {
                    // The tests expect DoTask to return the number of files encrypted, for example
                    // 3 for the three selected files, or -1 on cancel.
                    nResult = encoder.DoTask();
                    encoder.DeInit();
                }
                return nResult;
            }
        }

        // Runs a worker as its page does. The workers count their work in the main window's
        // statistics, so a window that is never shown holds them.
        internal static void Run(System.ComponentModel.BackgroundWorker worker)
        {
            // The main window's private statics are reached by reflection. GetUninitializedObject
            // runs no constructor, so no window code runs; only the statistics field is set. Once
            // set, the window stays for later runs in the process.
            Type mainWindow = typeof(StatisticsManager).Assembly.GetType("PrivacyProtector.MainWindow");
            FieldInfo instance = mainWindow.GetField("g_MainWindow", BindingFlags.NonPublic | BindingFlags.Static);
            if (instance.GetValue(null) == null)
            {
                object window = RuntimeHelpers.GetUninitializedObject(mainWindow);
                mainWindow.GetField("m_Statisticsmanager", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(window, new StatisticsManager());
                instance.SetValue(null, window);
            }
            System.ComponentModel.RunWorkerCompletedEventArgs completed = null;
            using (System.Threading.ManualResetEventSlim done = new System.Threading.ManualResetEventSlim())
            {
                worker.RunWorkerCompleted += (s, e) => { completed = e; done.Set(); };
                worker.RunWorkerAsync();
                // The worker gets at most 30 seconds. The completed event stores its arguments
                // before the wait is released.
                Assert.True(done.Wait(30000));
            }
            // An exception thrown inside the worker fails the test, and its text becomes the
            // assertion message.
            Assert.True(completed.Error == null, completed.Error?.ToString());
        }

        // The decoder steps of DecryptingBackgroundWorker, for a DecryptionData set up as
        // doDecryptDataWizard sets it up.
        internal static int Decrypt(Uri archive, Uri destination, string sPassword, PassType passwordType, Handler handler)
        {
            DecryptionData data = new DecryptionData(Globals.REG_DECRYPT_BASEKEY);
            data.InitDefaultValues();
            data.SourceFileUri = archive;
            data.DestinationFolderUri = destination;
            data.PasswordString = sPassword;
            // Both password fields receive the same text, so whichever password type is chosen
            // finds it.
            data.PasswordDriveString = sPassword;
            data.PasswordIsDriveType = passwordType == PassType.ptDrive;
            Assert.True(data.Check());
            using (PPDecoderObject decoder = PPApp.Instance.CreateDecoderObject())
            {
                int nResult = decoder.Init(handler, handler, handler, handler, handler);
                return nResult >= 0 ? decoder.DoTask(data.SourceFileUri, data.ResultPassword, data.PasswordType, data.DestinationFolderUri) : nResult;
            }
        }
    }

    public class JobTests : IDisposable
    {
        private readonly string m_sDir = Directory.CreateTempSubdirectory("jobs").FullName;
        private readonly Handler m_Handler = new Handler();

        public void Dispose() { Directory.Delete(m_sDir, true); }

        private string At(string sRelative) { return Path.Combine(m_sDir, sRelative); }

        /// <summary>
        /// Every such file is 17 bytes long and begins with "PPROTARC". The tests treat it as an
        /// archive that is already encrypted.
        /// </summary>
        private Uri Archive(string sRelative) { return Jobs.MakeFile(At(sRelative), "PPROTARC and more"); }

        [Fact]
        public void EncryptsTheCollectedSelectionAndDecryptsItBack()
        {
            Uri note = Jobs.MakeFile(At("src/note.txt"), "note");
            Jobs.MakeFile(At("src/docs/a.txt"), "first");
            Jobs.MakeFile(At("src/docs/sub dir/ü b.txt"), new string('x', 100000));
            Archive("src/docs/old.ppx");
            EncryptionData data = Jobs.NewEncryptionData(At("src"), Directory.CreateDirectory(At("out")).FullName, "Pässword 1", new Uri(At("src/docs")), note);
            data.AutocorrectFileName(data.MakeSelfExtract, false);

            // An archive already in the selection is left out, and so is its size.
            Assert.Equal(new[] { At("src/docs/old.ppx") }, data.GetOutputFileListEncrypted().Select(u => u.LocalPath));
            // 100000 bytes of 'x' + "first" (5) + "note" (4) = 100009, with old.ppx not counted.
            Assert.Equal(100009, data.GetOutputFileListOkSize());
            Assert.Equal(At("out/My archive.ppx"), data.DestinationUri.LocalPath);
            Assert.Equal(3, Jobs.Encrypt(data, m_Handler));
            Assert.True(PPApp.Instance.IsEncryptedFile(data.DestinationUri));

            Assert.Equal(3, Jobs.Decrypt(data.DestinationUri, new Uri(At("back")), "Pässword 1", PassType.ptString, m_Handler));
            foreach (string sFile in new[] { "note.txt", "docs/a.txt", "docs/sub dir/ü b.txt" })
                Assert.Equal(File.ReadAllText(At("src/" + sFile)), File.ReadAllText(At("back/" + sFile)));
            // The archive that was left out of the selection is not restored.
            Assert.False(File.Exists(At("back/docs/old.ppx")));
        }

        [Fact]
        public void DeletesTheClassifiedSelectionWithWipe()
        {
            DeleteFileData data = new DeleteFileData(Globals.REG_DELETEFILE_BASEKEY);
            data.InitDefaultValues();
            // With this switch, the .ppx archive is collected as an ordinary file and deleted with
            // the rest.
            data.AllowCollectEncryptedFiles = true;
            Jobs.MakeFile(At("sel/a.txt"), "12345");
            Uri archive = Archive("sel/sub/b.ppx");
            string sKey = Jobs.MakeFile(At("sel/" + Globals.PasswordFilename), "key").LocalPath;
            Uri osFile = new Uri("/usr/pptests-none/x.txt"), osFolder = new Uri("/usr/share");
            Jobs.Collect(data, new Uri(At("sel")), osFile, osFolder);

            // A key file goes to its own list even in an OS folder; OS items are only listed.
            Uri osKey = new Uri("/etc/" + Globals.PasswordFilename);
            data.AddFileToOutputList(osKey);
            Assert.Equal(new[] { At("sel/a.txt"), archive.LocalPath }, data.GetOutputFileListOk().Select(u => u.LocalPath));
            Assert.Equal(new[] { sKey, osKey.LocalPath }, data.GetOutputFileListKeyFiles().Select(u => u.LocalPath));
            Assert.Equal(new[] { osFile }, data.GetOutputFileListOs());
            Assert.Equal(new[] { osFolder }, data.GetOutputFolderListOs());
            // The two folders are sel and sel/sub.
            Assert.Equal(2, data.GetOutputFolderListOkCount());
            // a.txt holds 5 bytes and the archive 17, so the expected size here is 22.
            Assert.Equal(5 + new FileInfo(archive.LocalPath).Length, data.GetOutputFileListOkSize());
            Assert.True(data.WipeFilesChecked);

            // Files, then folders last to first; the folder that keeps the key file stays, and
            // without delete at reboot it is only reported.
            data.RebootChecked = false;
            DeleteFilesBackgroundWorker worker = new DeleteFilesBackgroundWorker(data);
            List<double> aSectionStarts = new List<double>();
            worker.SwitchProgressSectionCallback += (s, fStart, fFactor) => aSectionStarts.Add(fStart);
            // The worker's progress goes to the Handler, so the events are recorded the same way
            // as in the interop tests. A 0 answer lets the worker go on.
            worker.DeleteProgressCallback += (s, state, sFile, fProgress) => m_Handler.UpdateDeletionProgress(state, sFile, fProgress) == 0;
            Jobs.Run(worker);
            Assert.Equal(0, data.LastError);
            // sel/sub and both files are gone, while sel stays because it still holds the key
            // file.
            Assert.Equal(new[] { sKey }, Directory.GetFileSystemEntries(At("sel")));
            // Each file was overwritten before it was deleted. Files fill the bar up to 80, the
            // folders the rest.
            Assert.Equal(new[] { "dst_UseFileAsStateText 0", "dst_wipe 0", "dst_delete 1", "dst_wipe 0", "dst_delete 1", "dst_UseFileAsStateText 100" }, m_Handler.aEvents);
            // The two files split 0 to 80 into sections starting at 0 and 40. The two folders then
            // start at 80 and 90.
            Assert.Equal(new[] { 0.0, 40, 80, 90 }, aSectionStarts);
            // The file reported last was the 17-byte archive. Its bytes at that moment differ from
            // its text, so it had been overwritten.
            Assert.Equal(17, m_Handler.aBytesBeforeDelete.Length);
            Assert.NotEqual(System.Text.Encoding.UTF8.GetBytes("PPROTARC and more"), m_Handler.aBytesBeforeDelete);

            // Without wipe a file is only deleted.
            m_Handler.aEvents.Clear();
            // A delete without wipe returns 1 for the one file and reports no wipe step.
            Assert.Equal(1, PPApp.Instance.HandleDeleteFile(new Uri(sKey), false, false, m_Handler));
            Assert.Equal(new[] { "dst_delete 1" }, m_Handler.aEvents);
        }

        [Fact]
        public void EncryptsToTheTemporaryFolderAndChecksTheDisc()
        {
            Assert.True(AdavDriveHelper.IsRecorderInstalled());
            EncryptionBurnDiscData data = new EncryptionBurnDiscData(Globals.REG_ENCRYPTTODISC_BASEKEY);
            data.InitDefaultValues();
            // The trailing slash is dropped when the Uri is made, so the destination is the test
            // folder itself.
            data.DestinationFolderUri = Peru.Pathes.NativePathToUri(m_sDir + "/");
            Jobs.Collect(data, Jobs.MakeFile(At("disc.txt"), "to disc"));
            data.BaseUri = new Uri(m_sDir);
            data.AutoInitDefaultName();
            data.PasswordType = PassType.ptString;
            data.PasswordString = "disc password";
            Assert.Equal(1, Jobs.Encrypt(data, m_Handler));

            DriveItem drive = new DriveItem(ADAV.GetDrive(0));
            // The size to burn stays 0 until UdpateFilesToBurnData works it out from the archive.
            Assert.Equal(0, data.BurnDataSize);
            data.UdpateFilesToBurnData();
            Assert.Equal(new FileInfo(At("disc.ppx")).Length, data.BurnDataSize);
            Assert.True(data.driveOkCheck(drive));
            Assert.False(data.driveOkCheck(null));

            // An archive larger than the disc does not fit; a new selection forgets its size.
            using (FileStream stream = File.OpenWrite(data.DestinationUri.LocalPath))
                stream.SetLength(drive.Disc.CapacityBytes + 1);
            data.UdpateFilesToBurnData();
            Assert.False(data.driveOkCheck(drive));
            // A burn that the recorder refuses ends with an error.
            data.SelectedDestinationDrive = drive;
            Jobs.Run(new BurnDataDiscWorker(data));
            Assert.True(data.LastError < 0);
            // Setting a new, empty selection clears the stored burn size back to 0.
            data.SetInputFileList(new List<Uri>());
            Assert.Equal(0, data.BurnDataSize);
        }

        [Fact]
        public void EncryptsWithTheKeyFileOfASecurityKeyDrive()
        {
            string sDrive = Directory.CreateDirectory(At("stick")).FullName;
            Uri key = new Uri(Path.Combine(sDrive, Globals.PasswordFilename));
            UsbManager usb = new UsbManager();
            // Before the key file exists, the drive has no password path and the result is an
            // empty string.
            Assert.Equal("", usb.GetPasswordPathFromDriveLetter(sDrive));
            Assert.Equal(1, PPApp.Instance.TryCreatePasswordFile(key));
            // The same drive named with a trailing slash now finds the key file at the expected
            // path.
            string sKeyPath = usb.GetPasswordPathFromDriveLetter(sDrive + "/");
            Assert.Equal(key.LocalPath, sKeyPath);

            // What the password page does when the drive is found.
            EncryptionData data = Jobs.NewEncryptionData(At("src"), m_sDir, "", Jobs.MakeFile(At("src/secret.txt"), "secret"));
            data.PasswordDriveString = sKeyPath;
            data.PasswordIsDriveType = true;
            Assert.Equal(1, Jobs.Encrypt(data, m_Handler));

            Assert.Equal(1, Jobs.Decrypt(data.DestinationUri, new Uri(At("back")), sKeyPath, PassType.ptDrive, m_Handler));
            Assert.Equal("secret", File.ReadAllText(At("back/secret.txt")));
            // A new key replaces the old one, which is then needed and gone.
            Assert.Equal(1, PPApp.Instance.TryCreatePasswordFile(key));
            Assert.Equal(-1, Jobs.Decrypt(data.DestinationUri, new Uri(At("back2")), sKeyPath, PassType.ptDrive, m_Handler));
        }

        [Fact]
        public void KeepsTheOriginalsWhenTheEncryptionFails()
        {
            Uri original = Jobs.MakeFile(At("src/keep.txt"), "keep");
            // The destination folder does not exist, so the encryption fails. With
            // DeleteOriginalFiles set, the original must still be kept.
            EncryptionData data = Jobs.NewEncryptionData(At("src"), At("no such folder"), "pass word", original);
            data.DeleteOriginalFiles = true;

            Jobs.Run(new EncryptingBackgroundWorker(data, false));
            Assert.True(data.LastError < 0);
            Assert.True(File.Exists(original.LocalPath));
        }

        [Fact]
        public void KeepsAddsUpAndResetsStatistics()
        {
            StatisticsManager statistics = new StatisticsManager();
            // The reset comes first, so the checks start from zero whatever the manager held
            // before.
            statistics.ResetStatistic();
            Assert.False(statistics.HasStatistics());

            // 3000000000 is above the int range. The later sum of 3000000005 shows that sizes are
            // added up as 64-bit numbers.
            statistics.UpdateStatistic(Stat.st_encrypt_files, 3, 3000000000);
            statistics.UpdateStatistic(Stat.st_encrypt_files, 2, 5);
            statistics.UpdateStatistic(Stat.st_scan_system, 4, 99);
            Assert.True(statistics.HasStatistics());
            Assert.Equal(5, statistics.GetFileCountValue(Stat.st_encrypt_files));
            Assert.Equal(3000000005, statistics.GetDataSizeValue(Stat.st_encrypt_files));
            Assert.Equal(4, statistics.GetFileCountValue(Stat.st_scan_system));
            // A system scan keeps a file count, 4 here, but its size stays 0 even though 99 was
            // given.
            Assert.Equal(0, statistics.GetDataSizeValue(Stat.st_scan_system));

            // After a reset, no statistics remain, and sizes read back as 0.
            statistics.ResetStatistic();
            Assert.False(statistics.HasStatistics());
            Assert.Equal(0, statistics.GetDataSizeValue(Stat.st_encrypt_files));
        }
    }
}
