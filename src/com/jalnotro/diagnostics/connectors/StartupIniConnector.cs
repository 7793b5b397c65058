/*
 * Reads and edits the maximum heap option, written as -Xmx followed by a number and M, in the
 * target application's startup ini file. It can also start that application's executable with -s
 * through tryCloseIMM. The constructor finds the ini in the install folder, throwing if it is
 * absent, then reads it whole and parses the current allowance. Setting MemoryAllowance changes
 * only the text in memory, and Save must be called to write it. initialMemoryAllowance holds the
 * value currently in the text, so the next edit knows what to replace.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace com.jalnotro.diagnostics.connectors
{
    class StartupIniConnector : AbstractiMindMap7Connector
    {

        private static string STARTUP_INI_FILENAME = "iMindMap 7.ini";
        private static string STARTUP_EXE_FILENAME = "iMindMap 7.exe";

        private string startup_ini_file_path;
        private string currentStartupIniFileContents;
        private int initialMemoryAllowance = -1;
        private int currentMemoryAllowance = -1;

        public StartupIniConnector()
            : base()
        {
            LocateStartupIniFile();
            InitialiseIniFile();
	    LoadMemoryAllowance();
        }

        private void LocateStartupIniFile()
        {
            if ( File.Exists(install_dir + Path.DirectorySeparatorChar + STARTUP_INI_FILENAME ) )
            {
                startup_ini_file_path = install_dir + Path.DirectorySeparatorChar + STARTUP_INI_FILENAME;
            }
            else
            {
                throw new Exception("Unable to find startup ini file");
            }
        }

        private void InitialiseIniFile()
        {
	    TextReader tr = new StreamReader(this.startup_ini_file_path);
	    this.currentStartupIniFileContents = tr.ReadToEnd();
	    tr.Close();
        }

        private void LoadMemoryAllowance()
        {
	    if (this.currentStartupIniFileContents == null)
	    { throw new Exception("Current config file has not been loaded"); }

            int begin_index = this.currentStartupIniFileContents.IndexOf("-Xmx");
            // The number lies between -Xmx and the next M. Example: '-Xmx1024M' gives mem '1024'.
            int end_index = this.currentStartupIniFileContents.IndexOf("M", begin_index + 4);

	    string mem = this.currentStartupIniFileContents.Substring(begin_index + 4, (end_index - (begin_index + 4)));
            this.currentMemoryAllowance = System.Convert.ToInt32(mem);
            this.initialMemoryAllowance = System.Convert.ToInt32(mem);
        }


        private void StoreMemoryAllowance()
	{
            if (this.currentStartupIniFileContents == null)
            { throw new Exception("Current config file has not been loaded"); }

	    string replace_me = "-Xmx" + this.initialMemoryAllowance + "M";
	    string replace_with = "-Xmx" + this.currentMemoryAllowance + "M";
	    // Example: with 1024 in the text and 2048 set, every '-Xmx1024M' becomes '-Xmx2048M'.
	    this.currentStartupIniFileContents = this.currentStartupIniFileContents.Replace(replace_me, replace_with);
			
	    // Updated so the next set replaces the value now in the text, not the one first read.
	    this.initialMemoryAllowance = this.currentMemoryAllowance;
	}

	public int MemoryAllowance
	{
	    get { return this.currentMemoryAllowance; }
	    set { this.currentMemoryAllowance = value;
		StoreMemoryAllowance();
	    }
	}

	public void Save()
	{
	    TextWriter tw = new StreamWriter(this.startup_ini_file_path, false);
	    tw.Write(this.currentStartupIniFileContents);
	    tw.Close();
	}	


	public bool tryCloseIMM()
	{
	    bool closedIMM = false;
	    String exe_path = this.install_dir + Path.DirectorySeparatorChar + STARTUP_EXE_FILENAME;
	    if (this.install_dir != null)
	    { 
		if (File.Exists(exe_path))
		{
		    try
		    {
			// Returns true as soon as the process starts; the caller's polling checks whether the
			// target application actually closes.
			Process.Start(exe_path, "-s");
			closedIMM = true;
		    }
		    catch (Exception e)
		    {
		    }
		}
	    }
	    return closedIMM;
	}
    }
}
