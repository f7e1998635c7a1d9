/*
 * Shows a toast message; the flag chooses short or long display.
 */
namespace Common
{
    public interface IToastService
    {
        void ShowToast(string message, bool shortLength);
    }
}
