// Stand-in for Microcharts and Microcharts.Forms, which are not served here: the chart data that HistoricPage
// sets. It draws nothing; stubs/Host prints the entries.
using System.Collections.Generic;
using SkiaSharp;

namespace Microcharts
{
    public class ChartEntry
    {
        public ChartEntry(float value) => Value = value;

        public float Value { get; }
        public string Label { get; set; }
        public string ValueLabel { get; set; }
        public SKColor ValueLabelColor { get; set; }
        public SKColor Color { get; set; }
    }

    public abstract class Chart
    {
        public IEnumerable<ChartEntry> Entries { get; set; }
    }

    public class LineChart : Chart
    {
    }
}

namespace Microcharts.Forms
{
    public class ChartView : Xamarin.Forms.View
    {
        public Chart Chart { get; set; }
    }
}
