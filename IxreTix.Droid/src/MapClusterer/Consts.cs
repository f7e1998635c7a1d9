/*
 * Holds one integer constant, kNodeCapacity, set to 8.
 */
namespace IxreTix.Droid.MapClusterer
{
    public class Consts
    {
        public const int kNodeCapacity = 8;
    }
}
