/*
 * Carries the client-side event settings for a grid row or cell: handler names, an ID and extra
 * key/value pairs that the renderers write as data- attributes. useCss starts true.
 */
using System.Collections.Generic;

namespace Dashboard.Dominio.Components.Grid.Options
{
    public class GridEvents
    {

        public GridEvents()
        {
            this.jsFunctionData = new Dictionary<string, string>();
            this.useCss = true;
        }
        /// <summary>
        /// True when any of the five handler names is non-empty. ID and jsFunctionData alone do not
        /// count, so they are not rendered without a handler.
        /// </summary>
        public bool hasEvent
        {
            get
            {
                return string.IsNullOrEmpty(click) && string.IsNullOrEmpty(mouseOver) && string.IsNullOrEmpty(mouseDown) && string.IsNullOrEmpty(mouseMove) && string.IsNullOrEmpty(mouseUp) ? false : true;
            }
        }

        public Dictionary<string, string> jsFunctionData { get; set; }
        public string ID { get; set; }
        public string click { get; set; }
        public string mouseOver { get; set; }
        public string mouseDown { get; set; }
        public string mouseMove { get; set; }
        public string mouseUp { get; set; }
        public bool useCss { get; set; }
    }
}
