/*
 * Renders a punctuality panel built by PainelPontualidadeService from seven repositories that
 * share one context. Index stores the internal-request flag. With no id, it parses the filter,
 * adds any company list, and picks a MySQL, Firebird or "ConnectionEntity" context. The model
 * receives display settings, the title and the server address read from AppSettings under the
 * flag's key. With an id, the service's filter result is returned instead, and failures are logged
 * and answered with the not-found view.
 */
using Dashboard.Contexto.Data;
using Dashboard.Contexto.Models;
using Dashboard.Dominio;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;
using Infraestrutura.ElmahLog;
using System;
using System.Data.Entity;
using System.Web.Configuration;
using System.Web.Mvc;

namespace RelatorioIntegracao.Controllers
{
    public class PainelPontualidadeController : Controller
    {
        //
        // GET: /PainelPontualidade/
        public ActionResult Index(string id = "", int? width = null, int? height = null, string firebird = "", string mysql = "", string filtros = "",
           string titulo = "", string fontColor = "", string backgroundColor = "", string Empresas = "", string Position = "",
           string requisicaointerna = "")
        {
            // Each path, the catch included, assigns result before the single return.
            ActionResult result;
            try
            {
                // Must run before GetRequisicaoInterna is read for ServerAddress. Only "1",
                // ignoring case and spaces, makes it true.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");
                if (string.IsNullOrEmpty(id))
                {
                    Filtro filtro = new Filtro(filtros);

                    if (!filtro.ContemValores())
                    {
                        // No filter values means a JSON result with no Data and no database
                        // access.
                        result = new JsonResult { JsonRequestBehavior = JsonRequestBehavior.AllowGet };
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(Empresas))
                            filtro.AddFiltro("empresas", Empresas, string.Empty, "lista");

                        DbContext context;
                        ContextConfigService configContext = new ContextConfigService();
                        // A string made only of commas counts as empty: mysql "," with firebird ""
                        // falls through to "ConnectionEntity".
                        if (!string.IsNullOrEmpty(mysql.Replace(",", "")))
                            context = configContext.ConfigMySql(mysql);
                        else if (!string.IsNullOrEmpty(firebird.Replace(",", "")))
                            context = configContext.ConfigFirebird(firebird);
                        else
                            context = new ContextEntity("ConnectionEntity");

                        // Width and height go into the constructor as nullable values rather than
                        // through setters, so the service receives null when they are absent.
                        var service = new PainelPontualidadeService(filtro,
                           new Repository<LinhasTerminais>(context),
                           new Repository<LinhasEnlaces>(context),
                           new Repository<Empresas>(context),
                           new Repository<AlarmesOperacao>(context),
                           new Repository<AlarmesJustificativas>(context),
                           new Repository<DescricaoAlarmesOperacao>(context),
                           new Repository<TratamentoAlarmeOperacao>(context), width, height);

                        var model = service.GetData(false);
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
                        model.Title = "Painel de Pontualidade";
                        model.Empresas = Empresas;

                        result = View("Index", model);
                    }
                }
                else
                {
                    Filtro filtro = new Filtro(filtros);

                    if (!string.IsNullOrEmpty(Empresas))
                        filtro.AddFiltro("empresas", Empresas, string.Empty, "lista");

                    // Built from the filter alone, without a context. Companies are still added to
                    // that filter first.
                    var service = new PainelPontualidadeService(filtro);
                    result = service.GetFilter();
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                result = View("../Error/_404");
            }
            return result;
        }
    }
}
