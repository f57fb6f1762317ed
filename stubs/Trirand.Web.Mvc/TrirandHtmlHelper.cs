// Stand-in for Trirand.Web.Mvc (jqSuite), which no package registry here serves.
// Covers the view helper @Html.Trirand().JQChart(chart, "id"). The browser chart renderer is not
// rebuilt: the chart is drawn as plain HTML (title, subtitle, a table of categories and series values).
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Mvc;

namespace Trirand.Web.Mvc
{
    public static class TrirandHtmlExtensions
    {
        public static TrirandHtmlHelper Trirand(this HtmlHelper html)
        {
            return new TrirandHtmlHelper();
        }
    }

    public class TrirandHtmlHelper
    {
        /// <summary>
        /// Type, Width, Height, colors, legend, tooltip, axis and plot settings are all ignored
        /// here, while the library's chart applies them.
        /// </summary>
        public MvcHtmlString JQChart(JQChart chart, string id)
        {
            var sb = new StringBuilder();
            sb.Append("<div id=\"").Append(Enc(id)).Append("\" class=\"jqchart\">");
            if (chart.Title != null && !string.IsNullOrEmpty(chart.Title.Text))
                sb.Append("<div class=\"jqchart-title\">").Append(Enc(chart.Title.Text)).Append("</div>");
            if (chart.SubTitle != null && !string.IsNullOrEmpty(chart.SubTitle.Text))
                sb.Append("<div class=\"jqchart-subtitle\">").Append(Enc(chart.SubTitle.Text)).Append("</div>");

            var series = chart.Series ?? new System.Collections.Generic.List<ChartSeriesSettings>();
            var axis = chart.XAxis == null ? null : chart.XAxis.FirstOrDefault();
            var labels = axis != null && axis.Categories != null && axis.Categories.Count > 0
                ? axis.Categories.Cast<object>()
                // No categories: the X of points that carry a Y is their label.
                : series.Where(s => s.Data != null).Select(s => s.Data).FirstOrDefault()?.Select(p => p.Y != null ? p.X : null)
                  ?? Enumerable.Empty<object>();

            sb.Append("<table><tr><th></th>");
            foreach (var label in labels)
                sb.Append("<th>").Append(Enc(label)).Append("</th>");
            sb.Append("</tr>");
            foreach (var s in series)
            {
                sb.Append("<tr><th>").Append(Enc(s.Name)).Append("</th>");
                if (s.Data != null)
                    foreach (var p in s.Data)
                        sb.Append("<td>").Append(Enc(p.Y ?? p.X)).Append("</td>");
                sb.Append("</tr>");
            }
            sb.Append("</table></div>");
            return MvcHtmlString.Create(sb.ToString());
        }

        private static string Enc(object value)
        {
            return HttpUtility.HtmlEncode(Convert.ToString(value));
        }
    }
}
