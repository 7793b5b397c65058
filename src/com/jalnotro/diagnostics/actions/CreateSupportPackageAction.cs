/*
 * Builds a zip support package of the target application's log files when the support-package
 * button is clicked. runAction first calls MainWindow.isiMM7Running and stops if the application
 * stays open; an exception from that check is ignored and the package is still made. It then asks
 * for a save path, reads the log list from a new LogConnector and hands it to CreateArchive. Any
 * failure while loading logs or building the zip is shown with the full exception text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using ICSharpCode.SharpZipLib.Zip;
using System.Windows;
using System.Windows.Controls;
using com.jalnotro.diagnostics.connectors;

namespace com.jalnotro.diagnostics.actions
{
    static class CreateSupportPackageAction
    {

        /// <summary>
        /// One dialog is kept for the life of the process, so its last folder is reused across
        /// clicks, while the file name is reset on each use.
        /// </summary>
        private static SaveFileDialog sFD;

        public static void runAction(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MainWindow.isiMM7Running())
                {
                    return;
                }
            }
            catch (Exception ex)
            {

            }
            
            string filename = GetSaveFilename();
            if (filename == null)
            {
                return;
            }

            try
            {
                // A new LogConnector reads the logger properties file again, so its constructor
                // throws here if that file is missing.
                LogConnector lc = new LogConnector();
                List<string> logs = lc.LogFiles;
                CreateArchive(filename, logs);
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.ToString(), "Cannot create support package");
            }
        }

        private static string GetSaveFilename()
        {
            string chosenFilename = null;
            if (sFD == null)
            {
                sFD = new SaveFileDialog();
            }
            sFD.FileName = "imindmap7_support_info";
            sFD.DefaultExt = ".zip";
            sFD.Filter = "Zip Files (.zip)|*.zip";
            if (sFD.ShowDialog() == true) // needed because of nullable types
            {
                chosenFilename = sFD.FileName;
            }
            return chosenFilename;
        }

        private static void CreateArchive(string outputFile, List<string> files)
        {
            if (files.Count == 0)
            {
                MessageBox.Show("Cannot create support package, there are no log files");
                return;
            }
            ZipFile zf = ZipFile.Create(outputFile);
            try
            {
                zf.BeginUpdate();

                for (int i = 0; i < files.Count; i++)
                {
		    // file name only
		    int file_index = files[i].LastIndexOf("\\");
		    // Each log is stored in a logs folder inside the zip under its bare name, so
		    // C:\x\a.log becomes logs\a.log. With no backslash, LastIndexOf returns -1 and the
		    // whole string is used.
		    string file = "logs" + Path.DirectorySeparatorChar + files[i].Substring(file_index + 1);
                    System.Console.WriteLine(file);
                    zf.Add(files[i], file); 
                }
                // Queued entries are written to the zip only when CommitUpdate runs.
                zf.CommitUpdate();
            }
            catch
            {
                // A failed package is closed and removed, so no partial zip is left.
                zf.Close();
                File.Delete(outputFile);
                throw;
            }
            zf.Close();
        }
    }
}
