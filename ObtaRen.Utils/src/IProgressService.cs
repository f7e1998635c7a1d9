/*
 * Shows and hides a progress indicator, blocking by default, with a delayed variant and a success
 * message.
 */
namespace ObtaRen.Utils
{
    public interface IProgressService
    {
        void ShowSuccess(string text);
        void ShowIndicator(string text, bool blocking = true);
        void ShowIndicatorWithDelay(string text, int delay, bool blocking = true);
        void CancelShowIndicator();
        void HideIndicator();
    }
}
