// Stand-in for the maker's file and path library (Peru): a Uri over local paths.
using System.IO;

namespace Peru
{
    /// <summary>
    /// A local file or folder. ToString() gives "file://" followed by the absolute path with '/'
    /// separators and no escaping ("file:///tmp/a b/x.txt", "file:///C:/Data/x.txt"); this is the
    /// text the native engine receives. A Uri made from a relative path holds only that path.
    /// </summary>
    public class Uri
    {
        public const string FileScheme = "file";
        private readonly string m_path; // '/' separators; absolute, or relative when m_relative

        public Uri(string text)
        {
            if (text.StartsWith("file://"))
            {
                text = text.Substring(7);
                if (text.Length > 2 && text[0] == '/' && text[2] == ':')
                    text = text.Substring(1);
            }
            m_path = text.Replace('\\', '/');
            if (m_path.Length > 1 && m_path.EndsWith("/") && !m_path.EndsWith(":/"))
                m_path = m_path.TrimEnd('/');
            if (m_path.Length == 0)
                m_path = "/";
        }

        /// <summary>The relative part is appended below the folder.</summary>
        public Uri(Uri folder, Uri relative)
            : this(relative.IsRelative ? folder.m_path.TrimEnd('/') + "/" + relative.m_path : relative.m_path)
        {
        }

        public bool IsRelative
        {
            get { return !(m_path.StartsWith("/") || (m_path.Length > 1 && m_path[1] == ':')); }
        }

        public string Scheme
        {
            get { return IsRelative ? "" : FileScheme; }
        }

        public string LocalPath
        {
            get { return Path.DirectorySeparatorChar == '/' ? m_path : m_path.Replace('/', Path.DirectorySeparatorChar); }
        }

        public bool IsRootFolder
        {
            get { return m_path == "/" || (m_path.Length <= 3 && m_path.Length > 1 && m_path[1] == ':'); }
        }

        public bool HasParentFolder
        {
            get { return !IsRootFolder && m_path.TrimEnd('/').LastIndexOf('/') >= 0; }
        }

        public Uri ParentFolderURI
        {
            get
            {
                if (!HasParentFolder)
                    return null;
                int n = m_path.LastIndexOf('/');
                string parent = m_path.Substring(0, n);
                if (parent.Length == 0 || parent.EndsWith(":"))
                    parent += "/";
                return new Uri(parent);
            }
        }

        public bool IsFolder
        {
            get { return IsRootFolder || Directory.Exists(LocalPath); }
        }

        public string Filename
        {
            get { return IsRootFolder ? "" : m_path.Substring(m_path.LastIndexOf('/') + 1); }
        }

        public bool HasFilename
        {
            get { return Filename.Length > 0 && !Directory.Exists(LocalPath); }
        }

        public override string ToString()
        {
            if (IsRelative)
                return m_path;
            return "file://" + (m_path.StartsWith("/") ? "" : "/") + m_path;
        }

        public override bool Equals(object obj)
        {
            Uri other = obj as Uri;
            return other != null && other.m_path == m_path;
        }

        public override int GetHashCode()
        {
            return m_path.GetHashCode();
        }
    }
}
