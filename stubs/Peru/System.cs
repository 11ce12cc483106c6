// Stand-in for the maker's file and path library (Peru): file tests, sizes and known folders.
using System.IO;

namespace Peru
{
    public static class System
    {
        public enum UserFilesFolderTypes
        {
            ufft_Downloads
        }

        public static bool FileExists(Uri uri)
        {
            return uri != null && File.Exists(uri.LocalPath);
        }

        public static bool FolderExists(Uri uri)
        {
            return uri != null && Directory.Exists(uri.LocalPath);
        }

        /// <summary>-1 when the file cannot be read.</summary>
        public static long GetFileSize(Uri uri)
        {
            try
            {
                return new FileInfo(uri.LocalPath).Length;
            }
            catch (global::System.Exception)
            {
                return -1;
            }
        }

        /// <summary>The user's downloads folder, the only one asked for.</summary>
        public static Uri GetUserFilesFolder(UserFilesFolderTypes type)
        {
            string home = global::System.Environment.GetFolderPath(global::System.Environment.SpecialFolder.UserProfile);
            return new Uri(Path.Combine(home, "Downloads"));
        }

        /// <summary>The operating system's folder: the Windows folder, or /usr elsewhere.</summary>
        public static Uri GetOSFolder()
        {
            string path = global::System.Environment.GetFolderPath(global::System.Environment.SpecialFolder.Windows);
            return new Uri(string.IsNullOrEmpty(path) ? "/usr" : path);
        }
    }
}
