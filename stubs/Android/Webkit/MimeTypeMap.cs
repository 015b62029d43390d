// Stand-in for Mono.Android: Android.Webkit.MimeTypeMap finds the MIME type of a file from its extension.
using System.Collections.Generic;

namespace Android.Webkit
{
    public class MimeTypeMap
    {
        static readonly Dictionary<string, string> types = new Dictionary<string, string>
        {
            { "pdf", "application/pdf" },
            { "png", "image/png" },
            { "jpg", "image/jpeg" },
            { "jpeg", "image/jpeg" },
            { "gif", "image/gif" },
            { "txt", "text/plain" },
            { "csv", "text/csv" },
            { "html", "text/html" },
            { "doc", "application/msword" },
            { "docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" },
            { "xls", "application/vnd.ms-excel" },
            { "xlsx", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" },
            { "mp4", "video/mp4" },
            { "zip", "application/zip" }
        };

        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        /// <summary>
        /// This stub keeps a query or fragment, unlike Android, which cuts them off, so "a.pdf?x=1"
        /// gives "pdf?x=1".
        /// </summary>
        public static string GetFileExtensionFromUrl(string url)
        {
            var dot = url.LastIndexOf('.');
            return dot < 0 || url.IndexOf('/', dot) >= 0 ? string.Empty : url.Substring(dot + 1);
        }

        public string GetMimeTypeFromExtension(string extension)
        {
            string type;
            return types.TryGetValue(extension.ToLowerInvariant(), out type) ? type : null;
        }
    }
}
