/*
 * Serves a consumption-ranking dashboard widget over MVC: Index renders a parameter page,
 * LoadSubTipo1 and LoadSubTipo2 return JSON option lists, GetData renders the chart as a partial
 * view, and ExportPdf returns what GeneratePDF produces, serialized as JSON. Every action follows
 * the same path: it turns its query-string arguments into a Filtro, picks a DbContext from the
 * mysql or firebird connection arguments or falls back to ConnectionEntity, and hands both to a
 * new RankingConsumoService. Index stores the addresses of the other four actions in the view
 * model, so the rendered page can call them later with the filters the user chose.
 */
using Dashboard.Contexto.Data;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using Infraestrutura.ElmahLog;
using Dashboard.Contexto.Models;
using Dashboard.Dominio;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using Dashboard.Dominio.Servicos.Relatorios;
using System.Web;
using System.Web.Mvc;
using System.Resources;
using System.Web.Configuration;

namespace RelatorioIntegracao.Controllers
{
    /// <summary>
    /// Declares no fields; each action builds its own filter, context and service, so nothing
    /// carries over between actions of one controller instance.
    /// </summary>
    public class RankingConsumoController : Controller
    {

        /// <summary>
        /// filtros is an already serialized filter string that seeds the Filtro; the other
        /// arguments are copied into the view model so the Params view can send them back to the
        /// data actions.
        /// </summary>
        public ActionResult Index(string id = "",
                                  int? width = null,
                                  int? height = null,
                                  string firebird = "",
                                  string mysql = "",
                                  string filtros = "",
                                  string titulo = "",
                                  string fontColor = "",
                                  string backgroundColor = "",
                                  string Empresas = "",
                                  string Position = "",
                                  string requisicaointerna = "")
        {
            try
            {
                // Starts from the filters encoded in filtros, adds empresas only when a company
                // list was sent, and always adds a data filter of kind "mes" with empty start and
                // end values.
                var filtro = new Filtro(filtros);
                if (!string.IsNullOrEmpty(Empresas))
                    {
                        // The company list is HTML-decoded before use, so an encoded value such as
                        // "1&amp;2" reaches the filter as "1&2".
                        filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), String.Empty, "lista", "");
                    }
                    filtro.AddFiltro("data", String.Empty, String.Empty, "mes", "");

                DbContext context;
                var configService = new ContextConfigService();
                // Connection choice is ordered: mysql wins over firebird, and either counts as
                // present only if something other than commas remains, so mysql=",," is ignored
                // and firebird is tried next; with neither, the ConnectionEntity named connection
                // is used.
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                        context = configService.ConfigMySql(mysql);
                    else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                        context = configService.ConfigFirebird(firebird);
                    else
                        context = new ContextEntity("ConnectionEntity");

                // The cast throws if GetParams returns something that is not an IBaseViewModel,
                // and the catch then renders the error page.
                IBaseViewModel baseparams = (IBaseViewModel)new RankingConsumoService(context, filtro).GetParams();
                // The flag becomes true only for "1" after trimming and lowercasing, so " 1 "
                // counts and "true" does not; it must be set before the GetRequisicaoInterna reads
                // below, which use it to pick the AppSettings key.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");
                baseparams.id = id;
                baseparams.width = width;
                baseparams.height = height;
                baseparams.firebird = firebird;
                baseparams.mysql = mysql;
                baseparams.filtros = filtros;
                // If the setting is missing, AppSettings yields null, and the concatenations below
                // then produce bare relative paths such as "RankingConsumo/ExportPdf".
                baseparams.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                baseparams.DashboardTitle = titulo;
                baseparams.FontColor = fontColor;
                baseparams.BackgroundColor = backgroundColor;
                // The chart title is fixed here and does not depend on the titulo argument, which
                // goes to DashboardTitle instead.
                baseparams.Title = "RPM x Tempo";
                baseparams.Empresas = HttpUtility.HtmlDecode(Empresas);
                baseparams.Position = Position;
                baseparams.Requisicao = Util.GetRequisicaoInterna;
                // The configured value is used as a plain prefix, so it needs its own trailing
                // separator for the joined address to be valid.
                baseparams.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "RankingConsumo/ExportPdf";
                // Extra addresses go into the dados dictionary under fixed keys, which the Params
                // view must look up by those exact names.
                baseparams.dados.Add("ViewAddresSubTipo1", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "RankingConsumo/LoadSubTipo1");
                baseparams.dados.Add("ViewAddresSubTipo2", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "RankingConsumo/LoadSubTipo2");
                baseparams.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "RankingConsumo/GetData");
                // Renders the Params view rather than Index; the chart itself comes later from
                // GetData.
                return View("Params", baseparams);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // Any failure, including a bad connection argument, is logged and answered with
                // the shared 404 view.
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Returns the first level of sub-type options for the current selection; the dictionary
        /// from the service is serialized as it is.
        /// </summary>
        public JsonResult LoadSubTipo1(string firebird = "",
                                  string mysql = "",
                                  string Empresas = "",
                                  string tipo = "",
                                  string datainicio = "",
                                  string datafim = "",
                                  string tipodata = "",
                                  string diaSemana = "",
                                  string agrupamento = "")
        {
            try
            {
                Filtro filtro = new Filtro();
                if (!string.IsNullOrEmpty(Empresas))
                    {
                        filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), String.Empty, "lista", "");
                    }
                    // Passes null as the second value for tipo and agrupamento, while GetData and
                    // ExportPdf pass String.Empty for the same keys.
                    filtro.AddFiltro("tipo", tipo, null, "igual", "");
                    filtro.AddFiltro("agrupamento", agrupamento, null, "igual", "");
                    // tipodata is handed through as the comparison kind for the date range formed
                    // by datainicio and datafim.
                    filtro.AddFiltro("data", datainicio, datafim, tipodata, "");
                    filtro.AddFiltro("diaSemana", diaSemana, String.Empty, "lista", "");

