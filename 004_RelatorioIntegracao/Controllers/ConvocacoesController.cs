/*
 * Serves the convocations report through MVC actions that each build a Filtro from request
 * parameters and pass it, with a MySQL context made from the mysql argument, to
 * ConvocacoesService. Index renders the parameter page with today as the date range and stores the
 * addresses of LoadVeiculos, LoadMotoristas, GetData, ExportPdf and ExportExcel, which the page
 * can call to fill its lists, show the report and export it. List parameters can arrive with
 * &quot; entities, which each action turns back into double quotes before adding the filter.
 * Errors are logged and answered with the error view or null.
 */
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;
using Infraestrutura.ElmahLog;
using System;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using Dashboard.Dominio.Interfaces;

namespace RelatorioIntegracao.Controllers
{
    /// <summary>
    /// Every action here builds its context with ConfigMySql, so the firebird parameter is carried
    /// into the model but never used to choose a database.
    /// </summary>
    public class ConvocacoesController : Controller
    {
        /// <summary>
        /// Returns the "Params" view for the report, or an empty JSON result when an id is given.
        /// </summary>
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "", string Empresas = "", string requisicaointerna = "")
        {
            try
            {
                // Filters already serialized in filtros are kept; the empresas and date filters
                // below are added to them.
                var filtro = new Filtro(filtros);

                if (!string.IsNullOrEmpty(Empresas))
                {
                    // Only the &quot; entity is replaced, unlike a full HTML decode, so other
                    // encoded characters reach the filter as they are.
                    Empresas = Empresas.Replace("&quot;", "\"");
                    filtro.AddFiltro("empresas", Empresas, string.Empty, "lista", "");
                }   

                // A non-empty id ends the request early with an empty JSON result, before the date
                // filter is added or the database is opened.
                if (!String.IsNullOrEmpty(id))
                {
                    return new JsonResult() { JsonRequestBehavior = JsonRequestBehavior.AllowGet };
                }

                // Both bounds are the current date in day/month/year form, so the page opens on a
                // range covering today only.
                filtro.AddFiltro("data", DateTime.Now.ToString("dd/MM/yyyy"), DateTime.Now.ToString("dd/MM/yyyy"), "entre", "");

                var service = new ConvocacoesService(new ContextConfigService().ConfigMySql(mysql), filtro);
                var model = service.GetParams();

                // Only "1", after trimming and lowercasing, sets the flag; every other value
                // clears it, and the flag picks the appSettings key used just below.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1") ? true : false;

                model.id = id;
                model.width = width;
                model.height = height;
                model.firebird = firebird;
                model.mysql = mysql;
                model.Empresas = Empresas;
                model.Title = "Relatório Convocações";
                model.filtros = filtros;
                model.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "Convocacoes/ExportPdf";
                model.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                // The list, data and export addresses go into the dados dictionary, each being the
                // configured base address plus "Convocacoes/" and the action name.
                model.dados.Add("ViewAddressVeiculos", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "Convocacoes/LoadVeiculos");
                model.dados.Add("ViewAddressMotoristas", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "Convocacoes/LoadMotoristas");
                model.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "Convocacoes/GetData");
                model.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "Convocacoes/ExportExcel");

