using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Controls;
using System.Xml;
using System.IO;
using Peru;
using System.Diagnostics;
using Common.Logging.Interfaces;
using Common.Logging.Classes;

namespace PrivacyProtector.wizard.classes
{
    [System.ComponentModel.DesignerCategory("Code")]
    public class PPAdminTools
    {
        /// <summary>
        /// An empty list succeeds without starting the tool. Otherwise the paths are written to an
        /// XML file in a temporary location and passed to the admin tool beside the program, which
        /// is started through the shell so that it can ask for administrator rights.
        /// </summary>
        public static bool DeleteFilesOnReboot(List<Peru.Uri> aFiles)
        {
            if (aFiles.Count == 0)
            {
                return true;
            }

            string sXml;

            StringWriter sw = new StringWriter();
            XmlTextWriter xw = new XmlTextWriter(sw);

            xw.WriteStartElement("admintoolfile");
            xw.WriteAttributeString("Version", "1");
            xw.WriteStartElement("deletefilesection");
            foreach (Peru.Uri uri in aFiles)
            {
                xw.WriteStartElement("file");
                // CDATA keeps paths that contain markup characters intact.
                xw.WriteCData(Pathes.UriToNativePath(uri));
                xw.WriteEndElement();
            }

            xw.WriteEndElement();
            xw.WriteEndElement();
            xw.Close();

            sXml = sw.ToString();

            string fileName = Path.GetTempFileName();



            try
            {
                using (FileStream fileStream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                {
                    using (StreamWriter writer = new StreamWriter(fileStream, Encoding.UTF8))
                    {
                        writer.Write(sXml);
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }

            Process process = new Process();

            process.StartInfo.FileName = Path.Combine(AppContext.BaseDirectory, "ashadmintool.exe");
            process.StartInfo.UseShellExecute = true;
            process.StartInfo.Arguments = "\"" + fileName + "\"";
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Minimized;

            // Stays -20, which counts as failure, unless the tool runs and reports its exit code;
            // any exit code of 0 or more counts as success.
            int iResult = -20;
            try
            {
                process.Start();
                process.WaitForExit();

                iResult = process.ExitCode;
            }
            catch (Exception e)
            {
                String message = e.Message;
                return false;
            }
            finally
            {
                // The tool has read the list once it has exited.
                process.Dispose();
                File.Delete(fileName);
            }

            return iResult >= 0;


        }

    }
}
