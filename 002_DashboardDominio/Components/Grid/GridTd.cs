/*
 * Renders one td cell of the grid with an optional class, spans, alignment and client-side event
 * data attributes. Content is HTML-encoded unless useHtml is set, in which case InnerHtml is
 * inserted as markup. Event handling follows GridRow: a GridEvents object created in the
 * constructor turns set handler names, the ID and extra pairs into data- attributes.
 */
using System;
using Dashboard.Dominio.Components.Grid.Interfaces;
using Dashboard.Dominio.Components.Grid.Options;
using MySql.Data.MySqlClient;
using System.Web.Mvc;

namespace Dashboard.Dominio.Components.Grid
{
    public class GridTd : ICell
    {

        public string CssClass { get; set; }
        public string InnerHtml { get; set; }
        public int? RowSpan { get; set; }
        public int? ColSpan { get; set; }
        public string Align { get; set; }
        public GridEvents gridEvents { get; set; }
        public bool useHtml { get; set; }

        public GridTd()
        {
            init();
        }
        private void init()
        {
            this.gridEvents = new GridEvents();
        }
        public System.Web.IHtmlString getHtml()
        {
            TagBuilder tag = new TagBuilder("td");
            if (CssClass != null)
                tag.AddCssClass(CssClass);

            if (InnerHtml != null)
            {

                // useHtml defaults to false, so "a<b" is output as "a&lt;b". Set it only for
                // content meant to render as markup.
                if (!this.useHtml)
                    tag.InnerHtml += System.Web.HttpUtility.HtmlEncode(InnerHtml);
                else
                    tag.InnerHtml += InnerHtml;
            }

            if (RowSpan.HasValue)
                tag.Attributes.Add("rowspan", RowSpan.ToString());

            if (ColSpan.HasValue)
                tag.Attributes.Add("colspan", ColSpan.ToString());

            if (Align != null)
                tag.Attributes.Add("align", Align);

            if (this.gridEvents.hasEvent)
            {

                // Unlike GridRow, the trOver class here depends on useCss, which GridEvents sets
                // to true by default.
                if (this.gridEvents.useCss)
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


                // Keys become data- attributes. A key matching an attribute already added, such as
                // id, makes Attributes.Add throw.
                foreach (var item in gridEvents.jsFunctionData)
                {
                    tag.Attributes.Add("data-" + item.Key, item.Value);
                }

            }


            System.Web.HtmlString html = new System.Web.HtmlString(tag.ToString());
            return html;
        }

        /// <summary>
        /// Returns the raw content as set, not the rendered td, and without encoding.
        /// </summary>
        public string getInnerHtml()
        {
            return this.InnerHtml;
        }

    }
}
