// Stand-in for the maker's disc-burning library (Adav2): erasing and writing the simulated disc.
// Erasing empties the drive's folder; writing copies the project's files into it, below a
// folder named after the disc title.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Adav2.Interop.Interfaces;
using Adav2.Interop.Types;

namespace Adav2.Interop
{
    public class EraseProject
    {
        internal Disc Disc { get; private set; }

        public void SetDestDisc(Disc disc)
        {
            Disc = disc;
        }
    }

    public class DiscEraser
    {
        private readonly EraseProject m_project;

        public DiscEraser(EraseProject project)
        {
            m_project = project;
        }

        public event ProgressCallbackHandler ProgressCallback;

        /// <summary>Open the tray once the disc is erased.</summary>
        public bool OpenTray { get; set; }

        public void Erase()
        {
            Drive drive = m_project.Disc.Drive;
            ADAV.Log("Erase " + drive.Path);
            try
            {
                string[] entries = Directory.Exists(drive.Path) ? Directory.GetFileSystemEntries(drive.Path) : new string[0];
                for (int i = 0; i < entries.Length; i++)
                {
                    ADAV.Report(ProgressCallback, Actions.AdavActionErase, (double)i / entries.Length);
                    if (Directory.Exists(entries[i]))
                        Directory.Delete(entries[i], true);
                    else
                        File.Delete(entries[i]);
                }
                ADAV.Report(ProgressCallback, Actions.AdavActionErase, 1);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                ADAV.Log("Erase failed: " + e.Message);
                throw new ADAVException(Results.IoError, e.Message);
            }
            finally
            {
                drive.Reload();
            }
            if (OpenTray)
                drive.OpenTray();
        }
    }

    public class DataDiscProject
    {
        public DataDiscProject()
        {
            VirtualDisc = new VirtualDisc();
        }

        public WriteMode WriteMode { get; set; }

        public UDFVersion UDFVersion { get; set; }

        public VirtualDisc VirtualDisc { get; private set; }

        internal Disc Disc { get; private set; }

        internal string WriteSpeedText { get; private set; }

        public void SetDestDisc(Disc disc)
        {
            Disc = disc;
        }

        /// <summary>The simulated recorder writes at the speed of the file system; the speed is only logged.</summary>
        public void SetWriteSpeed(double speed, DriveSpeedUnits units)
        {
            WriteSpeedText = speed + " " + units;
        }
    }

    public class VirtualDisc
    {
        public VirtualDisc()
        {
            RootFolder = new VirtualFolder();
        }

        public string Title { get; set; }

        public VirtualFolder RootFolder { get; private set; }
    }

    public class VirtualFolder
    {
        /// <summary>Pairs of native source path and name on the disc.</summary>
        internal List<KeyValuePair<string, string>> Files { get; } = new List<KeyValuePair<string, string>>();

        public void AddFile(string nativePath, string name)
        {
            Files.Add(new KeyValuePair<string, string>(nativePath, name));
        }
    }

    public class DiscWriter
    {
        private readonly DataDiscProject m_project;

        public DiscWriter(DataDiscProject project)
        {
            m_project = project;
        }

        /// <summary>Close the disc after writing (a DVD+RW stays rewritable).</summary>
        public bool FinalizePolicy { get; set; }

        public event ProgressCallbackHandler ProgressCallback;

        public void Write()
        {
            Drive drive = m_project.Disc.Drive;
            string title = m_project.VirtualDisc.Title;
            string folder = string.IsNullOrEmpty(title) ? drive.Path : Path.Combine(drive.Path, string.Join("_", title.Split(Path.GetInvalidFileNameChars())));
            List<KeyValuePair<string, string>> files = m_project.VirtualDisc.RootFolder.Files;
            try
            {
                ADAV.Report(ProgressCallback, Actions.AdavActionFormatUpdate, 0);
                long nTotal = files.Sum(f => new FileInfo(f.Key).Length);
                ADAV.Log("Write " + files.Count + " file(s), " + nTotal + " bytes to " + folder + " (" + m_project.WriteMode + ", " + m_project.UDFVersion + ", " + m_project.WriteSpeedText + ")");
                if (nTotal > m_project.Disc.CapacityBytes)
                    throw new ADAVException(Results.NotEnoughSpace, "The files do not fit on the disc.");
                Directory.CreateDirectory(folder);
                long nWritten = 0;
                byte[] buffer = new byte[1 << 20];
                foreach (KeyValuePair<string, string> file in files)
                {
                    using (FileStream source = File.OpenRead(file.Key))
                    using (FileStream target = File.Create(Path.Combine(folder, file.Value)))
                    {
                        int n;
                        while ((n = source.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            target.Write(buffer, 0, n);
                            nWritten += n;
                            ADAV.Report(ProgressCallback, Actions.AdavActionWriteData, (double)nWritten / nTotal);
                        }
                    }
                }
                ADAV.Report(ProgressCallback, Actions.AdavActionWriteData, 1);
                if (FinalizePolicy)
                    ADAV.Log("Disc finalized");
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                ADAV.Log("Write failed: " + e.Message);
                throw new ADAVException(Results.IoError, e.Message);
            }
            finally
            {
                drive.Reload();
            }
        }
    }
}
