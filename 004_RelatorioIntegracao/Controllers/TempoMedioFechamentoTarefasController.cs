/*
 * Serves the average task-closing-time report. Index builds the report view model from a filter
 * string, or returns the service's filter result when an id is given. Detalhamento shows the
 * detail for one team by adding its id as a codigo_equipe filter. Index chooses its database from
 * mysql, then firebird, then ConnectionEntity, while Detalhamento always uses ConnectionEntity.
 * Both return an empty JSON result for a filter without values and log exceptions before showing
 * the error view.
 */
using Infraestrutura.ElmahLog;
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Configuration;
using Dashboard.Contexto.Data;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Components;
using System.Data.Entity;
using Dashboard.Dominio;


namespace RelatorioIntegracao.Controllers
{
    public class TempoMedioFechamentoTarefasController : Controller
    {


        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "",
            string titulo = "", string fontColor = "", string backgroundColor = "", string requisicaointerna = "")
        {
            try
            {
                // Only "1", ignoring surrounding spaces and case, sets the static flag to true. It
                // is assigned before Util.GetRequisicaoInterna is read for the addresses below.
                Dashboard.Dominio.Components.Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");
                if (string.IsNullOrEmpty(id))
                {
                    var filtro = new Filtro(filtros);
                    // A filter with no values ends the request with an empty JSON result before
                    // any database context is created.
                    if (!filtro.ContemValores())
                    {
                        return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };
                    }
                    DbContext _databaseContext;
                    var configService = new ContextConfigService();

                    if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                        _databaseContext = configService.ConfigMySql(mysql);
                    else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                        _databaseContext = configService.ConfigFirebird(firebird);
                    else
                        _databaseContext = new ContextEntity("ConnectionEntity");

                    // The request values, including title and colours, are copied onto the model
                    // returned by GetData(false). Only the PDF export address is set; there is no
                    // Excel entry.
                    var services = (IBaseViewModel)(new TempoMedioFechamentoTarefasService(new Repository<Tarefas>(_databaseContext), filtro) as Services).GetData(false);
                    services.id = id;
                    services.width = width;
                    services.height = height;
                    services.firebird = firebird;
                    services.mysql = mysql;
                    services.filtros = filtros;
                    // The app setting value is joined directly to the route, so a base of B/ gives
                    // B/TempoMedioFechamentoTarefas/ExportPdf.
                    services.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "TempoMedioFechamentoTarefas/ExportPdf";
                    services.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                    services.DashboardTitle = titulo;
                    services.FontColor = fontColor;
                    services.BackgroundColor = backgroundColor;

                    return View("Index", services);
                }

                else
                    return new TempoMedioFechamentoTarefasService().GetFilter();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        public ActionResult Detalhamento(string id = "", string filtros = "")
        {
            try
            {
                IBaseViewModel viewModel = null;

                Filtro filtro = new Filtro(filtros);

                if (!filtro.ContemValores())
                {
                    return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };
                }

                // This action takes no mysql or firebird values, so it always reads through the
                // ConnectionEntity connection.
                DbContext _databaseContext = new ContextEntity("ConnectionEntity");

                // The id is added as an igual filter on codigo_equipe after the ContemValores
                // check, so an id alone does not let an empty filter through.
                filtro.AddFiltro("codigo_equipe", id, string.Empty, "igual");

                TempoMedioFechamentoTarefasService service = new TempoMedioFechamentoTarefasService(new Repository<Tarefas>(_databaseContext), filtro);

                // GetDataDetalhamento is reached through the Services base type, and its result is
                // cast to IBaseViewModel.
                viewModel = (IBaseViewModel)(service as Services).GetDataDetalhamento();
                viewModel.id = id;
                viewModel.filtros = filtros;
                // Util.GetRequisicaoInterna is read without this action setting it, so it uses
                // whatever value the static Util currently holds.
                viewModel.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "TempoMedioFechamentoTarefas/ExportPdf";
                viewModel.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                return View("Detalhamento", viewModel);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and answered with the shared 404 error view.
                Logger.Error(ex);
                return View("../Error/_404");
            }
        }
    }
}
