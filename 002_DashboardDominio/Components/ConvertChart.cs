/*
 * Turns a JQChart object into a PNG file using the ASP.NET charting control, under a folder per
 * instance below ~/Files/Temp. A public conversion call stores the chart, size and legend flag in
 * instance fields, picks a private builder by chart type, then sets the size and title and saves
 * the file. The builders read those fields instead of taking parameters, so they only work after a
 * conversion call has set them. Creating an instance deletes that folder, and deleteFolder removes
 * it again.
 */
using System.Web.UI.DataVisualization.Charting;
using Trirand.Web.Mvc;
using System.Web;
using System.IO;
using System;
using System.Drawing;
using System.Linq;

namespace Dashboard.Dominio.Components
{
    internal class ConvertChart
    {
        /// <summary>
        /// Chart being converted. Each conversion call sets it first and the private builders then
        /// read it, so the builders always see the chart from the latest call.
        /// </summary>
        private JQChart _chart { get; set; }
        private string _folder { get; set; }

        /// <summary>
        /// Legend flag from the latest conversion call. The builders read it to decide whether to
        /// add a legend docked at the bottom. height and width are stored too, but the image size
        /// is applied from the method parameters.
        /// </summary>
        private bool showLegend { get; set; }
        private int height { get; set; }
        private int? width { get; set; }

        /// <summary>
        /// Every new instance starts by deleting any existing folder of the same name, so images
        /// left there by an earlier instance are lost.
        /// </summary>
        public ConvertChart(string folder)
        {
            _folder = folder;
            ClearFolder();
        }

        public void ClearFolder()
        {
            // Relies on HttpContext.Current, so it only works inside a web request. The recursive
            // delete removes files and subfolders.
            var path = HttpContext.Current.Server.MapPath("~/Files/Temp/" + _folder);
            if (Directory.Exists(path))
                Directory.Delete(path, true);
        }

        /// <summary>
        /// Returns the physical file path built from MapPath, not a URL. The file is named imgName
        /// plus ".png".
        /// </summary>
        public string ConvertToImage(JQChart chart, string imgName, int height, int? width = null, bool showLegend = true)
        {
            this.showLegend = showLegend;
            this.height = height;
            this.width = width;
            _chart = chart;
            var caminho = string.Empty;
            var img = new System.Web.UI.DataVisualization.Charting.Chart();

            // Type holds one value, so at most one of these three separate checks replaces the
            // empty chart created above. Any other type keeps that empty chart.
            if (_chart.Type.Equals(ChartType.Pie))
                img = ConvertPie();

            if (_chart.Type.Equals(ChartType.Column))
                img = ConvertColumn();

            if (_chart.Type.Equals(ChartType.Line))
                img = ConvertLine();

            // The folder is created here, when a file is written, because the constructor may have
            // deleted it.
            var caminhoUrl = HttpContext.Current.Server.MapPath("~/Files/Temp/" + _folder);
            if (!Directory.Exists(caminhoUrl))
                Directory.CreateDirectory(caminhoUrl);
            caminho = caminhoUrl + "\\" + imgName + ".png";
            // Height is always applied. Width keeps the control's default when none is given.
            img.Height = height;
            if (width != null)
                img.Width = width.Value;

            // The title comes from the JQChart's own title text. The time variant uses a
            // sans-serif font instead.
            var t = new Title(chart.Title.Text) { Font = new Font(FontFamily.GenericSerif, 17) };
            img.Titles.Add(t);

            img.SaveImage(caminhoUrl + "\\" + imgName + ".png");


            return caminho;
        }

