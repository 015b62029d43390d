// Stand-in for Plugin.FilePicker: picks the file whose path the user types when asked through
// DisplayPromptAsync on the main page; null when the user gives none.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.FilePicker.Abstractions;
using Xamarin.Forms;

namespace Plugin.FilePicker.Abstractions
{
    public class FileData : IDisposable
    {
        public FileData(string filePath)
        {
            FilePath = filePath;
            FileName = Path.GetFileName(filePath);
        }

        public string FilePath { get; }

        public string FileName { get; }

        public byte[] DataArray => File.ReadAllBytes(FilePath);

        public void Dispose()
        {
        }
    }

    public interface IFilePicker
    {
        Task<FileData> PickFile();
    }
}

namespace Plugin.FilePicker
{
    public static class CrossFilePicker
    {
        public static IFilePicker Current { get; } = new FilePickerImplementation();
    }

    class FilePickerImplementation : IFilePicker
    {
        public async Task<FileData> PickFile()
        {
            // The path is typed into a prompt rather than chosen in the system's file picker; a
            // path to a missing file counts as a cancel too.
            string path = await Device.InvokeOnMainThreadAsync(() => Application.Current.MainPage.DisplayPromptAsync(
                "Pick a file", "Path of the file (empty to cancel)"));
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path.Trim()))
            {
                return null;
            }
            return new FileData(Path.GetFullPath(path.Trim()));
        }
    }
}
