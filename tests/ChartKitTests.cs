using System;
using System.Data;
using System.IO;
using System.Linq;
using ChartKit;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using Xunit;

/// <summary>
/// Drives MainViewModel as ChartWindow binds it. Methods that name WPF types (RefreshNewTable, PNG
/// export, help, the CSV dialog) can't run without WPF and are not called here.
/// </summary>
public class ChartKitTests
{
    private static readonly DateTime Start = new DateTime(2024, 2, 1, 8, 0, 0);

    /// <summary>A table with time in column timeColumn and one column per name holding values.</summary>
    private static DataTable Table(string name, int timeColumn, string[] columns, params double[][] values)
    {
        var table = new DataTable(name);
        for (int c = 0; c < columns.Length; c++)
        {
            // Only column timeColumn is DateTime; every other column is double, so a column of 0
            // and 1 built here is still a double column.
            table.Columns.Add(columns[c], c == timeColumn ? typeof(DateTime) : typeof(double));
        }
        // The row count comes from the first value array, so every array must be at least that
        // long.
        for (int r = 0; r < values[0].Length; r++)
        {
            DataRow row = table.NewRow();
            // v advances only over non-time columns: with timeColumn 1, values[0] fills column 0
            // and values[1] fills column 2.
            for (int c = 0, v = 0; c < columns.Length; c++)
            {
                row[c] = c == timeColumn ? Start.AddMinutes(r) : values[v++][r];
            }
            table.Rows.Add(row);
        }
        return table;
    }

    /// <summary>
    /// Builds an unnamed table with Poradi, the time column Cas at index 1 and count Velicina
    /// columns; array i holds i+0.5 and i+2.5. Poradi is not integral, so the model charts count+1
    /// series.
    /// </summary>
    private static MainViewModel WithSeries(int count)
    {
        var columns = new[] { "Poradi", "Cas" }.Concat(Enumerable.Range(1, count).Select(i => "Velicina" + i)).ToArray();
        var values = Enumerable.Range(0, count + 1).Select(i => new[] { i + 0.5, i + 2.5 }).ToArray();
        return new MainViewModel(Table("", 1, columns, values));
    }

    private static string[] Titles(MainViewModel vm) => vm.SeriesCollection.Select(s => s.Title).ToArray();

    private static string[] Keys(MainViewModel vm) => vm.SeriesCollection.Select(s => s.YAxisKey).ToArray();

    /// <summary>
    /// Single throws unless exactly one axis has the key, so every lookup also checks that the key
    /// is unique.
    /// </summary>
    private static Axis AxisOf(MainViewModel vm, string key) => vm.MyModel.Axes.Single(a => a.Key == key);

    [Fact]
    public void OneTableIsChartedWithTimeFromColumn1()
    {
        var vm = new MainViewModel(Table("Mereni", 1, new[] { "Poradi", "Cas", "Teplota" }, new[] { 1.5, 2.5 }, new[] { 20.5, 21.5 }));

        // Poradi holds non-integral doubles and is charted too; only the time column Cas is left
        // out.
        Assert.Equal(new[] { "Poradi", "Teplota" }, Titles(vm));
        var teplota = (LineSeries)vm.SeriesCollection[1].Series;
        // Row 1 lies one minute after Start, and its Teplota value is the second element of the
        // second array, 21.5.
        Assert.Equal(new DataPoint(DateTimeAxis.ToDouble(Start.AddMinutes(1)), 21.5), teplota.Points[1]);
        Assert.Equal("Data z DataTable - Dynamické osy Y", vm.MyModel.Title);
    }

    [Fact]
    public void ThreeTablesAreChartedWithTimeFromColumn0AndTableNames()
    {
        var motor = Table("Motor", 0, new[] { "Cas", "Proud" }, new[] { 1.5, 2.5 });
        var unnamed = Table("", 0, new[] { "Cas", "Proud" }, new[] { 3.5, 4.5 });

        // Both tables keep time in column 0, and a null third table is accepted.
        var vm = new MainViewModel(motor, unnamed, null);

        // With two tables each title is prefixed by its table's name, and the unnamed second table
        // is called DT2 after its position.
        Assert.Equal(new[] { "Motor Proud", "DT2 Proud" }, Titles(vm));
        Assert.Equal(DateTimeAxis.ToDouble(Start), ((LineSeries)vm.SeriesCollection[1].Series).Points[0].X);
        // When only one table is non-null, the prefix is dropped.
        Assert.Equal(new[] { "Proud" }, Titles(new MainViewModel(motor, null, null)));
    }

