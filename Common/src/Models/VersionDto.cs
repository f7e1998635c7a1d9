/*
 * Current version strings and build numbers for iOS and Android.
 */
namespace Common.Models
{
	public class VersionDto
	{
		public string IOS { get; set; }
		public int IOSBuild { get; set; }
		public string Android { get; set; }
		public int AndroidBuild { get; set; }
	}
}
