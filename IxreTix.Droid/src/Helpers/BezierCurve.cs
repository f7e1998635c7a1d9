/*
 * Turns a list of integer points into a smooth Android Path. GetCurvedPath returns an empty path
 * for no points and a straight line for two points. Otherwise it splits each pair of neighbouring
 * points at their midpoint and draws two quadratic curves, taking control points from
 * ControlPointFor, which builds on MidPointFor.
 */
using System;
using Android.Graphics;

namespace IxreTix.Droid.Helpers
{
    public static class BezierCurve
    {
        public static Path GetCurvedPath(Point[] points)
        {
            var path = new Path();
            if (points.Length == 0)
            {
                return path;
            }

            var point1 = points[0];
            path.MoveTo(point1.X, point1.Y);

            if (points.Length == 2)
            {
                path.LineTo(points[1].X, points[1].Y);
                return path;
            }

            for (var i = 1; i < points.Length; i++)
            {
                var point2 = points[i];

                var midPoint = MidPointFor(point1, point2);
                var controlPoint1 = ControlPointFor(midPoint, point1);
                var controlPoint2 = ControlPointFor(midPoint, point2);

                path.QuadTo(controlPoint1.X, controlPoint1.Y, midPoint.X, midPoint.Y);
                path.QuadTo(controlPoint2.X, controlPoint2.Y, point2.X, point2.Y);

                point1 = point2;
            }

            return path;
        }

        private static Point MidPointFor(Point p1, Point p2)
        {
            return new Point((p1.X + p2.X) / 2, (p1.Y + p2.Y) / 2);
        }

        /// <summary>
        /// The control point sits halfway in X between p1 and p2 but ends on p2's Y, so each curve
        /// meets a point flat. For the points (0,0) and (10,20), the midpoint is (5,10) and the
        /// control points are (2,0) and (7,20).
        /// </summary>
        private static Point ControlPointFor(Point p1, Point p2)
        {
            var point = MidPointFor(p1, p2);
            var distanceY = Math.Abs(p2.Y - point.Y);

            if (p1.Y < p2.Y)
            {
                point.Y += distanceY;
            }
            else if (p1.Y > p2.Y)
            {
                point.Y -= distanceY;
            }

            return point;
        }
    }
}
