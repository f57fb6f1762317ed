/*
 * Builds a per-vehicle position-history report: GetParams sets a default one-hour window in the
 * shared filter and lists the vehicles a user may pick, GetData runs the history procedure for the
 * chosen vehicle and period and stores the points, and MontarGrid turns those stored points into a
 * grid of time, speed, address and coordinates. GeneratePDF and GenerateExcel rebuild that grid in
 * export form from the same stored points, so GetData must run before either of them. GetAddress
 * can geocode a point and writes the address back into the stored list.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Components.Grid.Interfaces;
using Dashboard.Dominio.Components.Grid.Options;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using Trirand.Web.Mvc;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class PontosDeHistoricoService : Dashboard.Dominio.Interfaces.Services
    {
        /// <summary>
        /// Shared filter: GetParams writes the default "data" range into it, and GetData and
        /// GetParams read "veiculo", "data" and "empresas" from it.
        /// </summary>
        private readonly Dashboard.Dominio.Interfaces.IFiltro _filtro;
        /// <summary>
        /// Only the two-argument constructor sets this, and GetParams reads it, so GetParams needs
        /// that constructor.
        /// </summary>
        private readonly Dashboard.Dominio.Interfaces.IRepository<Dashboard.Contexto.Models.ConfiguracaoMineracao> _repositorio;
        
        public PontosDeHistoricoService(Dashboard.Dominio.Interfaces.IFiltro filtro, Dashboard.Dominio.Interfaces.IRepository<Dashboard.Contexto.Models.ConfiguracaoMineracao> repositorio) : base()
        {
            _repositorio = repositorio;
            _filtro = filtro;
        }

        public PontosDeHistoricoService(Dashboard.Dominio.Interfaces.IFiltro filtro)
        {
            _filtro = filtro;
        }

        
        /// <summary>
        /// Set by setTotalWidth as the given width minus 25; nothing in this class reads it.
        /// </summary>
        private int TotalWidth { get; set; }
        /// <summary>
        /// Static, so one list is shared by every instance of the class; GetData replaces it, and
        /// MontarGrid, GetAddress and the exports all read it.
        /// </summary>
        private static List<Dashboard.Contexto.Models.HistoricoFirebird> ListaPontos = new List<Dashboard.Contexto.Models.HistoricoFirebird>();
        /// <summary>
        /// When true, MontarGrid geocodes every point through GetAddress instead of using the
        /// stored address.
        /// </summary>
        public bool Georeferenciar { get; set; }
        /// <summary>
        /// Holds the single-page grid from the last MontarGrid call, which GeneratePDF and
        /// GenerateExcel wrap for output.
        /// </summary>
        Dashboard.Dominio.ViewModel.BaseViewModel viewModelGrid = new Dashboard.Dominio.ViewModel.BaseViewModel();
        #region Public
        public Dashboard.Dominio.Interfaces.IViewModel GetParams()
        {
            Dashboard.Dominio.Interfaces.IBaseViewModel viewModel = new Dashboard.Dominio.ViewModel.BaseViewModel();
            List<SelectListItem> listVeiculos = new List<SelectListItem>();

            // The default window is the previous whole hour up to the current whole hour: at 14:37
            // it starts at 13:00:00 and ends at 14:00:00 today, since minutes are replaced by
            // ":00:00".
            var dataAtual = System.DateTime.Now;
            var dataIni = dataAtual.AddHours(-1);
            var dataIniStr = dataIni.ToShortDateString() + " " + dataIni.Hour.ToString() + ":00:00";
            var dataFimStr = dataAtual.ToShortDateString() + " " + dataAtual.Hour.ToString() + ":00:00";
            
            // The dates go in as culture-formatted text (ToShortDateString), and GetData later
            // parses them back with Convert.ToDateTime.
            _filtro.AddFiltro("data", dataIniStr, dataFimStr, "entre");

            string empresa = _filtro.PegarValorCampo("empresas");

            // The "empresas" filter value is expected to be a JSON array of strings, joined below
            // with commas into one procedure parameter.
            List<string> empresas = JsonConvert.DeserializeObject<List<string>>(empresa);
            Dictionary<string, Object> parametros = new Dictionary<string, Object>();
            List<Dashboard.Contexto.Models.VeiculosFirebird> targelist = null;
            var valor = _repositorio.List(x => x.operacaocomoempresa).FirstOrDefault();

            // A first value of "T" switches vehicle lookup to operation codes
            // (VEICULOS_DASHBOARD_OPERACAO); any other value or no row uses company codes
            // (VEICULOS_DASHBOARD).
            if (valor != null && valor.Equals("T"))
            {
                parametros.Add("CODIGO_OPERACAO", String.Join(",", empresas));
                targelist = Dashboard.Dominio.Components.Util.ExecutarProcedure<Dashboard.Contexto.Models.VeiculosFirebird>(WebConfigurationManager.AppSettings["CONNECTION_STRING_FIREBIRD_ATUAL"], "VEICULOS_DASHBOARD_OPERACAO", parametros);
            }
            else
            {
                parametros.Add("CODIGO_EMPRESA", String.Join(",", empresas));
                targelist = Dashboard.Dominio.Components.Util.ExecutarProcedure<Dashboard.Contexto.Models.VeiculosFirebird>(WebConfigurationManager.AppSettings["CONNECTION_STRING_FIREBIRD_ATUAL"], "VEICULOS_DASHBOARD", parametros);
            }
             
           
            // Each vehicle becomes a dropdown item showing Descricao with its codigo as the value;
            // the list is sorted by display text before being stored under "veiculos".
            targelist.ForEach(x => listVeiculos.Add(new SelectListItem { Text = x.Descricao, Value = x.codigo.ToString()}));
            
            viewModel.dados.Add("veiculos", listVeiculos.OrderBy(x => x.Text).ToList());

            return viewModel;
        }

        public Dashboard.Dominio.Interfaces.IViewModel GetData(bool export = false)
        {
            var codigoVeiculo = _filtro.PegarValorCampo("veiculo");

            // The first and second values of the "data" filter are the start and end of the period
            // passed to HISTORICO_DASHBOARD.
            var dataIni = Convert.ToDateTime(_filtro.PegarValorCampo("data"));
            var dataFim = Convert.ToDateTime(_filtro.PegarValor2Campo("data"));


            Dictionary<string, Object> parametros = new Dictionary<string, Object>()
            {
                {"CODIGO_VEICULO",codigoVeiculo},
                {"DATA_INI",dataIni},
                {"DATA_FIM",dataFim}
            };
            ListaPontos = Dashboard.Dominio.Components.Util.ExecutarProcedure<Dashboard.Contexto.Models.HistoricoFirebird>(WebConfigurationManager.AppSettings["CONNECTION_STRING_FIREBIRD_ATUAL"], "HISTORICO_DASHBOARD", parametros).ToList();


            Dashboard.Dominio.Interfaces.IBaseViewModel viewModelGrid = MontarGrid(export);

            return viewModelGrid;
        }


        private Dashboard.Dominio.Interfaces.IBaseViewModel MontarGrid(bool export)
        {
            List<Dashboard.Dominio.Interfaces.IBaseViewModel> lstViewModels = new List<Dashboard.Dominio.Interfaces.IBaseViewModel>();

            Grid.Grid grid = new Grid.Grid() {CssClass = "tablePersonalBorda" };
            grid.addAttributes("width", "100%");
            
            Dashboard.Dominio.Components.Grid.Interfaces.IRow header = new GridRow();

            header.AddCell(new GridTd() { InnerHtml = "Data", Align = "center" });
            header.AddCell(new GridTd() { InnerHtml = "Velocidade", Align = "center"});
            header.AddCell(new GridTd() { InnerHtml = "Localização", Align = "center" });
            header.AddCell(new GridTd() { InnerHtml = "Latitude", Align = "center" });
            header.AddCell(new GridTd() { InnerHtml = "Longitude", Align = "center" });

            // The "Mapa" column is left out of exports, matching the skipped map cell in each row
            // below.
            if (!export)
                header.AddCell(new GridTd() { InnerHtml = "Mapa", Align = "center" });

            grid.addHeader(header);
            
            string rua = string.Empty;
            string colorClass = "trPersonalCinza";
            foreach (var ponto in ListaPontos)
            {
                

                Dashboard.Dominio.Components.Grid.Interfaces.IRow row = new GridRow()
                {
                    CssClass = colorClass + "trPersonalCinza trPersonalBorda1"
                };

                row.AddCell(new GridTd() { InnerHtml = ponto.datahora.ToString(), Align = "center" });
                row.AddCell(new GridTd() { InnerHtml = ponto.velocidade.ToString(), Align = "center" });

                var cssClass = "";
                var useHtml = false;
                // By default the address cell is an "Endereço" link whose click calls getLatLong
                // with the point's raw integer coordinates.
                rua = "<a href='#'>Endereço</a>";

                var gridEvents = new GridEvents() { ID = ponto.datahora.ToString(), click = "getLatLong();", jsFunctionData = new Dictionary<string, string>() { { "latitude", ponto.latitude.ToString() }, { "longitude", ponto.longitude.ToString() } }, useCss = false };
                useHtml = true;

                if (Georeferenciar)
                {
                    // Geocoding succeeded unless the result contains "Falha no Geocode"; on
                    // success the click handler is cleared, so only the failure link can still be
                    // clicked.
                    rua = GetAddress(ponto.datahora, ponto.latitude, ponto.longitude);

                    if (!rua.Contains("Falha no Geocode"))
                        gridEvents.click = "";
                }                
                else
                {
                    // Without geocoding, a stored address wins. Otherwise an export gets plain
                    // "Endereço", and on screen the clickable link stays.
                    if (!String.IsNullOrEmpty(ponto.endereco))
                        rua = ponto.endereco;
                    else
                        if (export)
                        rua = "Endereço";
                }               

                row.AddCell(new GridTd() { InnerHtml = rua, gridEvents = gridEvents, CssClass = cssClass, Align = "center", useHtml = useHtml });


                // Coordinates are stored as integers scaled by 1,000,000: -23550520 becomes
                // -23.55052. Replacing ',' with '.' keeps a dot separator under cultures that
                // format decimals with a comma.
                string latitude = ((decimal)ponto.latitude / 1000000).ToString().Replace(',', '.');
                string longitude = ((decimal)ponto.longitude / 1000000).ToString().Replace(',', '.');
                
                
                row.AddCell(new GridTd() { InnerHtml = latitude, Align = "center" });
                row.AddCell(new GridTd() { InnerHtml = longitude, Align = "center"});

                if (!export)
                {
                    var mapaEvent = new GridEvents() {click = "getLatLong();", ID = ponto.datahora.ToString(), useCss = false, jsFunctionData = new Dictionary<string, string>() { { "latitude", latitude }, { "longitude", longitude }, { "mapa", "true" } }};
                    row.AddCell(new GridTd() { InnerHtml = "<a href='#'>Mapa</a>", gridEvents = mapaEvent, Align = "center", useHtml = true });
                }
                    
                grid.addRow(row);

                // colorClass alternates each row between "trPersonalCinza" and empty, starting
                // with "trPersonalCinza" on the first row.
                colorClass = string.IsNullOrEmpty(colorClass)? "trPersonalCinza" : string.Empty;
            }

            // The grid title takes the vehicle from the first point; with no points the name stays
            // unset.
            if(ListaPontos.Count > 0)
                grid.gridName = "Veículo: " + ListaPontos[0].veiculo;

            // Stored in the field as well as returned, because the PDF and Excel exports read
            // viewModelGrid after calling this method.
            viewModelGrid = new Dashboard.Dominio.ViewModel.BaseViewModel(grid) { Title = grid.gridName };
            lstViewModels.Add(viewModelGrid);

            Dashboard.Dominio.Interfaces.IBaseViewModel viewModel = new Dashboard.Dominio.ViewModel.PagesBaseViewModel(lstViewModels);
            viewModel.dados.Add("Titulo", "Relatório de Histórico");
            


            return viewModel;
        }

        /// <summary>
        /// Takes coordinates in the same millionths-of-a-degree form as the stored points. Returns
        /// the geocoder's address text, or a "Falha no Geocode" link when it returns null.
        /// </summary>
        public string GetAddress(DateTime dateTime, int latitude, int longitude)
        {
            Decimal lat = (Decimal)latitude / 1000000;
            Decimal lon = (Decimal)longitude / 1000000;

            Endereco endereco = GeocodeService.Instance.GetAddress(lat, lon);
            string rua = (endereco == null) ? "<a href='#'>Falha no Geocode</a>" : endereco.ToString();

            // The result is cached on the stored point whose datahora matches. If timestamps
            // repeat, only the first such point is updated.
            var ponto = ListaPontos.FirstOrDefault(x => x.datahora.Equals(dateTime));
            if (ponto != null)
                ponto.endereco = rua;

            return rua;
        }


        public Dashboard.Dominio.Interfaces.IViewModel GetDataDetalhamento()
        {
            throw new NotImplementedException();
        }

        public void setGraphID(string id)
        {
            throw new NotImplementedException();
        }

        public void setTotalWidth(int width)
        {
            TotalWidth = width - 25;
        }

        public JsonResult GetFilter()
        {

            throw new NotImplementedException();
        }

        public string GeneratePDF()
        {
            // The return value is ignored; the call is made for its side effect of refreshing
            // viewModelGrid in export form from the current ListaPontos.
            MontarGrid(export: true);


            List<Dashboard.Dominio.Interfaces.IBaseViewModel> lstViewModels = new List<Dashboard.Dominio.Interfaces.IBaseViewModel>();
            lstViewModels.Add(viewModelGrid);

            Dashboard.Dominio.Interfaces.IBaseViewModel viewModel = new Dashboard.Dominio.ViewModel.PagesBaseViewModel(lstViewModels);
            List<IHtmlString> Html = new List<IHtmlString>();

            foreach (var View in viewModel.getPages())
            {
                // Each page becomes an h1 with its title followed by the grid HTML; a null grid
                // HTML adds only the heading.
                IHtmlString newHtml = new HtmlString("<h1>" + View.Title + "</h1>" + View.getGridHtml()?.ToString());
                Html.Add(newHtml);
            }
            Dashboard.Dominio.Components.PDF PDF = new PDF(Html);
            PDF.setFileName("Pontos de Histórico");
            PDF.setHeader("Pontos de Histórico");
            PDF.setOrientation("landscape");
            // The CSS includes the trPersonalCinza and tablePersonalBorda classes that MontarGrid
            // assigns to rows and to the table.
            PDF.AddCss(
                @"td {
                            padding-right: 5px;
                            padding-left: 5px;
                        }

                        .GridTable{
                            font-family:arial;
                            font-size:11px;
                            border-bottom: 1px solid black;
                        }
                        
                        .TdTitle2{
                            font-size: 17px;
                            border-bottom: 1px solid black;
                            height:40px;
                            text-align:center;
                            font-weight: bold;
                        }

                        .trPersonalCinza {
                            background-color: #D8D8D8;
                        }

                        .tablePersonalBorda {
                            border-collapse: collapse;
                        }
                        
                        .rowTotal{
                            border-top: 1px solid black;
                            font-weight: bold;
                            font-size: 13px;
                        }

                        h1 {
                            margin-bottom: 10px;
                        }

                        .tablePersonalBorda tr {
                            height:25px;
                        }");
            
            PDF.GeneratePdf();

            return PDF.GetUrlPath();


        }

        public string GenerateExcel()
        {
            // Like GeneratePDF, this rebuilds viewModelGrid without the map column, then passes it
            // and the filter to the Excel writer, returning the file's URL path.
            MontarGrid(export: true);

            var _tabela = viewModelGrid;

            Excel Excel = new Excel((IBaseViewModel)_tabela, "PontosDeHistorico", "", true, _filtro);
            Excel.GenerateExcel();

            return Excel.GetUrlPath();
        }


        #endregion


    }
}
