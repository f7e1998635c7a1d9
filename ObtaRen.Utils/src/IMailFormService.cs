/*
 * Opens a prefilled mail compose form, optionally with one attachment.
 */
namespace ObtaRen.Utils
{
    public interface IMailFormService
    {
        void ShowMailForm(string to, string subject, string body, AttachmentData attachment = null);
    }
}