        /// <summary>
        /// Builds one line series per JQChart series. Each point's X value is converted through its
        /// string form to a double and plotted as the Y value. Points carry no X value, so they are
        /// placed by position.
        /// </summary>
        private Chart ConvertLine()
        {
            var img = new Chart();
            var ar = new ChartArea();
            img.ChartAreas.Add(ar);

            // Each custom label spans half a unit on each side of a whole number, so each category
            // name centres under one point. For categories A, B and C the ranges are 0.5–1.5,
            // 1.5–2.5 and 2.5–3.5, centred on positions 1, 2 and 3. Only the first X axis is read.
            var contagemAxisX = 0.5;

            foreach (var x in _chart.XAxis.First().Categories)
            {
                ar.AxisX.CustomLabels.Add(contagemAxisX, contagemAxisX + 1, x);
                contagemAxisX++;
            }

            foreach (var item in _chart.Series)
            {
                var serie = new Series();
                serie.ChartType = SeriesChartType.Line;

                serie.Name = item.Name;
                foreach (var data in item.Data)
                {
                    serie.Points.Add(new DataPoint { YValues = new[] { Convert.ToDouble(data.X.ToString()) }, Name = "teste" });
                }
                img.Series.Add(serie);
            }

            if (showLegend)
            {
                var le = new Legend();
                le.Alignment = StringAlignment.Center;
                le.Font = new Font(FontFamily.GenericSerif, 17);
                le.Docking = Docking.Bottom;
                img.Legends.Add(le);
            }

            img.ImageType = ChartImageType.Png;

            return img;
        }

        /// <summary>
        /// Same layout as the line builder, but with column series and a value label drawn on every
        /// column.
        /// </summary>
        private Chart ConvertColumn()
        {
            var img = new Chart();
            var ar = new ChartArea();
            img.ChartAreas.Add(ar);

            var contagemAxisX = 0.5;

            foreach (var x in _chart.XAxis.First().Categories)
            {
                ar.AxisX.CustomLabels.Add(contagemAxisX, contagemAxisX + 1, x);
                contagemAxisX++;
            }

            foreach (var item in _chart.Series)
            {
                var serie = new Series();
                serie.ChartType = SeriesChartType.Column;
                serie.Name = item.Name;
                foreach (var data in item.Data)
                {
                    // The label formats the value with "N" (current culture, two decimals) and
                    // adds a percent sign, so 12.5 becomes "12.50%" where the decimal separator is
                    // a dot. The value is not scaled, so it must already be a percentage.
                    serie.Points.Add(new DataPoint { YValues = new[] { Convert.ToDouble(data.X.ToString()) }, IsValueShownAsLabel = true, Font = new Font(FontFamily.GenericSerif, 17), Label = Convert.ToDecimal(data.X.ToString()).ToString("N") + "%" });
                }
                img.Series.Add(serie);
            }

            if (showLegend)
            {
                var le = new Legend();
                le.Alignment = StringAlignment.Center;
                le.Font = new Font(FontFamily.GenericSerif, 17);
                le.Docking = Docking.Bottom;
                img.Legends.Add(le);
            }

            img.ImageType = ChartImageType.Png;

            return img;
        }

        /// <summary>
        /// Column builder for values in seconds, used only by ConvertToImageTime. Bar heights use
        /// the raw seconds, while the labels show hours and minutes.
        /// </summary>
        private Chart ConvertColumnTime()
        {
            var img = new Chart();
            var ar = new ChartArea();
            img.ChartAreas.Add(ar);

            var contagemAxisX = 0.5;

            foreach (var x in _chart.XAxis.First().Categories)
            {
                ar.AxisX.CustomLabels.Add(contagemAxisX, contagemAxisX + 1, x);
                ar.AxisY.IntervalType = DateTimeIntervalType.Seconds;
                contagemAxisX++;
            }

            foreach (var item in _chart.Series)
            {
                var serie = new Series();
                serie.ChartType = SeriesChartType.Column;
                serie.Name = item.Name;
                foreach (var data in item.Data)
                {
                    // Traced: 5430 seconds is 1 h 30 min 30 s and shows "01:30". Seconds are
                    // dropped, and TotalHours keeps counting past one day, so 90000 seconds shows
                    // "25:00".
                    var teste = TimeSpan.FromSeconds((int)data.X);
                    serie.Points.Add(new DataPoint { YValues = new[] { Convert.ToDouble((int)data.X) }, IsValueShownAsLabel = true, Font = new Font(FontFamily.GenericSansSerif, 12), Label = ((int)teste.TotalHours).ToString("00") + ":" + teste.Minutes.ToString("00") });
                }
                img.Series.Add(serie);
            }

            if (showLegend)
            {
                var le = new Legend();
                le.Alignment = StringAlignment.Center;
                le.Font = new Font(FontFamily.GenericSansSerif, 13);
                le.Docking = Docking.Bottom;
                img.Legends.Add(le);
            }

            img.ImageType = ChartImageType.Png;

            return img;
        }

