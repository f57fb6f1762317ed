/*
 * Collects available filters, either as FiltroDisponivel objects or as dictionaries, and returns
 * them as an MVC JSON result that GET requests may receive.
 */
using Dashboard.Dominio.Interfaces;
using System.Collections.Generic;
using System.Web.Mvc;

namespace Dashboard.Dominio.ViewModel
{
    public class FiltroJson : IFiltroJson
    {
        private List<FiltroDisponivel> _filtros;
        private List<Dictionary<string, object>> _filtrosDictionary;


        public FiltroJson()
        {
            _filtros = new List<FiltroDisponivel>();
            _filtrosDictionary = new List<Dictionary<string, object>>();
        }
        public void AddFiltro(FiltroDisponivel filtro)
        {
            _filtros.Add(filtro);
        }

        public void AddFiltro(Dictionary<string, object> filtro)
        {
            _filtrosDictionary.Add(filtro);
        }

        public JsonResult GetJson()
        {
            // Only one list is sent. Typed filters take precedence, dictionaries are used only
            // when there are no typed filters, and when both lists are empty the result carries no
            // data.
            if (_filtros.Count > 0)
                return new JsonResult { Data = _filtros, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            else if (_filtrosDictionary.Count > 0)
                return new JsonResult { Data = _filtrosDictionary, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };
        }
    }
}
