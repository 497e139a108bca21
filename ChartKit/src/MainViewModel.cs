/*
 * Turns one or more DataTables, or a semicolon-separated text file, into an OxyPlot model. The
 * model has a shared date-time X axis and up to 50 left and 50 right Y axes, stacked so each
 * visible axis gets its own horizontal band. Loading converts every column to doubles,
 * AppendPlotSeries builds a line or stair-step series per column, and FinalizePlotGeneration wraps
 * each series in a SeriesModel whose property changes re-run UpdateAxesLayout. RefreshAxesLayout
 * renumbers visible series onto consecutive axes, and ProcessSideAxes gives each axis its band and
 * title, or WPF overlay labels when many left axes are shown. In dynamic mode RefreshNewTable
 * appends one row per call, scrolling the X window when oscilloscope mode is on, and MyModel.Title
 * serves as the status line for every action and error.
 */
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
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace ChartKit
{
    // =========================================================================
    // MAIN VIEW MODEL
    // =========================================================================
    public class MainViewModel : INotifyPropertyChanged
    {
        #region Konstanty a helpery

        // Index sloupce s časem: 1 pro CSV a jednu DataTable, 0 pro více DataTable a dynamický režim
        private const int X_AXIS_COLUMN_INDEX_SINGLE = 1;
        private const int X_AXIS_COLUMN_INDEX_MULTI = 0;

        /// <summary>
        /// Key of the first left axis that SetupAxisOptions creates, since both build keys through
        /// YAxisHelper.GetAxisKey(true, i). New series, hidden series and ResetYAxes all fall back
        /// to this axis.
        /// </summary>
        private readonly string DefaultAxisKey = YAxisHelper.GetAxisKey(true, 1);
        /// <summary>
        /// Key of the hidden 0/1 axis added by SetupInitialAxes. No series in this class is
        /// assigned to it, and UpdateAxesLayout leaves it out of the stacking and keeps it
        /// invisible.
        /// </summary>
        public const string BinaryAxisKey = "BinaryAxis";
        /// <summary>
        /// SetupAxisOptions creates this many axes per side up front, so after any load the model
        /// holds 100 Y axes plus the X and binary axes, and every series must sit on one of them.
        /// </summary>
        private const int NUMBER_OF_AXES_PER_SIDE = 50;
        /// <summary>
        /// UpdateAxesLayout switches to the WPF label overlay once the visible left axes exceed
        /// this count and no right axis is in use. With 6 left axes and none on the right the
        /// overlay is used; with 5 it is not.
        /// </summary>
        private const int MAX_DEFAULT_LABELS = 5; // Nastaveno na 5 pro Osy Y

        /// <summary>
        /// Colours are picked as CustomColors[seriesIndex % Length], and the counter starts at 1 on
        /// a fresh load. The table has 50 entries, so the first series gets Red, the second Green,
        /// and Blue only comes up when the counter reaches 50 and wraps to 0.
        /// </summary>
        private static readonly OxyColor[] CustomColors = new OxyColor[]
        {
            OxyColors.Blue, OxyColors.Red, OxyColors.Green, OxyColors.DarkOrange, OxyColors.Purple, OxyColors.Brown,
            OxyColors.DarkCyan, OxyColors.HotPink, OxyColors.Black, OxyColors.Magenta, OxyColors.Teal, OxyColors.LimeGreen,
            OxyColors.Maroon, OxyColors.Navy, OxyColors.Olive, OxyColors.Gray, OxyColors.DarkGoldenrod, OxyColors.DarkGreen,
            OxyColors.DarkRed, OxyColors.DarkViolet, OxyColors.YellowGreen, OxyColors.Indigo, OxyColors.LightCoral,
            OxyColors.MediumBlue, OxyColors.OrangeRed, OxyColors.ForestGreen, OxyColors.DarkSlateBlue, OxyColors.Firebrick,
            OxyColors.SaddleBrown, OxyColors.Salmon, OxyColors.Chocolate, OxyColors.CornflowerBlue, OxyColors.Crimson,
            OxyColors.DarkMagenta, OxyColors.DarkOliveGreen, OxyColors.DeepSkyBlue, OxyColors.Goldenrod, OxyColors.IndianRed,
            OxyColors.LightSeaGreen, OxyColors.MidnightBlue, OxyColors.Peru, OxyColors.RosyBrown, OxyColors.SeaGreen,
            OxyColors.SlateBlue, OxyColors.DarkSlateGray, OxyColors.DeepPink, OxyColors.DimGray, OxyColors.DodgerBlue,
            OxyColors.Firebrick, OxyColors.Fuchsia
        };

        #endregion

        // Command Properties (MUST be public for XAML binding)
        public ICommand CheckAllCommand { get; private set; }
        public ICommand UncheckAllCommand { get; private set; }
        public ICommand ResetZoomCommand { get; private set; }
        public ICommand ResetYAxesCommand { get; private set; }
        public ICommand ExportPngCommand { get; private set; }
        public ICommand ToggleLegendCommand { get; private set; }
        public ICommand HelpCommand { get; private set; }
        public ICommand ToggleStackedAxesCommand { get; private set; }
        public ICommand LoadCsvCommand { get; private set; }

        /// <summary>
        /// Gates the stacked branch of ProcessSideAxes. Every assignment in this class sets it to
        /// true, so a visible axis always gets a band of its own.
        /// </summary>
        private bool _isStackedMode = true;
        private bool _useWpfLabels = false; // Příznak pro WPF overlay popisků

        /// <summary>
        /// Backing field for IsOscilloscopeMode. RefreshNewTable reads the property after appending
        /// points to decide whether to call ShiftXAxisOnRefresh.
        /// </summary>
        private bool _isOscilloscopeMode = false;

        /// <summary>
        /// Reports the X axis's current ActualMinimum. The stored _userSetMinimumX is returned only
        /// while the model has no axis keyed XAxis, for example before any data is loaded, since
        /// the parameterless constructor adds no axes.
        /// </summary>
        public double UserSetMinimumX
        {
            get
            {
                OxyPlot.Axes.Axis xAxis = MyModel.Axes.FirstOrDefault(a => a.Key == "XAxis");
                // Pokud osa neexistuje, vrátíme poslední uživatelem nastavenou hodnotu
                return (xAxis?.ActualMinimum) ?? _userSetMinimumX;
            }
        }
        /// <summary>
        /// Same as UserSetMinimumX for the right edge. ShiftXAxisOnRefresh keeps the stored value
        /// in step with each scroll.
        /// </summary>
        public double UserSetMaximumX
        {
            get
            {
                OxyPlot.Axes.Axis xAxis = MyModel.Axes.FirstOrDefault(a => a.Key == "XAxis");
                return (xAxis?.ActualMaximum) ?? _userSetMaximumX;
            }
        }

        /// <summary>
        /// Set by UpdateAxesLayout on every layout pass. The change notification lets the view swap
        /// between OxyPlot axis titles and the VisibleAxisLabels overlay.
        /// </summary>
        public bool UseWpfLabels
        {
            get => _useWpfLabels;
            set
            {
                if (_useWpfLabels != value)
                {
                    _useWpfLabels = value;
                    OnPropertyChanged(nameof(UseWpfLabels));
                }
            }
        }


        #region Properties


        private bool _isAllChecked = true;
        /// <summary>
        /// Setting a new value pushes it to every series through SetVisibility. Because the setter
        /// ignores an unchanged value, CheckAllCommand does nothing while the flag is already true,
        /// even if some series were hidden one by one.
        /// </summary>
        public bool IsAllChecked
        {
            get => _isAllChecked;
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

        private bool _isLegendVisible = false;
        /// <summary>
        /// Mirrors MyModel.IsLegendVisible. The model is created with this field's initial false,
        /// and ToggleLegendCommand flips it.
        /// </summary>
        public bool IsLegendVisible
        {
            get => _isLegendVisible;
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

        // Udržuje flag pro Mode Oscilloscope
        public bool IsOscilloscopeMode
        {
            get => _isOscilloscopeMode;
            set
            {
                if (_isOscilloscopeMode != value)
                {
                    _isOscilloscopeMode = value;
                    OnPropertyChanged(nameof(IsOscilloscopeMode));

                    // Switching on resets all axes first, so scrolling in ShiftXAxisOnRefresh
                    // starts from the automatic full range rather than from a manual zoom.
                    // Switching off only changes the title, and the axis keeps whatever window it
                    // had.
                    if (_isOscilloscopeMode)
                    {
                        // Při zapnutí režimu oscilloskopu se resetuje zoom
                        ResetZoomInternal();
                        MyModel.Title = "Režim OSCILOSKOP ZAPNUT. Automatické posouvání aktivní.";
                    }
                    else
                    {
                        // Po vypnutí se při dalším volání RefreshNewTable
                        // již nebude docházet k posuvu osy X.

                        MyModel.Title = "Režim OSCILOSKOP VYPNUT. Manuální zoom aktivní.";
                    }

                    // Redraws with a data update so the new title and any reset range appear at
                    // once.
                    MyModel.InvalidatePlot(true);
                }
            }
        }

        #endregion

        // =============================================================================
        // POMOCNÉ TŘÍDY PRO BINDINGS
        // =============================================================================

        public Array ExportFormats { get; } = Enum.GetValues(typeof(ExportFormat));

        /// <summary>
        /// Constructor pro jednu DataTable.
        /// </summary>
        public MainViewModel(DataTable dataTable)
            : this()
        {
            // Runs after the parameterless constructor, which creates MyModel, the collections and
            // the commands that LoadData writes into. A call with exactly one DataTable binds to
            // this overload rather than the three-table one, because C# prefers the candidate
            // without omitted optional arguments; time is then read from column 1.
            _currentXAxisColumnIndex = X_AXIS_COLUMN_INDEX_SINGLE;
            _isDynamicUpdateMode = false;
            LoadData(dataTable);
        }

        /// <summary>
        /// Constructor pro DataTables v režimu WPF s bindingem.
        /// </summary>
        public MainViewModel(DataTable dataTable1, DataTable dataTable2 = null, DataTable dataTable3 = null)
            : this()
        {
            // Tables built here take time from column 0. Null arguments are dropped; when all
            // three are null nothing loads and the model keeps the title set by the parameterless
            // constructor.
            _currentXAxisColumnIndex = X_AXIS_COLUMN_INDEX_MULTI;
            _isDynamicUpdateMode = false;

            List<DataTable> tables = new List<DataTable>();
            if (dataTable1 != null) tables.Add(dataTable1);
            if (dataTable2 != null) tables.Add(dataTable2);
            if (dataTable3 != null) tables.Add(dataTable3);

            if (tables.Any())
            {
                LoadData(tables);
            }
        }

        // Pomocné proměnné pro dynamiku
        private double _userSetMinimumX = double.NaN;
        /// <summary>
        /// _userSetMinimumX and _userSetMaximumX hold the last X window chosen in code, in
        /// DateTimeAxis day units, with NaN meaning none yet. They back the UserSet properties when
        /// no X axis exists, and they stand in for an invalid axis range in ShiftXAxisOnRefresh.
        /// </summary>
        private double _userSetMaximumX = double.NaN;
        /// <summary>
        /// Time of the first point in dynamic mode. RefreshNewTable only checks whether it is NaN,
        /// so the initial five-minute window is set up once.
        /// </summary>
        private double _initialXValue = double.NaN;
        private int _currentXAxisColumnIndex = X_AXIS_COLUMN_INDEX_SINGLE;
        /// <summary>
        /// When true, LoadData refuses single DataTables, LoadMultipleDataTables appends instead of
        /// clearing once series exist, and RefreshNewTable accepts rows. Loading a CSV or a list of
        /// tables turns it back off.
        /// </summary>
        private bool _isDynamicUpdateMode = false;
        /// <summary>
        /// Maps column name to DataType for the dynamic source table, recorded once by the dynamic
        /// constructor. Names missing here are treated as double in RefreshNewTable.
        /// </summary>
        private Dictionary<string, Type> _columnTypes = new Dictionary<string, Type>();

        /// <summary>
        /// Constructor pro DynamicUpdateModel.
        /// </summary>
        public MainViewModel(DataTable initialDataTable, bool isDynamicUpdate)
            : this()
        {
            if (isDynamicUpdate && initialDataTable != null)
            {
                _currentXAxisColumnIndex = X_AXIS_COLUMN_INDEX_MULTI;
                _isDynamicUpdateMode = true;

                // Runs while _isDynamicUpdateMode is already true and SeriesCollection is empty,
                // so the model is cleared, the axes are built and series titles get no table
                // prefix. RefreshNewTable depends on titles equal to column names to find its
                // columns.
                LoadMultipleDataTables(new List<DataTable> { initialDataTable }, "Data z DataTable - Dynamická aktualizace", _currentXAxisColumnIndex);

                // Uložíme typy sloupců pro pozdější konverzi při RefreshNewTable
                if (initialDataTable.Columns.Count > 0)
                {
                    _columnTypes.Clear();
                    foreach (DataColumn col in initialDataTable.Columns)
                    {
                        // DataColumnCollection rejects duplicate names, so Add cannot collide
                        // after Clear. RefreshNewTable looks up these types by series title to
                        // choose between the 0/1 and the continuous conversion.
                        _columnTypes.Add(col.ColumnName, col.DataType);
                    }
                }

                if (initialDataTable.Rows.Count > 0 && initialDataTable.Columns.Count > _currentXAxisColumnIndex)
                {
                    // Only a real DateTime in the first row seeds _initialXValue. When the time is
                    // text it stays NaN, and the first RefreshNewTable sets the starting window
                    // instead.
                    object xValue = initialDataTable.Rows[0][_currentXAxisColumnIndex];
                    if (xValue is DateTime initialDateTime)
                    {
                        _initialXValue = DateTimeAxis.ToDouble(initialDateTime);
                    }
                }
            }
            else if (initialDataTable != null)
            {
                // With isDynamicUpdate false this behaves like the single-table constructor. A
                // null table loads nothing with either flag.
                _currentXAxisColumnIndex = X_AXIS_COLUMN_INDEX_SINGLE;
                _isDynamicUpdateMode = false;
                LoadData(initialDataTable);
            }
        }

        // =============================================================================
        // KONSTRUKTORY A SPECIFIKACE
        // =============================================================================

        /// <summary>
        /// Basic constructor, initializes collections and sets up commands.
        /// </summary>
        public MainViewModel()
        {
            // Initialize model with dynamic axis count in title
            MyModel = new PlotModel
            {
                Title = $"Dynamické osy Y (Max. {NUMBER_OF_AXES_PER_SIDE} Left + {NUMBER_OF_AXES_PER_SIDE} Right)",
                IsLegendVisible = _isLegendVisible, // Initial state
                LegendItemOrder = LegendItemOrder.Normal
            };

            // These collections must exist before any loading, because LoadMultipleDataTables and
            // LoadCsvData clear and fill them.
            SeriesCollection = new ObservableCollection<SeriesModel>();
            AxisOptions = new ObservableCollection<AxisOption>(); // Initialize AxisOptions
            VisibleAxisLabels = new ObservableCollection<AxisLabelModel>(); // Overlay labels

            // Initialize commands
            CheckAllCommand = new RelayCommand(p => { IsAllChecked = true; });
            UncheckAllCommand = new RelayCommand(p => { IsAllChecked = false; });
            ResetZoomCommand = new RelayCommand(p => ResetZoom());
            LoadCsvCommand = new RelayCommand(p => ExecuteLoadCsv());
            ResetYAxesCommand = new RelayCommand(p => ResetYAxes());
            ExportPngCommand = new RelayCommand(p => ExportPlotToPng());
            ToggleLegendCommand = new RelayCommand(p => { IsLegendVisible = !IsLegendVisible; });
            HelpCommand = new RelayCommand(p => ShowHelpMessage());
            // Runs the same renumbering that follows every load. Despite the command name, it does
            // not switch stacking on or off.
            ToggleStackedAxesCommand = new RelayCommand(p => RefreshAxesLayout());
        }

        // =============================================================================
        // PROPERTIES
        // =============================================================================
        public PlotModel MyModel { get; private set; }
        /// <summary>
        /// Each SeriesModel wraps one series in MyModel.Series, and FinalizePlotGeneration adds
        /// both in the same order. That order decides axis numbering in RefreshAxesLayout.
        /// </summary>
        public ObservableCollection<SeriesModel> SeriesCollection { get; set; }
        public ObservableCollection<AxisOption> AxisOptions { get; set; }
        public ObservableCollection<AxisLabelModel> VisibleAxisLabels { get; set; }

        // =============================================================================
        // CORE LOGIC METHODS
        // =============================================================================

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Handles changes in SeriesModel properties (e.g., when user toggles visibility or changes axis).
        /// </summary>
        private void SeriesModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Pokud se změní viditelnost nebo YAxisKey, aktualizujeme layout
            // Osa X se nemění nikdy, takže je vyloučena
            if (e.PropertyName == "IsVisible" || e.PropertyName == "YAxisKey" || e.PropertyName == "IsRightAxis" || e.PropertyName == "YAxisIndex")
            {
                // Any of these four changes can move a series to another axis or hide one, so the
                // whole stack is recomputed. The axis keys themselves are not renumbered here;
                // that happens only in RefreshAxesLayout.
                UpdateAxesLayout();
                MyModel.InvalidatePlot(true);
            }
        }


        #region Command Actions

        /// <summary>
        /// A file chosen here goes through LoadData(string), which also leaves dynamic mode, so
        /// rows passed to RefreshNewTable afterwards are rejected.
        /// </summary>
        private void ExecuteLoadCsv()
        {
            // OpenFileDialog je WPF specifický
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Filter = "CSV soubory (*.csv)|*.csv|Všechny soubory (*.*)|*.*",
                Title = "Vyberte CSV soubor"
            };

            // ShowDialog returns a nullable bool. Only an explicit true counts as a chosen file,
            // so closing the dialog is treated like cancel.
            if (openFileDialog.ShowDialog() == true)
            {
                LoadData(openFileDialog.FileName);
            }
            else
            {
                MyModel.Title = "Načítání CSV zrušeno uživatelem.";
                MyModel.InvalidatePlot(false);
            }
        }

        private void ShowHelpMessage()
        {
            string helpMessage =
"VŠE/NIC - zašktrne/odškrtne všechny veličiny\r\n" +
"PNG - exportuje pouze graf do PNG\r\n" +
"LEGENDA - zobrazí/schová\r\n" +
"RESET ZOOM - nastaví na výchozí zoom\r\n" +
"RESET OS Y - nastaví všechny série na výchozí osu Osa 1 (levá).\r\n" +
"REFRESH - Seřadí a přečísluje viditelné osy, aby šly hned za sebou (např. Left1, Left2, Left3). Všechny série (Line i StairStep) se stohují (zobrazí nad sebou).\r\n" +
"LOAD CSV - Otevře dialog pro výběr a načtení CSV souboru.\r\n" +
"\r\n" +
"Myš:\r\n" +
"Kolečko myši držet + táhnout = vybere oblast grafu pro ZOOM\r\n" +
"Kolečko myši nahoru/dolů = na osách mění rozsahy\r\n" +
"Double klik kolečkem = reset zoom\r\n" +
"Levý klik na čáru v grafu zobrazí popisek s názvem veličiny a její hodnotu s časem. ";

            // The message box is modal and blocks until closed; the status title is set
            // afterwards.
            MessageBox.Show(helpMessage, "Nápověda", MessageBoxButton.OK, MessageBoxImage.Information);

            MyModel.Title = "Zobrazena nápověda.";
            MyModel.InvalidatePlot(false);
        }

        /// <summary>
        /// Schematické uspořádání os: Cílem je zajistit, aby všechny viditelné Osy Y (Left i Right)
        /// byly zhuštěny, pevně seřazeny za sebou a aby se série renderovaly na správné ose.
        /// </summary>
        private void RefreshAxesLayout()
        {
            // 1. RESET POZICÍ A PŘIŘAZENÍ DO DEFAULTNÍ OSY (pro neviditelné série/osy)
            foreach (var seriesModel in SeriesCollection.Where(s => !s.IsVisible))
            {
                // Neviditelné série se jednoduše vrací na výchozí osu
                seriesModel.YAxisKey = DefaultAxisKey;
            }

            // 2. PŘIŘAZENÍ A RE-ALOKACE VIDITELNÝCH OS (Zhuštění)
            // Začínáme zcela od začátku (Left 1 a Right 1)
            int nextLeftAxisIndex = 1;
            // Numbers are handed out in SeriesCollection order. With three visible left series and
            // one right series, the keys become left 1, 2, 3 and right 1, so every visible series
            // gets an axis of its own.
            int nextRightAxisIndex = 1;

            // Hidden series were parked on the default axis just above. Because UpdateAxesLayout
            // ignores hidden series, that key matters only once they are shown again, when they
            // share left axis 1 until the next renumbering.
            foreach (var seriesModel in SeriesCollection.Where(s => s.IsVisible))
            {
                // IsRightAxis is read before the key is rewritten, and the new key is built for
                // the same side, so a series keeps its side here.
                bool isRight = seriesModel.IsRightAxis;

                // Přidělí novou, sevřenou sekvenci indexů
                int newIndex = isRight ? nextRightAxisIndex : nextLeftAxisIndex;

                // Zápis do Modelu: Nastaví se YAxisKey, což je zdroj pro OxyPlot a Automatické Binding.
                seriesModel.YAxisKey = YAxisHelper.GetAxisKey(!isRight, newIndex);

                // Inkrementuje šablonu pro další čísla
                if (!isRight)
                {
                    nextLeftAxisIndex++;
                }
                else
                {
                    nextRightAxisIndex++;
                }
            }

            // 3. AKTUALIZACE VIZUÁLNÍHO VÝKONU A REDRAW
            // UpdateAxesLayout() nastaví IsAxisVisible a pozice os (StartPosition, EndPosition)
            UpdateAxesLayout();

            // UpdateAxesLayout has just run with the final keys; the data update makes series bind
            // to their new axes on the redraw.
            MyModel.InvalidatePlot(true);
            // The counters stand one past the last number used, hence the minus one. With no
            // visible right series the title reads Right 1-0.
            MyModel.Title = $"Režim os: Seřazeno (Left 1-{nextLeftAxisIndex - 1}, Right 1-{nextRightAxisIndex - 1}) - Refresh dokončen.";
        }

        /// <summary>
        /// Renders MyModel through OxyPlot.Wpf's PngExporter at a fixed 1200 by 800 pixels after
        /// the user picks a path. The on-screen size plays no part.
        /// </summary>
        private void ExportPlotToPng()
        {
            // 1. Výběr cesty k souboru (WPF)
            string fileName = $"graf_export_{DateTime.Now:yyyyMMdd_HHmmss}.png";
            string filePath = null;

            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                FileName = fileName,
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
                return;
            }

            // 2. Export (WPF)
            // Dočasná změna barvy pozadí pro export na bílou
            var originalBackground = MyModel.Background;
            try
            {
                // The exporter draws the model with its own Background, so white is forced for the
                // file and put back after it is written.
                MyModel.Background = OxyColors.White;

                var pngExporter = new OxyPlot.Wpf.PngExporter
                {
                    Width = 1200, // Vyšší rozlišení pro kvalitní tisk
                    Height = 800
                };

                // Uložení do souboru
                using (var stream = File.Create(filePath))
                {
                    // The image carries the title in effect before the export, because the title
                    // is changed only after this call.
                    pngExporter.Export(MyModel, stream);
                }

                MyModel.Title = "Export PNG dokončen do: " + System.IO.Path.GetFileName(filePath);
            }
            catch (Exception ex)
            {
                // Failures in creating the file or rendering end here; both the title and a
                // message box show the error text.
                MyModel.Title = $"CHYBA EXPORTU PNG: {ex.Message}";
                MessageBox.Show($"Chyba při ukládání souboru: {ex.Message}", "Chyba exportu", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Runs on success and failure alike, so the view redraws with the new title.
                // Obnovení barvy pozadí pro zobrazení v aplikaci
                MyModel.Background = originalBackground;
                MyModel.InvalidatePlot(true);
            }
        }

        /// <summary>
        /// Sets every series to the same state and then lays out once after the loop, so the stack
        /// matches the new visibility.
        /// </summary>
        private void SetVisibility(bool isVisible)
        {
            foreach (var s in SeriesCollection)
            {
                // Nastavuje viditelnost (IsVisible property SeriesModel notifikuje OxyPlot)
                s.IsVisible = isVisible;
            }
            UpdateAxesLayout();
            MyModel.InvalidatePlot(true);
            MyModel.Title = isVisible ? "Vše checked." : "Vše unchecked.";
        }

        /// <summary>
        /// Changes both the legend flag and the status title; the redraw does not reload series
        /// data.
        /// </summary>
        private void ToggleLegendInternal(bool isVisible)
        {
            MyModel.IsLegendVisible = isVisible;
            MyModel.InvalidatePlot(false);
            MyModel.Title = isVisible ? "Legenda: Zobrazena" : "Legenda: Skryta";
            MyModel.InvalidatePlot(false);
        }

        /// <summary>
        /// ResetAllAxes clears zoom and pan on every axis, returning each to its automatic or fixed
        /// range.
        /// </summary>
        private void ResetZoomInternal()
        {
            MyModel.ResetAllAxes();
            MyModel.InvalidatePlot(true);
        }

        /// <summary>
        /// IsOscilloscopeMode is set last. If the mode was on, its setter replaces this title with
        /// the mode-off title.
        /// </summary>
        private void ResetZoom()
        {
            ResetZoomInternal();
            MyModel.Title = "Zoom resetován (Režim zhustování aktivní).";
            // Při manuálním resetu v režimu oscilloskopu se režim oscilloskopu vypne,
            // protože uživatel na zoomu manuálně intervenoval.
            IsOscilloscopeMode = false;
        }

        /// <summary>
        /// Every series, hidden or not, goes back to left axis 1. UpdateAxesLayout then sees one
        /// key and gives that axis the full height, so five visible series share one band whose
        /// range fits all of them.
        /// </summary>
        private void ResetYAxes()
        {
            // Resetuje osy a nastaví výchozí režim na "Zhuštění"
            _isStackedMode = true;
            foreach (var seriesModel in SeriesCollection)
            {
                // Nastaví zpět na výchozí osu
                seriesModel.YAxisKey = DefaultAxisKey;
            }
            UpdateAxesLayout();

            MyModel.InvalidatePlot(true);
            MyModel.Title = "Osy Y resetovány na Osa 1 (výchozí).";
        }

        /// <summary>
        /// Same effect as ToggleLegendCommand; the property setter does the work.
        /// </summary>
        private void ToggleLegend()
        {
            IsLegendVisible = !IsLegendVisible;
        }

        #endregion

        #region Data Loading & Refreshing

        /// <summary>
        /// Generic method to load data from a source (CSV file path, DataTable, or DataTables).
        /// </summary>
        public void LoadData(object source)
        {
            // Dispatches on the runtime type of source: a string path, one DataTable, or any
            // sequence of DataTables. Anything else, including null, only sets an error title.
            if (source is string csvFilePath)
            {
                _currentXAxisColumnIndex = X_AXIS_COLUMN_INDEX_SINGLE;
                _isDynamicUpdateMode = false;
                LoadCsvData(csvFilePath);
            }
            else if (source is DataTable dataTable)
            {
                // In dynamic mode whole tables are refused and rows must come through
                // RefreshNewTable. Otherwise the table is loaded with time in column 1.
                if (!_isDynamicUpdateMode)
                {
                    _currentXAxisColumnIndex = X_AXIS_COLUMN_INDEX_SINGLE;
                    LoadMultipleDataTables(new List<DataTable> { dataTable }, "Data z DataTable - Dynamické osy Y", _currentXAxisColumnIndex);
                }
                else
                {
                    MyModel.Title = "Graf je v dynamickém režimu. Použijte metodu RefreshNewTable.";
                }
            }
            else if (source is IEnumerable<DataTable> multipleTables)
            {
                // The title counts every entry, including null ones that LoadMultipleDataTables
                // later skips.
                _currentXAxisColumnIndex = X_AXIS_COLUMN_INDEX_MULTI;
                _isDynamicUpdateMode = false;
                LoadMultipleDataTables(multipleTables.ToList(), $"Data z {multipleTables.Count()} DataTable(s) - Dynamické osy Y", _currentXAxisColumnIndex);
            }
            else
            {
                MyModel.Title = "Chyba: Nepodporovaný zdroj dat.";
            }
        }

        /// <summary>
        /// Pridává jeden nový datový bod z nové DataTable do již existujících sérií v MyModel. (Používá se pro Dynamické Obnovení)
        /// </summary>
        /// <param name="dataTable">DataTable obsahující jeden nový řádek s nejnovějším datovým bodem.</param>
        public void RefreshNewTable(DataTable dataTable)
        {
            // Requires dynamic mode and existing series. For a null or empty table the error title
            // is shown and nothing is added.
            if (!_isDynamicUpdateMode || dataTable == null || dataTable.Rows.Count == 0 || !MyModel.Series.Any())
            {
                MyModel.Title = "Chyba: Aktualizace selhala. Graf není v dynamickém režimu nebo neobsahuje data.";
                MyModel.InvalidatePlot(false);
                return;
            }

            int xAxisIndex = _currentXAxisColumnIndex;
            // Only the first row is read, so callers pass one new sample per call; any further
            // rows are ignored.
            DataRow newRow = dataTable.Rows[0];

            try
            {
                // NaN marks an unreadable time. A DateTime cell is used directly; a text cell must
                // match day.month.year hour:minute:second exactly, with one- or two-digit hours,
                // in the invariant culture. Any other form leaves NaN and the row is dropped.
                double xValue = double.NaN;
                object xColumnValue = newRow[xAxisIndex];

                // Robustní parsování času
                if (xColumnValue is DateTime newTime)
                {
                    xValue = DateTimeAxis.ToDouble(newTime);
                }
                else if (DateTime.TryParseExact(xColumnValue.ToString(), "dd.MM.yyyy H:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime parsedDT))
                {
                    xValue = DateTimeAxis.ToDouble(parsedDT);
                }

                if (double.IsNaN(xValue))
                {
                    MyModel.Title = "Chyba: Nelze načíst časovou hodnotu pro aktualizaci.";
                    return;
                }

                // Kontrola a nastavení počátečních hodnot pro plynulý posun
                if (double.IsNaN(_initialXValue))
                {
                    // On the first accepted row with no seed time, the stored window becomes the
                    // five minutes ending at that point. DateTimeAxis values are in days, so
                    // 1/(24*12) = 1/288 day = 5 minutes.
                    _initialXValue = xValue;
                    const double fiveMinutesInDays = 1.0 / (24 * 12);
                    _userSetMinimumX = xValue - fiveMinutesInDays;
                    _userSetMaximumX = xValue;
                }

                // 1. Přidání dat k sériím
                foreach (var seriesModel in this.SeriesCollection)
                {
                    // StairStepSeries derives from LineSeries in OxyPlot, so this pattern catches
                    // both kinds; anything else is skipped.
                    if (!(seriesModel.Series is LineSeries targetSeries)) continue;

                    string columnName = targetSeries.Title;
                    // Series are matched to columns by title, which works because dynamic loading
                    // adds no table prefix. A series whose column is missing from this table gets
                    // no point this time.
                    int columnIndex = dataTable.Columns.Cast<DataColumn>().ToList().FindIndex(c => c.ColumnName == columnName);

                    // The time column and columns named ID or DST, in any case, never became
                    // series during loading, and they are skipped again here.
                    if (columnIndex == -1 || columnIndex == xAxisIndex || columnName.Equals("ID", StringComparison.OrdinalIgnoreCase) || columnName.Equals("DST", StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    object yVal = newRow[columnIndex];
                    double yNumeric = double.NaN;

                    // A DBNull cell adds no point to this series for this time.
                    if (yVal == DBNull.Value) continue;

                    // Zjištění cílového typu sloupce pro konverzi
                    Type targetType = _columnTypes.ContainsKey(columnName) ? _columnTypes[columnName] : typeof(double);

                    // Tuto logiku aplikujeme pro True/False veličiny
                    if (targetType == typeof(bool) || (targetSeries.Points.Count == 0 && targetSeries is StairStepSeries))
                    {
                        // Kontrola jak na True/False, tak na existující StairStepSeries bez bodů
                        if (yVal is bool bValue)
                        {
                            // The 0/1 path is taken for bool columns and for a stair-step series
                            // that has no points yet. A bool becomes 1 or 0. Other values must
                            // equal exactly 0 or 1 after a decimal comma becomes a point, so "1,0"
                            // gives 1 while "2" gives NaN and is dropped.
                            yNumeric = bValue ? 1.0 : 0.0;
                        }
                        else if (double.TryParse(yVal.ToString().Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out double nVal))
                        {
                            // Pokud je hodnota již 0 nebo 1 (stringem)
                            yNumeric = (nVal == 1.0 || nVal == 0.0) ? nVal : double.NaN;
                        }
                    }
                    else
                    {
                        // Zpracování Continuous (spojitých) hodnot
                        if (yVal is double d)
                        {
                            // On the continuous path a double cell is taken as is. Anything else
                            // is parsed from its text with a decimal comma turned into a point, so
                            // "12,5" gives 12.5; unparsable text leaves NaN.
                            yNumeric = d;
                        }
                        else if (double.TryParse(yVal.ToString().Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out double nVal))
                        {
                            yNumeric = nVal;
                        }
                    }

                    // NaN marks a value rejected by either path. Only accepted values become
                    // points, and all of them share the same xValue.
                    if (!double.IsNaN(yNumeric))
                    {
                        targetSeries.Points.Add(new DataPoint(xValue, yNumeric));
                    }
                }

                // 2. Logika posunu X osy (Oscilloscope Mode)
                if (IsOscilloscopeMode)
                {
                    // Runs only in oscilloscope mode. Otherwise the X axis keeps its current zoom,
                    // and new points may fall outside the visible window.
                    ShiftXAxisOnRefresh(xValue);
                }

                // The title shows the raw time cell, not the parsed value.
                MyModel.Title = $"Dynamická aktualizace dokončena. Nový bod v čase: {newRow[xAxisIndex]}";
                MyModel.InvalidatePlot(true);
            }
            catch (Exception ex)
            {
                // Errors from column access or conversion land here and are shown in the title and
                // a message box. Points already added to earlier series stay.
                MyModel.Title = $"Kritická chyba při dynamické aktualizaci: {ex.Message}";
                MessageBox.Show($"Chyba při aktualizaci: {ex.Message}", "Chyba aktualizace", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Posune X-osu v režimu Oscilloscope Mode. 
        /// TATO METODA NÁSLEDUJE AKTUÁLNÍ RANGE OSY, ABY SE ZACHOVAL ZOOM.
        /// </summary>
        private void ShiftXAxisOnRefresh(double latestXValue)
        {
            // Získání aktuální osy X z modelu
            OxyPlot.Axes.Axis xAxis = MyModel.Axes.FirstOrDefault(a => a.Key == "XAxis");
            // Works on the axis keyed XAxis. Without that axis, or with a NaN time, the window is
            // left alone.
            if (xAxis == null || double.IsNaN(latestXValue)) return;

            // 1. Získání AKTUÁLNÍHO ZOOMU a pozice (DŮLEŽITÉ: Následujeme aktuální hodnoty, nemaskujeme je)
            double currentMin = xAxis.ActualMinimum;
            // ActualMinimum and ActualMaximum are the range last rendered, including any user
            // zoom, so the window width the user chose is kept while scrolling.
            double currentMax = xAxis.ActualMaximum;

            // Pokud má osa neplatný interval (např. 0-0 nebo nekonečno), použijeme uživatelem nastavené hodnoty
            if (currentMax <= currentMin + 1e-6 || double.IsNaN(currentMin) || double.IsInfinity(currentMin))
            {
                // Before the first render the actual range can be empty or NaN. The stored window,
                // seeded to five minutes by RefreshNewTable, is used instead.
                currentMin = _userSetMinimumX;
                currentMax = _userSetMaximumX;
            }

            // Zjistíme, zda první bod série je starší než aktuální minimum osy (pro zjištění potřeby posunu)
            double firstPointX = double.NaN;
            // Cast<LineSeries> works because every series this class adds is a LineSeries or a
            // StairStepSeries derived from it. The first series stands for all when checking the
            // oldest point.
            LineSeries firstSeries = MyModel.Series.Cast<LineSeries>().FirstOrDefault();
            if (firstSeries != null && firstSeries.Points.Any())
            {
                firstPointX = firstSeries.Points.First().X;
            }

            // True while the newest point is still left of the right edge. The tolerance is 1e-6
            // day, about 0.09 seconds.
            bool isLatestPointBeforeEdge = latestXValue < currentMax - 1e-6;

            // Poslední bod je ještě před pravým okrajem osy
            if (isLatestPointBeforeEdge)
            {
                // Pokud je první bod v rozsahu (firstPointX >= currentMin), 
                // NEPOSOUVÁME OSU, ale PONECHÁME AKTUÁLNÍ ROZSAH/ZOOM.
                bool firstPointInRange = !double.IsNaN(firstPointX) && firstPointX >= currentMin - 1e-6;

                // When the newest point is inside and the oldest point is not cut off, nothing
                // changes. When the newest point is inside but the oldest lies left of the window,
                // the method also ends without a change, because the shift below runs only once
                // the newest point reaches the right edge.
                if (firstPointInRange)
                {
                    // Data jsou stále uvnitř aktuálního zoomu.
                    // Měřítko se NEMĚNÍ. Pouze se ponechá aktuální ActualMinimum a ActualMaximum.
                    return; // ŽÁDNÁ AKTUALIZACE ZOOMU
                }
            }

            // Pokud latestXValue překročilo pravý okraj, provedeme posun okraje (jako plynulý posun).
            if (!isLatestPointBeforeEdge)
            {
                // Plynulý posun: okno se posune o překročení pravého okraje s mírným předstihem (20 %)

                double currentSpan = currentMax - currentMin;
                // The window moves by 1.2 times the overshoot, so the newest point sits a little
                // inside the right edge. Example: a 5-minute window ending at 12:05 and a point at
                // 12:06 give a 1.2-minute shift, and the window becomes 12:01:12 to 12:06:12.
                double optimalShift = (latestXValue - currentMax) * 1.2; // Light lookahead

                double newMaximum = currentMax + optimalShift;
                double newMinimum = currentMin + optimalShift;

                // POJISTKA: Pokud výsledný interval není platný, použije se bezpečný fallback
                if (double.IsNaN(newMaximum) || double.IsNaN(newMinimum) || newMaximum <= newMinimum)
                {
                    // Bezpečný fallback: latestXValue je na pravém okraji, šířka je zachována (currentSpan)
                    newMaximum = latestXValue;
                    // Both edges move by the same amount, so this fallback is reached only when a
                    // value is NaN. It puts the newest point at the right edge and keeps the old
                    // width.
                    newMinimum = newMaximum - currentSpan;
                }

                // Zoom sets the view range directly. The stored fields follow, so UserSetMinimumX
                // and the next invalid-range fallback use the scrolled window.
                xAxis.Zoom(newMinimum, newMaximum);
                _userSetMinimumX = newMinimum;
                _userSetMaximumX = newMaximum;
            }
        }

        #endregion

        #region Dynamic Axes Layout Refresher (Binary Overlay)

        /// <summary>
        /// Načte data z jedné nebo více DataTable, vytvoří z nich série
        /// a přiřadí je dynamicky vytvořeným osám Left 1 až Left N a Right 1 až Right N.
        /// </summary>
        private void LoadMultipleDataTables(List<DataTable> dataTables, string initialTitle, int xAxisColumnIndex)
        {
            // Table prefixes are added only when the list holds more than one entry, so series
            // from a single table carry plain column names.
            bool useMultipleTableIndexing = dataTables.Count > 1;

            // A full reset happens unless dynamic mode already has series. In that case the axes
            // and existing series stay, and new series are appended after them.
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

            // The colour counter continues from the current series count, so appended series don't
            // reuse the colours already shown. On a fresh load it starts at 1.
            int plotSeriesIndexCounter = SeriesCollection.Count + 1;

            // Používáme seznam LineSeries jako mezikrok, který pak přidáme do MyModel a SeriesCollection
            List<LineSeries> plotSeriesInOrder = new List<LineSeries>();

            // Null means a prefix is computed per table below. The empty string used in dynamic
            // mode forces no prefix, so titles match column names for RefreshNewTable.
            string tableNamePrefix = _isDynamicUpdateMode ? string.Empty : null;
            int tableIndex = 1;

            // Null tables are skipped without using up a table number. A table skipped for being
            // empty or too narrow doesn't advance tableIndex either, so the next table takes over
            // its number.
            foreach (var dataTable in dataTables.Where(dt => dt != null))
            {
                try
                {
                    // Kontrola, zda má potřebný počet sloupců

                    if (dataTable.Rows.Count == 0 || dataTable.Columns.Count < 2)
                    {
                        // A warning title set here can be overwritten by a later table or by
                        // FinalizePlotGeneration, which sets its own title whenever any series
                        // exist.
                        MyModel.Title = $"Varování: Jedna z DataTable neobsahuje dostatek dat nebo sloupců. ({initialTitle})";
                        continue;
                    }

                    // POUŽÍVÁME PŘEDANÝ INDEX SLOUPCE PRO X-OSU V RÁMCI TABULKY
                    if (xAxisColumnIndex >= dataTable.Columns.Count)
                    {
                        // A table too narrow for the time column is skipped the same way.
                        MyModel.Title = $"Chyba: Index X-osy {xAxisColumnIndex} je mimo rozsah ({dataTable.Columns.Count} sloupců) v tabulce {tableIndex}.";
                        continue;
                    }

                    // PŘIŘAZENÍ PŘEDPONY:
                    // V dynamickém režimu je prefix prázdný.
                    // Jinak se při více tabulkách použije název tabulky (nebo DTn).
                    string currentTablePrefix = tableNamePrefix ?? (useMultipleTableIndexing ? (string.IsNullOrWhiteSpace(dataTable.TableName) ? $"DT{tableIndex}" : dataTable.TableName) : string.Empty);

                    // NAČTENÍ HLAVIČEK A TYPŮ PRO VŠECHNY TABULKY
                    DataColumn[] columns = dataTable.Columns.Cast<DataColumn>().ToArray();
                    // In a two-table load, a table keeps its TableName as prefix and an unnamed
                    // second table becomes DT2. Series are titled prefix, space, column name.
                    string[] headers = columns.Select(c => c.ColumnName).ToArray();
                    Type[] columnTypes = columns.Select(c => c.DataType).ToArray();

                    // 1. Načtení DAT: Načteme VŠECHNY sloupce
                    var columnData = new List<List<double>>();
                    // There is one list per column, filled only with values that convert, so lists
                    // can be shorter than the row count and of different lengths.
                    for (int i = 0; i < headers.Length; i++) { columnData.Add(new List<double>()); }

                    foreach (DataRow row in dataTable.Rows)
                    {
                        for (int c = 0; c < dataTable.Columns.Count; c++)
                        {
                            object cellValue = row[c];
                            // A DBNull cell adds nothing to its column's list.
                            if (cellValue == DBNull.Value) continue;

                            // POUŽÍVÁME PŘEDANÝ INDEX X-OSY PRO KONTROLU ČASU
                            if (c == xAxisColumnIndex) // Konverze času
                            {
                                // The time column accepts DateTime cells, or text in the fixed
                                // day.month.year H:mm:ss form, converted to day-based doubles.
                                // Other text is dropped.
                                if (cellValue is DateTime cellDateTime) columnData[c].Add(DateTimeAxis.ToDouble(cellDateTime));
                                else if (DateTime.TryParseExact(cellValue.ToString(), "dd.MM.yyyy H:mm:ss", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime parsedDT)) { columnData[c].Add(DateTimeAxis.ToDouble(parsedDT)); }
                            }
                            else // Konverze Y-osy
                            {
                                // Other columns convert a bool to 1 or 0 and keep a double as is.
                                // Anything else is parsed as text after a decimal comma is turned
                                // into a point, and unparsable cells are dropped.
                                if (cellValue is bool bValue) columnData[c].Add(bValue ? 1.0 : 0.0);
                                else if (cellValue is double d) columnData[c].Add(d);
                                else if (double.TryParse(cellValue.ToString().Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out double nVal)) { columnData[c].Add(nVal); }
                            }
                        }
                    }

                    // 2. Vykreslení Datových Sérií (AppendPlotSeries)
                    AppendPlotSeries(
                        columnData,
                        headers,
                        columnTypes,
                        xAxisColumnIndex,
                        ref plotSeriesIndexCounter,
                        plotSeriesInOrder,
                        tableNamePrefix: currentTablePrefix
                    );
                }
                catch (Exception ex)
                {
                    // Any exception aborts the whole load. Series collected from earlier tables
                    // are not added to the model, which keeps only the axes built at the start.
                    MyModel.Title = $"Kritická chyba při zpracování tabulky {tableIndex}: {ex.Message}";
                    return;
                }

                tableIndex++;
            }

            // All collected series are handed over at once, so colours and axis numbers follow
            // table and column order.
            FinalizePlotGeneration(plotSeriesInOrder, initialTitle);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// The X axis is found elsewhere by the key XAxis, and every series binds to it by that
        /// key; its labels show the date above the time. The second axis spans -0.1 to 1.1 with one
        /// step, so 0/1 values sit off the edges, and it cannot be zoomed or panned.
        /// </summary>
        private void SetupInitialAxes()
        {
            // X-Axis
            MyModel.Axes.Add(new DateTimeAxis
            {
                Position = AxisPosition.Bottom,
                Title = "Time",
                Key = "XAxis",
                StringFormat = "dd.MM.yyyy\nH:mm:ss",
                MajorGridlineStyle = LineStyle.Solid,
                IntervalType = DateTimeIntervalType.Minutes
            });

            // Binary Overlay Axis (0 and 1 scale)
            MyModel.Axes.Add(new LinearAxis
            {
                Position = AxisPosition.Left,
                Title = "",
                Key = BinaryAxisKey,
                Minimum = -0.1,
                Maximum = 1.1,
                MajorStep = 1,
                IsAxisVisible = false, // Hidden
                MajorGridlineStyle = LineStyle.None,
                IsZoomEnabled = false,
                IsPanEnabled = false
            });
        }

        /// <summary>
        /// Vytvoří přednastavené osy Y (Left/Right) až do maxima NUMBER_OF_AXES_PER_SIDE.
        /// </summary>
        private void SetupAxisOptions()
        {
            // All 100 Y axes are created up front with Minimum and Maximum both 0. ProcessSideAxes
            // treats 0..0 as the parked state and switches an axis to automatic range (NaN) when
            // it is first shown.
            for (int i = 1; i <= NUMBER_OF_AXES_PER_SIDE; i++)
            {
                // Left Axes
                string leftKey = YAxisHelper.GetAxisKey(true, i);
                MyModel.Axes.Add(new LinearAxis
                {
                    Position = AxisPosition.Left,
                    Title = YAxisHelper.GetAxisTitle(true, i),
                    Key = leftKey,
                    MajorGridlineStyle = LineStyle.Dot,
                    TitleFontSize = 13,
                    AxisTitleDistance = 25,
                    Minimum = 0,
                    Maximum = 0
                });

                // Right Axes
                string rightKey = YAxisHelper.GetAxisKey(false, i);
                // Right axes mirror the left ones with the same index. Only left axes get an
                // AxisOptions entry.
                MyModel.Axes.Add(new LinearAxis
                {
                    Position = AxisPosition.Right,
                    Title = YAxisHelper.GetAxisTitle(false, i),
                    Key = rightKey,
                    MajorGridlineStyle = LineStyle.Dot,
                    TitleFontSize = 13,
                    AxisTitleDistance = 25,
                    Minimum = 0,
                    Maximum = 0
                });

                // AxisOptions jsou přidány POUZE pro levé osy (pro odkazování v kontextovém menu)
                AxisOptions.Add(new AxisOption { AxisIndex = i, DisplayTitle = YAxisHelper.GetDisplayTitleFromKey(leftKey) });
            }
        }


        /// <summary>
        /// Loads one table with time in column 1 through the same path as LoadData. It leaves the
        /// dynamic flag and _currentXAxisColumnIndex unchanged.
        /// </summary>
        private void LoadDataTable(DataTable dataTable)
        {
            // Pro obecné DataTable se používá X-osa ve sloupci 1
            LoadMultipleDataTables(new List<DataTable> { dataTable }, "Data z DataTable - Dynamické osy Y", X_AXIS_COLUMN_INDEX_SINGLE);
        }

        /// <summary>
        /// Creates OxyPlot series data and adds them to the master ordered list.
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
            // No series are made when the time column is missing or produced no values.
            if (xIndex >= headers.Length || xIndex >= columnData.Count || !columnData[xIndex].Any()) return;

            List<double> xData = columnData[xIndex];

            for (int c = 0; c < columnData.Count; c++)
            {
                // The time column and columns named ID or DST, in any case, are never plotted.
                if (c == xIndex || headers[c].Equals("ID", StringComparison.OrdinalIgnoreCase) ||
                    headers[c].Equals("DST", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                List<double> yData = columnData[c];
                if (yData.Count == 0) continue;

                // A column is drawn as steps when its type is bool, or when every converted value
                // is exactly 0 or 1, such as 0, 1, 1, 0. A column of only zeros also qualifies,
                // while any other value such as 0.5 makes it a line. CSV columns are all typed
                // double, so there only the values decide.
                bool isBinary = (columnTypes.Length > c && columnTypes[c] == typeof(bool)) ||
                                !yData.Any(d => d != 0.0 && d != 1.0);

                // With seriesIndex 1 the colour is CustomColors[1].
                OxyColor seriesColor = CustomColors[seriesIndex % CustomColors.Length];
                LineSeries series;
                // Výchozí osa (Osa 1) pro všechny sérii z DataTable
                string targetAxisKey = DefaultAxisKey;

                // Použijeme název sloupce jako titul
                string seriesTitle = string.IsNullOrEmpty(tableNamePrefix) ? headers[c] : tableNamePrefix + " " + headers[c];

                if (isBinary)
                {
                    series = new StairStepSeries
                    {
                        Title = seriesTitle,
                        MarkerType = MarkerType.None,
                        LineStyle = LineStyle.Solid,
                        Color = seriesColor
                    };
                }
                else
                {
                    series = new LineSeries
                    {
                        Title = seriesTitle,
                        Color = seriesColor
                    };
                }

                // Every series starts on left axis 1; FinalizePlotGeneration then lets
                // RefreshAxesLayout give each visible series its own axis.
                series.XAxisKey = "XAxis";
                series.YAxisKey = targetAxisKey;
                series.IsVisible = true;

                // Points pair the i-th converted time with the i-th converted value, up to the
                // shorter list. Dropped cells leave no placeholder, so pairing follows converted
                // order rather than the original row.
                for (int i = 0; i < Math.Min(xData.Count, yData.Count); i++)
                {
                    if (i < xData.Count && i < yData.Count)
                    {
                        series.Points.Add(new DataPoint(xData[i], yData[i]));
                    }
                }

                // Only series with at least one point are kept, and only they advance the colour
                // counter, so skipped columns use up no colour.
                if (series.Points.Count > 0)
                {
                    plotSeriesInOrder.Add(series);
                    seriesIndex++; // Increment counter for color cycling
                }
            }
        }

        /// <summary>
        /// Adds the completed series to the MyModel and SeriesCollection, and triggers primary plot refresh.
        /// </summary>
        private void FinalizePlotGeneration(List<LineSeries> plotSeriesInOrder, string title)
        {
            // Stops early only when there is nothing at all to show. With no new series but
            // existing ones, it still renumbers the axes and sets the title.
            if (!plotSeriesInOrder.Any() && !SeriesCollection.Any())
            {
                MyModel.Title = "Načítání dokončeno, ale nebyly nalezeny žádné platné datové série k zobrazení.";
                MyModel.InvalidatePlot(false);
                return;
            }

            // Finalizace pro NOVÉ série
            List<SeriesModel> newSeries = new List<SeriesModel>();

            foreach (var plotSeries in plotSeriesInOrder)
            {
                // The Contains check keeps the same series object from being added twice.
                if (!MyModel.Series.Contains(plotSeries))
                {
                    MyModel.Series.Add(plotSeries);

                    // Crucial: Create the UI model and subscribe to PropertyChanged
                    var seriesModel = new SeriesModel
                    {
                        Series = plotSeries,
                        IsVisible = true,
                        // Initializes YAxisIndex from the assigned YAxisKey (with new numbering)
                        YAxisIndex = YAxisHelper.GetAxisIndexFromKey(plotSeries.YAxisKey)
                    };
                    // This subscription is what makes later visibility or axis changes on a series
                    // re-run UpdateAxesLayout.
                    seriesModel.PropertyChanged += SeriesModel_PropertyChanged;
                    newSeries.Add(seriesModel);
                }
            }

            // Add new series models to the main collection
            foreach (var seriesModel in newSeries)
            {
                SeriesCollection.Add(seriesModel);
            }

            // Trigger dynamic axis assignment and final layout
            RefreshAxesLayout();

            // Set after RefreshAxesLayout, so it replaces that method's status title.
            MyModel.Title = title;
            MyModel.InvalidatePlot(false);

            // Trigger UI update to reflect new axis assignments in the SeriesList
            foreach (var s in SeriesCollection)
            {
                // Raised for every series, old and new, so list bindings pick up colours, titles
                // and sides after the renumbering.
                s.OnPropertyChanged(nameof(s.SeriesWpfColor));
                s.OnPropertyChanged(nameof(s.DisplayTitleWithAxis));
                s.OnPropertyChanged(nameof(s.IsRightAxis));
            }
        }

        /// <summary>
        /// Načte data z CSV souboru (oddělovač ';', čas ve sloupci s indexem 1).
        /// </summary>
        private void LoadCsvData(string filePath)
        {
            // A missing file only sets the title; the current plot stays because the reset below
            // has not run yet.
            if (!File.Exists(filePath))
            {
                MyModel.Title = "Chyba: Soubor nenalezen na cestě: " + filePath;
                return;
            }

            int xAxisColumnIndex = X_AXIS_COLUMN_INDEX_SINGLE;
            MyModel.Title = "Načítání CSV: " + System.IO.Path.GetFileName(filePath) + "...";

            // From here on the old plot is discarded before parsing, so a later error leaves an
            // empty chart with freshly built axes.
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
                // At least a header line and one data line are required.
                if (lines.Length < 2)
                {
                    MyModel.Title = "Chyba: CSV soubor neobsahuje dostatek dat.";
                    return;
                }

                char separator = ';';
                // The first line gives the column names, with empty names dropped. Time is always
                // column 1, so a file needs at least two named columns.
                string[] headers = lines.First().Split(new[] { separator }, StringSplitOptions.RemoveEmptyEntries);

                if (xAxisColumnIndex >= headers.Length)
                {
                    MyModel.Title = $"Chyba: Index {xAxisColumnIndex} je mimo rozsah ({headers.Length} sloupců).";
                    return;
                }

                // Sloupec času je DateTime, ostatní jsou číselné
                Type[] columnTypes = headers.Select((header, index) => index == xAxisColumnIndex ? typeof(DateTime) : typeof(double)).ToArray();

                var columnData = new List<List<double>>();
                for (int i = 0; i < headers.Length; i++) { columnData.Add(new List<double>()); }

                foreach (string line in lines.Skip(1))
                {
                    if (string.IsNullOrWhiteSpace(line)) continue;

                    // Data lines keep empty fields so column positions stay in place. Cells beyond
                    // the header count are ignored, and missing trailing cells add nothing.
                    string[] values = line.Split(new[] { separator }, StringSplitOptions.None);
                    for (int c = 0; c < values.Length && c < headers.Length; c++)
                    {
                        string cellText = values[c].Trim();
                        if (c == xAxisColumnIndex) // Konverze času
                        {
                            // Time text must match day.month.year H:mm:ss exactly in the invariant
                            // culture. Other cells are numbers with a comma or a point as decimal
                            // mark, so "3,5" and "3.5" both give 3.5.
                            if (DateTime.TryParseExact(cellText, "dd.MM.yyyy H:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime parsedDT))
                            {
                                columnData[c].Add(DateTimeAxis.ToDouble(parsedDT));
                            }
                        }
                        else if (double.TryParse(cellText.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out double nVal))
                        {
                            columnData[c].Add(nVal);
                        }
                    }
                }

                List<LineSeries> plotSeriesInOrder = new List<LineSeries>();
                int seriesIndex = 1;
                // Colour counting starts at 1, as for tables.
                AppendPlotSeries(columnData, headers, columnTypes, xAxisColumnIndex, ref seriesIndex, plotSeriesInOrder, string.Empty);

                string title = $"Data z CSV - Dynamické osy Y (Max. {NUMBER_OF_AXES_PER_SIDE} Left + {NUMBER_OF_AXES_PER_SIDE} Right) - {System.IO.Path.GetFileName(filePath)}";
                FinalizePlotGeneration(plotSeriesInOrder, title);
            }
            catch (Exception ex)
            {
                // Read errors and any other exception only set the title.
                MyModel.Title = "Kritická chyba při zpracování: " + ex.Message;
            }
        }


        /// <summary>
        /// Generates a combined label for the Overlay Axis based on all currently mapped series.
        /// </summary>
        private string GetCombinedAxisTitle(string axisKey)
        {
            // Returns the title of the first visible series on the axis rather than a joined list.
            // An axis with no visible series falls back to YAxisHelper's display title for the
            // key, and the binary axis gets no title.
            if (axisKey == BinaryAxisKey) return "";

            // Najití prvního viditelného přiřazeného názvu série, který je namapován na tuto logickou osu
            var labelsOnAxis = SeriesCollection.Where(s => s.IsVisible &&
                        ((s.Series as LineSeries)?.YAxisKey == axisKey ||
                         (s.Series as StairStepSeries)?.YAxisKey == axisKey)).ToList();

            return labelsOnAxis.Any() ? labelsOnAxis.First().Title : YAxisHelper.GetDisplayTitleFromKey(axisKey);
        }

        /// <summary>
        /// Retrieves the color of the first series mapped to the given axis key.
        /// </summary>
        private OxyColor GetSeriesColor(string axisKey)
        {
            // The first visible series on the axis decides the colour of its title or overlay
            // label; the colour is black when the axis has none.
            var seriesToAxis = SeriesCollection
                .Where(s => s.IsVisible && ((s.Series as LineSeries)?.YAxisKey == axisKey || (s.Series as StairStepSeries)?.YAxisKey == axisKey))
                .FirstOrDefault();

            if (seriesToAxis?.Series is LineSeries ls) return ls.Color;
            if (seriesToAxis?.Series is StairStepSeries sss) return sss.Color;

            return OxyColors.Black;
        }


        /// <summary>
        /// Computes the vertical band of every Y axis from the keys used by visible series. Keys
        /// are read as a side prefix plus a number, and the largest number on either side sets the
        /// section count: left 1-3 with right 1-2 gives three sections, each a third of the height.
        /// Hidden series and the binary key are ignored.
        /// </summary>
        public void UpdateAxesLayout()
        {
            // Shromáždění Klíčů a Parametrů (POUZE VIDITELNÉ SÉRIE)
            var visibleSeries = SeriesCollection.Where(s => s.IsVisible).ToList();

            // Získáme všechny LOGICKÉ CÍLE, které NENÍ Binary klíč a ani null (Continuous)
            var allVisibleTargetKeys = visibleSeries
                .Select(s => (s.Series as LineSeries)?.YAxisKey ?? (s.Series as StairStepSeries)?.YAxisKey)
                .Where(k => k != BinaryAxisKey && k != null)
                .Distinct()
                .ToList();

            int totalAxesNeeded = 0;
            foreach (string key in allVisibleTargetKeys)
            {
                int index = 0;
                string prefix = key.StartsWith("YAxisLeft") ? "YAxisLeft" : "YAxisRight";
                if (int.TryParse(key.Substring(prefix.Length), out index))
                {
                    totalAxesNeeded = Math.Max(totalAxesNeeded, index);
                }
            }

            // With no visible series the count is 1. Axes above 1 are then hidden by the first
            // check in ProcessSideAxes, and axis 1 by the unused branch.
            int totalSections = totalAxesNeeded > 0 ? totalAxesNeeded : 1; // Alespoň 1 sekce pro Overlay

            // POČET OS POTŘEBNÝCH PRO WPF OVERLAY: > 5
            int leftAxesCount = allVisibleTargetKeys.Count(k => k.StartsWith("YAxisLeft"));
            // Overlay labels are used only when every visible axis is on the left and there are
            // more than MAX_DEFAULT_LABELS of them. With both sides in use, OxyPlot titles are
            // kept.
            bool anyRightAxes = allVisibleTargetKeys.Any(k => k.StartsWith("YAxisRight"));

            // WPF Overlay se volí, pokud nejsou žádné osy vpravo A počet levých os je > 5.
            UseWpfLabels = !anyRightAxes && leftAxesCount > MAX_DEFAULT_LABELS;

            // Binární osu v OxyPlotu vždy skryjeme
            var binaryAxis = MyModel.Axes.FirstOrDefault(a => a.Key == BinaryAxisKey);
            if (binaryAxis != null)
            {
                // Binární osa se nikdy nemá v OxyPlotu zobrazovat
                binaryAxis.IsAxisVisible = false;
                binaryAxis.Title = "";
            }

            // ----------------------------------------------
            // Sestavení a Seřazení Seznamu Pro Zobrazení
            // ----------------------------------------------

            VisibleAxisLabels.Clear(); // Vyčistíme WPF labely před sestavením

            // Projdeme Left a Right osy
            ProcessSideAxes(isLeft: true, totalSections: totalSections, visibleKeys: allVisibleTargetKeys, useWpfLabels: UseWpfLabels);
            // VisibleAxisLabels was cleared above, and the left pass then the right pass rebuild
            // it. Only the left pass can add labels, since overlay mode requires that no right
            // axis is in use.
            ProcessSideAxes(isLeft: false, totalSections: totalSections, visibleKeys: allVisibleTargetKeys, useWpfLabels: UseWpfLabels);

            // Seřadit VisibleAxisLabels podle pozice (od nejvyšší k nejnižší)
            if (UseWpfLabels)
            {
                // Získání aktuálního seznamu a seřazení sestupně podle pozice.
                var sortedLabels = VisibleAxisLabels.OrderByDescending(l => l.StartPosition).ToList();
                // Sorted from the highest StartPosition down, so left axis 1, at the top of the
                // plot, comes first in the overlay list.
                VisibleAxisLabels.Clear();
                foreach (var label in sortedLabels)
                {
                    VisibleAxisLabels.Add(label);
                }
            }

            // Finální aktualizace pro WPF (pro ListBox overlay)
            OnPropertyChanged(nameof(VisibleAxisLabels));
        }

        /// <summary>
        /// Pomocná metoda pro zpracování Left nebo Right os.
        /// </summary>
        private void ProcessSideAxes(bool isLeft, int totalSections, List<string> visibleKeys, bool useWpfLabels)
        {
            // Handles all LinearAxis objects on one side. On the left this includes the binary
            // axis, which the prefix check below skips.
            var position = isLeft ? AxisPosition.Left : AxisPosition.Right;
            var axes = MyModel.Axes.Where(a => a.Position == position).Cast<LinearAxis>().ToList();

            // Each section is an equal fraction of the plot height; with three sections each is
            // 1/3.
            double sectionHeight = totalSections > 0 ? 1.0 / totalSections : 1.0;

            var keysForSide = visibleKeys.Where(k => (isLeft && k.StartsWith("YAxisLeft")) || (!isLeft && k.StartsWith("YAxisRight"))).ToList();
            // Maps each visible key on this side to its number. The stacked branch looks every
            // visible axis up here, and the key is always found because the same keys are parsed
            // the same way.
            var axisKeyToIndexMap = keysForSide
                .Select(k =>
                {
                    int index = 0;
                    string prefix = isLeft ? "YAxisLeft" : "YAxisRight";
                    if (int.TryParse(k.Substring(prefix.Length), out index)) { return new { Key = k, Index = index }; }
                    return null;
                })
                .Where(x => x != null)
                .ToDictionary(x => x.Key, x => x.Index);


            foreach (var axis in axes)
            {
                int oldAxisIndex = 0;
                string prefix = isLeft ? "YAxisLeft" : "YAxisRight";

                if (axis.Key.StartsWith(prefix) && int.TryParse(axis.Key.Substring(prefix.Length), out oldAxisIndex))
                {
                    // Visible means that at least one visible series uses this axis key.
                    bool isVisible = keysForSide.Contains(axis.Key);

                    // Pokud je index osy větší než počet sekcí, tato osa se neúčastní zhuštění a skryje se
                    if (oldAxisIndex > totalSections)
                    {
                        // Parked state: invisible, no grid, range and position both 0..0. The
                        // unused branch below sets the same, plus a default title.
                        axis.IsAxisVisible = false;
                        axis.MajorGridlineStyle = LineStyle.None;
                        axis.Minimum = 0; axis.Maximum = 0; // Vynulování rozsahu
                        axis.StartPosition = 0; axis.EndPosition = 0; // Vynulování pozice (skrytí)
                        continue;
                    }

                    // ========================================================
                    // ZHUŠTĚNÉ (STACKED) ZOBRAZENÍ
                    // ========================================================
                    if (_isStackedMode && isVisible)
                    {
                        // Získáme index osy ze slovníku klíčů
                        int position_in_stack_index = axisKeyToIndexMap[axis.Key];

                        // VÝPOČET POZICE: VŠECHNY VIDITELNÉ OSY JSOU ZHUŠTĚNY ZA SEBOU
                        int reversedIndex = totalSections - position_in_stack_index;
                        // Bands are reversed so number 1 is on top. With three sections, axis 1
                        // gets reversedIndex 2 and spans 0.667 to 1.0, while axis 3 spans 0 to
                        // 0.333; OxyPlot positions run from 0 at the bottom to 1 at the top.
                        axis.StartPosition = reversedIndex * sectionHeight;
                        axis.EndPosition = (reversedIndex + 1) * sectionHeight;


                        if (useWpfLabels)
                        {
                            // WPF Overlay se používá pokud je to > 5 os, OxyPlot labely jsou vypnuté
                            axis.Title = "";
                            axis.TitleColor = OxyColors.Automatic;

                            // The overlay label sits at 80% of the band height. For axis 1 of
                            // three that is 0.667 + 0.267 = 0.933 of the plot height.
                            VisibleAxisLabels.Add(new AxisLabelModel
                            {
                                Title = GetCombinedAxisTitle(axis.Key),
                                Color = GetSeriesColor(axis.Key),
                                StartPosition = axis.StartPosition + (sectionHeight * 0.8),
                                IsBinary = false
                            });
                        }
                        else
                        {
                            // Zobrazí se klasický OxyPlot Title
                            axis.Title = GetCombinedAxisTitle(axis.Key);
                            axis.TitleColor = GetSeriesColor(axis.Key);
                        }

                        axis.IsAxisVisible = true;
                        // A parked axis lost its gridlines; a shown axis gets the dotted ones back.
                        axis.MajorGridlineStyle = LineStyle.Dot;

                        // Replacing the parked 0..0 range with NaN lets OxyPlot fit the range to
                        // the data. Any other range already set on the axis is kept.
                        if (axis.Minimum == 0 && axis.Maximum == 0)
                        {
                            axis.Minimum = double.NaN;
                            axis.Maximum = double.NaN;
                        }
                    }
                    // ========================================================
                    // SKRYTÍ NEPOUŽITÉ OSY
                    // ========================================================
                    else
                    {
                        // The axis stays in the model but takes no space. When WPF labels are
                        // active its OxyPlot title is blanked.
                        axis.IsAxisVisible = false;
                        axis.MajorGridlineStyle = LineStyle.None;
                        axis.Minimum = 0; axis.Maximum = 0;
                        axis.StartPosition = 0; axis.EndPosition = 0;
                        axis.Title = useWpfLabels ? "" : YAxisHelper.GetDisplayTitleFromKey(axis.Key);
                        axis.TitleColor = OxyColors.Automatic;
                    }
                }
            }
        }

        #endregion
    }
}
