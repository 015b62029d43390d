/*
 * Brings images and files into app storage and opens them. TakePhoto, AddPhoto and AddFile each
 * check permissions through PermissionRequests and get media from a plugin. Each copies the media
 * under AppDataDirectory in a new folder named by a fresh GUID and returns a FileRecord holding
 * the path relative to AppDataDirectory. A null result means a refused permission, a cancel or no
 * result. ViewCachedImage writes the bytes of an image already on screen to a temp file in the
 * cache directory and passes it to OpenFile, which hands it to the platform IFileSystemService.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using FFImageLoading.Forms;
using Plugin.FilePicker;
using Plugin.FilePicker.Abstractions;
using Plugin.Media;
using Plugin.Media.Abstractions;
using PelnoTra.Interfaces;
using PelnoTra.Managers;
using PelnoTra.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Acr.UserDialogs;

namespace PelnoTra.Helpers
{
    public static class Files
    {
        /// <summary>
        /// Returns false only when storage permission is refused or the image yields no bytes. Any
        /// exception is swallowed and the method still returns true.
        /// </summary>
        public static async Task<bool> ViewCachedImage(string filepath, CachedImage cachedImage)
        {
            try
            {
                if (!await PermissionRequests.StoragePermission())
                {
                    return false;
                }

                var extension = Path.GetExtension(filepath);
                byte[] image;
                // The check is case-sensitive, so ".PNG" or any other extension is re-encoded as
                // JPEG and the temp file gets a ".jpeg" extension.
                if (extension == ".png")
                {
                    image = await cachedImage.GetImageAsPngAsync();
                }
                else
                {
                    extension = ".jpeg";
                    image = await cachedImage.GetImageAsJpgAsync();
                }

                if (image == null)
                {
                    return false;
                }

                // The temp file keeps the source name, so viewing the same image again overwrites
                // it through FileMode.Create. CreateDirectory does nothing when the folder already
                // exists.
                string tempDir = Path.Combine(Path.Combine(FileSystem.CacheDirectory, "files"), "temp");

                string fileRecordFullPath = Path.Combine(tempDir,
                    Path.GetFileNameWithoutExtension(filepath) + extension);

                Directory.CreateDirectory(Path.GetDirectoryName(fileRecordFullPath));

                using (var stream = new MemoryStream(image))
                using (var fileStream =
                    new FileStream(fileRecordFullPath, FileMode.Create, FileAccess.ReadWrite, FileShare.None,
                        8192, true))
                {
                    await stream.CopyToAsync(fileStream);
                }

                OpenFile(fileRecordFullPath);
            }
            catch (Exception)
            {
                // Do nothing
            }
            return true;
        }

        /// <summary>
        /// Declared async void, so callers such as ViewCachedImage do not await it.
        /// </summary>
        public static async void OpenFile(string filePath)
        {
            try
            {
                DependencyService.Get<IFileSystemService>().OpenFile(filePath);
            }
            catch (Exception e)
            {
                // Matching by full type name catches Android's missing-handler exception without
                // referencing Android types here. That case becomes a user alert; anything else is
                // rethrown.
                if (e.GetType().FullName == "Android.Content.ActivityNotFoundException")
                {
                    await UserDialogs.Instance.AlertAsync("No compatible app found on device to open file",
                        "Cannot open file");
                }
                else
                {
                    throw e;
                }
            }
        }

        /// <summary>
        /// The three IDs are copied unchanged into the returned FileRecord.
        /// </summary>
        public static async Task<FileRecord> TakePhoto(long? UserID, long? CustomerID, long? UserCustomerID)
        {
            await CrossMedia.Current.Initialize();

            // A missing or unsupported camera shows an alert and returns null before any
            // permission prompt.
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await UserDialogs.Instance.AlertAsync("No Camera detected or available", "No Camera");
                return null;
            }
            bool permissionGranted = await PermissionRequests.CameraPermission();

            if (!permissionGranted)
            {
                return null;
            }

            // Photos permission is requested only when photos are also saved to the device album;
            // otherwise the camera result carries through.
            if (Settings.SavePhotosToAlbum)
            {
                permissionGranted = await PermissionRequests.PhotosPermission();
            }

            if (!permissionGranted)
            {
                return null;
            }

            bool storagePermissionGranted = await PermissionRequests.StoragePermission();

            if (!storagePermissionGranted)
            {
                return null;
            }


            // A new GUID folder for each photo keeps files that share a plugin-chosen name apart.
            string fileDir = Path.Combine("Photos", string.Format("{0}", Guid.NewGuid()));

            MediaFile file = null;

            try
            {
                file = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    SaveToAlbum = Settings.SavePhotosToAlbum,
                    PhotoSize = PhotoSize.MaxWidthHeight,
                    MaxWidthHeight = 1200,
                    CompressionQuality = 92,
                    Directory = fileDir,
                    RotateImage = true,
                    SaveMetaData = true,
                });

            }
            catch (TaskCanceledException) { }
            catch (System.InvalidOperationException e)
            {
                // The plugin raises InvalidOperationException when a capture is already running.
                // Both spellings of that message are treated like a cancel and leave file null;
                // any other message is rethrown.
                if (e.Message != "Only one operation can be active at a time" &&
                    e.Message != "Only one operation can be active at at time")
                {
                    throw;
                }
            }
            if (file == null)
            {
                return null;
            }

            // URL holds the path relative to AppDataDirectory, such as Photos/<guid>/<plugin file
            // name>.
            var filename = Path.Combine(fileDir, Path.GetFileName(file.Path));

            var fileFullPath = Path.Combine(FileSystem.AppDataDirectory, filename);

            Directory.CreateDirectory(new FileInfo(fileFullPath).Directory.FullName);

            using (FileStream saveStream = File.Create(fileFullPath))
            using (var orientedPhotoStream = file.GetStreamWithImageRotatedForExternalStorage())
            {
                // Rewinds the rotated stream so the copy starts at its first byte.
                orientedPhotoStream.Seek(0, SeekOrigin.Begin);
                orientedPhotoStream.CopyTo(saveStream);
            }

            // Removes the plugin's output file once the rotated copy has been written.
            File.Delete(file.Path);

            file.Dispose();

            return new FileRecord
            {
                URL = filename,
                Filename = Path.GetFileName(filename),
                UserID = UserID,
                CustomerID = CustomerID,
                UserCustomerID = UserCustomerID
            };
        }

        /// <summary>
        /// Same flow as TakePhoto, but it picks an existing image from the gallery, needs only
        /// photos and storage permission, and leaves the picked file at file.Path in place.
        /// </summary>
        public static async Task<FileRecord> AddPhoto(long? UserID, long? CustomerID, long? UserCustomerID)
        {
            await CrossMedia.Current.Initialize();

            bool permissionGranted = await PermissionRequests.PhotosPermission();

            if (!permissionGranted)
            {
                return null;
            }

            bool storagePermissionGranted = await PermissionRequests.StoragePermission();

            if (!storagePermissionGranted)
            {
                return null;
            }

            string fileDir = Path.Combine("Photos", string.Format("{0}", Guid.NewGuid()));

            MediaFile file = null;

            try
            {
                // Picked images are scaled to at most 1200 pixels in width or height, like photos
                // taken with the camera.
                file = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                {
                    PhotoSize = PhotoSize.MaxWidthHeight,
                    MaxWidthHeight = 1200,
                    RotateImage = true,
                    SaveMetaData = true
                });
            }
            catch (TaskCanceledException) { }
            catch (System.InvalidOperationException e)
            {
                if (e.Message != "Only one operation can be active at a time" &&
                    e.Message != "Only one operation can be active at at time")
                {
                    throw;
                }
            }
            if (file == null)
            {
                return null;
            }

            var filename = Path.Combine(fileDir, Path.GetFileName(file.Path));

            var fileFullPath = Path.Combine(FileSystem.AppDataDirectory, filename);

            Directory.CreateDirectory(new FileInfo(fileFullPath).Directory.FullName);

            using (FileStream saveStream = File.Create(fileFullPath))
            using (var orientedPhotoStream = file.GetStreamWithImageRotatedForExternalStorage())
            {
                orientedPhotoStream.Seek(0, SeekOrigin.Begin);
                orientedPhotoStream.CopyTo(saveStream);
            }
            
            file.Dispose();

            return new FileRecord
            {
                URL = filename,
                Filename = Path.GetFileName(filename),
                UserID = UserID,
                CustomerID = CustomerID,
                UserCustomerID = UserCustomerID
            };
        }

        /// <summary>
        /// Picks any file, rejects it above the size limit, and writes its bytes under
        /// Files/&lt;guid&gt;/ with the picked file name kept.
        /// </summary>
        public static async Task<FileRecord> AddFile(long? UserID, long? CustomerID, long? UserCustomerID)
        {
            bool storagePermissionGranted = await PermissionRequests.StoragePermission();

            if (!storagePermissionGranted)
            {
                return null;
            }

            string fileDir = Path.Combine("Files", string.Format("{0}", Guid.NewGuid()));

            FileData file = null;

            try
            {
                file = await CrossFilePicker.Current.PickFile();
            }
            catch (TaskCanceledException) { }
            if (file == null)
            {
                return null;
            }

            // This is 20 * 1024 * 1024 bytes. A file of exactly that size is rejected too, because
            // the test uses >=.
            var maxFileSize = 20971520L; // 20 MB

            if (file.DataArray.LongLength >= maxFileSize)
            {
                file.Dispose();
                // A cancel returns null, but an oversize file returns a record carrying only the
                // error, so callers must check Error before using URL.
                return new FileRecord
                {
                    Error = ErrorHelper.GenerateError(ErrorType.FILE_SIZE_LIMIT)
                };
            }

            var filename = Path.Combine(fileDir, file.FileName);

            var fileFullPath = Path.Combine(FileSystem.AppDataDirectory, filename);

            Directory.CreateDirectory(new FileInfo(fileFullPath).Directory.FullName);

            File.WriteAllBytes(fileFullPath, file.DataArray);

            file.Dispose();

            return new FileRecord
            {
                URL = filename,
                Filename = Path.GetFileName(filename),
                UserID = UserID,
                CustomerID = CustomerID,
                UserCustomerID = UserCustomerID
            };
        }


        /// <summary>
        /// Throws if the source is missing, or if the destination already exists, because
        /// FileMode.CreateNew never overwrites.
        /// </summary>
        public static async Task CopyFileAsync(string sourcePath, string destinationPath)
        {
            using (Stream source = File.Open(sourcePath, FileMode.Open))
            {
                using (Stream destination = File.Open(destinationPath, FileMode.CreateNew))
                {
                    await source.CopyToAsync(destination);
                }
            }
        }
    }
}
