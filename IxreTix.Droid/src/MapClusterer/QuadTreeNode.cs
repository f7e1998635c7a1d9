/*
 * Node of a quad tree over latitude and longitude, used by the map clusterer. Each node holds its
 * box, a settable Count and its own annotations. It stays a leaf until Subdivide gives it four
 * children that split the box at its midpoints. IsLeaf checks only NorthEast because Subdivide
 * sets all four together. Subdivide only creates the children; annotations already in this node
 * stay where they are.
 */
using System.Collections.Generic;

namespace IxreTix.Droid.MapClusterer
{
    /// <summary>
    /// A quadrant of the QuadTree: its box, its own annotations and, once subdivided, four children.
    /// </summary>
    public class QuadTreeNode
    {
        public BoundingBox BoundingBox { get; }
        public int Count { get; set; }
        public List<IAnnotation> Annotations { get; } = new List<IAnnotation>();
        public QuadTreeNode NorthEast { get; private set; }
        public QuadTreeNode NorthWest { get; private set; }
        public QuadTreeNode SouthEast { get; private set; }
        public QuadTreeNode SouthWest { get; private set; }

        public QuadTreeNode(BoundingBox boundingBox)
        {
            BoundingBox = boundingBox;
        }

        public bool IsLeaf()
        {
            return NorthEast == null;
        }

        public void Subdivide()
        {
            var box = BoundingBox;
            // Example: lat 0..10, lon 20..40 gives mids 5 and 30, so NorthEast covers lat 5..10,
            // lon 30..40 and SouthWest covers lat 0..5, lon 20..30; the children share the mid
            // lines.
            var midLatitude = (box.minLatitude + box.maxLatitude) / 2;
            var midLongitude = (box.minLongitude + box.maxLongitude) / 2;

            NorthEast = new QuadTreeNode(new BoundingBox { minLatitude = midLatitude, maxLatitude = box.maxLatitude, minLongitude = midLongitude, maxLongitude = box.maxLongitude });
            NorthWest = new QuadTreeNode(new BoundingBox { minLatitude = midLatitude, maxLatitude = box.maxLatitude, minLongitude = box.minLongitude, maxLongitude = midLongitude });
            SouthEast = new QuadTreeNode(new BoundingBox { minLatitude = box.minLatitude, maxLatitude = midLatitude, minLongitude = midLongitude, maxLongitude = box.maxLongitude });
            SouthWest = new QuadTreeNode(new BoundingBox { minLatitude = box.minLatitude, maxLatitude = midLatitude, minLongitude = box.minLongitude, maxLongitude = midLongitude });
        }
    }
}
