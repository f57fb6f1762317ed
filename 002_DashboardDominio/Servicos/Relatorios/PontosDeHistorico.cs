/*
 * Builds a vehicle position-history report as an HTML grid, with optional export to PDF or Excel.
 * GetParams fills the vehicle list for the filter form, and GetData runs a Firebird procedure for
 * the chosen vehicle and period. GetData stores the rows in the static ListaPontos, which every
 * instance of the class shares, and then has MontarGrid render them. GetAddress asks a socket
 * geocoder for a street address and writes it back into ListaPontos. GeneratePDF and GenerateExcel
 * rebuild the grid in export mode from whatever ListaPontos last held, so GetData must run first.
 */
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Web.Mvc;
using Dashboard.Dominio.Components;
using Dashboard.Contexto.Models;
using Newtonsoft.Json;
using Dashboard.Dominio.Components.Grid;
using Infraestrutura.ElmahLog;
using Dashboard.Dominio.Components.Grid.Interfaces;
using Dashboard.Dominio.Components.Grid.Options;
using Grid;
using Newtonsoft.Json.Converters;
using System.Web.Configuration;
using System.Web;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class PontosDeHistoricoMotoristaService : Interfaces.Services
    {
        private readonly IFiltro _filtro;
        private readonly IRepository<ConfiguracaoMineracao> _repositorio;
        private int TotalWidth { get; set; }
        /// <summary>
        /// Holds the points from the latest GetData call. MontarGrid renders this list and
        /// GetAddress writes addresses into it, so a cached endereco can show up on a later render.
        /// </summary>
        private static List<HistoricoFirebird> ListaPontos = new List<HistoricoFirebird>();
        /// <summary>
        /// MontarGrid replaces this on each call. GeneratePDF and GenerateExcel read it right after
        /// calling MontarGrid(true).
        /// </summary>
        private BaseViewModel viewModelGrid = new BaseViewModel();
        /// <summary>
        /// When true, MontarGrid calls GetAddress for every point, which opens one TCP connection
        /// per row.
        /// </summary>
        public bool Georeferenciar { get; set; }
        

        /// <summary>
        /// GetParams needs _repositorio, so only this constructor supports building the filter
        /// form.
        /// </summary>
        public PontosDeHistoricoMotoristaService(IFiltro filtro, IRepository<ConfiguracaoMineracao> repositorio) {
            _repositorio = repositorio;
            _filtro = filtro;
        }

        /// <summary>
        /// Leaves _repositorio null, so instances built this way suit GetData and the exports but
        /// not GetParams.
        /// </summary>
        public PontosDeHistoricoMotoristaService(IFiltro filtro) {
            _filtro = filtro;
        }

        /// <summary>
        /// Sets a default "data" filter to the last whole hour, for example 14:37 now gives the
        /// start at 13:00:00 and the end at 14:00:00 of the matching dates. The date text follows
        /// the current culture's short date format.
        /// </summary>
        public IViewModel GetParams() {
            IBaseViewModel viewModel = new BaseViewModel();
            List<SelectListItem> listVeiculos = new List<SelectListItem>();
            DateTime dataFim = DateTime.Now;
            DateTime dataIni = dataFim.AddHours(-1);
            string nomeini = dataIni.ToShortDateString() + " " + dataIni.Hour + ":00:00";
            string nomefim = dataFim.ToShortDateString() + " " + dataFim.Hour + ":00:00";

            _filtro.AddFiltro("data", nomeini, nomefim, "entre", "");
            // The "empresas" filter value is a JSON array of strings, joined with commas so it
            // travels as one procedure parameter.
            var listaEmpresas = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(_filtro.PegarValorCampo("empresas"));
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            List<VeiculosFirebird> listRetorno = null;
            string metodo = _repositorio.List(x => x.operacaocomoempresa).FirstOrDefault();
            // If the first operacaocomoempresa value is "T", the companies are treated as
            // operation codes and the operation-based procedure is used. Null or any other value
            // selects the company procedure.
            if (metodo != null && metodo.Equals("T"))
            {
                parameters.Add("CODIGO_OPERACAO", string.Join(",", listaEmpresas));
                listRetorno = Util.ExecutarProcedure<VeiculosFirebird>(WebConfigurationManager.AppSettings["CONNECTION_STRING_FIREBIRD_ATUAL"], "VEICULOS_DASHBOARD_OPERACAO", parameters);
            }
            else
            {
                parameters.Add("CODIGO_EMPRESA", string.Join(",", listaEmpresas));
                listRetorno = Util.ExecutarProcedure<VeiculosFirebird>(WebConfigurationManager.AppSettings["CONNECTION_STRING_FIREBIRD_ATUAL"], "VEICULOS_DASHBOARD", parameters);
            }
            
            listRetorno.ForEach(x => {
                listVeiculos.Add(new SelectListItem { Text = x.Descricao, Value = x.codigo.ToString() });
            });

            // Vehicles are sorted by their display text before they go to the view.
            viewModel.dados.Add("veiculos", listVeiculos.OrderBy(x => x.Text).ToList());
            return viewModel;
        }

        public IViewModel GetData(bool export = false) {
            var codVeiculo = _filtro.PegarValorCampo("veiculo");
            // The first value of the "data" filter is the start of the period and the second value
            // is its end. Both are parsed with Convert.ToDateTime in the current culture.
            var dtini = Convert.ToDateTime(_filtro.PegarValorCampo("data"));
            var dtfim = Convert.ToDateTime(_filtro.PegarValor2Campo("data"));
            Dictionary<string, object> parameters = new Dictionary<string, object>
            {
                { "CODIGO_VEICULO", codVeiculo },
                { "DATA_INI", dtini },
                { "DATA_FIM", dtfim }
            };
            // Replaces the shared list, so any addresses cached from an earlier query are dropped.
            ListaPontos = Util.ExecutarProcedure<HistoricoFirebird>(WebConfigurationManager.AppSettings["CONNECTION_STRING_FIREBIRD_ATUAL"], "HISTORICO_DASHBOARD", parameters).ToList();
            return MontarGrid(export);
        }

        /// <summary>
        /// Builds six columns for screen output and five for export. The "Mapa" column is left out
        /// of both the header and each row when export is true, so their cells stay aligned.
        /// </summary>
        private IBaseViewModel MontarGrid(bool export) {
            List<IBaseViewModel> ListaViewModels = new List<IBaseViewModel>();
            Grid.Grid Table = new Grid.Grid();
            Table.CssClass = "tablePersonalBorda";
            Table.addAttributes("width", "100%");

            IRow headerRow = new GridRow();
            headerRow.AddCell(new GridTd { InnerHtml = "Data", Align = "center" });
            headerRow.AddCell(new GridTd { InnerHtml = "Velocidade", Align = "center" });
            headerRow.AddCell(new GridTd { InnerHtml = "Localização", Align = "center" });
            headerRow.AddCell(new GridTd { InnerHtml = "Latitude", Align = "center" });
            headerRow.AddCell(new GridTd { InnerHtml = "Longitude", Align = "center" });
            if (!export)
                headerRow.AddCell(new GridTd { InnerHtml = "Mapa", Align = "center" });
            Table.addHeader(headerRow);

            string gridAddress = string.Empty;
            var trCssClass = "trPersonalCinza";

            foreach (var ponto in ListaPontos)
            {
                IRow dataRow = new GridRow { CssClass = trCssClass + "trPersonalCinza trPersonalBorda1" };
                dataRow.AddCell(new GridTd { InnerHtml = ponto.datahora.ToString(), Align = "center"});
                dataRow.AddCell(new GridTd { InnerHtml = ponto.velocidade.ToString(), Align = "center"});

                string CssClass = "";
                bool useHtml = false;
                gridAddress = "<a href='#'>Endereço</a>";
                // The address cell's click handler gets the raw integer coordinates, and the
                // point's timestamp serves as its ID.
                GridEvents ge = new GridEvents() { ID = ponto.datahora.ToString(), click = "getLatLong();", jsFunctionData = new Dictionary<string, string> { { "latitude", ponto.latitude.ToString() }, { "longitude", ponto.longitude.ToString() } }, useCss = false };
                useHtml = true;
                // GetAddress returns null on any failure, which becomes a failure link that stays
                // clickable. A successful lookup clears the click handler. Without geocoding, a
                // previously cached endereco is used, or the placeholder text in export mode, or
                // otherwise the "Endereço" link.
                if (Georeferenciar)
                {
                    gridAddress = GetAddress(ponto.datahora, ponto.latitude, ponto.longitude) ?? "<a href='#'>Falha no Geocode</a>";
                    if (!gridAddress.Contains("Falha no Geocode"))
                        ge.click = "";
                }
                else if (!string.IsNullOrEmpty(ponto.endereco))
                    gridAddress = ponto.endereco;
                else if(export)
                    gridAddress = "Endereço";

                dataRow.AddCell(new GridTd { InnerHtml = gridAddress, gridEvents = ge, CssClass = CssClass, Align = "center", useHtml = useHtml });

                // Coordinates are stored as integers scaled by 1,000,000, so -23550520 becomes
                // -23.55052. Replacing the comma keeps a dot decimal separator under cultures that
                // write decimals with commas.
                string latitude = ((decimal)ponto.latitude / 1000000).ToString().Replace(',', '.');
                string longitude = ((decimal)ponto.longitude / 1000000).ToString().Replace(',', '.');
                dataRow.AddCell(new GridTd { InnerHtml = latitude, Align = "center"});
                dataRow.AddCell(new GridTd { InnerHtml = longitude, Align = "center"});
                if (!export)
                {
                    // The map link carries the decimal coordinates plus mapa=true, so getLatLong
                    // can tell it apart from the address link.
                    GridEvents maps = new GridEvents() { click = "getLatLong();", ID = ponto.datahora.ToString(), useCss = false, jsFunctionData = new Dictionary<string, string> { { "latitude", latitude }, { "longitude", longitude }, {"mapa", "true" } } };
                    dataRow.AddCell(new GridTd { InnerHtml = "<a href='#'>Mapa</a>", gridEvents = maps, Align = "center", useHtml = true });
                }
                Table.addRow(dataRow);
                // Switches trCssClass between "trPersonalCinza" and empty for each row.
                trCssClass = string.IsNullOrEmpty(trCssClass) ? "trPersonalCinza" : string.Empty;
            }

            // With no points, gridName is not set here, and the page title comes from its default
            // value.
            if (ListaPontos.Count > 0)
                Table.gridName = "Veículo: " + ListaPontos[0].veiculo;

            viewModelGrid = new BaseViewModel(Table) { Title = Table.gridName };
            ListaViewModels.Add(viewModelGrid);

            PagesBaseViewModel retorno = new PagesBaseViewModel(ListaViewModels);
            retorno.dados.Add("Titulo", "Relatório de Histórico");
            return retorno;
        }

        /// <summary>
        /// Builds a fixed-width command: "End", then "PontosDeParada" padded to 16 characters, the
        /// MAPLINK_SOCKET_EMPRESA setting padded to 16, the coordinate text length as five digits,
        /// and the coordinates. For example, "-23.55052,-46.633309" has 20 characters and gives
        /// "00020".
        /// </summary>
        public string GetAddress(DateTime id, int latitude, int longitude) {
            try
            {
                string retorno = string.Empty;
                string lat = ((decimal)latitude / 1000000).ToString();
                string lon = ((decimal)longitude / 1000000).ToString();
                string coordenadas = lat.Replace(',', '.') + "," + lon.Replace(',', '.');
                string CommandSocket = "End" + "PontosDeParada".PadRight(16, ' ') + WebConfigurationManager.AppSettings["MAPLINK_SOCKET_EMPRESA"].PadRight(16, ' ') + coordenadas.Length.ToString().PadLeft(5, '0') + coordenadas;
                int Port = Convert.ToInt32(WebConfigurationManager.AppSettings["MAPLINK_SOCKET_PORT"]);

                TcpClient tcpClient = new TcpClient(WebConfigurationManager.AppSettings["MAPLINK_SOCKET_SERVER"], Port);
                NetworkStream networkStream = tcpClient.GetStream();

                Byte[] sendBytes = Encoding.ASCII.GetBytes(CommandSocket);
                networkStream.Write(sendBytes, 0, sendBytes.Length);

                // Reads the reply as UTF-7 and drops its first three characters before parsing the
                // rest as a JSON object of strings.
                var json = GeocodeService.LerResposta(networkStream, Encoding.UTF7).Remove(0, 3);

                var result = JsonConvert.DeserializeObject<Dictionary<string, string>>(json);
                // Each of rua, numero, bairro, cidade and estado must be present. A missing key
                // throws, and the catch below turns that into a null result.
                if (result != null)
                    retorno = result["rua"] + ", " + result["numero"] + " - " + result["bairro"] + ", " + result["cidade"] + " - " + result["estado"];
                else
                    retorno = "<a href='#'>Falha no Geocode</a>";

                // Caches the address on the first point with the same timestamp. If no point
                // matches, the null dereference throws and the method returns null.
                ListaPontos.FirstOrDefault(x => x.datahora.Equals(id)).endereco = retorno;

                networkStream.Close();
                tcpClient.Close();
                return retorno;
            }
            catch (Exception e)
            {
                Logger.Error(e);
                return null;
            }
        }
        public IViewModel GetDataDetalhamento() {
            throw new NotImplementedException();
        }
        public void setGraphID(string id) {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Stores the given width reduced by 25.
        /// </summary>
        public void setTotalWidth(int width) {
            TotalWidth = width - 25;
        }

        public JsonResult GetFilter() {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Renders the export grid from ListaPontos and wraps viewModelGrid as a single page. Each
        /// page becomes an h1 title followed by its grid HTML.
        /// </summary>
        public string GeneratePDF() {
            MontarGrid(true);
            PagesBaseViewModel viewModel = new PagesBaseViewModel(new List<IBaseViewModel> { viewModelGrid });
            List<IHtmlString> htmlStringList = new List<IHtmlString>();

            foreach (IBaseViewModel page in viewModel.getPages())
            {
                IHtmlString htmlString = new HtmlString(string.Format("<h1>{0}</h1>{1}", page.Title, page.getGridHtml()));
                htmlStringList.Add(htmlString);
            }
            PDF pdf = new PDF(htmlStringList);

            pdf.setFileName("Pontos de Histórico");
            pdf.setHeader("Pontos de Histórico");
            pdf.setOrientation("landscape");
            // The class names match those MontarGrid assigns, such as tablePersonalBorda and
            // trPersonalCinza, so the gray striping and borders carry over to the PDF.
            pdf.AddCss(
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

            pdf.GeneratePdf();

            // The caller receives a URL path to the generated file, not its content.
            return pdf.GetUrlPath();
        }

        /// <summary>
        /// Like GeneratePDF, this uses export mode, so the sheet has no "Mapa" column and holds the
        /// points from the last GetData call.
        /// </summary>
        public string GenerateExcel() {
            MontarGrid(true);
            Dashboard.Dominio.Components.Excel excel = new Dashboard.Dominio.Components.Excel(viewModelGrid, "PontosDeHistorico", "", true, _filtro, null, false);
            excel.GenerateExcel();

            return excel.GetUrlPath();
        }
    }
}
