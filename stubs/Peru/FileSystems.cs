// Stand-in for the maker's file and path library (Peru): cursors over a folder's entries, and the
// Windows file system's conversion of shell-id Uris into file Uris.
using System.Collections.Generic;
using System.IO;

namespace Peru
{
    public static class FileSystemManager
    {
        /// <summary>A cursor over the folder's direct entries, hidden ones included; a folder denied to the user has none.</summary>
        public static FileObjectCursor CreateVirtualFolderContentsCursor(Uri folder)
        {
            return new FileObjectCursor(folder);
        }
    }

    /// <summary>Call Next() before reading the first entry; Next() returns false after the last one.</summary>
    public class FileObjectCursor : global::System.IDisposable
    {
        private readonly Uri m_folder;
        private IEnumerator<FileSystemInfo> m_entries;

        internal FileObjectCursor(Uri folder)
        {
            m_folder = folder;
        }

        public bool Next()
        {
            if (m_entries == null)
            {
                EnumerationOptions options = new EnumerationOptions { IgnoreInaccessible = true, AttributesToSkip = 0 };
                m_entries = new DirectoryInfo(m_folder.LocalPath).EnumerateFileSystemInfos("*", options).GetEnumerator();
            }
            return m_entries.MoveNext();
        }

        public Uri GetURI()
        {
            return new Uri(m_entries.Current.FullName);
        }

        /// <summary>Hidden by attribute; on Unix, a name starting with '.'.</summary>
        public bool IsHidden()
        {
            return (m_entries.Current.Attributes & FileAttributes.Hidden) != 0;
        }

        public bool IsFile()
        {
            return (m_entries.Current.Attributes & FileAttributes.Directory) == 0;
        }

        public void Dispose()
        {
            if (m_entries != null)
                m_entries.Dispose();
        }
    }
}

namespace Peru.FileSystems
{
    public class FileSystemWin32 : global::System.IDisposable
    {
        /// <summary>
        /// The stand-in's Uris are all file Uris (it has no shell ids); a relative one is made
        /// absolute against the working folder.
        /// </summary>
        public Uri ToFileUri(Uri uri)
        {
            return new Uri(Path.GetFullPath(uri.LocalPath));
        }

        /// <summary>Nothing to release: the stand-in opens no shell objects.</summary>
        public void Dispose()
        {
        }
    }
}
