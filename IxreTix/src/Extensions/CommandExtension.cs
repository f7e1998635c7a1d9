using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxreTix.Extensions
{
    /// <summary>
    /// {ext:Command Command=Name}: a binding to the command Name of the binding context.
    /// </summary>
    [ContentProperty(nameof(Command))]
    public class CommandExtension : IMarkupExtension<BindingBase>
    {
        public string Command { get; set; }

        public BindingBase ProvideValue(IServiceProvider serviceProvider)
        {
            return new Binding(Command);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
