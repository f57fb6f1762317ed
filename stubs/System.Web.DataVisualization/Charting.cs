// Stand-in for System.Web.DataVisualization (System.Web.UI.DataVisualization.Charting), the ASP.NET chart control,
// which Mono does not have. Only what Components/ConvertChart.cs calls: a Chart with titles, chart areas (custom
// X labels), column / line / pie series and a legend, drawn with System.Drawing and saved as a PNG by SaveImage.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;

namespace System.Web.UI.DataVisualization.Charting
{
    public enum SeriesChartType
    {
        Line,
        Column,
        Pie
    }

    public enum ChartImageType
    {
        Png
    }

    public enum Docking
    {
        Bottom
    }

    public enum DateTimeIntervalType
    {
        Seconds
    }

    public class Title
    {
        public Title(string text)
        {
            Text = text;
        }

        internal string Text { get; private set; }
        public Font Font { get; set; }
    }

    public class Legend
    {
        public StringAlignment Alignment { get; set; }
        public Font Font { get; set; }
        public Docking Docking { get; set; }
    }

    public class CustomLabelsCollection
    {
        internal readonly List<Tuple<double, double, string>> Labels = new List<Tuple<double, double, string>>();

        public void Add(double fromPosition, double toPosition, string text)
        {
            Labels.Add(Tuple.Create(fromPosition, toPosition, text));
        }
    }

    public class Axis
    {
        private readonly CustomLabelsCollection customLabels = new CustomLabelsCollection();

        public CustomLabelsCollection CustomLabels { get { return customLabels; } }
        /// <summary>
        /// Stored but never read: X positions come from point indexes, unlike the chart control,
        /// which uses this to space the intervals of a date-time axis.
        /// </summary>
        public DateTimeIntervalType IntervalType { get; set; }
    }

    public class ChartArea
    {
        private readonly Axis axisX = new Axis();
        private readonly Axis axisY = new Axis();

        public Axis AxisX { get { return axisX; } }
        /// <summary>
        /// Custom labels added to AxisY are never drawn in this stub, unlike the chart control,
        /// which shows them along the value axis.
        /// </summary>
        public Axis AxisY { get { return axisY; } }
    }

    public class DataPoint
    {
        public double[] YValues { get; set; }
        public string Name { get; set; }
        public bool IsValueShownAsLabel { get; set; }
        public Font Font { get; set; }
        public string Label { get; set; }
        public string LegendText { get; set; }

        internal double Value { get { return YValues != null && YValues.Length > 0 ? YValues[0] : 0; } }

        // the text shown at the point, if any
        internal string Text
        {
            get
            {
                // Returned word for word, unlike the chart control, which replaces keywords such
                // as #VALY or #PERCENT in a point label before showing it.
                if (!string.IsNullOrEmpty(Label))
                    return Label;
                return IsValueShownAsLabel ? Value.ToString(CultureInfo.CurrentCulture) : null;
            }
        }
    }

    public class Series
    {
        private readonly List<DataPoint> points = new List<DataPoint>();

        public string Name { get; set; }
        public SeriesChartType ChartType { get; set; }
        public List<DataPoint> Points { get { return points; } }
    }

    public class Chart
    {
        private static readonly Color[] Palette =
        {
            Color.FromArgb(65, 140, 240), Color.FromArgb(252, 180, 65), Color.FromArgb(224, 64, 10),
            Color.FromArgb(5, 100, 146), Color.FromArgb(191, 191, 191), Color.FromArgb(26, 59, 105),
            Color.FromArgb(255, 227, 130), Color.FromArgb(18, 156, 221), Color.FromArgb(202, 107, 75),
            Color.FromArgb(0, 92, 219), Color.FromArgb(243, 210, 136), Color.FromArgb(80, 99, 129)
        };

        private readonly List<Title> titles = new List<Title>();
        private readonly List<ChartArea> chartAreas = new List<ChartArea>();
        private readonly List<Series> series = new List<Series>();
        private readonly List<Legend> legends = new List<Legend>();

        public Chart()
        {
            Width = 300;
            Height = 300;
        }

