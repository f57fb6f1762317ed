/*
 * Builds the "RPM x Tempo" report from hourly telemetry rows, with one page per driver ("mot") or
 * per vehicle ("vei"). GetData reads the shared IFiltro, loads driver-linked rows from
 * telemetriaHrom and, for vehicle reports, vehicle rows from telemetriaHro. It groups them into
 * pages, splits each page by the other dimension, and attaches one or two column charts per split.
 * GeneratePDF calls GetData, turns each page into HTML with getHtmlRelatorio, renders the charts
 * to images and passes the pages to PDF. GetParams, LoadTipo and LoadSubtipo fill the filter
 * select lists, and the getEspecifications methods turn filter fields into query specifications.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Specifications.Relatorios;
using Dashboard.Dominio.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Trirand.Web.Mvc;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class RpmTempoService : Services
    {
        /// <summary>
        /// Values for one report block. A page's own instance holds the page totals, and each entry
        /// in agrupados holds the same fields for one split of that page. Every time field is a
        /// count of seconds: getHtmlRelatorio feeds them to TimeSpan.FromSeconds.
        /// </summary>
        public class RpmTempoViewData
        {
            /// <summary>
            /// Label text shown in the block header. For vehicle pages GetData fills it from the
            /// Veiculos table; for unidentified drivers it gets a fixed text.
            /// </summary>
            public string descricaoagrupador { get; set; }
            /// <summary>
            /// Code of the driver or vehicle this block is about. For splits it is also the suffix
            /// of the chart keys ("grafico_ativo_" + code) that getHtmlRelatorio looks up.
            /// </summary>
            public string codigoagrupador { get; set; }
            public string descricaoveiculo { get; set; }
            public int codigoveiculo { get; internal set; }
            /// <summary>
            /// The range the user asked for, copied from the "data" filter, as opposed to the
            /// itinerario strings, which come from the first and last telemetry hour actually
            /// found.
            /// </summary>
            public DateTime datainicio_selecionado { get; set; }
            public DateTime datafinal_selecionado { get; set; }
            /// <summary>
            /// Already formatted as "dd/MM/yy HH:mm" by GetData, so the renderer concatenates them
            /// as they are.
            /// </summary>
            public string datainicio_itinerario { get; set; }
            public string datafinal_itinerario { get; set; }
            /// <summary>
            /// Holds TIPO_VEICULO or TIPO_MOTORISTA. The renderer picks the header and split labels
            /// by it, and writes neither label when it holds anything else.
            /// </summary>
            public string tipo { get; set; }

            /// <summary>
            /// Sum of the hodometro column over the block's rows. It is the distance used by both
            /// average speeds, 3600 * hodometrocalc / seconds, which gives distance per hour.
            /// </summary>
            public decimal hodometrocalc { get; set; }
            public decimal velocidademaxima { get; set; }
            public int consumo_parcial { get; set; }
            /// <summary>
            /// Seconds, never 0 after GetData: a zero sum is replaced by 1 so the percentage and
            /// speed divisions cannot divide by zero.
            /// </summary>
            public int tempototal { get; set; }
            public int tempomovimento { get; set; }
            /// <summary>
            /// Derived as tempototal minus tempomovimento, not read from telemetry.
            /// </summary>
            public int tempoparado { get; set; }
            /// <summary>
            /// 100 * tempomovimento / tempototal. percparado is its complement, so the two always
            /// add to 100.
            /// </summary>
            public decimal percmovimento { get; set; }
            public decimal percparado { get; set; }
            /// <summary>
            /// velocidademedia divides distance by moving seconds; velocidademediaP divides the
            /// same distance by total seconds, so the "P" value is never above the moving value
            /// when moving time is within total time.
            /// </summary>
            public decimal velocidademedia { get; set; }
            public decimal velocidademediaP { get; set; }

            /// <summary>
            /// One entry per split of the page, in the order GetData built them. The renderer emits
            /// one table and chart row per entry.
            /// </summary>
            public List<RpmTempoViewData> agrupados { get; set; }
        }

        /// <summary>
        /// One top-level group, a driver or a vehicle, as formed in GetData. It keeps the raw rows
        /// in agrupados for the second-level split and holds summed or extreme values for the page
        /// totals.
        /// </summary>
        public class AgrupadorAux
        {
            /// <summary>
            /// The raw TelemetriaAux rows of the group, in the order they were added to registros:
            /// driver rows first, then vehicle rows.
            /// </summary>
            public List<TelemetriaAux> agrupados { get; set; }
            public string codigo_agrupador { get; set; }
            public int? consumo_parcial { get; set; }
            public DateTime? datafinal { get; set; }
            /// <summary>
            /// Min and Max of the rows' dataHora. They are null only when every row has a null
            /// dataHora, in which case GetData's .Value calls throw.
            /// </summary>
            public DateTime? datainicio { get; set; }
            public string descricaoagrupador { get; set; }
            public decimal? hodometrocalc { get; set; }
            /// <summary>
            /// tempototal of the group's first and last row in list order, not a minimum or
            /// maximum.
            /// </summary>
            public int? tempoprimeirogomo { get; set; }
            public int? tempototal { get; set; }
            public int? tempoultimogomo { get; set; }
            public int? tempo_movimento { get; set; }
            /// <summary>
            /// Max over a nullable column, so it is null when every row's value is null. GetData's
            /// (decimal) cast then throws InvalidOperationException.
            /// </summary>
            public int? velocidademaxima { get; set; }
        }

        /// <summary>
        /// Flattened projection of one telemetry row from either repository, also reused to hold
        /// the sums of a second-level split. codigo_agrupador holds the driver code for
        /// telemetriaHrom rows and the vehicle code as text for telemetriaHro rows.
        /// </summary>
        public class TelemetriaAux
        {
            /// <summary>
            /// Operation code copied from the row. Splits keep the first row's value and are
            /// ordered by it after codigo_agrupador.
            /// </summary>
            public int? operacao { get; set; }
            public int? codigo_veiculo { get; set; }
            /// <summary>
            /// Grouping key for driver pages. GetData may overwrite it with "0" for splits without
            /// a driver, and it then appears in chart IDs.
            /// </summary>
            public string codigo_agrupador { get; set; }
            public string identificador_agrupador { get; set; }
            /// <summary>
            /// Hour stamp of the row. The vehicle branch of GetData uses it with codigo_veiculo to
            /// drop vehicle rows already covered by a driver row.
            /// </summary>
            public DateTime? dataHora { get; set; }
            public DateTime? datainicio { get; set; }
            public DateTime? datafinal { get; set; }
            public int? qtde_freio_pe { get; set; }
            /// <summary>
            /// Hodometro value of the row, summed as distance. It is not a running odometer reading
            /// in this code, since GetData adds the values together.
            /// </summary>
            public decimal? hodometrocalc { get; set; }
            public string descricaoveiculo { get; set; }
            public string descricaooperacao { get; set; }
            public string descricaoagrupador { get; set; }
            /// <summary>
            /// Nullable like most counters here. LINQ Sum over int? skips nulls and returns 0
            /// rather than null, while Max returns null when all values are null.
            /// </summary>
            public int? velocidademaxima { get; set; }
            public int? consumo_parcial { get; set; }
            public int? tempo_movimento { get; set; }
            public int? tempo_movimento1 { get; set; }
            public int? tempo_movimento2 { get; set; }
            public int? tempo_movimento3 { get; set; }
            public int? tempo_movimento4 { get; set; }
            public int? tempototal { get; set; }
            public int? tempoprimeirogomo { get; set; }
            public int? tempoultimogomo { get; set; }
            public int? tempofaixaverde { get; set; }
            public int? tempodentrofaixaverde { get; set; }
            public int? qtde_freio_estacionamento { get; set; }
            public int? velocidade1 { get; set; }
            public int? velocidade2 { get; set; }
            public int? velocidade3 { get; set; }
            public int? velocidade4 { get; set; }
            public int? velocidade5 { get; set; }
            public int? velocidade6 { get; set; }
            /// <summary>
            /// Seconds spent in each of the five RPM bands. Band i matches category i built from
            /// the vehicle's giro thresholds, and the charts plot these five values.
            /// </summary>
            public int? faixagiro1 { get; set; }
            public int? faixagiro2 { get; set; }
            public int? faixagiro3 { get; set; }
            public int? faixagiro4 { get; set; }
            public int? faixagiro5 { get; set; }
            /// <summary>
            /// Seconds with the accelerator active inside each RPM band. The inactive chart
            /// subtracts these from faixagiro band by band, and any positive value makes GetData
            /// build the two-chart layout. These are plain int, so their sums are never null.
            /// </summary>
            public int tempopedalacel1 { get; set; }
            public int tempopedalacel2 { get; set; }
            public int tempopedalacel3 { get; set; }
            public int tempopedalacel4 { get; set; }
            public int tempopedalacel5 { get; set; }

            /// <summary>
            /// Set only by the telemetriaHrom projection. Vehicle-only rows leave it null, which is
            /// why a vehicle page collects them into a single split with no driver.
            /// </summary>
            public string codigo_motorista { get; set; }
        }

        /// <summary>
        /// Rows of telemetria per vehicle, filtered through getEspecifications, whose base
        /// specification is VeiculosNotNull.
        /// </summary>
        IRepository<TelemetriaHro> telemetriaHro;
        /// <summary>
        /// Rows of telemetria linked to a driver, filtered through
        /// getEspecificationsTelemetriaHrom, whose base specification is MotoristaNotNull.
        /// </summary>
        IRepository<TelemetriaHrom> telemetriaHrom;
        IRepository<TelemetriaRo> telemetriaRo;
        IRepository<TelemetriaRom> telemetriaRom;
        /// <summary>
        /// Full vehicle and driver tables. GetData loads them once per call to look up
        /// descriptions.
        /// </summary>
        IRepository<Veiculos> veiculos;
        IRepository<Motoristas> motoristas;
        /// <summary>
        /// Per-vehicle RPM thresholds (giro1 to giro5) that GetData turns into chart category
        /// labels. GetData requires a row for every vehicle that gets a split.
        /// </summary>
        IRepository<VeiculosParametros> veiculosParametros;
        /// <summary>
        /// Filter state shared by every method here. Query methods read fields such as "tipo",
        /// "subtipo", "data" and "empresas", and GetParams writes a "data" range into it before
        /// querying.
        /// </summary>
        IFiltro _filtro;

        /// <summary>
        /// Values expected in the "tipo" filter field and offered as select values by GetParams and
        /// LoadTipo. Every branch in GetData compares against these two strings.
        /// </summary>
        public const string TIPO_VEICULO = "vei";
        public const string TIPO_MOTORISTA = "mot";

        /// <summary>
        /// Chart width base. It stays 0 until setTotalWidth is called, so charts built before that
        /// get width 0.
        /// </summary>
        private int totalWidth { get; set; }

        /// <summary>
        /// Request value handed to pdf.GetUrlPath to build the returned link.
        /// </summary>
        public string Requisicao { get; set; }
        /// <summary>
        /// Optional page number. When set, GetData stores it as the index of the returned view
        /// model; it does not limit which pages are built.
        /// </summary>
        public int? page { get; set; }

        /// <summary>
        /// Leaves every field null, so any method that reads the filter or a repository throws
        /// NullReferenceException on this instance.
        /// </summary>
        public RpmTempoService() { }
        public RpmTempoService(IFiltro filtro) { _filtro = filtro; }
        /// <summary>
        /// Supplies the two telemetry repositories and the lookup tables but not
        /// veiculosParametros, which GetData reads for every split.
        /// </summary>
        public RpmTempoService(IRepository<TelemetriaHro> telemetriaHro, IRepository<TelemetriaHrom> telemetriaHrom, IRepository<Veiculos> veiculos, IRepository<Motoristas> motoristas, IFiltro filtro)
        {
            this.telemetriaHro = telemetriaHro;
            this.telemetriaHrom = telemetriaHrom;
            this.veiculos = veiculos;
            this.motoristas = motoristas;
            _filtro = filtro;
        }
        /// <summary>
        /// Supplies only telemetriaHro and the filter. That is enough for getEspecifications and
        /// for GetParams, but not for GetData.
        /// </summary>
        public RpmTempoService(IRepository<TelemetriaHro> telemetriaHro, IFiltro filtro)
        {
            this.telemetriaHro = telemetriaHro;
            _filtro = filtro;
        }

        /// <summary>
        /// The only constructor that sets every repository GetData touches, including
        /// veiculosParametros.
        /// </summary>
        public RpmTempoService(
            IRepository<TelemetriaHro> telemetriaHro,
            IRepository<TelemetriaHrom> telemetriaHrom,
            IRepository<TelemetriaRo> telemetriaRo,
            IRepository<TelemetriaRom> telemetriaRom,
            IRepository<Veiculos> veiculos,
            IRepository<Motoristas> motoristas,
            IRepository<VeiculosParametros> veiculosParametros,
            IFiltro filtro)
        {
            this.telemetriaHro = telemetriaHro;
            this.telemetriaHrom = telemetriaHrom;
            this.telemetriaRo = telemetriaRo;
            this.telemetriaRom = telemetriaRom;
            this.veiculos = veiculos;
            this.motoristas = motoristas;
            _filtro = filtro;
            this.veiculosParametros = veiculosParametros;
        }

        /// <summary>
        /// Builds the whole report as a PDF and returns its URL. It calls GetData(true), renders
        /// each page's HTML, converts that page's charts to images through one shared ConvertChart,
        /// and then assembles the PDF. The result is only as complete as GetData: any exception
        /// there, such as a missing vehicle parameter row, aborts the export.
        /// </summary>
        public string GeneratePDF()
        {
            string content = string.Empty; 
            IBaseViewModel viewModel = (IBaseViewModel)GetData(true);
            List<IHtmlString> htmls = new List<IHtmlString>();

            // The converter's name carries the current time from DateTime.Now.ToString() with
            // slashes and colons removed. The rest of the text depends on the current culture, so
            // spaces and other separators remain.
            ConvertChart converter = new ConvertChart("RpmTempo" + DateTime.Now.ToString().Replace("/", "").Replace(":", ""));

            // Styles for the classes the page HTML uses: tableAllBorders draws a one-pixel grid by
            // giving the table its top and left borders and each cell its right and bottom
            // borders, and divData spaces the header block.
            string css = @"
                        .tableAllBorders {
                            border-collapse: collapse;
                            border-spacing: 0;
                            border-top-color: black;
                            border-top-width: 1px;
                            border-top-style: solid;
                            border-left-color: black;
                            border-left-width: 1px;
                            border-left-style: solid;
                            width: 100%;
                        }

                        .tableAllBorders td {
                            border-collapse: collapse;
                            border-spacing: 0;
                            border-right-color: black;
                            border-right-width: 1px;
                            border-right-style: solid;
                            border-bottom-color: black;
                            border-bottom-width: 1px;
                            border-bottom-style: solid;
                            padding: 4px;
                            font-size: 10px;
                        }

                        .divData {
                            margin-top: 2px;
                            margin-bottom: 10px;
                        }";

            // Each page was produced by GetData, which always stores its RpmTempoViewData under
            // "viewData". The cast below depends on that key and type.
            foreach (IBaseViewModel page in viewModel.getPages())
            {
                // Pois estamos tratando paginas que vem de relatórios
                RpmTempoViewData dados = ((RpmTempoViewData)page.dados["viewData"]);
                // The converter is passed along so the charts of every page are written through
                // the same instance and removed together at the end.
                string contentHtml = getHtmlRelatorio(dados, page, converter);

                htmls.Add(new HtmlString(contentHtml));
            }
           
            // The page HTML fragments go into the PDF in page order. Orientation, CSS, file name
            // and header are set before GeneratePdf is called.
            PDF pdf = new PDF(htmls);
            pdf.setOrientation("portrait");
            pdf.AddCss(css);
            pdf.setFileName("RPM x Tempo");
            pdf.setHeader("RPM x Tempo");
            pdf.GeneratePdf();
            // Called after GeneratePdf, once the HTML that holds the converter's image sources has
            // been turned into the PDF.
            converter.deleteFolder();

            return pdf.GetUrlPath(Requisicao);
        }
        /// <summary>
        /// Returns the HTML of one page: a header table with the page totals, then for each split a
        /// table of its totals followed by its chart images. The chart keys built from each split's
        /// codigoagrupador must match the keys GetData added to page.getGraphs(), or the dictionary
        /// lookup throws.
        /// </summary>
        private string getHtmlRelatorio(RpmTempoViewData dados, IBaseViewModel page, ConvertChart converter)
        {
            string content = string.Empty;

            // Durations are shown as hours:minutes:seconds with hours taken from TotalHours, so
            // they can pass 24. Example: 90061 seconds is 1 day 1:01:01, printed as 25:01:01.
            TimeSpan tempototal = TimeSpan.FromSeconds(dados.tempototal);
            TimeSpan tempomovimento = TimeSpan.FromSeconds(dados.tempomovimento);
            TimeSpan tempoparado = TimeSpan.FromSeconds(dados.tempoparado);

            content += @"
                    <div class='divData'>
                        <table style='width: 100%;' class='tableAllBorders'>
                            <tr>
                                <td style='text-align: center;font-weight: bold;' colspan='4'>";

            // Vehicle pages show the vehicle description. Driver pages show code and name. A page
            // whose tipo is neither value gets no label line.
            if (dados.tipo.Equals(TIPO_VEICULO))
                content += "         VEÍCULO: " + dados.descricaoagrupador + "<br />";
            else if (dados.tipo.Equals(TIPO_MOTORISTA))
                content += "         MOTORISTA: " + dados.codigoagrupador + " - " + dados.descricaoagrupador + "<br />";
            // The selected range is formatted here from DateTime, while the itinerary range is
            // already text built by GetData in the same "dd/MM/yy HH:mm" pattern.
            content += @"             PERÍODO SELECIONADO: " + dados.datainicio_selecionado.ToString("dd/MM/yy HH:mm") + " até " + dados.datafinal_selecionado.ToString("dd/MM/yy HH:mm") + @"<br />
                                    PERÍODO DO ITINERÁRIO: " + dados.datainicio_itinerario + " até " + dados.datafinal_itinerario + @"<br />
                                </td>
                            </tr>
                            <tr style='margin-top: 2px;'>
                                <td style='font-weight: bold;' colspan='4'>
                                    INFORMAÇÕES DO VEÍCULO / TRAJETO
                                </td>
                            </tr>
                            <tr>
                                <td>Km do Período: <b>" + dados.hodometrocalc.ToString() + @"</b></td>
                                <td>Vel. Máxima do Período: <b>" + dados.velocidademaxima.ToString() + @"</b></td>
                                <td>Vel. Média em Movimento: <b>" + dados.velocidademedia.ToString("N") + @"</b></td>
                                <td>Vel. Média do Período: <b>" + dados.velocidademediaP.ToString("N") + @"</b></td>
                            </tr>
                            <tr>
                                <td>Horímetro: <b>" + string.Format("{0:00}:{1:00}:{2:00}", (int)tempototal.TotalHours, tempototal.Minutes, tempototal.Seconds) + @" (100%)</b></td>
                                <td>Horím Mov: <b>" + string.Format("{0:00}:{1:00}:{2:00}", (int)tempomovimento.TotalHours, tempomovimento.Minutes, tempomovimento.Seconds) + " (" + dados.percmovimento.ToString("N") + @"%)</b></td>
                                <td>Horím Parado: <b>" + string.Format("{0:00}:{1:00}:{2:00}", (int)tempoparado.TotalHours, tempoparado.Minutes, tempoparado.Seconds) + " (" + dados.percparado.ToString("N") + @"%)</b></td>
                                <td>Consumo: <b>" + dados.consumo_parcial.ToString() + @"</b></td>
                            </tr>
                        </table>
                    </div>";
            
            // Splits carry the opposite dimension of the page. A vehicle page lists one block per
            // driver and a driver page lists one block per vehicle, so the labels below are
            // swapped against the header.
            foreach (RpmTempoViewData viewdata in dados.agrupados)
            {
                // Same hours:minutes:seconds conversion as the header, applied to the split's own
                // seconds.
                TimeSpan tempototal_ = TimeSpan.FromSeconds(viewdata.tempototal);
                TimeSpan tempomovimento_ = TimeSpan.FromSeconds(viewdata.tempomovimento);
                TimeSpan tempoparado_ = TimeSpan.FromSeconds(viewdata.tempoparado);
                content += @"<br/><br/><br/><br/>
                    <div class='titleFiltros' style='margin-top: 5px;'>
                        <table class='tableAllBorders' style='margin-top: 30px;'>
                            <tr>
                                <td style='font-weight: bold;' colspan='2'>";
                // The split label depends on the page's tipo, not the split's, because the split
                // always holds the other dimension.
                if (dados.tipo.Equals(TIPO_VEICULO))
                    content += "     <span>MOTORISTA: " + viewdata.descricaoagrupador + "</span>";
                else if (dados.tipo.Equals(TIPO_MOTORISTA))
                    content += "     <span>VEÍCULO: " + viewdata.descricaoagrupador + "</span>";
                
                content += @"     </td>
                                <td style='text-align:right' colspan='2'>
                                    <span> Período: " + viewdata.datainicio_itinerario + " até " + viewdata.datafinal_itinerario + @"</span>
                                 </td>
                            </tr>
                            <tr style='margin-top: 2px;'>
                                <td style='font-weight: bold;' colspan='4'>
                                    INFORMAÇÕES DO VEÍCULO / TRAJETO
                                </td>
                            </tr>
                            <tr>
                                <td>Km do Período: <b>" + viewdata.hodometrocalc.ToString("N") + @"</b></td>
                                <td>Vel.Máxima do Período: <b>" + viewdata.velocidademaxima.ToString() + @"</b></td>
                                <td>Vel.Média em Movimento: <b> " + viewdata.velocidademedia.ToString("N") + @"</b></td>
                                <td>Vel.Média do Período: <b>" + viewdata.velocidademediaP.ToString("N") + @"</b></td>
                            </tr>
                            <tr>
                                <td>Horímetro do Veículo: <b>" + string.Format("{0:00}:{1:00}:{2:00}", (int)tempototal_.TotalHours, tempototal_.Minutes, tempototal_.Seconds) + @" (100%) </b></td>
                                <td>Horím - Veíc em Mov: <b>" + string.Format("{0:00}:{1:00}:{2:00}", (int)tempomovimento_.TotalHours, tempomovimento_.Minutes, tempomovimento_.Seconds) + "(" + viewdata.percmovimento.ToString("N") + @"%)</b></td>
                                <td>Horím - Veíc Parado: <b>" + string.Format("{0:00}:{1:00}:{2:00}", (int)tempoparado_.TotalHours, tempoparado_.Minutes, tempoparado_.Seconds) + "(" + viewdata.percparado.ToString("N") + @"%)</b></td>
                                <td>Consumo: <b>" + viewdata.consumo_parcial.ToString() + @"</b></td>
                            </tr>
                        </table>";
                // The active chart exists for every split, since GetData adds "grafico_ativo_" in
                // both chart branches, so this lookup is not guarded. The numbers passed with it
                // are handed to ConvertToImageTime unchanged.
                content += @"
                        <table style='width: 100%; margin-top: 20px;'>
                            <tr>
                                <td><img src='" + converter.ConvertToImageTime(page.getGraphs()["grafico_ativo_" + viewdata.codigoagrupador], "grafico_ativo_" + viewdata.codigoagrupador, 450, 750, true) + @"' /></td>";
                            // The inactive chart exists only when the split had accelerator time
                            // above zero. For the other splits the lookup throws
                            // KeyNotFoundException, and the empty catch leaves the row with one
                            // image.
                            try
                            {
                                content += @"
                                <td><img src='" + converter.ConvertToImageTime(page.getGraphs()["grafico_inativo_" + viewdata.codigoagrupador], "grafico_inativo_" + viewdata.codigoagrupador, 450, 750, true) + @"' /></td>";
                            }
                            catch (Exception) { }

                        // Closes the image row, the table and the block div opened for the split.
                        content += @" </tr>
                        </table>
                    </div>";
            }

            return content;
        }

        /// <summary>
        /// Builds one page per driver or vehicle from the filter. It loads driver rows, adds
        /// vehicle rows for vehicle reports, and groups by the page dimension. It then sums totals,
        /// splits each group by the other dimension, and builds charts per split. Pages are wrapped
        /// in a PagesBaseViewModel carrying the title.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            var dataResult = new List<IBaseViewModel>();
            // "tipo" picks the page dimension, and "subtipo" is split on commas into the selected
            // codes. Convert.ToDateTime throws FormatException when the "data" values cannot be
            // parsed, so the filter must hold a date range before the call.
            var tipo = _filtro.PegarValorCampo("tipo");
            var subtipo = _filtro.PegarValorCampo("subtipo").Split(',');
            var dataInicio = Convert.ToDateTime(_filtro.PegarValorCampo("data"));
            var dataFinal = Convert.ToDateTime(_filtro.PegarValor2Campo("data"));
            var registros = new List<TelemetriaAux>();

            // Driver rows come first. The driver code becomes the grouping key and the driver's
            // name the label, and descricaoveiculo is left unset in this projection.
            var queryTHrom = telemetriaHrom.Find<TelemetriaAux>(getEspecificationsTelemetriaHrom(), x => new TelemetriaAux
            {
                operacao = x.codigo_operacao,
                codigo_veiculo = x.codigo_veiculo,
                codigo_agrupador = x.codigo_motorista,
                codigo_motorista = x.codigo_motorista,
                descricaoagrupador = x.Motorista.nome,
                dataHora = x.datahora,
                qtde_freio_pe = x.qtde_freio_pe,
                hodometrocalc = x.hodometro,
                velocidademaxima = x.vel_maxima,
                consumo_parcial = x.consumo_parcial,
                tempo_movimento = x.tempo_movimento,
                tempo_movimento1 = x.tempo_movimento1,
                tempo_movimento2 = x.tempo_movimento2,
                tempo_movimento3 = x.tempo_movimento3,
                tempo_movimento4 = x.tempo_movimento4,
                tempototal = x.tempo_total,
                tempofaixaverde = x.tempo_faixaverde,
                tempodentrofaixaverde = x.tempo_dentro_faixaverde,
                qtde_freio_estacionamento = x.qtde_freio_estacionamento,
                velocidade1 = x.faixa_velocidade1,
                velocidade2 = x.faixa_velocidade2,
                velocidade3 = x.faixa_velocidade3,
                velocidade4 = x.faixa_velocidade4,
                velocidade5 = x.faixa_velocidade5,
                velocidade6 = x.faixa_velocidade6,
                faixagiro1 = x.faixa_giro1,
                faixagiro2 = x.faixa_giro2,
                faixagiro3 = x.faixa_giro3,
                faixagiro4 = x.faixa_giro4,
                faixagiro5 = x.faixa_giro5,
                tempopedalacel1 = x.tempopedalacel1,
                tempopedalacel2 = x.tempopedalacel2,
                tempopedalacel3 = x.tempopedalacel3,
                tempopedalacel4 = x.tempopedalacel4,
                tempopedalacel5 = x.tempopedalacel5
            });

            registros.AddRange(queryTHrom);

            // Vehicle reports also need vehicle rows. The set of vehicles already present through
            // driver rows decides which of the two queries below runs.
            if (tipo.Equals(TIPO_VEICULO))
            {
                //Pegar os veiculos que não estão em motorista
                List<string> subTiposPresentes = registros.GroupBy(x => new { x.codigo_veiculo }).Select(x => x.Key.codigo_veiculo.ToString()).ToList();

                // Runs when fewer distinct vehicles appear in driver rows than codes were
                // selected. Example: subtipo "10,11,12" with driver rows only for vehicle 10 gives
                // the missing list ["11","12"], and only those vehicles are fetched. Vehicle 10
                // then contributes only its driver rows.
                if (subTiposPresentes.Count() < subtipo.Count())
                {
                    // This overload restricts vehicles to the given list instead of the "subTipo"
                    // filter field, and applies the same company and date filters.
                    var queryTH = telemetriaHro.Find<TelemetriaAux>(getEspecifications(subtipo.Except(subTiposPresentes).ToList()), x =>
                        new TelemetriaAux
                        {
                            operacao = x.codigo_operacao,
                            codigo_veiculo = x.codigo_veiculo,
                            codigo_agrupador = x.codigo_veiculo.ToString(),
                            descricaoveiculo = x.Veiculo.identificador + " " + x.Veiculo.descricao,
                            descricaoagrupador = x.Veiculo.identificador + " " + x.Veiculo.descricao,
                            dataHora = x.datahora,
                            qtde_freio_pe = x.qtde_freio_pe,
                            hodometrocalc = x.hodometro,
                            velocidademaxima = x.vel_maxima,
                            consumo_parcial = x.consumo_parcial,
                            tempo_movimento = x.tempo_movimento,
                            tempo_movimento1 = x.tempo_movimento1,
                            tempo_movimento2 = x.tempo_movimento2,
                            tempo_movimento3 = x.tempo_movimento3,
                            tempo_movimento4 = x.tempo_movimento4,
                            tempototal = x.tempo_total,
                            tempofaixaverde = x.tempo_faixaverde,
                            tempodentrofaixaverde = x.tempo_dentro_faixaverde,
                            qtde_freio_estacionamento = x.qtde_freio_estacionamento,
                            velocidade1 = x.faixa_velocidade1,
                            velocidade2 = x.faixa_velocidade2,
                            velocidade3 = x.faixa_velocidade3,
                            velocidade4 = x.faixa_velocidade4,
                            velocidade5 = x.faixa_velocidade5,
                            velocidade6 = x.faixa_velocidade6,
                            faixagiro1 = x.faixa_giro1,
                            faixagiro2 = x.faixa_giro2,
                            faixagiro3 = x.faixa_giro3,
                            faixagiro4 = x.faixa_giro4,
                            faixagiro5 = x.faixa_giro5,
                            tempopedalacel1 = x.tempopedalacel1,
                            tempopedalacel2 = x.tempopedalacel2,
                            tempopedalacel3 = x.tempopedalacel3,
                            tempopedalacel4 = x.tempopedalacel4,
                            tempopedalacel5 = x.tempopedalacel5
                        });

                    // Added after the driver rows, so each vehicle group in registros lists driver
                    // rows before vehicle rows.
                    registros.AddRange(queryTH);
                }
                else
                {
                    // Every selected vehicle already has driver rows. Vehicle rows for all
                    // filtered vehicles are fetched, and the empty list means this overload adds
                    // no hour exclusions.
                    var queryTH = telemetriaHro.Find<TelemetriaAux>(getEspecifications(new List<TelemetriaAux>()), x =>
                        new TelemetriaAux
                        {
                            operacao = x.codigo_operacao,
                            codigo_veiculo = x.codigo_veiculo,
                            codigo_agrupador = x.codigo_veiculo.ToString(),
                            dataHora = x.datahora,
                            qtde_freio_pe = x.qtde_freio_pe,
                            hodometrocalc = x.hodometro,
                            descricaoveiculo = x.Veiculo.identificador + " " + x.Veiculo.descricao,
                            descricaoagrupador = x.Veiculo.identificador + " " + x.Veiculo.descricao,
                            velocidademaxima = x.vel_maxima,
                            consumo_parcial = x.consumo_parcial,
                            tempo_movimento = x.tempo_movimento,
                            tempo_movimento1 = x.tempo_movimento1,
                            tempo_movimento2 = x.tempo_movimento2,
                            tempo_movimento3 = x.tempo_movimento3,
                            tempo_movimento4 = x.tempo_movimento4,
                            tempototal = x.tempo_total,
                            tempofaixaverde = x.tempo_faixaverde,
                            tempodentrofaixaverde = x.tempo_dentro_faixaverde,
                            qtde_freio_estacionamento = x.qtde_freio_estacionamento,
                            velocidade1 = x.faixa_velocidade1,
                            velocidade2 = x.faixa_velocidade2,
                            velocidade3 = x.faixa_velocidade3,
                            velocidade4 = x.faixa_velocidade4,
                            velocidade5 = x.faixa_velocidade5,
                            velocidade6 = x.faixa_velocidade6,
                            faixagiro1 = x.faixa_giro1,
                            faixagiro2 = x.faixa_giro2,
                            faixagiro3 = x.faixa_giro3,
                            faixagiro4 = x.faixa_giro4,
                            faixagiro5 = x.faixa_giro5,
                            tempopedalacel1 = x.tempopedalacel1,
                            tempopedalacel2 = x.tempopedalacel2,
                            tempopedalacel3 = x.tempopedalacel3,
                            tempopedalacel4 = x.tempopedalacel4,
                            tempopedalacel5 = x.tempopedalacel5
                        });

                    // Keeps only vehicle rows whose vehicle and hour are not already in registros,
                    // so an hour with a driver row is not counted twice. The ToList before
                    // AddRange materializes the filtered rows first, so registros is not
                    // enumerated while it is being extended. The check compares every pair, so
                    // cost grows with the product of both counts.
                    registros.AddRange(queryTH.ToList().Where(t => !registros.Any(r => r.codigo_veiculo == t.codigo_veiculo && r.dataHora == t.dataHora)).ToList());
                }
            }

            // An empty result here yields no pages. The report then holds an empty page list with
            // ultimaPagina false.
            var registrosAgrupados = new List<AgrupadorAux>();
            if (tipo.Equals(TIPO_MOTORISTA))
            {
                // Driver pages group on the driver code. Sums treat null as absent and give 0,
                // while Min and Max give null only when every value is null.
                registrosAgrupados = registros.GroupBy(x => new { x.codigo_agrupador }).Select(x => new AgrupadorAux
                {
                    codigo_agrupador = x.Key.codigo_agrupador,
                    descricaoagrupador = x.First().descricaoagrupador,
                    
                    datainicio = x.Min(g => g.dataHora),
                    datafinal = x.Max(g => g.dataHora),
                    agrupados = x.ToList(),
                    tempoprimeirogomo = x.First().tempototal,
                    tempoultimogomo = x.Last().tempototal,
                    hodometrocalc = x.Sum(g => g.hodometrocalc),
                    velocidademaxima = x.Max(g => g.velocidademaxima),
                    consumo_parcial = x.Sum(g => g.consumo_parcial),
                    tempo_movimento = x.Sum(g => g.tempo_movimento),
                    tempototal = x.Sum(g => g.tempototal)
                }).ToList();
            }
            else if (tipo.Equals(TIPO_VEICULO))
            {
                // Vehicle pages group on codigo_veiculo, so driver rows and vehicle rows of the
                // same vehicle fall into one page. The label taken from the first row is replaced
                // below with the Veiculos description.
                registrosAgrupados = registros.GroupBy(x => new { x.codigo_veiculo })
                .Select(x => new AgrupadorAux
                {
                    codigo_agrupador = x.Key.codigo_veiculo.ToString(),
                    descricaoagrupador = x.First().descricaoagrupador,
                    
                    datainicio = x.Min(g => g.dataHora),
                    datafinal = x.Max(g => g.dataHora),
                    agrupados = x.ToList(),
                    tempoprimeirogomo = x.First().tempototal,
                    tempoultimogomo = x.Last().tempototal,
                    hodometrocalc = x.Sum(g => g.hodometrocalc),
                    velocidademaxima = x.Max(g => g.velocidademaxima),
                    consumo_parcial = x.Sum(g => g.consumo_parcial),
                    tempo_movimento = x.Sum(g => g.tempo_movimento),
                    tempototal = x.Sum(g => g.tempototal)
                })
                .ToList();
            }

            // indexPagina numbers the pages from 0. indexPaginaAgrupador is declared outside the
            // page loop, so codes for splits without a driver keep counting across all pages
            // instead of restarting on each page.
            int indexPagina = 0;
            int totalPagina = registrosAgrupados.Count;
            bool ultimaPagina = false;
            int indexPaginaAgrupador = 0;
         
            // Loaded once and searched in memory for every page and split.
            var veiculosList = veiculos.List().ToList();
            var motoristasList = motoristas.List().ToList();

            // One BaseViewModel per group, in the grouping order of registros.
            foreach (AgrupadorAux item in registrosAgrupados)
            {
                IBaseViewModel baseViewModel = new BaseViewModel();
                RpmTempoViewData viewData = new RpmTempoViewData();

                if (tipo.Equals(TIPO_MOTORISTA))
                    viewData.descricaoagrupador = item.descricaoagrupador;
                else if (tipo.Equals(TIPO_VEICULO))
                {
                    // The vehicle is found through the first row's codigo_veiculo. FirstOrDefault
                    // returns null when the vehicle is not in the table, and the next line then
                    // throws NullReferenceException.
                    var veiculoQ = veiculosList.FirstOrDefault(x => x.codigo.Equals(item.agrupados.FirstOrDefault().codigo_veiculo));
                    viewData.descricaoagrupador = veiculoQ.identificador + " " + veiculoQ.descricao;
                }
                viewData.codigoagrupador = item.codigo_agrupador;
                viewData.datainicio_selecionado = dataInicio;
                viewData.datafinal_selecionado = dataFinal;
                // .Value throws when every row of the group lacks a dataHora.
                viewData.datainicio_itinerario = item.datainicio.Value.ToString("dd/MM/yy HH:mm");
                viewData.datafinal_itinerario = item.datafinal.Value.ToString("dd/MM/yy HH:mm");
                viewData.tipo = tipo;
                viewData.hodometrocalc = item.hodometrocalc.Value;
                viewData.velocidademaxima = (decimal)item.velocidademaxima;
                viewData.consumo_parcial = (int)item.consumo_parcial;
                // Sums never return null, so only zero needs a guard. A zero total or zero moving
                // time becomes 1 second, keeping the divisions below defined. Example: tempototal
                // 7200, tempo_movimento 5400 and hodometro 90 give tempoparado 1800, percmovimento
                // 75, percparado 25, velocidademedia 3600*90/5400 = 60 and velocidademediaP
                // 3600*90/7200 = 45.
                viewData.tempototal = item.tempototal != 0 ? ((int)item.tempototal) : 1;
                viewData.tempomovimento = item.tempo_movimento != 0 ? ((int)item.tempo_movimento) : 1;
                viewData.tempoparado = viewData.tempototal - viewData.tempomovimento;
                viewData.percmovimento = (100M * viewData.tempomovimento / viewData.tempototal);
                viewData.percparado = (100M - viewData.percmovimento);
                viewData.velocidademedia = 3600M * item.hodometrocalc.Value / viewData.tempomovimento;
                viewData.velocidademediaP = 3600M * item.hodometrocalc.Value / viewData.tempototal;

                // Each split gets its own RpmTempoViewData in viewData.agrupados and its charts in
                // graphs. The page keeps both together.
                List<TelemetriaAux> regsAgrupados = new List<TelemetriaAux>();
                viewData.agrupados = new List<RpmTempoViewData>();

                Dictionary<string, JQChart> graphs = new Dictionary<string, JQChart>();
                // Driver pages split by vehicle. Ordering by codigo_agrupador does not separate
                // these splits, since all share the driver's code, so operacao of each split's
                // first row decides the order.
                if (tipo.Equals(TIPO_MOTORISTA))
                    regsAgrupados = item.agrupados.GroupBy(x => new { x.codigo_veiculo })
                    .Select(x => new TelemetriaAux
                    {
                        operacao = x.First().operacao,
                        codigo_veiculo = x.Key.codigo_veiculo,
                        codigo_agrupador = x.First().codigo_agrupador,
                        datainicio = x.Min(g => g.dataHora),
                        datafinal = x.Max(g => g.dataHora),
                        qtde_freio_pe = x.Sum(g => g.qtde_freio_pe),
                        hodometrocalc = x.Sum(g => g.hodometrocalc),
                        descricaoveiculo = x.First().descricaoveiculo,
                        descricaooperacao = x.First().descricaooperacao,
                        descricaoagrupador = x.First().descricaoagrupador,
                        velocidademaxima = x.Max(g => g.velocidademaxima),
                        consumo_parcial = x.Sum(g => g.consumo_parcial),
                        tempo_movimento = x.Sum(g => g.tempo_movimento),
                        tempo_movimento1 = x.Sum(g => g.tempo_movimento1),
                        tempo_movimento2 = x.Sum(g => g.tempo_movimento2),
                        tempo_movimento3 = x.Sum(g => g.tempo_movimento3),
                        tempo_movimento4 = x.Sum(g => g.tempo_movimento4),
                        tempototal = x.Sum(g => g.tempototal),
                        tempoprimeirogomo = x.First().tempototal,
                        tempoultimogomo = x.Last().tempototal,
                        tempofaixaverde = x.Sum(g => g.tempofaixaverde),
                        tempodentrofaixaverde = x.Sum(g => g.tempodentrofaixaverde),
                        qtde_freio_estacionamento = x.Sum(g => g.qtde_freio_estacionamento),
                        velocidade1 = x.Sum(g => g.velocidade1),
                        velocidade2 = x.Sum(g => g.velocidade2),
                        velocidade3 = x.Sum(g => g.velocidade3),
                        velocidade4 = x.Sum(g => g.velocidade4),
                        velocidade5 = x.Sum(g => g.velocidade5),
                        velocidade6 = x.Sum(g => g.velocidade6),
                        faixagiro1 = x.Sum(g => g.faixagiro1),
                        faixagiro2 = x.Sum(g => g.faixagiro2),
                        faixagiro3 = x.Sum(g => g.faixagiro3),
                        faixagiro4 = x.Sum(g => g.faixagiro4),
                        faixagiro5 = x.Sum(g => g.faixagiro5),
                        tempopedalacel1 = x.Sum(g => g.tempopedalacel1),
                        tempopedalacel2 = x.Sum(g => g.tempopedalacel2),
                        tempopedalacel3 = x.Sum(g => g.tempopedalacel3),
                        tempopedalacel4 = x.Sum(g => g.tempopedalacel4),
                        tempopedalacel5 = x.Sum(g => g.tempopedalacel5)
                    }).OrderBy(x => x.codigo_agrupador).ThenBy(x => x.operacao).ToList();
                else if (tipo.Equals(TIPO_VEICULO))
                    regsAgrupados = item.agrupados.GroupBy(x => new { x.codigo_motorista })
                    .Select(x => new TelemetriaAux
                    {
                        operacao = x.First().operacao,
                        codigo_veiculo = x.First().codigo_veiculo,
                        codigo_agrupador = x.Key.codigo_motorista,
                        datainicio = x.Min(g => g.dataHora),
                        datafinal = x.Max(g => g.dataHora),
                        qtde_freio_pe = x.Sum(g => g.qtde_freio_pe),
                        hodometrocalc = x.Sum(g => g.hodometrocalc),
                        descricaoveiculo = x.First().descricaoveiculo,
                        descricaooperacao = x.First().descricaooperacao,
                        descricaoagrupador = x.First().descricaoagrupador,
                        velocidademaxima = x.Max(g => g.velocidademaxima),
                        consumo_parcial = x.Sum(g => g.consumo_parcial),
                        tempo_movimento = x.Sum(g => g.tempo_movimento),
                        tempo_movimento1 = x.Sum(g => g.tempo_movimento1),
                        tempo_movimento2 = x.Sum(g => g.tempo_movimento2),
                        tempo_movimento3 = x.Sum(g => g.tempo_movimento3),
                        tempo_movimento4 = x.Sum(g => g.tempo_movimento4),
                        tempototal = x.Sum(g => g.tempototal),
                        tempoprimeirogomo = x.First().tempototal,
                        tempoultimogomo = x.Last().tempototal,
                        tempofaixaverde = x.Sum(g => g.tempofaixaverde),
                        tempodentrofaixaverde = x.Sum(g => g.tempodentrofaixaverde),
                        qtde_freio_estacionamento = x.Sum(g => g.qtde_freio_estacionamento),
                        velocidade1 = x.Sum(g => g.velocidade1),
                        velocidade2 = x.Sum(g => g.velocidade2),
                        velocidade3 = x.Sum(g => g.velocidade3),
                        velocidade4 = x.Sum(g => g.velocidade4),
                        velocidade5 = x.Sum(g => g.velocidade5),
                        velocidade6 = x.Sum(g => g.velocidade6),
                        faixagiro1 = x.Sum(g => g.faixagiro1),
                        faixagiro2 = x.Sum(g => g.faixagiro2),
                        faixagiro3 = x.Sum(g => g.faixagiro3),
                        faixagiro4 = x.Sum(g => g.faixagiro4),
                        faixagiro5 = x.Sum(g => g.faixagiro5),
                        tempopedalacel1 = x.Sum(g => g.tempopedalacel1),
                        tempopedalacel2 = x.Sum(g => g.tempopedalacel2),
                        tempopedalacel3 = x.Sum(g => g.tempopedalacel3),
                        tempopedalacel4 = x.Sum(g => g.tempopedalacel4),
                        tempopedalacel5 = x.Sum(g => g.tempopedalacel5)
                    }).OrderBy(x => x.codigo_agrupador).ThenBy(x => x.operacao).ToList();

                // Each split becomes one entry in viewData.agrupados with one or two charts.
                foreach (TelemetriaAux registro in regsAgrupados)
                {
                    RpmTempoViewData data = new RpmTempoViewData();
                    int total = (registro.faixagiro1 + registro.faixagiro2 + registro.faixagiro3 + registro.faixagiro4).Value;
                    List<string> categories = new List<string>();
                    // Loads the parameter table again for each split and takes the vehicle's row.
                    // First throws InvalidOperationException when the vehicle has no parameter
                    // row, which stops the whole report.
                    var parametros = veiculosParametros.List().First(v => v.codigo_veiculo == registro.codigo_veiculo);

                    // Category labels divide each threshold by 100 and are formatted in the
                    // current culture. Example: giro1 150 and giro2 250 give "1.5 - 2.5", with a
                    // comma separator under cultures that use one. Four ranges plus the "Maior
                    // que" label make five categories, one per faixagiro band.
                    categories.Add(String.Format("{0} - {1}", parametros.giro1 / 100.0f, parametros.giro2 / 100.0f));
                    categories.Add(String.Format("{0} - {1}", parametros.giro2 / 100.0f, parametros.giro3 / 100.0f));
                    categories.Add(String.Format("{0} - {1}", parametros.giro3 / 100.0f, parametros.giro4 / 100.0f));
                    categories.Add(String.Format("{0} - {1}", parametros.giro4 / 100.0f, parametros.giro5 / 100.0f));
                    categories.Add(String.Format("Maior que {0}", parametros.giro5 / 100.0f));

                    if (tipo.Equals(TIPO_MOTORISTA))
                    {
                        // On driver pages the split is a vehicle. A vehicle code missing from the
                        // table makes veiculoQ null and the next line throws.
                        var veiculoQ = veiculosList.FirstOrDefault(x => x.codigo.Equals(registro.codigo_veiculo));
                        data.descricaoagrupador = veiculoQ.identificador + " " + veiculoQ.descricao;
                        data.codigoagrupador = registro.codigo_veiculo.ToString();
                    }
                    else if (tipo.Equals(TIPO_VEICULO))
                    {
                        // On vehicle pages a split with an empty or null driver key, which
                        // includes every vehicle-only row, is labelled as having no identified
                        // driver. It gets a code from the running counter. Example: the first such
                        // split in the report gets "0" and the next "1", so their chart keys do
                        // not collide. registro.codigo_agrupador becomes "0" for chart IDs in
                        // every case.
                        data.descricaoagrupador = string.IsNullOrEmpty(registro.codigo_agrupador) ? "Motorista não identificado" : registro.codigo_agrupador + " " + registro.descricaoagrupador;
                        data.codigoagrupador = string.IsNullOrEmpty(registro.codigo_agrupador) ? indexPaginaAgrupador.ToString() : registro.codigo_agrupador;
                        if (string.IsNullOrEmpty(registro.codigo_agrupador))
                        {
                            registro.codigo_agrupador = "0";
                            indexPaginaAgrupador++;
                        }
                    }
                    data.datainicio_selecionado = dataInicio;
                    data.datafinal_selecionado = dataFinal;
                    // Same derivation as the page totals: itinerary from the split's first and
                    // last hour, and zero times replaced by 1 second before the percentage and
                    // speed divisions.
                    data.datainicio_itinerario = registro.datainicio.Value.ToString("dd/MM/yy HH:mm");
                    data.datafinal_itinerario = registro.datafinal.Value.ToString("dd/MM/yy HH:mm");
                    data.tipo = tipo;
                    data.hodometrocalc = registro.hodometrocalc.Value;
                    data.velocidademaxima = (decimal)registro.velocidademaxima;
                    data.consumo_parcial = (int)registro.consumo_parcial;
                    data.tempototal = registro.tempototal != 0 ? ((int)registro.tempototal) : 1;
                    data.tempomovimento = registro.tempo_movimento != 0 ? ((int)registro.tempo_movimento) : 1;
                    data.tempoparado = data.tempototal - data.tempomovimento;
                    data.percmovimento = (100M * data.tempomovimento / data.tempototal);
                    data.percparado = (100M - data.percmovimento);
                    data.velocidademedia = 3600M * registro.hodometrocalc.Value / data.tempomovimento;
                    data.velocidademediaP = 3600M * registro.hodometrocalc.Value / data.tempototal;

                    // Any accelerator time above zero selects the two-chart layout, active and
                    // inactive. Otherwise a single chart with only the RPM bands is built, and the
                    // renderer's try/catch covers the missing inactive key.
                    if (registro.tempopedalacel1 > 0 || registro.tempopedalacel2 > 0 || registro.tempopedalacel3 > 0 || registro.tempopedalacel4 > 0 || registro.tempopedalacel5 > 0)
                    {
                        JQChart chart = new JQChart();
                        chart.Type = ChartType.Column;
                        // The chart ID combines vehicle code and split key. It differs from the
                        // dictionary key, which uses data.codigoagrupador and is what
                        // getHtmlRelatorio looks up.
                        chart.ID = "graph_ativo_" + registro.codigo_veiculo + "_" + registro.codigo_agrupador.ToString();
                        chart.Title = new ChartTitleSettings { Text = "RPM x Acelerador ativo x Tempo" };

                        // The same categories list instance is shared by both charts of the split.
                        chart.XAxis = new List<ChartXAxisSettings>
                        {
                            new ChartXAxisSettings
                            {
                                Categories = categories
                            }
                        };

                        chart.YAxis = new List<ChartYAxisSettings>
                        {
                            new ChartYAxisSettings
                            {
                                // The axis shows raw seconds starting at 0, while tooltips and
                                // data labels convert values to clock time.
                                Title = new ChartTitleSettings { Text = "Tempo" },
                                Labels = new ChartLabelSettings { Formatter = "function() {return this.value;}" },
                                Min = 0
                            }
                        };
                        
                        chart.Legend = new ChartLegendSettings
                        {
                            Layout = ChartLegendLayout.Horizontal,
                            BackgroundColor = "#FFFFFF",
                            Align = ChartHorizontalAlign.Center,
                            VerticalAlign = ChartVerticalAlign.Bottom,
                            X = 0,
                            Y = 0,
                            Floating = false,
                            Shadow = true,
                        };

                        // Point i of each series belongs to RPM band i, since both follow the five
                        // categories in the same order. .Value cannot fail here because the band
                        // sums are never null.
                        List<int> dataFaixa = new List<int> { registro.faixagiro1.Value, registro.faixagiro2.Value, registro.faixagiro3.Value, registro.faixagiro4.Value, registro.faixagiro5.Value };
                        List<int> dataFaixa2 = new List<int> { registro.tempopedalacel1, registro.tempopedalacel2, registro.tempopedalacel3, registro.tempopedalacel4, registro.tempopedalacel5 };
                        chart.Series = new List<ChartSeriesSettings>
                        {
                            new ChartSeriesSettings
                            {
                                Stack = "0",
                                Name = "Giro Motor (RPM) x100",
                                Data = new List<ChartPoint>().FromCollection(dataFaixa),
                                Color = "#4572a7"
                            },
                            new ChartSeriesSettings
                            {
                                Stack = "0",
                                Name = "Acelerador Ativo",
                                Data = new List<ChartPoint>().FromCollection(dataFaixa2),
                                Color = "#5ebd7e"
                            }
                        };

                        // Converts a value in seconds to hh:mm:ss with zero padding. Example: 3725
                        // gives 1 hour, (3725-3600)/60 = 2 minutes and 5 seconds, shown as
                        // "01:02:05".
                        chart.ToolTip = new ChartToolTipSettings
                        {
                            Formatter = @"function() {
                                            //return this.series.name + '<br />' + this.x + ': ' + Highcharts.dateFormat('%H:%M:%S', this.y * 1000);
                                            var sec_num = parseInt(this.y, 10); // don't forget the second param
                                            var hours = Math.floor(sec_num / 3600);
                                            var minutes = Math.floor((sec_num - (hours * 3600)) / 60);
                                            var seconds = sec_num - (hours * 3600) - (minutes * 60);

                                            if (hours < 10) { hours = '0' + hours; }
                                            if (minutes < 10) { minutes = '0' + minutes; }
                                            if (seconds < 10) { seconds = '0' + seconds; }

                                            return this.series.name + '<br />' + this.x + ': ' + hours + ':' + minutes + ':' + seconds;
                                        }"
                        };

                        // Half of the width set through setTotalWidth. Example:
                        // setTotalWidth(1000) stores 975, so the chart gets 487.
                        chart.Width = (int)(totalWidth * 0.50);
                        // Column labels show only hours and minutes, so 3725 seconds appears as
                        // "01:02". Y = -20 is the label offset passed to the chart.
                        chart.PlotOptions = new ChartPlotOptionsSettings
                        {
                            Column = new ChartColumnSettings
                            {
                                DataLabels = new ChartDataLabelSettings
                                {
                                    Enabled = true,
                                    Formatter = @"function() {
                                                    //return '<b>' + Highcharts.dateFormat('%H:%M', this.y * 1000); + '</b>';
                                                    var sec_num = parseInt(this.y, 10); // don't forget the second param
                                                    var hours = Math.floor(sec_num / 3600);
                                                    var minutes = Math.floor((sec_num - (hours * 3600)) / 60);
                                                    var seconds = sec_num - (hours * 3600) - (minutes * 60);

                                                    if (hours < 10) { hours = '0' + hours; }
                                                    if (minutes < 10) { minutes = '0' + minutes; }
                                                    if (seconds < 10) { seconds = '0' + seconds; }

                                                    return hours + ':' + minutes;
                                                }",
                                    Y = -20
                                }
                            }
                        };

                        chart.Exporting.enabled = false;

                        // Keyed by the split code so getHtmlRelatorio can find it. Two splits with
                        // the same code on one page make Add throw ArgumentException.
                        graphs.Add("grafico_ativo_" + data.codigoagrupador, chart);

                        // Gráfico com acelerador inativo
                        JQChart chart2 = new JQChart();
                        chart2.Type = ChartType.Column;
                        chart2.ID = "graph_inativo_" + registro.codigo_veiculo + "_" + registro.codigo_agrupador.ToString();
                        chart2.Title = new ChartTitleSettings { Text = "RPM x Acelerador inativo x Tempo" };

                        chart2.XAxis = new List<ChartXAxisSettings>
                        {
                            new ChartXAxisSettings
                            {
                                Categories = categories
                            }
                        };

                        chart2.YAxis = new List<ChartYAxisSettings>
                        {
                            new ChartYAxisSettings
                            {
                                Title = new ChartTitleSettings { Text = "Tempo" },
                                Labels = new ChartLabelSettings { Formatter = "function() {return this.value;}" },
                                Min = 0
                            }
                        };

                        chart2.Legend = new ChartLegendSettings
                        {
                            Layout = ChartLegendLayout.Horizontal,
                            BackgroundColor = "#FFFFFF",
                            Align = ChartHorizontalAlign.Center,
                            VerticalAlign = ChartVerticalAlign.Bottom,
                            X = 0,
                            Y = 0,
                            Floating = false,
                            Shadow = true,
                        };

                        // Inactive time per band is band time minus active time. Example: 3600
                        // seconds in band 2 with 1200 active gives 2400. A band whose active time
                        // exceeds its band time gives a negative value, since nothing clamps it.
                        List<int> dataFaixaInativo = new List<int> { (int)(registro.faixagiro1 - registro.tempopedalacel1), (int)(registro.faixagiro2 - registro.tempopedalacel2), (int)(registro.faixagiro3 - registro.tempopedalacel3), (int)(registro.faixagiro4 - registro.tempopedalacel4), (int)(registro.faixagiro5 - registro.tempopedalacel5) };
                        chart2.Series = new List<ChartSeriesSettings>
                        {
                            new ChartSeriesSettings
                            {
                                Stack = "0",
                                Name = "Giro Motor (RPM) x100",
                                Data = new List<ChartPoint>().FromCollection(dataFaixa),
                                Color = "#4572a7"
                            },
                            new ChartSeriesSettings
                            {
                                Stack = "0",
                                Name = "Acelerador Inativo",
                                Data = new List<ChartPoint>().FromCollection(dataFaixaInativo),
                                Color = "#9c9c9c"
                            }
                        };

                        chart2.ToolTip = new ChartToolTipSettings
                        {
                            Formatter = @"function() {
                                            //return this.series.name + '<br />' + this.x + ': ' + Highcharts.dateFormat('%H:%M:%S', this.y * 1000);
                                            var sec_num = parseInt(this.y, 10); // don't forget the second param
                                            var hours = Math.floor(sec_num / 3600);
                                            var minutes = Math.floor((sec_num - (hours * 3600)) / 60);
                                            var seconds = sec_num - (hours * 3600) - (minutes * 60);

                                            if (hours < 10) { hours = '0' + hours; }
                                            if (minutes < 10) { minutes = '0' + minutes; }
                                            if (seconds < 10) { seconds = '0' + seconds; }

                                            return this.series.name + '<br />' + this.x + ': ' + hours + ':' + minutes + ':' + seconds;
                                        }"
                        };

                        chart2.Width = (int)(totalWidth * 0.50);
                        chart2.PlotOptions = new ChartPlotOptionsSettings
                        {
                            Column = new ChartColumnSettings
                            {
                                DataLabels = new ChartDataLabelSettings
                                {
                                    Enabled = true,
                                    Formatter = @"function() {
                                                    //return '<b>' + Highcharts.dateFormat('%H:%M', this.y * 1000); + '</b>';
                                                    var sec_num = parseInt(this.y, 10); // don't forget the second param
                                                    var hours = Math.floor(sec_num / 3600);
                                                    var minutes = Math.floor((sec_num - (hours * 3600)) / 60);
                                                    var seconds = sec_num - (hours * 3600) - (minutes * 60);

                                                    if (hours < 10) { hours = '0' + hours; }
                                                    if (minutes < 10) { minutes = '0' + minutes; }
                                                    if (seconds < 10) { seconds = '0' + seconds; }

                                                    return hours + ':' + minutes;
                                                }",
                                    Y = -20
                                }
                            }
                        };

                        chart2.Exporting.enabled = false;

                        // Only this branch adds an inactive key, which is why the renderer guards
                        // that lookup.
                        graphs.Add("grafico_inativo_" + data.codigoagrupador, chart2);
                    }
                    else
                    {
                        // Built when no band has accelerator time. It has a single RPM series and
                        // the plain "RPM x Tempo" title, with the same axes, legend and formatters
                        // as the charts above.
                        JQChart chart = new JQChart();
                        chart.Type = ChartType.Column;
                        chart.ID = "graph_ativo_" + registro.codigo_veiculo + "_" + registro.codigo_agrupador;
                        chart.Title = new ChartTitleSettings { Text = "RPM x Tempo" };

                        chart.XAxis = new List<ChartXAxisSettings>
                        {
                            new ChartXAxisSettings
                            {
                                Categories = categories
                            }
                        };

                        chart.YAxis = new List<ChartYAxisSettings>
                        {
                            new ChartYAxisSettings
                            {
                                Title = new ChartTitleSettings { Text = "Tempo" },
                                Labels = new ChartLabelSettings { Formatter = "function() {return this.value;}" },
                                Min = 0
                            }
                        };
                        
                        chart.Legend = new ChartLegendSettings
                        {
                            Layout = ChartLegendLayout.Horizontal,
                            BackgroundColor = "#FFFFFF",
                            Align = ChartHorizontalAlign.Center,
                            VerticalAlign = ChartVerticalAlign.Bottom,
                            X = 0,
                            Y = 0,
                            Floating = false,
                            Shadow = true,
                        };

                        List<int> dataFaixa = new List<int> { registro.faixagiro1.Value, registro.faixagiro2.Value, registro.faixagiro3.Value, registro.faixagiro4.Value, registro.faixagiro5.Value };
                        chart.Series = new List<ChartSeriesSettings>
                        {
                            new ChartSeriesSettings
                            {
                                Stack = "0",
                                Name = "Giro Motor (RPM) x100",
                                Data = new List<ChartPoint>().FromCollection(dataFaixa),
                                Color = "#4572a7"
                            }
                        };

                        chart.ToolTip = new ChartToolTipSettings
                        {
                            Formatter = @"function() {
                                            //return this.series.name + '<br />' + this.x + ': ' + Highcharts.dateFormat('%H:%M:%S', this.y * 1000);
                                            var sec_num = parseInt(this.y, 10); // don't forget the second param
                                            var hours = Math.floor(sec_num / 3600);
                                            var minutes = Math.floor((sec_num - (hours * 3600)) / 60);
                                            var seconds = sec_num - (hours * 3600) - (minutes * 60);

                                            if (hours < 10) { hours = '0' + hours; }
                                            if (minutes < 10) { minutes = '0' + minutes; }
                                            if (seconds < 10) { seconds = '0' + seconds; }

                                            return this.series.name + '<br />' + this.x + ': ' + hours + ':' + minutes + ':' + seconds;
                                        }"
                        };

                        chart.Width = (int)(totalWidth * 0.50);
                        chart.PlotOptions = new ChartPlotOptionsSettings
                        {
                            Column = new ChartColumnSettings
                            {
                                DataLabels = new ChartDataLabelSettings
                                {
                                    Enabled = true,
                                    Formatter = @"function() {
                                                    //return '<b>' + Highcharts.dateFormat('%H:%M', this.y * 1000); + '</b>';
                                                    var sec_num = parseInt(this.y, 10); // don't forget the second param
                                                    var hours = Math.floor(sec_num / 3600);
                                                    var minutes = Math.floor((sec_num - (hours * 3600)) / 60);
                                                    var seconds = sec_num - (hours * 3600) - (minutes * 60);

                                                    if (hours < 10) { hours = '0' + hours; }
                                                    if (minutes < 10) { minutes = '0' + minutes; }
                                                    if (seconds < 10) { seconds = '0' + seconds; }

                                                    return hours + ':' + minutes;
                                                }",
                                    Y = -20
                                }
                            }
                        };

                        chart.Exporting.enabled = false;

                        // Same key pattern as the active chart of the two-chart branch, so
                        // getHtmlRelatorio finds it either way.
                        graphs.Add("grafico_ativo_" + data.codigoagrupador, chart);
                    }

                    viewData.agrupados.Add(data);
                }

                // The page keeps its charts and view data together. GeneratePDF and the renderer
                // read them back through getGraphs() and dados["viewData"].
                baseViewModel.setGraphs(graphs);
                baseViewModel.dados.Add("viewData", viewData);
                baseViewModel.indexPagina = indexPagina;
                // Only the page whose index equals count minus 1 is marked last. Example: with 3
                // groups the pages get 0, 1 and 2, and only 2 is marked.
                baseViewModel.ultimaPagina = indexPagina == totalPagina - 1;
                ultimaPagina = baseViewModel.ultimaPagina;
                dataResult.Add(baseViewModel);
                indexPagina++;
            }

            // The wrapper's ultimaPagina comes from the last page built, so it is true whenever at
            // least one page exists.
            IBaseViewModel viewModel = new PagesBaseViewModel(dataResult);
            viewModel.ultimaPagina = ultimaPagina;

            // Only the wrapper's index changes. All pages are still built and returned.
            if (page.HasValue)
                viewModel.indexPagina = page.Value;

            // The title is stored on the wrapper, not on each page.
            viewModel.dados.Add("Titulo", "RPM x Tempo");
            return viewModel;
        }

        /// <summary>
        /// Must be called before GetData for charts to get a width. The 25 subtracted here is
        /// fixed.
        /// </summary>
        public void setTotalWidth(int width)
        {
            totalWidth = width - 25;
        }

        public string GenerateExcel()
        {
            throw new NotImplementedException();
        }

        public JsonResult GetFilter()
        {
            throw new NotImplementedException();
        }

        public void setGraphID(string id)
        {
            throw new NotImplementedException();
        }

        public IViewModel GetDataDetalhamento()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Builds the initial filter form. Veículos is the preselected type. The method sets a
        /// "data" filter on the shared IFiltro from the start of the previous hour to the start of
        /// the current hour, then lists the vehicles that have telemetriaHro rows in that range.
        /// </summary>
        public IViewModel GetParams()
        {
            var model = new BaseViewModel();
            var tipos = new List<SelectListItem>
            {
                new SelectListItem { Text = "Motoristas", Value = TIPO_MOTORISTA },
                new SelectListItem { Text = "Veículos", Value = TIPO_VEICULO, Selected = true }
            };

            model.dados.Add("tipos", tipos);

            var listaVeiculosAssociados = new List<SelectListItem>();

            var dataHora = DateTime.Now;
            var dataHoraMenos1 = dataHora.AddHours(-1);
            // Dates use ToShortDateString in the current culture, and hours are not zero-padded.
            // Example: at 14:37 the range runs from the same date at "13:00:00" to "14:00:00". At
            // 00:20 the start falls on the previous day at 23:00:00.
            var inicioFim = dataHoraMenos1.ToShortDateString() + " " + dataHoraMenos1.Hour.ToString() + ":00:00";
            var inicioFim2 = dataHora.ToShortDateString() + " " + dataHora.Hour.ToString() + ":00:00";
            // The added filter stays on the shared IFiltro, so the query below and any later call
            // on the same filter see this range.
            _filtro.AddFiltro("data", inicioFim, inicioFim2, "entre", "");

            // The parameterless overload applies every filter field already present, including the
            // range just added, and returns each matching row's vehicle.
            var registros = telemetriaHro.Find<Veiculos>(getEspecifications(), x => x.Veiculo);

            foreach (var veiculo_ in registros)
            {
                // One item per returned vehicle element, shown as identifier, plate and
                // description, then sorted by that text.
                listaVeiculosAssociados.Add(new SelectListItem
                {
                    Text = veiculo_.identificador + " | " + veiculo_.placa + " | " + veiculo_.descricao,
                    Value = veiculo_.codigo.ToString()
                });
            }

            model.dados.Add("veiculos", listaVeiculosAssociados.OrderBy(x => x.Text).ToList());

            return model;
        }

        /// <summary>
        /// Type options for the filter. The "nenhum" entry matches neither constant, so GetData and
        /// LoadSubtipo take none of their branches for it.
        /// </summary>
        public Dictionary<string, List<SelectListItem>> LoadTipo()
        {
            var params_ = new Dictionary<string, List<SelectListItem>>();

            var tipo = new List<SelectListItem>
            {
              new SelectListItem { Text = "Selecionar", Value = "nenhum" },
              new SelectListItem { Text = "Motoristas", Value = TIPO_MOTORISTA },
              new SelectListItem { Text = "Veículos", Value = TIPO_VEICULO }
            };

            params_.Add("tipo", tipo);

            return params_;
        }

        /// <summary>
        /// Options for the second filter, chosen by the current "tipo". Vehicles are those with
        /// telemetriaHro rows under the current filters. Drivers are those with telemetriaHrom
        /// rows. Any other tipo returns an empty list.
        /// </summary>
        public Dictionary<string, List<SelectListItem>> LoadSubtipo()
        {
            var params_ = new Dictionary<string, List<SelectListItem>>();

            var subTipo = new List<SelectListItem>();
            var tipo = _filtro.PegarValorCampo("tipo");

            if (tipo.Equals(TIPO_VEICULO))
            {
                // Collects the vehicle codes present in the filtered rows first, then reads those
                // vehicles from the Veiculos table through Contains.
                var registros = telemetriaHro.Find<TelemetriaPorHoraService.VeiculoAux>(getEspecifications(), x => new TelemetriaPorHoraService.VeiculoAux
                {
                    codigo = (int)x.codigo_veiculo
                }).Select(x => x.codigo).ToList();

                var veiculosFinal = veiculos.List(x => registros.Contains(x.codigo)).ToList();

                subTipo = veiculosFinal.Select(x => new SelectListItem
                {
                    Text = x.identificador + " | " + x.placa + " | " + x.descricao,
                    Value = x.codigo.ToString()
                }).ToList();
            }
            else if (tipo.Equals(TIPO_MOTORISTA))
            {
                // Driver options use codes found in the filtered driver rows. Each value packs
                // code, matricula and codigoempresa separated by "|".
                var registros = telemetriaHrom.Find<TelemetriaPorHoraService.MotoristaAux>(getEspecificationsTelemetriaHrom(), x => new TelemetriaPorHoraService.MotoristaAux { codigo = x.codigo_motorista })
                    .Select(x => x.codigo).ToList();

                var finalMotoristas = motoristas.List(x => registros.Contains(x.codigo)).ToList();

                subTipo = finalMotoristas.Select(x => new SelectListItem
                {
                    Text = "Matrícula " + x.matricula + " - " + x.nome + " - RFID " + x.codigo,
                    Value = x.codigo + "|" + x.matricula + "|" + x.codigoempresa
                }).ToList();
            }

            params_.Add("subtipo", subTipo);

            return params_;
        }

        /// <summary>
        /// Starts from rows with a vehicle and ANDs one clause per filter field present. Companies
        /// come from a JSON int list and are skipped when the list is empty. Vehicles come from a
        /// comma list in "subTipo", and "data" and "dataHora" add date ranges. A field whose filter
        /// type is not the one checked adds nothing.
        /// </summary>
        private IEspecificacao<TelemetriaHro> getEspecifications()
        {
            IEspecificacao<TelemetriaHro> especificacao = EspecificacaoTelemetriaHro.VeiculosNotNull();

            if (_filtro.CampoContemValor("empresas"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("empresas");
                var valorFiltro = _filtro.PegarValorCampo("empresas");

                if (tipoFiltro.Equals("lista"))
                {
                    // JsonConvert throws when the stored value is not a JSON array of integers.
                    List<int> resultDes = JsonConvert.DeserializeObject<List<int>>(valorFiltro);
                    if (resultDes.Count > 0)
                        especificacao = especificacao.And(EspecificacaoTelemetriaHro.ListaEmpresas(resultDes));
                }
            }

            if (_filtro.CampoContemValor("subTipo")){
                var tipoFiltro = _filtro.PegarTipoFiltro("subTipo");
                var valorFiltro = _filtro.PegarValorCampo("subTipo");

                if (tipoFiltro.Equals("lista"))
                {
                    List<string> resultDes = valorFiltro.Split(',').ToList();
                    especificacao = especificacao.And(EspecificacaoTelemetriaHro.ListaVeiculos(resultDes));
                }
            }

            if (_filtro.CampoContemValor("data"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("data");
                var valorFiltro = _filtro.PegarValorCampo("data");

                if (tipoFiltro.Equals("entre"))
                {
                    var valorFiltro2 = _filtro.PegarValor2Campo("data");
                    especificacao = especificacao.And(EspecificacaoTelemetriaHro.DataEntre(Convert.ToDateTime(valorFiltro), Convert.ToDateTime(valorFiltro2)));
                }
            }

            if (_filtro.CampoContemValor("dataHora"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("dataHora");
                var valorFiltro = _filtro.PegarValorCampo("dataHora");

                if (tipoFiltro.Equals("entre"))
                {
                    var valorFiltro2 = _filtro.PegarValor2Campo("dataHora");
                    especificacao = especificacao.And(EspecificacaoTelemetriaHro.DataEntre(Convert.ToDateTime(valorFiltro), Convert.ToDateTime(valorFiltro2)));
                }
            }

            return especificacao;
        }

        /// <summary>
        /// Same clauses as the parameterless overload, plus one DataNot clause per given row that
        /// excludes that row's hour. Each row adds a clause. dataHora.Value throws for a row
        /// without a time, and an empty list adds none.
        /// </summary>
        private IEspecificacao<TelemetriaHro> getEspecifications(List<TelemetriaAux> dados)
        {
            IEspecificacao<TelemetriaHro> especificacao = EspecificacaoTelemetriaHro.VeiculosNotNull();

            if (_filtro.CampoContemValor("empresas"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("empresas");
                var valorFiltro = _filtro.PegarValorCampo("empresas");

                if (tipoFiltro.Equals("lista"))
                {
                    List<int> resultDes = JsonConvert.DeserializeObject<List<int>>(valorFiltro);
                    if (resultDes.Count > 0)
                        especificacao = especificacao.And(EspecificacaoTelemetriaHro.ListaEmpresas(resultDes));
                }
            }

            if (_filtro.CampoContemValor("data"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("data");
                var valorFiltro = _filtro.PegarValorCampo("data");

                if (tipoFiltro.Equals("entre"))
                {
                    var valorFiltro2 = _filtro.PegarValor2Campo("data");
                    especificacao = especificacao.And(EspecificacaoTelemetriaHro.DataEntre(Convert.ToDateTime(valorFiltro), Convert.ToDateTime(valorFiltro2)));
                }
            }

            if (_filtro.CampoContemValor("subTipo"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("subTipo");
                var valorFiltro = _filtro.PegarValorCampo("subTipo");

                if (tipoFiltro.Equals("lista"))
                {
                    List<string> resultDes = valorFiltro.Split(',').ToList();
                    especificacao = especificacao.And(EspecificacaoTelemetriaHro.ListaVeiculos(resultDes));
                }
            }
            
            if (_filtro.CampoContemValor("dataHora"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("dataHora");
                var valorFiltro = _filtro.PegarValorCampo("dataHora");

                if (tipoFiltro.Equals("entre"))
                {
                    var valorFiltro2 = _filtro.PegarValor2Campo("dataHora");
                    especificacao = especificacao.And(EspecificacaoTelemetriaHro.DataEntre(Convert.ToDateTime(valorFiltro), Convert.ToDateTime(valorFiltro2)));
                }
            }

            if (dados.Any())
                dados.ForEach(dado => {
                    especificacao = especificacao.And(EspecificacaoTelemetriaHro.DataNot(dado.dataHora.Value));
                });

            return especificacao;
        }

        /// <summary>
        /// Vehicle restriction comes from the given codes instead of the "subTipo" filter field. An
        /// empty list adds no vehicle clause, so every vehicle allowed by the other clauses is
        /// returned.
        /// </summary>
        private IEspecificacao<TelemetriaHro> getEspecifications(List<string> subTipos)
        {
            IEspecificacao<TelemetriaHro> especificacao = EspecificacaoTelemetriaHro.VeiculosNotNull();

            if (_filtro.CampoContemValor("empresas"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("empresas");
                var valorFiltro = _filtro.PegarValorCampo("empresas");

                if (tipoFiltro.Equals("lista"))
                {
                    List<int> resultDes = JsonConvert.DeserializeObject<List<int>>(valorFiltro);
                    if (resultDes.Count > 0)
                        especificacao = especificacao.And(EspecificacaoTelemetriaHro.ListaEmpresas(resultDes));
                }
            }

            if (subTipos.Any())
            {
                especificacao = especificacao.And(EspecificacaoTelemetriaHro.ListaVeiculos(subTipos));
            }

            if (_filtro.CampoContemValor("data"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("data");
                var valorFiltro = _filtro.PegarValorCampo("data");

                if (tipoFiltro.Equals("entre"))
                {
                    var valorFiltro2 = _filtro.PegarValor2Campo("data");
                    especificacao = especificacao.And(EspecificacaoTelemetriaHro.DataEntre(Convert.ToDateTime(valorFiltro), Convert.ToDateTime(valorFiltro2)));
                }
            }

            if (_filtro.CampoContemValor("dataHora"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("dataHora");
                var valorFiltro = _filtro.PegarValorCampo("dataHora");

                if (tipoFiltro.Equals("entre"))
                {
                    var valorFiltro2 = _filtro.PegarValor2Campo("dataHora");
                    especificacao = especificacao.And(EspecificacaoTelemetriaHro.DataEntre(Convert.ToDateTime(valorFiltro), Convert.ToDateTime(valorFiltro2)));
                }
            }

            return especificacao;
        }

        /// <summary>
        /// Starts from rows with a driver and applies the same company and date clauses as the
        /// vehicle specifications. The "subTipo" list is read as driver codes when "tipo" is the
        /// driver value and passed to ListaMotoristasVeiculos when it is the vehicle value. For any
        /// other tipo it adds no clause.
        /// </summary>
        private IEspecificacao<TelemetriaHrom> getEspecificationsTelemetriaHrom()
        {
            IEspecificacao<TelemetriaHrom> especificacao = EspecificacaoTelemetriaHrom.MotoristaNotNull();

            if (_filtro.CampoContemValor("empresas"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("empresas");
                var valorFiltro = _filtro.PegarValorCampo("empresas");

                if (tipoFiltro.Equals("lista"))
                {
                    List<int> resultDes = JsonConvert.DeserializeObject<List<int>>(valorFiltro);
                    if (resultDes.Count > 0)
                        especificacao = especificacao.And(EspecificacaoTelemetriaHrom.ListaEmpresas(resultDes));
                }
            }

            if (_filtro.CampoContemValor("data"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("data");
                var valorFiltro = _filtro.PegarValorCampo("data");

                if (tipoFiltro.Equals("entre"))
                {
                    var valorFiltro2 = _filtro.PegarValor2Campo("data");
                    especificacao = especificacao.And(EspecificacaoTelemetriaHrom.DataEntre(Convert.ToDateTime(valorFiltro), Convert.ToDateTime(valorFiltro2)));
                }
            }

            if (_filtro.CampoContemValor("subTipo"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("subTipo");
                var valorFiltro = _filtro.PegarValorCampo("subTipo");

                if (tipoFiltro.Equals("lista"))
                {
                    List<string> resultDes = valorFiltro.Split(',').ToList();
                    var tipoAgrupamento = _filtro.PegarValorCampo("tipo");

                    // The same comma list means different things depending on "tipo", so this
                    // check must read the current type before choosing the clause.
                    if (tipoAgrupamento.Equals(TIPO_MOTORISTA))
                        especificacao = especificacao.And(EspecificacaoTelemetriaHrom.ListaMotoristas(resultDes));
                    else if (tipoAgrupamento.Equals(TIPO_VEICULO))
                        especificacao = especificacao.And(EspecificacaoTelemetriaHrom.ListaMotoristasVeiculos(resultDes));
                }
            }

            if (_filtro.CampoContemValor("dataHora"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("dataHora");
                var valorFiltro = _filtro.PegarValorCampo("dataHora");

                if (tipoFiltro.Equals("entre"))
                {
                    var valorFiltro2 = _filtro.PegarValor2Campo("dataHora");
                    especificacao = especificacao.And(EspecificacaoTelemetriaHrom.DataEntre(Convert.ToDateTime(valorFiltro), Convert.ToDateTime(valorFiltro2)));
                }
            }

            return especificacao;
        }
    }
}
