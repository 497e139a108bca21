/*
 * Pairs an integer axis index with the title to display for it.
 */
namespace ChartKit
{
    public struct AxisOption
    {
        public int AxisIndex { get; set; }       
        public string DisplayTitle { get; set; }
    }
}
