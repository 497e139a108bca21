using OxyPlot;

namespace ChartKit
{
    /// <summary>
    /// One overlay label of a left Y axis; StartPosition is its height in the plot, 0 at the bottom
    /// and 1 at the top.
    /// </summary>
    public class AxisLabelModel
    {
        public string Title { get; set; }
        public OxyColor Color { get; set; }
        public double StartPosition { get; set; }
        public bool IsBinary { get; set; }
    }
}