        /// <summary>
        /// Builds a pie from the first JQChart series only. Other series are ignored and no custom
        /// axis labels are added.
        /// </summary>
        private Chart ConvertPie()
        {
            var img = new Chart();
            var ar = new ChartArea();
            img.ChartAreas.Add(ar);

            var serie = new Series();
            serie.ChartType = SeriesChartType.Pie;

            foreach (var data in _chart.Series.First().Data)
            {
                // Here Y gives the slice size and its formatted label, so 40 shows "40.00%". X
                // becomes the slice's legend text.
                serie.Points.Add(new DataPoint { YValues = new[] { Convert.ToDouble(data.Y.ToString()) }, LegendText = data.X.ToString(), Label = Convert.ToDecimal(data.Y.ToString()).ToString("N") + "%", Font = new Font(FontFamily.GenericSerif, 17) });
            }

            if (showLegend)
            {
                var le = new Legend();
                le.Font = new Font(FontFamily.GenericSerif, 17);
                le.Alignment = StringAlignment.Center;
                le.Docking = Docking.Bottom;
                img.Legends.Add(le);
            }
            img.Series.Add(serie);

            img.ImageType = ChartImageType.Png;

            return img;
        }

        /// <summary>
        /// Removes the image folder if it exists. Its files are deleted one by one before the
        /// recursive directory delete.
        /// </summary>
        public void deleteFolder()
        {
            string folder = HttpContext.Current.Server.MapPath("~/Files/Temp/" + this._folder);
            if (Directory.Exists(folder))
            {
                DirectoryInfo di = new DirectoryInfo(folder);
                foreach (FileInfo file in di.GetFiles())
                {
                    file.Delete();
                }
                Directory.Delete(folder, true);
            }

        }

        /// <summary>
        /// Same flow as ConvertToImage, except that column charts go through the seconds-based
        /// builder and the title uses a sans-serif font.
        /// </summary>
        public string ConvertToImageTime(JQChart chart, string imgName, int height, int? width = null, bool showLegend = true)
        {
            this.showLegend = showLegend;
            this.height = height;
            this.width = width;
            _chart = chart;
            var caminho = string.Empty;
            var img = new System.Web.UI.DataVisualization.Charting.Chart();

            if (_chart.Type.Equals(ChartType.Pie))
                img = ConvertPie();

            if (_chart.Type.Equals(ChartType.Column))
                img = ConvertColumnTime();

            if (_chart.Type.Equals(ChartType.Line))
                img = ConvertLine();

            var caminhoUrl = HttpContext.Current.Server.MapPath("~/Files/Temp/" + _folder);
            if (!Directory.Exists(caminhoUrl))
                Directory.CreateDirectory(caminhoUrl);
            caminho = caminhoUrl + "\\" + imgName + ".png";
            img.Height = height;
            if (width != null)
                img.Width = width.Value;

            var t = new Title(chart.Title.Text) { Font = new Font(FontFamily.GenericSansSerif, 17) };
            img.Titles.Add(t);

            img.SaveImage(caminhoUrl + "\\" + imgName + ".png");

            return caminho;
        }
    }
}
