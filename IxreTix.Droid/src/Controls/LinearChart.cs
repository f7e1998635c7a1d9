/*
 * Draws a value series as an animated line chart: a curved line over a gradient fill, six labelled
 * horizontal grid lines, x-axis labels, a dashed norm line and a tooltip for a touched point.
 * LoadData stores the input, derives a rounded axis maximum, remeasures the y labels and starts an
 * animation that rebuilds dataPoints with scaled values on each frame. Every Draw maps dataPoints
 * to pixel positions in chartPoints and then paints in layers from background to tooltip. Touch
 * handling stores the index of the visible point nearest in x, and the next Draw turns that index
 * into a highlighted dot and tooltip.
 */
using System;
using System.Linq;
using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;
using IxreTix.Droid.Helpers;
using IxreTix.Droid.Models;
using IxreTix.Models;
using ObtaRen.Utils;

namespace IxreTix.Droid.Controls
{
    public class LinearChart : View
    {
        private const int NumberOfHorizontalLines = 6;
        private const float AnimationDuration = 0.6f;
        private const int DefaultMaxValue = 100;
        /// <summary>
        /// Alpha-adjusted colors keep their RGB channels and scale only the alpha; for example, an
        /// opaque color with alpha 255 at factor 0.2 ends up with alpha 51.
        /// </summary>
        private static readonly Color separatorColor = AdjustAlpha(Color.LightGray, 0.2f);
        private static readonly Color backgroundColor = Color.ParseColor("#292D4B");

        private static readonly Color topGradientColor =
            AdjustAlpha(new Color(125, 216, 237), 0.3f);

        private static readonly Color lineColor = new Color(9, 150, 165);
        private static readonly Color normLineColor = AdjustAlpha(Color.Orange, 0.5f);
        private static readonly Color pointColor = new Color(248, 248, 248, 137);
        private static readonly Color selectedPointColor = new Color(58, 164, 188);
        private static readonly Color tooltipColor = AdjustAlpha(Color.Black, 0.55f);

        private static readonly Color tooltipTextColor = Color.White;

        /// <summary>
        /// Builds 24 slots that are labelled only where x is 1, 4, 7 … 22 ("01:00", "04:00" …
        /// "22:00"); every other slot holds an empty string, so it keeps its spacing but shows no
        /// text.
        /// </summary>
        private string[] xLabels = Enumerable.Range(0, 24).Select(x => x > 0 && (x - 1) % 3 == 0 ? $"{x:00}:00" : "")
            .ToArray();

        private readonly float LineWidth;
        private readonly float TooltipMargin;
        private readonly float axisFontSize;
        private readonly Paint pointPaint = new Paint { Color = pointColor, AntiAlias = true };
        private readonly Paint selectedPointPaint = new Paint { Color = selectedPointColor, AntiAlias = true };
        private readonly float pointDescriptionFontSize;

        // Basic setup
        private readonly float dpi;
        private readonly float sp;

        // Lines chart
        private readonly float topMargin;
        private readonly float bottomMargin;
        private readonly float rightMargin;
        private readonly float xAxisSpacing;
        private readonly float yAxisSpacing;
        /// <summary>
        /// Measured size of each y label, where index 0 is the bottom grid line;
        /// DrawHorizontalLines reads these by index, so CalculateYLabelSize must build the same
        /// label strings.
        /// </summary>
        private readonly Rect[] yLabelSize = new Rect[NumberOfHorizontalLines];

        // Data
        private NativeChartPoint[] chartPoints = new NativeChartPoint[0];
        /// <summary>
        /// Values currently drawn; while the animation runs they are scaled copies of
        /// originalPoints.
        /// </summary>
        private ChartPoint[] dataPoints = new ChartPoint[0];
        /// <summary>
        /// Full values from LoadData; the animation reads them and never modifies them.
        /// </summary>
        private ChartPoint[] originalPoints = new ChartPoint[0];
        private Paint axisTextPaint;
        private Canvas canvas;
        private Paint horizontalLinePaint;

