/*
 * Serves the Visitas report through VisitaService. Index either renders the report page from
 * filters or, when an id is given, returns the service's GetFilter result. ExportPdf and
 * ExportExcel rebuild filters from a serialized string and return what GeneratePDF or
 * GenerateExcel produces as JSON. Each data path chooses a DbContext the same way, MySQL first,
 * then Firebird, then the default ContextEntity connection, and wraps it in a Repository of
 * Visitas for the service. Failures are logged; Index answers with the 404 view and the export
 * actions return null, which MVC sends as an empty response.
 */
using Dashboard.Contexto.Data;
using Dashboard.Contexto.Models;
using Dashboard.Dominio;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;
using Infraestrutura.ElmahLog;
using System;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;

namespace RelatorioIntegracao.Controllers
{
    public class VisitasController : Controller
    {
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "", string Empresas = "", string requisicaointerna = "")
        {
            try
            {
                // The flag is updated only when a value is sent. An empty or blank
                // requisicaointerna leaves whatever Util already holds, and that value then picks
                // the AppSettings key below.
                if (!string.IsNullOrWhiteSpace(requisicaointerna))
                {
                    Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");
                }

                if (string.IsNullOrEmpty(id))
                {
                    var _filtros = new Filtro(filtros);
                    // A filter set with no values returns an empty JsonResult before any database
                    // work. The check runs before empresas is added, so Empresas alone does not
                    // count as a value.
                    if (!_filtros.ContemValores())
                        return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };

                    if (!string.IsNullOrEmpty(Empresas))
                    {
                        _filtros.AddFiltro("empresas", Empresas, string.Empty, "lista", "");
                    }

                    var _configFire = new ContextConfigService();
                    DbContext contexto;

                    // Commas are removed before testing, so "," counts as empty. mysql takes
                    // precedence over firebird, and with neither the "ConnectionEntity" context is
                    // used.
                    if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    {
                        contexto = _configFire.ConfigMySql(mysql);
                    }
                    else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    {
                        contexto = _configFire.ConfigFirebird(firebird);
                    }
                    else
                    {
                        contexto = new ContextEntity("ConnectionEntity");
                    }

                    // The service is called through its Services base type to run GetData, and the
                    // result is cast to IBaseViewModel so the view fields below can be filled.
                    var model = (IBaseViewModel)((Services)new VisitaService(new Repository<Visitas>(contexto), _filtros)).GetData(false);

                    model.id = id;
                    model.width = width;
                    model.height = height;
                    model.firebird = firebird;
                    model.mysql = mysql;
                    // model.filtros keeps the raw request string, so it does not include the
                    // empresas filter added above; Empresas is stored separately.
                    model.filtros = filtros;
                    model.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "Visitas/ExportPdf";
                    model.dados.Add("ViewAddressExcel", string.Concat(WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna], "Visitas/ExportExcel"));
                    model.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                    model.Empresas = Empresas;
                    return View("Index", model);
                }
                else
                {
                    var _filtros = new Filtro(filtros);
                    if (!string.IsNullOrEmpty(Empresas))
                    {
                        _filtros.AddFiltro("empresas", Empresas, string.Empty, "lista", "");
                    }
                    // This branch builds VisitaService from the filters alone, so the firebird and
                    // mysql parameters have no effect on it.
                    return new VisitaService(_filtros).GetFilter();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }


        public JsonResult ExportPdf(string firebird = "", string mysql = "", string filtros = "", string Empresas = "")
        {
            try
            {
                // URL-decoding runs before HTML-decoding, so %26quot%3B ends as a quote. In
                // Empresas, &quot; is turned into a real quote, whereas TelemetriaPorMinuto's
                // ExportPdf strips it.
                var _filtros = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));
                if (!string.IsNullOrEmpty(Empresas))
                {
                    _filtros.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista", "");
                }

                var _configFire = new ContextConfigService();
                DbContext contexto;

                // This is the same precedence as Index: a non-empty mysql first, then firebird,
                // then the default connection.
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                {
                    contexto = _configFire.ConfigMySql(mysql);
                }
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                {
                    contexto = _configFire.ConfigFirebird(firebird);
                }
                else
                {
                    contexto = new ContextEntity("ConnectionEntity");
                }

                Services servico = new VisitaService(new Repository<Visitas>(contexto), _filtros);
                return new JsonResult { Data = servico.GeneratePDF(), JsonRequestBehavior = System.Web.Mvc.JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }
        /// <summary>
        /// This action repeats ExportPdf's decoding and context choice step for step; only the
        /// final GenerateExcel call differs.
        /// </summary>
        public JsonResult ExportExcel(string firebird = "", string mysql = "", string filtros = "", string Empresas = "")
        {
            try
            {
                var _filtros = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));
                if (!string.IsNullOrEmpty(Empresas))
                {
                    _filtros.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista", "");
                }

                var _configFire = new ContextConfigService();
                DbContext contexto;

                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                {
                    contexto = _configFire.ConfigMySql(mysql);
                }
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                {
                    contexto = _configFire.ConfigFirebird(firebird);
                }
                else
                {
                    contexto = new ContextEntity("ConnectionEntity");
                }

                Services servico = new VisitaService(new Repository<Visitas>(contexto), _filtros);
                return new JsonResult { Data = servico.GenerateExcel(), JsonRequestBehavior = System.Web.Mvc.JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }
    }
}
