/*
 * Spatial index over annotation coordinates whose root covers the whole world. Annotations are
 * inserted from the root downward, and box queries visit only nodes whose bounds intersect the
 * query box. A node fills to a fixed capacity before its children are used, so internal nodes hold
 * annotations too and queries check the annotations at every node they visit.
 */
using System.Collections.Generic;

namespace IxreTix.Droid.MapClusterer
{
    public class QuadTree
    {
        private readonly QuadTreeNode rootNode;

        public QuadTree()
        {
            this.rootNode = new QuadTreeNode(Utils.FBBoundingBoxForWorld());
        }

        public delegate void AnnotationEnumDelegate(IAnnotation annotation);

        public bool InsertAnnotation(IAnnotation annotation)
        {
            return this.InsertAnnotation(annotation, this.rootNode);
        }

        /// <summary>
        /// Returns false when the coordinate lies outside this node's box. Children are tried NE,
        /// NW, SE, SW and the first that accepts keeps the annotation, so a point on a shared edge
        /// goes to the earliest listed child that contains it.
        /// </summary>
        public bool InsertAnnotation(IAnnotation annotation, QuadTreeNode toNode)
        {
            if (!Utils.FBBoundingBoxContainsCoordinate(toNode.BoundingBox, annotation.Coordinate))
            {
                return false;
            }

            if (toNode.Count < Consts.kNodeCapacity)
            {
                toNode.Annotations.Add(annotation);
                toNode.Count++;
                return true;
            }

            // Subdivision happens only on a full leaf; later overflowing inserts reuse the
            // existing children.
            if (toNode.IsLeaf())
            {
                toNode.Subdivide();
            }

            if (this.InsertAnnotation(annotation, toNode.NorthEast))
            {
                return true;
            }

            if (this.InsertAnnotation(annotation, toNode.NorthWest))
            {
                return true;
            }

            if (this.InsertAnnotation(annotation, toNode.SouthEast))
            {
                return true;
            }

            if (this.InsertAnnotation(annotation, toNode.SouthWest))
            {
                return true;
            }

            // Reached only if none of the four children contains the coordinate.
            return false;
        }

        public void EnumerateAnnotationsInBox(BoundingBox box,
                                              AnnotationEnumDelegate enumFunc)
        {
            this.EnumerateAnnotationsInBox(box, this.rootNode, enumFunc);
        }

        public void EnumerateAnnotationsInBox(BoundingBox box,
                                              QuadTreeNode withNode,
                                              AnnotationEnumDelegate enumFunc)
        {
            // Prunes whole subtrees whose box does not touch the query box.
            if (!Utils.FBBoundingBoxIntersectsBoundingBox(withNode.BoundingBox, box))
            {
                return;
            }

            // Iterating a copy means a callback that changes this node's list does not break the
            // foreach over it.
            var tempPoints = new List<IAnnotation>(withNode.Annotations);

            foreach (var pin in tempPoints)
            {
                if (Utils.FBBoundingBoxContainsCoordinate(box, pin.Coordinate))
                {
                    enumFunc(pin);
                }
            }

            // Leaves have no children to visit; internal nodes go on to their children after their
            // own annotations have been checked above.
            if (withNode.IsLeaf())
            {
                return;
            }

            this.EnumerateAnnotationsInBox(box, withNode.NorthEast, enumFunc);
            this.EnumerateAnnotationsInBox(box, withNode.NorthWest, enumFunc);
            this.EnumerateAnnotationsInBox(box, withNode.SouthEast, enumFunc);
            this.EnumerateAnnotationsInBox(box, withNode.SouthWest, enumFunc);
        }
    }
}
