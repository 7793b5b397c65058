/*
 * Serves as the base class of the connectors. Its constructor looks for three folders of the
 * target application: an install folder under Program Files, a shared cache folder under common
 * application data and a dot-folder in the user profile. A path is stored only if that folder
 * exists; otherwise its field stays null and the matching HasLocated property returns false. The
 * lookups run in the base constructor, before any subclass constructor body, so subclasses can
 * build paths from install_dir, cache_dir and user_dir but must expect null.
 */
using System;
using System.IO;

namespace com.jalnotro.diagnostics.connectors
{
    abstract class AbstractiMindMap7Connector
    {
        protected static string IMINDMAP_INSTALL_COMMON_FOLDER_NAME = @"JalnoTro" + Path.DirectorySeparatorChar + "iMindMap 7";
        protected static string IMINDMAP_CACHE_COMMON_FOLDER_NAME = "JalnoTro";
        protected static string IMINDMAP_USER_FOLDER_NAME = ".jalnotro";

        protected bool isWindowsXP;
        protected string install_dir;
        protected string cache_dir;
        protected string user_dir;

        public AbstractiMindMap7Connector()
        {
            System.Version v = System.Environment.OSVersion.Version;
            // A major OS version of 5 or lower selects the older layout, in which the cache and
            // user folders are searched one level above the special folder.
            this.isWindowsXP = v.Major <= 5;

            LocateIMMInstallDirectory();
            LocateIMMCacheDirectory();
            LocateIMMUserDirectory();
        }

        public bool HasLocatedIMMInstallDirectory { get { return (null == install_dir) ? false : true; } }
        public bool HasLocatedIMMCacheDirectory { get { return (null == cache_dir) ? false : true; } }
        public bool HasLocatedIMMUserDirectory { get { return (null == user_dir) ? false : true; } }

        protected virtual void LocateIMMInstallDirectory()
        {
            string common = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);
            if (Directory.Exists(common + Path.DirectorySeparatorChar + IMINDMAP_INSTALL_COMMON_FOLDER_NAME))
            {
                install_dir = common + Path.DirectorySeparatorChar + IMINDMAP_INSTALL_COMMON_FOLDER_NAME;
            }
        }

        protected virtual void LocateIMMCacheDirectory()
        {
            string common = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
            if (this.isWindowsXP)
            {
                // Example: if the special folder is C:\Docs\All Users\Application Data, then
                // C:\Docs\All Users is searched instead.
                common = Directory.GetParent(common).FullName;
            }
            if (Directory.Exists(common + Path.DirectorySeparatorChar + IMINDMAP_CACHE_COMMON_FOLDER_NAME))
            {
                cache_dir = common + Path.DirectorySeparatorChar + IMINDMAP_CACHE_COMMON_FOLDER_NAME;
            }
        }

        protected virtual void LocateIMMUserDirectory()
        {
            string common = System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile);
            if (this.isWindowsXP)
            {
                common = Directory.GetParent(common).FullName;
            }
            if (Directory.Exists(common + Path.DirectorySeparatorChar + IMINDMAP_USER_FOLDER_NAME))
            {
                user_dir = common + Path.DirectorySeparatorChar + IMINDMAP_USER_FOLDER_NAME;
            }
        }
    }
}
