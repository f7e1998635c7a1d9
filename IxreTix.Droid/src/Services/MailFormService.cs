/*
 * Opens the platform share chooser with a prefilled send-email intent, optionally attaching one
 * file. The constructor takes the file-system service from the running app's container.
 * ShowMailForm uses that service to turn the attachment's stored path into a full path, then
 * exposes the file through a FileProvider URI.
 */
using Android.Content;
using Android.Net;
using Android.Support.V4.Content;
using Android.Support.V4.Content.Res;
using Java.IO;
using ObtaRen.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace IxreTix.Droid.Services
{
    public class MailFormService : IMailFormService
    {
        private readonly IFileSystem fileSystem;

        public MailFormService()
        {
            // Requires Application.Current to be App with its container already built; if it is
            // not App, the cast yields null and this line throws.
            fileSystem = (Application.Current as App).IocContainer.Resolve(typeof(IFileSystem)) as IFileSystem;
        }

        public void ShowMailForm(string to, string subject, string body, AttachmentData attachment = null)
        {
            var emailIntent = new Intent(Intent.ActionSend);
            emailIntent.SetType("plain/text");
            emailIntent.PutExtra(Intent.ExtraEmail, new string[] { to });
            emailIntent.PutExtra(Intent.ExtraSubject, subject);
            emailIntent.PutExtra(Intent.ExtraText, body);

            if (attachment != null)
            {
                var filePath = fileSystem.GetFullPath(attachment.FilePath);
                var fileLocation = new File(filePath);
                // The authority passed here must match a FileProvider declared for the app, or no
                // content URI can be produced.
                var uri = FileProvider.GetUriForFile(MainActivity.Current, Resources.Strings.AndroidBundleId, fileLocation);

                emailIntent.PutExtra(Intent.ExtraStream, uri);
            }

            MainActivity.Current.StartActivity(Intent.CreateChooser(emailIntent, Resources.Strings.SendEmail));
        }
    }
}
