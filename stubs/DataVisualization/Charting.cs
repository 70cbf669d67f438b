// Stand-in for the WPF Toolkit charting library (System.Windows.Controls.DataVisualization.Toolkit),
// which no registry here serves. It holds only the members that ChartControl and FolderChart use,
// keeps what they set and draws nothing.
using System.Collections;
using System.Collections.ObjectModel;

namespace System.Windows.Controls.DataVisualization.Charting
{
    public enum AnimationSequence
    {
        Simultaneous
    }

    public class Chart : Control
    {
        public Collection<DataPointSeries> Series { get; } = new Collection<DataPointSeries>();
    }

    public abstract class DataPointSeries : Control
    {
        public string DescriptionValuePath { get; set; }
        public string IndependentValuePath { get; set; }
        public string DependentValuePath { get; set; }
        public IEnumerable ItemsSource { get; set; }
        public bool IsSelectionEnabled { get; set; }
        public AnimationSequence AnimationSequence { get; set; }
    }

    public class ColumnSeries : DataPointSeries
    {
        public object Title { get; set; }
    }

    public class PieSeries : DataPointSeries
    {
    }
}
