// Stand-in for the Android support library's Android.Support.V4.Content (not to be had here):
// permission checks answer from the Android stand-in's device state; a file provider gives a
// content URI for a file.
using Android.Content;
using Android.Content.PM;
using Android.Host;

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) =>
            permission == Manifest.Permission.AccessFineLocation || permission == Manifest.Permission.AccessCoarseLocation
                ? (AndroidSystem.LocationGranted ? Permission.Granted : Permission.Denied)
                : Permission.Granted;
    }

    public static class FileProvider
    {
        public static Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
            Net.Uri.Parse($"content://{authority}/{System.IO.Path.GetFileName(file.Path)}");
    }
}

namespace Android.Support.V4.Content.Res
{
    // Only named in a using.
    public static class ResourcesCompat
    {
    }
}
