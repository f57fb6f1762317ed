/*
 * Drives the TelemetriaPorMinuto report in stages. Index renders the Params view with the GetData,
 * LoadSubtipo and ExportExcel addresses in model.dados. LoadSubTipo returns subtype options for a
 * tipo as JSON. GetData assembles the full filter set from separate query values and renders the
 * Index partial. ExportPdf rebuilds filters from a serialized string to produce a PDF. Each
 * service here is built from filters alone, with no DbContext passed in. Index and GetData log
 * failures and return the 404 view, while the JSON actions log and return null, which MVC sends as
 * an empty response.
 */
using System;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using Infraestrutura.ElmahLog;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using Dashboard.Dominio;
using Dashboard.Dominio.Components;

namespace RelatorioIntegracao.Controllers
{
    public class TelemetriaPorMinutoController : Controller
    {
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string requisicaointerna = "")
        {
            try
            {
                if (!string.IsNullOrEmpty(id))
                {
                    // A non-empty id short-circuits with a JsonResult that carries no Data, so
                    // only a request without an id reaches the parameter page.
                    return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };
                }
                else
                {
                    var _filtros = new Filtro(filtros);
                    if (!string.IsNullOrEmpty(Empresas))
                    {
                        // HTML-encoded quotes become real quotes before the empresas filter is
                        // added, so &quot;7&quot; becomes "7". GetData and ExportPdf strip them
                        // instead, and LoadSubTipo applies full HTML decoding.
                        Empresas = Empresas.Replace("&quot;", "\"");
                        _filtros.AddFiltro("empresas", Empresas, string.Empty, "lista", "");
                    }

                    var _configFire = new ContextConfigService();
                    _configFire.ConfigFirebird(firebird);
                    var model = (IBaseViewModel)new TelemetriaPorMinutoService(_filtros).GetParams();

                    // The flag is set after GetParams but before the AppSettings lookups below,
                    // which use GetRequisicaoInterna as the key.
                    Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

                    model.id = id;
                    model.width = width;
                    model.height = height;
                    model.firebird = firebird;
                    model.mysql = mysql;
                    model.filtros = filtros;
                    model.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                    model.DashboardTitle = titulo;
                    model.FontColor = fontColor;
                    model.BackgroundColor = backgroundColor;
                    model.Title = "Telemetria Por Minuto";
                    model.Empresas = Empresas;
                    model.Position = Position;
                    // Each address is the AppSettings value followed directly by the route;
                    // string.Concat adds no separator between them.
                    model.dados.Add("ViewAddressData", string.Concat(WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna], "TelemetriaPorMinuto/GetData"));
                    model.dados.Add("ViewAddresSubtipo", string.Concat(WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna], "TelemetriaPorMinuto/LoadSubtipo"));
                    model.dados.Add("ViewAddressExcel", string.Concat(WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna], "TelemetriaPorMinuto/ExportExcel"));
                    return View("Params", model);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        //--------------------------SubTipo----------------------------------------- 
        public JsonResult LoadSubTipo(string firebird = "", string mysql = "", string Empresas = "", string tipo = "")
        {
            try
            {
                // This starts from an empty Filtro, so the only filters are empresas, when given,
                // and tipo. The tipo filter is added even when tipo is empty.
                var _filtros = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                {
                    _filtros.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");
                }

                _filtros.AddFiltro("tipo", tipo, null, "igual", "");
                var service = new TelemetriaPorMinutoService(_filtros);

                return Json(service.LoadSubTipo(), JsonRequestBehavior.AllowGet);

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Unlike Index, this action takes no filtros string and builds the filter from separate
        /// parameters. It reads GetRequisicaoInterna without setting it, so the key is whatever
        /// value Util holds from an earlier call.
        /// </summary>
        public ActionResult GetData(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", int page = 0, string horaInicial = "", string horaFinal = "", string operacao = "", string tipo = "", string subTipo = "", string operacaoPagina = "", string tipo_relatorio = "", bool excessos_penalizados = false)
        {
            try
            {
                var _filtros = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                {
                    // Here &quot; sequences are removed rather than converted, so &quot;7&quot;
                    // becomes 7.
                    Empresas = Empresas.Replace("&quot;", "");
                    _filtros.AddFiltro("empresas", Empresas, string.Empty, "lista", "");
                }

                // operacao, tipo and operacaoPagina are equality filters and subTipo is a list
                // filter. Each is added even when its value is empty.
                _filtros.AddFiltro("operacao", operacao, null, "igual", "");
                _filtros.AddFiltro("tipo", tipo, null, "igual", "");
                _filtros.AddFiltro("subTipo", subTipo, null, "lista", "");
                _filtros.AddFiltro("operacaoPagina", operacaoPagina, null, "igual", "");

                // The flag maps to a status list filter: true adds "F", and false, the default,
                // adds "T".
                if (excessos_penalizados)
                    _filtros.AddFiltro("status", "F", null, "lista", "");
                else
                    _filtros.AddFiltro("status", "T", null, "lista", "");


                // The data filter spans horaInicial to horaFinal with the "entre" operator.
                _filtros.AddFiltro("data", horaInicial, horaFinal, "entre", "");
                // The filter is serialized after every AddFiltro call, so model.filtros below
                // carries the full assembled set rather than a raw request value as in Index.
                var serializeFiltro = _filtros.ToString();
                var service = new TelemetriaPorMinutoService(_filtros);
                if (width.HasValue) service.setTotalWidth(width.Value);
                // page defaults to 0 and is set on the service before GetData runs.
                service.page = page;

                var model = (IBaseViewModel)service.GetData(false);
                if (model != null)
                {
                    model.id = id;
                    model.width = width;
                    model.height = height;
                    model.firebird = firebird;
                    model.mysql = mysql;
                    model.filtros = serializeFiltro;
                    model.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                    model.DashboardTitle = titulo;
                    model.FontColor = fontColor;
                    model.BackgroundColor = backgroundColor;
                    model.Title = "Telemetria Por Minuto";
                    model.Empresas = Empresas;
                    model.Position = Position;
                    model.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "TelemetriaPorMinuto/ExportPdf";
                    model.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                    model.dados.Add("ViewAddressExcel", string.Concat(WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna], "TelemetriaPorMinuto/ExportExcel"));
                    return PartialView("Index", model);

                }
                // A null model leads to a null result, which MVC sends as an empty response.
                return null;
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
                // The string is URL-decoded first and then HTML-decoded before parsing, so
                // %26quot%3B becomes &quot; and then a quote.
                var _filtros = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));
                if (!string.IsNullOrEmpty(Empresas))
                {
                    // As in GetData, &quot; is removed from Empresas here rather than turned into
                    // a quote.
                    _filtros.AddFiltro("empresas", Empresas.Replace("&quot;", ""), string.Empty, "lista", "");
                }

                var service = new TelemetriaPorMinutoService(_filtros);
                return new JsonResult { Data = service.GeneratePDF(), JsonRequestBehavior = System.Web.Mvc.JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }
    }
}
