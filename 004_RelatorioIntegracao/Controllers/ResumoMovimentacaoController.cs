/*
 * Serves a movement summary report over MVC endpoints. Index renders a parameter page whose view
 * model carries the addresses of the data, Excel, PDF and group endpoints, built from an app
 * setting. GetGrupos and GetGrupos1 return the group options as JSON, GetData renders the report
 * partial, and ExportExcel returns the spreadsheet result as JSON. Each action builds its own
 * Filtro from the request values, picks a database context by the same MySQL, then Firebird, then
 * default rule, and hands both to a new ResumoMovimentacaoService. No context or service is kept
 * between requests.
 */
using Dashboard.Contexto.Data;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;
using Infraestrutura.ElmahLog;
using System;
using System.Data.Entity;
using System.Web.Configuration;
using System.Web.Mvc;
namespace RelatorioIntegracao.Controllers
{
    /// <summary>
    /// Holds no fields, so every action rebuilds its filter, context and service from the query
    /// values alone.
    /// </summary>
    public class ResumoMovimentacaoController : Controller
    {
        //
        // GET: /ResumoMovimentacao/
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
                // A non-empty id ends the request at once with a JSON result that has no Data, and
                // no view is rendered.
                if (!string.IsNullOrEmpty(id))
                {
                    return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };
                }

                // Unlike the other actions, this filter starts from the serialized filtros string
                // and then gets the company list added on top.
                var filtro = new Filtro(filtros);
                if (!string.IsNullOrEmpty(Empresas))
                {
                    // Turns HTML-escaped quotes back into real ones, so [&quot;1&quot;] becomes
                    // ["1"] before it is stored as a list filter.
                    Empresas = Empresas.Replace("&quot;", "\"");
                    
                    filtro.AddFiltro("empresas", Empresas, string.Empty, "lista");
                }

                DbContext context;
                var contextConfig = new ContextConfigService();
                // Commas are stripped only for the emptiness test, so a value such as ",,," counts
                // as absent while a real value is passed on unchanged. MySQL wins when both are
                // given, and the "ConnectionEntity" context is used only when both are absent.
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                {
                    context = contextConfig.ConfigMySql(mysql);
                }
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                {
                    context = contextConfig.ConfigFirebird(firebird);
                }
                else
                {
                    context = new ContextEntity("ConnectionEntity");
                }

                var reportService = new ResumoMovimentacaoService(context, filtro);

                // The service supplies the base view model; the lines below only add request
                // values and addresses to it.
                var viewModel = reportService.GetParams();

                // Only "1" after trimming and lowercasing, such as " 1 ", sets the flag; anything
                // else, including an empty string, clears it. The value read back through
                // GetRequisicaoInterna is then used as the AppSettings key for every address
                // below.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

                viewModel.id = id;
                viewModel.width = width;
                viewModel.height = height;
                viewModel.firebird = firebird;
                viewModel.mysql = mysql;
                viewModel.filtros = filtros;
                viewModel.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                viewModel.DashboardTitle = titulo;
                viewModel.FontColor = fontColor;
                viewModel.BackgroundColor = backgroundColor;
                // The page title is fixed here rather than taken from titulo, which goes to
                // DashboardTitle instead.
                viewModel.Title = "Resumo Produtividade";
                viewModel.Empresas = Empresas;
                viewModel.Position = Position;
                viewModel.Requisicao = Util.GetRequisicaoInterna;

                viewModel.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ResumoMovimentacao/ExportPdf";