                return View("Params", model);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Returns, as JSON, the list the service builds for the chosen companies, date range and
        /// operacoes.
        /// </summary>
        public JsonResult LoadVeiculos(string firebird = "", string mysql = "", string Empresas = "", string operacoes = "", string dataInicio = "", string dataFim = "")
        {
            try
            {
                var filtro = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                {
                    Empresas = Empresas.Replace("&quot;", "\"");
                    filtro.AddFiltro("empresas", Empresas, string.Empty, "lista", "");
                }

                filtro.AddFiltro("data", dataInicio, dataFim, "entre", "");
                
                // The operacoes list filter is added only when the parameter is non-empty;
                // otherwise the list is narrowed by company and date alone.
                if (!string.IsNullOrEmpty(operacoes))
                {
                    operacoes = operacoes.Replace("&quot;", "\"");
                    filtro.AddFiltro("operacoes", operacoes, string.Empty, "lista", "");
                }

                var service = new ConvocacoesService(new ContextConfigService().ConfigMySql(mysql), filtro);
                // Json is called without AllowGet, so MVC refuses to send this result to a GET
                // request; the page must use POST here.
                return Json(service.LoadVeiculos("todos", ""));
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Returns the service's LoadMotoristas list as JSON, narrowed by companies, dates and,
        /// when given, the veiculos chosen on the page.
        /// </summary>
        public JsonResult LoadMotoristas(string firebird = "", string mysql = "", string Empresas = "", string operacoes = "", string dataInicio = "", string dataFim = "", string veiculos = "", int codigoUsuarioDashboard = 0)
        {
            try
            {
                var filtro = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                {
                    Empresas = Empresas.Replace("&quot;", "\"");
                    filtro.AddFiltro("empresas", Empresas, string.Empty, "lista", "");
                }

                filtro.AddFiltro("data", dataInicio, dataFim, "entre", "");

                if (!string.IsNullOrEmpty(veiculos))
                {
                    veiculos = veiculos.Replace("&quot;", "\"");
                    filtro.AddFiltro("veiculos", veiculos, string.Empty, "lista", "");
                }

                var service = new ConvocacoesService(new ContextConfigService().ConfigMySql(mysql), filtro);
                // codigoUsuarioDashboard defaults to 0 when the caller omits it and is passed
                // straight to the service.
                return Json(service.LoadMotoristas(codigoUsuarioDashboard), JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Builds the full report model from the chosen filters and renders it with the "Index"
        /// view.
        /// </summary>
        public ActionResult GetData(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string empresas = "", string dataInicio = "", string dataFim = "", string veiculos = "", string motoristas = "", string tiporelatorio = "")
        {
            try
            {
                IBaseViewModel model;

                var filtro = new Filtro();

                if (!string.IsNullOrEmpty(empresas))
                {
                    empresas = empresas.Replace("&quot;", "\"");
                    filtro.AddFiltro("empresas", empresas, string.Empty, "lista", "");
                }

                // The veiculos, motoristas and tiporelatorio filters are added even when their
                // values are empty, leaving it to the service how empty values are treated.
                filtro.AddFiltro("data", dataInicio, dataFim, "entre", "");
                filtro.AddFiltro("veiculos", veiculos, "", "lista", "");
                filtro.AddFiltro("motoristas", motoristas, "", "lista", "");
                filtro.AddFiltro("tiporelatorio", tiporelatorio, "", "igual", "");
                
                var service = new ConvocacoesService(new ContextConfigService().ConfigMySql(mysql), filtro);
                // The model's properties are set without a null check, so a null result from the
                // service raises an exception that lands in the catch block.
                model = (IBaseViewModel)service.GetData(false);

                model.id = id;
                model.width = width;
                model.height = height;
                model.firebird = firebird;
                model.mysql = mysql;
                // The serialized filter kept in the model is the string ExportExcel can later
                // receive in its filtros parameter.
                model.filtros = filtro.ToString();
                // Util.GetRequisicaoInterna is not set in this action, so the address key depends
                // on what Util holds when the request arrives, for example from an earlier Index
                // call.
                model.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "Convocacoes/ExportPdf";
                model.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                model.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "Convocacoes/ExportExcel");

                // Uses View rather than PartialView, so the report is rendered with the layout.
                return View("Index", model);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Rebuilds the same filter as GetData from the same parameters and returns the service's
        /// PDF content inside JSON.
        /// </summary>
        public JsonResult ExportPdf(string firebird = "", string mysql = "", string empresas = "", string dataInicio = "", string dataFim = "", string veiculos = "", string motoristas = "", string tiporelatorio = "")
        {
            try
            {
                var filtro = new Filtro();

                if (!string.IsNullOrEmpty(empresas))
                {
                    empresas = empresas.Replace("&quot;", "\"");
                    filtro.AddFiltro("empresas", empresas, string.Empty, "lista", "");
                }

                filtro.AddFiltro("data", dataInicio, dataFim, "entre", "");
                filtro.AddFiltro("veiculos", veiculos, "", "lista", "");
                filtro.AddFiltro("motoristas", motoristas, "", "lista", "");
                filtro.AddFiltro("tiporelatorio", tiporelatorio, "", "igual", "");

                var service = new ConvocacoesService(new ContextConfigService().ConfigMySql(mysql), filtro);
                var content = service.GeneratePDF();
                // AllowGet lets the page fetch the export with a plain GET on the address stored
                // by Index.
                var json = new JsonResult() { Data = content, JsonRequestBehavior = JsonRequestBehavior.AllowGet };

                return json;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Rebuilds the filter from one serialized string instead of separate parameters and
        /// returns the service's Excel output as JSON.
        /// </summary>
        public JsonResult ExportExcel(string firebird = "", string mysql = "", string filtros = "")
        {
            try
            {
                // The string is URL-decoded first and then HTML-decoded, so "%26quot%3B" becomes
                // "&quot;" and then a double quote before Filtro parses it.
                var filtro = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));

                var context = new ContextConfigService().ConfigMySql(mysql);
                var service = new ConvocacoesService(context, filtro);
                return Json(service.GenerateExcel(), JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }
    }
}
