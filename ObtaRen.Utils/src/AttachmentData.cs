/*
 * Holds one attachment's bytes, MIME type, file name and file path.
 */
namespace ObtaRen.Utils
{
	public class AttachmentData
	{
		public byte[] Data { get; set; }
		public string MimeType { get; set; }
		public string FileName { get; set; }

		public string FilePath { get; set; }
	}
}
