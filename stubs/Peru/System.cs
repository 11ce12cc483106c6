// Stand-in for the maker's file and path library (Peru): file tests, sizes and known folders.
using System.IO;

namespace Peru
{
    public static class System
    {
        public enum UserFilesFolderTypes
        {
            ufft_Documents,
            ufft_Downloads,
            ufft_Desktop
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

        public static Uri GetUserFilesFolder(UserFilesFolderTypes type)
        {
            string home = global::System.Environment.GetFolderPath(global::System.Environment.SpecialFolder.UserProfile);
            string path;
            switch (type)
            {
                case UserFilesFolderTypes.ufft_Downloads:
                    path = Path.Combine(home, "Downloads");
                    break;
                case UserFilesFolderTypes.ufft_Desktop:
                    path = global::System.Environment.GetFolderPath(global::System.Environment.SpecialFolder.DesktopDirectory);
                    break;
                default:
                    path = global::System.Environment.GetFolderPath(global::System.Environment.SpecialFolder.MyDocuments);
                    break;
            }
            return new Uri(string.IsNullOrEmpty(path) ? home : path);
        }

        /// <summary>The operating system's folder: the Windows folder, or /usr elsewhere.</summary>
        public static Uri GetOSFolder()
        {
            string path = global::System.Environment.GetFolderPath(global::System.Environment.SpecialFolder.Windows);
            return new Uri(string.IsNullOrEmpty(path) ? "/usr" : path);
        }
    }
}
