using Xamarin.Forms;

namespace IxreTix.Controls
{
    /// <summary>
    /// ListView that recycles its cells.
    /// </summary>
    public class CachedListView : ListView
    {
        public CachedListView() : base(ListViewCachingStrategy.RecycleElement)
        {
        }
    }
}
