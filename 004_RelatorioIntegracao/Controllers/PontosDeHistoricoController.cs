/*
 * Serves a report in stages over HTTP GET. Index builds the parameter page from a Filtro and a
 * MySql-backed configuration repository. GetData rebuilds a Filtro from company, vehicle and date
 * inputs and renders the result as the partial view Index. GetAddress, ExportPdf and ExportExcel
 * return service results as JSON. Each action creates its own Filtro and PontosDeHistoricoService,
 * so the controller keeps no fields. The one value carried between calls is the static
 * Util.SetRequisicaoInterna flag, which Index sets and GetData reads back through
 * Util.GetRequisicaoInterna as the appSettings key for the server address.
 */
using Dashboard.Contexto.Data;
using System;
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
    /// Every input is an optional query-string parameter with a default, so a parameter left out of
    /// the request binds to that default instead of failing.
    /// </summary>
    public class PontosDeHistoricoController : Controller
    {
        /// <summary>
        /// Fills the view model returned by GetParams with the caller's layout values and with
        /// absolute URLs for the follow-up actions, then renders it with the Params view.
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
                // A non-empty id returns a JsonResult with no Data, so nothing is rendered.
                // AllowGet is needed because MVC's JsonResult rejects GET requests otherwise.
                if (!string.IsNullOrEmpty(id))
                {
                    return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };
                }

                // The filtros string is passed to Filtro exactly as received, without the URL and
                // HTML decoding that ExportPdf and ExportExcel apply.
                Filtro filtro = new Filtro(filtros);
                if (!string.IsNullOrEmpty(Empresas))
                {
                    // Turns escaped quotes back into literal ones: &quot;1&quot;,&quot;2&quot;
                    // becomes "1","2". The unescaped text is used both for the empresas list
                    // filter and for the view model.
                    Empresas = Empresas.Replace("&quot;", @"""");
                    filtro.AddFiltro("empresas", Empresas, String.Empty, "lista", "");
                }

                // The configuration repository is always built over a MySql context from the mysql
                // parameter, even when that parameter is empty. The firebird value is only copied
                // onto the view model.
                var context = new ContextConfigService().ConfigMySql(mysql);
                IBaseViewModel baseparams = (IBaseViewModel)new PontosDeHistoricoService(filtro, new Repository<ConfiguracaoMineracao>(context)).GetParams();
                // Must run before the appSettings lookups below, because Util.GetRequisicaoInterna
                // supplies their key. The flag is true only for "1" after trimming and
                // lowercasing, so " 1 " counts but "true" does not.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");
                baseparams.id = id;
                baseparams.width = width;
                baseparams.height = height;
                baseparams.firebird = firebird;
                baseparams.filtros = filtros;
                // AppSettings returns null for a key it lacks, and concatenating null gives only
                // the route text. In that case the URLs below become relative routes such as
                // PontosDeHistorico/GetData.
                baseparams.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                baseparams.DashboardTitle = titulo;
                baseparams.FontColor = fontColor;
                baseparams.BackgroundColor = backgroundColor;
                baseparams.Title = "Relatório de Histórico";
                baseparams.Empresas = Empresas;
                baseparams.Position = Position;
                // These dados entries give the parameter page the addresses of GetData,
                // LoadSubtipo and ExportExcel.
                baseparams.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "PontosDeHistorico/GetData");
                baseparams.dados.Add("ViewAddresSubtipo", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "PontosDeHistorico/LoadSubtipo");
                baseparams.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "PontosDeHistorico/ExportExcel");
                return View("Params", baseparams);
            }
            catch (Exception ex)
            {
                // Any exception is logged and the shared error view is shown. This includes a
                // failed cast of GetParams or a null view model throwing on the first assignment.
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Renders the report body from the parameter page's choices. The query is shaped by
        /// Empresas, veiculo, horaInicial, horaFinal, width and georeferenciar. The layout values
        /// and the firebird and mysql strings are copied onto the view model.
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
                                    int page = 0,
                                    string horaInicial = "",
                                    string horaFinal = "",
                                    string operacao = "",
                                    string tipo = "",
                                    string veiculo = "",
                                    string operacaoPagina = "",
                                    string tipo_relatorio = "",
                                    bool georeferenciar = false)
        {
            try
            {
                // Built empty instead of from a filtros string, so the filter holds exactly the
                // entries added below.
                var filtro = new Filtro();
                if (!string.IsNullOrEmpty(Empresas))
                    {
                        // Here &quot; is removed, not turned into a quote:
                        // &quot;1&quot;,&quot;2&quot; becomes 1,2.
                        Empresas = Empresas.Replace("&quot;", "");
                        filtro.AddFiltro("empresas", Empresas, String.Empty, "lista", "");
                    }
                    // The veiculo and data filters are added even when their values are empty.
                    filtro.AddFiltro("veiculo", veiculo, null, "lista", "");
                    // The entre operator takes horaInicial and horaFinal as its two bounds.
                    filtro.AddFiltro("data", horaInicial, horaFinal, "entre", "");
                // Serialized after every filter is added, so the view model's filtros holds the
                // full set under the parameter name that ExportPdf and ExportExcel rebuild a
                // Filtro from.
                string filtros = filtro.ToString();
                PontosDeHistoricoService service = new PontosDeHistoricoService(filtro);
                service.Georeferenciar = georeferenciar;
                // setTotalWidth is called only when a width was supplied.
                if (width.HasValue) service.setTotalWidth(width.Value);
                // A null result skips all the assignments below and falls through to return null.
                var baseparams = (IBaseViewModel)service.GetData(false);
                if (baseparams != null)
                {
                    baseparams.id = id;
                    baseparams.width = width;
                    baseparams.height = height;
                    baseparams.firebird = firebird;
                    baseparams.mysql = mysql;
                    baseparams.filtros = filtros;
                    baseparams.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                    baseparams.DashboardTitle = titulo;
                    baseparams.FontColor = fontColor;
                    baseparams.BackgroundColor = backgroundColor;
                    baseparams.Title = "Relatório de Histórico";
                    baseparams.Empresas = Empresas;
                    baseparams.Position = Position;
                    // ViewAddress points at ExportPdf, while the Excel and address-lookup URLs go
                    // into dados.
                    baseparams.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "PontosDeHistorico/ExportPdf";
                    baseparams.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                    baseparams.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "PontosDeHistorico/ExportExcel");
                    baseparams.dados.Add("ViewAddressGetAddress", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "PontosDeHistorico/GetAddress");
                    return PartialView("Index", baseparams);
                }
                // MVC turns a null action result into an empty response, not an error.
                return null;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // Failures render a full view here, while success returns a partial view.
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Looks up a route for one point and returns it as JSON.
        /// </summary>
        public JsonResult GetAddress(string id = "",
            string firebird = "",
            string mysql = "",
            string latitude = "",
            string longitude = "")
        {
            try
            {
                var filtro = new Filtro();
                PontosDeHistoricoService service = new PontosDeHistoricoService(filtro);
                // id must parse as a date under the server culture, and latitude and longitude
                // through Convert.ToInt32 as whole numbers. For example, "-23" parses but "-23.5"
                // throws FormatException, which the catch below handles.
                var rota = service.GetAddress(Convert.ToDateTime(id), Convert.ToInt32(latitude), Convert.ToInt32(longitude));
                return new JsonResult { Data = rota, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // A null JsonResult produces an empty response body.
                return null;
            }
        }

        /// <summary>
        /// Rebuilds the filter from a serialized filtros string and returns the result of
        /// GeneratePDF as JSON.
        /// </summary>
        public JsonResult ExportPdf(
      string firebird = "",
      string mysql = "",
      string filtros = "",
      string Empresas = "")
        {
            try
            {
                // Decodes in two passes, URL first and HTML second: %26quot%3B becomes &quot; and
                // then a double quote.
                var filtro = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));
                if (!string.IsNullOrEmpty(Empresas))
                {
                    // Empresas is unescaped the same way as in Index, with &quot; turned back into
                    // a literal quote.
                    filtro.AddFiltro("empresas", Empresas.Replace("&quot;", @""""), String.Empty, "lista", "");
                }
                PontosDeHistoricoService service = new PontosDeHistoricoService(filtro);
                return new JsonResult { Data = service.GeneratePDF(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Same filter reconstruction as ExportPdf, but returns the result of GenerateExcel.
        /// </summary>
        public JsonResult ExportExcel(
          string firebird = "",
          string mysql = "",
          string filtros = "",
          string Empresas = "")
        {
            try
            {
                // Applies URL decoding and then HTML decoding to filtros before parsing it, so
                // encoded entities collapse to plain characters.
                var filtro = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));
                if (!string.IsNullOrEmpty(Empresas))
                {
                    filtro.AddFiltro("empresas", Empresas.Replace("&quot;", @""""), String.Empty, "lista", "");
                }
                var service = new PontosDeHistoricoService(filtro);
                // AllowGet lets the export be fetched with a plain GET link.
                return new JsonResult { Data = service.GenerateExcel(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }
    }
}
