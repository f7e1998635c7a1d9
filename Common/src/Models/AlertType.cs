/*
 * Lists the alert schedules: ad hoc, extended ad hoc, and three times daily.
 */
namespace Common.Models
{
    public enum AlertType
    {
        AdHoc,
        AdHocExtended,
        ThreeTimesADay
    }
}
