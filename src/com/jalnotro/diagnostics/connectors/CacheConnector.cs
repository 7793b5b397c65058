/*
 * Deletes the target application's cache, either the whole cache folder or only its cache
 * subfolder, both under the shared cache directory. The constructor finds both paths once and
 * leaves a path null if its folder is missing. clearFolder reports a missing folder in a message
 * instead of throwing.
 */
using System;
using System.Windows;
using System.IO;

namespace com.jalnotro.diagnostics.connectors
{
    class CacheConnector : AbstractiMindMap7Connector
    {
        private static string FULL_CACHE_DIRECTORY_NAME = @"imindmap_cache7";
        private static string CACHE_DIRECTORY_NAME = @"imindmap_cache7" + Path.DirectorySeparatorChar + "cache";

        private string sub_cache_dir;
        private string full_cache_dir;

        public CacheConnector()
            : base()
        {
            LocateCacheDirectory();
        }

        private void LocateCacheDirectory()
        {
	    if (Directory.Exists(cache_dir + Path.DirectorySeparatorChar + FULL_CACHE_DIRECTORY_NAME))
	    {
		full_cache_dir = cache_dir + Path.DirectorySeparatorChar + FULL_CACHE_DIRECTORY_NAME;
	    }
            if (Directory.Exists(cache_dir + Path.DirectorySeparatorChar + CACHE_DIRECTORY_NAME))
            {
                sub_cache_dir = cache_dir + Path.DirectorySeparatorChar + CACHE_DIRECTORY_NAME;
            }
        }

        public void ClearCache(bool fullClear)
        {
		if (fullClear) 
		{ clearFolder(full_cache_dir); }
		else 
		{ clearFolder(sub_cache_dir); }
        }

	private void clearFolder(string folder)
	{
		// Any exception during deletion is shown as a message, and part of the folder may remain.
		try
		{
			if (Directory.Exists(folder))
			{
			    // The recursive delete removes the folder itself along with everything in it.
			    Directory.Delete(folder, true);
			    MessageBox.Show("Cache cleared");
			}
			else
			{
			    // A null path appears as empty brackets in this message.
			    MessageBox.Show("The cache folder doesn't exist [ " + folder + " ]"); 
			}
		}
		catch (Exception e)
		{
		    MessageBox.Show(e.Message);
		}
	}
    }
}
