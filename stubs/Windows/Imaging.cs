// Stand-in for Windows.UI.Xaml.Media.Imaging.WriteableBitmap: 005's type tags name it (typeof only); no pixels here.
namespace Windows.UI.Xaml.Media.Imaging
{
    public sealed class WriteableBitmap
    {
    }
}
