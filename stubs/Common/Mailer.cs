// Stand-in for the maker's WPF toolkit (Common): its mail hand-over to the system's mail program.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using Microsoft.Win32;

namespace Common.Mailer
{
    /// <summary>
    /// Builds an unsent message (RFC 822 with MIME attachments) as an .eml file in the temp folder
    /// and opens it with the system's mail program, where the user checks and sends it.
    /// </summary>
    public class Mailer
    {
        private readonly List<string> m_aRecipients = new List<string>();
        private readonly List<Uri> m_aAttachments = new List<Uri>();
        private string m_sSubject = "";
        private string m_sNote = "";

        public void AddTORecipient(string sRecipient)
        {
            m_aRecipients.Add(sRecipient);
        }

        public void SetSubject(string sSubject)
        {
            m_sSubject = sSubject ?? "";
        }

        public void AddAttachmentFile(Uri file)
        {
            m_aAttachments.Add(file);
        }

        public void SetNote(string sNote)
        {
            m_sNote = sNote ?? "";
        }

        /// <summary>0 when the message was handed over, -1 when it could not be written, -2 when no program took it.</summary>
        public int Send()
        {
            string sFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".eml");
            try
            {
                using (var writer = new StreamWriter(sFile, false, new UTF8Encoding(false)))
                    writeMessage(writer);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                return -1;
            }
            try
            {
                var start = OperatingSystem.IsWindows()
                    ? new ProcessStartInfo(sFile) { UseShellExecute = true }
                    : new ProcessStartInfo("xdg-open", new[] { sFile });
                Process.Start(start)?.Dispose();
                return 0;
            }
            catch (Exception e) when (e is System.ComponentModel.Win32Exception || e is InvalidOperationException)
            {
                return -2;
            }
        }

        private void writeMessage(TextWriter mail)
        {
            mail.NewLine = "\r\n";
            string sBoundary = "----=_Part_" + Guid.NewGuid().ToString("N");
            mail.WriteLine("To: " + string.Join(", ", m_aRecipients));
            mail.WriteLine("Subject: " + encodeWord(m_sSubject));
            // Lets mail programs open the file as a draft ready to be sent.
            mail.WriteLine("X-Unsent: 1");
            mail.WriteLine("MIME-Version: 1.0");
            mail.WriteLine("Content-Type: multipart/mixed; boundary=\"" + sBoundary + "\"");
            mail.WriteLine();
            mail.WriteLine("--" + sBoundary);
            mail.WriteLine("Content-Type: text/plain; charset=utf-8");
            mail.WriteLine("Content-Transfer-Encoding: base64");
            mail.WriteLine();
            writeBase64(mail, new MemoryStream(Encoding.UTF8.GetBytes(m_sNote.Replace("\r\n", "\n").Replace("\n", "\r\n"))));
            foreach (Uri file in m_aAttachments)
            {
                string sPath = file.IsFile ? file.LocalPath : file.OriginalString;
                string sName = encodeWord(Path.GetFileName(sPath));
                mail.WriteLine("--" + sBoundary);
                mail.WriteLine("Content-Type: application/octet-stream; name=\"" + sName + "\"");
                mail.WriteLine("Content-Disposition: attachment; filename=\"" + sName + "\"");
                mail.WriteLine("Content-Transfer-Encoding: base64");
                mail.WriteLine();
                using (FileStream stream = File.OpenRead(sPath))
                    writeBase64(mail, stream);
            }
            mail.WriteLine("--" + sBoundary + "--");
        }

        /// <summary>Text with non-ASCII characters becomes an RFC 2047 encoded word.</summary>
        private static string encodeWord(string sText)
        {
            foreach (char c in sText)
            {
                if (c < 32 || c > 126 || c == '"')
                    return "=?utf-8?B?" + Convert.ToBase64String(Encoding.UTF8.GetBytes(sText)) + "?=";
            }
            return sText;
        }

        /// <summary>Writes the data in base64 lines of 76 characters.</summary>
        private static void writeBase64(TextWriter mail, Stream data)
        {
            byte[] buffer = new byte[57];
            int nRead;
            while ((nRead = data.ReadAtLeast(buffer, buffer.Length, false)) > 0)
                mail.WriteLine(Convert.ToBase64String(buffer, 0, nRead));
        }
    }
}

namespace Common
{
    public static class MailManager
    {
        /// <summary>
        /// Whether a program exists to take a message file: on Windows an association of the .eml
        /// extension, elsewhere xdg-open on the PATH.
        /// </summary>
        public static bool IsMailerAvailable()
        {
            if (OperatingSystem.IsWindows())
            {
                using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(".eml"))
                    return key != null;
            }
            foreach (string sFolder in (Environment.GetEnvironmentVariable("PATH") ?? "").Split(Path.PathSeparator))
            {
                if (sFolder.Length > 0 && File.Exists(Path.Combine(sFolder, "xdg-open")))
                    return true;
            }
            return false;
        }
    }
}
