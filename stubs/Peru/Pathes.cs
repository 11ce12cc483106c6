// Stand-in for the maker's file and path library (Peru): native paths to and from Uris.
namespace Peru
{
    public static class Pathes
    {
        /// <summary>Null for an empty or missing path.</summary>
        public static Uri NativePathToUri(string path)
        {
            if (string.IsNullOrEmpty(path))
                return null;
            return new Uri(path);
        }

        public static string UriToNativePath(Uri uri)
        {
            return uri == null ? null : uri.LocalPath;
        }
    }
}
