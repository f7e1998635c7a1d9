using Prism;
using Prism.Ioc;

namespace IxreTix.Droid
{
    /// <summary>
    /// Prism platform hook; this Android head registers no extra types.
    /// </summary>
    public class AndroidInitializer : IPlatformInitializer
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }
    }
}
