// Stand-in for AndroidX: FileProvider hands another app a content URI for one of this app's files.
using Android.Content;

namespace AndroidX.Core.Content
{
    public class FileProvider
    {
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            return Android.Net.Uri.Parse("content://" + authority + file.AbsolutePath);
        }
    }
}
