using Xamarin.Forms;

namespace IxreTix.Effects
{
    // Resolved to the Android head's ShadowEffect (ResolutionGroupName "IxreTix", ExportEffect "ShadowEffect").
    public class ShadowEffect : RoutingEffect
    {
        public ShadowEffect() : base("IxreTix.ShadowEffect") { }
    }
}
