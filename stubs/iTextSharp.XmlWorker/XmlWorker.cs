// Stand-in for iTextSharp's XML Worker (the iTextSharp.tool.xml namespaces), which no package registry here serves
// for the iTextSharp 4.1.6 API of iTextSharp.LGPLv2.Core. Only what Components/PDF.cs calls: the pipeline
// (CSS resolver -> HTML -> PDF writer) is built as there, and XMLParser.Parse hands the HTML on to
// iTextSharp.LGPLv2.Core's HtmlWorker, with the CSS given to StyleAttrCSSResolver.AddCss as its StyleSheet,
// and adds each element it yields to the Document of the PdfWriterPipeline. The tables are first given the shape a
// browser gives them (HtmlAgilityPack), where HtmlWorker's part from it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using iTextSharp.text;
using iTextSharp.text.html.simpleparser;
using iTextSharp.text.pdf;
using iTextSharp.tool.xml.css;
using iTextSharp.tool.xml.html;
using iTextSharp.tool.xml.pipeline.css;
using iTextSharp.tool.xml.pipeline.end;
using iTextSharp.tool.xml.pipeline.html;

namespace iTextSharp.tool.xml
{
    // A step of the pipeline; the steps are chained through their constructors.
    public interface IPipeline
    {
    }

    public class XMLWorker
    {
        internal IPipeline Pipeline { get; private set; }

        // the input is always read as HTML
        public XMLWorker(IPipeline pipeline, bool parseHtml)
        {
            Pipeline = pipeline;
        }
    }
}

namespace iTextSharp.tool.xml.parser
{
    public class XMLParser
    {
        private readonly XMLWorker worker;

        public XMLParser(XMLWorker worker)
        {
            this.worker = worker;
        }

        public void Parse(TextReader reader)
        {
            StyleAttrCSSResolver cssResolver = null;
            Document document = null;
            for (var step = worker.Pipeline; step != null; )
            {
                if (step is CssResolverPipeline)
                {
                    cssResolver = ((CssResolverPipeline)step).Resolver;
                    step = ((CssResolverPipeline)step).Next;
                }
                else if (step is HtmlPipeline)
                    step = ((HtmlPipeline)step).Next;
                else if (step is PdfWriterPipeline)
                {
                    document = ((PdfWriterPipeline)step).Document;
                    step = null;
                }
                else
                    step = null;
            }
            if (document == null)
                throw new InvalidOperationException("The pipeline has no PdfWriterPipeline.");

            var styles = cssResolver != null ? cssResolver.ToStyleSheet() : new StyleSheet();
            var html = reader.ReadToEnd();
            // comments, scripts and style blocks are not content
            html = Regex.Replace(html, "<!--.*?-->|<script[^>]*>.*?</script>|<style[^>]*>.*?</style>", "",
                RegexOptions.Singleline | RegexOptions.IgnoreCase);
            html = AsABrowserShowsTables(html);

            float width = document.PageSize.Width - document.LeftMargin - document.RightMargin;
            float height = document.PageSize.Height - document.TopMargin - document.BottomMargin;
            foreach (var element in HtmlWorker.ParseToList(new StringReader(html), styles))
            {
                FitImages(element, width, height);
                document.Add(element);
            }
        }

