// Stand-in for Prism.DryIoc.Forms (not served here): the Prism application whose container is DryIoc's.
using Prism.Ioc;

namespace Prism.DryIoc
{
    public abstract class PrismApplication : PrismApplicationBase
    {
        protected PrismApplication(IPlatformInitializer initializer) : base(initializer) { }

        protected override IContainerExtension CreateContainerExtension() => new global::DryIoc.Container();
    }
}
