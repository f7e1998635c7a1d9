/*
 * Puts a separator before each cell and after the last one in every section; inserting from index
 * Count down to 0 keeps the remaining indices valid.
 */
using IxreTix.Cells;

namespace IxreTix.Utils
{
    public static class AndroidSeparatorHelper
    {
        public static void AddSeparators(this Xamarin.Forms.TableView tableView)
        {
            foreach (var section in tableView.Root)
            {
                for (var i = section.Count; i >= 0; i--)
                {
                    section.Insert(i, new SeparatorCell());
                }
            }
        }
    }
}