        // HtmlWorker fills a table's rows as PdfPTable does: a row shorter than the table takes the next row's first cells,
        // and a rowspan runs on past its row group. A browser ends a rowspan with its row group (thead, tbody, tfoot, or a
        // run of rows directly under the table) and leaves a short row's last columns empty: the tables get that shape.
        private static string AsABrowserShowsTables(string html)
        {
            var documento = new HtmlDocument();
            documento.LoadHtml(html);
            foreach (var tabela in documento.DocumentNode.Descendants("table").ToList())
            {
                var grupos = new List<List<HtmlNode>>();
                List<HtmlNode> soltas = null;
                foreach (var filho in tabela.ChildNodes)
                {
                    if (filho.Name == "tr")
                    {
                        if (soltas == null)
                            grupos.Add(soltas = new List<HtmlNode>());
                        soltas.Add(filho);
                    }
                    else if (filho.Name == "thead" || filho.Name == "tbody" || filho.Name == "tfoot")
                    {
                        grupos.Add(filho.ChildNodes.Where(n => n.Name == "tr").ToList());
                        soltas = null;
                    }
                }
                // the columns each row takes, its own cells' and those of rowspans from the rows above
                var larguras = new List<KeyValuePair<HtmlNode, int>>();
                foreach (var linhas in grupos)
                {
                    var ocupadas = new Dictionary<int, int>();   // column -> rows it is still taken, this one included
                    for (int i = 0; i < linhas.Count; i++)
                    {
                        int coluna = 0;
                        foreach (var celula in linhas[i].ChildNodes.Where(n => n.Name == "td" || n.Name == "th"))
                        {
                            while (ocupadas.ContainsKey(coluna) && ocupadas[coluna] > 0)
                                coluna++;
                            int colspan = Math.Max(1, celula.GetAttributeValue("colspan", 1));
                            int rowspan = Math.Max(1, celula.GetAttributeValue("rowspan", 1));
                            if (rowspan > linhas.Count - i)
                                celula.SetAttributeValue("rowspan", (rowspan = linhas.Count - i).ToString());
                            for (int c = coluna; c < coluna + colspan; c++)
                                ocupadas[c] = rowspan;
                            coluna += colspan;
                        }
                        larguras.Add(new KeyValuePair<HtmlNode, int>(linhas[i], ocupadas.Count(o => o.Value > 0)));
                        foreach (var c in ocupadas.Keys.ToList())
                            ocupadas[c]--;
                    }
                }
                int colunas = larguras.Count > 0 ? larguras.Max(l => l.Value) : 0;
                foreach (var linha in larguras)
                    for (int c = linha.Value; c < colunas; c++)
                        linha.Key.AppendChild(HtmlNode.CreateNode("<td></td>"));
            }
            return documento.DocumentNode.OuterHtml;
        }

        // An image wider or taller than the page (a chart drawn 900 px wide) is scaled down to fit, else it is lost;
        // an image in a line of text makes the line as tall as itself, else it is drawn over the text above.
        private static void FitImages(IElement element, float width, float height)
        {
            var image = element as iTextSharp.text.Image;
            if (image != null && (image.ScaledWidth > width || image.ScaledHeight > height))
                image.ScaleToFit(width, height);
            var phrase = element as Phrase;
            if (phrase == null)
                return;
            for (int i = 0; i < phrase.Count; i++)
            {
                var chunk = phrase[i] as Chunk;
                if (chunk != null && chunk.GetImage() != null)
                {
                    image = chunk.GetImage();
                    if (image.ScaledWidth > width || image.ScaledHeight > height)
                        image.ScaleToFit(width, height);
                    phrase[i] = new Chunk(image, 0, 0, true);
                }
                else
                    FitImages(phrase[i], width, height);
            }
        }
    }
}

namespace iTextSharp.tool.xml.css
{
    public class StyleAttrCSSResolver
    {
        // selector -> declarations, in the order they were given
        private readonly List<KeyValuePair<string, Dictionary<string, string>>> rules =
            new List<KeyValuePair<string, Dictionary<string, string>>>();

        public void AddCss(string content, bool isPersistent)
        {
            content = Regex.Replace(content ?? "", @"/\*.*?\*/", "", RegexOptions.Singleline);
            foreach (Match rule in Regex.Matches(content, @"([^{}]+)\{([^{}]*)\}"))
            {
                var declarations = new Dictionary<string, string>();
                foreach (var declaration in rule.Groups[2].Value.Split(';'))
                {
                    var colon = declaration.IndexOf(':');
                    if (colon <= 0)
                        continue;
                    declarations[declaration.Substring(0, colon).Trim().ToLowerInvariant()] = declaration.Substring(colon + 1).Trim();
                }
                foreach (var selector in rule.Groups[1].Value.Split(','))
                    rules.Add(new KeyValuePair<string, Dictionary<string, string>>(selector.Trim(), declarations));
            }
        }

