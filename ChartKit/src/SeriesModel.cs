/*
 * Wraps an OxyPlot Series and exposes its color, title, Y-axis assignment and visibility as
 * bindable properties. Changes are written through to the series only when it is a LineSeries or
 * StairStepSeries; for other types only the local fields change. The axis assignment is kept
 * twice, as the integer _yAxisIndex and as the key string stored on the series. The YAxisIndex and
 * YAxisKey setters each bring the other into line, and IsRightAxis reads and rewrites the key's
 * side prefix. Each setter raises PropertyChanged for every property it affects.
 */
using OxyPlot;
using OxyPlot.Series;
using System;
using System.ComponentModel;

namespace ChartKit
{
    public class SeriesModel : INotifyPropertyChanged
    { 
        /// <summary>
        /// Defaults to 1. Index 0, which GetAxisIndexFromKey returns for binary-axis keys, is
        /// treated as 1 whenever a key is built.
        /// </summary>
        private int _yAxisIndex = 1;  
        private bool _isVisible = true;
        public Series Series { get; set; }
        private LineSeries GetLineSeries()
        {
            return Series as LineSeries;
        }

        private StairStepSeries GetStairStepSeries()
        {
            return Series as StairStepSeries;
        }

        public OxyColor SeriesWpfColor
        {
            get
            {
                var lineSeries = GetLineSeries();
                if (lineSeries != null)
                {
                    return lineSeries.Color;
                }
                // Series that are neither line nor stair-step series report Transparent.
                return GetStairStepSeries()?.Color ?? OxyColors.Transparent;
            }
        }

        public string Title
        {
            // A fixed fallback title is used when there is no series or it has no title.
            get { return Series?.Title ?? "Neznámá série"; }
        }

        public string DisplayTitleWithAxis
        {
            get { return Title; }
        }
        public int YAxisIndex
        {
            get { return _yAxisIndex; }
            set
            {
                if (_yAxisIndex != value)
                {
                    _yAxisIndex = value;

                    // The field itself may hold 0, but the key is built from 1, giving for example
                    // "YAxisLeft1".
                    int safeIndex = (_yAxisIndex == 0) ? 1 : _yAxisIndex;
                    // The side comes from the current key, so the series stays on its side. For
                    // example, a series on "YAxisRight2" set to index 3 gets "YAxisRight3".
                    string newKey = YAxisHelper.GetAxisKey(!IsRightAxis, safeIndex);

                    var lineSeries = GetLineSeries();
                    var stairSeries = GetStairStepSeries();

                    if (lineSeries != null)
                        lineSeries.YAxisKey = newKey;
                    else if (stairSeries != null)
                        stairSeries.YAxisKey = newKey;

                    OnPropertyChanged(nameof(YAxisIndex));
                    // IsRightAxis is not raised because changing the index never changes the side.
                    OnPropertyChanged(nameof(YAxisKey));
                    OnPropertyChanged(nameof(DisplayTitleWithAxis));
                }
            }
        }
        public string YAxisKey
        {
            get
            {
                // Without a line or stair-step series, this returns "YAxisLeft1". Setting the key
                // on such a series stores nothing, so the getter keeps returning that value.
                return GetLineSeries()?.YAxisKey ?? GetStairStepSeries()?.YAxisKey ?? YAxisHelper.GetAxisKey(true, 1);
            }
            set
            {
                if (YAxisKey != value)
                {
                    var lineSeries = GetLineSeries();
                    var stairSeries = GetStairStepSeries();

                    if (lineSeries != null)
                        lineSeries.YAxisKey = value;
                    else if (stairSeries != null)
                        stairSeries.YAxisKey = value;
                    // "YAxisRight4" gives 4. A "BinaryAxis" key gives 0, which is stored as 1.
                    int idx = YAxisHelper.GetAxisIndexFromKey(value);
                    int safeIdx = (idx == 0) ? 1 : idx; 

                    if (_yAxisIndex != safeIdx)
                    {
                        _yAxisIndex = safeIdx;
                        OnPropertyChanged(nameof(YAxisIndex));
                    }

                    OnPropertyChanged(nameof(YAxisKey));
                    OnPropertyChanged(nameof(DisplayTitleWithAxis));
                    OnPropertyChanged(nameof(IsRightAxis));
                }
            }
        }

        public bool IsRightAxis
        {
            get { return YAxisKey?.StartsWith("YAxisRight") ?? false; }
            set
            {
                bool currentIsRight = YAxisKey?.StartsWith("YAxisRight") ?? false;
                if (currentIsRight != value)
                {
                    // Flips the side and keeps the index, so left index 2 becomes "YAxisRight2".
                    // The YAxisKey setter then raises IsRightAxis.
                    YAxisKey = YAxisHelper.GetAxisKey(!value, _yAxisIndex);
                }
            }
        }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    var line = GetLineSeries();
                    var stair = GetStairStepSeries();
                    // For other series types only _isVisible changes; nothing is written to the
                    // series.
                    if (line != null) line.IsVisible = _isVisible;
                    else if (stair != null) stair.IsVisible = _isVisible;
                    OnPropertyChanged(nameof(IsVisible));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
