/*
 * Tests for the log and startup-ini connectors, each run against its own empty temporary folder.
 * xUnit builds a new test-class instance for every test, so the constructor points the static
 * Folder at a fresh directory and Dispose removes it afterwards. Each test writes fixture files
 * under Folder and creates a test subclass whose locate overrides aim both the install and cache
 * directories there. It then checks what the connector reads, or what it writes back to disk.
 */
using System;
using System.IO;
using com.jalnotro.diagnostics.connectors;
using Xunit;

namespace iMindMap7_Diagnostics_Toolkit.Tests
{
    /// <summary>
    /// The connectors look for their folders in the base constructor, before a subclass's own
    /// fields are set, so the folder comes from a static. The tests share it and stay in one
    /// class, which xunit runs one test at a time.
    /// </summary>
    public class ConnectorTests : IDisposable
    {
        /// <summary>
        /// Reassigned by every test's constructor. The overrides read this static because they run
        /// inside the base constructor.
        /// </summary>
        internal static string Folder;

        private static string LOGGER_PREFERENCES = Path.Combine("configurations", "services", "org.ops4j.pax.logging.properties");
        private static string STARTUP_INI = "iMindMap 7.ini";

        public ConnectorTests()
        {
            // A random name keeps files left by another run out of this test.
            Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Folder);
        }

        public void Dispose()
        {
            // The recursive delete also removes nested folders such as configurations/services and
            // the log folders.
            Directory.Delete(Folder, true);
        }

        private static string Write(string name, string text)
        {
            string path = Path.Combine(Folder, name);
            // Creates the parent folders of nested names. For a plain name the parent is Folder
            // itself, which already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void DebugModeRewritesRootLevelAndFileSize()
        {
            string path = Write(LOGGER_PREFERENCES, "log4j.rootLogger=WARN, FILE\n" +
                "log4j.appender.FILE=org.apache.log4j.RollingFileAppender\n" +
                "log4j.appender.FILE.MaxFileSize=512KB\n" +
                "log4j.appender.FILE.MaxBackupIndex=3\n");

            LogConnector connector = new TestLogConnector();
            Assert.False(connector.DebugMode);
            // The setter writes at once: the root level changes from WARN to DEBUG and MaxFileSize
            // from 512KB to 4096KB. The other lines keep their text and order.
            connector.DebugMode = true;
            Assert.Equal("log4j.rootLogger=DEBUG, FILE\n" +
                "log4j.appender.FILE=org.apache.log4j.RollingFileAppender\n" +
                "log4j.appender.FILE.MaxFileSize=4096KB\n" +
                "log4j.appender.FILE.MaxBackupIndex=3\n", File.ReadAllText(path));

            // A new connector rereads the file, so a true DebugMode shows the change was stored.
            // Turning it off brings back WARN and 512KB.
            connector = new TestLogConnector();
            Assert.True(connector.DebugMode);
            connector.DebugMode = false;
            Assert.Contains("log4j.rootLogger=WARN, FILE\n", File.ReadAllText(path));
            Assert.Contains("log4j.appender.FILE.MaxFileSize=512KB\n", File.ReadAllText(path));
        }

        [Fact]
        public void MemoryAllowanceIsWrittenOnlyOnSave()
        {
            string ini = "-vm\njre\\bin\\javaw.exe\n-vmargs\n-Xms128M\n-Xmx512M\n-Dfile.encoding=UTF-8\n";
            string path = Write(STARTUP_INI, ini);

            StartupIniConnector connector = new TestStartupIniConnector();
            Assert.Equal(512, connector.MemoryAllowance);
            connector.MemoryAllowance = 1024;
            // The setter alone leaves the file untouched. Only Save writes it.
            Assert.Equal(ini, File.ReadAllText(path));
            connector.Save();
            Assert.Equal(ini.Replace("-Xmx512M", "-Xmx1024M"), File.ReadAllText(path));
            // A new connector parses -Xmx1024M back as 1024.
            Assert.Equal(1024, new TestStartupIniConnector().MemoryAllowance);

            // A second change on the same connector finds the value the first one wrote.
            connector.MemoryAllowance = 768;
            connector.Save();
            Assert.Equal(768, new TestStartupIniConnector().MemoryAllowance);
        }

        [Fact]
        public void LogFilesListsOnlyTopLevelLogs()
        {
            Write(LOGGER_PREFERENCES, "log4j.rootLogger=WARN, FILE\nlog4j.appender.FILE.MaxFileSize=512KB\n");
            string logs = Path.Combine("imindmap_cache7", "logs");
            string log = Write(Path.Combine(logs, "imindmap.log"), "log");
            // This file sits one folder deeper, under old, so LogFiles must leave it out.
            Write(Path.Combine(logs, "old", "imindmap.log.1"), "old log");

            // The expected entry is the full path returned by Write, so LogFiles yields full
            // paths.
            Assert.Equal(new[] { log }, new TestLogConnector().LogFiles);
        }

        [Fact]
        public void MissingFilesStopTheConnectors()
        {
            // Folder is empty here, so each constructor throws, and its message names the file it
            // could not find.
            Assert.Equal("Unable to find startup ini file",
                Assert.Throws<Exception>(() => new TestStartupIniConnector()).Message);
            Assert.Equal("Could not load logger preferences file",
                Assert.Throws<Exception>(() => new TestLogConnector()).Message);
        }
    }

    class TestLogConnector : LogConnector
    {
        /// <summary>
        /// Called from the base constructor, so it can use only static state such as
        /// ConnectorTests.Folder.
        /// </summary>
        protected override void LocateIMMInstallDirectory() { install_dir = ConnectorTests.Folder; }
        protected override void LocateIMMCacheDirectory() { cache_dir = ConnectorTests.Folder; }
    }

    class TestStartupIniConnector : StartupIniConnector
    {
        protected override void LocateIMMInstallDirectory() { install_dir = ConnectorTests.Folder; }
        protected override void LocateIMMCacheDirectory() { cache_dir = ConnectorTests.Folder; }
    }
}
