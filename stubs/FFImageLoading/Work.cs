// Stand-in for the FFImageLoading.Work types: the load request, the transformation contract and the
// bitmap it passes around (a SkiaSharp bitmap inside).
using SkiaSharp;

namespace FFImageLoading.Work
{
    /// <summary>
    /// Only Lowest and Normal are here; the library's enum also has Low, High and Highest.
    /// </summary>
    public enum LoadingPriority
    {
        Lowest,
        Normal
    }

    public enum ImageSource
    {
        Filepath,
        Url
    }

    public class TaskParameter
    {
        internal TaskParameter(string path)
        {
            Path = path;
            Priority = LoadingPriority.Normal;
        }

        internal string Path { get; }

        internal LoadingPriority Priority { get; private set; }

        public TaskParameter WithPriority(LoadingPriority priority)
        {
            Priority = priority;
            return this;
        }
    }

    public interface IBitmap
    {
    }

    public interface ITransformation
    {
        string Key { get; }

        IBitmap Transform(IBitmap sourceBitmap, string path, ImageSource source, bool isPlaceholder, string key);
    }

    internal sealed class SkiaBitmap : IBitmap
    {
        internal SkiaBitmap(SKBitmap bitmap)
        {
            Bitmap = bitmap;
        }

        internal SKBitmap Bitmap { get; }
    }
}
