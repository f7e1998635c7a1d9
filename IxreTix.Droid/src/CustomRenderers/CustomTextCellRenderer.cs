/*
 * Styles TextCell rows on Android after the base builds the cell view. A cell whose Text is one of
 * the listed localized titles and whose Detail is empty is drawn as a gray section header. Every
 * other cell is reset to a white row with black main text, gray detail and no image. The reset of
 * padding and colours matters because cell views can be reused through convertView.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using IxreTix.Droid.CustomRenderers;
using IxreTix.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;

[assembly: ExportRenderer(typeof(TextCell), typeof(CustomTextCellRenderer))]
namespace IxreTix.Droid.CustomRenderers
{
    public class CustomTextCellRenderer : TextCellRenderer
    {
        /// <summary>
        /// Matching is by exact Text value, so it follows the current resource language. The
        /// single-space entry also turns a cell whose Text is " " into a header-styled row.
        /// </summary>
        static readonly HashSet<string> tableSectionHeaders = new HashSet<string>
        {
            Strings.Production,
            Strings.Feedback,
            Strings.InformationAboutReadings,
            Strings.IconsAndGraphicsDesignedBy,
            " ",
            Strings.NotifyWhenAirQualityReaches,
            Strings.Schedule,
            Strings.SendNotifications,
            Strings.PurchasedProducts,
            Strings.WidgetSettings,
            Strings.References,
            Strings.AirQualityIndexLong,
            Strings.AirQuality,
            Strings.Documents
        };

        protected override View GetCellCore(Cell item, View convertView, ViewGroup parent, Context context)
        {
            var cell = base.GetCellCore(item, convertView, parent, context);
            SetupCell(cell, item);
            return cell;
        }

        void SetupCell(View originalCell, Cell item)
        {
            // The renderer is registered for TextCell, so the item is cast directly.
            var textCell = (TextCell)item;
            // Views that are not a BaseCellView are returned unstyled.
            var cell     = originalCell as BaseCellView;
            if (cell != null)
            {
                // Example: Text equal to Strings.Schedule with an empty Detail becomes a header;
                // the same Text with any Detail gets the normal row style.
                if (tableSectionHeaders.Contains(textCell.Text) && string.IsNullOrEmpty(textCell.Detail))
                {
                    cell.SetBackgroundColor(Color.FromHex("#eeeeee").ToAndroid());
                    cell.SetMainTextColor(Color.FromHex("#494949"));
                    // Header rows get a negative bottom padding of 37 px. The early return skips
                    // the image and detail settings.
                    cell.SetPadding(0, 0, 0, -37);
                    return;
                }

                // Padding is reset to zero so a reused view that was a header loses its negative
                // padding.
                cell.SetPadding(0, 0, 0, 0);
                cell.SetImageVisible(false);
                cell.SetMainTextColor(Color.Black);
                cell.SetDetailTextColor(Color.FromHex("#494949"));
                cell.SetBackgroundColor(Android.Graphics.Color.White);
            }
        }
    }
}
