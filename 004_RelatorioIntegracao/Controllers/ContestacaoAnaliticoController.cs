/*
 * Serves one report through four MVC actions that follow the same path: build a Dashboard filter
 * from request parameters, choose a database context, pass both to ContestacaoAnaliticoService,
 * and return what it produces. Index renders the Params view and records in Util whether the call
 * is internal. The server address behind every link is read from AppSettings, using the key that
 * Util then returns. GetData renders the report body as a partial view, while ExportExcel and
 * ExportPdf return the service's generated output as JSON. Each action logs any exception through
 * Elmah and answers with an error view or an empty result instead of throwing.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Data;
using System.Data.Entity;

namespace RelatorioIntegracao.Controllers
{
    /// <summary>
    /// Each action rebuilds its filter and context on every call and keeps nothing in instance
    /// fields, so the only value carried between requests is the request-kind flag stored through
    /// Util.
    /// </summary>
    public class ContestacaoAnaliticoController : Controller
    {
        /// <summary>
        /// Entry action for the report's parameter screen. Every argument is optional, and filtros
        /// carries a filter that is already serialized. The addresses put on the model let the page
        /// call GetData and the two exports on this same controller.
        /// </summary>
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "",
                                   string mysql = "", string filtros = "", string titulo = "", string fontColor = "",
                                   string backgroundColor = "", string Empresas = "", string Position = "",
                                   string requisicaointerna = "")
        {
            try
            {
                //montar o objeto de filtro
                Dashboard.Dominio.ViewModel.Filtro f = new Dashboard.Dominio.ViewModel.Filtro(filtros);


                // Empresas arrives HTML-encoded and is decoded before it becomes a "lista" filter.
                // When it is empty, no empresas filter is added and the service sees only what
                // filtros contained.
                if (!string.IsNullOrEmpty(Empresas))
                    f.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");


                DbContext context;

                Dashboard.Dominio.Servicos.Relatorios.ContextConfigService ConfigContext =
                           new Dashboard.Dominio.Servicos.Relatorios.ContextConfigService();

                // The context is chosen in this order: MySQL, then Firebird, then the default
                // named context. Commas are stripped only for the emptiness test, so a value such
                // as ",," counts as empty and falls through. The Config call still receives the
                // original text, commas included.
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = ConfigContext.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = ConfigContext.ConfigFirebird(firebird);
                else context = new Dashboard.Contexto.Data.ContextEntity("ConnectionEntity");



                // GetParams runs before the internal flag is updated below; the model it returns
                // is then filled in field by field.
                var ro = new Dashboard.Dominio.Servicos.Relatorios.ContestacaoAnaliticoService(context, f).GetParams();



                // Only "1", ignoring surrounding spaces, marks the request as internal: " 1 " sets
                // true, while "true" or "" set false. This must run before the lines below, which
                // read the key back through GetRequisicaoInterna.
                Dashboard.Dominio.Components.Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");


                ro.id = id;
                ro.width = width;
                ro.height = height;
                ro.firebird = firebird;
                ro.mysql = mysql;
                ro.filtros = filtros;
                // ServerAddress and the three URLs below all come from the same AppSettings entry,
                // so changing that one setting moves every link the Params view uses.
                ro.ServerAddress = System.Web.Configuration.WebConfigurationManager.AppSettings[Dashboard.Dominio.Components.Util.GetRequisicaoInterna];
                ro.DashboardTitle = titulo;
                ro.FontColor = fontColor;
                ro.BackgroundColor = backgroundColor;
                ro.Title = "Contestação Analítico";
                // The model keeps the decoded Empresas, which is the same text that went into the
                // filter.
                ro.Empresas = HttpUtility.HtmlDecode(Empresas);
                ro.Position = Position;
                ro.Requisicao = Dashboard.Dominio.Components.Util.GetRequisicaoInterna;
                ro.ViewAddress = System.Web.Configuration.WebConfigurationManager.AppSettings[Dashboard.Dominio.Components.Util.GetRequisicaoInterna] + "ContestacaoAnalitico/ExportPdf";
                // ViewAddressData points the Params page at GetData. Together with ViewAddress and
                // ViewAddressExcel, it gives the page all three data endpoints of this controller.
                ro.dados.Add("ViewAddressExcel", (System.Web.Configuration.WebConfigurationManager.AppSettings[Dashboard.Dominio.Components.Util.GetRequisicaoInterna] + "ContestacaoAnalitico/ExportExcel"));
                ro.dados.Add("ViewAddressData", (System.Web.Configuration.WebConfigurationManager.AppSettings[Dashboard.Dominio.Components.Util.GetRequisicaoInterna] + "ContestacaoAnalitico/GetData"));

                return View("Params", ro);
            }


            catch (Exception ex)
            {

                // Any failure, such as a bad connection value or a service error, is logged and
                // turned into the shared 404 view instead of an exception page.
                Infraestrutura.ElmahLog.Logger.Error(ex);
                return View("../Error/_404");
            }

        }

        /// <summary>
        /// Renders the report body as a partial view. Unlike Index, it rebuilds the filter from
        /// separate fields instead of a serialized string. It also takes its AppSettings key from
        /// requisicao rather than setting the internal flag.
        /// </summary>
        public ActionResult GetData(string id = "", int? width = null, int? height = null, string firebird = "",
                                                string mysql = "", string titulo = "", string fontColor = "",
                                                string backgroundColor = "", string Empresas = "", string Position = "",

                                                string datainicio = "", string datafim = "", string empresasRelatorio = "",
                                                string tipoAvaliacao = "", string setores = "", string requisicao = "")
        {
            try
            {
                // requisicao passes through RequisicaoValida before any use, and the result is the
                // AppSettings key for ServerAddress and ViewAddress below.
                requisicao = Dashboard.Dominio.Components.Util.RequisicaoValida(requisicao);
                //montar o objeto de filtro
                Dashboard.Dominio.ViewModel.Filtro f = new Dashboard.Dominio.ViewModel.Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                    f.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");


                // The date filter uses the "entre" operator with datainicio and datafim as its two
                // bounds. Every other field becomes a "lista" filter with an empty second value.
                f.AddFiltro("data", datainicio, datafim, "entre");
                f.AddFiltro("empresasRelatorio", empresasRelatorio, string.Empty, "lista");
                f.AddFiltro("tipoAvaliacao", tipoAvaliacao, string.Empty, "lista");
                f.AddFiltro("setores", setores, string.Empty, "lista");
                // The filter is serialized here, before the service receives it. That text becomes
                // the model's filtros, so the page can send the same criteria again.
                var vViewFiltroService = f.ToString();

                DbContext context;

                Dashboard.Dominio.Servicos.Relatorios.ContextConfigService ConfigContext =
                         new Dashboard.Dominio.Servicos.Relatorios.ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = ConfigContext.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = ConfigContext.ConfigFirebird(firebird);
                else context = new Dashboard.Contexto.Data.ContextEntity("ConnectionEntity");


                var am = new Dashboard.Dominio.Servicos.Relatorios.ContestacaoAnaliticoService
                ((System.Data.Entity.DbContext)context, f);

                // Width is forwarded to the service only when the caller sent one.
                if (width.HasValue) am.setTotalWidth(width.Value); // ajuste de exibição do chart fixo largura

                var ro = am.GetData(false);

                // When the service returns no model, the action returns null, which MVC sends as
                // an empty response rather than the error view.
                if (ro != null)
                {
                    ro.id = id;
                    ro.width = width;
                    ro.height = height;
                    ro.firebird = firebird;
                    ro.mysql = mysql;
                    ro.filtros = vViewFiltroService;
                    ro.ServerAddress = System.Web.Configuration.WebConfigurationManager.AppSettings[requisicao];
                    ro.DashboardTitle = titulo;
                    ro.FontColor = fontColor;
                    ro.BackgroundColor = backgroundColor;
                    ro.Title = "RPM x Tempo";
                    ro.Empresas = HttpUtility.HtmlDecode(Empresas);
                    ro.Position = Position;
                    ro.Requisicao = requisicao;
                    ro.ViewAddress = (System.Web.Configuration.WebConfigurationManager.AppSettings[requisicao] + "ContestacaoAnalitico/ExportPdf");
                    ro.ServerAddress = System.Web.Configuration.WebConfigurationManager.AppSettings[requisicao];
                    // This Excel address is keyed through Util.GetRequisicaoInterna, while
                    // ViewAddress and ServerAddress above are keyed by requisicao.
                    ro.dados.Add("ViewAddressExcel", (System.Web.Configuration.WebConfigurationManager.AppSettings[Dashboard.Dominio.Components.Util.GetRequisicaoInterna] + "ContestacaoAnalitico/ExportExcel"));

                    return PartialView("Index", ro);
                }

                return null;
            }
            catch (Exception ex)
            {

                Infraestrutura.ElmahLog.Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Returns the service's Excel output as JSON. It takes the same filter fields as GetData
        /// plus login, which becomes an "igual" filter.
        /// </summary>
        public JsonResult ExportExcel(string firebird = "", string mysql = "", string datainicio = "", string datafim = "",
                                                                                   string empresasRelatorio = "", string tipoAvaliacao = "", string setores = "", string requisicao = "", string Empresas = "", string login = "")
        {
            try
            {
                //montar o objeto de filtro
                Dashboard.Dominio.ViewModel.Filtro f = new Dashboard.Dominio.ViewModel.Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                    f.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");


                // This export passes "Período" as a fifth argument to the date filter; ExportPdf
                // builds the same filter without it.
                f.AddFiltro("data", datainicio, datafim, "entre", "Período");
                f.AddFiltro("empresasRelatorio", empresasRelatorio, string.Empty, "lista");
                f.AddFiltro("tipoAvaliacao", tipoAvaliacao, string.Empty, "lista");
                f.AddFiltro("setores", setores, string.Empty, "lista");
                f.AddFiltro("login", login, string.Empty, "igual");
                DbContext context;

                Dashboard.Dominio.Servicos.Relatorios.ContextConfigService ConfigContext =
                         new Dashboard.Dominio.Servicos.Relatorios.ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = ConfigContext.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = ConfigContext.ConfigFirebird(firebird);
                else context = new Dashboard.Contexto.Data.ContextEntity("ConnectionEntity");

                var v2 = new Dashboard.Dominio.Servicos.Relatorios.ContestacaoAnaliticoService(context, f);
                // AllowGet lets MVC serve this JSON to GET requests, which it refuses by default.
                return new JsonResult() { Data = v2.GenerateExcel(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {

                Infraestrutura.ElmahLog.Logger.Error(ex);
                // On error the method returns null, so the caller gets an empty response and the
                // details exist only in the Elmah log.
                return null;
            }
        }

        /// <summary>
        /// Counterpart of ExportExcel that returns GeneratePDF's output; it builds the same five
        /// filters and chooses the context the same way.
        /// </summary>
        public JsonResult ExportPdf(string firebird = "", string mysql = "", string datainicio = "", string datafim = "",
                                    string empresasRelatorio = "", string tipoAvaliacao = "", string setores = "", string requisicao = "", string Empresas = "", string login = "")
        {
            try
            {
                //montar o objeto de filtro
                Dashboard.Dominio.ViewModel.Filtro f = new Dashboard.Dominio.ViewModel.Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                    f.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");


                f.AddFiltro("data", datainicio, datafim, "entre");
                f.AddFiltro("empresasRelatorio", empresasRelatorio, string.Empty, "lista");
                f.AddFiltro("tipoAvaliacao", tipoAvaliacao, string.Empty, "lista");
                f.AddFiltro("setores", setores, string.Empty, "lista");
                f.AddFiltro("login", login, string.Empty, "igual");
                DbContext context;

                Dashboard.Dominio.Servicos.Relatorios.ContextConfigService ConfigContext =
                         new Dashboard.Dominio.Servicos.Relatorios.ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    context = ConfigContext.ConfigMySql(mysql);
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    context = ConfigContext.ConfigFirebird(firebird);
                else context = new Dashboard.Contexto.Data.ContextEntity("ConnectionEntity");
                var v2 = new Dashboard.Dominio.Servicos.Relatorios.ContestacaoAnaliticoService(context, f);

                return new JsonResult() { Data = v2.GeneratePDF(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {

                Infraestrutura.ElmahLog.Logger.Error(ex);
                return null;
            }
        }

    }
}
