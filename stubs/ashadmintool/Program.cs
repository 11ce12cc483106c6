// Stand-in for the maker's admin helper (ashadmintool.exe) that PPAdminTools starts with the path
// of an XML file:
//   <admintoolfile Version="1"><deletefilesection><file><![CDATA[native path]]></file>...</deletefilesection></admintoolfile>
// Each listed file is marked for deletion at the next restart. On Windows that is MoveFileEx with
// MOVEFILE_DELAY_UNTIL_REBOOT, which needs the administrator rights its manifest asks for. Other
// systems have no such facility: there the paths are only appended, one a line, to the stand-in's
// list of pending deletions (<user app data>/ashadmintool/pending-deletions.txt), and nothing
// deletes them.
// Exit code: the number of files marked; negative on failure (-1 bad arguments, -2 unreadable
// XML, -3 a file could not be marked).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;

internal static class Program
{
    private const int MOVEFILE_DELAY_UNTIL_REBOOT = 0x4;

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
    private static extern bool MoveFileExW(string lpExistingFileName, string lpNewFileName, int dwFlags);

    private static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: ashadmintool <xml file>");
            return -1;
        }

        List<string> files = new List<string>();
        try
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(args[0]);
            foreach (XmlNode node in doc.SelectNodes("/admintoolfile/deletefilesection/file"))
                files.Add(node.InnerText);
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is XmlException)
        {
            Console.Error.WriteLine(e.Message);
            return -2;
        }

        if (OperatingSystem.IsWindows())
        {
            foreach (string file in files)
            {
                if (!MoveFileExW(file, null, MOVEFILE_DELAY_UNTIL_REBOOT))
                {
                    Console.Error.WriteLine(file + ": error " + Marshal.GetLastWin32Error());
                    return -3;
                }
            }
            return files.Count;
        }

        try
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), "ashadmintool");
            Directory.CreateDirectory(folder);
            File.AppendAllLines(Path.Combine(folder, "pending-deletions.txt"), files);
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
        {
            Console.Error.WriteLine(e.Message);
            return -3;
        }
        return files.Count;
    }
}
