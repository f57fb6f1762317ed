/*
 * Writes an A4 PDF file under the web application's folders from HTML. The HTML is either a Razor
 * partial view rendered with a model through a controller's context, or a list of ready HTML
 * pages. Callers build a PDF with the sources they need, call the setters, then GeneratePdf. Only
 * after that do GetPath and GetUrlPath have a path to return. GeneratePdf wires iTextSharp's
 * XMLWorker pipeline (CSS resolver, HTML, PDF writer) to a Document. ITextEvents draws the header
 * title, a footer line with print time, author and page number, and separator lines on every page.
 */
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.Hosting;
using System.Web.Mvc;
using Dashboard.Dominio.Interfaces;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.tool.xml;
using iTextSharp.tool.xml.css;
using iTextSharp.tool.xml.html;
using iTextSharp.tool.xml.parser;
using iTextSharp.tool.xml.pipeline.css;
using iTextSharp.tool.xml.pipeline.end;
using iTextSharp.tool.xml.pipeline.html;

namespace Dashboard.Dominio.Components
{
    public class PDF
    {
        /// <summary>
        /// setOrientation values are compared against these. Any other text keeps the default
        /// portrait layout.
        /// </summary>
        public const string LANDSCAPE = "landscape";
        public const string PORTRAIT = "portrait";

        private string _path { get; set; }
        private string _filePath { get; set; }
        private string _view { get; set; }
        private IBaseViewModel _model { get; set; }
        private ControllerBase _controller { get; set; }
        private List<IHtmlString> _pages { get; set; }
        private Document document { get; set; }
        private string _fileName { get; set; }
        private string _header { get; set; }
        private string _footer { get; set; }
        private string _orientation = PORTRAIT;
        private string _author = "";
        private XMLWorker worker { get; set; }
        private PdfWriter _writer { get; set; }
        private XMLParser _parser { get; set; }
        /// <summary>
        /// Created with the object so AddCss can collect styles before GeneratePdf builds the
        /// pipeline that uses this resolver.
        /// </summary>
        private StyleAttrCSSResolver cssResolver = new StyleAttrCSSResolver();
        public PDF()
        {
        }
        public PDF(List<IHtmlString> pages)
        {
            this._pages = pages;
        }
        public PDF(ControllerBase controller)
        {
            this._controller = controller;
        }
        public PDF(string view, ControllerBase controller)
        {
            this._view = view;
            this._controller = controller;
        }
        public PDF(string path, string view, ControllerBase controller)
        {
            this._path = path;
            this._view = view;
            this._controller = controller;
        }
        public void setOrientation(string orientation)
        {
            this._orientation = orientation;
        }
        public void SetModel(IBaseViewModel model)
        {
            this._model = model;
        }
        public void setFileName(string fileName)
        {
            this._fileName = fileName;
        }
        public string getFileName()
        {
            return this._fileName;
        }
        public void setHeader(string header)
        {
            this._header = header;
        }
        public void setAuthor(string author)
        {
            this._author = author;
        }
        /// <summary>
        /// Must be called before GeneratePdf, since the resolver is read when the pipeline parses
        /// the HTML.
        /// </summary>
        public void AddCss(string css)
        {
            cssResolver.AddCss(css, true);
        }
        /// <summary>
        /// Needs both _view and _controller. The rendered view is parsed as one HTML stream into
        /// the open document.
        /// </summary>
        private void GeneratePdfFromView()
        {
            string renderedView = RenderRazorViewToString(this._view, this._model);

            StringReader sr = new StringReader(renderedView);
            _parser.Parse(sr);
        }

        /// <summary>
        /// Each page is parsed on its own and followed by NewPage, so every entry starts a fresh
        /// page in the output.
        /// </summary>
        private void GeneratePdfFromPages()
        {
            foreach (IHtmlString page in _pages)
            {
                StringReader sr = new StringReader(page.ToHtmlString());
                _parser.Parse(sr);
                document.NewPage();
            }
        }