        public int Width { get; set; }
        public int Height { get; set; }
        public List<Title> Titles { get { return titles; } }
        public List<ChartArea> ChartAreas { get { return chartAreas; } }
        public List<Series> Series { get { return series; } }
        public List<Legend> Legends { get { return legends; } }
        public ChartImageType ImageType { get; set; }

        // The callers write Windows paths (folder + "\\" + name + ".png"): a backslash is taken as the directory separator,
        // as on Windows; iTextSharp reads the same path, given as an <img src>, the same way.
        public void SaveImage(string imageFileName)
        {
            using (var bitmap = Draw())
                bitmap.Save(imageFileName.Replace('\\', System.IO.Path.DirectorySeparatorChar), ImageFormat.Png);
        }

        private Bitmap Draw()
        {
            var bitmap = new Bitmap(Math.Max(Width, 1), Math.Max(Height, 1));
            using (var g = Graphics.FromImage(bitmap))
            using (var defaultFont = new Font(FontFamily.GenericSansSerif, 8))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                g.Clear(Color.White);
                var area = new RectangleF(4, 4, bitmap.Width - 8, bitmap.Height - 8);

                foreach (var title in titles)
                {
                    var font = title.Font ?? defaultFont;
                    var size = g.MeasureString(title.Text ?? "", font, (int)area.Width);
                    g.DrawString(title.Text ?? "", font, Brushes.Black, new RectangleF(area.X, area.Y, area.Width, size.Height),
                        new StringFormat { Alignment = StringAlignment.Center });
                    area = new RectangleF(area.X, area.Y + size.Height + 2, area.Width, area.Height - size.Height - 2);
                }

                // Only the first legend is drawn, and it is always docked at the bottom whatever
                // Docking says, unlike the chart control, which draws every legend and docks one
                // on the right by default.
                if (legends.Count > 0)
                    area = DrawLegend(g, legends[0], legends[0].Font ?? defaultFont, area);

                var pie = series.FirstOrDefault(s => s.ChartType == SeriesChartType.Pie);
                if (pie != null)
                    DrawPie(g, pie, defaultFont, area);
                else if (series.Count > 0)
                    DrawAxes(g, defaultFont, area);
            }
            return bitmap;
        }

        // legend entries: for a pie, its points; otherwise one per series
        private List<Tuple<string, Color>> LegendEntries()
        {
            var entries = new List<Tuple<string, Color>>();
            var pie = series.FirstOrDefault(s => s.ChartType == SeriesChartType.Pie);
            if (pie != null)
            {
                for (int i = 0; i < pie.Points.Count; i++)
                    entries.Add(Tuple.Create(pie.Points[i].LegendText ?? "", Palette[i % Palette.Length]));
            }
            else
            {
                for (int i = 0; i < series.Count; i++)
                    entries.Add(Tuple.Create(series[i].Name ?? "Series" + (i + 1), Palette[i % Palette.Length]));
            }
            return entries;
        }

        // draws the legend docked at the bottom of the area and returns what is left above it
        private RectangleF DrawLegend(Graphics g, Legend legend, Font font, RectangleF area)
        {
            var entries = LegendEntries();
            if (entries.Count == 0)
                return area;

            float box = font.GetHeight(g) * 0.7f;
            float lineHeight = font.GetHeight(g) + 2;
            // lay the entries out in lines that fit the width
            var lines = new List<List<Tuple<string, Color, float>>> { new List<Tuple<string, Color, float>>() };
            float lineWidth = 0;
            foreach (var e in entries)
            {
                float w = box + 4 + g.MeasureString(e.Item1, font).Width + 10;
                if (lineWidth + w > area.Width && lines[lines.Count - 1].Count > 0)
                {
                    lines.Add(new List<Tuple<string, Color, float>>());
                    lineWidth = 0;
                }
                lines[lines.Count - 1].Add(Tuple.Create(e.Item1, e.Item2, w));
                lineWidth += w;
            }

            float top = area.Bottom - lines.Count * lineHeight;
            for (int l = 0; l < lines.Count; l++)
            {
                float total = lines[l].Sum(e => e.Item3);
                float x = area.X;
                if (legend.Alignment == StringAlignment.Center)
                    x += (area.Width - total) / 2;
                else if (legend.Alignment == StringAlignment.Far)
                    x += area.Width - total;
                float y = top + l * lineHeight;
                foreach (var e in lines[l])
                {
                    using (var brush = new SolidBrush(e.Item2))
                        g.FillRectangle(brush, x, y + (lineHeight - box) / 2, box, box);
                    g.DrawString(e.Item1, font, Brushes.Black, x + box + 4, y);
                    x += e.Item3;
                }
            }
            return new RectangleF(area.X, area.Y, area.Width, Math.Max(top - area.Y - 4, 1));
        }

