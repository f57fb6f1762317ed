// Stand-in for Trirand.Web.Mvc (jqSuite), which no package registry here serves.
// Covers the chart enums with the values the project names. Some copies of the report
// services spell values in lower case (center, horizontal, bottom), so both spellings are here.
namespace Trirand.Web.Mvc
{
    // default(ChartType) is used by callers: Line comes first.
    public enum ChartType { Line, Area, Bar, Column, Pie, StackedColumn }

    public enum ChartHorizontalAlign { Left, Center, Right, center }

    public enum ChartVerticalAlign { Top, Bottom, bottom }

    public enum ChartLegendLayout { Horizontal, Vertical, horizontal }

    public enum ChartSeriesStacking { Normal, Percent }
}
