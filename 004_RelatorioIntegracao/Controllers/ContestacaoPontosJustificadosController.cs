/*
 * Serves one report as an embeddable page. Index returns the "Params" view, which carries the
 * filter settings and the URLs of this controller's GetData, ExportExcel and ExportPdf actions;
 * the page calls those actions with the chosen period, companies and sectors. Every action
 * rebuilds a Filtro from its query values, picks a database context from the mysql and firebird
 * arguments, and passes both to ContestacaoPontosJustificadosService. Index stores the
 * requisicaointerna flag in Util, and the later actions build addresses either from that stored
 * setting or from their requisicao argument. Failures are logged: page actions then return the
 * error view and exports return null.
 */
using Dashboard.Contexto.Data;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;
using Infraestrutura.ElmahLog;
using System;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;

namespace RelatorioIntegracao.Controllers
{
    public class ContestacaoPontosJustificadosController : Controller
    {
        // GET: ContestacaoPontosJustificados
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string requisicaointerna = "")
        {
            // Any exception from filter parsing, context setup, the service or the config lookups
            // is caught below, so the caller gets the error view instead of an exception page.
            try
            {
                //tratando os parametros passado no iframe
                Filtro param = new Filtro(filtros);
                // Empresas arrives HTML-encoded in the iframe URL and is decoded before it is
                // added. An empty value adds no companies filter at all.
                if (!string.IsNullOrEmpty(Empresas))
                    param.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas));

                //configura o context
                var db = new ContextConfigService();
                // Context choice: mysql wins if it still has text once commas are removed,
                // otherwise firebird under the same test, otherwise the default ContextEntity. For
                // example, mysql="," with firebird="a,b" gives ConfigFirebird("a,b"), and both
                // empty gives the default context.
                var context = string.IsNullOrEmpty(mysql.Replace(",", "")) ? (string.IsNullOrEmpty(firebird.Replace(",", "")) ? (new ContextEntity()) : db.ConfigFirebird(firebird)) : db.ConfigMySql(mysql);
                // GetParams runs against the filters parsed from the filtros string plus Empresas,
                // and returns the view model that the rest of this method fills in.
                IBaseViewModel parametros = new ContestacaoPontosJustificadosService(context, param).GetParams();
                // The flag turns on only for "1" after trimming and lower-casing, so " 1 " counts
                // but "true" does not. It must be set before the AppSettings lookups below, which
                // read it back through Util.GetRequisicaoInterna.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