        public void GeneratePdf()
        {
            // Empty values fall back to the defaults, giving ~/Files/Temp/Relatório.pdf. An
            // existing file with that name is overwritten because the stream uses FileMode.Create.
            if (string.IsNullOrEmpty(_fileName))
                _fileName = "Relatório";
            if (string.IsNullOrEmpty(_path))
                _path = "~/Files/Temp";

            // Check the existence of the directory
            if (!Directory.Exists(HttpContext.Current.Server.MapPath(_path)))
                Directory.CreateDirectory(HttpContext.Current.Server.MapPath(_path));

            // Setting the path and file
            this._filePath = _path + "/" + _fileName + ".pdf";

            // Object that will manipulate the file
            System.IO.FileStream FilePointer = new FileStream(HttpContext.Current.Server.MapPath(_filePath), FileMode.Create, FileAccess.Write, FileShare.None);

            // PageSize.A4 is portrait, and Rotate swaps width and height. The comparison is exact
            // and case-sensitive, so "Landscape" stays portrait.
            iTextSharp.text.Rectangle ret = PageSize.A4;
            if (this._orientation.Equals(LANDSCAPE))
            {
                ret = PageSize.A4.Rotate();
            }
            // Margins in points are 50 left and right and 75 top and bottom. This leaves room for
            // the header and footer that ITextEvents draws outside the content area.
            document = new Document(ret, 50.0F, 50.0F, 75.0F, 75.0F);
            _writer = PdfWriter.GetInstance(document, FilePointer);

            // The page event is attached before document.Open so OnOpenDocument runs at opening.
            // That call creates the font and content byte that OnEndPage uses.
            _writer.PageEvent = new ITextEvents(_header);
            ((ITextEvents)_writer.PageEvent).setAuthor(_author);

            HtmlPipelineContext htmlContext = new HtmlPipelineContext(null);
            htmlContext.SetTagFactory(Tags.GetHtmlTagProcessorFactory());
            // Order of stages: CSS is resolved for each tag, HTML tags become iText elements, and
            // those are written to the document through _writer.
            CssResolverPipeline pipeline = new CssResolverPipeline(this.cssResolver, new HtmlPipeline(htmlContext, new PdfWriterPipeline(document, _writer)));

            // true makes the worker parse input as HTML rather than strict XML.
            worker = new XMLWorker(pipeline, true);
            _parser = new XMLParser(worker);

            // Open the file
            document.Open();

            // A view takes precedence over pages. With neither, nothing is parsed between Open and
            // Close.
            if (!string.IsNullOrEmpty(_view))
                GeneratePdfFromView();
            else if (_pages != null && _pages.Count > 0)
                GeneratePdfFromPages();

            // Close file
            document.Close();
            // iTextSharp.LGPLv2.Core leaves the output stream open (iTextSharp 4.1.6 closed it)
            FilePointer.Close();

        }

        /// <summary>
        /// Returns the virtual path, starting with ~, and is null until GeneratePdf has run.
        /// </summary>
        public string GetPath()
        {
            return this._filePath;
        }

        /// <summary>
        /// Prefixes the file path, minus its ~, with the base URL stored in the app setting named
        /// by Util.GetRequisicaoInterna. For example, a base B and ~/Files/Temp/Relatório.pdf give
        /// B/Files/Temp/Relatório.pdf.
        /// </summary>
        public string GetUrlPath()
        {
            return System.Web.Configuration.WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + this._filePath.Replace("~", "");
        }

        /// <summary>
        /// Same as above, but the caller names the app setting key directly.
        /// </summary>
        public string GetUrlPath(string requisicao)
        {
            return System.Web.Configuration.WebConfigurationManager.AppSettings[requisicao] + this._filePath.Replace("~", "");
        }

        /// <summary>
        /// Looks the view up as a partial, so no layout is applied, through the registered view
        /// engines. It renders the view into a StringWriter with fresh ViewData holding the model,
        /// then releases the view back to its engine.
        /// </summary>
        private string RenderRazorViewToString(string viewName, object model)
        {
            var viewData = new ViewDataDictionary();
            viewData.Model = model;
            var tempData = new TempDataDictionary();
            using (StringWriter sw = new StringWriter())
            {
                var controllerContext = this._controller.ControllerContext;
                var viewResult = ViewEngines.Engines.FindPartialView(controllerContext, viewName);
                var viewContext = new ViewContext(controllerContext, viewResult.View, viewData, tempData, sw);
                viewResult.View.Render(viewContext, sw);
                viewResult.ViewEngine.ReleaseView(controllerContext, viewResult.View);
                return sw.GetStringBuilder().ToString();
            }
        }

    }

