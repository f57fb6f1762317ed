/*
 * Serves the passengers-per-FCV report as a chain of selections. Index renders a "Params" view
 * holding the addresses of the load, data and Excel actions. LoadVeiculo, LoadFCV and LoadTerminal
 * return JSON option lists, and each list is narrowed by more prior choices than the one before.
 * GetData runs the report and renders the "Index" view. The exports and GetAddress answer with
 * JSON. Each action builds its own Filtro, picks one database context and constructs
 * PassageirosPorFCVService with a different mix of repositories over that context. Exceptions are
 * logged, then view actions show the error view and JSON actions return null.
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
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using Infraestrutura.ElmahLog;
using ElmahLog = Infraestrutura.ElmahLog;

namespace RelatorioIntegracao.Controllers
{
    /// <summary>
    /// Keeps no fields, so every action depends only on its own query arguments and on Util's
    /// requisicaointerna flag.
    /// </summary>
    public class PassageirosPorFCVController : Controller
    {
        //
        // GET: /PassageirosPorFCV/
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "",
            string filtros = "", string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "", string requisicaointerna = "")
        {
            try
            {
                // The id check runs first here, so a non-empty id returns an empty JSON result
                // without even parsing filtros.
                if (!String.IsNullOrEmpty(id))
                {
                    return new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };
                }

                // Empresas is not added to this filter; it is only copied onto the model.
                var filtro = new Filtro(filtros);

                DbContext Conexao;
                var ContextConfigServico = new ContextConfigService();
                // Same precedence as in every action: a mysql value that is not just commas wins,
                // then firebird, then the "ConnectionEntity" context.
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

                new PassageirosPorFCVService(new Dashboard.Dominio.Repository<ApcEventos>(Conexao),
                                             new Dashboard.Dominio.Repository<LinhasTerminais>(Conexao),
                                             filtro);

                // A plain BaseViewModel, so the Params view receives only the request values and
                // addresses set below, with no service data.
                IBaseViewModel model = new BaseViewModel();

                // Must come before the AppSettings lookups below, which use
                // Util.GetRequisicaoInterna as their key. Only "1", after trimming, turns the flag
                // on.
                Util.SetRequisicaoInterna = (requisicaointerna.Trim().ToLower().Equals("1"));

                model.id = id;
                model.width = width;
                model.height = height;
                model.firebird = firebird;
                model.mysql = mysql;
                model.filtros = filtros;
                model.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                model.DashboardTitle = titulo;
                model.FontColor = fontColor;
                model.BackgroundColor = backgroundColor;
                model.Title = "Passageiros por FCV";
                model.Empresas = Empresas;
                model.Position = Position;

                model.dados.Add("ViewAddressData", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "PassageirosPorFCV/GetData");
                // These keys are spelled "ViewAddres" with one s, and any lookup must use that
                // exact spelling.
                model.dados.Add("ViewAddresFCV", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "PassageirosPorFCV/LoadFCV");
                model.dados.Add("ViewAddresTerminal", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "PassageirosPorFCV/LoadTerminal");
                model.dados.Add("ViewAddresVeiculo", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "PassageirosPorFCV/LoadVeiculo");
                model.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "PassageirosPorFCV/ExportExcel");
                

                return View("Params", model);
            }
            catch (Exception ex)
            {
                ElmahLog.Logger.Error(ex);

                return View("../Error/_404");
            }
        }

        /// <summary>
        /// Returns FCV options for the chosen companies, date range and vehicles. The service here
        /// gets only the LinhasTerminais repository, through a constructor without ApcEventos.
        /// </summary>
        public JsonResult LoadFCV(string firebird = "", string mysql = "", string Empresas = "", string dataInicio = "", string dataFim = "", string veiculos = "")
        {
            try
            {

                var filtro = new Filtro();

                if (!String.IsNullOrEmpty(Empresas))
                {
                    // Only the &quot; entity is decoded, to a double quote, before the "lista"
                    // filter is added.
                    filtro.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista");
                }

                // Pads the bounds to whole days: a start D and an end E become "D 00:00:00" and "E
                // 23:59:59", so the whole final day is included. An empty date still yields "
                // 00:00:00", which is not an empty string.
                filtro.AddFiltro("data", dataInicio + " 00:00:00", dataFim + " 23:59:59", "entre");
                // veiculos is added with "selecionar" even when it is empty.
                filtro.AddFiltro("veiculos", veiculos, String.Empty, "selecionar");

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

                PassageirosPorFCVService service = new PassageirosPorFCVService(
                                             new Dashboard.Dominio.Repository<LinhasTerminais>(Conexao),
                                             filtro);

                return Json(service.LoadFCV(), JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                ElmahLog.Logger.Error(ex);

                return null;
            }
        }

        /// <summary>
        /// Narrows further than LoadFCV by also filtering on the selected fcvs.
        /// </summary>
        public JsonResult LoadTerminal(string firebird = "", string mysql = "", string Empresas = "", string dataInicio = "", string dataFim = "", string fcvs = "", string veiculos = "")
        {
            try
            {

                var filtro = new Filtro();

                if (!String.IsNullOrEmpty(Empresas))
                {
                    filtro.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista");
                }

                filtro.AddFiltro("data", dataInicio + " 00:00:00", dataFim + " 23:59:59", "entre");
                filtro.AddFiltro("fcvs", fcvs, String.Empty, "selecionar");
                filtro.AddFiltro("veiculos", veiculos, String.Empty, "selecionar");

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

                PassageirosPorFCVService service = new PassageirosPorFCVService(new Dashboard.Dominio.Repository<ApcEventos>(Conexao),
                                             new Dashboard.Dominio.Repository<LinhasTerminais>(Conexao),
                                             filtro);

                return Json(service.LoadTerminais(), JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                ElmahLog.Logger.Error(ex);

                return null;
            }
        }

        /// <summary>
        /// Filters only on companies and the date range, with no vehicle or FCV selection.
        /// </summary>
        public JsonResult LoadVeiculo(string firebird = "", string mysql = "", string Empresas = "", string dataInicio = "", string dataFim = "")
        {
            try
            {

                var filtro = new Filtro();

                if (!String.IsNullOrEmpty(Empresas))
                {
                    filtro.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista");
                }

                filtro.AddFiltro("data", dataInicio + " 00:00:00", dataFim + " 23:59:59", "entre");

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

                PassageirosPorFCVService service = new PassageirosPorFCVService(new Dashboard.Dominio.Repository<ApcEventos>(Conexao),
                                             new Dashboard.Dominio.Repository<LinhasTerminais>(Conexao),
                                             filtro);

                return Json(service.LoadVeiculos(), JsonRequestBehavior.AllowGet);
            }
            catch (Exception ex)
            {
                ElmahLog.Logger.Error(ex);

                return null;
            }
        }

        /// <summary>
        /// Builds the report filter from the date range and the fcv, terminais and veiculos
        /// selections, adding empresas only after serializing.
        /// </summary>
        public ActionResult GetData(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "",
            string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "",
            string dataInicio = "", string dataFim = "", string fcv = "", string terminais = "", string veiculos = "")
        {
            try
            {
                IBaseViewModel model;

                var filtro = new Filtro();


                filtro.AddFiltro("data", dataInicio + " 00:00:00", dataFim + " 23:59:59", "entre");
                // The fcv argument is stored under the filter name "fcvs", the same name
                // LoadTerminal uses.
                filtro.AddFiltro("fcvs", fcv, String.Empty, "selecionar");
                filtro.AddFiltro("terminais", terminais, String.Empty, "selecionar");
                filtro.AddFiltro("veiculos", veiculos, String.Empty, "selecionar");

                // Serialized before empresas is added, so model.filtros leaves the companies out.
                // ExportPdf and ExportExcel take Empresas as a separate argument and add it back
                // to the filter they rebuild.
                var filtroview = filtro.ToString();

                if (!String.IsNullOrEmpty(Empresas))
                {
                    // Empresas is overwritten with the decoded text, so model.Empresas below holds
                    // double quotes rather than &quot;.
                    Empresas = Empresas.Replace("&quot;", "\"");
                    filtro.AddFiltro("empresas", Empresas, string.Empty, "lista");
                }

                // When ContemValores reports false, an empty JSON result comes back and no context
                // is opened.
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

                model = (IBaseViewModel)new PassageirosPorFCVService(new Dashboard.Dominio.Repository<ApcEventos>(Conexao),
                                             new Dashboard.Dominio.Repository<LinhasTerminais>(Conexao),
                                             filtro).GetData();

                model.id = id;
                model.width = width;
                model.height = height;
                model.firebird = firebird;
                model.mysql = mysql;
                model.filtros = filtroview;
                model.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
                model.DashboardTitle = titulo;
                model.FontColor = fontColor;
                model.BackgroundColor = backgroundColor;
                model.Title = "Passageiros Por FCV";
                model.Empresas = Empresas;
                model.Position = Position;
                // ViewAddress holds the PDF export address, while the Excel export and GetAddress
                // addresses go into dados.
                model.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "PassageirosPorFCV/ExportPdf";
                model.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];

                model.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "PassageirosPorFCV/ExportExcel");
                model.dados.Add("ViewAddressGetAddress", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "PassageirosPorFCV/GetAddress");

                return View("Index", model);
            }
            catch (Exception ex)
            {
                ElmahLog.Logger.Error(ex);
                return View("../Error/_404");
            }
        }

        /// <summary>
        /// The service is typed as Services, so only that type's members are reached, here
        /// GeneratePDF.
        /// </summary>
        public JsonResult ExportPdf(string firebird = "",
                                    string mysql = "",
                                    string filtros = "",
                                    string Empresas = "")
        {
            try
            {

                // URL-decoding runs before HTML-decoding, so "%26quot%3B" becomes "&quot;" and
                // then a double quote.
                var filtro = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));

                if (!String.IsNullOrEmpty(Empresas))
                {
                    // Restores the companies that GetData kept out of its serialized filtros.
                    filtro.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista");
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

                Services service = new PassageirosPorFCVService(new Dashboard.Dominio.Repository<ApcEventos>(Conexao),
                                             new Dashboard.Dominio.Repository<LinhasTerminais>(Conexao),
                                             filtro);

                return new JsonResult { Data = service.GeneratePDF(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                ElmahLog.Logger.Error(ex);

                // A null result reaches the caller as an empty response with no JSON body.
                return null;
            }
        }

        /// <summary>
        /// Same steps as ExportPdf, but the JSON carries the output of GenerateExcel.
        /// </summary>
        public JsonResult ExportExcel(string firebird = "",
                                      string mysql = "",
                                      string filtros = "",
                                      string Empresas = "")
        {
            try
            {
                var filtro = new Filtro(HttpUtility.HtmlDecode(HttpUtility.UrlDecode(filtros)));

                if (!String.IsNullOrEmpty(Empresas))
                {
                    filtro.AddFiltro("empresas", Empresas.Replace("&quot;", "\""), string.Empty, "lista");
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

                Services service = new PassageirosPorFCVService(new Dashboard.Dominio.Repository<ApcEventos>(Conexao),
                                             new Dashboard.Dominio.Repository<LinhasTerminais>(Conexao),
                                             filtro);

                return new JsonResult { Data = service.GenerateExcel(), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                ElmahLog.Logger.Error(ex);

                return null;
            }
        }

        /// <summary>
        /// Looks up an address through a service built over ApcEventos and
        /// RequisicoesGeocodeDiarias, with no filter.
        /// </summary>
        public JsonResult GetAddress(string id = "", string firebird = "", string mysql = "", string latitude = "", string longitude = "")
        {
            try
            {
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

                var service = new PassageirosPorFCVService(new Dashboard.Dominio.Repository<ApcEventos>(Conexao), new Dashboard.Dominio.Repository<RequisicoesGeocodeDiarias>(Conexao));

                // Convert.ToInt32 needs whole-number strings. The default "" or a decimal such as
                // "-12.5" throws FormatException, and a value past the int range throws
                // OverflowException. Either exception is logged and the response becomes null,
                // while "-12" passes.
                return new JsonResult { Data = service.getAddress(Convert.ToInt32(id), Convert.ToInt32(latitude), Convert.ToInt32(longitude)), JsonRequestBehavior = JsonRequestBehavior.AllowGet };
            }
            catch (Exception ex)
            {
                ElmahLog.Logger.Error(ex);

                return null;
            }
        }
    }
}
