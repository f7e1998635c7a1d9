using Xamarin.Forms;

namespace IxreTix.Effects
{
    /// <summary>
    /// Resolved to the Android head's ShadowEffect (ResolutionGroupName "IxreTix", ExportEffect
    /// "ShadowEffect").
    /// </summary>
    public class ShadowEffect : RoutingEffect
    {
        public ShadowEffect() : base("IxreTix.ShadowEffect")
        {
        }
    }
}
