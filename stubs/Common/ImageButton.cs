// Stand-in for the maker's WPF toolkit (Common): the picture button of its dialogs.
using System.Windows.Controls;

namespace Common
{
    /// <summary>A button whose content is a picture; it looks and clicks like a Button.</summary>
    public class ImageButton : Button
    {
    }
}