        private void DrawPie(Graphics g, Series pie, Font defaultFont, RectangleF area)
        {
            double total = pie.Points.Sum(p => Math.Abs(p.Value));
            float diameter = Math.Min(area.Width, area.Height) - 4;
            if (diameter <= 0)
                return;
            var circle = new RectangleF(area.X + (area.Width - diameter) / 2, area.Y + (area.Height - diameter) / 2, diameter, diameter);
            if (total <= 0)
            {
                g.DrawEllipse(Pens.Gray, circle);
                return;
            }

            float start = -90;
            for (int i = 0; i < pie.Points.Count; i++)
            {
                float sweep = (float)(Math.Abs(pie.Points[i].Value) / total * 360);
                using (var brush = new SolidBrush(Palette[i % Palette.Length]))
                    g.FillPie(brush, circle.X, circle.Y, circle.Width, circle.Height, start, sweep);
                g.DrawPie(Pens.White, circle.X, circle.Y, circle.Width, circle.Height, start, sweep);
                start += sweep;
            }

            // labels at the middle of each slice
            start = -90;
            foreach (var point in pie.Points)
            {
                float sweep = (float)(Math.Abs(point.Value) / total * 360);
                var text = point.Text;
                if (!string.IsNullOrEmpty(text) && sweep > 0)
                {
                    double angle = (start + sweep / 2) * Math.PI / 180;
                    float r = diameter / 2 * 0.62f;
                    var font = point.Font ?? defaultFont;
                    var size = g.MeasureString(text, font);
                    float cx = circle.X + diameter / 2 + (float)(Math.Cos(angle) * r);
                    float cy = circle.Y + diameter / 2 + (float)(Math.Sin(angle) * r);
                    g.DrawString(text, font, Brushes.Black, cx - size.Width / 2, cy - size.Height / 2);
                }
                start += sweep;
            }
        }

