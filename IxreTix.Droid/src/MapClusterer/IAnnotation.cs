/*
 * Something placed at a coordinate that adds itself to, and removes itself from, a GoogleMap.
 */
using Android.Gms.Maps;
using Android.Gms.Maps.Model;

namespace IxreTix.Droid.MapClusterer
{
    public interface IAnnotation
    {
        LatLng Coordinate { get; }
        void AddTo(GoogleMap map);
        void Remove();
    }

}
