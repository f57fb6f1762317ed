/*
 * Serves the monthly collection summary report. Index renders the Params view with the addresses
 * of the data, PDF and Excel endpoints. GetData runs the report for a date window and an optional
 * typed filter list, then renders the Index partial. ExportPdf and ExportExcel rebuild the same
 * filter from the same individual arguments and return generated files as JSON. Every action opens
 * its own database context, preferring MySQL, then Firebird, then the ConnectionEntity connection,
 * and hands it with the filter to ResumoColetaMensalService. Failures are logged and become the
 * _404 view or a null JSON result.
 */
using System;
using System.Web;
using System.Web.Mvc;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Servicos;
using Dashboard.Dominio.Components;
using Logger = Infraestrutura.ElmahLog.Logger;
using System.Web.Configuration;
using System.Data.Entity;
using Dashboard.Contexto.Data;
namespace RelatorioIntegracao.Controllers
{
    public class ResumoColetaMensalController : Controller
    {
        /// <summary>
        /// Builds the parameter screen from the serialized filtros string plus the company list
        /// only. No date restriction is added here, unlike GetData.
        /// </summary>
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "",
                                  string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string requisicaointerna = "")
        {
            try
            {
                Filtro Filtro = new Filtro(filtros);
                if (!string.IsNullOrEmpty(Empresas))
                {
                    // Company names arrive HTML-encoded, so they are decoded before becoming a
                    // list filter. The same decoded value is echoed into the view model below.
                    Filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");
                }

                System.Data.Entity.DbContext Data = null;
                ContextConfigService _MyContext = new ContextConfigService();
                // Commas are stripped before the emptiness test, so a value holding only commas,
                // such as ",,", counts as absent and selection falls through to Firebird or
                // ConnectionEntity. MySQL wins when both are filled.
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

                // GetParams runs before the internal-request flag is set, so only the addresses
                // assigned afterwards depend on requisicaointerna.
                IBaseViewModel data = new ResumoColetaMensalService(Data, Filtro).GetParams();
                // Only "1", after trimming and lower-casing, turns the flag on.
                // Util.GetRequisicaoInterna then supplies both the AppSettings key and the
                // Requisicao value, so this assignment must come before every lookup below.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");
                data.id = id;
                data.width = width;
                data.height = height;
                data.firebird = firebird;
                data.mysql = mysql;
                data.filtros = filtros;
                data.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                data.DashboardTitle = titulo;
                data.FontColor = fontColor;
                data.BackgroundColor = backgroundColor;
                data.Title = "Resumo de Coleta Mensal";
                data.Empresas = HttpUtility.HtmlDecode(Empresas);
                data.Position = Position;
                data.Requisicao = Util.GetRequisicaoInterna;
                data.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ResumoColetaMensal/ExportPdf";
                data.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ResumoColetaMensal/ExportExcel");
                data.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ResumoColetaMensal/GetData");

                return View("Params", data);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Loads the report for the requested window. requisicao is normalized through Util first
        /// and then used as the AppSettings key for the returned addresses. Title, colours and
        /// position are copied back onto the result for the partial view.
        /// </summary>
        public ActionResult GetData(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "",
                                    string Position = "", string datainicio = "", string datafim = "", string tipofiltro = "", string lista = "", string requisicao = "")
        {
            try
            {
                requisicao = Util.RequisicaoValida(requisicao);
                IBaseViewModel Result;
                Filtro Filtro = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                {
                    Filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");
                }

                // The date range is always added as an "entre" filter, even when datainicio or
                // datafim is empty. tipofiltro is an exact "igual" match, and lista is added as a
                // list filter.
                Filtro.AddFiltro("data", datainicio, datafim, "entre");
                Filtro.AddFiltro("tipofiltro", tipofiltro, string.Empty, "igual");
                Filtro.AddFiltro("listafiltro", lista, string.Empty, "lista");
                // Captured after all filters are added, so Result.filtros carries the full
                // criteria in serialized form.
                string customFilter = Filtro.ToString();

                System.Data.Entity.DbContext Data = null;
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

                ResumoColetaMensalService _Service = new ResumoColetaMensalService(Data, Filtro);
                // setTotalWidth is called only when the caller supplied a width. With width=null
                // the service is used as constructed.
                if (width.HasValue) _Service.setTotalWidth(width.Value);
                Result = _Service.GetData(false);

                if (Result != null)
                {
                    Result.id = id;
                    Result.width = width;
                    Result.height = height;
                    Result.firebird = firebird;
                    Result.mysql = mysql;
                    Result.filtros = customFilter;
                    Result.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    Result.DashboardTitle = titulo;
                    Result.FontColor = fontColor;
                    Result.BackgroundColor = backgroundColor;
                    Result.Title = "Resumo de Coleta Mensal";
                    Result.Empresas = HttpUtility.HtmlDecode(Empresas);
                    Result.Position = Position;
                    Result.Requisicao = requisicao;
                    Result.ViewAddress = WebConfigurationManager.AppSettings[requisicao] + "ResumoColetaMensal/ExportPdf";
                    Result.ServerAddress = WebConfigurationManager.AppSettings[requisicao];
                    // The PDF and server addresses follow the validated requisicao, but the Excel
                    // address is keyed by the internal-request flag.
                    Result.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ResumoColetaMensal/ExportExcel");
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

        /// <summary>
        /// Rebuilds the filter from the same individual arguments as GetData, not from a serialized
        /// string. Callers must therefore resend the company list, datainicio, datafim, tipofiltro
        /// and lista for the export to match what was shown.
        /// </summary>
        public JsonResult ExportExcel(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string titulo = "", string fontColor = "",
                                      string backgroundColor = "", string Empresas = "", string Position = "", string datainicio = "", string datafim = "", string tipofiltro = "",
                                      string lista = "", string requisicao = "")
        {
            try
            {
                Filtro Filtro = new Filtro();

                if (!string.IsNullOrEmpty(Empresas))
                {
                    Filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");
                }

                Filtro.AddFiltro("data", datainicio, datafim, "entre");
                Filtro.AddFiltro("tipofiltro", tipofiltro, string.Empty, "igual");
                Filtro.AddFiltro("listafiltro", lista, string.Empty, "lista");
                string customFilter = Filtro.ToString();

                System.Data.Entity.DbContext Data = null;
                ContextConfigService _MyContext = new ContextConfigService();
                // Same MySQL, Firebird, ConnectionEntity order as the other actions. A fresh
                // context is opened for each export call.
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

                ResumoColetaMensalService _Service = new ResumoColetaMensalService(Data, Filtro);

                // AllowGet lets a GET request receive the JSON; without it MVC refuses JSON
                // results to GET requests.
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

        /// <summary>
        /// Same filter and context steps as ExportExcel, ending in GeneratePDF instead of
        /// GenerateExcel.
        /// </summary>
        public JsonResult ExportPdf(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string titulo = "", string fontColor = "",
                                    string backgroundColor = "", string Empresas = "", string Position = "", string datainicio = "", string datafim = "", string tipofiltro = "",
                                    string lista = "", string requisicao = "")
        {
            try
            {
                Filtro Filtro = new Filtro();
                if (!string.IsNullOrEmpty(Empresas))
                {
                    Filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");
                }

                Filtro.AddFiltro("data", datainicio, datafim, "entre");
                Filtro.AddFiltro("tipofiltro", tipofiltro, string.Empty, "igual");
                Filtro.AddFiltro("listafiltro", lista, string.Empty, "lista");
                string customFilter = Filtro.ToString();

                System.Data.Entity.DbContext Data = null;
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

                ResumoColetaMensalService _Service = new ResumoColetaMensalService(Data, Filtro);
                return new JsonResult()
                {
                    Data = _Service.GeneratePDF(),
                    JsonRequestBehavior = JsonRequestBehavior.AllowGet
                };
            }
            catch (Exception ex)
            {
                // Any failure, including one inside PDF generation, is logged and answered with a
                // null JsonResult, which reaches the client as an empty response.
                Logger.Error(ex);
                return null;
            }
        }
    }
}