        private Paint linePaint;
        /// <summary>
        /// Size of the axis-maximum label, the longest y label; its width sets the plot's left edge
        /// in GetStartX, so the plot shifts right when the maximum gains digits.
        /// </summary>
        private Rect maxValueSize;
        /// <summary>
        /// GetMaxValue reads this, so a value set by SetNorm changes the axis scale only from the
        /// next LoadData; the dashed line uses it on every Draw.
        /// </summary>
        private int norm = 110;

        private Paint normLinePaint;
        private Paint noDataTextPaint;
        private Paint tooltipTextPaint;
        private Rect[] xLabelSize = new Rect[0];
        private bool tooltipChanged;
        private bool animationInProgress;
        private int? selectedPoint;
        private double maxValue = DefaultMaxValue;

        /// <summary>
        /// Density values are read first because every dp and sp size depends on them. CreatePaints
        /// runs after the sizes it uses (axisFontSize, LineWidth, pointDescriptionFontSize) and
        /// before the text measurements that need axisTextPaint.
        /// </summary>
        public LinearChart(Context context) : base(context)
        {
            dpi = Context.Resources.DisplayMetrics.Density;
            sp = Context.Resources.DisplayMetrics.ScaledDensity;

            axisFontSize = 11 * sp;
            pointDescriptionFontSize = 9 * sp;
            topMargin = 6 * dpi;
            bottomMargin = 22 * dpi;
            xAxisSpacing = 9 * dpi;
            yAxisSpacing = 9 * dpi;
            TooltipMargin = 11 * dpi;
            LineWidth = 2 * dpi;

            CreatePaints();
            // Half the width of "24:00" plus 5dp leaves room for a label centred on the last x
            // position.
            rightMargin = CalculateTextSize(axisTextPaint, "24:00").Width() / 2 + 5 * dpi;
            maxValueSize = CalculateTextSize(axisTextPaint, ((int) maxValue).ToString());
            CalculateXLabelSize();
            CalculateYLabelSize();
        }

