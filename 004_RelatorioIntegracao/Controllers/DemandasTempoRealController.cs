/*
 * Serves the demands real-time dashboard widget. Index either renders the chart on a first load
 * (empty id) or returns the service's filter definition. Detalhamento renders the list behind one
 * clicked chart point. Both parse filtros into a Filtro and stop with an empty JSON response when
 * it holds no values. They then feed a Repository<Demandas> over a DbContext to
 * DemandasTempoRealService and copy request values and configured addresses onto the view model.
 * Any exception is logged and answered with the shared error view.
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

    public class DemandasTempoRealController : Controller
    {

        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Position = "", string requisicaointerna = "")
        {

            try
            {
                // This runs before the AppSettings reads below, which use
                // Util.GetRequisicaoInterna as their key. Only "1" after trimming counts as true,
                // so " 1 " is true and "true" is false.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");
                if (string.IsNullOrEmpty(id))
                {

                    var filter = new Filtro(filtros);

                    if (!filter.ContemValores())
                    {
                        // A JsonResult with no Data writes no body, so the caller gets an empty
                        // JSON response instead of a chart.
                        return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };
                    }

                    DbContext context;

                    var contextConfigService = new ContextConfigService();

                    // MySQL wins when both values are sent, and a value made only of commas, such
                    // as ",,", counts as absent. With neither, the named "ConnectionEntity"
                    // connection is used.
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

                    DemandasTempoRealService service = new DemandasTempoRealService(new Repository<Demandas>(context), filter);

                    // Width reaches the service only when supplied, while the graph id is always
                    // set, even to an empty Position.
                    if (width.HasValue)
                        service.setTotalWidth(width.Value);
                    service.setGraphID(Position);

                    IBaseViewModel modelView = (IBaseViewModel)service.GetData(false);

                    modelView.id = id;
                    modelView.width = width;
                    modelView.height = height;
                    modelView.firebird = firebird;
                    modelView.mysql = mysql;
                    modelView.filtros = filtros;
                    // The base address comes from the AppSettings entry chosen by the flag set at
                    // the top, and the PDF address appends "DemandasTempoReal/ExportPdf" to it.
                    modelView.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "DemandasTempoReal/ExportPdf";
                    modelView.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                    modelView.DashboardTitle = titulo;
                    modelView.FontColor = fontColor;
                    modelView.BackgroundColor = backgroundColor;

                    return View("Index", modelView);
                }

                //se id for informado quer dizer que não é a primeira carga então ira retorna os filtros
                return new DemandasTempoRealService().GetFilter();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return View("../Error/_404");
            }

        }

        /// <summary>
        /// The clicked x-axis label and legend become two extra equality filters on top of the
        /// original filtros. The query always runs on the "ConnectionEntity" connection, because
        /// this action takes no mysql or firebird value.
        /// </summary>
        public ActionResult Detalhamento(string id = "", string filtros = "", string eixoX = "", string eixoY = "", string legenda = "")
        {
            try
            {
                var filter = new Filtro(filtros);

                if (!filter.ContemValores())
                {
                    return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };
                }

                var context = new ContextEntity("ConnectionEntity");

                // Turns the axis label into an hour count: "12h" becomes "12" and "Agora" becomes
                // "0". Every "h" in the label is removed, not just a trailing one.
                filter.AddFiltro("quantidadeHoras", eixoX.Replace("h", "").Replace("Agora", "0"), string.Empty, "igual", "");
                filter.AddFiltro("nomeStatus", legenda, string.Empty, "igual", "");

                IBaseViewModel modelView = (IBaseViewModel)new DemandasTempoRealService(new Repository<Demandas>(context), filter).GetDataDetalhamento();

                modelView.id = id;
                // The model keeps the original filtros, without the two drill-down filters added
                // above.
                modelView.filtros = filtros;
                modelView.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                return View("Detalhamento", modelView);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }

    }
}
