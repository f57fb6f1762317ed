/*
 * Serves the contestation report on evaluation response times, with the same action set as the
 * synthetic report except for the operation and sector loaders. Index returns the parameter view
 * with links to GetData, ExportExcel and ExportPdf. Each action builds a Filtro from its
 * arguments, picks a MySQL, Firebird or default Entity context inline, and passes both to a new
 * ContestacaoTempoAvaliacaoRespostaService. Index sets a static flag on Util that later decides
 * the AppSettings key for the URLs. Errors are logged to Elmah: view actions show the error view
 * and JSON actions return null.
 */
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;
using Dashboard.Contexto.Data;
using Infraestrutura.ElmahLog;
using System;
using System.Data.Entity;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using ElmahLog = Infraestrutura.ElmahLog;

namespace RelatorioIntegracao.Controllers
{
    /// <summary>
    /// Each action repeats the context selection inline instead of calling a shared helper, so a
    /// change to the selection rule has to be made in all four places.
    /// </summary>
    public class ContestacaoTempoAvaliacaoRespostaController : Controller
    {
        /// <summary>
        /// Fills the "Params" view model from GetParams, then adds the caller's display settings
        /// and the data, Excel and PDF endpoint URLs.
        /// </summary>
        public ActionResult Index(string id = "", int? width = null, int? height = null
            , string firebird = "", string mysql = ""
            , string filtros = "", string titulo = ""
            , string fontColor = "", string backgroundColor = "", string Empresas = ""
            , string Position = "", string requisicaointerna = "")
        {
            try
            {
                // The caller's filter string is the starting point, and the decoded company list,
                // if given, is added to it.
                var rel = new Filtro(filtros);
                if (!string.IsNullOrEmpty(Empresas))
                {
                    rel.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");
                }

                // Mysql wins over firebird, and each is checked with its commas removed: ","
                // counts as empty, so the choice falls through to the next source.
                DbContext context;
                var newContext = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                {
                    context = newContext.ConfigMySql(mysql);
                }
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                {
                    context = newContext.ConfigFirebird(firebird);
                }
                else
                {
                    // Used when neither mysql nor firebird has any text other than commas.
                    context = new ContextEntity("ConnectionEntity");
                }

                // A model that is not IBaseViewModel makes the cast throw, which leads to the
                // error view.
                var result = (Dashboard.Dominio.Interfaces.IBaseViewModel)new ContestacaoTempoAvaliacaoRespostaService(context, rel).GetParams();
                // The flag becomes true only for "1", ignoring case and surrounding spaces. It
                // must be set before the lines below read Util.GetRequisicaoInterna as their
                // AppSettings key.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");
                result.id = id;
                result.width = width;
                result.height = height;
                result.firebird = firebird;
                result.mysql = mysql;
                result.filtros = filtros;
                result.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                result.DashboardTitle = titulo;
                result.FontColor = fontColor;
                result.BackgroundColor = backgroundColor;
                result.Title = "Contestação Pontos Justificados";
                result.Empresas = HttpUtility.HtmlDecode(Empresas);
                result.Position = Position;
                result.Requisicao = Util.GetRequisicaoInterna;
                result.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ContestacaoTempoAvaliacaoResposta/ExportPdf";
                // Unlike the synthetic report, no operation or sector loader URLs are added; the
                // page gets only the Excel and data endpoints.
                result.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ContestacaoTempoAvaliacaoResposta/ExportExcel");
                result.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ContestacaoTempoAvaliacaoResposta/GetData");

                // filtros is sent back exactly as it was received, so later requests from the page
                // can reuse it.
                return View("Params", result);
            }
            catch(Exception ex)
            {
                // Any exception, including a failure to open the context, is logged and shown as
                // the not-found view.
                ElmahLog.Logger.Error(ex);
                return View("../Error/_404");
            }
           
        }

