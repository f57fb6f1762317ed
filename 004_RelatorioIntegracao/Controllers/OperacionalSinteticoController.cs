/*
 * Serves the synthetic operational dashboard. Index renders the chart from
 * OperacionalSinteticoService over repositories for completed and active sectors, or returns the
 * service's filter definition when an id is present. ExportPdf rebuilds the same query from an
 * encoded filter string to produce a PDF. Both actions optionally narrow the query by the Empresas
 * list and choose MySQL, Firebird or the default connection from the request. Errors are logged;
 * Index then shows the error view while ExportPdf returns null.
 */
namespace RelatorioIntegracao.Controllers
{
    using System;
    using System.Data.Entity;
    using System.Web;
    using System.Web.Configuration;
    using System.Web.Mvc;
    using Dashboard.Contexto.Data;
    using Dashboard.Contexto.Models;
    using Dashboard.Dominio;
    using Dashboard.Dominio.Components;
    using Dashboard.Dominio.Interfaces;
    using Dashboard.Dominio.Servicos.Relatorios;
    using Dashboard.Dominio.ViewModel;
    using Infraestrutura.ElmahLog;

    public class OperacionalSinteticoController : Controller
    {

        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string requisicaointerna = "")
        {

            try
            {
                // This is set first so the AppSettings key used for the PDF and server addresses
                // reflects this request. Only "1" after trimming counts as true.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");
                if (string.IsNullOrEmpty(id))
                {

                    var filter = new Filtro(filtros);

                    // The emptiness check runs before Empresas is added, so a company list alone
                    // cannot make this branch proceed.
                    if (!filter.ContemValores())
                    {
                        return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };
                    }

                    if (!string.IsNullOrEmpty(Empresas))
                    {
                        filter.AddFiltro("empresas", Empresas, string.Empty, "lista", "");
                    }

                    DbContext context;

                    var contextConfigService = new ContextConfigService();

                    // MySQL beats Firebird, a comma-only value counts as missing, and with neither
                    // the "ConnectionEntity" connection is used. ExportPdf repeats this choice, so
                    // the export reads the same database.
                    if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                    {
                        context = contextConfigService.ConfigMySql(mysql);
                    }
                    else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                    {
                        context = contextConfigService.ConfigFirebird(firebird);
                    }
                    else
                    {
                        context = new ContextEntity("ConnectionEntity");
                    }

                    // Both repositories share one context, so the completed and active sector
                    // queries run over the same connection.
                    IBaseViewModel modelView = (IBaseViewModel)new OperacionalSinteticoService(new Repository<SetoresRealizados>(context), new Repository<SetoresAtivos>(context), filter).GetData(false);

                    modelView.id = id;
                    modelView.width = width;
                    modelView.height = height;
                    modelView.firebird = firebird;
                    modelView.mysql = mysql;
                    modelView.filtros = filtros;
                    modelView.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "OperacionalSintetico/ExportPdf";
                    modelView.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                    modelView.DashboardTitle = titulo;
                    modelView.FontColor = fontColor;
                    modelView.BackgroundColor = backgroundColor;
                    // The model keeps the raw Empresas value alongside filtros. ExportPdf takes
                    // both as separate parameters and adds the company filter again.
                    modelView.Empresas = Empresas;

                    return View("Index", modelView);
                }

                // On the filters request the company list is also applied, so GetFilter works
                // under the same Empresas restriction as the chart.
                var filtersObj = new Filtro(filtros);

                if (!string.IsNullOrEmpty(Empresas))
                {
                    filtersObj.AddFiltro("empresas", Empresas, string.Empty, "lista", "");
                }

                //se id for informado quer dizer que não é a primeira carga então ira retorna os filtros
                return new OperacionalSinteticoService(filtersObj).GetFilter();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return View("../Error/_404");
            }

        }

        /// <summary>
        /// filtros is URL-decoded and then HTML-decoded before parsing. Empresas has its &amp;quot;
        /// entities turned back into quotes, so [&amp;quot;1&amp;quot;] is added as ["1"].
        /// </summary>
        public JsonResult ExportPdf(string firebird = "", string mysql = "", string filtros = "", string Empresas = "")
        {
            try
            {
                var filter = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));

                if (!string.IsNullOrEmpty(Empresas))
                {
                    filter.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista", "");
                }

                DbContext context;

                var contextConfigService = new ContextConfigService();

                if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                {
                    context = contextConfigService.ConfigMySql(mysql);
                }
                else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                {
                    context = contextConfigService.ConfigFirebird(firebird);
                }
                else
                {
                    context = new ContextEntity("ConnectionEntity");
                }

                // Only GeneratePDF is called, so the base Services type is enough, and its result
                // becomes the JSON Data.
                Services service = new OperacionalSinteticoService(new Repository<SetoresRealizados>(context), new Repository<SetoresAtivos>(context), filter);

                return new JsonResult { Data = service.GeneratePDF(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // Returning null makes MVC send an empty result, so a failed export reaches the
                // client with no data.
                return null;
            }
        }

    }
}