        // HtmlWorker's StyleSheet knows a tag ("td") or a class (".x", "td.x"); descendant and other
        // selectors have no counterpart there and are left out. The declarations go in as a style attribute.
        internal StyleSheet ToStyleSheet()
        {
            var tags = new Dictionary<string, Dictionary<string, string>>();
            // headings as an HTML page shows them (HtmlWorker alone prints h1 at 6 pt, h2 at 5 pt, ...)
            var headingSizes = new[] { "24pt", "18pt", "14pt", "12pt", "10pt", "8pt" };
            for (int i = 0; i < headingSizes.Length; i++)
                tags["h" + (i + 1)] = new Dictionary<string, string> { { "font-size", headingSizes[i] }, { "font-weight", "bold" } };
            var classes = new Dictionary<string, Dictionary<string, string>>();
            foreach (var rule in rules)
            {
                var m = Regex.Match(rule.Key, @"^([a-zA-Z][a-zA-Z0-9]*)?(?:\.([\w-]+))?$");
                if (!m.Success || rule.Key.Length == 0)
                    continue;
                var target = m.Groups[2].Success ? classes : tags;
                var name = (m.Groups[2].Success ? m.Groups[2].Value : m.Groups[1].Value).ToLowerInvariant();
                Dictionary<string, string> declarations;
                if (!target.TryGetValue(name, out declarations))
                    target[name] = declarations = new Dictionary<string, string>();
                foreach (var d in rule.Value)
                    declarations[d.Key] = d.Value;
            }

            var sheet = new StyleSheet();
            foreach (var t in tags)
                sheet.LoadTagStyle(t.Key, "style", StyleText(t.Value));
            foreach (var c in classes)
                sheet.LoadStyle(c.Key, "style", StyleText(c.Value));
            return sheet;
        }

        private static string StyleText(Dictionary<string, string> declarations)
        {
            var parts = new List<string>();
            foreach (var d in declarations)
                parts.Add(d.Key + ":" + d.Value);
            return string.Join(";", parts);
        }
    }
}

namespace iTextSharp.tool.xml.html
{
    // The tags processed are HtmlWorker's own (HtmlWorker.tagsSupportedString); the factory only stands for them.
    public class TagProcessorFactory
    {
    }

    public static class Tags
    {
        public static TagProcessorFactory GetHtmlTagProcessorFactory()
        {
            return new TagProcessorFactory();
        }
    }
}

namespace iTextSharp.tool.xml.pipeline.html
{
    public class HtmlPipelineContext
    {
        public HtmlPipelineContext(object cssAppliers)
        {
        }

        public HtmlPipelineContext SetTagFactory(TagProcessorFactory factory)
        {
            return this;
        }
    }

    public class HtmlPipeline : IPipeline
    {
        internal IPipeline Next { get; private set; }

        public HtmlPipeline(HtmlPipelineContext context, IPipeline next)
        {
            Next = next;
        }
    }
}

namespace iTextSharp.tool.xml.pipeline.css
{
    public class CssResolverPipeline : IPipeline
    {
        internal StyleAttrCSSResolver Resolver { get; private set; }
        internal IPipeline Next { get; private set; }

        public CssResolverPipeline(StyleAttrCSSResolver resolver, IPipeline next)
        {
            Resolver = resolver;
            Next = next;
        }
    }
}

namespace iTextSharp.tool.xml.pipeline.end
{
    public class PdfWriterPipeline : IPipeline
    {
        internal Document Document { get; private set; }

        // the writer is the one attached to the document
        public PdfWriterPipeline(Document document, PdfWriter writer)
        {
            Document = document;
        }
    }
}
