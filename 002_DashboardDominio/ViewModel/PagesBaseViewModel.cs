/*
 * Groups several IBaseViewModel pages into one model. Only getPages and getGrids do work: getPages
 * returns the stored list, and getGrids gathers all pages' grids into one flat list. Every other
 * accessor and setter throws NotImplementedException, so views must reach the content through the
 * pages.
 */
using Dashboard.Dominio.Interfaces;
using Grid;
using System;
using System.Collections.Generic;
using System.Web;
using Trirand.Web.Mvc;

namespace Dashboard.Dominio.ViewModel
{
    public class PagesBaseViewModel : IBaseViewModel
    {
        private List<IBaseViewModel> pages { get; set; }

        public PagesBaseViewModel(List<IBaseViewModel> pages)
        {
            this.pages = pages;
            
            init();
        }


        private void init()
        {
            dados = new Dictionary<string, object>();
        }

        public override List<IBaseViewModel> getPages()
        {
            return pages;
        }

        public override Dictionary<string, Grid.Grid> getGridsDictionary()
        {
            throw new NotImplementedException();
        }

        public override JQChart getGraph()
        {
            throw new NotImplementedException();
        }

        public override IHtmlString getGridHtml()
        {
            throw new NotImplementedException();
        }

        public override List<Grid.Grid> getGrids()
        {
            // Each page adds its grid list if it has one, or else its single grid, which may be
            // null. For example, a page with grid g1 and a page with list [g2, g3] give [g1, g2,
            // g3]. A nested PagesBaseViewModel is flattened through its own getGrids, but grids
            // held only in a page's dictionary are not collected.
            List<Grid.Grid> grids = new List<Grid.Grid>();
            foreach(IBaseViewModel viewModel in pages)
            {
                if (viewModel.getGrids() == null)
                    grids.Add(viewModel.getGrid());
                else
                    grids.AddRange(viewModel.getGrids());
            }
            return grids;
        }

        public override Grid.Grid getGrid()
        {
            throw new NotImplementedException();
        }

        public override void setGrids(Dictionary<string, Grid.Grid> grids)
        {
            throw new NotImplementedException();
        }

        public override void setGrids(List<Grid.Grid> grids)
        {
            throw new NotImplementedException();
        }

        public override void setGraphs(Dictionary<string, JQChart> graphs)
        {
            throw new NotImplementedException();
        }

        public override Dictionary<string, JQChart> getGraphs()
        {
            throw new NotImplementedException();
        }
    }
}