    /// <summary>
    /// Page event handler that draws the header and footer on each page and fills the page-count
    /// templates once the document closes.
    /// </summary>
    public class ITextEvents : PdfPageEventHelper
    {
        private PdfContentByte cb;
        private PdfTemplate headerTemplate, footerTemplate;
        private string _header { get; set; }
        private string _author { get; set; }
        private BaseFont bf = null;
        /// <summary>
        /// Reset in OnOpenDocument, so every page's footer shows the same time: when the document
        /// was opened.
        /// </summary>
        private System.DateTime PrintTime = System.DateTime.Now;
        public ITextEvents(string header)
        {
            this._header = header;
        }
        public void setAuthor(string author)
        {
            this._author = author;
        }
        /// <summary>
        /// Prepares shared drawing state: Helvetica with Cp1252 encoding, not embedded, the
        /// writer's direct content layer, and two templates whose text is filled in only at close.
        /// </summary>
        public override void OnOpenDocument(PdfWriter writer, Document document)
        {
            try
            {
                PrintTime = System.DateTime.Now;
                bf = BaseFont.CreateFont("Helvetica", "Cp1252", BaseFont.NOT_EMBEDDED);
                cb = writer.DirectContent;
                headerTemplate = cb.CreateTemplate(100, 100);
                footerTemplate = cb.CreateTemplate(50, 50);
            }
            catch (DocumentException)
            {
            }
            catch (System.IO.IOException)
            {
            }
        }
        public override void OnEndPage(PdfWriter writer, Document document)
        {
            base.OnEndPage(writer, document);

            Font fonteTituloCabecalho = new Font(Font.HELVETICA, 15, Font.BOLD, BaseColor.Black);

            if (!string.IsNullOrEmpty(this._header))
            {
                //************************************************************* Header ************************************//
                Phrase phText = new Phrase(this._header, fonteTituloCabecalho);
                PdfPCell pdfCellText = new PdfPCell(phText);
                pdfCellText.HorizontalAlignment = PdfPCell.ALIGN_CENTER;
                pdfCellText.VerticalAlignment = PdfPCell.ALIGN_BOTTOM;
                pdfCellText.Border = 0;
                PdfPTable pdfTabText = new PdfPTable(1);
                pdfTabText.AddCell(pdfCellText);
                // The one-cell table uses the full page width. WriteSelectedRows(0, -1, ...)
                // writes all rows from x 0, with the table's top 30 points below the page top.
                pdfTabText.TotalWidth = document.PageSize.Width;
                pdfTabText.WidthPercentage = 90;
                pdfTabText.WriteSelectedRows(0, -1, 0, document.PageSize.Height - 30, writer.DirectContent);
            }

            //************************************************************* Footer ************************************//
            // write page number and printed time after content has been written into PdfTemplates
            string text = "Gerado " + PrintTime.ToString("dd/MM/yyyy HH:mm") + ", Por " + this._author + ", Página " + writer.PageNumber.ToString();
            // Footer text is drawn at 6 points, starting 250 points left of the right edge and 30
            // above the bottom.
            cb.BeginText();
            cb.SetFontAndSize(bf, 6);
            cb.SetTextMatrix(document.PageSize.GetRight(250), document.PageSize.GetBottom(30));
            cb.ShowText(text);
            cb.EndText();
            float len = bf.GetWidthPoint(text, 12);
            // footerTemplate is placed on every page now, but its text is written only in
            // OnCloseDocument, so all pages show the same final value.
            cb.AddTemplate(footerTemplate, document.PageSize.GetRight(100) + len, document.PageSize.GetBottom(30));

            // Adiciona a Linha Separatoria do Rodape e do Cabecalho a todas as paginas
            cb.MoveTo(40, document.PageSize.Height - (60));
            cb.LineTo(document.PageSize.Width - 40, document.PageSize.Height - (60));
            cb.Stroke();

            // The footer rule sits 50 points above the bottom and the header rule 60 points below
            // the top. Both run from x 40 to 40 points short of the right edge.
            cb.MoveTo(40, document.PageSize.GetBottom(50));
            cb.LineTo(document.PageSize.Width - 40, document.PageSize.GetBottom(50));
            cb.Stroke();
        }
        /// <summary>
        /// Runs once, after the last page. By then the writer's page number has moved one past the
        /// last page, so after 3 pages it reads 4 and the templates receive 3.
        /// </summary>
        public override void OnCloseDocument(PdfWriter writer, Document document)
        {
            base.OnCloseDocument(writer, document);
            headerTemplate.BeginText();
            headerTemplate.SetFontAndSize(bf, 12);
            headerTemplate.SetTextMatrix(0, 0);
            headerTemplate.ShowText((writer.PageNumber - 1).ToString());
            headerTemplate.EndText();

            footerTemplate.BeginText();
            footerTemplate.SetFontAndSize(bf, 8);
            footerTemplate.SetTextMatrix(0, 0);
            footerTemplate.ShowText((writer.PageNumber - 1).ToString());
            footerTemplate.EndText();
        }

    }
}
