/*
 * Triggers haptic feedback on the device; the flag selects the heavy variant.
 */
namespace Common
{
    public interface IHapticFeedbackService
    {
        void Feedback(bool heavy);
    }
}
