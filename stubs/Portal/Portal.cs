// Stand-in for the maker's photo-portal types (Portal). Only the signatures of the unused
// interface PrivacyProtector.wizard.IUploader name them, so they carry nothing.
namespace Portal
{
    public class Portal
    {
    }

    public class Album
    {
    }

    public class AlbumList
    {
    }
}
