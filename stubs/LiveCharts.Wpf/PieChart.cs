// Stand-in for LiveCharts (SeriesCollection, ChartValues, ObservableValue) and LiveCharts.Wpf
// (PieSeries, PieChart): a pie chart that draws one slice per series, sized by its values' sum.
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using LiveCharts.Defaults;

namespace LiveCharts
{
    public interface ISeries
    {
        string Title { get; }
        IEnumerable Values { get; }
    }

    public class SeriesCollection : ObservableCollection<ISeries>
    {
    }

    public class ChartValues<T> : ObservableCollection<T>
    {
    }
}

namespace LiveCharts.Defaults
{
    public class ObservableValue
    {
        public ObservableValue(double value)
        {
            Value = value;
        }

        /// <summary>
        /// Changing Value does not redraw the chart in this stub, unlike LiveCharts, which updates
        /// the chart when a value changes.
        /// </summary>
        public double Value { get; set; }
    }
}

namespace LiveCharts.Wpf
{
    public class PieSeries : ISeries
    {
        public string Title { get; set; }
        public IEnumerable Values { get; set; }
        public Brush Fill { get; set; }
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; }

        /// <summary>
        /// Only ObservableValue items count toward the sum, so a series of plain numbers such as
        /// ChartValues&lt;double&gt; adds no slice here, though LiveCharts plots such values.
        /// </summary>
        internal double Sum => Values?.OfType<ObservableValue>().Sum(v => v.Value) ?? 0;
    }

    public class PieChart : FrameworkElement
    {
        public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(nameof(Series), typeof(SeriesCollection),
            typeof(PieChart), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public SeriesCollection Series
        {
            get => (SeriesCollection)GetValue(SeriesProperty);
            set => SetValue(SeriesProperty, value);
        }

        /// <summary>The chart is drawn at once; kept for the callers.</summary>
        public bool DisableAnimations { get; set; }

        /// <summary>
        /// AnimationsSpeed is ignored as well, whereas LiveCharts animates slices at this speed
        /// unless animations are disabled.
        /// </summary>
        public TimeSpan AnimationsSpeed { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var slices = Series?.OfType<PieSeries>().Where(s => s.Sum > 0).ToList();
            double total = slices?.Sum(s => s.Sum) ?? 0;
            if (total <= 0)
                return;
            var center = new Point(ActualWidth / 2, ActualHeight / 2);
            double radius = Math.Min(ActualWidth, ActualHeight) / 2;
            double start = -90;
            foreach (var slice in slices)
            {
                double sweep = 360 * slice.Sum / total;
                var pen = slice.Stroke == null ? null : new Pen(slice.Stroke, slice.StrokeThickness);
                if (sweep >= 360)
                    drawingContext.DrawEllipse(slice.Fill, pen, center, radius, radius);
                else
                    drawingContext.DrawGeometry(slice.Fill, pen, Slice(center, radius, start, sweep));
                start += sweep;
            }
        }

        private static Geometry Slice(Point center, double radius, double start, double sweep)
        {
            Point At(double angle) => new Point(center.X + radius * Math.Cos(angle * Math.PI / 180), center.Y + radius * Math.Sin(angle * Math.PI / 180));
            var geometry = new StreamGeometry();
            using (var context = geometry.Open())
            {
                context.BeginFigure(center, true, true);
                context.LineTo(At(start), true, true);
                context.ArcTo(At(start + sweep), new Size(radius, radius), 0, sweep > 180, SweepDirection.Clockwise, true, true);
            }
            geometry.Freeze();
            return geometry;
        }
    }
}
