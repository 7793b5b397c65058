using System;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace com.jalnotro.diagnostics.connectors
{
    /// <summary>
    /// Pauses the preloader while the tool runs. It records exactly what it changed, in
    /// deleted_running_file and preloader_stopped, so restorePreloaderState undoes only that.
    /// </summary>
    class PreloaderConnector : AbstractiMindMap7Connector
    {
        private static string PRELOAD_SUB_DIRECTORY = "imindmap7" + Path.DirectorySeparatorChar + "preload";
        private static string PRELOADER_EXE_NAME = @"iMindMap7_Preloader.exe";
        private static string RUNNING_FILE_NAME = "RUNNING";

        private string preload_dir;
        private string preloader_exe;
        private string deleted_running_file;
        private bool preloader_stopped;

        public PreloaderConnector()
            : base()
        {
            LocatePreloadDirectory();
        }

        private void LocatePreloadDirectory()
        {
            string preloadFolder = user_dir + Path.DirectorySeparatorChar + PRELOAD_SUB_DIRECTORY;
            if (Directory.Exists(preloadFolder))
            {
                // preload_dir and preloader_exe stay null unless this folder exists.
                preload_dir = preloadFolder;
                preloader_exe = preload_dir + Path.DirectorySeparatorChar + PRELOADER_EXE_NAME;
            }
            else
            {
                // stil do this check
                if (isPreloaderProcessRunning())
                {
                    MessageBox.Show("To use some features of " +
                            "this tool you may need to exit the preloader by right " +
                            "clicking the iMindMap Preloader icon in the system tray and choosing exit."
                            ,
                            "iMindMap Preloader is Running");
                }
            }
        }
        
        public void ensurePreloaderNotRunning()
        {
            // File.Exists returns false for a null path, so with no preload folder nothing is
            // disabled.
            if (File.Exists(preloader_exe) && isPreloaderProcessRunning())
            {
                disablePreloader();
            }
        }

        private bool isPreloaderProcessRunning()
        {
            string processName = "iMindMap7_Preloader";
            Process[] processes = System.Diagnostics.Process.GetProcesses();
            foreach (Process p in processes)
            {
                // This is an exact match on the process name, which carries no ".exe" extension.
                if (p.ProcessName.Equals(processName))
                {
                    return true;
                }
            }
            return false;
        }

        private void disablePreloader()
        {
            // iMindMap 7.3 added two ways to disable the preloader
            // How we disable the preloader depends on which version are using,
            // which we don't know, so we try method 1, which old or new clients
            // can understand, and if if worked, then we are done.
            // Otherwise we try method 2.
            if (!removeRunningFile())
            {
                // Reached only when the RUNNING file was absent, could not be deleted, or survived
                // the delete.
                stopPreloader();
            }
        }

        private bool removeRunningFile()
        {
            string path = preload_dir + Path.DirectorySeparatorChar + RUNNING_FILE_NAME;
            
            if (File.Exists(path))
            {
                try
                {
                    File.Delete(path);
                    // Checked again after Delete so that true is returned only when the file is
                    // really gone.
                    if (File.Exists(path))
                    {
                        return false;
                    }
                    // Remembered so restorePreloaderState can recreate it on close.
                    this.deleted_running_file = path;
                    return true;
                }
                catch (Exception e)
                {
                }
            }

            return false;
        }

        private void stopPreloader()
        {
            Process.Start(this.preloader_exe, "-s");
            // Set only if Process.Start did not throw. Any failure leaves it false, so nothing
            // is restarted later, and is passed on so the window warns the user.
            this.preloader_stopped = true;
        }

        public void restorePreloaderState()
        {
            if (this.deleted_running_file != null && !File.Exists(this.deleted_running_file))
            {
                File.Create(this.deleted_running_file).Close();
            }

            if (this.preloader_stopped)
            {
                // Restarts with the same "-s" argument used to stop it, using the preload folder
                // as the working directory.
                ProcessStartInfo info = new ProcessStartInfo(PRELOADER_EXE_NAME, "-s");
                info.WorkingDirectory = this.preload_dir;
                Process.Start(info);
            }
        }


    }
}
