/*
 * Code-behind for a XAML-defined ViewCell; its constructor loads the compiled XAML layout.
 */
using IxreTix.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxreTix.Cells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OpenAQCell : ViewCell
    {
        public OpenAQCell()
        {
            InitializeComponent();
        }
    }
}