    [Fact]
    public void DynamicChartKeepsColumnNamesAndRefusesWholeTables()
    {
        var table = Table("Motor", 0, new[] { "Cas", "Proud" }, new[] { 1.5, 2.5 });

        // The true argument selects dynamic mode; time is still found in column 0.
        var vm = new MainViewModel(table, true);

        Assert.Equal(new[] { "Proud" }, Titles(vm));
        Assert.Equal("Data z DataTable - Dynamická aktualizace", vm.MyModel.Title);
        // In dynamic mode LoadData with a table charts nothing and only sets a title that points
        // to RefreshNewTable.
        vm.LoadData(table);
        Assert.Equal("Graf je v dynamickém režimu. Použijte metodu RefreshNewTable.", vm.MyModel.Title);
    }

    [Fact]
    public void CsvFileIsChartedWithTimeFromColumn1AndCommaDecimals()
    {
        // Each run gets a fresh temporary directory, so files from other runs can't clash.
        string path = Path.Combine(Directory.CreateTempSubdirectory("chartkit").FullName, "mereni.csv");
        // The values are separated by semicolons. The first row's value has a decimal comma and
        // the second a decimal point, and both must read as numbers (12.5 and 13.5).
        File.WriteAllLines(path, new[] { "ID;Cas;Napeti;Stav", "1;01.02.2024 8:00:00;12,5;0", "2;01.02.2024 8:01:00;13.5;1" });

        var vm = new MainViewModel();
        vm.LoadData(path);

        // ID is skipped, and Stav holds only 0 and 1, so it becomes a step series.
        Assert.Equal(new[] { "Napeti", "Stav" }, Titles(vm));
        Assert.Equal(new[] { 12.5, 13.5 }, ((LineSeries)vm.SeriesCollection[0].Series).Points.Select(p => p.Y));
        Assert.Equal(DateTimeAxis.ToDouble(Start), ((LineSeries)vm.SeriesCollection[0].Series).Points[0].X);
        Assert.IsType<StairStepSeries>(vm.SeriesCollection[1].Series);
        Assert.EndsWith("mereni.csv", vm.MyModel.Title);
    }

    [Fact]
    public void IdDstAndTimeColumnsAreNotPlotted()
    {
        // Lower-case id is skipped just as ID is in the CSV test, and so is Dst, whatever values
        // they hold; only Hodnota is left.
        var vm = new MainViewModel(Table("", 1, new[] { "id", "Cas", "Dst", "Hodnota" }, new[] { 1.5, 2.5 }, new[] { 0.5, 0.5 }, new[] { 7.5, 8.5 }));

        Assert.Equal(new[] { "Hodnota" }, Titles(vm));
    }

    [Fact]
    public void ColumnsOfZerosAndOnesAreDrawnAsSteps()
    {
        // Otevreno holds 0 and 1 and Tlak holds 0 and 0.5; Alarm is a bool column added
        // afterwards, with row 0 true and row 1 left null.
        var table = Table("", 1, new[] { "Otevreno", "Cas", "Tlak" }, new[] { 0.0, 1.0 }, new[] { 0.0, 0.5 });
        table.Columns.Add("Alarm", typeof(bool));
        table.Rows[0]["Alarm"] = true;

        var vm = new MainViewModel(table);

        // Both 0/1 columns become StairStepSeries, the bool one too despite its null cell, while
        // Tlak with its 0.5 stays a LineSeries.
        Assert.Equal(new[] { typeof(StairStepSeries), typeof(LineSeries), typeof(StairStepSeries) }, vm.SeriesCollection.Select(s => s.Series.GetType()));
    }