                DbContext context;
                var configService = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                        context = configService.ConfigMySql(mysql);
                    else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                        context = configService.ConfigFirebird(firebird);
                    else
                        context = new ContextEntity("ConnectionEntity");

                RankingConsumoService service = new RankingConsumoService(context, filtro);
                Dictionary<string, object> dados = service.LoadSubTipo1();
                // AllowGet is required because MVC refuses to return JSON to GET requests by
                // default.
                return Json(dados, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // Returning null makes MVC send an empty response, so callers get no JSON body on
                // failure.
                return null;
            }
        }

        /// <summary>
        /// Renders the chart for the full filter set, including both sub-type selections, and
        /// repeats the display settings so the partial view can rebuild its own links.
        /// </summary>
        public ActionResult GetData(string id = "",
                                    int? width = null,
                                    int? height = null,
                                    string firebird = "",
                                    string mysql = "",
                                    string titulo = "",
                                    string fontColor = "",
                                    string backgroundColor = "",
                                    string Empresas = "",
                                    string Position = "",
                                    string tipo = "",
                                    string datainicio = "",
                                    string datafim = "",
                                    string tipodata = "",
                                    string diaSemana = "",
                                    string agrupamento = "",
                                    string requisicao = "",
                                    string subtipo1 = "",
                                    string subtipo2 = "")
        {
            try
            {
                // requisicao is replaced by the result of Util.RequisicaoValida before it is used
                // as an AppSettings key.
                requisicao = Util.RequisicaoValida(requisicao);
                var filtro = new Filtro();
                if (!string.IsNullOrEmpty(Empresas))
                    {
                        filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), String.Empty, "lista", "");
                    }
                    filtro.AddFiltro("tipo", tipo, String.Empty, "igual", "");
                    filtro.AddFiltro("agrupamento", agrupamento, String.Empty, "igual", "");
                    filtro.AddFiltro("data", datainicio, datafim, tipodata, "");
                    filtro.AddFiltro("diaSemana", diaSemana, String.Empty, "lista", "");
                    filtro.AddFiltro("subtipo1", subtipo1, String.Empty, "lista", "");
                    filtro.AddFiltro("subtipo2", subtipo2, String.Empty, "lista", "");

                // Serialized only after every filter has been added, so the stored string includes
                // the subtipo1 and subtipo2 entries.
                string filtros = filtro.ToString();

                DbContext context;
                var configService = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                        context = configService.ConfigMySql(mysql);
                    else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                        context = configService.ConfigFirebird(firebird);
                    else
                        context = new ContextEntity("ConnectionEntity");

                RankingConsumoService service = new RankingConsumoService(context, filtro);
                 // setTotalWidth is called only when a width was supplied; otherwise the service
                 // keeps its own setting.
                 if (width.HasValue) service.setTotalWidth(width.Value);
                // The service may return null; the view-model fields are filled only when it does
                // not.
                var baseparams = (IBaseViewModel)service.GetData(false);
                if (baseparams != null)
                {
                    baseparams.id = id;
                    baseparams.width = width;
                    baseparams.height = height;
                    baseparams.firebird = firebird;
                    baseparams.mysql = mysql;
                    baseparams.filtros = filtros;
                    baseparams.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    baseparams.DashboardTitle = titulo;
                    baseparams.FontColor = fontColor;
                    baseparams.BackgroundColor = backgroundColor;
                    baseparams.Title = "RPM x Tempo";
                    baseparams.Empresas = HttpUtility.HtmlDecode(Empresas);
                    baseparams.Position = Position;
                    baseparams.Requisicao = requisicao;
                    baseparams.ViewAddress = WebConfigurationManager.AppSettings[requisicao] + "RankingConsumo/ExportPdf";
                    baseparams.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    // A partial view returns only the chart markup, without a layout, for
                    // insertion into the Params page.
                    return PartialView("Index", baseparams);
                }
                // A null result from the service becomes an empty response rather than the error
                // page.
                return null;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Returns the second level of sub-type options; the selected first-level values arrive in
        /// subtipo.
        /// </summary>
        public JsonResult LoadSubTipo2(string firebird = "",
                                  string mysql = "",
                                  string Empresas = "",
                                  string tipo = "",
                                  string datainicio = "",
                                  string datafim = "",
                                  string tipodata = "",
                                  string diaSemana = "",
                                  string agrupamento = "",
                                  string subtipo = "")
        {
            try
            {
                Filtro filtro = new Filtro();
                if (!string.IsNullOrEmpty(Empresas))
                    {
                        filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), String.Empty, "lista", "");
                    }
                    filtro.AddFiltro("tipo", tipo, null, "igual", "");
                    filtro.AddFiltro("agrupamento", agrupamento, null, "igual", "");
                    filtro.AddFiltro("data", datainicio, datafim, tipodata, "");
                    filtro.AddFiltro("diaSemana", diaSemana, String.Empty, "lista", "");
                    // Added under the key "subtipo", unlike GetData and ExportPdf, which use
                    // "subtipo1" and "subtipo2".
                    filtro.AddFiltro("subtipo", subtipo, String.Empty, "lista", "");

                DbContext context;
                var configService = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                        context = configService.ConfigMySql(mysql);
                    else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                        context = configService.ConfigFirebird(firebird);
                    else
                        context = new ContextEntity("ConnectionEntity");

                RankingConsumoService service = new RankingConsumoService(context, filtro);
                var dados = service.LoadSubTipo2();
                return Json(dados, JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }
        /// <summary>
        /// Builds the same filter set as GetData, so the export covers the same data as the chart
        /// shown with those arguments.
        /// </summary>
        public JsonResult ExportPdf(
      string firebird = "",
      string mysql = "",
      string tipo = "",
      string datainicio = "",
      string datafim = "",
      string tipodata = "",
      string diaSemana = "",
      string agrupamento = "",
      string requisicao = "",
      string subtipo1 = "",
      string subtipo2 = "",
      string Empresas = "")
        {
            try
            {
                Filtro filtro = new Filtro();
                if (!string.IsNullOrEmpty(Empresas))
                    {
                        filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), String.Empty, "lista", "");
                    }
                filtro.AddFiltro("tipo", tipo, String.Empty, "igual", "");
                filtro.AddFiltro("agrupamento", agrupamento, String.Empty, "igual", "");
                filtro.AddFiltro("data", datainicio, datafim, tipodata, "");
                filtro.AddFiltro("diaSemana", diaSemana, String.Empty, "lista", "");
                filtro.AddFiltro("subtipo1", subtipo1, String.Empty, "lista", "");
                filtro.AddFiltro("subtipo2", subtipo2, String.Empty, "lista", "");


                DbContext context;
                var configService = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = configService.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = configService.ConfigFirebird(firebird);
                else
                    context = new ContextEntity("ConnectionEntity");

                RankingConsumoService service = new RankingConsumoService(context, filtro);
                // The JsonResult is built directly with AllowGet, so the export can be fetched
                // with a GET request.
                return new JsonResult { Data = service.GeneratePDF(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // On failure, this action logs the error and sends an empty response, just as the
                // other JSON actions do.
                return null;
            }
        }
    }
}
