/*
 * Holds the chart and grid objects that a dashboard view renders as one page. Each constructor
 * stores a single JQChart, a single Grid, a list of grids, or a chart with a grid, and then runs
 * init. setGrids and setGraphs can later attach a grid list, a grid dictionary or a chart
 * dictionary. The Has* properties tell a view which of these stores are filled. getPages returns
 * an empty list, which sets this model apart from PagesBaseViewModel.
 */
using Dashboard.Dominio.Interfaces;
using Grid;
using System.Collections.Generic;
using System.Web;
using Trirand.Web.Mvc;

namespace Dashboard.Dominio.ViewModel
{
    public class BaseViewModel : IBaseViewModel
    {
        private JQChart Graph { get; set; }
        private Grid.Grid Grid { get; set; }
        private List<Grid.Grid> Grids { get; set; }
        private Dictionary<string, Grid.Grid> GridsDictionary { get; set; }
        private Dictionary<string, JQChart> Graphs { get; set; }

        public bool HasGraph
        {
            // True with a single chart or a non-empty chart dictionary, so it can be true while
            // getGraph returns null.
            get { return Graph != null || (Graphs != null && Graphs.Count > 0); }
        }
        public bool HasGrid
        {
            // Covers only the single Grid; HasGrids reports list and dictionary grids.
            get { return Grid != null; }
        }
        public bool HasGrids
        {
            get
            {
                return (Grids != null && Grids.Count > 0) || (GridsDictionary != null && GridsDictionary.Count > 0);
            }
        }
        /// <summary>
        /// This and the following properties pass straight through to the inherited members of the
        /// same name and add no logic.
        /// </summary>
        public string id
        {
            get
            {
                return base.id;
            }

            set
            {
                base.id = value;
            }
        }
        public int? width
        {
            get
            {
                return base.width;
            }

            set
            {
                base.width = value;
            }
        }
        public int? height
        {
            get
            {
                return base.height;
            }

            set
            {
                base.height = value;
            }
        }

        public string firebird
        {
            get
            {
                return base.firebird;
            }

            set
            {
                base.firebird = value;
            }
        }

        public string mysql
        {
            get
            {
                return base.mysql;
            }

            set
            {
                base.mysql = value;
            }
        }

        public string filtros
        {
            get
            {
                return base.filtros;
            }

            set
            {
                base.filtros = value;
            }
        }

        public string ViewAddress
        {
            get
            {
                return base.ViewAddress;
            }

            set
            {
                base.ViewAddress = value;
            }
        }

        public string ServerAddress
        {
            get
            {
                return base.ServerAddress;
            }

            set
            {
                base.ServerAddress = value;
            }
        }

        public BaseViewModel()
        {
            
            init();
        }
        public BaseViewModel(JQChart chart)
        {
            Graph = chart;
            init();
        }
        public BaseViewModel(Grid.Grid grid)
        {
            Grid = grid;
            init();
        }
        public BaseViewModel(List<Grid.Grid> grids)
        {
            Grids = grids;
            init();
        }

        public BaseViewModel(JQChart chart, Grid.Grid grid)
        {
            Graph = chart;
            Grid = grid;
            init();
        }

        /// <summary>
        /// Every constructor calls this so that each instance's dados holds a fresh empty
        /// dictionary; a new constructor should do the same.
        /// </summary>
        private void init()
        {
            dados = new Dictionary<string, object>();
        }
        
        public override JQChart getGraph()
        {
            if (!HasGraph)
                return null;

            return Graph;
        }

        public override IHtmlString getGridHtml()
        {
            // Without a single grid the view gets an empty HtmlString rather than null, so it can
            // be written out directly.
            if (!HasGrid)
                return new HtmlString(string.Empty);

            return Grid.getHtml();
        }

        public override Grid.Grid getGrid()
        {
            return Grid;
        }

        public override List<Grid.Grid> getGrids()
        {
            return Grids;
        }

        /// <summary>
        /// The dictionary and list setters fill separate stores. Setting one does not clear the
        /// other, and HasGrids is true if either is non-empty.
        /// </summary>
        public override void setGrids(Dictionary<string, Grid.Grid> grids)
        {
            GridsDictionary =  grids;
        }

        public override void setGrids(List<Grid.Grid> grids)
        {
            Grids = grids;
        }

        public override void setGraphs(Dictionary<string, JQChart> graphs)
        {
            Graphs = graphs;
        }

        public override Dictionary<string, Grid.Grid> getGridsDictionary()
        {
            return GridsDictionary;
        }

        /// <summary>
        /// A new empty list on every call marks this model as one page with no sub-pages.
        /// </summary>
        public override List<IBaseViewModel> getPages()
        {
            return new List<IBaseViewModel>();
        }

        public override Dictionary<string, JQChart> getGraphs()
        {
            return Graphs;
        }
    }
}
