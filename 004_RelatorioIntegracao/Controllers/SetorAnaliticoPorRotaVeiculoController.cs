/*
 * Serves the "Rotas Analítico por Veículo" report in the same pattern: Index renders the parameter
 * form, GetData renders the report fragment and ExportExcel returns an Excel export as JSON. The
 * service takes the chosen DbContext directly instead of repositories, and the context is picked
 * by the same MySQL, Firebird, "ConnectionEntity" order. Company lists are fully HTML-decoded with
 * HttpUtility rather than by replacing a single entity. GetData and ExportExcel build the filter
 * from the same request names in the same order, so the exported data follows the same empresas,
 * data, operacoes, setores and veiculos conditions as the screen.
 */
using Dashboard.Contexto.Data;
using Dashboard.Dominio;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;
using Infraestrutura.ElmahLog;
using System;
using System.Data.Entity;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using ElmahLog = Infraestrutura.ElmahLog;

namespace RelatorioIntegracao.Controllers
{
    public class SetorAnaliticoPorRotaVeiculoController : Controller
    {
        //
        // GET: /SetorAnaliticoPorRotaVeiculo/2015-02-25 08:16:35:417
        public ActionResult Index(string id = "" , int? width = new int?() , int? height = new int?() , string firebird = "" , string mysql = "" , string filtros = "" , string titulo = "" , string fontColor = "" , string backgroundColor = "" , string Empresas = "" , string Position = "", string requisicaointerna = "") {
            try {
                var filtro = new Filtro(filtros);

                if (!String.IsNullOrEmpty(Empresas))
                {
                    // HtmlDecode handles every entity, so "&quot;" becomes a quote and "&amp;"
                    // becomes "&", not just the quote entity.
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");
                }
                // A data condition with empty bounds and mode "mes" is added to every parameter
                // form, on top of whatever filtros carried.
                filtro.AddFiltro("data","","","mes");

                DbContext context;
                var configService = new ContextConfigService();
                if (!String.IsNullOrEmpty(mysql.Replace(",", "")))
                {
                    context = configService.ConfigMySql(mysql);
                }
                else if (!String.IsNullOrEmpty(firebird.Replace(",", "")))
                {
                    context = configService.ConfigFirebird(firebird);
                }
                else
                {
                    context = new ContextEntity("ConnectionEntity");
                }

                // GetParams is called on a throwaway service instance, and its result is used
                // through the IBaseViewModel interface.
                var view = (IBaseViewModel)new SetorAnaliticoPorRotaVeiculoService(context , filtro).GetParams();

                // The flag lives on the static Util type, so it has to be assigned before the
                // address lookups below, which read Util.GetRequisicaoInterna as the AppSettings
                // key.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

                view.id = id;
                view.width = width;
                view.height = height;
                view.firebird = firebird;
                view.mysql = mysql;
                view.filtros = filtros;
                view.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                view.DashboardTitle = titulo;
                view.FontColor = fontColor;
                view.BackgroundColor = backgroundColor;
                view.Title = "Rotas Analítico por Veículo";
                // The view receives the decoded list, so the value posted back to GetData is
                // already decoded once more there.
                view.Empresas = HttpUtility.HtmlDecode(Empresas);
                view.Position = Position;
                view.Requisicao = Util.GetRequisicaoInterna;
                
                  
                // The form gets the Excel export address and, in dados, only the data endpoint;
                // this report has no option-list endpoints.
                view.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "SetorAnaliticoPorRotaVeiculo/ExportExcel";
                view.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "SetorAnaliticoPorRotaVeiculo/GetData");
                
                return View("Params" , view);
            }
            catch (Exception ex) {
                ElmahLog.Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        public ActionResult GetData(string id = "", int? width = new int?(), int? height = new int?(), string firebird = "", string mysql = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "",
            string tipo = "", string datainicio = "", string datafim = "", string tipodata = "", string horainicio = "", string horafim = "", string diaSemana = "", string agrupamento = "", string requisicao = "",
            float? variacao = new float?(), string tpVariacao = "", float? media = new float?(), string tpMedia = "", string operacoes = "", string setores = "", string veiculos = "") {
            try {
                // The validated value replaces the argument and becomes the AppSettings key for
                // the addresses below.
                requisicao = Util.RequisicaoValida(requisicao);
                IBaseViewModel view;
                var filtro = new Filtro();

                if (!String.IsNullOrEmpty(Empresas)) {
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");
                }
                // tipodata supplies the comparison mode for the date pair, so the caller chooses
                // how datainicio and datafim are read, for example "mes" as Index sends.
                filtro.AddFiltro("data", datainicio, datafim, tipodata);
                // Each list filter is added even when its value is empty; how an empty list
                // behaves is decided by Filtro and the service.
                filtro.AddFiltro("operacoes", operacoes, string.Empty, "lista");
                filtro.AddFiltro("setores", setores, string.Empty, "lista");
                filtro.AddFiltro("veiculos", veiculos, string.Empty, "lista");
                // The text is taken before the service sees the filter and becomes view.filtros.
                string filtrosAplicados = filtro.ToString();

                DbContext context;
                var configService = new ContextConfigService();
                if (!String.IsNullOrEmpty(mysql.Replace(",", "")))
                {
                    context = configService.ConfigMySql(mysql);
                }
                else if (!String.IsNullOrEmpty(firebird.Replace(",", "")))
                {
                    context = configService.ConfigFirebird(firebird);
                }
                else
                {
                    context = new ContextEntity("ConnectionEntity");
                }

                var service = new SetorAnaliticoPorRotaVeiculoService(context , filtro);
                // Without a width the service keeps its own default; there is no paging here,
                // unlike the RPM report.
                if (width.HasValue) service.setTotalWidth(width.Value);
                view = (IBaseViewModel)service.GetData(false);

                // A null view gives a null result, which ASP.NET MVC runs as an empty response.
                if (view != null)
                {
                    view.id = id;
                    view.width = width;
                    view.height = height;
                    view.firebird = firebird;
                    view.mysql = mysql;
                    view.filtros = filtrosAplicados;
                    view.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    view.DashboardTitle = titulo;
                    view.FontColor = fontColor;
                    view.BackgroundColor = backgroundColor;
                    view.Title = "Rotas Analítico por Veículo";
                    view.Empresas = HttpUtility.HtmlDecode(Empresas);
                    view.Position = Position;
                    view.Requisicao = requisicao;

                    // Only the export address is rebuilt here; ServerAddress above uses the same
                    // key.
                    view.ViewAddress = WebConfigurationManager.AppSettings[requisicao] + "SetorAnaliticoPorRotaVeiculo/ExportExcel";

                    return PartialView("Index", view);
                }
                else
                    return null;
            }
            catch (Exception ex)
            {
                ElmahLog.Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// The filter must stay in step with GetData, with the same names, modes and order, or the
        /// Excel file would not match what was shown.
        /// </summary>
        public JsonResult ExportExcel( string firebird = "", string mysql = "", 
                                       string tipo = "", string datainicio = "", string datafim = "", string tipodata = "", string horainicio = "", string horafim = "", string diaSemana = "", string agrupamento = "", string requisicao = "",
                                       float? variacao = new float?(), string tpVariacao = "", float? media = new float?(), string tpMedia = "",
                                       string operacoes = "", string setores = "", string veiculos = "", string Empresas = "") {
            try {
                
                var filtro = new Filtro();

                if (!String.IsNullOrEmpty(Empresas)) {
                    filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");
                }
                filtro.AddFiltro("data", datainicio, datafim, tipodata);
                filtro.AddFiltro("operacoes", operacoes, string.Empty, "lista");
                filtro.AddFiltro("setores", setores, string.Empty, "lista");
                filtro.AddFiltro("veiculos", veiculos, string.Empty, "lista");

                DbContext context;
                var configService = new ContextConfigService();
                if (!String.IsNullOrEmpty(mysql.Replace(",", "")))
                {
                    context = configService.ConfigMySql(mysql);
                }
                else if (!String.IsNullOrEmpty(firebird.Replace(",", "")))
                {
                    context = configService.ConfigFirebird(firebird);
                }
                else
                {
                    context = new ContextEntity("ConnectionEntity");
                }

                var service = new SetorAnaliticoPorRotaVeiculoService(context,filtro);

                // The Excel result is handed back as JSON data, with GET allowed; any failure is
                // logged and gives a null result, which reaches the client as an empty body.
                var json = new JsonResult
                {
                    Data = service.GenerateExcel(),
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet
                };

                return json;
            }
            catch (Exception ex)
            {
                ElmahLog.Logger.Error(ex);
                return null;
            }
        }
    }
}
