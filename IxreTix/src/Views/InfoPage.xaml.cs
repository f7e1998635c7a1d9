/*
 * Loads the page from its XAML and, only on Android, reshapes it: it drops the widget section,
 * swaps the OpenAQ cell for a code-built one, whitens three grids, shrinks six labels' fonts and
 * adds separators.
 */
using IxreTix.Extensions;
using IxreTix.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IxreTix.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InfoPage : ContentPage
    {
        public InfoPage()
        {
            // The named elements used below are created here, so this call must come before any of
            // them is touched.
            InitializeComponent();

            if (Device.RuntimePlatform == Device.Android)
            {
                tableView.Root.Remove(widgetSection);
                documentsSection.Remove(openAqCell);
                documentsSection.Add(new Cells.OpenAQCell());

                indexSelectionGrid.BackgroundColor = Color.White;
                indexDescriptionGrid.BackgroundColor = Color.White;
                normsGrid.BackgroundColor = Color.White;

                normsInfoLabel.FontSize = ResourcesExtension.SmallFont;
                selectedIndexLabel.FontSize = ResourcesExtension.SmallFont;
                selectedIndexValueLabel.FontSize = ResourcesExtension.SmallFont;
                indexInfoLabel.FontSize = ResourcesExtension.SmallFont;
                purchaseLabel.FontSize = ResourcesExtension.SmallFont;
                restoreLabel.FontSize = ResourcesExtension.SmallFont;
                indexSelectionGrid.Margin = default;

                // This runs last so the separators reflect the table after its sections and cells
                // have been changed.
                AndroidSeparatorHelper.AddSeparators(tableView);
            }
        }
    }
}
