/*
 * Serves the FCVKMProdutidoImprodutivo report. Index builds the parameter page, LoadVeiculos and
 * LoadLinhas supply the vehicle and line pick lists, and GetData renders the report. Each action
 * builds a Filtro, opens its context only through ConfigMySql, with no Firebird or default
 * fallback, and calls a new FCVKMProdutidoImprodutivoService. Encoded list arguments are unescaped
 * by replacing &quot; alone. Index sets the internal-request flag in Util, and GetData later reads
 * that flag to build its addresses.
 */
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;
using Infraestrutura.ElmahLog;
using System;
using System.Web;
using System.Web.Mvc;
using ElmahLog = Infraestrutura.ElmahLog;

namespace RelatorioIntegracao.Controllers
{
    public class FCVKMProdutidoImprodutivoController : Controller
    {
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "",
            string filtros = "", string Empresas = "", string requisicaointerna = "")
        {
            try
            {
                Filtro filtro = new Dashboard.Dominio.ViewModel.Filtro(filtros);
                if (!string.IsNullOrEmpty(Empresas))
                {
                    // Only &quot; is turned back into a double quote. Any other HTML entity stays
                    // as it is.
                    Empresas = Empresas.Replace("&quot;", "\"");
                    filtro.AddFiltro("empresas", Empresas, string.Empty, "lista");
                }
                // A non-empty id returns an empty JSON result right away. The company filter has
                // been added by then, but no database work has run.
                if (!string.IsNullOrEmpty(id))
                    return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };
                // Both ends of the date range default to today, taken from the server clock and
                // formatted day/month/year, so the parameter page opens on the current day.
                filtro.AddFiltro("data", DateTime.Now.ToString("dd/MM/yyyy"), DateTime.Now.ToString("dd/MM/yyyy"), "entre");
                ContextConfigService contextConfig = new ContextConfigService();
                // The context always comes from ConfigMySql, even when only firebird is supplied.
                // Firebird is just copied into the model.
                var param = new FCVKMProdutidoImprodutivoService(contextConfig.ConfigMySql(mysql), filtro).GetParams();
                // This runs after GetParams but before the address lookups below, which use
                // Util.GetRequisicaoInterna as their appSettings key.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

                param.id = id;
                param.width = width;
                param.height = height;
                param.firebird = firebird;
                param.mysql = mysql;
                param.Empresas = Empresas;
                param.filtros = filtros;
                param.ViewAddress = System.Web.Configuration.WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "FCVKMProdutidoImprodutivo/ExportPdf";
                param.ServerAddress = System.Web.Configuration.WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                param.dados.Add("ViewAddressVeiculos", System.Web.Configuration.WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "FCVKMProdutidoImprodutivo/LoadVeiculos");
                param.dados.Add("ViewAddressLinhas", System.Web.Configuration.WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "FCVKMProdutidoImprodutivo/LoadLinhas");
                param.dados.Add("ViewAddressData", System.Web.Configuration.WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "FCVKMProdutidoImprodutivo/GetData");
                param.dados.Add("ViewAddressExcel", System.Web.Configuration.WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "FCVKMProdutidoImprodutivo/ExportExcel");

                return View("Params", param);
            }
            catch (Exception ex) { ElmahLog.Logger.Error(ex); return View("../Error/_404"); }
        }
        /// <summary>
        /// Returns vehicles for the optional company and operation lists. Json is called without
        /// AllowGet, so MVC serves this JSON only to non-GET requests. A GET fails when the result
        /// executes, which happens outside this try block.
        /// </summary>
        public JsonResult LoadVeiculos(string firebird = "", string mysql = "", string Empresas = "", string operacoes = "")
        {
            try
            {
                Filtro filtro = new Dashboard.Dominio.ViewModel.Filtro();
                if (!string.IsNullOrEmpty(Empresas))
                {
                    Empresas = Empresas.Replace("&quot;", "\"");
                    filtro.AddFiltro("empresas", Empresas, string.Empty, "lista");
                }
                if (!string.IsNullOrEmpty(operacoes))
                {
                    operacoes = operacoes.Replace("&quot;", "\"");
                    filtro.AddFiltro("operacoes", operacoes, string.Empty, "lista");
                }

                ContextConfigService contextConfig = new ContextConfigService();
                var veiculos = new FCVKMProdutidoImprodutivoService(contextConfig.ConfigMySql(mysql), filtro).LoadVeiculos("todos", "");
                return Json(veiculos);
            }
            catch (Exception ex) { ElmahLog.Logger.Error(ex); return null; }
        }
        /// <summary>
        /// Returns lines for the chosen companies, vehicles and period, also without AllowGet. The
        /// date filter is always added, while the company and vehicle filters are added only when
        /// non-empty.
        /// </summary>
        public JsonResult LoadLinhas(string firebird = "", string mysql = "", string Empresas = "", string veiculos = "", string dataInicio = "", string dataFim = "")
        {
            try
            {
                Filtro filtro = new Dashboard.Dominio.ViewModel.Filtro();
                if (!string.IsNullOrEmpty(Empresas))
                {
                    Empresas = Empresas.Replace("&quot;", "\"");
                    filtro.AddFiltro("empresas", Empresas, string.Empty, "lista");
                }
                if (!string.IsNullOrEmpty(veiculos))
                {
                    veiculos = veiculos.Replace("&quot;", "\"");
                    filtro.AddFiltro("veiculos", veiculos, string.Empty, "lista");
                }
                filtro.AddFiltro("data", dataInicio, dataFim, "entre");
                ContextConfigService contextConfig = new ContextConfigService();
                var linhas = new FCVKMProdutidoImprodutivoService(contextConfig.ConfigMySql(mysql), filtro).LoadLinhas();
                return Json(linhas);
            }
            catch (Exception ex) { ElmahLog.Logger.Error(ex); return null; }
        }
        /// <summary>
        /// Renders the full Index view from filters rebuilt out of the query arguments. The
        /// addresses use Util.GetRequisicaoInterna, whose value is set by Index and not by this
        /// action.
        /// </summary>
        public ActionResult GetData(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string empresas = "",
            string dataInicio = "", string dataFim = "", string veiculos = "", string linhas = "", string tabelas = "", string jornadas = "")
        {
            try
            {
                Filtro filtro = new Dashboard.Dominio.ViewModel.Filtro();
                if (!string.IsNullOrEmpty(empresas))
                {
                    empresas = empresas.Replace("&quot;", "\"");
                    filtro.AddFiltro("empresas", empresas, string.Empty, "lista");
                }
                filtro.AddFiltro("data", dataInicio, dataFim, "entre");
                // The vehicle, line, table and journey filters are always added, even as empty
                // strings, and unlike the company list they are not unescaped.
                filtro.AddFiltro("veiculos", veiculos, "", "lista");
                filtro.AddFiltro("linhas", linhas, "", "lista");
                filtro.AddFiltro("tabelas", tabelas, "", "lista");
                filtro.AddFiltro("jornadas", jornadas, "", "lista");
                ContextConfigService contextConfig = new ContextConfigService();
                // If GetData returns null, the first assignment below throws, and the catch
                // renders the error view.
                var result = new FCVKMProdutidoImprodutivoService(contextConfig.ConfigMySql(mysql), filtro).GetData(false);
                result.id = id;
                result.width = width;
                result.height = height;
                result.firebird = firebird;
                result.mysql = mysql;
                result.filtros = filtro.ToString();
                result.ViewAddress = System.Web.Configuration.WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "FCVKMProdutidoImprodutivo/ExportPdf";
                result.ServerAddress = System.Web.Configuration.WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                result.dados.Add("ViewAddressVeiculos", System.Web.Configuration.WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "FCVKMProdutidoImprodutivo/LoadVeiculos");
                result.dados.Add("ViewAddressLinhas", System.Web.Configuration.WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "FCVKMProdutidoImprodutivo/LoadLinhas");
                result.dados.Add("ViewAddressData", System.Web.Configuration.WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "FCVKMProdutidoImprodutivo/GetData");
                result.dados.Add("ViewAddressExcel", System.Web.Configuration.WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "FCVKMProdutidoImprodutivo/ExportExcel");
                return View("Index", result);
            }
            catch (Exception ex) { ElmahLog.Logger.Error(ex); return View("../Error/_404"); }
        }
    }
}