        // column and line series over a value axis starting at zero, categories along X
        private void DrawAxes(Graphics g, Font font, RectangleF area)
        {
            int categories = series.Max(s => s.Points.Count);
            if (categories == 0)
                return;
            var values = series.SelectMany(s => s.Points.Select(p => p.Value)).ToList();
            // The value axis always reaches zero and gets five evenly spaced ticks between the
            // extremes; for values 3 and 17 the ticks are 0, 4.25, 8.5, 12.75 and 17, where the
            // chart control would pick rounded intervals.
            double max = Math.Max(values.Max(), 0);
            double min = Math.Min(values.Min(), 0);
            if (max == min)
                max = min + 1;

            // room for the value labels at the left and the category labels below
            var ticks = Enumerable.Range(0, 5).Select(i => min + (max - min) * i / 4).ToList();
            float left = ticks.Max(t => g.MeasureString(FormatTick(t), font).Width) + 4;
            float bottom = font.GetHeight(g) + 4;
            // and above, for the labels over the highest points
            float top = 4;
            foreach (var p in series.SelectMany(s => s.Points).Where(p => !string.IsNullOrEmpty(p.Text)))
                top = Math.Max(top, g.MeasureString(p.Text, p.Font ?? font).Height + 4);
            var plot = new RectangleF(area.X + left, area.Y + top, area.Width - left - 4, area.Height - bottom - top);
            if (plot.Width <= 0 || plot.Height <= 0)
                return;

            Func<double, float> yOf = v => plot.Bottom - (float)((v - min) / (max - min) * plot.Height);
            foreach (var t in ticks)
            {
                float y = yOf(t);
                g.DrawLine(Pens.Gainsboro, plot.Left, y, plot.Right, y);
                var text = FormatTick(t);
                var size = g.MeasureString(text, font);
                g.DrawString(text, font, Brushes.Black, plot.Left - size.Width - 2, y - size.Height / 2);
            }
            g.DrawLine(Pens.Black, plot.Left, plot.Top, plot.Left, plot.Bottom);
            g.DrawLine(Pens.Black, plot.Left, yOf(0), plot.Right, yOf(0));

            // category k (0-based) sits at X position k + 1; a custom label spans [from, to] around it
            float slot = plot.Width / categories;
            // Only the first chart area's custom labels are used, and every series is drawn in one
            // plot, unlike the chart control, which draws each chart area separately.
            var xLabels = chartAreas.Count > 0 ? chartAreas[0].AxisX.CustomLabels.Labels : new List<Tuple<double, double, string>>();
            foreach (var label in xLabels)
            {
                double from = label.Item1 - 0.5, to = label.Item2 - 0.5;
                float x1 = plot.Left + (float)from * slot, x2 = plot.Left + (float)to * slot;
                if (x2 < plot.Left || x1 > plot.Right)
                    continue;
                g.DrawString(label.Item3 ?? "", font, Brushes.Black, new RectangleF(x1, plot.Bottom + 2, x2 - x1, bottom),
                    new StringFormat { Alignment = StringAlignment.Center, Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap });
            }

            var columns = series.Where(s => s.ChartType == SeriesChartType.Column).ToList();
            float barWidth = columns.Count > 0 ? slot * 0.8f / columns.Count : 0;
            for (int si = 0; si < series.Count; si++)
            {
                var s = series[si];
                var color = Palette[si % Palette.Length];
                if (s.ChartType == SeriesChartType.Column)
                {
                    int ci = columns.IndexOf(s);
                    for (int k = 0; k < s.Points.Count; k++)
                    {
                        float x = plot.Left + k * slot + slot * 0.1f + ci * barWidth;
                        float y1 = yOf(s.Points[k].Value), y0 = yOf(0);
                        using (var brush = new SolidBrush(color))
                            g.FillRectangle(brush, x, Math.Min(y0, y1), barWidth, Math.Abs(y0 - y1));
                        DrawPointLabel(g, s.Points[k], font, x + barWidth / 2, Math.Min(y0, y1));
                    }
                }
                else
                {
                    var pts = s.Points.Select((p, k) => new PointF(plot.Left + (k + 0.5f) * slot, yOf(p.Value))).ToArray();
                    using (var pen = new Pen(color, 2))
                    {
                        if (pts.Length > 1)
                            g.DrawLines(pen, pts);
                    }
                    using (var brush = new SolidBrush(color))
                    {
                        for (int k = 0; k < pts.Length; k++)
                        {
                            // Each line point gets a 6 px dot, unlike the chart control, whose
                            // line series show no markers unless MarkerStyle is set.
                            g.FillEllipse(brush, pts[k].X - 3, pts[k].Y - 3, 6, 6);
                            DrawPointLabel(g, s.Points[k], font, pts[k].X, pts[k].Y - 3);
                        }
                    }
                }
            }
        }

        private static void DrawPointLabel(Graphics g, DataPoint point, Font defaultFont, float centerX, float top)
        {
            var text = point.Text;
            if (string.IsNullOrEmpty(text))
                return;
            var font = point.Font ?? defaultFont;
            var size = g.MeasureString(text, font);
            g.DrawString(text, font, Brushes.Black, centerX - size.Width / 2, top - size.Height);
        }

        private static string FormatTick(double value)
        {
            return value.ToString(Math.Abs(value) >= 100 || value == Math.Floor(value) ? "N0" : "N2", CultureInfo.CurrentCulture);
        }
    }
}
