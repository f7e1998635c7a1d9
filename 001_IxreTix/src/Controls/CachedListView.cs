using Xamarin.Forms;

namespace IxreTix.Controls
{
    // ListView that recycles its cells.
    public class CachedListView : ListView
    {
        public CachedListView() : base(ListViewCachingStrategy.RecycleElement) { }
    }
}
