/*
 * A maximized window whose constructors set a MainViewModel built from the given tables as the
 * data context; the parameterless one sets none itself. On the first Loaded event, if the data
 * context is a MainViewModel, the window hooks the view model's property changes and the label
 * canvas's size changes to redraw the overlay axis labels. It then asks the view model to lay out
 * the axes and redraw the plot, and detaches the Loaded handler so this wiring runs once.
 */
using System.Windows;
using System.Windows.Controls;
using DataTable = System.Data.DataTable;

namespace ChartKit
{
    public partial class ChartWindow : Window
    {
        /// <summary>
        /// No data context is assigned here, so ChartWindow_Loaded wires label drawing only if a
        /// MainViewModel has become the DataContext by the time the window loads.
        /// </summary>
        public ChartWindow()
        {
            InitializeComponent();
            WindowState = WindowState.Maximized;
            this.Loaded += ChartWindow_Loaded;
        }
        public ChartWindow(DataTable dataTable)
        {
            InitializeComponent();
            WindowState = WindowState.Maximized;
            this.DataContext = new MainViewModel(dataTable);
            this.Loaded += ChartWindow_Loaded;
        }
        public ChartWindow(DataTable tab1, DataTable tab2, DataTable tab3)
        {
            InitializeComponent();
            WindowState = WindowState.Maximized;
            this.DataContext = new MainViewModel(tab1, tab2, tab3);
            this.Loaded += ChartWindow_Loaded;
        }

        public ChartWindow(DataTable tab1,  bool dynamic)
        {
            InitializeComponent();
            WindowState = WindowState.Maximized;
            this.DataContext = new MainViewModel(tab1, dynamic);
            this.Loaded += ChartWindow_Loaded;
        }
        /// <summary>
        /// Any view-model property change triggers a full label redraw, as does any canvas resize,
        /// so labels follow both axis changes and window size.
        /// </summary>
        private void ChartWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is MainViewModel viewModel)
            {
                viewModel.PropertyChanged += (s, a) => DrawAxisLabels();
                AxisLabelCanvas.SizeChanged += (s, a) => DrawAxisLabels();
                viewModel.UpdateAxesLayout();
                viewModel.MyModel.InvalidatePlot(true);
            }

            // Unsubscribing stops a later Loaded event from adding duplicate handlers, which would
            // draw every label twice.
            this.Loaded -= ChartWindow_Loaded;
        }

        /// <summary>
        /// Draws the overlay labels while the view model uses them; each sits at (1 - StartPosition)
        /// of the canvas height from its top.
        /// </summary>
        private void DrawAxisLabels()
        {
            // Clearing first makes each call replace the labels rather than add to them, and
            // leaves the canvas empty when WPF labels are off or there is no view model.
            AxisLabelCanvas.Children.Clear();
            if (!(this.DataContext is MainViewModel viewModel) || !viewModel.UseWpfLabels) return;

            foreach (var label in viewModel.VisibleAxisLabels)
            {
                var text = new TextBlock { Text = label.Title, Foreground = OxyColorBrushConverter.ToBrush(label.Color) };
                // For example, StartPosition 0.25 on a 400-pixel-high canvas puts the label's top
                // at 300.
                Canvas.SetTop(text, (1 - label.StartPosition) * AxisLabelCanvas.ActualHeight);
                AxisLabelCanvas.Children.Add(text);
            }
        }


    }
}
