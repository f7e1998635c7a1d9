using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxreTix.Extensions
{
    // {ext:Command Command=Name}: a binding to the command Name of the binding context.
    [ContentProperty(nameof(Command))]
    public class CommandExtension : IMarkupExtension<BindingBase>
    {
        public string Command { get; set; }

        public BindingBase ProvideValue(IServiceProvider serviceProvider) => new Binding(Command);

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}
