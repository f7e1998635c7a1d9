/*
 * Compresses and decompresses byte arrays with GZip entirely in memory, returning null for null
 * input.
 */
using System.IO;
using System.IO.Compression;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace ObtaRen.Utils
{
	public static class DataUtils
	{
		public static byte [] GZipData (byte[] bytes)
		{
			if (bytes == null)
				return null;
			
			using (var output = new MemoryStream ())
			{
				// The GZip stream is disposed before ToArray so its remaining data and trailer
				// reach the buffer; reading output while it is still open would give incomplete
				// data.
				using (var gzip = new GZipStream (output, CompressionMode.Compress))
					gzip.Write (bytes, 0, bytes.Length);

				return output.ToArray ();
			}
		}

		public static byte [] UnGZipData (byte [] bytes)
		{
			if (bytes == null)
				return null;
			
			using (var output = new MemoryStream ())
			{
				using (var ms = new MemoryStream (bytes))
					using (var gzip = new GZipStream (ms, CompressionMode.Decompress))
						gzip.CopyTo (output);
				
				return output.ToArray ();
			}
		}
	}
}
