/*
 * Builds an animated DrawingBrush for a progress bar fill. A strip painted with the given brush,
 * one element-width wide, slides across the element from just left of it to just right of it,
 * pauses, and repeats forever. Convert expects exactly three bound values: a Brush, the width and
 * the height. It returns null when any of them is missing, has the wrong type or is not a positive
 * finite size.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using APTAT.Core.Extensions;

namespace CALVIVAN.Application.Converters
{
    /// <summary>
    /// Defines logic that changes general fill Progress Bar style to make it animated
    /// </summary>
    public class ProgressBarHighlightConverter : IMultiValueConverter
    {
        /// <summary>
        /// Interface implementation for defining the logic for animated ProgressBar
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            Type doubleType = typeof(double);
            // Width and height must be boxed doubles; an int fails IsAssignableFrom and yields
            // null.
            if (values == null || values.Length != 3 || values[0] == null || values[1] == null || values[2] == null
                || !typeof(Brush).IsAssignableFrom(values[0].GetType())
                || !doubleType.IsAssignableFrom(values[1].GetType())
                || !doubleType.IsAssignableFrom(values[2].GetType()))
            {
                return null;
            }

            Brush brush = (Brush)values[0];
            double width = (double)values[1];
            double height = (double)values[2];

            if (width <= 0 || Double.IsInfinity(width) || Double.IsNaN(width) || height <= 0 || Double.IsInfinity(height) || Double.IsNaN(height))
            {
                return null;
            }

            var drawingBrush = new DrawingBrush();

            double parentWidth = width * 2;
            // Viewbox and viewport both span -width to +width, so with Stretch.None and absolute
            // units the drawing maps one to one. The element's own area is the right half, 0 to
            // width.
            drawingBrush.Viewbox = drawingBrush.Viewport = new Rect(-width, 0, parentWidth, height);
            drawingBrush.ViewboxUnits = drawingBrush.ViewportUnits = BrushMappingMode.Absolute;
            drawingBrush.TileMode = TileMode.None;
            drawingBrush.Stretch = Stretch.None;

            var drawingGroup = new DrawingGroup();
            using (var drawingContext = drawingGroup.Open())
            {
                drawingContext.DrawRectangle(brush, null, new Rect(-width, 0, width, height));

                // Travel speed is fixed at 200 units per second. For width 300 the strip moves 600
                // units in 3 seconds, and the 1-second pause makes a 4-second cycle.
                var duration = TimeSpan.FromSeconds(parentWidth / 200);
                var pause = TimeSpan.FromSeconds(1);

                var animation = new DoubleAnimationUsingKeyFrames
                {
                    BeginTime = TimeSpan.Zero,
                    Duration = duration + pause,
                    RepeatBehavior = RepeatBehavior.Forever
                };
                // The single key frame moves X from 0 to parentWidth, which puts the strip, drawn
                // starting just left of the visible area, just past the right edge. X holds there
                // until Duration ends.
                animation.KeyFrames.Add(new LinearDoubleKeyFrame(parentWidth, duration));

                var transform = new TranslateTransform();
                transform.BeginAnimation(TranslateTransform.XProperty, animation);

                drawingBrush.Transform = transform;
            }

            drawingBrush.Drawing = drawingGroup;

            return drawingBrush;
        }

        /// <summary>
        /// Not used
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
