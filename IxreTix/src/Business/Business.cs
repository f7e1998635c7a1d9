namespace IxreTix.Business
{
    /// <summary>
    /// Namespace the Android head's GaugeChartRenderer names in a using; it holds nothing else.
    /// </summary>
    internal static class Business
    {
    }
}
