/*
 * Serves the monthly productivity indicators report in three stages. Index renders a "Params" view
 * that holds the address of GetData. GetData builds a filter from the macros, mesano,
 * mediaHistorica and Empresas arguments and renders the "Index" view with the service's data.
 * ExportPdf and ExportExcel rebuild a filter from a serialized string and return the service's
 * output as JSON. Every action picks one database context and passes it to both repositories of
 * IndicadoresProdutividadeMesService. Failures are logged through the Elmah logger; view actions
 * then render the error view, and export actions return null.
 */
using Dashboard.Contexto.Data;
using Dashboard.Contexto.Models;
using Dashboard.Dominio;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;
using System;
using System.Data.Entity;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using Infraestrutura.ElmahLog;
using ElmahLog = Infraestrutura.ElmahLog;

namespace RelatorioIntegracao.Controllers
{
    /// <summary>
    /// Holds no fields, so each request rebuilds its filter, context and service from its own query
    /// arguments.
    /// </summary>
    public class IndicadoresProdutividadeMesController : Controller
    {
        //
        // GET: /IndicadoresProdutividadeMes/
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
                // Filtro parses the incoming filtros string, and the empresas entry is added on
                // top of whatever that string already held.
                var filtro = new Filtro(filtros);
                if (!String.IsNullOrEmpty(Empresas))
                {
                    // Only the exact &quot; entity is decoded here, and it becomes a double quote;
                    // GetData accepts &amp;-prefixed forms as well and maps them to a single quote
                    // instead.
                    Empresas = Empresas.Replace("&quot;", "\"");
                    filtro.AddFiltro("empresas", Empresas, string.Empty, "lista");
                }

                // A non-empty id returns an empty JSON result with no Data. This happens after the
                // filter is built but before any database context is opened.
                if (!String.IsNullOrEmpty(id))
                {
                    return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };
                }

                DbContext Conexao;
                var ContextConfigServico = new ContextConfigService();
                // A mysql value wins over firebird. A value made only of commas, such as ",,",
                // counts as empty and falls through. With both empty, the ContextEntity named
                // "ConnectionEntity" is used.
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                {
                    Conexao = ContextConfigServico.ConfigMySql(mysql);
                }
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                {
                    Conexao = ContextConfigServico.ConfigFirebird(firebird);
                }
                else
                {
                    Conexao = new ContextEntity("ConnectionEntity");
                }


                // Both repositories share the one context. The cast assumes GetParams returns an
                // IBaseViewModel; if it does not, the InvalidCastException ends in the catch
                // below.
                IBaseViewModel model = (IBaseViewModel)new IndicadoresProdutividadeMesService(new Dashboard.Dominio.Repository<ResumoMensalIndicadoresColeta>(Conexao),
                                                                              new Dashboard.Dominio.Repository<Setores>(Conexao),
                                                                              filtro).GetParams();

                // After trimming, only the string "1" sets the flag. It must be set before the
                // AppSettings reads below, because Util.GetRequisicaoInterna is the key they look
                // up.
                Util.SetRequisicaoInterna = (requisicaointerna.Trim().ToLower().Equals("1"));

                model.id = id;
                model.width = width;
                model.height = height;
                model.firebird = firebird;
                model.mysql = mysql;
                model.filtros = filtros;
                // A missing key yields null from AppSettings. ServerAddress is then null, and the
                // ViewAddressData entry is just the relative path.
                model.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                model.DashboardTitle = titulo;
                model.FontColor = fontColor;
                model.BackgroundColor = backgroundColor;
                model.Title = "Indicadores de Produtividade no Mês";
                model.Empresas = Empresas;
                model.Position = Position;


