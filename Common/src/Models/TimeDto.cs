/*
 * A time of day given as separate hour and minute values.
 */
namespace Common.Models
{
    public class TimeDto
    {
        public int Hour { get; set; }
        public int Minute { get; set; }
    }
}
