/*
 * One reading: a timestamp and a nullable value, shown to two decimals with LocalDate.
 */
namespace Common.Models
{
    public class SensorDataEntry
    {
        public long Timestamp { get; set; }
        public double? Value { get; set; }
        public string LocalDate => Timestamp.ToDateString();

        public override string ToString() => $"{Value:F2} ({LocalDate})";
    }
}