                parametros.id = id;
                parametros.width = width;
                parametros.height = height;
                parametros.firebird = firebird;
                parametros.mysql = mysql;
                parametros.filtros = filtros;
                // The server address is the AppSettings entry keyed by Util.GetRequisicaoInterna.
                // A missing key gives null, and the concatenated URLs below then hold only their
                // relative paths.
                parametros.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                parametros.DashboardTitle = titulo;
                parametros.FontColor = fontColor;
                parametros.BackgroundColor = backgroundColor;
                parametros.Title = "Contestação Pontos Justificados";
                parametros.Empresas = HttpUtility.HtmlDecode(Empresas);
                parametros.Position = Position;
                parametros.Requisicao = Util.GetRequisicaoInterna;
                // The PDF, Excel and data URLs share that server prefix and point back at this
                // controller's actions, so the Params view can call them without building hosts
                // itself.
                parametros.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ContestacaoPontosJustificados/ExportPdf";
                parametros.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ContestacaoPontosJustificados/ExportExcel");
                parametros.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ContestacaoPontosJustificados/GetData");
                return View("Params", parametros);
            }
            catch (Exception e)
            {
                // The error goes to Logger before the generic _404 view is returned, whatever the
                // actual cause.
                Logger.Error(e);
                return View("../Error/_404");
            }
        }

        public ActionResult GetData(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string datainicio = "", string datafim = "", string empresasRelatorio = "", string setores = "", string requisicao = "")
        {
            try
            {
                // Util.RequisicaoValida turns the raw requisicao argument into the value used as
                // the AppSettings key in this method.
                requisicao = Util.RequisicaoValida(requisicao);
                //tratando os parametros passado no iframe
                Filtro param = new Filtro();

                // Unlike Index, the filters are built fresh from the individual query values
                // instead of being parsed from a filtros string. The data filter pairs datainicio
                // and datafim with the "entre" operator.
                if (!string.IsNullOrEmpty(Empresas))
                    param.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas));


                //tratando os parametros passado no iframe
                param.AddFiltro("data", datainicio, datafim, "entre");
                param.AddFiltro("empresasRelatorio", empresasRelatorio);
                param.AddFiltro("setores", setores);
                // The finished filter set is serialized back to a string and stored on the view
                // model, so the rendered part can carry the same selection.
                string filtros = param.ToString();

                //configura o context
                var db = new ContextConfigService();
                var context = string.IsNullOrEmpty(mysql.Replace(",", "")) ? (string.IsNullOrEmpty(firebird.Replace(",", "")) ? (new ContextEntity()) : db.ConfigFirebird(firebird)) : db.ConfigMySql(mysql);
                //gera os dados
                var ItemSeries = new ContestacaoPontosJustificadosService(context, param);
                // The width reaches the service only when it is supplied; otherwise the service
                // keeps its own starting total width.
                if (width.HasValue)
                    ItemSeries.setTotalWidth(width.Value);
                // A non-null result of another type makes this cast throw InvalidCastException,
                // which ends in the error view.
                IBaseViewModel parametros = (IBaseViewModel)ItemSeries.GetData();

                // A null result makes the action return null, which ASP.NET MVC turns into an
                // empty response with no markup.
                if (parametros != null)
                {
                    parametros.id = id;
                    parametros.width = width;
                    parametros.height = height;
                    parametros.firebird = firebird;
                    parametros.mysql = mysql;
                    parametros.filtros = filtros;
                    parametros.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    parametros.DashboardTitle = titulo;
                    parametros.FontColor = fontColor;
                    parametros.BackgroundColor = backgroundColor;
                    parametros.Title = "RPM x Tempo";
                    parametros.Empresas = HttpUtility.HtmlDecode(Empresas);
                    parametros.Position = Position;
                    parametros.Requisicao = requisicao;
                    parametros.ViewAddress = WebConfigurationManager.AppSettings[requisicao] + "ContestacaoPontosJustificados/ExportPdf";
                    parametros.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    // The Excel prefix comes from Util.GetRequisicaoInterna, while ServerAddress
                    // and the PDF address use requisicao. The two prefixes match only when those
                    // keys agree.
                    parametros.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ContestacaoPontosJustificados/ExportExcel");
                    // Returned as a partial view, so it renders without the layout.
                    return PartialView("Index", parametros);
                }
                else
                    return null;
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return View("../Error/_404");
            }
        }

        public JsonResult ExportExcel(string firebird = "", string mysql = "", string datainicio = "", string datafim = "", string empresasRelatorio = "", string setores = "", string requisicao = "", string Empresas = "", string login = "")
        {
            try
            {
                //tratando os parametros passado no iframe
                Filtro param = new Filtro();
                if (!string.IsNullOrEmpty(Empresas))
                    param.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas));

                // Same filters as GetData, except that the period carries the "Período" label and
                // a login filter matched with "igual" is added.
                param.AddFiltro("data", datainicio, datafim, "entre", "Período");
                param.AddFiltro("empresasRelatorio", empresasRelatorio);
                param.AddFiltro("setores", setores);
                param.AddFiltro("login", login, string.Empty, "igual");

                //configura o context
                var db = new ContextConfigService();
                var context = string.IsNullOrEmpty(mysql.Replace(",", "")) ? (string.IsNullOrEmpty(firebird.Replace(",", "")) ? (new ContextEntity()) : db.ConfigFirebird(firebird)) : db.ConfigMySql(mysql);
                var service = new ContestacaoPontosJustificadosService(context, param);
                // AllowGet is required because MVC refuses to serialize JSON for GET requests by
                // default.
                return Json(service.GenerateExcel(), JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                Logger.Error(e);
                // On failure the caller receives an empty response instead of JSON.
                return null;
            }

        }

        public JsonResult ExportPdf(string firebird = "", string mysql = "", string datainicio = "", string datafim = "", string empresasRelatorio = "", string setores = "", string requisicao = "", string Empresas = "", string login = "")
        {
            try
            {
                //tratando os parametros passado no iframe
                Filtro param = new Filtro();
                if (!string.IsNullOrEmpty(Empresas))
                    param.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas));

                // The period filter here has no "Período" label, unlike the one in ExportExcel.
                param.AddFiltro("data", datainicio, datafim, "entre");
                param.AddFiltro("empresasRelatorio", empresasRelatorio);
                param.AddFiltro("setores", setores);
                param.AddFiltro("login", login, string.Empty, "igual");
                var cont = new ContextConfigService();
                //configura o context
                var context = string.IsNullOrEmpty(mysql.Replace(",", "")) ? (string.IsNullOrEmpty(firebird.Replace(",", "")) ? (new ContextEntity()) : cont.ConfigFirebird(firebird)) : cont.ConfigMySql(mysql);
                var service = new ContestacaoPontosJustificadosService(context, param);
                // GeneratePDF's return value is sent back as JSON over GET, just like the Excel
                // export.
                return Json(service.GeneratePDF(), JsonRequestBehavior.AllowGet);
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return null;
            }
        }


    }
}
