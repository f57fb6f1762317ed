/*
 * Builds an HTML table from header, body and footer rows and wraps it in a container div. The
 * three row kinds are kept in separate lists, so getHtml and getRows always emit headers first,
 * then body rows, then footers, whatever order they were added in. Each row renders its own HTML
 * through getHtml. The grid only adds the thead, tbody and tfoot sections, their CSS classes and
 * the table attributes. orderByColumn re-sorts only the body rows and reassigns alternating row
 * styles. A configured empty text replaces the whole table when there are no body rows.
 */
using Grid.Interfaces;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Components.Grid.Interfaces;

namespace Grid
{
    public class Grid : IGrid
    {

        public string CssClass { get; set; }
   
        private List<IRow> headers { get; set; }
        private List<IRow> rows { get; set; }
        private List<IRow> footers { get; set; }      
        /// <summary>
        /// Extra attributes written onto the table tag, keyed by attribute name.
        /// </summary>
        private Dictionary<string, string> attributes { get; set; }

        public string gridName { get; set; }
        public string gridTitle { get; set; }
        public string gridSubTitle { get; set; }
        public string emptyTableText { get; set; }
        public string width { get; set; }
        public Grid()
        {
            headers = new List<IRow>();
            rows = new List<IRow>();
            footers = new List<IRow>();   
            attributes = new Dictionary<string, string>(); 
        }

        public void addAttributes(string attribute, string value)
        {
            // A repeated attribute name is ignored, so the first value given for a name wins.
            if (!attributes.ContainsKey(attribute))
                attributes.Add(attribute, value);
        }
        public void addHeader(IRow header)
        {
            headers.Add(header);
        }
        /// <summary>
        /// Método que ao envio de uma lista de colunas coloca dentro da coluna
        /// </summary>
        /// <param name="header">Lista de itens</param>
        public void addHeader(List<string> header)
        {
            // Builds one header row with one GridTh per string, in list order; an empty list still
            // adds an empty header row.
            IRow r = new GridRow();
            foreach (string s in header)
                r.AddCell(new GridTh() { InnerHtml = s });
            addHeader(r);
        }
        public void addRow(IRow row)
        {
            rows.Add(row);
        }
 

        public void addFooter(IRow footer)
        {
            footers.Add(footer);
        }
     
        public void addEmptyRow(int colspan)
        {

            // The placeholder is a single GridTd spanning colspan columns with the EmptyRow class,
            // so addEmptyRow(5) spans a five-column table. It is stored as a body row, so hasRows
            // returns true afterwards.
            rows.Add(new GridRow(new List<Dashboard.Dominio.Components.Grid.Interfaces.ICell>() { new GridTd() { ColSpan = colspan, CssClass = "EmptyRow" } }));
        }
        #region !Propriedades Grid!   
        public string getGridName()
        {
            return gridName;
        }
        public IHtmlString getGridTitle()
        {
            TagBuilder div = new TagBuilder("div");
            // The title is appended as HTML without encoding, unlike emptyTableText in getHtml.
            div.InnerHtml += gridTitle;
            div.AddCssClass("divGridTitle");
            return new HtmlString(div.ToString());
        }
        public IHtmlString getGridSubTitle()
        {
            TagBuilder div = new TagBuilder("div");
            div.InnerHtml += gridSubTitle;
            div.AddCssClass("divGridSubTitle");
            return new HtmlString(div.ToString());
        }

        public string getGridStrTitle()
        {
            return gridTitle;
        }

        public string getGridStrSubTitle()
        {
            return gridSubTitle;
        }
        #endregion



        /// <returns>Retorna todas as linhas da grid</returns>
        public List<IRow> getRows()
        {
            // A new list is built on each call in header, body, footer order; the row objects
            // inside it are the same ones the grid holds.
            List<IRow> rowGrid = new List<IRow>();
            rowGrid.AddRange(headers);
            rowGrid.AddRange(rows);          
            rowGrid.AddRange(footers);
            return rowGrid;
        }
        /// <returns>Retorna se existem linhas na tabela</returns>
        public bool hasRows()
        {
            // Only body rows count, so a grid with just headers or footers still reports no rows.
            return rows.Count > 0;
        }
        /// <summary>
        /// Gera o html da grid
        /// </summary>
        public IHtmlString getHtml()
        {
            //Cria tabela
            TagBuilder table = new TagBuilder("table");
            table.AddCssClass("GridTable");
            if (CssClass != null)
                table.AddCssClass(CssClass);
            // When attributes also holds a width, the width property is skipped so the loop below
            // can add that value without a duplicate key.
            if (!string.IsNullOrEmpty(width) && !attributes.ContainsKey("width")) //width tem menos prioridade
                table.Attributes.Add("width", width);

            //Adiciona atributos extras na tabela
            if (attributes.Count > 0)
            {
                foreach (var item in attributes)
                {
                    table.Attributes.Add(item.Key, item.Value);
                }
            }

            //Coloca o cabeçalho na tabela
            if (headers.Count > 0)
            {
                TagBuilder thead = new TagBuilder("thead");
                thead.AddCssClass("GridThead");
                foreach (var item in headers)
                    thead.InnerHtml += item.getHtml();

                table.InnerHtml += thead;
            }
            //Coloca as linhas
            if (rows.Count > 0)
            {
                TagBuilder tbody = new TagBuilder("tbody");
                tbody.AddCssClass("GridTbody");
                foreach (var item in rows)
                    tbody.InnerHtml += item.getHtml();

                table.InnerHtml += tbody;
            }
            //Coloca o rodapé
            if (footers.Count > 0)
            {
                TagBuilder tfoot = new TagBuilder("tfoot");
                tfoot.AddCssClass("GridTfoot");
                foreach (var item in footers)
                   tfoot.InnerHtml += item.getHtml();
                table.InnerHtml += tfoot;
            }
            TagBuilder div = new TagBuilder("div");
            div.AddCssClass("GridDivContainer");
            // The table is shown when there are body rows or no empty text is set. Otherwise the
            // container holds only the HTML-encoded empty text and headers and footers are
            // dropped: zero rows with emptyTableText "Sem dados" yields a div containing just that
            // text.
            if (rows.Count > 0 || string.IsNullOrEmpty(emptyTableText))
            {
                div.InnerHtml += table;
            }
            else
                div.InnerHtml = HttpUtility.HtmlEncode(emptyTableText);

            var toReturn = new HtmlString(div.ToString());
            return toReturn;
        }

        internal void orderByColumn(int columnId, bool orderType)
        {
            // true sorts ascending and false descending, by the inner HTML of cell columnId
            // compared with SemiNumericComparer, so "9" sorts before "10".
            if (orderType)
                rows = rows.OrderBy(x => x.getCell(columnId).getInnerHtml(), new SemiNumericComparer()).ToList();
            else
                rows = rows.OrderByDescending(x => x.getCell(columnId).getInnerHtml(), new SemiNumericComparer()).ToList();
            // gray flips before each row, so after sorting the first row gets false, the second
            // true, and so on, restoring the alternation.
            bool gray = true;
            rows.ForEach(r =>
            {
                gray = !gray;
                r.setCss(gray);
            });
        }

    }
}