    [Fact]
    public void CheckAllAndUncheckAllShowAndHideEverySeries()
    {
        var vm = WithSeries(2);

        vm.UncheckAllCommand.Execute(null);
        Assert.All(vm.SeriesCollection, s => Assert.False(s.Series.IsVisible));
        Assert.Equal("Vše unchecked.", vm.MyModel.Title);

        vm.CheckAllCommand.Execute(null);
        Assert.All(vm.SeriesCollection, s => Assert.True(s.Series.IsVisible));
        Assert.Equal("Vše checked.", vm.MyModel.Title);
    }

    [Fact]
    public void SeriesMovesToAnotherAxisNumberOrSideAndHides()
    {
        var vm = WithSeries(2);
        SeriesModel series = vm.SeriesCollection[0];

        // Setting YAxisIndex also rewrites the OxyPlot series' own YAxisKey and shows the target
        // axis.
        series.YAxisIndex = 4;
        Assert.Equal("YAxisLeft4", ((LineSeries)series.Series).YAxisKey);
        Assert.True(AxisOf(vm, "YAxisLeft4").IsAxisVisible);

        // Moving the series to the right keeps number 4 and hides the left axis, which now has no
        // visible series.
        series.IsRightAxis = true;
        Assert.Equal("YAxisRight4", series.YAxisKey);
        Assert.False(AxisOf(vm, "YAxisLeft4").IsAxisVisible);

        // Hiding the series hides its OxyPlot series and, with no visible series left on it, its
        // axis.
        series.IsVisible = false;
        Assert.False(series.Series.IsVisible);
        Assert.False(AxisOf(vm, "YAxisRight4").IsAxisVisible);
    }

    [Fact]
    public void ResetYAxesPutsEverySeriesOnAxis1()
    {
        var vm = WithSeries(3);
        // Series n starts on YAxisLeft n, so four series use axes 1 to 4.
        Assert.Equal(new[] { "YAxisLeft1", "YAxisLeft2", "YAxisLeft3", "YAxisLeft4" }, Keys(vm));

        vm.ResetYAxesCommand.Execute(null);

        Assert.All(Keys(vm), k => Assert.Equal("YAxisLeft1", k));
        // Alone, axis 1 spans the whole height from 0 to 1.
        Assert.Equal((0.0, 1.0), (AxisOf(vm, "YAxisLeft1").StartPosition, AxisOf(vm, "YAxisLeft1").EndPosition));
        Assert.False(AxisOf(vm, "YAxisLeft2").IsAxisVisible);
        Assert.Equal("Osy Y resetovány na Osa 1 (výchozí).", vm.MyModel.Title);
    }

    [Fact]
    public void RefreshRenumbersTheVisibleAxesOfEachSide()
    {
        var vm = WithSeries(3);
        // Series 0 moves to the right side and series 1 is hidden before the refresh.
        vm.SeriesCollection[0].IsRightAxis = true;
        vm.SeriesCollection[1].IsVisible = false;

        vm.ToggleStackedAxesCommand.Execute(null);

        // Each side is renumbered from 1 in series order: series 0 becomes Right1, and the visible
        // left series 2 and 3 become Left1 and Left2. The hidden series 1 is keyed to Left1 as
        // well.
        Assert.Equal(new[] { "YAxisRight1", "YAxisLeft1", "YAxisLeft1", "YAxisLeft2" }, Keys(vm));
        // The title reports the range used on each side: left axes 1 to 2 and right axis 1.
        Assert.Equal("Režim os: Seřazeno (Left 1-2, Right 1-1) - Refresh dokončen.", vm.MyModel.Title);
    }

    [Fact]
    public void LegendButtonShowsAndHidesTheLegend()
    {
        var vm = WithSeries(1);

        // The legend starts hidden, so the first toggle shows it and the second hides it again.
        vm.ToggleLegendCommand.Execute(null);
        Assert.True(vm.MyModel.IsLegendVisible);
        Assert.Equal("Legenda: Zobrazena", vm.MyModel.Title);

        vm.ToggleLegendCommand.Execute(null);
        Assert.False(vm.MyModel.IsLegendVisible);
    }

