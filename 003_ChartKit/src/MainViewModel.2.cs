using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace ChartKit
{
    // --- Hlavní ViewModel pro graf ---
    public class MainViewModel : INotifyPropertyChanged
    {
        // --- PŘÍKLAD PRÁCE S ENUM ---
        public Array ExportFormats { get; } = Enum.GetValues(typeof(ExportFormat));
        // Konec příkladu práce s ENUM

        private const int X_AXIS_COLUMN_INDEX_SINGLE = 1; // Pro jednu DataTable (Sloupec 2)
        private const int X_AXIS_COLUMN_INDEX_MULTI = 0;  // Pro víceré DataTable
        public const string BinaryAxisKey = "BinaryAxis";
        private const int NUMBER_OF_AXES_PER_SIDE = 50;
        private const int MAX_DEFAULT_LABELS = 5;

        /// <summary>
        /// Index 1 on the left is the parking and reset target for all series.
        /// </summary>
        private readonly string DefaultAxisKey = YAxisHelper.GetAxisKey(isLeft: true, index: 1);

        private bool _useWpfLabels = false;
        private bool _isOscilloscopeMode = false; // NOVÝ: Režim posouvání/zhuštění
        private bool _isLegendVisible;
        private bool _isStackedMode = true;
        private bool _isAllChecked = true;
        private bool _isDynamicUpdateMode = false; // Indikace, že graf byl načten z DataTable a čeká na aktualizaci

        public ICommand CheckAllCommand { get; private set; }
        public ICommand UncheckAllCommand { get; private set; }
        public ICommand ResetZoomCommand { get; private set; }
        public ICommand ResetYAxesCommand { get; private set; }
        public ICommand ExportPngCommand { get; private set; }
        public ICommand ToggleLegendCommand { get; private set; }
        public ICommand HelpCommand { get; private set; }
        public ICommand ToggleStackedAxesCommand { get; private set; }
        public ICommand LoadCsvCommand { get; private set; }

        // Proměnné pro sledování nastaveného rozsahu X-osy
        private double _userSetMinimumX = double.NaN;
        private double _userSetMaximumX = double.NaN;
        private double _initialXValue = double.NaN; // Uchovává první X hodnotu z DataTable

        // Stav pro dynamickou aktualizaci
        private int _currentXAxisColumnIndex = 1;
        private Dictionary<string, Type> _columnTypes = new Dictionary<string, Type>();

        public double UserSetMinimumX
        {
            get
            {
                // The live axis range is preferred. The stored fields are used only before the X
                // axis exists.
                var xAxis = MyModel.Axes.FirstOrDefault(a => a.Key == "XAxis");
                return xAxis?.ActualMinimum ?? _userSetMinimumX;
            }
        }

        public double UserSetMaximumX
        {
            get
            {
                var xAxis = MyModel.Axes.FirstOrDefault(a => a.Key == "XAxis");
                return xAxis?.ActualMaximum ?? _userSetMaximumX;
            }
        }

        public bool UseWpfLabels
        {
            get { return _useWpfLabels; }
            set
            {
                if (_useWpfLabels != value)
                {
                    _useWpfLabels = value;
                    OnPropertyChanged(nameof(UseWpfLabels));
                }
            }
        }

        public bool IsAllChecked
        {
            get { return _isAllChecked; }
            set
            {
                if (_isAllChecked != value)
                {
                    _isAllChecked = value;
                    OnPropertyChanged(nameof(IsAllChecked));
                    SetVisibility(_isAllChecked);
                }
            }
        }

        public bool IsLegendVisible
        {
            get { return _isLegendVisible; }
            set
            {
                if (_isLegendVisible != value)
                {
                    _isLegendVisible = value;
                    OnPropertyChanged(nameof(IsLegendVisible));
                    ToggleLegendInternal(_isLegendVisible);
                }
            }
        }

        public bool IsOscilloscopeMode
        {
            get { return _isOscilloscopeMode; }
            set
            {
                if (_isOscilloscopeMode != value)
                {
                    _isOscilloscopeMode = value;
                    OnPropertyChanged(nameof(IsOscilloscopeMode));

                    // NOVÝ KÓD: Aplikujeme posun/zhuštění X-osy okamžitě po změně flagu
                    if (_isOscilloscopeMode)
                    {
                        // Přepneme do "Bez přiblížení" a aplikujeme posun
                        ResetZoomInternal();
                        // The reset above clears any manual zoom, so scrolling starts from the
                        // full data range.
                        MyModel.Title = "Režim OSCILOSKOP ZAPNUT. Automatické posouvání aktivní.";
                    }
                    else
                    {
                        // Ponecháme aktuální zoom bez automatického posunu
                        MyModel.Title = "Režim OSCILOSKOP VYPNUT. Manuální zoom aktivní.";
                    }
                    MyModel.InvalidatePlot(true); // Vynutíme překreslení
                }
            }
        }

        public MainViewModel(DataTable dataTable) : this()
        {
            _currentXAxisColumnIndex = X_AXIS_COLUMN_INDEX_SINGLE;
            _isDynamicUpdateMode = false;
            LoadData(dataTable);
        }

        public MainViewModel(DataTable dataTable1, DataTable dataTable2 = null, DataTable dataTable3 = null) : this()
        {
            _currentXAxisColumnIndex = X_AXIS_COLUMN_INDEX_MULTI;
            _isDynamicUpdateMode = false;
            List<DataTable> dataTables = new List<DataTable>();

            if (dataTable1 != null) dataTables.Add(dataTable1);
            if (dataTable2 != null) dataTables.Add(dataTable2);
            if (dataTable3 != null) dataTables.Add(dataTable3);

            if (dataTables.Any())
            {
                LoadData(dataTables);
            }
        }

        public MainViewModel(DataTable initialDataTable, bool isDynamicUpdate) : this()
        {
            if (isDynamicUpdate && initialDataTable != null)
            {
                _currentXAxisColumnIndex = X_AXIS_COLUMN_INDEX_MULTI;
                _isDynamicUpdateMode = true;

                LoadMultipleDataTables(
                    new List<DataTable> { initialDataTable },
                    "Data z DataTable - Dynamická aktualizace",
                    _currentXAxisColumnIndex
                );

                // The column types recorded here decide, in RefreshNewTable, whether incoming
                // values are read as two-state.
                if (initialDataTable.Columns.Count > 0)
                {
                    _columnTypes.Clear();
                    foreach (DataColumn column in initialDataTable.Columns)
                    {
                        _columnTypes.Add(column.ColumnName, column.DataType);
                    }
                }

                if (initialDataTable.Rows.Count > 0 && initialDataTable.Columns.Count > _currentXAxisColumnIndex)
                {
                    // A first X value that is not a DateTime leaves _initialXValue as NaN, so the
                    // first refresh seeds the window instead.
                    object firstXValue = initialDataTable.Rows[0][_currentXAxisColumnIndex];
                    if (firstXValue is DateTime firstDateTime)
                    {
                        _initialXValue = DateTimeAxis.ToDouble(firstDateTime);
                    }
                }
            }
            else if (initialDataTable != null)
            {
                _currentXAxisColumnIndex = X_AXIS_COLUMN_INDEX_SINGLE;
                _isDynamicUpdateMode = false;
                LoadData(initialDataTable);
            }
        }

        public MainViewModel()
        {
            string plotTitle = string.Format("Dynamické osy Y (Max. {0} Left + {1} Right)", NUMBER_OF_AXES_PER_SIDE, NUMBER_OF_AXES_PER_SIDE);

            MyModel = new PlotModel
            {
                Title = plotTitle,
                IsLegendVisible = _isLegendVisible,
                LegendItemOrder = LegendItemOrder.Normal
            };

            SeriesCollection = new ObservableCollection<SeriesModel>();
            AxisOptions = new ObservableCollection<AxisOption>();
            VisibleAxisLabels = new ObservableCollection<AxisLabelModel>();

            // Inicializace příkazů
            CheckAllCommand = new RelayCommand(p => IsAllChecked = true);
            UncheckAllCommand = new RelayCommand(p => IsAllChecked = false);
            ResetZoomCommand = new RelayCommand(p => ResetZoom());
            LoadCsvCommand = new RelayCommand(p => ExecuteLoadCsv());

            ResetYAxesCommand = new RelayCommand(p => ResetYAxes());
            ExportPngCommand = new RelayCommand(p => ExportPlotToPng());
            ToggleLegendCommand = new RelayCommand(p => IsLegendVisible = !IsLegendVisible);
            HelpCommand = new RelayCommand(p => ShowHelpMessage());
            ToggleStackedAxesCommand = new RelayCommand(p => RefreshAxesLayout());
        }

        public PlotModel MyModel { get; private set; }
        public ObservableCollection<SeriesModel> SeriesCollection { get; set; }
        public ObservableCollection<AxisOption> AxisOptions { get; set; }
        public ObservableCollection<AxisLabelModel> VisibleAxisLabels { get; set; }

        private static readonly OxyColor[] CustomColors = new[] {
            OxyColors.Blue, OxyColors.Red, OxyColors.Green, OxyColors.DarkOrange, OxyColors.Purple, OxyColors.Brown, OxyColors.DarkCyan, OxyColors.HotPink,
            OxyColors.Black, OxyColors.Magenta, OxyColors.Teal, OxyColors.LimeGreen, OxyColors.Maroon, OxyColors.Navy, OxyColors.Olive, OxyColors.Gray, OxyColors.DarkGoldenrod,
            OxyColors.DarkGreen, OxyColors.DarkRed, OxyColors.DarkViolet, OxyColors.YellowGreen, OxyColors.Indigo, OxyColors.LightCoral, OxyColors.MediumBlue, OxyColors.OrangeRed, OxyColors.ForestGreen,
            OxyColors.DarkSlateBlue, OxyColors.Firebrick, OxyColors.SaddleBrown, OxyColors.Salmon, OxyColors.Chocolate, OxyColors.CornflowerBlue, OxyColors.Crimson, OxyColors.DarkMagenta,
            OxyColors.DarkOliveGreen, OxyColors.DeepSkyBlue, OxyColors.Goldenrod, OxyColors.IndianRed, OxyColors.LightSeaGreen, OxyColors.MidnightBlue, OxyColors.Peru, OxyColors.RosyBrown,
            OxyColors.SeaGreen, OxyColors.SlateBlue, OxyColors.DarkSlateGray, OxyColors.DeepPink, OxyColors.DimGray, OxyColors.DodgerBlue, OxyColors.Firebrick, OxyColors.Fuchsia
        };

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void SeriesModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any change to visibility or axis assignment re-runs the whole stacking layout.
            if (e.PropertyName == nameof(SeriesModel.IsVisible) ||
                e.PropertyName == nameof(SeriesModel.YAxisKey) ||
                e.PropertyName == nameof(SeriesModel.IsRightAxis) ||
                e.PropertyName == nameof(SeriesModel.YAxisIndex))
            {
                UpdateAxesLayout();
                MyModel.InvalidatePlot(true);
            }
        }

        /// <summary>
        /// Otevře dialog na výběr CSV souboru a načte data.
        /// </summary>
        private void ExecuteLoadCsv()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "CSV soubory (*.csv)|*.csv|Všechny soubory (*.*)|*.*";
            openFileDialog.Title = "Vyberte CSV soubor";

            if (openFileDialog.ShowDialog() == true)
            {
                // Uživatel vybral soubor (openFileDialog.FileName je cesta)
                LoadData(openFileDialog.FileName);
            }
            else
            {
                // Uživatel klikl na Zrušit
                MyModel.Title = "Načítání CSV zrušeno uživatelem.";
                MyModel.InvalidatePlot(false);
            }
        }

        private void ShowHelpMessage()
        {
            string helpMessage =
    @"VŠE/NIC - zašktrne/odškrtne všechny veličiny
PNG - exportuje pouze graf do PNG
LEGENDA - zobrazí/schová
RESET ZOOM - nastaví na výchozí zoom
RESET OS Y - nastaví všechny série na výchozí osu Osa 1 (levá).
REFRESH - Seřadí a přečísluje viditelné osy, aby šly hned za sebou (např. Left1, Left2, Left3). Všechny série (Line i StairStep) se stohují (zobrazí nad sebou).
LOAD CSV - Otevře dialog pro výběr a načtení CSV souboru.

Myš:
Kolečko myši držet + táhnout = vybere oblast grafu pro ZOOM
Kolečko myši nahoru/dolů = na osách mění rozsahy
Double klik kolečkem = reset zoom
Levý klik na čáru v grafu zobrazí popisek s názvem veličiny a její hodnotu s časem. ";

            MessageBox.Show(helpMessage, "Nápověda", MessageBoxButton.OK, MessageBoxImage.Information);
            MyModel.Title = "Zobrazena nápověda.";
            MyModel.InvalidatePlot(false);
        }

        private void RefreshAxesLayout()
        {
            // Hidden series are parked on the default axis so they never reserve a section in the
            // layout.
            foreach (var seriesModel in SeriesCollection.Where(s => !s.IsVisible))
            {
                seriesModel.YAxisKey = DefaultAxisKey;
            }

            int leftAxisCounter = 1;
            int rightAxisCounter = 1;

            var visibleSeries = SeriesCollection.Where(s => s.IsVisible).ToList();

            foreach (var seriesModel in visibleSeries)
            {
                bool wantsRightAxis = seriesModel.IsRightAxis;
                int targetAxisIndex = wantsRightAxis ? rightAxisCounter : leftAxisCounter;

                // Each visible series gets its own consecutive index on its chosen side, in
                // collection order. More than NUMBER_OF_AXES_PER_SIDE series on one side would
                // produce keys with no matching axis.
                seriesModel.YAxisKey = YAxisHelper.GetAxisKey(!wantsRightAxis, targetAxisIndex);

                if (!wantsRightAxis)
                {
                    leftAxisCounter++;
                }
                else
                {
                    rightAxisCounter++;
                }
            }

            UpdateAxesLayout();
            MyModel.InvalidatePlot(true);
            MyModel.Title = $"Režim os: Seřazeno (Left 1-{leftAxisCounter - 1}, Right 1-{rightAxisCounter - 1}) - Refresh dokončen.";
        }

        private void ExportPlotToPng()
        {
            string defaultFileName = $"graf_export_{DateTime.Now:yyyyMMdd_HHmmss}.png";
            string filePath = null;

            // 1. Zobrazení dialogu pro uložení souboru
            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                FileName = defaultFileName,
                DefaultExt = ".png",
                Filter = "Portable Network Graphics (*.png)|*.png|Všechny soubory (*.*)|*.*",
                Title = "Uložit graf jako PNG"
            };

            if (saveFileDialog.ShowDialog() == true)
            {
                filePath = saveFileDialog.FileName;
            }
            else
            {
                MyModel.Title = "Export PNG zrušen uživatelem.";
                MyModel.InvalidatePlot(true);
                return; // Uživatel zrušil export
            }

            try
            {
                // The background is forced to white for the export and restored only on success.
                // After a failed export it stays white.
                var originalBackground = MyModel.Background;
                MyModel.Background = OxyColors.White;

                var pngExporter = new OxyPlot.Wpf.PngExporter
                {
                    Width = 1200,
                    Height = 800,
                };

                using (var stream = File.Create(filePath))
                {
                    pngExporter.Export(MyModel, stream);
                }

                MyModel.Title = "Export PNG dokončen do: " + Path.GetFileName(filePath);
                MyModel.Background = originalBackground;
            }
            catch (Exception ex)
            {
                MyModel.Title = $"CHYBA EXPORTU PNG: {ex.Message}";
                MessageBox.Show($"Chyba při ukládání souboru: {ex.Message}", "Chyba exportu", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                MyModel.InvalidatePlot(true);
            }
        }

        private void SetVisibility(bool isVisible)
        {
            foreach (var series in SeriesCollection)
            {
                series.IsVisible = isVisible;
            }
            UpdateAxesLayout();
            MyModel.InvalidatePlot(true);
            MyModel.Title = isVisible ? "Vše checked." : "Vše unchecked.";
        }

        private void ToggleLegendInternal(bool isVisible)
        {
            MyModel.IsLegendVisible = isVisible;
            MyModel.InvalidatePlot(false);
            MyModel.Title = isVisible ? "Legenda: Zobrazena" : "Legenda: Skryta";
            MyModel.InvalidatePlot(false);
        }

        private void ResetZoomInternal()
        {
            MyModel.ResetAllAxes();
            MyModel.InvalidatePlot(true);
        }

        private void ResetZoom()
        {
            ResetZoomInternal();
            MyModel.Title = "Zoom resetován (Režim zhustování aktivní).";
            // Leaving oscilloscope mode here overwrites the reset title with the mode-off message.
            IsOscilloscopeMode = false;
        }

        private void ResetYAxes()
        {
            _isStackedMode = true;
            foreach (var series in SeriesCollection)
            {
                series.YAxisKey = DefaultAxisKey;
            }
            UpdateAxesLayout();
            MyModel.InvalidatePlot(true);
            MyModel.Title = "Osy Y resetovány na Osa 1 (výchozí).";
        }

        private void ToggleLegend()
        {
            IsLegendVisible = !IsLegendVisible;
        }

        /// <summary>
        /// Načítá data napevno (CSV, jedna DataTable, nebo více DataTable).
        /// </summary>
        public void LoadData(object source)
        {
            if (source is string filePath)
            {
                _currentXAxisColumnIndex = X_AXIS_COLUMN_INDEX_SINGLE;
                _isDynamicUpdateMode = false;
                LoadCsvData(filePath);
            }
            else if (source is DataTable dataTable)
            {
                if (!_isDynamicUpdateMode)
                {
                    _currentXAxisColumnIndex = X_AXIS_COLUMN_INDEX_SINGLE;
                    LoadMultipleDataTables(
                        new List<DataTable> { dataTable },
                        "Data z DataTable - Dynamické osy Y",
                        _currentXAxisColumnIndex
                    );
                }
                else
                {
                    MyModel.Title = "Graf je v dynamickém režimu. Použijte metodu RefreshNewTable.";
                }
            }
            else if (source is IEnumerable<DataTable> dataTables)
            {
                _currentXAxisColumnIndex = X_AXIS_COLUMN_INDEX_MULTI;
                _isDynamicUpdateMode = false;
                LoadMultipleDataTables(
                    dataTables.ToList(),
                    string.Format("Data z {0} DataTable(s) - Dynamické osy Y", dataTables.Count()),
                    _currentXAxisColumnIndex
                );
            }
            else
            {
                MyModel.Title = "Chyba: Nepodporovaný zdroj dat.";
            }
        }

        // --- Dynamická aktualizace dat z nově příchozí DataTable ---
        public void RefreshNewTable(DataTable dataTable)
        {
            // Updates are accepted only after the dynamic-mode constructor. An empty table or a
            // model without series is rejected, and the points are left unchanged.
            if (!_isDynamicUpdateMode || dataTable == null || dataTable.Rows.Count == 0 || !MyModel.Series.Any())
            {
                MyModel.Title = "Chyba: Aktualizace selhala. Graf není v dynamickém režimu nebo neobsahuje data.";
                MyModel.InvalidatePlot(false);
                return;
            }

            int xIndex = _currentXAxisColumnIndex;
            // Only the first row of the incoming table is used, as the single newest sample.
            DataRow latestRow = dataTable.Rows[0];

            try
            {
                double latestXValue = double.NaN;

                // Zpracování X hodnoty z nového DataRow
                object xValue = latestRow[xIndex];
                if (xValue is DateTime dt)
                {
                    latestXValue = DateTimeAxis.ToDouble(dt);
                }
                else if (DateTime.TryParseExact(xValue.ToString(), "dd.MM.yyyy H:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsedDt))
                {
                    latestXValue = DateTimeAxis.ToDouble(parsedDt);
                }

                if (double.IsNaN(latestXValue))
                {
                    MyModel.Title = "Chyba: Nelze načíst časovou hodnotu pro aktualizaci.";
                    return;
                }

                // --- NASTAVENÍ POČÁTEČNÍHO ROZSAHU ---
                if (double.IsNaN(_initialXValue))
                {
                    _initialXValue = latestXValue;
                    // DateTimeAxis values are in days, so 5/1440 is five minutes. For example, x =
                    // 45000.5 gives a start window of 45000.49653 to 45000.5.
                    double fiveMinutesOffset = 5.0 / 1440.0;
                    // Nastavíme minimální hodnotu na (aktuální čas - 5 minut)
                    _userSetMinimumX = latestXValue - fiveMinutesOffset;
                    // Nastavíme maximální hodnotu na aktuální čas
                    _userSetMaximumX = latestXValue;
                }
                // --------------------------------

                // 2. Aktualizace všech datových sérií
                foreach (var seriesModel in SeriesCollection)
                {
                    if (seriesModel.Series is LineSeries lineSeries)
                    {
                        string columnName = lineSeries.Title;

                        int newColumnIndex = dataTable.Columns.Cast<DataColumn>().ToList().FindIndex(c => c.ColumnName == columnName);

                        // The matching rule is the same as on load: the X column, ID and DST are
                        // never appended as Y values. Series are matched to columns by title, so
                        // prefixed titles from multi-table loads will not match.
                        if (newColumnIndex != -1 && newColumnIndex != xIndex && !columnName.Equals("ID", StringComparison.OrdinalIgnoreCase) && !columnName.Equals("DST", StringComparison.OrdinalIgnoreCase))
                        {
                            object newValueObj = latestRow[newColumnIndex];
                            double plotY = double.NaN;

                            if (newValueObj != DBNull.Value)
                            {
                                // Columns not recorded at construction default to double, so their
                                // values go through numeric parsing.
                                Type columnType = _columnTypes.ContainsKey(columnName) ? _columnTypes[columnName] : typeof(double);

                                // Values are treated as two-state when the column was typed bool.
                                // For a two-state value, anything other than 0 or 1 is dropped
                                // rather than plotted.
                                if (columnType == typeof(bool) || (!lineSeries.Points.Any() && seriesModel.Series is StairStepSeries))
                                {
                                    if (newValueObj is bool boolVal)
                                        plotY = boolVal ? 1.0 : 0.0;
                                    else if (double.TryParse(newValueObj.ToString().Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out double val) && (val == 1.0 || val == 0.0))
                                        plotY = val;
                                }
                                else
                                {
                                    if (newValueObj is double doubleVal)
                                        plotY = doubleVal;
                                    else if (double.TryParse(newValueObj.ToString().Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out double val))
                                        plotY = val;
                                }

                                if (!double.IsNaN(plotY))
                                {
                                    lineSeries.Points.Add(new DataPoint(latestXValue, plotY));
                                }
                            }
                        }
                    }
                }

                // Nyní, když jsou data přidána, aktivujeme logiku posouvání/zhuštění, pokud je zapnutá
                if (IsOscilloscopeMode)
                {
                    ShiftXAxisOnRefresh(latestXValue);
                }

                MyModel.Title = $"Dynamická aktualizace dokončena. Nový bod v čase: {latestRow[xIndex]}";
                MyModel.InvalidatePlot(true);
            }
            catch (Exception ex)
            {
                MyModel.Title = "Kritická chyba při dynamické aktualizaci: " + ex.Message;
                MessageBox.Show("Chyba při aktualizaci: " + ex.Message, "Chyba aktualizace", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // --- Logika Posouvání X-Osy při Refreshi ---
        private void ShiftXAxisOnRefresh(double latestXValue)
        {
            var xAxis = MyModel.Axes.FirstOrDefault(a => a.Key == "XAxis");
            if (xAxis == null || double.IsNaN(latestXValue))
                return;

            double currentMin = xAxis.ActualMinimum;
            double currentMax = xAxis.ActualMaximum;

            // Ošetření, když je rozsah neplatný
            if (currentMax <= currentMin + 1e-6 || double.IsNaN(currentMin) || double.IsInfinity(currentMin))
            {
                currentMin = _userSetMinimumX;
                currentMax = _userSetMaximumX;
            }

            // Nový bod je v rámci rozsahu, pohled se neposouvá
            if (latestXValue < currentMax - 1e-6)
            {
                return;
            }

            // Pohled posuneme doprava za nový bod (s rezervou 20 %), šířka okna zůstane zachována
            double windowSize = currentMax - currentMin;
            // The shift is 1.2 times the overshoot, so the window width stays the same and the new
            // point lands inside the window. For example, with the window 10..20 and a point at
            // 25, the shift is 6 and the new window is 16..26.
            double shift = (latestXValue - currentMax) * 1.2;
            double newMin = currentMin + shift;
            double newMax = currentMax + shift;

            // If the stored window was NaN, the view falls back to ending at the new point. A NaN
            // window size still propagates in that case.
            if (double.IsNaN(newMax) || double.IsNaN(newMin) || newMax <= newMin)
            {
                newMax = latestXValue;
                newMin = newMax - windowSize;
            }

            xAxis.Zoom(newMin, newMax);

            // The scrolled window is stored so later refreshes can fall back to it before the axis
            // is measured.
            _userSetMinimumX = newMin;
            _userSetMaximumX = newMax;
        }

        /// <summary>
        /// Vytvoří nové řady a přidá je do modelu pro vykreslení.
        /// </summary>
        private void LoadMultipleDataTables(List<DataTable> dataTables, string initialTitle, int xAxisColumnIndex)
        {
            bool isMultiTableMode = dataTables.Count > 1;

            // In dynamic mode an existing model is kept and the new series are appended. Every
            // other load rebuilds axes, series and options from scratch.
            if (!_isDynamicUpdateMode || !SeriesCollection.Any())
            {
                MyModel.Axes.Clear();
                MyModel.Series.Clear();
                SeriesCollection.Clear();
                AxisOptions.Clear();
                VisibleAxisLabels.Clear();
                _isStackedMode = true;
                SetupInitialAxes();
                SetupAxisOptions();
            }

            // The colour index continues from the series already present, so appended series do
            // not reuse the first colours.
            int seriesIndex = SeriesCollection.Count + 1;
            List<LineSeries> plotSeriesInOrder = new List<LineSeries>();
            // A null prefix lets each table compute its own prefix. An empty string in dynamic
            // mode forces unprefixed titles, so titles equal column names for RefreshNewTable
            // matching.
            string tableNamePrefix = _isDynamicUpdateMode ? string.Empty : null;

            int tableNumber = 1;
            foreach (var dataTable in dataTables.Where(dt => dt != null))
            {
                try
                {
                    // Tables that are too small or have too few columns are skipped with a
                    // warning. The table counter is not advanced for them, so later tables reuse
                    // the number.
                    if (dataTable.Rows.Count == 0 || dataTable.Columns.Count < 2)
                    {
                        MyModel.Title = "Varování: Jedna z DataTable neobsahuje dostatek dat nebo sloupců. (" + initialTitle + ")";
                        continue;
                    }

                    if (xAxisColumnIndex >= dataTable.Columns.Count)
                    {
                        MyModel.Title = string.Format("Chyba: Index X-osy {0} je mimo rozsah ({1} sloupců) v tabulce {2}.",
                                                    xAxisColumnIndex, dataTable.Columns.Count, tableNumber);
                        continue;
                    }

                    // Only multi-table loads prefix titles, using TableName or DT{n} when
                    // TableName is blank. This keeps same-named columns from different tables
                    // apart.
                    string currentTablePrefix = tableNamePrefix ?? (isMultiTableMode ? (string.IsNullOrWhiteSpace(dataTable.TableName) ? $"DT{tableNumber}" : dataTable.TableName) : string.Empty);

                    string[] headers = dataTable.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray();
                    Type[] columnTypes = dataTable.Columns.Cast<DataColumn>().Select(c => c.DataType).ToArray();

                    List<List<double>> columnData = new List<List<double>>();
                    for (int i = 0; i < headers.Length; i++)
                    {
                        columnData.Add(new List<double>());
                    }

                    foreach (DataRow row in dataTable.Rows)
                    {
                        for (int i = 0; i < dataTable.Columns.Count; i++)
                        {
                            object valueObj = row[i];
                            if (valueObj != DBNull.Value)
                            {
                                // Unparseable cells are skipped rather than stored as NaN. X and Y
                                // lists can then differ in length, and AppendPlotSeries pairs them
                                // by position.
                                if (i == xAxisColumnIndex)
                                {
                                    if (valueObj is DateTime dt)
                                    {
                                        columnData[i].Add(DateTimeAxis.ToDouble(dt));
                                    }
                                    else if (DateTime.TryParseExact(valueObj.ToString(), "dd.MM.yyyy H:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsedDt))
                                    {
                                        columnData[i].Add(DateTimeAxis.ToDouble(parsedDt));
                                    }
                                }
                                else
                                {
                                    if (valueObj is bool initialB)
                                    {
                                        columnData[i].Add(initialB ? 1.0 : 0.0);
                                    }
                                    else if (valueObj is double dbl)
                                    {
                                        columnData[i].Add(dbl);
                                    }
                                    else if (double.TryParse(valueObj.ToString().Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out double doubleValue))
                                    {
                                        columnData[i].Add(doubleValue);
                                    }
                                }
                            }
                        }
                    }
                    AppendPlotSeries(columnData, headers, columnTypes, xAxisColumnIndex, ref seriesIndex, plotSeriesInOrder, currentTablePrefix);
                }
                catch (Exception ex)
                {
                    MyModel.Title = $"Kritická chyba při zpracování tabulky {tableNumber}: {ex.Message}";
                    // One failing table aborts the whole load before finalisation, so series from
                    // earlier tables are never added to the model.
                    return;
                }
                tableNumber++;
            }

            FinalizePlotGeneration(plotSeriesInOrder, initialTitle);
        }

        private void SetupInitialAxes()
        {
            // Series and the scroll logic find the X axis by the "XAxis" key, so the key must stay
            // in step with them.
            MyModel.Axes.Add(new DateTimeAxis
            {
                Position = AxisPosition.Bottom,
                Title = "Time",
                Key = "XAxis",
                StringFormat = "dd.MM.yyyy\nH:mm:ss",
                MajorGridlineStyle = LineStyle.Solid,
                IntervalType = DateTimeIntervalType.Minutes
            });

            // The binary axis has a fixed range of -0.1..1.1, so 0/1 steps sit just inside the
            // edges. Zoom and pan are disabled so that range holds.
            MyModel.Axes.Add(new LinearAxis
            {
                Position = AxisPosition.Left,
                Title = "",
                Key = BinaryAxisKey,
                Minimum = -0.1,
                Maximum = 1.1,
                MajorStep = 1.0,
                IsAxisVisible = false,
                MajorGridlineStyle = LineStyle.None,
                IsZoomEnabled = false,
                IsPanEnabled = false
            });
        }

        private void SetupAxisOptions()
        {
            int maxIndex = NUMBER_OF_AXES_PER_SIDE;

            // NUMBER_OF_AXES_PER_SIDE axes per side are created up front with a 0..0 range.
            // UpdateAxesLayout then shows or collapses them instead of adding or removing axes.
            for (int i = 1; i <= maxIndex; i++)
            {
                string leftKey = YAxisHelper.GetAxisKey(isLeft: true, index: i);
                MyModel.Axes.Add(new LinearAxis
                {
                    Position = AxisPosition.Left,
                    Title = YAxisHelper.GetAxisTitle(isLeft: true, index: i),
                    Key = leftKey,
                    MajorGridlineStyle = LineStyle.Dot,
                    TitleFontSize = 13,
                    AxisTitleDistance = 25,
                    Minimum = 0,
                    Maximum = 0
                });

                string rightKey = YAxisHelper.GetAxisKey(isLeft: false, index: i);
                MyModel.Axes.Add(new LinearAxis
                {
                    Position = AxisPosition.Right,
                    Title = YAxisHelper.GetAxisTitle(isLeft: false, index: i),
                    Key = rightKey,
                    MajorGridlineStyle = LineStyle.Dot,
                    TitleFontSize = 13,
                    AxisTitleDistance = 25,
                    Minimum = 0,
                    Maximum = 0
                });

                AxisOptions.Add(new AxisOption
                {
                    AxisIndex = i,
                    DisplayTitle = YAxisHelper.GetDisplayTitleFromKey(leftKey)
                });
            }
        }

        private void LoadDataTable(DataTable dataTable)
        {
            LoadMultipleDataTables(new List<DataTable> { dataTable }, "Data z DataTable - Dynamické osy Y", X_AXIS_COLUMN_INDEX_SINGLE);
        }

        /// <summary>
        /// Vypočítá Y-hodnoty a přidá sérii do modelu.
        /// </summary>
        private void AppendPlotSeries(
            List<List<double>> columnData,
            string[] headers,
            Type[] columnTypes,
            int xIndex,
            ref int seriesIndex,
            List<LineSeries> plotSeriesInOrder,
            string tableNamePrefix = "")
        {
            // Without any parsed X values nothing can be plotted, so no series is created.
            if (xIndex >= headers.Length || xIndex >= columnData.Count || !columnData[xIndex].Any())
            {
                return;
            }

            List<double> yAxisData = columnData[xIndex];

            for (int j = 0; j < columnData.Count; j++)
            {
                if (j == xIndex || headers[j].Equals("ID", StringComparison.OrdinalIgnoreCase) || headers[j].Equals("DST", StringComparison.OrdinalIgnoreCase)) continue;

                List<double> currentYData = columnData[j];
                if (currentYData.Count == 0) continue;

                OxyColor lineColor = CustomColors[seriesIndex % CustomColors.Length];
                LineSeries newSeries;
                string assignedYAxisKey = DefaultAxisKey;

                string seriesTitle = string.IsNullOrEmpty(tableNamePrefix)
                    ? headers[j]
                    : tableNamePrefix + " " + headers[j];

                // Zjištění, zda se jedná o binární sérii
                bool isBinarySeries = (columnTypes.Length > j && columnTypes[j] == typeof(bool)) ||
                                     !currentYData.Any(d => d != 0.0 && d != 1.0);

                if (isBinarySeries)
                {
                    newSeries = new StairStepSeries
                    {
                        Title = seriesTitle,
                        Color = lineColor,
                        MarkerType = MarkerType.None,
                        LineStyle = LineStyle.Solid
                    };
                }
                else
                {
                    newSeries = new LineSeries
                    {
                        Title = seriesTitle,
                        Color = lineColor
                    };
                }

                newSeries.XAxisKey = "XAxis";
                newSeries.YAxisKey = assignedYAxisKey;
                newSeries.IsVisible = true;

                // Points pair by list position and stop at the shorter list. Rows skipped for bad
                // values therefore shift the values that follow onto earlier times.
                for (int i = 0; i < yAxisData.Count; i++)
                {
                    if (i < yAxisData.Count && i < currentYData.Count)
                    {
                        double x = yAxisData[i];
                        double y = currentYData[i];
                        newSeries.Points.Add(new DataPoint(x, y));
                    }
                }

                // The colour index advances only for series that received points.
                if (newSeries.Points.Count > 0)
                {
                    plotSeriesInOrder.Add(newSeries);
                    seriesIndex++;
                }
            }
        }


        private void FinalizePlotGeneration(List<LineSeries> plotSeriesInOrder, string title)
        {
            // The "no series" message appears only when nothing exists at all. In dynamic mode
            // with existing series an empty batch still refreshes the layout.
            if (!plotSeriesInOrder.Any() && !SeriesCollection.Any())
            {
                MyModel.Title = "Načítání dokončeno, ale nebyly nalezeny žádné platné datové série k zobrazení.";
                MyModel.InvalidatePlot(false);
                return;
            }

            List<SeriesModel> newSeriesModels = new List<SeriesModel>();
            foreach (var series in plotSeriesInOrder)
            {
                // A series object already in the model is not added twice. This keeps the model
                // and SeriesCollection aligned.
                if (!MyModel.Series.Contains(series))
                {
                    MyModel.Series.Add(series);

                    var newModel = new SeriesModel
                    {
                        Series = series,
                        IsVisible = true,
                        YAxisIndex = YAxisHelper.GetAxisIndexFromKey(series.YAxisKey)
                    };
                    newModel.PropertyChanged += SeriesModel_PropertyChanged;
                    newSeriesModels.Add(newModel);
                }
            }

            foreach (var model in newSeriesModels)
            {
                SeriesCollection.Add(model);
            }

            // New series start on the default axis. This step spreads visible series across
            // consecutive axes, one per series.
            RefreshAxesLayout();

            MyModel.Title = title;
            MyModel.InvalidatePlot(false);

            // Upozornění UI na aktualizaci barev a režimu
            foreach (var seriesModel in SeriesCollection)
            {
                seriesModel.OnPropertyChanged(nameof(SeriesModel.SeriesWpfColor));
                seriesModel.OnPropertyChanged(nameof(SeriesModel.DisplayTitleWithAxis));
                seriesModel.OnPropertyChanged(nameof(SeriesModel.IsRightAxis));
            }
        }

        private void LoadCsvData(string filePath)
        {
            if (!File.Exists(filePath))
            {
                MyModel.Title = "Chyba: Soubor nenalezen na cestě: " + filePath;
                return;
            }

            int xAxisColumnIndex = X_AXIS_COLUMN_INDEX_SINGLE;
            MyModel.Title = "Načítání CSV: " + Path.GetFileName(filePath) + "...";

            MyModel.Axes.Clear();
            MyModel.Series.Clear();
            SeriesCollection.Clear();
            AxisOptions.Clear();
            VisibleAxisLabels.Clear();
            _isStackedMode = true;

            SetupInitialAxes();
            SetupAxisOptions();

            try
            {
                string[] lines = File.ReadAllLines(filePath);
                if (lines.Length < 2)
                {
                    MyModel.Title = "Chyba: CSV soubor neobsahuje dostatek dat.";
                    return;
                }

                char separator = ';';
                // Empty header cells are removed, but data cells are not. A blank header column
                // therefore shifts the headers against the values.
                string[] headers = lines.First().Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries);
                if (xAxisColumnIndex >= headers.Length)
                {
                    MyModel.Title = string.Format("Chyba: Index {0} je mimo rozsah ({1} sloupců).", xAxisColumnIndex, headers.Length);
                    return;
                }

                // CSV columns are typed double. Binary detection for them relies only on all
                // values being 0 or 1.
                Type[] columnTypes = headers.Select((h, i) => i == xAxisColumnIndex ? typeof(DateTime) : typeof(double)).ToArray();
                List<List<double>> columnData = new List<List<double>>();
                for (int i = 0; i < headers.Length; i++)
                {
                    columnData.Add(new List<double>());
                }

                foreach (string line in lines.Skip(1))
                {
                    if (string.IsNullOrWhiteSpace(line)) continue;
                    string[] values = line.Split(new[] { separator }, StringSplitOptions.None);
                    for (int i = 0; i < values.Length; i++)
                    {
                        // Extra data cells beyond the header count are ignored.
                        if (i >= headers.Length) break;
                        string valueStr = values[i].Trim();

                        if (i == xAxisColumnIndex)
                        {
                            if (DateTime.TryParseExact(valueStr, "dd.MM.yyyy H:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dt))
                            {
                                columnData[i].Add(DateTimeAxis.ToDouble(dt));
                            }
                        }
                        else
                        {
                            if (double.TryParse(valueStr.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out double doubleValue))
                            {
                                columnData[i].Add(doubleValue);
                            }
                        }
                    }
                }

                List<LineSeries> plotSeriesInOrder = new List<LineSeries>();
                int seriesIndex = 1;
                AppendPlotSeries(columnData, headers, columnTypes, xAxisColumnIndex, ref seriesIndex, plotSeriesInOrder, string.Empty);

                string title = string.Format("Data z CSV - Dynamické osy Y (Max. {0} Left + {1} Right) - {2}", NUMBER_OF_AXES_PER_SIDE, NUMBER_OF_AXES_PER_SIDE, Path.GetFileName(filePath));
                FinalizePlotGeneration(plotSeriesInOrder, title);
            }
            catch (Exception ex)
            {
                MyModel.Title = "Kritická chyba při zpracování: " + ex.Message;
            }
        }

        private string GetCombinedAxisTitle(string axisKey)
        {
            if (axisKey == BinaryAxisKey) return "";
            var visibleSeries = SeriesCollection
                .Where(s => s.IsVisible && ((s.Series as LineSeries)?.YAxisKey == axisKey || (s.Series as StairStepSeries)?.YAxisKey == axisKey))
                .ToList();
            return visibleSeries.Any() ? visibleSeries.First().Title : YAxisHelper.GetDisplayTitleFromKey(axisKey);
        }

        private OxyColor GetSeriesColor(string axisKey)
        {
            var series = SeriesCollection.FirstOrDefault(s => s.IsVisible &&
                ((s.Series as LineSeries)?.YAxisKey == axisKey || (s.Series as StairStepSeries)?.YAxisKey == axisKey))
                ?.Series as LineSeries;

            return series?.Color ?? (SeriesCollection.FirstOrDefault(s => s.IsVisible &&
                ((s.Series as StairStepSeries)?.YAxisKey == axisKey))?.Series as StairStepSeries)?.Color ?? OxyColors.Black;
        }

        public void UpdateAxesLayout()
        {
            // Series on the binary axis and series without a key never claim a stacked section.
            List<string> uniqueVisibleKeys = SeriesCollection
                .Where(s => s.IsVisible)
                .Select(s => (s.Series as LineSeries)?.YAxisKey ?? (s.Series as StairStepSeries)?.YAxisKey)
                .Where(k => k != BinaryAxisKey && k != null)
                .Distinct()
                .ToList();

            int totalSectionsNeeded = 0;
            foreach (string key in uniqueVisibleKeys)
            {
                int axisIndex = 0;
                // A key without the "YAxisLeft" prefix is treated as a right key. Keys whose
                // suffix fails to parse are ignored for the section count.
                string prefix = key.StartsWith("YAxisLeft") ? "YAxisLeft" : "YAxisRight";
                if (int.TryParse(key.Substring(prefix.Length), out axisIndex))
                {
                    totalSectionsNeeded = Math.Max(totalSectionsNeeded, axisIndex);
                }
            }

            // This is the largest visible axis index, not the count of visible axes, with a
            // minimum of 1. Gaps (for example Left1 and Left4 only) leave empty sections until
            // RefreshAxesLayout renumbers the axes.
            int totalSections = totalSectionsNeeded > 0 ? totalSectionsNeeded : 1;

            int leftVisibleCount = uniqueVisibleKeys.Count(k => k.StartsWith("YAxisLeft"));
            bool rightVisibleCount = uniqueVisibleKeys.Any(k => k.StartsWith("YAxisRight"));

            // WPF overlay labels are used only when nothing is on the right side and more than
            // MAX_DEFAULT_LABELS left axes are visible. In that case the in-plot titles would
            // crowd each other.
            UseWpfLabels = !rightVisibleCount && leftVisibleCount > MAX_DEFAULT_LABELS;

            var xAxis = MyModel.Axes.FirstOrDefault(a => a.Key == BinaryAxisKey);
            if (xAxis != null) { xAxis.IsAxisVisible = false; xAxis.Title = ""; }

            VisibleAxisLabels.Clear();
            ProcessSideAxes(isLeft: true, totalSections, uniqueVisibleKeys, UseWpfLabels);
            ProcessSideAxes(isLeft: false, totalSections, uniqueVisibleKeys, UseWpfLabels);

            if (UseWpfLabels)
            {
                // Labels are sorted from top to bottom by axis position, so the overlay lists them
                // in the same order as the stacked axes.
                var tempLabels = VisibleAxisLabels.OrderByDescending(l => l.StartPosition).ToList();
                VisibleAxisLabels.Clear();
                foreach (var label in tempLabels) VisibleAxisLabels.Add(label);
            }

            OnPropertyChanged(nameof(VisibleAxisLabels));
        }

        private void ProcessSideAxes(bool isLeft, int totalSections, List<string> visibleKeys, bool useWpfLabels)
        {
            var position = isLeft ? AxisPosition.Left : AxisPosition.Right;
            var sideAxes = MyModel.Axes.Where(a => a.Position == position).Cast<LinearAxis>().ToList();
            double unitHeight = totalSections > 0 ? 1.0 / totalSections : 1.0;

            var keysForSide = visibleKeys.Where(k => (isLeft && k.StartsWith("YAxisLeft")) || (!isLeft && k.StartsWith("YAxisRight"))).ToList();

            var keyToIndexMap = keysForSide
                .Select(k => { int index = 0; string prefix = isLeft ? "YAxisLeft" : "YAxisRight"; if (int.TryParse(k.Substring(prefix.Length), out index)) return new { Key = k, Index = index }; return null; })
                .Where(x => x != null).ToDictionary(x => x.Key, x => x.Index);

            foreach (var axis in sideAxes)
            {
                int axisModelIndex = 0;
                string prefix = isLeft ? "YAxisLeft" : "YAxisRight";
                if (!axis.Key.StartsWith(prefix) || !int.TryParse(axis.Key.Substring(prefix.Length), out axisModelIndex)) continue;

                bool isVisibleSeriesKey = keysForSide.Contains(axis.Key);

                // Axes whose index is beyond the highest visible index are collapsed to zero
                // height, so unused axes take no vertical space.
                if (axisModelIndex > totalSections)
                {
                    axis.IsAxisVisible = false; axis.MajorGridlineStyle = LineStyle.None; axis.Minimum = 0; axis.Maximum = 0; axis.StartPosition = 0; axis.EndPosition = 0;
                }
                else if (_isStackedMode && isVisibleSeriesKey)
                {
                    // Only keys that parsed to an index are in this map, but the branch is entered
                    // only for keys whose index already parsed in the loop above, so the lookup
                    // cannot miss.
                    int currentRank = keyToIndexMap[axis.Key];
                    // Stacking is inverted so index 1 sits at the top. For example, with 3
                    // sections and unit height 1/3, index 1 gets StartPosition 2/3 to EndPosition
                    // 1, and index 3 gets 0 to 1/3.
                    int stackedIndex = totalSections - currentRank;

                    axis.StartPosition = (stackedIndex * unitHeight);
                    axis.EndPosition = ((stackedIndex + 1) * unitHeight);

                    if (useWpfLabels)
                    {
                        axis.Title = "";
                        axis.TitleColor = OxyColors.Automatic;
                        VisibleAxisLabels.Add(new AxisLabelModel { Title = GetCombinedAxisTitle(axis.Key), Color = GetSeriesColor(axis.Key), StartPosition = axis.StartPosition + (unitHeight * 0.8), IsBinary = false });
                    }
                    else
                    {
                        axis.Title = GetCombinedAxisTitle(axis.Key); axis.TitleColor = GetSeriesColor(axis.Key);
                    }

                    axis.IsAxisVisible = true;
                    // A 0..0 range marks an axis as parked. Switching it to NaN restores automatic
                    // scaling when the axis becomes visible again.
                    if (axis.Minimum == 0 && axis.Maximum == 0) { axis.Minimum = double.NaN; axis.Maximum = double.NaN; }
                }
                else
                {
                    // Visible axes that hold no visible series on this side are also collapsed to
                    // zero height. Min and max are set to 0 so that a later activation recognises
                    // the parked state.
                    axis.IsAxisVisible = false; axis.MajorGridlineStyle = LineStyle.None; axis.Minimum = 0; axis.Maximum = 0; axis.StartPosition = 0; axis.EndPosition = 0;
                    axis.Title = useWpfLabels ? "" : YAxisHelper.GetDisplayTitleFromKey(axis.Key);
                    axis.TitleColor = OxyColors.Automatic;
                }
            }
        }
    }
}