                model.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "IndicadoresProdutividadeMes/GetData");

                return View("Params", model);
            }
            catch (Exception ex)
            {
                // Any exception from parsing, context setup or the service is logged and then
                // shown as the _404 error view rather than as a server error.
                ElmahLog.Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Unlike Index, this starts from an empty filter and builds it only from the individual
        /// selection arguments. It does not set the Util flag, so the AppSettings key comes from
        /// whatever value Util holds.
        /// </summary>
        public ActionResult GetData(string id = "",
                                 int? width = null,
                                 int? height = null,
                                 string firebird = "",
                                 string mysql = "",
                                 string macros = "",
                                 string mesano = "",
                                 string mediaHistorica = "",
                                 string titulo = "",
                                 string fontColor = "",
                                 string backgroundColor = "",
                                 string Empresas = "",
                                 string Position = "")
        {
            try
            {
                IBaseViewModel model;

                var filtro = new Filtro();

                // Matches &quot; after any number of "amp;" repeats, so "&quot;", "&amp;quot;" and
                // "&amp;amp;quot;" all become a single quote. For example, "&amp;quot;5&amp;quot;"
                // turns into "'5'".
                var regex = new Regex("&(amp;)*quot;");

                // These three entries are added even when their argument is empty, whereas
                // empresas below is added only when present.
                filtro.AddFiltro("macros", regex.Replace(macros, "'"), String.Empty, "selecionar");
                filtro.AddFiltro("mesano", regex.Replace(mesano, "'"), String.Empty, "igual");
                filtro.AddFiltro("mediaHistorica", regex.Replace(mediaHistorica, "'"), String.Empty, "igual");

                if (!String.IsNullOrEmpty(Empresas))
                {
                    var empresasSplit = regex.Replace(Empresas, "'");
                    filtro.AddFiltro("empresas", empresasSplit, String.Empty, "lista");
                }

                // When ContemValores reports false, the action returns an empty JSON result and
                // never opens a context.
                if (!filtro.ContemValores())
                {
                    return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };
                }

                DbContext Conexao;
                var ContextConfigServico = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                {
                    Conexao = ContextConfigServico.ConfigMySql(mysql);
                }
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                {
                    Conexao = ContextConfigServico.ConfigFirebird(firebird);
                }
                else
                {
                    Conexao = new ContextEntity("ConnectionEntity");
                }

                model = (IBaseViewModel)new IndicadoresProdutividadeMesService(new Dashboard.Dominio.Repository<ResumoMensalIndicadoresColeta>(Conexao),
                                                               new Dashboard.Dominio.Repository<Setores>(Conexao),
                                                               filtro).GetData();

                model.id = id;
                model.width = width;
                model.height = height;
                model.firebird = firebird;
                model.mysql = mysql;
                // Stores the filter, empresas included, in string form. The export actions rebuild
                // a Filtro from such a string after URL- and HTML-decoding it.
                model.filtros = filtro.ToString();
                model.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                model.DashboardTitle = titulo;
                model.FontColor = fontColor;
                model.BackgroundColor = backgroundColor;
                model.Title = "Indicadores de Produtividade no Mês";
                model.Empresas = Empresas;
                model.Position = Position;

                model.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "IndicadoresProdutividadeMes/GetData");
                model.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "IndicadoresProdutividadeMes/ExportPdf";
                model.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "IndicadoresProdutividadeMes/ExportExcel");
                // mesAno keeps the raw mesano argument, not the quote-replaced value held in the
                // filter.
                model.dados.Add("mesAno", mesano);

                return View("Index", model);
            }
            catch (Exception ex)
            {
                ElmahLog.Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        public JsonResult ExportPdf(string firebird = "",
                                    string mysql = "",
                                    string filtros = "",
                                    string Empresas = "")
        {
            try
            {

                // URL-decoding runs before HTML-decoding. For example, "%26quot%3B" becomes
                // "&quot;" and then a double quote, so a value escaped both ways is restored
                // before Filtro parses it.
                var filtro = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));

                DbContext Conexao;
                var ContextConfigServico = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                {
                    Conexao = ContextConfigServico.ConfigMySql(mysql);
                }
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                {
                    Conexao = ContextConfigServico.ConfigFirebird(firebird);
                }
                else
                {
                    Conexao = new ContextEntity("ConnectionEntity");
                }

                var service = new IndicadoresProdutividadeMesService(new Dashboard.Dominio.Repository<ResumoMensalIndicadoresColeta>(Conexao),
                                                               new Dashboard.Dominio.Repository<Setores>(Conexao),
                                                               filtro);

                return new JsonResult { Data = service.GeneratePDF(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                ElmahLog.Logger.Error(ex);

                // ASP.NET MVC turns a null result into an empty response, so on failure the caller
                // gets no JSON body and no error view.
                return null;
            }
        }

        public JsonResult ExportExcel(string firebird = "",
                                      string mysql = "",
                                      string filtros = "",
                                      string Empresas = "")
        {
            try
            {
                var filtro = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));
                DbContext Conexao;
                var ContextConfigServico = new ContextConfigService();
                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                {
                    Conexao = ContextConfigServico.ConfigMySql(mysql);
                }
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                {
                    Conexao = ContextConfigServico.ConfigFirebird(firebird);
                }
                else
                {
                    Conexao = new ContextEntity("ConnectionEntity");
                }

                var service = new IndicadoresProdutividadeMesService(new Dashboard.Dominio.Repository<ResumoMensalIndicadoresColeta>(Conexao),
                                                               new Dashboard.Dominio.Repository<Setores>(Conexao),
                                                               filtro);

                return new JsonResult { Data = service.GenerateExcel(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                ElmahLog.Logger.Error(ex);

                return null;
            }

        }
    }
}
