using Android.Content;
using Android.Webkit;
using AndroidX.Core.Content;
using PelnoTra.Droid;
using PelnoTra.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(FileSystemService))]
namespace PelnoTra.Droid
{
    /// <summary>
    /// Opens a file with the phone's viewer for its type. With no such viewer, StartActivity throws
    /// ActivityNotFoundException, which Files.OpenFile turns into an alert.
    /// </summary>
    public class FileSystemService : IFileSystemService
    {
        public void OpenFile(string fileToOpen)
        {
            var context = Forms.Context;
            var file = new Java.IO.File(fileToOpen);
            // Other apps get the file through the FileProvider the manifest declares.
            var uri = FileProvider.GetUriForFile(context, "com.BriveDex.PelnoTra.fileprovider", file);
            var mimeType = MimeTypeMap.Singleton.GetMimeTypeFromExtension(MimeTypeMap.GetFileExtensionFromUrl(fileToOpen));

            var intent = new Intent(Intent.ActionView);
            intent.SetDataAndType(uri, mimeType);
            intent.AddFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.NewTask);
            context.StartActivity(intent);
        }
    }
}
