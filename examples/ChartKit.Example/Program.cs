using System;
using System.Data;
using System.Windows;
using ChartKit;

// Opens ChartWindow over a table of one hour of samples: ID, time in column 1, a temperature and
// a 0/1 relay state.
public static class Program
{
    [STAThread]
    public static void Main()
    {
        var table = new DataTable("Mereni");
        table.Columns.Add("ID", typeof(int));
        table.Columns.Add("Cas", typeof(DateTime));
        table.Columns.Add("Teplota", typeof(double));
        table.Columns.Add("Rele", typeof(bool));

        DateTime start = DateTime.Today.AddHours(8);
        for (int i = 0; i < 60; i++)
        {
            table.Rows.Add(i, start.AddMinutes(i), 20 + 5 * Math.Sin(i / 10.0), i % 20 < 10);
        }

        new Application().Run(new ChartWindow(table));
    }
}
