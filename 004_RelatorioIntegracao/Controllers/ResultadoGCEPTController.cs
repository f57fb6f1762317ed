/*
 * Serves the GCEPT ranking report. Index renders the Params view with the addresses of the data
 * and export endpoints. GetData runs the ranking for the chosen periods and optional minimums and
 * renders the Index partial. ExportPdf and ExportExcel rebuild the filter from a serialized string
 * and return the generated file as JSON. Each request opens its own database context, preferring
 * MySQL, then Firebird, then the ConnectionEntity connection. Errors are logged and become the
 * _404 view or a null result.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Data.Entity;
using Dashboard.Contexto.Data;
using Dashboard.Contexto.Models;
using Dashboard.Dominio;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;
using Logger = Infraestrutura.ElmahLog.Logger;
using System.Web.Configuration;

namespace RelatorioIntegracao.Controllers
{
    public class ResultadoGCEPTController : Controller
    {
        /// <summary>
        /// Builds the report service over one DbContext, so all six repositories read from the same
        /// connection. If context setup or construction throws, it logs the error and returns null,
        /// and a caller that dereferences the result lands in its own catch.
        /// </summary>
        public GCEPTPeriodosService GetService(string mysql, string firebird, IFiltro filtro)
        {
            try
            {

                DbContext Data = null;
                ContextConfigService _MyContext = new ContextConfigService();
                // Commas are stripped before the emptiness test, so a value made only of commas
                // counts as absent. For example, mysql="," with firebird="db" selects Firebird.
                // MySQL wins when both are filled.
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                {
                    Data = _MyContext.ConfigMySql(mysql);
                }
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                {
                    Data = _MyContext.ConfigFirebird(firebird);
                }
                else
                {
                    Data = new ContextEntity("ConnectionEntity");
                }

                return new GCEPTPeriodosService(new Repository<GCEPTPeriodos>(Data), new Repository<TelemetriaHrom>(Data), new Repository<AlarmesHromTelemetria>(Data),
                    new Repository<Motoristas>(Data), new Repository<DescricaoAlarmesOperacao>(Data), new Repository<GCEPTCriterioDesempate>(Data), filtro);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Renders the parameter screen. Every endpoint address it stores starts with the
        /// AppSettings value chosen by the internal-request flag.
        /// </summary>
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "", string Empresas = "", string requisicaointerna = "")
        {
            try
            {
                Filtro Filtro = new Filtro(filtros);

                if (!string.IsNullOrEmpty(Empresas))
                {
                    // Escaped quotes are turned back into literal quote characters before the
                    // company list becomes a list filter. GetData deletes them instead.
                    Empresas = Empresas.Replace("&quot;", "\"");
                    Filtro.AddFiltro("empresas", Empresas, string.Empty, "lista");
                }

                // A non-empty id returns an empty JSON body before any filter on the date is added
                // or any database context is opened.
                if (!string.IsNullOrEmpty(id))
                    return new JsonResult() { JsonRequestBehavior = JsonRequestBehavior.AllowGet };

                // The parameter query is always restricted to the current day ("hoje"), whatever
                // the filtros string holds.
                Filtro.AddFiltro("data", "", "", "hoje");

                // If GetService returned null, GetParams throws and the catch renders the _404
                // view.
                IBaseViewModel data = (IBaseViewModel)this.GetService(mysql, firebird, Filtro).GetParams();
                           // Only "1", after trimming and lower-casing (e.g. " 1 "), turns the
                           // flag on. Util.GetRequisicaoInterna then keys every AppSettings lookup
                           // below, so this assignment must come before them. GetParams runs
                           // before it.
                           Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");
                data.id = id;
                data.width = width;
                data.height = height;
                data.firebird = firebird;
                data.mysql = mysql;
                data.Empresas = Empresas;
                data.Title = "Ranking GCEPT";
                data.filtros = filtros;
                data.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ResultadoGCEPT/ExportPdf";
                data.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                data.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ResultadoGCEPT/GetData");
                data.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ResultadoGCEPT/ExportExcel");

                return View("Params", data);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Builds the filter from individual arguments: the periods as a list and the report type.
        /// The minimum mileage and minimum score are added as "maior" comparisons only when they
        /// are non-empty.
        /// </summary>
        public ActionResult GetData(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", int page = 0, string tipoRelatorio = "", string periodos = "", string kilometragemMinima = "",
        string pontuacaoMinima = "", string Empresas = "", string requisicao = "")
        {
            try
            {
                requisicao = Util.RequisicaoValida(requisicao);
                IBaseViewModel Result = null;

                Filtro Filtro = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                {
                    // Here escaped quotes are removed outright, unlike Index, which turns them
                    // into literal quotes.
                    Empresas = Empresas.Replace("&quot;", "");
                    Filtro.AddFiltro("empresas", Empresas, string.Empty, "lista");
                }

                Filtro.AddFiltro("periodos", periodos, string.Empty, "lista");
                Filtro.AddFiltro("tipoRelatorio", tipoRelatorio);

                if (!string.IsNullOrEmpty(kilometragemMinima))
                    Filtro.AddFiltro("kilometragemMinima", kilometragemMinima, string.Empty, "maior");

                if (!string.IsNullOrEmpty(pontuacaoMinima))
                    Filtro.AddFiltro("pontuacaoMinima", pontuacaoMinima, string.Empty, "maior");

                // Serialized after every filter is added, so Result.filtros carries the full
                // criteria in the string form that ExportPdf and ExportExcel parse with new
                // Filtro(string).
                string customParams = Filtro.ToString();

                // Same precedence as GetService, repeated inline, so a construction error reaches
                // this method's catch instead of producing null.
                DbContext Data = null;
                ContextConfigService _MyContext = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                {
                    Data = _MyContext.ConfigMySql(mysql);
                }
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                {
                    Data = _MyContext.ConfigFirebird(firebird);
                }
                else
                {
                    Data = new ContextEntity("ConnectionEntity");
                }

                Result = (IBaseViewModel)new GCEPTPeriodosService(new Repository<GCEPTPeriodos>(Data), new Repository<TelemetriaHrom>(Data), new Repository<AlarmesHromTelemetria>(Data),
                                                  new Repository<Motoristas>(Data), new Repository<DescricaoAlarmesOperacao>(Data), new Repository<GCEPTCriterioDesempate>(Data),
                                                  Filtro).GetData(false);

                if (Result != null)
                {
                    Result.mysql = mysql;
                    Result.filtros = customParams;
                    Result.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    Result.Empresas = Empresas;
                    Result.Requisicao = requisicao;
                    Result.ViewAddress = WebConfigurationManager.AppSettings[requisicao] + "ResultadoGCEPT/ExportPdf";
                    Result.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    // The PDF and server addresses follow the validated requisicao, while the
                    // Excel address is keyed by the internal-request flag from Util.
                    Result.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ResultadoGCEPT/ExportExcel");

                    return PartialView("Index", Result);
                }

                // A null service result gives a null action result, which MVC sends as an empty
                // response.
                return null;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        public JsonResult ExportPdf(string firebird = "", string mysql = "", string filtros = "", string requisicao = "")
        {
            try
            {
                // URL-decoding comes first, then HTML-decoding. So %26quot%3B becomes &quot; and
                // then a literal quote.
                Filtro Filtro = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));

                GCEPTPeriodosService _Service = GetService(mysql, firebird, Filtro);
                _Service.Requisicao = requisicao;

                return new JsonResult()
                {
                    Data = _Service.GeneratePDF(),
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet
                };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }

        /// <summary>
        /// Follows the same steps as ExportPdf but calls GenerateExcel. The result is wrapped as
        /// JSON with GET allowed, and without AllowGet MVC would refuse JSON to a GET request.
        /// </summary>
        public JsonResult ExportExcel(string firebird = "", string mysql = "", string filtros = "", string requisicao = "")
        {
            try
            {
                Filtro Filtro = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));

                GCEPTPeriodosService _Service = GetService(mysql, firebird, Filtro);
                _Service.Requisicao = requisicao;

                return new JsonResult()
                {
                    Data = _Service.GenerateExcel(),
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet
                };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }
    }
}
