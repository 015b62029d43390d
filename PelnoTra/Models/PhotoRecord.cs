/*
 * Describes a photo whose Source may be an http or https URL, an absolute file path, or a path
 * relative to the app data directory. FullSource turns that into a usable location, IsLocal
 * classifies the result, and ImageSource builds either a file image source or a URI image source
 * from it. Changing Source re-raises FullSource and ImageSource so bindings refresh.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace PelnoTra.Models
{
    public class PhotoRecord : BaseAPIModel
	{
		private string _source;
		[JsonProperty("SourceURL")]
		public string Source
		{
			get { return _source; }
			set { _source = value; OnPropertyChanged(nameof(Source)); }
		}

		public string FullSource
		{
			get
			{
				if (IsURLString(Source))
				{
					return Source;
				}

				// An absolute path that does not exist is re-rooted under AppDataDirectory using
				// ever longer tail segments. For /a/b/c.jpg it tries AppData/c.jpg, then
				// AppData/b/c.jpg, then AppData/a/b/c.jpg, and returns the first file that exists.
				// If none exists, the loop stops at the root and the original Source is returned.
				if (Source.StartsWith("/", StringComparison.Ordinal))
				{
					if (File.Exists(Source))
					{
						return Source;
					}

					DirectoryInfo directoryInfo = new DirectoryInfo(Source);
					var directoryNames = new List<string>();

					var currentDirectory = directoryInfo;
					while (currentDirectory != null && currentDirectory.Name != directoryInfo.Root.Name)
					{
						directoryNames.Insert(0, currentDirectory.Name);
						currentDirectory = currentDirectory.Parent;

						string path = Path.Combine(FileSystem.AppDataDirectory, string.Join("/", directoryNames.ToArray()));
						if (File.Exists(path))
						{
							return path;
						}
					}

					return Source;
				}
				else
				{
					return Path.Combine(FileSystem.AppDataDirectory, Source);
				}
			}
		}

		[JsonIgnore]
		public ImageSource ImageSource
		{
			// Each read recomputes FullSource twice, once through IsLocal and once here, including
			// any file existence checks.
			get
			{
				if (IsLocal)
				{
					return ImageSource.FromFile(FullSource);
				}
				else
				{
					return new UriImageSource() { Uri = new Uri(FullSource) };
				}
			}
		}

		private bool _delete;
		[JsonProperty("Delete")]
		public bool Delete
		{
			get { return _delete; }
			set { _delete = value; OnPropertyChanged(nameof(Delete)); }
		}
		private bool _submitted;
		[JsonProperty("Submitted")]
		public bool Submitted
		{
			get { return _submitted; }
			set { _submitted = value; OnPropertyChanged(nameof(Submitted)); }
		}

		public bool IsLocal
		{
			get
			{
				return IsURLString(FullSource) == false;
			}
		}
		/// <summary>
		/// Only absolute http and https URIs count, so a file: URI or a relative string is treated
		/// as local.
		/// </summary>
		public static bool IsURLString(string urlString)
        {
			Uri uri;
			return Uri.TryCreate(urlString, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp);
		}

		protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);

			switch (propertyName)
			{
				case nameof(Source):
					OnPropertyChanged(nameof(FullSource));
					OnPropertyChanged(nameof(ImageSource));
					break;
			}
		}
	}
}