        /// <summary>
        /// Any exception while drawing is logged, and the chart falls back to a plain background;
        /// an error during that fallback is ignored so Draw itself never throws.
        /// </summary>
        public override void Draw(Canvas canvas)
        {
            var rect = new Rect(0, 0, canvas.Width, canvas.Height);
            try
            {
                this.canvas = canvas;

                // Points are remapped each frame, so a change in canvas size or in the animated
                // values is picked up without extra bookkeeping.
                chartPoints = GetNormalizedPoints(rect, dataPoints);

                // The call order sets the stacking: the grid, the norm line and the labels are
                // drawn over the curve, and the tooltip is drawn last so nothing covers it.
                DrawBackground();
                DrawValues(rect);
                DrawHorizontalLines(rect);
                DrawNormLine(rect);
                DrawXAxis(rect);
                DrawPointTooltip(rect);
            }
            catch (Exception e)
            {
                Logger.Error("Could not draw chart", e);

                try
                {
                    DrawBackground();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// The max value is computed from the full values before the animation starts, so the axis
        /// stays fixed while the curve grows from the baseline.
        /// </summary>
        public void LoadData(ChartPoint[] points)
        {
            this.originalPoints = points;
            dataPoints = points;
            // Cleared because a stored index may not exist in the new series.
            selectedPoint = null;

            // GetMaxValue reads dataPoints, so dataPoints must already hold the new points when
            // this runs.
            maxValue = GetMaxValue();
            maxValueSize = CalculateTextSize(axisTextPaint, ((int) maxValue).ToString());
            CalculateYLabelSize();

            AnimateChart();
        }

        /// <summary>
        /// The new labels are measured at once so that xLabelSize matches xLabels in length, which
        /// DrawXAxis relies on; this method does not invalidate the view.
        /// </summary>
        public void SetXLabels(string[] labels)
        {
            xLabels = labels;
            CalculateXLabelSize();
        }

        public void SetNorm(int norm)
        {
            this.norm = norm;
        }

        /// <summary>
        /// Only visible points shape the curve. If none is visible, the centred no-data text
        /// replaces both the line and the dots.
        /// </summary>
        private void DrawValues(Rect rect)
        {
            var points = chartPoints.Where(x => x.IsVisible).Select(x => x.Point).ToArray();

            if (!points.Any())
            {
                DrawNoData(rect);
                return;
            }

            var path = BezierCurve.GetCurvedPath(points);

            DrawChartLine(rect, path);
            DrawPoints();
        }

        /// <summary>
        /// The same paint is used twice: first as a gradient fill of the area under the curve, then
        /// as a solid stroke along the curve.
        /// </summary>
        private void DrawChartLine(Rect rect, Path path)
        {
            var gradientPath = GetGradientPath(rect, path);
            var shader = GetGradientFill(rect);
            
            linePaint.SetShader(shader);
            linePaint.SetStyle(Paint.Style.Fill);
            canvas.DrawPath(gradientPath, linePaint);

            linePaint.SetStyle(Paint.Style.Stroke);
            // The shader is cleared so the stroke uses plain lineColor instead of the gradient.
            linePaint.SetShader(null);
            
            canvas.DrawPath(path, linePaint);
        }

        /// <summary>
        /// The gradient starts halfway between the highest point and a bottom edge raised by
        /// bottomMargin minus 5dp. For example, with a height of 400, a bottomMargin of 44px and a
        /// dpi of 2, the bottom is 366; a highest point at y 100 gives a start of 233, and Clamp
        /// fills everything above that with topGradientColor.
        /// </summary>
        private Shader GetGradientFill(Rect rect)
        {
            var gradientRect = new Rect(rect);
            gradientRect.Bottom -= (int) (bottomMargin - 5 * dpi);

            // The smallest Y is the highest point on screen, because Android's Y axis grows
            // downward.
            var minPointY = chartPoints.Min(x => x.Point.Y);
            var max = minPointY + (gradientRect.Bottom - minPointY) / 2f;
            
            return new LinearGradient(0, max, 0, gradientRect.Bottom, topGradientColor, backgroundColor,
                Shader.TileMode.Clamp);
        }

        /// <summary>
        /// Every dot has a diameter of 7dp. The selected dot is left out of the loop and drawn
        /// afterwards, so it sits on top of any dot it overlaps.
        /// </summary>
        private void DrawPoints()
        {
            var size = 7 * dpi;
            var selected = selectedPoint.HasValue ? chartPoints[selectedPoint.Value] : null;

            foreach (var point in chartPoints.Where(x => x.IsVisible && x != selected))
                canvas.DrawOval(new RectF(point.Point.X - size / 2, point.Point.Y - size / 2,
                    point.Point.X + size / 2, point.Point.Y + size / 2), pointPaint);

            if (selected != null)
                canvas.DrawOval(new RectF(selected.Point.X - size / 2, selected.Point.Y - size / 2,
                    selected.Point.X + size / 2, selected.Point.Y + size / 2), selectedPointPaint);
        }

        /// <summary>
        /// Draws six lines from the baseline upward, spaced availableHeight / 5 apart. Each label
        /// is i * maxValue / 5, truncated; a maxValue of 125 gives 0, 25, 50, 75, 100, 125. Each
        /// label is placed 8dp left of the line start.
        /// </summary>
        private void DrawHorizontalLines(Rect rect)
        {
            var start = GetStartY(rect);
            var verticalSpacing = GetVerticalSpacing(rect);
            var startXLine = GetStartX();
            var path = new Path();
            var oneValue = maxValue / (NumberOfHorizontalLines - 1);

            for (var i = 0; i < NumberOfHorizontalLines; i++)
            {
                path.MoveTo(startXLine, start);
                path.LineTo(rect.Width() - rightMargin, start);

                var value = ((int) (i * oneValue)).ToString();

                var yLabelRect = yLabelSize[i];
                var x = startXLine - yLabelRect.Width() - 8 * dpi;
                // The label top is set half its height above the line, and the baseline is set at
                // top plus height, so the text is vertically centred on the line.
                var floatY = start - yLabelRect.Height() / 2;

                canvas.DrawText(value, x, (int) floatY + yLabelRect.Height(), axisTextPaint);

                start -= verticalSpacing;
            }

            canvas.DrawPath(path, horizontalLinePaint);
        }

        private void DrawXAxis(Rect rect)
        {
            var startX = GetStartX();
            var startY = GetStartY(rect);
            // Spacing uses the label count and not the point count, so labels and points line up
            // only when both arrays have the same length.
            var horizontalSpacing = GetHorizontalSpacing(rect, xLabels.Length);

            for (var index = 0; index < xLabelSize.Length; index++)
            {
                var value = xLabels[index];
                var xCoordinate = startX + index * horizontalSpacing;
                var xLabelRect = xLabelSize[index];
                // Each label is centred on its slot and placed xAxisSpacing below the baseline.
                var x = (int) (xCoordinate - xLabelRect.Width() / 2);
                var y = (int) (startY + xAxisSpacing);

                canvas.DrawText(value, x, y + xLabelRect.Height(), axisTextPaint);
            }
        }

        private void DrawNormLine(Rect rect)
        {
            // The line is drawn only when the norm is below the axis maximum and some point is
            // visible.
            if (!(maxValue > norm && dataPoints.Any(x => x.IsVisible)))
                return;

            var startX = GetStartX();
            var startY = GetStartY(rect);
            var availableHeight = GetAvailableHeight(rect);

            // The norm is scaled by the same ratio as the points; with an available height of 300,
            // a norm of 110 and a max of 125, the line sits 264px above the baseline.
            var normValueHeight = availableHeight * (norm / maxValue);

            var path = new Path();
            var y = startY - (int) normValueHeight;
            path.MoveTo(startX, y);
            path.LineTo(rect.Width() - rightMargin, y);

            canvas.DrawPath(path, normLinePaint);
        }

        private void DrawBackground()
        {
            canvas.DrawColor(backgroundColor);
        }

        /// <summary>
        /// Maps each value to pixels as value / maxValue times availableHeight above startY, with x
        /// evenly spread from startX. For example, a value of 62.5 with a max of 125 and a height
        /// of 300 lands 150px up.
        /// </summary>
        private NativeChartPoint[] GetNormalizedPoints(Rect rect, ChartPoint[] points)
        {
            if (!points.Any())
                return new NativeChartPoint[0];

            var normalizedPoints = new NativeChartPoint[points.Length];
            var availableHeight = GetAvailableHeight(rect);
            var horizontalSpacing = GetHorizontalSpacing(rect, points.Length);
            var startX = GetStartX();
            var startY = GetStartY(rect);

            for (var index = 0; index < points.Length; index++)
            {
                normalizedPoints[index] = new NativeChartPoint(points[index]);

                var value = (int) (availableHeight * (points[index].Value / maxValue));
                // With a single point the spacing is 0, so that point sits at startX.
                var x = (int) (startX + index * horizontalSpacing);
                var y = (int) (startY - value);

                normalizedPoints[index].Point = new Point(x, y);
            }

            return normalizedPoints;
        }

        private float GetStartX()
        {
            // The left edge of the plot is the widest y label plus 10dp plus yAxisSpacing; the
            // labels are drawn to the left of it.
            return maxValueSize.Width() + 10 * dpi + yAxisSpacing;
        }

        private float GetStartY(Rect rect)
        {
            return rect.Height() - bottomMargin;
        }

        private float GetAvailableHeight(Rect rect)
        {
            return rect.Height() - topMargin - bottomMargin;
        }

        private float GetAvailableWidth(Rect rect)
        {
            return rect.Width() - rightMargin - GetStartX();
        }

        private float GetHorizontalSpacing(Rect rect, int numberOfPoints)
        {
            // Returns 0 for zero or one point, which avoids dividing by zero below.
            if (numberOfPoints <= 1)
                return 0;

            var startX = GetStartX();

            return (rect.Width() - rightMargin - startX) / (numberOfPoints - 1);
        }

        private float GetVerticalSpacing(Rect rect)
        {
            var availableHeight = GetAvailableHeight(rect);
            return availableHeight / (NumberOfHorizontalLines - 1);
        }

        /// <summary>
        /// Rounds the data maximum up to a value that splits into five whole-number steps. For
        /// example, a peak of 112.3 becomes 113 after Ceiling and then climbs to 125 (a multiple of
        /// 25), giving labels of 0, 25, 50, 75, 100 and 125. With no data the result is 100.
        /// </summary>
        private double GetMaxValue()
        {
            if (!dataPoints.Any())
                return DefaultMaxValue;

            // Peaks below 5 are raised to 5 before rounding, so with other norms the smallest axis
            // maximum is 25.
            var minimumValue = 5;
            var maximumPointValue = dataPoints.Max(x => x.Value);
            var maxV = (int) Math.Ceiling(Math.Max(minimumValue, maximumPointValue));

            // With a norm of 5, small peaks get the tighter scales of 5 or 10 instead of 25; these
            // returns skip the rounding loop.
            if (norm == 5 && maximumPointValue < 5)
                return 5;

            if (norm == 5 && maximumPointValue < 10)
                return 10;

            // The loop stops only at a multiple of 5 whose quotient by 5 is also a multiple of 5,
            // that is, at a multiple of 25.
            while (maxV % minimumValue != 0 || (maxV / minimumValue) % (NumberOfHorizontalLines - 1) != 0)
                maxV++;

            return maxV;
        }

        /// <summary>
        /// Centres the text in the plot area between the left label column, the right margin, the
        /// top margin and the bottom margin.
        /// </summary>
        private void DrawNoData(Rect rect)
        {
            var text = IxreTix.Resources.Strings.NoDataOnChart;
            var textRect = CalculateTextSize(noDataTextPaint, text);
            var height = textRect.Height();
            var width = textRect.Width();

            var startX = GetStartX();
            var startY = GetStartY(rect);

            var x = startX + GetAvailableWidth(rect) / 2 - width / 2;
            var y = startY - GetAvailableHeight(rect) / 2 - height / 2;

            canvas.DrawText(text, x, y + height, noDataTextPaint);
        }

        /// <summary>
        /// Only the width and height of the measured bounds are kept, returned as a rect at the
        /// origin; callers use just its size.
        /// </summary>
        private Rect CalculateTextSize(Paint paint, string text)
        {
            var textBounds = new Rect();
            GetDrawingRect(textBounds);
            paint.GetTextBounds(text, 0, text.Length, textBounds);

            return new Rect(0, 0, Math.Abs(textBounds.Width()), Math.Abs(textBounds.Height()));
        }

        /// <summary>
        /// Copies the curve and adds a contour from the last visible point down to the baseline,
        /// across to the first visible point's x and back up, so the fill reaches the baseline.
        /// </summary>
        private Path GetGradientPath(Rect rect, Path path)
        {
            if (!chartPoints.Any(x => x.IsVisible))
                return new Path();

            var startY = GetStartY(rect);
            var firstPoint = chartPoints.First(x => x.IsVisible);
            var lastPoint = chartPoints.Last(x => x.IsVisible);

            var gradientPath = new Path(path);
            gradientPath.MoveTo(lastPoint.Point.X, lastPoint.Point.Y);
            gradientPath.LineTo(lastPoint.Point.X, startY);
            gradientPath.LineTo(firstPoint.Point.X, startY);
            gradientPath.LineTo(firstPoint.Point.X, firstPoint.Point.Y);
            return gradientPath;
        }

        /// <summary>
        /// Must produce the same label strings as DrawHorizontalLines, so it has to be rerun
        /// whenever maxValue changes.
        /// </summary>
        private void CalculateYLabelSize()
        {
            var oneValue = maxValue / (NumberOfHorizontalLines - 1);
            for (var i = 0; i < NumberOfHorizontalLines; i++)
            {
                var value = ((int) (i * oneValue)).ToString();
                yLabelSize[i] = CalculateTextSize(axisTextPaint, value);
            }
        }

        private void CalculateXLabelSize()
        {
            xLabelSize = new Rect[xLabels.Length];

            for (var index = 0; index < xLabels.Length; index++)
                xLabelSize[index] = CalculateTextSize(axisTextPaint, xLabels[index]);
        }

        private void CreatePaints()
        {
            axisTextPaint = new Paint
            {
                AntiAlias = true,
                TextSize = axisFontSize,
                Color = Color.LightGray
            };

            linePaint = new Paint
            {
                AntiAlias = true,
                StrokeWidth = LineWidth,
                Color = lineColor
            };

            horizontalLinePaint = new Paint
            {
                AntiAlias = true,
                StrokeWidth = 0.5f * dpi,
                Color = separatorColor
            };
            horizontalLinePaint.SetStyle(Paint.Style.Stroke);

            normLinePaint = new Paint
            {
                AntiAlias = true,
                StrokeWidth = 1 * dpi,
                Color = normLineColor,
                StrokeJoin = Paint.Join.Round,
                StrokeCap = Paint.Cap.Round
            };
            normLinePaint.SetStyle(Paint.Style.Stroke);
            // The norm line is dashed, with 4dp strokes and 8dp gaps.
            normLinePaint.SetPathEffect(new DashPathEffect(new[] {4 * dpi, 8 * dpi}, 0));

            noDataTextPaint = new Paint
            {
                AntiAlias = true,
                TextSize = 14 * sp,
                Color = Color.LightGray
            };

            tooltipTextPaint = new Paint
            {
                AntiAlias = true,
                TextSize = pointDescriptionFontSize,
                Color = tooltipTextColor
            };
        }

        /// <summary>
        /// Every touch is consumed. While the animation runs, touches are ignored because the point
        /// positions are still moving.
        /// </summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            if (animationInProgress)
                return true;

            switch (e.Action)
            {
                case MotionEventActions.Down:
                    // A new gesture starts with no change recorded; Down then falls through to
                    // ProcessTouch, which selects a point.
                    tooltipChanged = false;
                    break;
                case MotionEventActions.Cancel:
                case MotionEventActions.Up:
                    // If the gesture did not change the selection, lifting the finger clears it;
                    // tapping the point that is already selected therefore hides its tooltip.
                    if (!tooltipChanged)
                    {
                        selectedPoint = null;
                        Invalidate();
                    }

                    return true;
            }

            ProcessTouch(e);
            return true;
        }

        /// <summary>
        /// Move events land here as well, so dragging moves the tooltip to whichever point is
        /// nearest in x.
        /// </summary>
        private void ProcessTouch(MotionEvent e)
        {
            var point = new Point((int) e.GetX(), (int) e.GetY());

            // Only horizontal distance counts, so a touch anywhere in a column selects that
            // column's point.
            var nearestPoint = chartPoints
                .Where(x => x.IsVisible)
                .OrderBy(x => Math.Abs(x.Point.X - point.X))
                .FirstOrDefault();

            if (nearestPoint == null)
            {
                selectedPoint = null;
                Invalidate();
                return;
            }

            // The stored index refers to the full chartPoints array, including points that are not
            // visible.
            var pointIndex = chartPoints.ToList().IndexOf(nearestPoint);

            // refresh
            var refresh = false;
            // The view is redrawn only when the selection changes, and the change is recorded so
            // the following Up keeps the tooltip.
            if (selectedPoint != pointIndex)
            {
                tooltipChanged = true;
                refresh = true;
            }

            selectedPoint = pointIndex;

            if (refresh)
                Invalidate();
        }

        /// <summary>
        /// The tooltip is sized to the widest tooltip line plus 8dp horizontally and the laid-out
        /// text height plus 4dp vertically, then drawn as a rounded rectangle with the text inside.
        /// </summary>
        private void DrawPointTooltip(Rect rect)
        {
            if (!selectedPoint.HasValue || !chartPoints.Any())
                return;

            var currentPointIndex = selectedPoint.Value;
            var chartPoint = chartPoints[currentPointIndex];

            var toolTip = chartPoint.ToolTip;
            var maxWidth = toolTip.Split('\n').Max(x => CalculateTextSize(tooltipTextPaint, x).Width());

            var textPaint = new TextPaint
            {
                TextSize = pointDescriptionFontSize,
                Color = tooltipTextColor,
                AntiAlias = true
            };
            // The layout spans the full view width with centred lines, so each line is centred
            // around rect.Width() / 2.
            var textLayout = new StaticLayout(toolTip, textPaint, rect.Width(), Layout.Alignment.AlignCenter, 1f, 0, false);

            var rectTextSize = new Rect(0, 0, maxWidth, textLayout.Height);
            var textHeight = rectTextSize.Height() + 4 * dpi;
            var textWidth = rectTextSize.Width() + 8 * dpi;

            var position = GetTooltipPosition(rect, chartPoint, textWidth, textHeight);

            var paint = new Paint
            {
                AntiAlias = true,
                Color = tooltipColor
            };
            paint.SetStyle(Paint.Style.Fill);

            canvas.DrawRoundRect(position, 5 * dpi, 5 * dpi, paint);

            canvas.Save();
            // Shifting left by half the view width minus half the text width puts the left edge of
            // the centred text block 4dp inside the tooltip.
            var moveToX = (rect.Width() / 2) - (maxWidth / 2);
            canvas.Translate(position.Left + 4 * dpi - moveToX, position.Top + 2 * dpi);
            textLayout.Draw(canvas);
            canvas.Restore();
        }

        /// <summary>
        /// The tooltip goes above the point when there is room and below it when it would reach the
        /// top edge. Horizontally it is centred on the point and clamped to the plot; the left
        /// clamp is applied last, so it wins if both limits conflict.
        /// </summary>
        private RectF GetTooltipPosition(Rect rect, NativeChartPoint chartPoint, float textWidth, float textHeight)
        {
            var y = chartPoint.Point.Y - textHeight - TooltipMargin;

            if (y <= 0)
                y = chartPoint.Point.Y + TooltipMargin;

            var maxX = rect.Width() - rightMargin - textWidth;
            var x = Math.Min(maxX, chartPoint.Point.X - textWidth / 2);
            x = Math.Max(GetStartX(), x);

            return new RectF(x, y, x + textWidth, y + textHeight);
        }

        /// <summary>
        /// With no data the view is just invalidated, so the no-data text appears. Otherwise, over
        /// 800 ms each frame rebuilds dataPoints from originalPoints scaled by the animated factor
        /// from 0 to 1, and touches are blocked until the animation ends.
        /// </summary>
        private void AnimateChart()
        {
            if (!originalPoints.Any())
            {
                Invalidate();
                return;
            }

            animationInProgress = true;

            var animator = ValueAnimator.OfFloat(0f, 1f);
            animator.SetDuration(800);
            animator.Update += (sender, e) =>
            {
                var factor = (float) e.Animation.AnimatedValue;
                dataPoints = originalPoints.Select(x => new ChartPoint
                {
                    IsVisible = x.IsVisible,
                    ToolTip = x.ToolTip,
                    Value = x.Value * factor
                }).ToArray();

                SafePostInvalidateOnAnimation();
            };
            animator.AnimationEnd += (s, e) => animationInProgress = false;

            animator.Start();
        }

        /// <summary>
        /// A failure to post the redraw is logged and swallowed, so an animation frame never throws
        /// out of the Update handler.
        /// </summary>
        private void SafePostInvalidateOnAnimation()
        {
            try
            {
                PostInvalidateOnAnimation();
            }
            catch
            {
                Logger.Error("Error while animating linear chart");
            }
        }

        /// <summary>
        /// Channels are read separately, and only the alpha is multiplied by the factor and
        /// rounded.
        /// </summary>
        private static Color AdjustAlpha(Color color, float factor)
        {
            int alpha = (int) Math.Round(Color.GetAlphaComponent(color) * factor);
            int red = Color.GetRedComponent(color);
            int green = Color.GetGreenComponent(color);
            int blue = Color.GetBlueComponent(color);

            return new Color(Color.Argb(alpha, red, green, blue));
        }
    }
}
