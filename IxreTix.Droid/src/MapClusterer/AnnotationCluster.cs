/*
 * Map marker for a group of nearby annotations. It holds a coordinate and the grouped annotations
 * and draws itself on a Google map as a circle coloured by the mean air quality of its station
 * annotations, with the count printed in the middle. Remove takes the marker off the map again.
 * The circle grows with the count along a logistic curve, and equality depends only on the
 * coordinate rounded to five decimal places, not on the contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using IxreTix.Helpers;
using Xamarin.Forms.Platform.Android;

namespace IxreTix.Droid.MapClusterer
{
    public class AnnotationCluster : IAnnotation
    {
        /// <summary>
        /// Assigned by AddTo and reset by Remove; it stays null until AddTo runs.
        /// </summary>
        private Marker? marker;
        public LatLng Coordinate { get; }
        /// <summary>
        /// Must be set before AddTo or ToString is called, since both read Count on it.
        /// </summary>
        public List<IAnnotation>? Annotations { get; set; }

        public AnnotationCluster(LatLng coordinate) =>
            Coordinate = coordinate;

        /// <summary>
        /// Only hash codes are compared, so two clusters whose coordinates format alike at five
        /// decimals are equal whatever annotations they hold.
        /// </summary>
        public override bool Equals(object obj) =>
            obj.GetHashCode() == GetHashCode();

        public override int GetHashCode()
        {
            // Example: latitudes 52.123456 and 52.123459 both format as 52.12346, giving the same
            // string and so the same hash; the formatting follows the current culture.
            var hash = $"{Coordinate.Latitude:F5} {Coordinate.Longitude:F5}";
            return hash.GetHashCode();
        }

        public void AddTo(GoogleMap map)
        {
            // Title, colour and size are computed from Annotations at this moment; later changes
            // to the list do not update the marker.
            marker = map.AddMarker(new MarkerOptions()
                                   .SetTitle(String.Format(IxreTix.Resources.Strings.ClusterAnnotationTitleFormat, Annotations.Count))
                                   .SetPosition(Coordinate)
                                   .SetIcon(GetCircle(GetColor())));
        }

        public void Remove()
        {
            // A second call finds marker null and does nothing.
            marker?.Remove();
            marker = null;
        }

        public override string ToString()
        {
            // With no StationAnnotation present, city is null and the text is just the count, e.g.
            // " (3)".
            var city = Annotations.OfType<StationAnnotation>().FirstOrDefault()?.PinData.Station.FormattedCity;
            return $"{city} ({Annotations.Count})";
        }

        private const double ScaleFactorAlpha = 0.3;
        private const double ScaleFactorBeta = 0.4;

        private Android.Graphics.Color GetColor()
        {
            var annotations = Annotations.OfType<StationAnnotation>();
            // Average throws on an empty sequence, so at least one StationAnnotation is required.
            // Math.Round rounds half to even: a mean of 2.5 becomes 2 and 3.5 becomes 4.
            var averageQuality = (int)Math.Round(annotations.Average(x => x.PinData.AirQuality));
            return ColorHelper.ColorForAirQuality(averageQuality).ToAndroid();
        }

        private BitmapDescriptor GetCircle(Android.Graphics.Color color)
        {
            var density = MainActivity.Current.Resources.DisplayMetrics.Density;
            // Diameter is 44 dp times a factor between 0.5 and 1. One annotation gives about
            // 0.574, so 50 px at density 2 after truncation; ten annotations give about 0.680.
            var size = (int)(44 * density * ScaledValueForValue(Annotations.Count));
            var circleBitmap = Android.Graphics.Bitmap.CreateBitmap(size, size,
                                                                    Android.Graphics.Bitmap.Config.Argb8888);
            using var canvas = new Android.Graphics.Canvas(circleBitmap);

            var circlePaint = new Android.Graphics.Paint
            {
                Dither = true,
                Color = color,
                AntiAlias = true
            };
            circlePaint.SetStyle(Android.Graphics.Paint.Style.Fill);
            canvas.DrawCircle(size / 2f, size / 2f, size / 2f, circlePaint);

            var borderPaint = new Android.Graphics.Paint
            {
                Dither = true,
                Color = Xamarin.Forms.Color.White.MultiplyAlpha(0.25).ToAndroid(),
                StrokeWidth = 3.5f * density,
                AntiAlias = true
            };
            borderPaint.SetStyle(Android.Graphics.Paint.Style.Stroke);
            // Each stroked circle's radius is reduced by half its stroke width so the stroke lies
            // fully inside the bitmap.
            canvas.DrawCircle(size / 2f, size / 2f, size / 2f - borderPaint.StrokeWidth / 2, borderPaint);

            var circleBorderPaint = new Android.Graphics.Paint
            {
                Dither = true,
                Color = Android.Graphics.Color.White,
                StrokeWidth = 2.5f * density,
                AntiAlias = true
            };
            circleBorderPaint.SetStyle(Android.Graphics.Paint.Style.Stroke);
            canvas.DrawCircle(size / 2f, size / 2f, size / 2f - circleBorderPaint.StrokeWidth / 2, circleBorderPaint);

            var textPaint = new Android.Graphics.Paint
            {
                Dither = true,
                Color = Android.Graphics.Color.White,
                TextSize = 12 * density,
                TextAlign = Android.Graphics.Paint.Align.Center,
                AntiAlias = true
            };
            textPaint.SetTypeface(Android.Graphics.Typeface.Create("Arial", Android.Graphics.TypefaceStyle.Bold));

            // Centres the text vertically. Ascent is negative, so with ascent -11 and descent 3 on
            // a 100 px bitmap the baseline lands at 50 + 4 = 54.
            var yPosition = (int)((size / 2f) - ((textPaint.Descent() + textPaint.Ascent()) / 2));
            canvas.DrawText(Annotations.Count.ToString(), size / 2f, yPosition, textPaint);

            return BitmapDescriptorFactory.FromBitmap(circleBitmap);
        }

        /// <summary>
        /// Logistic curve of value^0.4: a value of 0 gives exactly 0.5, and the result rises
        /// towards 1 as the value grows, which keeps the circle at or below 44 dp.
        /// </summary>
        private double ScaledValueForValue(double value) =>
            1 / (1 + Math.Exp(-ScaleFactorAlpha * Math.Pow(value, ScaleFactorBeta)));
    }
}
