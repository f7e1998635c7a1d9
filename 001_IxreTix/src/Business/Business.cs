// Namespace the Android head's GaugeChartRenderer names in a using; it holds nothing else.
namespace IxreTix.Business
{
    internal static class Business
    {
    }
}
