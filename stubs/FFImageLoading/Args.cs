// Stand-in for the FFImageLoading.Args namespace: what a successful load tells about the image.
namespace FFImageLoading.Args
{
    public class ImageInformation
    {
        internal ImageInformation(int originalWidth, int originalHeight)
        {
            OriginalWidth = originalWidth;
            OriginalHeight = originalHeight;
        }

        public int OriginalWidth { get; }

        public int OriginalHeight { get; }
    }
}
