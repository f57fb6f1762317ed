/*
 * Serves the "Rotas Planejadas" report in stages. Index builds the parameter view from a
 * serialized filter and a Firebird connection. GetData renders the report partial for the chosen
 * sectors and routes, with paging. LoadSetoresRotas returns the sector and route choices as JSON,
 * and ExportPdf and ExportExcel return generated files wrapped in JSON. Each action builds its own
 * Filtro, Firebird context and RotasPlanejadasService, and the controller keeps no fields, so
 * nothing carries over between requests except what the client sends back.
 */
using System;
using System.Data.Entity;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using Dashboard.Contexto.Data;
using Dashboard.Dominio;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Servicos.Relatorios;
using Dashboard.Dominio.ViewModel;
using Infraestrutura.ElmahLog;
using ElmahLog = Infraestrutura.ElmahLog;

namespace RelatorioIntegracao.Controllers {
	public class RotasPlanejadasController : Controller {
		//
		// GET: /RotasPlanejadas/
		public ActionResult Index(string id = "" , int? width = new int?() , int? height = new int?() , string firebird = "" , string mysql = "" , string filtros = "" , string titulo = "" , string fontColor = "" , string backgroundColor = "" , string Empresas = "" , string Position = "" , string requisicaointerna = "") {
			try {
				// A non-empty id ends the action at once with an empty JSON result that allows
				// GET, so the parameter view is only built when id is empty.
				if (!String.IsNullOrEmpty(id))
					return new JsonResult {
						JsonRequestBehavior = JsonRequestBehavior.AllowGet
					};
				
				var filtro = new Filtro( filtros );                
				var context = new ContextConfigService().ConfigFirebird( firebird );
				var view = ( IBaseViewModel )new RotasPlanejadasService( filtro ).GetParams( context.Database.Connection.ConnectionString, Empresas);
                // This must run before the AppSettings reads below, which take
                // Util.GetRequisicaoInterna as their key. "1", trimmed and in any case, sets true;
                // any other value, including the default empty string, sets false.
                Util.SetRequisicaoInterna = requisicaointerna.Trim().ToLower().Equals("1");

				view.id = id;
				view.width = width;
				view.height = height;
				view.firebird = firebird;
				view.mysql = mysql;
				view.filtros = filtros;
				view.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
				view.DashboardTitle = titulo;
				view.FontColor = fontColor;
				view.BackgroundColor = backgroundColor;
				view.Title = "Rotas Planejadas";
				view.Empresas = Empresas;
				view.Position = Position;

				// Each dados entry is the configured base address followed by an action path on
				// this controller: GetData for the report body and LoadSetoresRotas for the sector
				// and route list.
				view.dados.Add( "ViewAddressData" , WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "RotasPlanejadas/GetData" );
                view.dados.Add( "ViewAddresSetoresRotas", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "RotasPlanejadas/LoadSetoresRotas" );

				return View( "Params" , view );
			}
			catch ( Exception ex ) {
				ElmahLog.Logger.Error( ex );
				// Any failure while building the view is logged through Elmah and answered with
				// the shared 404 error view instead of an exception page.
				return View( "../Error/_404" );
			}
		}

        public ActionResult LoadSetoresRotas(string firebird = "", string mysql = "", string Empresas = "", string setores = "") {
            try {
                var filtro = new Filtro();
                
                var configService = new ContextConfigService();
                var service = new RotasPlanejadasService(filtro);
                var context = configService.ConfigFirebird(firebird);

                // setores goes straight to the service with the connection string; the Filtro
                // built above gets no values, and mysql and Empresas are not read.
                return Json( service.LoadSetoresRotas( context.Database.Connection.ConnectionString, setores ), JsonRequestBehavior.AllowGet );
            }
            catch ( Exception ex ) {
                ElmahLog.Logger.Error( ex );
                // On failure the error is logged and null is returned, which MVC turns into an
                // empty response.
                return null;
            }
        }

		public ActionResult GetData( string id = "" , int? width = new int?() , int? height = new int?() , string firebird = "" , string mysql = "" , string titulo = "" , string fontColor = "" , string backgroundColor = "" , string Empresas = "" , string Position = "" , int page = 0, string setoresrotas = "" ) {
			try {				
				var filtro = new Filtro();
				// setoresrotas is the only filter and is compared as a list; the filter's ToString
				// form is what view.filtros carries below.
				filtro.AddFiltro( "setoresrotas" , setoresrotas , null , "lista" );

				var context = new ContextConfigService().ConfigFirebird( firebird );
				// Page is set in the object initializer, so it is already in place when
				// GetData(false) runs.
				IBaseViewModel view = ( IBaseViewModel )new RotasPlanejadasService( filtro , context.Database.Connection.ConnectionString ) {Page = page}.GetData(false);

				view.id = id;
				view.width = width;
				view.height = height;
				view.firebird = firebird;
				view.mysql = mysql;
				view.filtros = filtro.ToString();
				view.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
				view.DashboardTitle = titulo;
				view.FontColor = fontColor;
				view.BackgroundColor = backgroundColor;
				view.Title = "Rotas Planejadas";
				view.Empresas = Empresas;
				view.Position = Position;

				// The PDF export address goes on ViewAddress and the Excel one into dados, both
				// under the same configured base address.
				view.ViewAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "RotasPlanejadas/ExportPdf";
				view.ServerAddress = WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna];
				view.dados.Add("ViewAddressExcel", WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "RotasPlanejadas/ExportExcel");

				return PartialView( "Index" , view );
			}
			catch ( Exception ex ) {
				ElmahLog.Logger.Error( ex );
				return View( "../Error/_404" );
			}
		}

		public JsonResult ExportPdf(string firebird = "", string mysql = "", string filtros = "", string Empresas = "") {
			try {
				// URL-decoding runs before HTML-decoding, so %26quot%3B first becomes &quot; and
				// then a double quote before Filtro parses the string.
				var filtro = new Filtro( System.Web.HttpUtility.HtmlDecode( System.Web.HttpUtility.UrlDecode( filtros ) ) );
				var context = new ContextConfigService().ConfigFirebird( firebird );
				var service = new RotasPlanejadasService( filtro, context.Database.Connection.ConnectionString );

				var json = new JsonResult {
					Data = service.GeneratePDF(),
					JsonRequestBehavior = JsonRequestBehavior.AllowGet
				};
				
				return json;
            }

			catch ( Exception ex ) {
				ElmahLog.Logger.Error( ex );
				// Failures are logged and null is returned, giving the caller an empty response
				// instead of JSON.
				return null;
			}
		}

		public JsonResult ExportExcel (string firebird = "" , string mysql = "" , string filtros = "") {
			try {
				// This uses the same decoding order and setup as ExportPdf; only the generator
				// called on the service differs.
				var filtro = new Filtro( System.Web.HttpUtility.HtmlDecode( System.Web.HttpUtility.UrlDecode( filtros ) ) );
				var context = new ContextConfigService().ConfigFirebird( firebird );
				var service = new RotasPlanejadasService( filtro, context.Database.Connection.ConnectionString );

				var json = new JsonResult {
					Data = service.GenerateExcel ( ) ,
					JsonRequestBehavior = JsonRequestBehavior.AllowGet
				};

				return json;
			}

			catch (Exception ex) {
				ElmahLog.Logger.Error ( ex );
				return null;
			}
		}
	}
}
