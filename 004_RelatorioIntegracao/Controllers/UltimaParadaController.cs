/*
 * Serves the last-stop report for vehicles. Index either renders the full report or, when an id is
 * given, returns the service's GetFilter result directly. ExportPdf and ExportExcel return the
 * generated data as JSON. Each path builds a Filtro from the query and adds a company filter when
 * Empresas is set. Apart from the id branch, each path also picks a DbContext from the mysql,
 * firebird or default connection and hands UltimaParadaService a Repository<VeiculosUltimaParada>
 * over it. Exceptions are logged; Index answers with the error view and the exports with null.
 */
using System;
using System.Data.Entity;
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
using System.Web;

namespace RelatorioIntegracao.Controllers
{
    /// <summary>
    /// Holds no fields; every request builds its own filter, context and service.
    /// </summary>
    public class UltimaParadaController : Controller
    {
        /// <summary>
        /// Index report
        /// </summary>
        /// <param name="id">id do relatorio, quando o id está preenchido, o getdata faz o filtro</param>
        /// <param name="width">tamanho widget</param>
        /// <param name="height">altura widget</param>
        /// <param name="firebird">string de conexao firebird</param>
        /// <param name="mysql">string de conexao mysql</param>
        /// <param name="filtros">lista de filtros</param>
        /// <param name="titulo">titulo do widget</param>
        /// <param name="fontColor">cor da fonte</param>
        /// <param name="backgroundColor">cor do background</param>
        /// <param name="Empresas">empresas para filtragem</param>
        /// <param name="Position">posição do dashboard</param>
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string requisicaointerna = "")
        {
            try
            {
                // Set ahead of both branches, because the rendering branch reads
                // Util.GetRequisicaoInterna as the appSettings key for its addresses. Only "1"
                // after trim and lowercase enables it.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

                // se o id está vazio, retorna ele em forma de dados e renderiza
                if (string.IsNullOrEmpty(id))
                {
                    // filtro selecionado no componente filtro
                    var filtroModel = new Filtro(filtros);
                    // caso não tenha filtros
                    if (!filtroModel.ContemValores())
                    {
                        // With no filter values, the response is JSON carrying no Data, so no
                        // query runs and no view is rendered.
                        return new JsonResult() { JsonRequestBehavior = JsonRequestBehavior.AllowGet };
                    }
                    // filtro empresas
                    if (!string.IsNullOrEmpty(Empresas))
                    {
                        // Empresas is used as received here, without the decoding the export
                        // actions apply.
                        filtroModel.AddFiltro("empresas", Empresas, string.Empty, "lista", "");
                    }

                    // select context
                    DbContext context;
                    var contextConfigService = new ContextConfigService();
                    // A non-empty mysql string wins, then firebird, then "ConnectionEntity".
                    // Commas are removed only for the test, so ",," counts as empty.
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

                    //service
                    Services report = new UltimaParadaService(new Repository<VeiculosUltimaParada>(context),filtroModel);
                    // If GetData returns null, the next line throws NullReferenceException and the
                    // catch shows the error view.
                    var retorno = (IBaseViewModel)report.GetData(false);
                    retorno.id = id;
                    retorno.width = width;
                    retorno.height = height;
                    retorno.firebird = firebird;
                    retorno.mysql = mysql;
                    retorno.filtros = filtros;
                    // title
                    retorno.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "UltimaParada/ExportPdf";
                    retorno.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "UltimaParada/ExportExcel");
                    retorno.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                    retorno.DashboardTitle = titulo;
                    retorno.FontColor = fontColor;
                    retorno.BackgroundColor = backgroundColor;
                    retorno.Title = "Relatório de Última Parada de Veículos";
                    retorno.Empresas = Empresas;
                    // Renders the full Index view with the report data already loaded into the
                    // model.
                    return View("Index", retorno);

                }
                else // caso o id esteja preenchido, faz o filtro
                {
                    var filtroModel = new Filtro(filtros);
                    // filtro empresas
                    if (!string.IsNullOrEmpty(Empresas))
                    {
                        filtroModel.AddFiltro("empresas", Empresas, string.Empty, "lista", "");
                    }

                    // This branch builds the service from the filter alone, with no context or
                    // repository, and never uses mysql or firebird.
                    Services report = new UltimaParadaService(filtroModel);
                    var retorno = report.GetFilter();
                    return retorno;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Exporta PDF
        /// </summary>
        public JsonResult ExportPdf(string firebird = "", string mysql = "", string filtros = "", string Empresas = "")
        {
            try
            {
                // URL-decoding runs before HTML-decoding, so text that was HTML-escaped and then
                // URL-encoded comes back as plain filter text.
                var filtroModel = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));
                // filtro empresas
                if (!string.IsNullOrEmpty(Empresas))
                {
                    // Only &quot; is restored here; other HTML entities in Empresas stay encoded.
                    filtroModel.AddFiltro("empresas", Empresas.Replace("&quot;", "\""),
                        string.Empty, "lista", "");
                }

                // select context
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

                // service
                Services report = new UltimaParadaService(new Repository<VeiculosUltimaParada>(context), filtroModel);

                // GeneratePDF works from the repository and filter given to the service above.
                var retorno = report.GeneratePDF();

                return new JsonResult() { Data = retorno, JsonRequestBehavior = JsonRequestBehavior.AllowGet};
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // MVC sends a null result as an empty response, so the failure is visible only in
                // the log.
                return null;
            }
        }

        /// <summary>
        /// Exporta Excel
        /// </summary>
        public JsonResult ExportExcel(string firebird = "", string mysql = "", string filtros = "", string Empresas = "")
        {
            try
            {
                var filtroModel = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));
                // filtro empresas
                if (!string.IsNullOrEmpty(Empresas))
                {
                    filtroModel.AddFiltro("empresas", Empresas.Replace("&quot;", "\""),
                        string.Empty, "lista", "");
                }

                // select context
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

                // service
                Services report = new UltimaParadaService(new Repository<VeiculosUltimaParada>(context), filtroModel);

                // The result is passed through unchanged as the JSON Data, with GET allowed.
                var retorno = report.GenerateExcel();

                return new JsonResult() { Data = retorno, JsonRequestBehavior = JsonRequestBehavior.AllowGet};
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return null;
            }
        }
    }
}
