/*
 * Streams another stream's bytes as HTTP content in 4096-byte chunks, calling the progress
 * callback, which does nothing by default, with a percentage for each chunk.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;

namespace PelnoTra.Managers
{
	public class ProgressableStreamContent : HttpContent
	{
		const int chunkSize = 4096;
		public readonly Action<double> progress;
		Stream contentStream;

		void HandleAction(double obj)
		{
		}

		public ProgressableStreamContent(Stream contentStream)
		{
			this.progress = HandleAction;
			this.contentStream = contentStream;
		}

		protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
		{
			var length = contentStream.Length;
			long uploaded = 0;
			var buffer = new byte[chunkSize];

			while (uploaded< contentStream.Length)
			{
				var readlength = Int32.MaxValue;
				try
				{
					// Bytes left to send, capped at Int32.MaxValue on overflow; with 10000 bytes
					// the reads are 4096, 4096, then 1808.
					readlength = Convert.ToInt32(contentStream.Length - uploaded);
				}
				catch (OverflowException)
				{
					readlength = Int32.MaxValue;
				}
				var read = await contentStream.ReadAsync(buffer, 0, Math.Min(chunkSize, readlength));
				await stream.WriteAsync(buffer, 0, read);
				// Percentage sent before this chunk: for 10000 bytes, 0, then 40.96, then 81.92.
				progress(100.0 * uploaded / contentStream.Length);
				uploaded += chunkSize;
			}
		}

		protected override bool TryComputeLength(out long length)
		{
			// A known length lets HttpClient send a Content-Length header.
			length = contentStream.Length;
			return true;
		}
	}
}
