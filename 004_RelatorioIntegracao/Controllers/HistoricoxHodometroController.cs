/*
 * Serves a "Historico x Hodometro" dashboard widget over ASP.NET MVC. Index renders the parameter
 * form, GetVeiculos feeds its vehicle list, GetData renders the report partial, and
 * ExportPdf/ExportExcel return generated files as JSON. Every action builds a Filtro from
 * query-string values, picks a DbContext and passes both to a new HistoricoxHodometroService. The
 * context is MySQL if the mysql string holds anything besides commas, otherwise Firebird by the
 * same test, otherwise the "ConnectionEntity" named connection. Index and GetData also write
 * endpoint URLs into the view model, built from an app setting, so the page can call the other
 * actions back. Errors are logged; view actions then show the 404 view and JSON actions return
 * null.
 */
using System;
using System.Data;
using System.Data.Entity;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using Dashboard.Contexto.Data;
using Dashboard.Dominio;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;
using Infraestrutura.ElmahLog;

namespace RelatorioIntegracao.Controllers
{
    public class HistoricoxHodometroController : Controller
    {
        /// <summary>
        /// Index report
        /// </summary>
        /// <param name="id">id do relatorio</param>
        /// <param name="width">tamanho widget</param>
        /// <param name="height">altura widget</param>
        /// <param name="firebird">string de conexao firebird</param>
        /// <param name="mysql">string de conexao mysql</param>
        /// <param name="filtros">lista de filtros</param>
        /// <param name="titulo">titulo do widget</param>
        /// <param name="fontColor">cor da fonte</param>
        /// <param name="backgroundColor">cor do background</param>
        /// <param name="Empresas">empresas para filtragem</param>
        /// <param name="Position">posição do dashboard</param>
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string requisicaointerna = "")
        {
            // Any exception from filter parsing, context setup or the service is logged below and
            // turned into the error view, so the widget never gets a raw server error page.
            try
            {
                // Index hands the serialized filter list to Filtro as received. The export actions
                // first URL-decode and then HTML-decode it.
                var filtroModel = new Filtro(filtros);
                // filtro empresas
                if (!string.IsNullOrEmpty(Empresas))
                {
                    // Empresas arrives HTML-encoded, with quotes as &quot;, and is fully decoded
                    // before becoming a "lista" filter with an empty second value. When it is
                    // empty, no company filter is added at all.
                    filtroModel.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty,
                        "lista", "");
                }

                // select context
                DbContext context;
                var contextConfigService = new ContextConfigService();
                // Commas are stripped only for this test, so a value such as ",,," counts as empty
                // and falls through to the next option. When both strings are filled, MySQL wins.
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                {
                    context = contextConfigService.ConfigMySql(mysql);
                }
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                {
                    context = contextConfigService.ConfigFirebird(firebird);
                }
                else
                {
                    // This is the fallback when neither connection string has real content: the
                    // connection named "ConnectionEntity" in configuration.
                    context = new ContextEntity("ConnectionEntity");
                }

                var historicoHodometroService = new HistoricoxHodometroService(context, filtroModel);

                // GetParams supplies the view model for the parameter form. The lines below then
                // copy the request inputs onto it so the form can send them back to GetData and
                // the exports.
                var retorno = historicoHodometroService.GetParams();
                // This must run before the Util.GetRequisicaoInterna reads below, because that
                // value becomes the app-settings key. Only "1" after trimming and lowercasing
                // counts: " 1 " gives true, while "true" or "" give false.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

                retorno.id = id;
                retorno.width = width;
                retorno.height = height;
                retorno.firebird = firebird;
                retorno.mysql = mysql;
                retorno.filtros = filtros;
                // title
                retorno.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                retorno.DashboardTitle = titulo;
                retorno.FontColor = fontColor;
                retorno.BackgroundColor = backgroundColor;
                retorno.Title = "Historico x Hodometro";
                retorno.Empresas = HttpUtility.HtmlDecode(Empresas);
                retorno.Position = Position;
                retorno.Requisicao = Util.GetRequisicaoInterna;
                // Each URL is the configured base address plus controller/action. If the key is
                // missing, AppSettings returns null and the result is just the relative path, e.g.
                // "HistoricoxHodometro/ExportPdf".
                retorno.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "HistoricoxHodometro/ExportPdf";
                retorno.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "HistoricoxHodometro/ExportExcel");
                retorno.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "HistoricoxHodometro/GetData");
                retorno.dados.Add("ViewAddressVeiculos", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "HistoricoxHodometro/GetVeiculos");
                
                // The view is "Params", not "Index". The "Index" partial is what GetData renders
                // once the user has chosen dates and vehicles.
                return View("Params", retorno);

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // This relative path reaches the shared 404 view in the Error folder.
                return View("../Error/_404");
            }


        }

        /// <summary>
        /// This action produces the PDF for the filters the report page sends back: the serialized
        /// list plus company, date range and vehicle list.
        /// </summary>
        public JsonResult ExportPdf(string firebird = "", string mysql = "", string filtros = "", string Empresas = "", string datainicio = "", string datafim = "", string veiculos = "")
        {
            try
            {

                // The serialized filters come URL-encoded and HTML-encoded, and they are decoded
                // in that order before parsing.
                var filtroModel = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));
                // filtro empresas
                if (!string.IsNullOrEmpty(Empresas))
                {
                    // Only &quot; is unescaped here, unlike the full HtmlDecode in Index and
                    // GetData. Any other entities stay in the company list as they are.
                    filtroModel.AddFiltro("empresas", Empresas.Replace("&quot;", "\""),
                        string.Empty, "lista", "");
                }

                // filtro data
                filtroModel.AddFiltro("data", datainicio, datafim, "entre", "");

                // filtro veiculos

                filtroModel.AddFiltro("veiculos", veiculos, string.Empty,
                        "lista", "");

                // select context
                DbContext context;
                var contextConfigService = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                {
                    context = contextConfigService.ConfigMySql(mysql);
                }
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                {
                    context = contextConfigService.ConfigFirebird(firebird);
                }
                else
                {
                    context = new ContextEntity("ConnectionEntity");
                }

                // service
                Services historicoHodometroService = new HistoricoxHodometroService(context, filtroModel);

                // The date filter ("entre", datainicio to datafim) and the vehicle list are added
                // every time, even when empty, so the service always sees both keys. GeneratePDF
                // is called through the Services base type.
                var retorno = historicoHodometroService.GeneratePDF();

                // AllowGet is needed because the page requests this with GET. MVC refuses to
                // return JSON to a GET request otherwise.
                return new JsonResult() { Data = retorno, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // On failure the caller gets an empty response rather than JSON, so the page must
                // cope with no data.
                return null;
            }
        }
        /// <summary>
        /// This mirrors ExportPdf step for step. Only the final service call differs, GenerateExcel
        /// instead of GeneratePDF.
        /// </summary>
        public JsonResult ExportExcel(string firebird = "", string mysql = "", string filtros = "", string Empresas = "", string datainicio = "", string datafim = "", string veiculos = "")
        {
            try
            {
                var filtroModel = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));
                // filtro empresas
                if (!string.IsNullOrEmpty(Empresas))
                {
                    filtroModel.AddFiltro("empresas", Empresas.Replace("&quot;", "\""),
                        string.Empty, "lista", "");
                }

                // filtro data
                filtroModel.AddFiltro("data", datainicio, datafim, "entre", "");

                // filtro veiculos

                filtroModel.AddFiltro("veiculos", veiculos, string.Empty,
                        "lista", "");

                // select context
                DbContext context;
                var contextConfigService = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                {
                    context = contextConfigService.ConfigMySql(mysql);
                }
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                {
                    context = contextConfigService.ConfigFirebird(firebird);
                }
                else
                {
                    context = new ContextEntity("ConnectionEntity");
                }

                // service
                Services historicoHodometroService = new HistoricoxHodometroService(context, filtroModel);

                var retorno = historicoHodometroService.GenerateExcel();

                return new JsonResult() { Data = retorno, JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// This action loads the vehicle choices for the form. Its filter set is built from scratch
        /// here, with no serialized filtros from the dashboard.
        /// </summary>
        public JsonResult GetVeiculos(string firebird = "", string mysql = "", string Empresas = "", string datainicio = "", string datafim = "", string tipo_veiculo = "", string operacoes = "", string grupodecontrole = "", string macrosetor = "")
        {
            try
            {
                // An empty Filtro is used because only the filters listed below should narrow the
                // vehicle list.
                var filtroModel = new Filtro();

                // filtro empresas
                if (!string.IsNullOrEmpty(Empresas))
                {
                    filtroModel.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");
                }

                // filtro tipo veiculo
                filtroModel.AddFiltro("tipo_veiculo", tipo_veiculo, null, "lista", "");

                // filtro data
                filtroModel.AddFiltro("data", datainicio, datafim, "entre", "");               

                // An empty JSON array "[]" is treated like no value, so it adds no operations
                // filter. The other optional lists below are checked only for emptiness.
                if (!string.IsNullOrEmpty(operacoes) && !operacoes.Equals("[]"))
                {
                    operacoes = operacoes.Replace("&quot;", "\"");
                    filtroModel.AddFiltro("operacoes", operacoes, string.Empty, "lista", "");
                }

                if (!string.IsNullOrEmpty(grupodecontrole))
                {
                    grupodecontrole = grupodecontrole.Replace("&quot;", "\"");
                    filtroModel.AddFiltro("grupodecontrole", grupodecontrole, string.Empty, "lista", "");
                }

                if (!string.IsNullOrEmpty(macrosetor))
                {
                    macrosetor = macrosetor.Replace("&quot;", "\"");
                    filtroModel.AddFiltro("macrosetor", macrosetor, string.Empty, "lista", "");
                }

                // select context
                DbContext context;
                var contextConfigService = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                {
                    context = contextConfigService.ConfigMySql(mysql);
                }
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                {
                    context = contextConfigService.ConfigFirebird(firebird);
                }
                else
                {
                    context = new ContextEntity("ConnectionEntity");
                }

                // service
                HistoricoxHodometroService historicoHodometroService = new HistoricoxHodometroService(context, filtroModel);

                // tipo_veiculo is passed again directly, besides being a "lista" filter above with
                // a null second value.
                return Json(historicoHodometroService.LoadVeiculos(tipo_veiculo), JsonRequestBehavior.AllowGet);

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// This action renders the report itself for the chosen dates and vehicles. It echoes the
        /// widget settings back, as Index does.
        /// </summary>
        public ActionResult GetData(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string datainicio = "", string datafim = "", string veiculos = "", string requisicao = "")
        {
            try
            {
                // The incoming key is run through Util.RequisicaoValida before it is used as the
                // app-settings key. Unlike Index, this action does not change Util's request flag.
                requisicao = Util.RequisicaoValida(requisicao);

                var filtroModel = new Filtro();
                // filtro empresas
                if (!string.IsNullOrEmpty(Empresas))
                {
                    filtroModel.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");
                }

                // filtro data
                filtroModel.AddFiltro("data", datainicio, datafim, "entre", "");

                // filtro veiculo
                filtroModel.AddFiltro("veiculos", veiculos, string.Empty, "lista", "");

                // The filter set is captured after all three filters are added. It is placed in
                // retorno.filtros so the rendered page can pass the same set on to the export
                // actions.
                var filters = filtroModel.ToString();

                // select context
                DbContext context;
                var contextConfigService = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                {
                    context = contextConfigService.ConfigMySql(mysql);
                }
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                {
                    context = contextConfigService.ConfigFirebird(firebird);
                }
                else
                {
                    context = new ContextEntity("ConnectionEntity");
                }

                var historicoHodometroService = new HistoricoxHodometroService(context, filtroModel);
                // The width is forwarded only when the widget sent one. Otherwise the service
                // keeps its own default.
                if (width.HasValue) historicoHodometroService.setTotalWidth(width.Value);
                // If the result is not an IBaseViewModel, the cast throws and the catch shows the
                // 404 view.
                var retorno = (IBaseViewModel)historicoHodometroService.GetData(false);


                // A null result from the service makes the action return null, which sends an
                // empty response instead of a view.
                if (retorno != null)
                {
                    retorno.id = id;
                    retorno.width = width;
                    retorno.height = height;
                    retorno.firebird = firebird;
                    retorno.mysql = mysql;
                    retorno.filtros = filters;
                    // title
                    retorno.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    retorno.DashboardTitle = titulo;
                    retorno.FontColor = fontColor;
                    retorno.BackgroundColor = backgroundColor;
                    retorno.Title = "Historico x Hodometro";
                    retorno.Empresas = HttpUtility.HtmlDecode(Empresas);
                    retorno.Position = Position;
                    retorno.Requisicao = requisicao;
                    retorno.ViewAddress = WebConfigurationManager.AppSettings[requisicao] + "HistoricoxHodometro/ExportPdf";
                    retorno.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    retorno.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[requisicao]+ "HistoricoxHodometro/ExportExcel");
                    retorno.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[requisicao]+ "HistoricoxHodometro/GetData");
                    retorno.dados.Add("ViewAddressVeiculos", WebConfigurationManager.AppSettings[requisicao]+ "HistoricoxHodometro/GetVeiculos");             
                    
                    // The report is rendered as a partial so the dashboard can insert it into the
                    // widget.
                    return PartialView("Index", retorno);

                }


                return null;

            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // A logged failure here shows the same 404 view that Index uses.
                return View("../Error/_404");
            }
        }
    }
}
