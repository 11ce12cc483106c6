/*
 * Checks the archive naming, password-type and path rules of the encryption and decryption wizards
 * through their public members, with reflection where a member is private or internal. Each test
 * works in a temporary folder owned by the test class and deleted on disposal. `EncryptionData`
 * objects come from the `Jobs` helpers, which also create and select files. The password test
 * reads settings through the `PPApp` singleton, so its result depends on shared process state. The
 * reboot test changes the process working directory and puts an executable script beside the
 * program, restoring both afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using PrivacyProtector.classes;
using PrivacyProtector.Interop.classes;
using PrivacyProtector.wizard.classes;
using Xunit;
using PassType = PrivacyProtector.Interop.classes.PPEncoderObject.PassType;
using Uri = Peru.Uri;

namespace PrivacyProtector.Tests
{
    /// <summary>
    /// xUnit creates a new instance for each test and disposes it afterwards, so every test gets
    /// its own folder.
    /// </summary>
    public class RuleTests : IDisposable
    {
        private readonly string m_sDir = Directory.CreateTempSubdirectory("rules").FullName;

        /// <summary>
        /// Deletes recursively, because tests leave files such as `list.xml` behind.
        /// </summary>
        public void Dispose() { Directory.Delete(m_sDir, true); }

        private string At(string sRelative) { return Path.Combine(m_sDir, sRelative); }

        [Fact]
        public void NamesTheArchive()
        {
            EncryptionData data = Jobs.NewEncryptionData(m_sDir, m_sDir, "");
            // Trailing ".exe", ".ppx" and dots are stripped. An inner ".ppx" (next line) and an
            // upper-case ".EXE" are kept.
            Assert.Equal("Report.pdf", data.RemoveAllPPRelatedExtendions("Report.pdf.exe.ppx.."));
            Assert.Equal("b.ppx.txt", data.RemoveAllPPRelatedExtendions("b.ppx.txt"));
            Assert.Equal("x.EXE", data.RemoveAllPPRelatedExtendions("x.EXE"));

            // One selected file gives its name; several give the default name.
            Jobs.Collect(data, Jobs.MakeFile(At("photo.exe.jpg"), "1"));
            // From "photo.exe.jpg" both ".jpg" and ".exe" are dropped, and the second argument
            // picks ".exe" over ".ppx".
            Assert.Equal("photo.ppx", data.GenerateDefaultName(false, false));
            Assert.Equal("photo.exe", data.GenerateDefaultName(false, true));
            Jobs.Collect(data, Jobs.MakeFile(At(".profile"), "1"));
            // A name that is only an extension is kept whole and gets ".ppx" added.
            Assert.Equal(".profile.ppx", data.GenerateDefaultName(false, false));
            Jobs.Collect(data, new Uri(At("photo.exe.jpg")), new Uri(At(".profile")));

            // The extension follows the archive type; a name that was only an extension gets the
            // default name.
            data.OutputFilename = "Report.ppx";
            // A first argument of true swaps ".ppx" for ".exe", and false swaps it back.
            data.AutocorrectFileName(true, false);
            Assert.Equal("Report.exe", data.OutputFilename);
            data.AutocorrectFileName(false, false);
            Assert.Equal("Report.ppx", data.OutputFilename);
            data.OutputFilename = ".exe";
            data.AutocorrectFileName(true, false);
            // Nothing is left of ".exe" once the extension is removed, so the default base name is
            // used.
            Assert.Equal("My archive.exe", data.OutputFilename);
        }

        [Fact]
        public void NumbersANameThatIsTaken()
        {
            EncryptionData data = Jobs.NewEncryptionData(m_sDir, m_sDir, "");
            File.WriteAllText(At("My archive.ppx"), "");
            File.WriteAllText(At("My archive(1).ppx"), "");
            // Numbering starts at (1) and goes on until a free name is found. Here the plain name
            // and (1) are taken, so (2) is chosen.
            Assert.Equal("My archive(2).ppx", data.GenerateUniqueName("My archive", ".ppx"));
        }

        [Fact]
        public void PasswordTypeChoosesWhatTheEngineGetsAndOnlyTheTypeIsStored()
        {
            EncryptionData data = Jobs.NewEncryptionData(m_sDir, m_sDir, "");
            data.PasswordString = "typed secret";
            data.PasswordFileString = "/k/file.bin";
            data.PasswordDriveString = "/d/" + Globals.PasswordFilename;
            data.PasswordIsDriveType = true;
            // The drive flag sets the type, and `ResultPassword` then takes the drive path instead
            // of the typed text.
            Assert.Equal((PassType.ptDrive, "/d/" + Globals.PasswordFilename), (data.PasswordType, data.ResultPassword));
            Assert.False(data.PasswordIsStringType || data.PasswordIsFileType);
            // Setting the type directly also updates the three flags, so the flags and the type
            // stay in step in both directions.
            data.PasswordType = PassType.ptUri;
            Assert.Equal((PassType.ptUri, "/k/file.bin"), (data.PasswordType, data.ResultPassword));
            Assert.False(data.PasswordIsStringType || data.PasswordIsDriveType);
            // A radio button that is chosen clears the others.
            data.PasswordIsStringType = true;
            Assert.Equal((PassType.ptString, "typed secret"), (data.PasswordType, data.ResultPassword));
            data.PasswordIsFileType = true;
            Assert.Equal((PassType.ptUri, "/k/file.bin"), (data.PasswordType, data.ResultPassword));

            // Every encrypting wizard starts with the type stored last, but never with a password.
            data.StoreDefaultValues();
            EncryptionData other = new EncryptionData(Globals.REG_ENCRYPTTODISC_BASEKEY);
            // A fresh object reads back the stored type, `ptUri`, but its password text is empty.
            other.InitDefaultValues();
            Assert.Equal((PassType.ptUri, ""), (other.PasswordType, other.PasswordString));
            // Where the settings went depends on the test that made PPApp first.
            string sSettings = (string)typeof(PPApp).GetField("m_sSettingsFile", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(PPApp.Instance);
            Assert.DoesNotContain("typed secret", File.ReadAllText(sSettings));

            // Decryption always starts with a typed password.
            DecryptionData decryption = new DecryptionData(Globals.REG_DECRYPT_BASEKEY);
            decryption.InitDefaultValues();
            // `ptString` is used even though `ptUri` was stored by the encryption wizard above.
            Assert.Equal(PassType.ptString, decryption.PasswordType);
            decryption.PasswordString = "typed secret";
            decryption.PasswordFileString = "/k/file.bin";
            decryption.PasswordIsFileType = true;
            Assert.Equal((PassType.ptUri, "/k/file.bin"), (decryption.PasswordType, decryption.ResultPassword));
            Assert.False(decryption.PasswordIsStringType);
        }

        [Fact]
        public void GivesPathsRelativeToTheBaseFolder()
        {
            // wizard.utils is internal to the program.
            Type utils = typeof(PPAdminTools).Assembly.GetType("PrivacyProtector.wizard.utils");
            // The method is static and internal, so it is called by reflection with a null target.
            Func<string, string, string> relative = (sFull, sBase) => (string)utils.GetMethod("GetRelativePath").Invoke(null, new object[] { sFull, sBase });
            Assert.Equal("a/b.txt", relative("/data/a/b.txt", "/data"));
            // A folder that only shares the prefix "/data" gives an empty result, as does a
            // difference in case or a path equal to the base.
            Assert.Equal("", relative("/data2/b.txt", "/data"));
            Assert.Equal("", relative("/Data/b.txt", "/data"));
            Assert.Equal("", relative("/data", "/data"));
            // A path outside the base comes back unchanged instead of empty.
            Assert.Equal("/other/b.txt", utils.GetMethod("TryGetRelativePath").Invoke(null, new object[] { new Uri("/other/b.txt"), new Uri("/data") }));
        }

        [Fact]
        public void HandsTheFilesToDeleteOnRebootToTheAdminTool()
        {
            // An empty list succeeds without the tool being present.
            Assert.True(PPAdminTools.DeleteFilesOnReboot(new List<Uri>()));

            // The tool is looked up beside the program, whatever the working directory.
            List<Uri> aFiles = new List<Uri> { new Uri(At("a <b> & c.txt")) };
            string sWorkingDirectory = Environment.CurrentDirectory;
            string sTool = Path.Combine(AppContext.BaseDirectory, "ashadmintool.exe");
            // The working directory moves to the temp folder, so the script's `list.xml` lands
            // there while the tool is still found beside the program.
            Environment.CurrentDirectory = m_sDir;
            try
            {
                // Fails while no tool file exists.
                Assert.False(PPAdminTools.DeleteFilesOnReboot(aFiles));
                File.WriteAllText(sTool, "#!/bin/sh\ncp \"$1\" list.xml\n");
                // Outside Windows the script needs its execute bit to run.
                if (!OperatingSystem.IsWindows())
                    File.SetUnixFileMode(sTool, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
                Assert.True(PPAdminTools.DeleteFilesOnReboot(aFiles));
                // The file name holds `<`, `>` and `&`, so this checks that the path survives XML
                // escaping as the text of a single "file" element.
                Assert.Equal(aFiles[0].LocalPath, XDocument.Load(At("list.xml")).Descendants("file").Single().Value);
            }
            finally
            {
                // The tool lies outside the temp folder, so disposal would not remove it.
                Environment.CurrentDirectory = sWorkingDirectory;
                File.Delete(sTool);
            }
        }
    }
}
