// Plain stand-in for the OxyPlot.Wpf package, which NuGet here does not serve. It is a renderer
// and is not rebuilt: PlotView holds the model and draws nothing, and PngExporter has no renderer
// and says so.
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using OxyPlot;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]

namespace OxyPlot.Wpf
{
    public class PlotView : Control
    {
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register(nameof(Model), typeof(PlotModel), typeof(PlotView));

        public PlotModel Model
        {
            get => (PlotModel)GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }
    }

    public class PngExporter
    {
        public int Width { get; set; }
        public int Height { get; set; }

        public void Export(IPlotModel model, Stream stream)
        {
            throw new NotSupportedException("PNG export needs the OxyPlot.Wpf renderer, which this build does not have.");
        }
    }
}