                // These entries tell the parameter page where to call GetData, ExportExcel,
                // GetGrupos and GetGrupos1, which is how the other actions of this controller are
                // reached from the view.
                viewModel.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ResumoMovimentacao/GetData");
                viewModel.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ResumoMovimentacao/ExportExcel");
                viewModel.dados.Add("ViewAddresGrupo", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ResumoMovimentacao/GetGrupos");
                viewModel.dados.Add("ViewAddresGrupo1", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ResumoMovimentacao/GetGrupos1");

                return View("Params", viewModel);

            }
            catch
            {
                // Any failure while preparing the page gives the same empty JSON result as the id
                // case, with nothing logged.
                return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
        }

        /// <summary>
        /// Builds the filter from individual query values rather than a serialized string, runs the
        /// report and renders it as the "Index" partial.
        /// </summary>
        public ActionResult GetData(
            string id = "",
                int? width = null,
            int? height = null,
            string firebird = "",
            string mysql = "",
            string titulo = "",
            string grupo = "",
            string grupo1 = "",
            string grupo2 = "",
            string fontColor = "",
            string backgroundColor = "",
            string Empresas = "",
            string Position = "",
            string dataRelatorio = "",
            string horaTrabalho = "",
            string tipoRelatorio = "",
            string tipo = "",
            string subTipo = "",
            string operacaoPagina = "",
            string tipo_relatorio = "",
            Boolean ranking_sintetico = false,
            Boolean pontos = false,
            string km_corte = "",
            string requisicao = "",
            Boolean agrupado = false
            )
        {
            try
            {
                // The normalized requisicao is used as the AppSettings key for the addresses
                // below, in place of the raw query value.
                requisicao = Util.RequisicaoValida(requisicao);
                IBaseViewModel viewModel;
                var filtro = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                {
                    // Here the escaped quotes are removed rather than turned into quote
                    // characters, so [&quot;1&quot;] becomes [1]; ExportExcel does the same, while
                    // Index and the group actions keep the quotes.
                    Empresas = Empresas.Replace("&quot;", "");
                    filtro.AddFiltro("empresas", Empresas, string.Empty, "lista");
                }

                filtro.AddFiltro("datarelatorio", dataRelatorio);
                filtro.AddFiltro("horatrabalho", horaTrabalho);
                filtro.AddFiltro("tiporelatorio", tipoRelatorio);
                // The three group levels are added as list filters; GetGrupos1 adds grupo and
                // grupo1 without the "lista" type.
                filtro.AddFiltro("grupo", grupo, null, "lista");
                filtro.AddFiltro("grupo1", grupo1, null, "lista");
                filtro.AddFiltro("grupo2", grupo2,null,"lista");

                // Taken after all filters are added, so the view receives the same filter set in
                // serialized form, the same form Index reads back through its filtros argument.
                var filtros = filtro.ToString();

                DbContext context;
                var contextConfig = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                {
                    context = contextConfig.ConfigMySql(mysql);
                }
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                {
                    context = contextConfig.ConfigFirebird(firebird);
                }
                else
                {
                    context = new ContextEntity("ConnectionEntity");
                }

                var reportService = new ResumoMovimentacaoService(context, filtro);
                // The width must reach the service before GetData runs for it to have any effect
                // on the result.
                if (width.HasValue) reportService.setTotalWidth(width.Value);

                // The cast means the service result must implement IBaseViewModel; a failing cast
                // lands in the catch below.
                viewModel = (IBaseViewModel)reportService.GetData(false);

                if (viewModel != null)
                {
                    viewModel.id = id;
                    viewModel.width = width;
                    viewModel.height = height;
                    viewModel.firebird = firebird;
                    viewModel.mysql = mysql;
                    viewModel.filtros = filtros;
                    viewModel.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    viewModel.DashboardTitle = titulo;
                    viewModel.FontColor = fontColor;
                    viewModel.BackgroundColor = backgroundColor;
                    viewModel.Title = "Resumo Indicadores";
                    viewModel.Empresas = Empresas;
                    viewModel.Position = Position;
                    viewModel.Requisicao = requisicao;
                    viewModel.ViewAddress = WebConfigurationManager.AppSettings[requisicao] + "ResumoMovimentacao/ExportPdf";
                    viewModel.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    viewModel.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[requisicao] + "ResumoMovimentacao/ExportExcel");
                    viewModel.dados.Add("tipoRelatorio", tipoRelatorio);

                    // The tipoRelatorio entry lets the partial know which report type was asked
                    // for.
                    return PartialView("Index", viewModel);
                }
                else
                {
                    // With no view model from the service, the action returns null instead of a
                    // view.
                    return null;
                }
            }
            catch (Exception e)
            {
                // Errors are logged before the 404 error view is shown, unlike Index, which logs
                // nothing.
                Logger.Error(e);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Rebuilds the same filter as GetData from the same query values and returns the service's
        /// Excel result inside JSON.
        /// </summary>
        public JsonResult ExportExcel(
            string id = "",
                int? width = null,
            int? height = null,
            string firebird = "",
            string mysql = "",
            string titulo = "",
            string grupo = "",
            string grupo1 = "",
            string grupo2 = "",
            string fontColor = "",
            string backgroundColor = "",
            string Empresas = "",
            string Position = "",
            string dataRelatorio = "",
            string horaTrabalho = "",
            string tipoRelatorio = "",
            string tipo = "",
            string subTipo = "",
            string operacaoPagina = "",
            string tipo_relatorio = "",
            Boolean ranking_sintetico = false,
            Boolean pontos = false,
            string km_corte = "",
            string requisicao = "",
            Boolean agrupado = false
            )
        {
            try
            {
                // requisicao is not normalized here, since no addresses are built.
                var filtro = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                {
                    Empresas = Empresas.Replace("&quot;", "");
                    filtro.AddFiltro("empresas", Empresas, string.Empty, "lista");
                }

                filtro.AddFiltro("datarelatorio", dataRelatorio);
                filtro.AddFiltro("horatrabalho", horaTrabalho);
                filtro.AddFiltro("tiporelatorio", tipoRelatorio);
                filtro.AddFiltro("grupo", grupo, null, "lista");
                filtro.AddFiltro("grupo1", grupo1, null, "lista");
                filtro.AddFiltro("grupo2", grupo2,null,"lista");

                DbContext context;
                var contextConfig = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                {
                    context = contextConfig.ConfigMySql(mysql);
                }
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                {
                    context = contextConfig.ConfigFirebird(firebird);
                }
                else
                {
                    context = new ContextEntity("ConnectionEntity");
                }

                var reportService = new ResumoMovimentacaoService(context, filtro);

                // GET is allowed explicitly because MVC refuses JSON results to GET requests by
                // default.
                return new JsonResult
                {
                    Data = reportService.GenerateExcel(),
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet
                };
            }
            catch (Exception e)
            {
                Logger.Error(e);
                // On failure the error is logged and null is returned, so the caller gets no JSON
                // body.
                return null;
            }
        }

        /// <summary>
        /// Supplies the first-level group options, filtered only by companies and report type.
        /// </summary>
        public JsonResult GetGrupos(
            string firebird = "",
           string mysql = "",
           string Empresas = "",
           string tipoRelatorio = "")
        {
            try
            {
                var filtro = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                {
                    // Quotes are restored as in Index, unlike in GetData and ExportExcel.
                    filtro.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista");
                }

                filtro.AddFiltro("tiporelatorio", tipoRelatorio);

                DbContext context;
                var contextConfig = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                {
                    context = contextConfig.ConfigMySql(mysql);
                }
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                {
                    context = contextConfig.ConfigFirebird(firebird);
                }
                else
                {
                    context = new ContextEntity("ConnectionEntity");
                }

                var reportService = new ResumoMovimentacaoService(context, filtro);

                return Json(reportService.GetGrupos(), JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return null;
            }
        }
        /// <summary>
        /// Loads the options for a further group level, narrowed by the groups already chosen.
        /// </summary>
        public JsonResult GetGrupos1(
            string firebird = "",
           string mysql = "",
           string Empresas = "",
            string tipoRelatorio = "",
            string grupoCarregar = "",
            string grupo = "",
            string grupo1 = "")
        {
            try
            {
                var filtro = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                {
                    filtro.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista");
                }

                filtro.AddFiltro("tiporelatorio", tipoRelatorio);
                // grupocarregar names the level to load, while grupo and grupo1 carry the current
                // selections as plain values.
                filtro.AddFiltro("grupocarregar", grupoCarregar);
                filtro.AddFiltro("grupo", grupo);
                filtro.AddFiltro("grupo1", grupo1);

                DbContext context;
                var contextConfig = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                {
                    context = contextConfig.ConfigMySql(mysql);
                }
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                {
                    context = contextConfig.ConfigFirebird(firebird);
                }
                else
                {
                    context = new ContextEntity("ConnectionEntity");
                }

                var reportService = new ResumoMovimentacaoService(context, filtro);

                return Json(reportService.GetGrupos1(), JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                // As with GetGrupos, a failure is logged and null is returned in place of a JSON
                // list.
                Logger.Error(e);
                return null;
            }
        }

    }
}
