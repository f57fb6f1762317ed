// Stand-in for Trirand.Web.Mvc (jqSuite), which no package registry here serves.
// Covers JQChart and the Chart* settings classes with only the members the project's
// report services set and Components/ConvertChart.cs reads. They only hold values;
// TrirandHtmlHelper draws them as plain HTML.
using System.Collections.Generic;
using System.Web.UI.WebControls;

namespace Trirand.Web.Mvc
{
    /// <summary>
    /// Of these settings, the shown TrirandHtmlHelper draws only Title.Text, SubTitle.Text, the
    /// first XAxis entry's Categories, and each series' Name and point values, as a table. Type,
    /// Width, Height, Inverted, axis titles and limits, tooltips, legend, plot options, colors and
    /// Exporting are held but never drawn, unlike the library, which builds a chart from them.
    /// </summary>
    public class JQChart
    {
        public string ID { get; set; }
        public ChartType Type { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string ClassName { get; set; }
        public bool Inverted { get; set; }
        public ChartTitleSettings Title { get; set; }
        public ChartTitleSettings SubTitle { get; set; }
        public List<ChartXAxisSettings> XAxis { get; set; }
        public List<ChartYAxisSettings> YAxis { get; set; }
        public List<ChartSeriesSettings> Series { get; set; }
        public ChartToolTipSettings ToolTip { get; set; }
        public ChartLegendSettings Legend { get; set; }
        public ChartPlotOptionsSettings PlotOptions { get; set; }
        // Callers write "chart.Exporting.enabled = false" and "Exporting = { enabled = false }": never null.
        public ChartExportingSettings Exporting { get; set; } = new ChartExportingSettings();
    }

    public class ChartExportingSettings
    {
        public bool enabled { get; set; } = true;
    }

    public class ChartTitleSettings
    {
        public string Text { get; set; }
        public ChartHorizontalAlign Align { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
    }

    public class ChartXAxisSettings
    {
        public List<string> Categories { get; set; }
    }

    public class ChartYAxisSettings
    {
        public ChartTitleSettings Title { get; set; }
        public int Min { get; set; }
        public int TickInterval { get; set; }
        public ChartLabelSettings Labels { get; set; }
    }

    public class ChartLabelSettings
    {
        public string Formatter { get; set; }
    }

    public class ChartSeriesSettings
    {
        public string Name { get; set; }
        public string Stack { get; set; }
        public string Color { get; set; }
        public ChartType Type { get; set; }
        public int InnerSize { get; set; }
        // Assigned both List<ChartPoint> and IEnumerable<ChartPoint>.
        public IEnumerable<ChartPoint> Data { get; set; }
    }

    public class ChartPoint
    {
        // X gets a label (string) or, from FromCollection, the value itself; Y gets int or decimal.
        public object X { get; set; }
        public object Y { get; set; }
        public string Color { get; set; }
    }

    public class ChartToolTipSettings
    {
        public string Formatter { get; set; }
    }

    public class ChartLegendSettings
    {
        public bool Enabled { get; set; }
        public ChartLegendLayout Layout { get; set; }
        public ChartHorizontalAlign Align { get; set; }
        public ChartVerticalAlign VerticalAlign { get; set; }
        public string BackgroundColor { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public bool Floating { get; set; }
        public bool Shadow { get; set; }
    }

    public class ChartPlotOptionsSettings
    {
        public ChartColumnSettings Column { get; set; }
        public ChartPieSettings Pie { get; set; }
        public ChartAreaSettings Area { get; set; }
        public ChartSeriesPlotSettings Series { get; set; }
    }

    public class ChartColumnSettings
    {
        public ChartDataLabelSettings DataLabels { get; set; }
    }

    public class ChartPieSettings
    {
        public bool AllowPointSelect { get; set; }
        public string Cursor { get; set; }
        public bool ShowInLegend { get; set; }
        public Unit Size { get; set; }
        public ChartDataLabelSettings DataLabels { get; set; }
    }

    public class ChartAreaSettings
    {
        public ChartSeriesStacking Stacking { get; set; }
    }

    public class ChartSeriesPlotSettings
    {
        public string cursor { get; set; }
        public ChartPlotOptionsClientSideEvents events { get; set; }
    }

    public class ChartPlotOptionsClientSideEvents
    {
        public string Click { get; set; }
    }

    public class ChartDataLabelSettings
    {
        public bool Enabled { get; set; }
        public string Formatter { get; set; }
        public string Color { get; set; }
        public int Y { get; set; }
    }
}