    [Fact]
    public void ResetZoomRestoresTheRangeAndLeavesOscilloscopeMode()
    {
        var vm = WithSeries(1);
        // Oscilloscope mode is turned on first, so the test can see the reset turn it off.
        vm.IsOscilloscopeMode = true;
        Axis xAxis = AxisOf(vm, "XAxis");
        // Zooming to 0..1 puts the X range far below the data's DateTimeAxis values; Update(true)
        // carries it into ActualMinimum.
        xAxis.Zoom(0, 1);
        ((IPlotModel)vm.MyModel).Update(true);
        Assert.Equal(0, xAxis.ActualMinimum);

        vm.ResetZoomCommand.Execute(null);
        ((IPlotModel)vm.MyModel).Update(true);

        // Only a lower bound near Start is checked, not an exact minimum.
        Assert.True(xAxis.ActualMinimum > DateTimeAxis.ToDouble(Start) - 1);
        Assert.False(vm.IsOscilloscopeMode);
        Assert.Equal("Režim OSCILOSKOP VYPNUT. Manuální zoom aktivní.", vm.MyModel.Title);
    }

    [Fact]
    public void EachVisibleAxisGetsItsOwnBandWithTheSeriesTitle()
    {
        var vm = WithSeries(2);

        // With three left axes the overlay labels stay off and the titles sit on the axes
        // themselves.
        Assert.False(vm.UseWpfLabels);
        Axis first = AxisOf(vm, "YAxisLeft1"), third = AxisOf(vm, "YAxisLeft3");
        // Three visible left axes split the height into thirds, axis 1 on top: axis 1 spans 2/3 to
        // 1 and axis 3 spans 0 to 1/3.
        Assert.Equal(2 / 3.0, first.StartPosition, 9);
        Assert.Equal(1.0, first.EndPosition, 9);
        Assert.Equal(0.0, third.StartPosition, 9);
        Assert.Equal(1 / 3.0, third.EndPosition, 9);
        Assert.Equal("Poradi", first.Title);
        Assert.Equal(((LineSeries)vm.SeriesCollection[0].Series).Color, first.TitleColor);
        // Axis 4 exists but carries no series, so it is hidden.
        Assert.False(AxisOf(vm, "YAxisLeft4").IsAxisVisible);
    }

    [Fact]
    public void MoreThanFiveLeftAxesGetOverlayLabels()
    {
        var vm = WithSeries(5);

        // Six series give six left axes; that is more than five, so overlay labels take over.
        Assert.True(vm.UseWpfLabels);
        Assert.Equal(Titles(vm), vm.VisibleAxisLabels.Select(l => l.Title));
        // Each band is 1/6 high; the first label belongs to the top band, which starts at 5/6, and
        // sits 0.8 of a band above that, about 0.967.
        Assert.Equal(5 / 6.0 + 0.8 / 6, vm.VisibleAxisLabels[0].StartPosition, 9);
        Assert.Equal(((LineSeries)vm.SeriesCollection[0].Series).Color, vm.VisibleAxisLabels[0].Color);
        // While overlay labels show the titles, the axis titles are emptied.
        Assert.Equal("", AxisOf(vm, "YAxisLeft1").Title);

        // One series moves right, leaving five left axes, which is not more than five, so overlay
        // labels are turned off and their list is cleared.
        vm.SeriesCollection[5].IsRightAxis = true;
        Assert.False(vm.UseWpfLabels);
        Assert.Empty(vm.VisibleAxisLabels);
    }

    [Fact]
    public void MissingOrTooShortCsvFileSetsAnErrorTitle()
    {
        string dir = Directory.CreateTempSubdirectory("chartkit").FullName;
        string missing = Path.Combine(dir, "chybi.csv"), oneLine = Path.Combine(dir, "hlavicka.csv");
        File.WriteAllText(oneLine, "ID;Cas;Napeti");
        var vm = new MainViewModel();

        // A missing file gives an error title that contains its path.
        vm.LoadData(missing);
        Assert.Equal("Chyba: Soubor nenalezen na cestě: " + missing, vm.MyModel.Title);

        // A file with only a header line does not count as enough data.
        vm.LoadData(oneLine);
        Assert.Equal("Chyba: CSV soubor neobsahuje dostatek dat.", vm.MyModel.Title);
    }
}
