/*
 * Reads and edits the target application's logging settings and lists its log files. The
 * constructor finds the log folder under the cache directory and the logger properties file under
 * the install directory, throwing if the properties file is missing. It then reads the whole file
 * into loadedLoggerConfig and parses the root logger level and the file appender's maximum size.
 * Setting DebugMode rewrites those two values in that text and saves it straight back to the file.
 * LogFiles and ClearLogs rescan the log folder on each call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

namespace com.jalnotro.diagnostics.connectors
{
    class LogConnector : AbstractiMindMap7Connector
    {
        private static string LOG_DIRECTORY_NAME = @"imindmap_cache7" + Path.DirectorySeparatorChar + "logs";
        private static string LOGGER_PREFERENCES_NAME = "configurations" + Path.DirectorySeparatorChar +
            "services" + Path.DirectorySeparatorChar + "org.ops4j.pax.logging.properties";

        /// <summary>
        /// Sizes are in kilobytes and are written before the K suffix of MaxFileSize.
        /// </summary>
        private static int DEFAULT_LOG_SIZE = 512;
        private static int DEBUG_LOG_SIZE = 4096;

        private string log_dir;
        private string log_preferences_file;
        private List<string> logFiles;
        private string loadedLoggerConfig;
        private bool isInDebug;
        /// <summary>
        /// Starts at the default size and is then replaced by the parsed size, or by a fallback
        /// chosen from the parsed level.
        /// </summary>
        private int logSize = DEFAULT_LOG_SIZE;

        public LogConnector()
            : base()
        {
            logFiles = new List<string>();
            LocateLogDirectory();
            LocateLogPreferencesFile();
            LoadLoggerConfig();
            ParseLoggerConfig();
        }

        public bool HasLocatedLogDirectory { get { return (null == log_dir) ? false : true; } }
        public List<string> LogFiles
        {
            get
            {
                // Without a found log folder, the list is returned as it stands, which is empty
                // unless an earlier call filled it.
                if (this.log_dir != null && Directory.Exists(this.log_dir))
                {
                    PopulateLogFilesList();
                }
                return logFiles;
            }
        }

        public void ClearLogs()
        {
            PopulateLogFilesList();
            // logFiles is empty when no log folder was found, so that case shows the no-logs
            // message. If a File.Delete throws, the loop stops, the remaining files stay and no
            // message is shown.
            if (logFiles != null && logFiles.Count > 0)
            {
                foreach (string s in logFiles)
                {
                    File.Delete(s);
                }
                MessageBox.Show("Log files cleared");
            }
            else
            {
                MessageBox.Show("There are no logs to clear");
            }
            logFiles.Clear();
        }

        public bool DebugMode
        {
            get
            {
                return this.isInDebug;
            }
            set
            {
                this.isInDebug = value;

                if (isInDebug)
                {
                    logSize = DEBUG_LOG_SIZE;
                }
                else
                {
                    logSize = DEFAULT_LOG_SIZE;
                }
                // StoreLoggerConfig must run before SaveLoggerConfig, because saving writes
                // whatever text loadedLoggerConfig holds.
                StoreLoggerConfig();
                SaveLoggerConfig();
            }
        }

        private void LocateLogDirectory()
        {
            if (Directory.Exists(cache_dir + Path.DirectorySeparatorChar + LOG_DIRECTORY_NAME))
            {
                log_dir = cache_dir + Path.DirectorySeparatorChar + LOG_DIRECTORY_NAME;
            }
        }

        private void LocateLogPreferencesFile()
        {
            if (File.Exists(install_dir + Path.DirectorySeparatorChar + LOGGER_PREFERENCES_NAME))
            {
                log_preferences_file = install_dir + Path.DirectorySeparatorChar + LOGGER_PREFERENCES_NAME;
            }
            else
            {
                throw new Exception("Could not load logger preferences file");
            }          
        }

        private void LoadLoggerConfig()
        {
            TextReader tr = new StreamReader(log_preferences_file);
            loadedLoggerConfig = tr.ReadToEnd();
            tr.Close();
        }

        private void SaveLoggerConfig()
        {
            TextWriter tw = new StreamWriter(log_preferences_file, false);
            tw.Write(loadedLoggerConfig);
            tw.Close();
        }

        private void ParseLoggerConfig()
        {
            string rootLoggerToken = "log4j.rootLogger";
            // The level is read between the token and the first comma after it. Example: for
            // 'log4j.rootLogger=DEBUG, FILE', rootTrueBeginIndex lands just past the '=' and
            // rootMode is 'DEBUG'. The +1 assumes exactly one character, the '=', between key and
            // value.
            int rootBeginIndex = loadedLoggerConfig.IndexOf(rootLoggerToken);
            int rootEndIndex = loadedLoggerConfig.IndexOf(",", rootBeginIndex + rootLoggerToken.Length);

            int rootTrueBeginIndex = rootBeginIndex + rootLoggerToken.Length + 1;
            string rootMode = loadedLoggerConfig.Substring(rootTrueBeginIndex, rootEndIndex - rootTrueBeginIndex);
            isInDebug = rootMode.Contains("DEBUG");

            string sizeTokenBegin = "log4j.appender.FILE.MaxFileSize";
            int sizeBeginIndex = loadedLoggerConfig.IndexOf(sizeTokenBegin);
            // The size uses the same pattern and ends at the next K. Example:
            // 'log4j.appender.FILE.MaxFileSize=512KB' gives '512'.
            int sizeEndIndex = loadedLoggerConfig.IndexOf("K", sizeBeginIndex + sizeTokenBegin.Length);

            int sizeTrueBeginIndex = sizeBeginIndex + sizeTokenBegin.Length + 1;
            string sizeMode = loadedLoggerConfig.Substring(sizeTrueBeginIndex, sizeEndIndex - sizeTrueBeginIndex);
            try
            {
                logSize = Int32.Parse(sizeMode);
            }
            catch (Exception e)
            {
                // If the size text is not a plain integer, the size falls back to 4096 in debug
                // mode or 512 otherwise.
                if (isInDebug)
                {
                    logSize = DEBUG_LOG_SIZE;
                }
                else
                {
                    logSize = DEFAULT_LOG_SIZE;
                }
            }
        }

        private void StoreLoggerConfig()
        {
            string rootLoggerToken = "log4j.rootLogger";
            int rootBeginIndex = loadedLoggerConfig.IndexOf(rootLoggerToken);
            int rootEndIndex = loadedLoggerConfig.IndexOf(",", rootBeginIndex + rootLoggerToken.Length);

            int rootTrueBeginIndex = rootBeginIndex + rootLoggerToken.Length + 1;
            string rootMode = loadedLoggerConfig.Substring(rootTrueBeginIndex, rootEndIndex - rootTrueBeginIndex);
            string replaceRootMode;
            if (isInDebug)
            {
                replaceRootMode = "DEBUG";
            }
            else
            {
                replaceRootMode = "WARN";
            }
            // Key, '=', old level and comma are replaced as one string, so the text must match
            // what was read, and every occurrence is changed. Example: 'log4j.rootLogger=WARN,'
            // becomes 'log4j.rootLogger=DEBUG,'.
            loadedLoggerConfig = loadedLoggerConfig.Replace(rootLoggerToken + "=" + rootMode + ",", rootLoggerToken + "=" + replaceRootMode + ",");


            string sizeTokenBegin = "log4j.appender.FILE.MaxFileSize";
            // Indices are found again because the level replacement can change the text's length.
            // Example: MaxFileSize=512K becomes MaxFileSize=4096K when debug is on.
            int sizeBeginIndex = loadedLoggerConfig.IndexOf(sizeTokenBegin);
            int sizeEndIndex = loadedLoggerConfig.IndexOf("K", sizeBeginIndex + sizeTokenBegin.Length);

            int sizeTrueBeginIndex = sizeBeginIndex + sizeTokenBegin.Length + 1;
            string sizeMode = loadedLoggerConfig.Substring(sizeTrueBeginIndex, sizeEndIndex - sizeTrueBeginIndex);
            string replaceSizeMode = logSize.ToString();

            loadedLoggerConfig = loadedLoggerConfig.Replace(sizeTokenBegin + "=" + sizeMode + "K", sizeTokenBegin + "=" + replaceSizeMode + "K");            
        }

        private void PopulateLogFilesList()
        {
            if (HasLocatedLogDirectory)
            {
                // Only files directly in the log folder are listed; subfolders are not searched.
                string[] files = Directory.GetFiles(log_dir);
                logFiles.Clear();
                for (int i = 0; i < files.Length; i++)
                {
                    logFiles.Add(files[i]);
                }
            }
        }
    }
}
