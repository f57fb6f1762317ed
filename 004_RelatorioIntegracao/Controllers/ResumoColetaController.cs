/*
 * Serves the collection summary report as a rendered view, plus PDF and Excel exports returned as
 * JSON. Each action parses a Filtro and adds an HTML-decoded empresas list when one is given. It
 * then selects a database context from the mysql and firebird strings and hands both to a
 * ResumoColetaService. With a non-empty id, Index returns the service's GetFilter result instead
 * of report data. The view model's addresses come from the app setting whose key
 * Util.GetRequisicaoInterna returns once Index has set the flag.
 */
using System;
using System.Web;
using System.Web.Mvc;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Components;
using Logger = Infraestrutura.ElmahLog.Logger;
using System.Web.Configuration;
using System.Data.Entity;
using Dashboard.Contexto.Data;
namespace RelatorioIntegracao.Controllers
{
    public class ResumoColetaController : Controller
    {
        /// <summary>
        /// Without an id, this action renders the report directly, with no separate parameter page.
        /// It returns an empty JSON result when ContemValores reports that the parsed filter has no
        /// values. With an id, a service built with no context or filter supplies the result.
        /// </summary>
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "",
                                  string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string requisicaointerna = "")
        {
            try
            {
                // The flag is set before either branch, so every AppSettings lookup below uses the
                // key chosen for this request. Only "1" counts as true, after trimming and
                // lower-casing.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");
                if (string.IsNullOrEmpty(id))
                {
                    IBaseViewModel Result;
                    Filtro Filtro = new Filtro(filtros);
                    if (!Filtro.ContemValores())
                        return new JsonResult() { JsonRequestBehavior = JsonRequestBehavior.AllowGet };

                    if (!string.IsNullOrEmpty(Empresas))
                    {
                        Filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");
                    }

                    // Context precedence: MySQL if mysql has characters other than commas,
                    // otherwise Firebird by the same test, otherwise the named "ConnectionEntity"
                    // connection.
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

                    Services _Service = new ResumoColetaService(Data, Filtro);
                    // Result is used without a null check, so a null from GetData raises an
                    // exception that the catch turns into the error view.
                    Result = (IBaseViewModel)_Service.GetData(false);
                    Result.id = id;
                    Result.width = width;
                    Result.height = height;
                    Result.firebird = firebird;
                    Result.mysql = mysql;
                    Result.filtros = filtros;
                    Result.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ResumoColeta/ExportPdf";
                    Result.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "ResumoColeta/ExportExcel");
                    Result.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];

                    return View("Index", Result);
                }
                else
                {
                    return new ResumoColetaService().GetFilter();
                }
            }
            catch (Exception ex)
            {

                Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Returns the service's PDF output as JSON. filtros is URL-decoded and then HTML-decoded
        /// before parsing, and Empresas is HTML-decoded before it is added. On any error the
        /// exception is logged and null is returned, which MVC sends as an empty response.
        /// </summary>
        public JsonResult ExportPdf(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "",
                                    string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string requisicaointerna = "")
        {
            try
            {
                Filtro Filtro = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));

                if (!string.IsNullOrEmpty(Empresas))
                {
                    Filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");
                }

                // The context is chosen the same way as in Index: a mysql or firebird value
                // holding only commas counts as empty.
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

                Services _Service = new ResumoColetaService(Data, Filtro);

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
        /// Follows the same steps as ExportPdf but returns GenerateExcel's output.
        /// </summary>
        public JsonResult ExportExcel(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "",
                                     string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string requisicaointerna = "")
        {
            try
            {
                Filtro Filtro = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));

                if (!string.IsNullOrEmpty(Empresas))
                {
                    Filtro.AddFiltro("empresas", HttpUtility.HtmlDecode(Empresas), string.Empty, "lista");
                }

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

                Services _Service = new ResumoColetaService(Data, Filtro);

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