        /// <summary>
        /// Renders the report body as the partial "Index" view, using filters built from the
        /// individual form fields.
        /// </summary>
        public ActionResult GetData(string id = "", int? width = null, int? height = null
            , string firebird = "", string mysql = ""
            , string titulo = "", string fontColor = ""
            , string backgroundColor = "", string Empresas = "", string Position = ""
            , string datainicio = "", string datafim = ""
            , string empresasRelatorio = "", string setores = "", string requisicao = ""
            , string temporesposta = "")
            {
            try
            {
                // From here on, the caller's value is replaced by the value Util.RequisicaoValida
                // returns, for both the AppSettings lookups and Requisicao.
                requisicao = Util.RequisicaoValida(requisicao);
                var rel = new Filtro();
                if (!string.IsNullOrEmpty(Empresas))
                {
                    rel.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");
                }
                rel.AddFiltro("data", datainicio, datafim, "entre", "");
                rel.AddFiltro("empresasRelatorio", empresasRelatorio, string.Empty, "lista", "");
                rel.AddFiltro("setores", setores, string.Empty, "lista", "");
                // temporesposta is an exact-match filter, not a list, and it is added even when it
                // is empty.
                rel.AddFiltro("temporesposta", temporesposta, string.Empty, "igual", "");

                // The filter is turned into a string before the service is created, and that
                // string goes back to the page as result.filtros.
                var filtros = rel.ToString();
                DbContext context;
                var newContext = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                {
                    context = newContext.ConfigMySql(mysql);
                }
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                {
                    context = newContext.ConfigFirebird(firebird);
                }
                else
                {
                    context = new ContextEntity("ConnectionEntity");
                }

                var service = new ContestacaoTempoAvaliacaoRespostaService(context, rel);
                // The width reaches the service only when the caller sends one.
                if (width.HasValue) service.setTotalWidth(width.Value);
                var result = (Dashboard.Dominio.Interfaces.IBaseViewModel)service.GetData(false);
                // When the service gives no model, the action returns null, which means an empty
                // response instead of a view.
                if (result != null)
                {
                    result.id = id;
                    result.width = width;
                    result.height = height;
                    result.firebird = firebird;
                    result.mysql = mysql;
                    result.filtros = filtros;
                    result.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    result.DashboardTitle = titulo;
                    result.FontColor = fontColor;
                    result.BackgroundColor = backgroundColor;
                    result.Title = "RPM x Tempo";
                    result.Empresas = HttpUtility.HtmlDecode(Empresas);
                    result.Position = Position;
                    result.Requisicao = requisicao;
                    result.ViewAddress = WebConfigurationManager.AppSettings[requisicao] + "ContestacaoTempoAvaliacaoResposta/ExportPdf";
                    result.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    // The Excel URL uses Util.GetRequisicaoInterna as its key, while the PDF and
                    // server addresses above use the validated requisicao.
                    result.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ContestacaoTempoAvaliacaoResposta/ExportExcel");

                    return PartialView("Index", result);
                }

                return null;
            }
            catch (Exception ex)
            {
                // Failures are logged, and the page then gets the not-found view in place of the
                // partial.
                ElmahLog.Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Builds the GetData filters plus an exact-match login filter and returns the service's
        /// Excel output as JSON.
        /// </summary>
        public JsonResult ExportExcel(string firebird = "", string mysql = ""
          , string datainicio = "", string datafim = ""
          , string empresasRelatorio = "", string setores = "", string requisicao = "", string Empresas = "", string temporesposta = "", string login = "")
        {
            try
            {
                var rel = new Filtro();
                if (!string.IsNullOrEmpty(Empresas))
                {
                    rel.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");
                }
                // Only this export passes "Período" as the fifth argument for the date filter;
                // ExportPdf and GetData pass an empty string.
                rel.AddFiltro("data", datainicio, datafim, "entre", "Período");
                rel.AddFiltro("empresasRelatorio", empresasRelatorio, string.Empty, "lista", "");
                rel.AddFiltro("setores", setores, string.Empty, "lista", "");
                rel.AddFiltro("temporesposta", temporesposta, string.Empty, "igual", "");
                // login is added even when it is empty, like the other fields; the service decides
                // what an empty value means.
                rel.AddFiltro("login", login, string.Empty, "igual", "");

                DbContext context;
                var newContext = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                {
                    context = newContext.ConfigMySql(mysql);
                }
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                {
                    context = newContext.ConfigFirebird(firebird);
                }
                else
                {
                    context = new ContextEntity("ConnectionEntity");
                }

                var service = new ContestacaoTempoAvaliacaoRespostaService(context, rel);

                // AllowGet lets a plain GET request receive the JSON, which MVC would otherwise
                // refuse.
                return new JsonResult { Data = service.GenerateExcel(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                // The caller gets a null result instead of an error payload, so the client has to
                // treat an empty response as a failure.
                ElmahLog.Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Uses the same filter set as ExportExcel but with no label on the date range, and returns
        /// the service's PDF output as JSON.
        /// </summary>
        public JsonResult ExportPdf(string firebird = "", string mysql = ""
          , string datainicio = "", string datafim = ""
           , string empresasRelatorio = "", string setores = "", string requisicao = "", string Empresas = "", string temporesposta = "", string login = "")
        {
            try
            {
                var rel = new Filtro();
                if (!string.IsNullOrEmpty(Empresas))
                {
                    rel.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista", "");
                }
                rel.AddFiltro("data", datainicio, datafim, "entre", "");
                rel.AddFiltro("empresasRelatorio", empresasRelatorio, string.Empty, "lista", "");
                rel.AddFiltro("setores", setores, string.Empty, "lista", "");
                rel.AddFiltro("temporesposta", temporesposta, string.Empty, "igual", "");
                rel.AddFiltro("login", login, string.Empty, "igual", "");

                DbContext context;
                var newContext = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                {
                    context = newContext.ConfigMySql(mysql);
                }
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                {
                    context = newContext.ConfigFirebird(firebird);
                }
                else
                {
                    context = new ContextEntity("ConnectionEntity");
                }

                var service = new ContestacaoTempoAvaliacaoRespostaService(context, rel);

                // requisicao is taken as an argument but has no effect on the filter or on the
                // service.
                return new JsonResult { Data = service.GeneratePDF(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                // The failure is logged, and the client gets a null result in place of the PDF
                // data.
                ElmahLog.Logger.Error(ex);
                return null;
            }
        }
    }
}
