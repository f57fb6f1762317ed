/*
 * Builds one HTML table row for the grid. GridRow holds ICell objects, and getHtml renders a tr
 * whose inner HTML is each cell's own getHtml output in list order. A GridEvents object, created
 * by both constructors, supplies optional client-side handler names. When any handler is set,
 * these become data- attributes and add the trOver class. setCss adds or removes the
 * trPersonalCinza class according to its flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dashboard.Dominio.Components.Grid.Interfaces;
using Dashboard.Dominio.Components.Grid.Options;
using MySql.Data.MySqlClient;

namespace Dashboard.Dominio.Components.Grid
{
    public class GridRow : IRow
    {
        
        private List<ICell> cells { get; set; }
        public string CssClass { get; set; }
        public int? RowSpan { get; set; }
        public GridEvents gridEvents { get; set; }

        public GridRow()
        {
            this.cells = new List<ICell>();
            init();
        }

        /// <summary>
        /// The given list is used directly, not copied. A null list makes AddCell and getHtml
        /// throw.
        /// </summary>
        public GridRow(List<ICell> cells)
        {
            this.cells = cells;
            init();
        }

        private void init()
        {
            this.gridEvents = new GridEvents();
        }

        public void AddCell(ICell cell)
        {
            this.cells.Add(cell);
        }

        public List<ICell> getCells()
        {
            return this.cells;
        }

        public System.Web.IHtmlString getHtml()
        {
            System.Web.Mvc.TagBuilder tag = new System.Web.Mvc.TagBuilder("tr");
            if (CssClass != null)
                tag.AddCssClass(CssClass);
            if (RowSpan.HasValue)
                tag.Attributes.Add("rowspan", RowSpan.ToString());

            foreach (var cell in cells)
                tag.InnerHtml += cell.getHtml()?.ToString();

            // hasEvent is true only when at least one of the five handler names is set; ID and
            // jsFunctionData are written only in that case. Unlike GridTd, trOver is added here
            // regardless of useCss.
            if (this.gridEvents.hasEvent)
            {
                tag.AddCssClass("trOver");

                if (!String.IsNullOrEmpty(this.gridEvents.click))
                {
                    tag.Attributes.Add("data-hasclickevent", "true");
                    tag.Attributes.Add("data-clickevent", this.gridEvents.click);
                }

                if (!String.IsNullOrEmpty(this.gridEvents.mouseOver))
                {
                    tag.Attributes.Add("data-hasmouseoverevent", "true");
                    tag.Attributes.Add("data-mouseoverevent", this.gridEvents.mouseOver);
                }

                if (!String.IsNullOrEmpty(this.gridEvents.mouseDown))
                {
                    tag.Attributes.Add("data-hasmousedownevent", "true");
                    tag.Attributes.Add("data-mousedownevent", this.gridEvents.mouseDown);
                }

                if (!String.IsNullOrEmpty(this.gridEvents.mouseMove))
                {
                    tag.Attributes.Add("data-hasmousemoveevent", "true");
                    tag.Attributes.Add("data-mousemoveevent", this.gridEvents.mouseMove);
                }

                if (!String.IsNullOrEmpty(this.gridEvents.mouseUp))
                {
                    tag.Attributes.Add("data-hasmouseupevent", "true");
                    tag.Attributes.Add("data-mouseupevent", this.gridEvents.mouseUp);
                }

                if (!String.IsNullOrEmpty(this.gridEvents.ID))
                {
                    tag.Attributes.Add("data-id", this.gridEvents.ID);
                }

                // Each jsFunctionData key becomes a data- attribute. A key that repeats an
                // attribute already added, such as id, makes Attributes.Add throw.
                foreach (var item in gridEvents.jsFunctionData)
                {
                    tag.Attributes.Add("data-" + item.Key, item.Value);
                }

            }


            System.Web.HtmlString html = new System.Web.HtmlString(tag.ToString());
            return html;
        }

        public ICell getCell(int index)
        {
            // GetRange requires 0 <= index < Count, otherwise it throws
            // ArgumentOutOfRangeException, so this never yields null for a bad index.
            return this.cells.GetRange(index, 1).FirstOrDefault();

        }

        public void setCss(bool gray)
        {
            if (gray)
            {
                // Adds the class only if it is absent. With CssClass null, the result is "
                // trPersonalCinza", since null concatenates as empty.
                this.CssClass = (this.CssClass != null && this.CssClass.Contains("trPersonalCinza")) ? this.CssClass : (this.CssClass + " trPersonalCinza");
            }
            else
            {
                // Removal leaves surrounding spaces, so "a trPersonalCinza" becomes "a ". A null
                // class stays null.
                this.CssClass = this.CssClass?.Replace("trPersonalCinza", "");
            }
        }

    }
}
