/*
 * Builds the "RPM x Tempo" report from vehicle telemetry, as a paginated view model and as a PDF.
 * GetData reads the shared filter and loads driver-keyed rows (Hrom) and, in vehicle mode,
 * vehicle-keyed rows (Hro) into one TelemetriaAux shape. It groups them into one page per driver
 * or per vehicle, with one section per vehicle or per driver inside each page. For every page and
 * section it computes times, percentages and average speeds, and builds column charts keyed by
 * section code. GeneratePDF renders those pages through getHtmlRelatorio, turning the charts into
 * images. GetParams, LoadTipo and LoadSubtipo feed the filter selects, and the getEspecifications
 * overloads translate _filtro into query specifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using Dashboard.Dominio.Specifications;
using Dashboard.Dominio.Specifications.Relatorios;
using Dashboard.Dominio.Interfaces;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.ViewModel;
using Trirand.Web.Mvc;
using Newtonsoft.Json;
using Dashboard.Dominio.Components;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    /// <summary>
    /// One instance carries the filter, the repositories, the chart width and the request state.
    /// Call setTotalWidth before GetData so the charts get a width, and set Requisicao before
    /// GeneratePDF so the returned path can be built.
    /// </summary>
    public class RpmTempo : Services
    {
        #region Fields

        /// <summary>
        /// Value of the "tipo" filter field for vehicle mode. In this mode each page is a vehicle
        /// and its sections are drivers, and the Hro table is queried in addition to Hrom.
        /// </summary>
        public const string TIPO_VEICULO = "vei";
        /// <summary>
        /// Value of the "tipo" filter field for driver mode. In this mode each page is a driver and
        /// its sections are vehicles, and only the Hrom table is queried.
        /// </summary>
        public const string TIPO_MOTORISTA = "mot";
        /// <summary>
        /// Vehicle-keyed telemetry. Its projection in GetData never fills codigo_motorista, so its
        /// rows end up in the unidentified-driver section of a vehicle page.
        /// </summary>
        private IRepository<TelemetriaHro> telemetriaHro;
        /// <summary>
        /// Driver-keyed telemetry. GetData queries it on every call, and the driver branch of
        /// LoadSubtipo uses it to list drivers.
        /// </summary>
        private IRepository<TelemetriaHrom> telemetriaHrom;
        private IRepository<TelemetriaRo> telemetriaRo;
        private IRepository<TelemetriaRom> telemetriaRom;
        private IRepository<Veiculos> veiculos;
        private IRepository<Motoristas> motoristas;
        /// <summary>
        /// Per-vehicle RPM band limits. GetData reads these for every section, and only the
        /// eight-parameter constructor assigns this field.
        /// </summary>
        private IRepository<VeiculosParametros> veiculosParametros;
        /// <summary>
        /// Filter state read by every query builder and by GetData. GetParams also writes a "data"
        /// range into it, which later queries on the same instance then see.
        /// </summary>
        private IFiltro _filtro;

        #endregion

        /// <summary>
        /// Width available for charts, set only through setTotalWidth. Each chart uses half of it,
        /// and it stays 0 until setTotalWidth is called.
        /// </summary>
        private int totalWidth { get; set; }

        /// <summary>
        /// Passed to pdf.GetUrlPath to build the value that GeneratePDF returns.
        /// </summary>
        public string Requisicao { get; set; }

        /// <summary>
        /// Requested page index, copied into the container's indexPagina when it has a value.
        /// Inside GetData a local counter named page hides this property, which is why that code
        /// reads this.page.
        /// </summary>
        public int? page { get; set; }

        /// <summary>
        /// Leaves every dependency null. LoadTipo is the only method here that reads no field.
        /// </summary>
        public RpmTempo() { }

        /// <summary>
        /// Sets only the filter. Any method that queries a repository would find it null.
        /// </summary>
        public RpmTempo(IFiltro filtro)
        {
            this._filtro = filtro;
        }

        /// <summary>
        /// Covers GetParams and both branches of LoadSubtipo. It does not set veiculosParametros,
        /// which GetData reads for every section.
        /// </summary>
        public RpmTempo(IRepository<TelemetriaHro> telemetriaHro, IRepository<TelemetriaHrom> telemetriaHrom, IRepository<Veiculos> veiculos, IRepository<Motoristas> motoristas, IFiltro filtro)
        {
            this.telemetriaHro = telemetriaHro;
            this.telemetriaHrom = telemetriaHrom;
            this.veiculos = veiculos;
            this.motoristas = motoristas;
            this._filtro = filtro;
        }

        /// <summary>
        /// Enough for GetParams and the vehicle branch of LoadSubtipo, since both query only
        /// telemetriaHro.
        /// </summary>
        public RpmTempo(IRepository<TelemetriaHro> telemetriaHro, IFiltro filtro)
        {
            this.telemetriaHro = telemetriaHro;
            this._filtro = filtro;
        }

        /// <summary>
        /// The only constructor that assigns every field that GetData reads, including
        /// veiculosParametros.
        /// </summary>
        public RpmTempo(IRepository<TelemetriaHro> telemetriaHro, IRepository<TelemetriaHrom> telemetriaHrom, IRepository<TelemetriaRo> telemetriaRo, IRepository<TelemetriaRom> telemetriaRom, IRepository<Veiculos> veiculos, IRepository<Motoristas> motoristas, IRepository<VeiculosParametros> veiculosParametros, IFiltro filtro)
        {
            this.telemetriaHro = telemetriaHro;
            this.telemetriaHrom = telemetriaHrom;
            this.telemetriaRo = telemetriaRo;
            this.telemetriaRom = telemetriaRom;
            this.veiculos = veiculos;
            this.motoristas = motoristas;
            this._filtro = filtro;

            this.veiculosParametros = veiculosParametros;
        }

        /// <summary>
        /// Builds the pages with GetData, renders each page's view data to HTML with the page's own
        /// charts, and assembles a portrait PDF. It then removes the converter's folder and returns
        /// the path built from Requisicao.
        /// </summary>
        public string GeneratePDF()
        {
            // GetData returns the PagesBaseViewModel container as IViewModel. The cast gives
            // access to getPages.
            var listaPages = GetData(true) as IBaseViewModel;
            var body = new List<IHtmlString>();

            // One converter is shared by every page, so all chart images go through the same
            // instance until deleteFolder. The timestamp has its slashes and colons removed before
            // it becomes part of the converter's name.
            var converter = new ConvertChart("RpmTempo" + DateTime.Now.ToString().Replace("/", "").Replace(":", ""));

            // Styles for the class names used in getHtmlRelatorio. tableAllBorders draws the top
            // and left border on the table and the right and bottom border on each cell, so
            // neighbouring cells share a single line. divData spaces the header block.
            var css = @"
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

            // Pages come back in the order GetData created them, which is the order of its
            // grouping. Each page carries both the "viewData" entry and the graphs dictionary that
            // getHtmlRelatorio needs.
            foreach (IBaseViewModel itemRelatorio in listaPages.getPages())
            {
                // GetData stores a RpmTempoViewData under "viewData" on every page, so this cast
                // matches what was put there.
                var relatorioJsonObj = (RpmTempoViewData)itemRelatorio.dados["viewData"];
                var htmlpagina = getHtmlRelatorio(relatorioJsonObj, itemRelatorio, converter);
                body.Add(new HtmlString(htmlpagina));
            }

            // The HTML of each page becomes part of one PDF, in list order.
            PDF pdf = new PDF(body);
            pdf.setOrientation("portrait");
            pdf.AddCss(css);
            pdf.setFileName("RPM x Tempo");
            pdf.setHeader("RPM x Tempo");
            pdf.GeneratePdf();

            // Runs only after GeneratePdf, so whatever the converter produced for the img sources
            // stays in place while the document is built.
            converter.deleteFolder();

            return pdf.GetUrlPath(Requisicao);
        }

        /// <summary>
        /// Método que retorna o HTML referente ao relatório de RPM x Tempo
        /// </summary>
        private string getHtmlRelatorio(RpmTempoViewData dados, IBaseViewModel page, ConvertChart converter)
        {
            // Builds the page by string concatenation: a header table with the page totals, then
            // one block per entry of dados.agrupados in list order, each with its chart images.
            var response = string.Empty;

            // The durations are seconds. The format below takes the hours from TotalHours, so they
            // keep counting past a day: 93784 s becomes 26:03:04.
            var tReg = TimeSpan.FromSeconds(dados.tempototal);
            var timeMov = TimeSpan.FromSeconds(dados.tempomovimento);
            var timeParado = TimeSpan.FromSeconds(dados.tempoparado);

            response +=
            @"
                    <div class='divData'>
                        <table style='width: 100%;' class='tableAllBorders'>
                            <tr>
                                <td style='text-align: center;font-weight: bold;' colspan='4'>";
            // Only the two known tipo values print a label. Any other value leaves the first cell
            // with just the period lines.
            if (dados.tipo.Equals(TIPO_VEICULO))
            {
                response += @"         VEÍCULO: " + dados.descricaoagrupador + "<br />";
            }
            else if (dados.tipo.Equals(TIPO_MOTORISTA))
            {
                response += @"         MOTORISTA: " + dados.codigoagrupador + " - " + dados.descricaoagrupador + "<br />";
            }
            // The selected period comes from the filter as DateTime values, formatted here. The
            // itinerary bounds arrive already formatted by GetData as the first and last record
            // times.
            response +=
            @"             PERÍODO SELECIONADO: " + dados.datainicio_selecionado.ToString("dd/MM/yy HH:mm") + @" até " + dados.datafinal_selecionado.ToString("dd/MM/yy HH:mm") + @"<br />
                                    PERÍODO DO ITINERÁRIO: " + dados.datainicio_itinerario + " até " + dados.datafinal_itinerario + @"<br />
                                </td>
                            </tr>
                            <tr style='margin-top: 2px;'>
                                <td style='font-weight: bold;' colspan='4'>
                                    INFORMAÇÕES DO VEÍCULO / TRAJETO
                                </td>
                            </tr>
                            <tr>
                                <td>Km do Período: <b>" + dados.hodometrocalc + @"</b></td>
                                <td>Vel. Máxima do Período: <b>" + dados.velocidademaxima + @"</b></td>
                                <td>Vel. Média em Movimento: <b>" + dados.velocidademedia.ToString("N") + @"</b></td>
                                <td>Vel. Média do Período: <b>" + dados.velocidademediaP.ToString("N") + @"</b></td>
                            </tr>
                            <tr>
                                <td>Horímetro: <b>" + string.Format("{0:00}:{1:00}:{2:00}", (int)tReg.TotalHours, tReg.Minutes, tReg.Seconds) + @" (100%)</b></td>
                                <td>Horím Mov: <b>" + string.Format("{0:00}:{1:00}:{2:00}", (int)timeMov.TotalHours, timeMov.Minutes, timeMov.Seconds) + " (" + dados.percmovimento.ToString("N") + @"%)</b></td>
                                <td>Horím Parado: <b>" + string.Format("{0:00}:{1:00}:{2:00}", (int)timeParado.TotalHours, timeParado.Minutes, timeParado.Seconds) + " (" + dados.percparado.ToString("N") + @"%)</b></td>
                                <td>Consumo: <b>" + dados.consumo_parcial + @"</b></td>
                            </tr>
                        </table>
                    </div>";

            // One block per section. In vehicle mode a section is a driver, and in driver mode it
            // is a vehicle.
            foreach (var agrupador in dados.agrupados)
            {
                var time = TimeSpan.FromSeconds(agrupador.tempototal);
                var timeMovAgrup = TimeSpan.FromSeconds(agrupador.tempomovimento);
                var timeParadoAgrup = TimeSpan.FromSeconds(agrupador.tempoparado);

                response +=
                @"<br/><br/><br/><br/>
                    <div class='titleFiltros' style='margin-top: 5px;'>
                        <table class='tableAllBorders' style='margin-top: 30px;'>
                            <tr>
                                <td style='font-weight: bold;' colspan='2'>";
                // The labels are the inverse of the header: a vehicle page lists drivers, and a
                // driver page lists vehicles.
                if (dados.tipo.Equals(TIPO_VEICULO))
                {
                    response += @"     <span>MOTORISTA: " + agrupador.descricaoagrupador + "</span>";
                }
                else if (dados.tipo.Equals(TIPO_MOTORISTA))
                {
                    response += @"     <span>VEÍCULO: " + agrupador.descricaoagrupador + "</span>";
                }
                response +=
                @"     </td>
                                <td style='text-align:right' colspan='2'>
                                    <span> Período: " + agrupador.datainicio_itinerario + " até " + agrupador.datafinal_itinerario + @"</span>
                                 </td>
                            </tr>
                            <tr style='margin-top: 2px;'>
                                <td style='font-weight: bold;' colspan='4'>
                                    INFORMAÇÕES DO VEÍCULO / TRAJETO
                                </td>
                            </tr>
                            <tr>
                                <td>Km do Período: <b>" + agrupador.hodometrocalc.ToString("N") + @"</b></td>
                                <td>Vel.Máxima do Período: <b>" + agrupador.velocidademaxima + @"</b></td>
                                <td>Vel.Média em Movimento: <b> " + agrupador.velocidademedia.ToString("N") + @"</b></td>
                                <td>Vel.Média do Período: <b>" + agrupador.velocidademediaP.ToString("N") + @"</b></td>
                            </tr>
                            <tr>
                                <td>Horímetro do Veículo: <b>" + string.Format("{0:00}:{1:00}:{2:00}", (int)time.TotalHours, time.Minutes, time.Seconds) + @" (100%) </b></td>
                                <td>Horím - Veíc em Mov: <b>" + string.Format("{0:00}:{1:00}:{2:00}", (int)timeMovAgrup.TotalHours, timeMovAgrup.Minutes, timeMovAgrup.Seconds) + "(" + agrupador.percmovimento.ToString("N") + @"%)</b></td>
                                <td>Horím - Veíc Parado: <b>" + string.Format("{0:00}:{1:00}:{2:00}", (int)timeParadoAgrup.TotalHours, timeParadoAgrup.Minutes, timeParadoAgrup.Seconds) + "(" + agrupador.percparado.ToString("N") + @"%)</b></td>
                                <td>Consumo: <b>" + agrupador.consumo_parcial + @"</b></td>
                            </tr>
                        </table>";
                // This lookup is not guarded. GetData adds a "grafico_ativo_" entry for every
                // section under the same codigoagrupador used here, so the key is present.
                response += @"
                        <table style='width: 100%; margin-top: 20px;'>
                            <tr>
                                <td><img src='" + converter.ConvertToImageTime(page.getGraphs()["grafico_ativo_" + agrupador.codigoagrupador], "grafico_ativo_" + agrupador.codigoagrupador, 450, 750, true) + "' /></td>";
                // The "grafico_inativo_" key exists only for sections with recorded pedal time.
                // Otherwise the dictionary indexer throws KeyNotFoundException, the exception is
                // swallowed, and the row holds a single image.
                try
                {
                    response += @"
                                <td><img src='" + converter.ConvertToImageTime(page.getGraphs()["grafico_inativo_" + agrupador.codigoagrupador], "grafico_inativo_" + agrupador.codigoagrupador, 450, 750, true) + "' /></td>";
                }
                catch (Exception) { }
                // Closes the image row and the section block on both paths, whether the second
                // image was added or not.
                response +=@" </tr>
                        </table>
                    </div>";
            }

            return response;
        }

        /// <summary>
        /// Método que retorna os dados para gerar o relatório de RPM x Tempo
        /// </summary>
        /// <returns></returns>
        public IViewModel GetData(Boolean export = false)
        {
            var paginas = new List<IBaseViewModel>();

            // "data" supplies the start as its value and the end as its second value, both parsed
            // by Convert.ToDateTime with the current culture. An empty subtipo still splits into
            // one empty string, so subTipo.Count is 1.
            var tipo = _filtro.PegarValorCampo("tipo");
            var subTipo = (_filtro.PegarValorCampo("subtipo").Split(',')).ToList();
            var datainicio = Convert.ToDateTime(_filtro.PegarValorCampo("data"));
            var datafinal = Convert.ToDateTime(_filtro.PegarValor2Campo("data"));
            // Collects rows from both tables in one shape, so the grouping below can treat them
            // alike.
            var telemetria = new List<TelemetriaAux>();

            // Telemetria Hrom
            var totalGroup = new List<AgrupadorAux>();
            // Hrom projection. The grouping key and codigo_motorista both take the driver code,
            // and the description is the driver's name. descricaoveiculo is left unset.
            Expression<Func<TelemetriaHrom, TelemetriaAux>> select1 =
                x => new TelemetriaAux()
                {
                    operacao = x.codigo_operacao,
                    codigo_veiculo = x.codigo_veiculo,
                    codigo_agrupador = x.codigo_motorista,
                    codigo_motorista = x.codigo_motorista,
                    dataHora = x.datahora,
                    qtde_freio_pe = x.qtde_freio_pe,
                    hodometrocalc = x.hodometro,
                    descricaoagrupador = x.Motorista.nome,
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
                    tempopedalacel5 = x.tempopedalacel5,
                };
            // Runs in both modes. In vehicle mode, getEspecificationsTelemetriaHrom reads the
            // subtipo list as vehicles.
            telemetria.AddRange(telemetriaHrom.Find(getEspecificationsTelemetriaHrom(), select1));

            // Telemetria Hro
            if (tipo.Equals(TIPO_VEICULO))
            {
                // Vehicle mode only: Hro rows are added on top of the Hrom rows already collected.
                var veiculosTelem = new List<string>();

                // Hro projection. The grouping key is the vehicle code as a string, and the
                // description joins identificador and descricao. codigo_motorista stays null,
                // which is why these rows form the unidentified-driver section later.
                Expression<Func<TelemetriaHro, TelemetriaAux>> select =
                x => new TelemetriaAux()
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
                    tempopedalacel5 = x.tempopedalacel5,
                };
                // Distinct vehicle codes already present in the Hrom rows, as strings so they can
                // be compared with the subtipo values.
                veiculosTelem = telemetria.GroupBy(x => new { x.codigo_veiculo }).Select(x => x.Key.codigo_veiculo.ToString()).ToList();
                // Se não há mais registros na Hrom para o tipo veículo e nos subtipos informados, consulta na Hro
                if (veiculosTelem.Count() < subTipo.Count())
                {
                    // When fewer vehicles came back than were requested, Hro is read only for the
                    // missing ones. For subtipo "10,11,12" with Hrom rows for 10 and 12, Except
                    // leaves ["11"], and the subTipos overload restricts the query to vehicle 11.
                    // The strings must match exactly.
                    telemetria.AddRange(telemetriaHro.Find(getEspecifications(subTipo.Except(veiculosTelem).ToList()),
                        select));
                }
                else
                {
                    // When every requested vehicle already appeared in Hrom, Hro is read with the
                    // normal filter. The dados overload adds one DataNot clause for each collected
                    // row's dataHora.
                    telemetria.AddRange(telemetriaHro.Find(getEspecifications(telemetria), select));
                }
            }

            if (tipo.Equals(TIPO_MOTORISTA))
            {
                // Driver mode: one group per driver code. Sum over the nullable columns ignores
                // nulls, so a group whose values are all null totals 0, which the zero guard below
                // then turns into 1.
                totalGroup = telemetria.GroupBy(x => new { x.codigo_agrupador }).Select(x => new
                    AgrupadorAux()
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
                        tempototal = x.Sum(g => g.tempototal),
                    }).ToList();
            }
            else if (tipo.Equals(TIPO_VEICULO))
            {
                // Vehicle mode: grouping by vehicle merges a vehicle's Hrom and Hro rows into one
                // page. The key cannot be codigo_agrupador, because that holds the driver code on
                // Hrom rows.
                totalGroup = telemetria.GroupBy(x => new { x.codigo_veiculo }).Select(x => new
                    AgrupadorAux()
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
                        tempototal = x.Sum(g => g.tempototal),
                    }).ToList();
            }

            // page numbers the pages from 0, and aux marks the last one. t numbers
            // unidentified-driver sections across all pages, so their chart keys stay distinct.
            int page = 0;
            int aux = totalGroup.Count;
            var ultimaPaginaDefault = false;
            int t = 0;
            // The vehicle list is loaded once and searched in memory for every page and section
            // description.
            var veiculosList = veiculos.List().ToList();

            // Each group becomes one page, in the order the grouping produced.
            foreach (var item in totalGroup)
            {
                var pagina = new BaseViewModel();
                var relatorio = new RpmTempoViewData();

                if (tipo.Equals(TIPO_MOTORISTA))
                    relatorio.descricaoagrupador = item.descricaoagrupador;
                else if (tipo.Equals(TIPO_VEICULO))
                {
                    // The page description comes from the vehicle of the group's first record. The
                    // vehicle must be in veiculosList for the following line to read its fields.
                    var veiculo = veiculosList.FirstOrDefault(x => x.codigo.Equals(item.agrupados.FirstOrDefault().codigo_veiculo));
                    relatorio.descricaoagrupador = veiculo.identificador + " " + veiculo.descricao;
                }

                relatorio.codigoagrupador = item.codigo_agrupador;
                relatorio.datainicio_selecionado = datainicio;
                relatorio.datafinal_selecionado = datafinal;
                // Start and end are the earliest and latest record times in the group, cast from
                // DateTime? and formatted dd/MM/yy HH:mm.
                relatorio.datainicio_itinerario = ((DateTime)item.datainicio).ToString("dd/MM/yy HH:mm");
                relatorio.datafinal_itinerario = ((DateTime)item.datafinal).ToString("dd/MM/yy HH:mm");
                relatorio.tipo = tipo;
                relatorio.hodometrocalc = ((decimal)(item.hodometrocalc));
                relatorio.velocidademaxima = (decimal)(item.velocidademaxima);
                relatorio.consumo_parcial = (int)(item.consumo_parcial);
                // A total or movement time of 0 becomes 1 second, so the percentage and speed
                // divisions below never divide by zero.
                relatorio.tempototal = item.tempototal == 0 ? 1 : (int)(item.tempototal);
                relatorio.tempomovimento = item.tempo_movimento == 0 ? 1 : (int)(item.tempo_movimento);
                // Stopped time is derived, not read. With a total of 3600 s and movement of 2700
                // s, tempoparado is 900, percmovimento is 75 and percparado is 25.
                relatorio.tempoparado = relatorio.tempototal - relatorio.tempomovimento;
                relatorio.percmovimento = 100.0M * relatorio.tempomovimento / (decimal)(relatorio.tempototal);
                relatorio.percparado = 100.0M - relatorio.percmovimento;
                // Distance per second of movement, scaled to an hour. A distance of 54 over 2700 s
                // of movement gives 72, and over the 3600 s total it gives 54 for
                // velocidademediaP.
                relatorio.velocidademedia = 3600.0M * ((decimal)(item.hodometrocalc)) / ((decimal)(relatorio.tempomovimento));
                relatorio.velocidademediaP = 3600.0M * ((decimal)(item.hodometrocalc)) / ((decimal)(relatorio.tempototal));

                // registros holds this page's sections, and relatorio.agrupados receives one
                // RpmTempoViewData per section.
                List<TelemetriaAux> registros = new List<TelemetriaAux>();
                relatorio.agrupados = new List<RpmTempoViewData>();

                // Charts for this page, keyed "grafico_ativo_" or "grafico_inativo_" plus the
                // section's codigoagrupador. getHtmlRelatorio rebuilds exactly these keys.
                var graphs = new Dictionary<String, JQChart>();

                if (tipo.Equals(TIPO_MOTORISTA))
                {
                    // Driver mode: the page's records are grouped by vehicle, and every counter
                    // and RPM and pedal band is summed per vehicle. All records share one driver
                    // here, so the ordering effectively follows operacao.
                    registros = item.agrupados.GroupBy(x => new { x.codigo_veiculo }).Select(x => new TelemetriaAux()
                    {
                        operacao = x.First().operacao,
                        codigo_veiculo = x.Key.codigo_veiculo,
                        codigo_agrupador = x.First().codigo_agrupador,
                        datainicio = x.Min(g => g.dataHora),
                        datafinal = x.Max(g => g.dataHora),
                        qtde_freio_pe = (x.Sum(g => g.qtde_freio_pe)),
                        hodometrocalc = (x.Sum(g => g.hodometrocalc)),
                        descricaoveiculo = x.First().descricaoveiculo,
                        descricaooperacao = x.First().descricaooperacao,
                        descricaoagrupador = x.First().descricaoagrupador,
                        velocidademaxima = x.Max(g => g.velocidademaxima),
                        consumo_parcial = (x.Sum(g => g.consumo_parcial)),
                        tempo_movimento = (x.Sum(g => g.tempo_movimento)),
                        tempo_movimento1 = (x.Sum(g => g.tempo_movimento1)),
                        tempo_movimento2 = (x.Sum(g => g.tempo_movimento2)),
                        tempo_movimento3 = (x.Sum(g => g.tempo_movimento3)),
                        tempo_movimento4 = (x.Sum(g => g.tempo_movimento4)),
                        tempototal = (x.Sum(g => g.tempototal)),
                        tempoprimeirogomo = x.First().tempototal,
                        tempoultimogomo = x.Last().tempototal,
                        tempofaixaverde = (x.Sum(g => g.tempofaixaverde)),
                        tempodentrofaixaverde = (x.Sum(g => g.tempodentrofaixaverde)),
                        qtde_freio_estacionamento = (x.Sum(g => g.qtde_freio_estacionamento)),
                        velocidade1 = (x.Sum(g => g.velocidade1)),
                        velocidade2 = (x.Sum(g => g.velocidade2)),
                        velocidade3 = (x.Sum(g => g.velocidade3)),
                        velocidade4 = (x.Sum(g => g.velocidade4)),
                        velocidade5 = (x.Sum(g => g.velocidade5)),
                        velocidade6 = (x.Sum(g => g.velocidade6)),
                        faixagiro1 = (x.Sum(g => g.faixagiro1)),
                        faixagiro2 = (x.Sum(g => g.faixagiro2)),
                        faixagiro3 = (x.Sum(g => g.faixagiro3)),
                        faixagiro4 = (x.Sum(g => g.faixagiro4)),
                        faixagiro5 = (x.Sum(g => g.faixagiro5)),

                        tempopedalacel1 = (x.Sum(g => g.tempopedalacel1)),
                        tempopedalacel2 = (x.Sum(g => g.tempopedalacel2)),
                        tempopedalacel3 = (x.Sum(g => g.tempopedalacel3)),
                        tempopedalacel4 = (x.Sum(g => g.tempopedalacel4)),
                        tempopedalacel5 = (x.Sum(g => g.tempopedalacel5))
                    }).OrderBy(x => x.codigo_agrupador).ThenBy(x => x.operacao).ToList();
                }
                else if (tipo.Equals(TIPO_VEICULO))
                {
                    // Vehicle mode: the page's records are grouped by driver. Hro rows have a null
                    // codigo_motorista, so they all collapse into one group, which the code below
                    // labels as an unidentified driver.
                    registros = item.agrupados.GroupBy(x => new { x.codigo_motorista }).Select(x => new TelemetriaAux()
                    {
                        operacao = x.First().operacao,
                        codigo_veiculo = x.First().codigo_veiculo,
                        codigo_agrupador = x.Key.codigo_motorista,
                        datainicio = x.Min(g => g.dataHora),
                        datafinal = x.Max(g => g.dataHora),
                        qtde_freio_pe = (x.Sum(g => g.qtde_freio_pe)),
                        hodometrocalc = (x.Sum(g => g.hodometrocalc)),
                        descricaoveiculo = x.First().descricaoveiculo,
                        descricaooperacao = x.First().descricaooperacao,
                        descricaoagrupador = x.First().descricaoagrupador,
                        velocidademaxima = x.Max(g => g.velocidademaxima),
                        consumo_parcial = (x.Sum(g => g.consumo_parcial)),
                        tempo_movimento = (x.Sum(g => g.tempo_movimento)),
                        tempo_movimento1 = (x.Sum(g => g.tempo_movimento1)),
                        tempo_movimento2 = (x.Sum(g => g.tempo_movimento2)),
                        tempo_movimento3 = (x.Sum(g => g.tempo_movimento3)),
                        tempo_movimento4 = (x.Sum(g => g.tempo_movimento4)),
                        tempototal = (x.Sum(g => g.tempototal)),
                        tempoprimeirogomo = x.First().tempototal,
                        tempoultimogomo = x.Last().tempototal,
                        tempofaixaverde = (x.Sum(g => g.tempofaixaverde)),
                        tempodentrofaixaverde = (x.Sum(g => g.tempodentrofaixaverde)),
                        qtde_freio_estacionamento = (x.Sum(g => g.qtde_freio_estacionamento)),
                        velocidade1 = (x.Sum(g => g.velocidade1)),
                        velocidade2 = (x.Sum(g => g.velocidade2)),
                        velocidade3 = (x.Sum(g => g.velocidade3)),
                        velocidade4 = (x.Sum(g => g.velocidade4)),
                        velocidade5 = (x.Sum(g => g.velocidade5)),
                        velocidade6 = (x.Sum(g => g.velocidade6)),
                        faixagiro1 = (x.Sum(g => g.faixagiro1)),
                        faixagiro2 = (x.Sum(g => g.faixagiro2)),
                        faixagiro3 = (x.Sum(g => g.faixagiro3)),
                        faixagiro4 = (x.Sum(g => g.faixagiro4)),
                        faixagiro5 = (x.Sum(g => g.faixagiro5)),

                        tempopedalacel1 = (x.Sum(g => g.tempopedalacel1)),
                        tempopedalacel2 = (x.Sum(g => g.tempopedalacel2)),
                        tempopedalacel3 = (x.Sum(g => g.tempopedalacel3)),
                        tempopedalacel4 = (x.Sum(g => g.tempopedalacel4)),
                        tempopedalacel5 = (x.Sum(g => g.tempopedalacel5)),
                    }).OrderBy(x => x.codigo_agrupador).ThenBy(x => x.operacao).ToList();
                }

                // Each grouped record becomes one section, with its own totals and charts.
                foreach (var registro in registros)
                {
                    var agrupado = new RpmTempoViewData();

                    var categorias = new List<string>();
                    // The vehicle must have a parameter row, because First throws
                    // InvalidOperationException when nothing matches. The parameter list is
                    // fetched again for every section.
                    var params_veiculo = veiculosParametros.List().First(v => v.codigo_veiculo == registro.codigo_veiculo);

                    // Axis labels are the band limits divided by 100, one label per faixagiro
                    // band. With giro1 1000 and giro2 1500 the first label is "10 - 15", and the
                    // fifth reads "Maior que" followed by giro5 / 100.
                    categorias.Add(string.Format("{0} - {1}", params_veiculo.giro1 / 100.0F, params_veiculo.giro2 / 100.0F));
                    categorias.Add(string.Format("{0} - {1}", params_veiculo.giro2 / 100.0F, params_veiculo.giro3 / 100.0F));
                    categorias.Add(string.Format("{0} - {1}", params_veiculo.giro3 / 100.0F, params_veiculo.giro4 / 100.0F));
                    categorias.Add(string.Format("{0} - {1}", params_veiculo.giro4 / 100.0F, params_veiculo.giro5 / 100.0F));
                    categorias.Add(string.Format("Maior que {0}", params_veiculo.giro5 / 100.0F));

                    if (tipo.Equals(TIPO_MOTORISTA))
                    {
                        // In driver mode a section is a vehicle. Its description comes from
                        // veiculosList, which must contain the code.
                        var veiculo = veiculosList.FirstOrDefault(x => x.codigo.Equals(registro.codigo_veiculo));
                        agrupado.descricaoagrupador = veiculo.identificador + " " + veiculo.descricao;
                        agrupado.codigoagrupador = registro.codigo_veiculo.ToString();
                    }
                    else if (tipo.Equals(TIPO_VEICULO))
                    {
                        // An empty or null driver code is labelled "Motorista não identificado".
                        // Its key becomes the current t, so the first such section is "0" and the
                        // next, on this or a later page, is "1".
                        agrupado.descricaoagrupador = string.IsNullOrEmpty(registro.codigo_agrupador) ? "Motorista não identificado" : registro.codigo_agrupador + " " + registro.descricaoagrupador;
                        agrupado.codigoagrupador = string.IsNullOrEmpty(registro.codigo_agrupador) ? t.ToString() : registro.codigo_agrupador;
                        if (string.IsNullOrEmpty(registro.codigo_agrupador))
                        {
                            // The record's own code is set to "0" after the key is taken. The
                            // chart IDs built below therefore read "0", while the dictionary key
                            // keeps the t value.
                            registro.codigo_agrupador = "0";
                            t++;
                        }
                    }

                    agrupado.datainicio_selecionado = datainicio;
                    agrupado.datafinal_selecionado = datafinal;
                    // Value is read directly, because every group has at least one record and so a
                    // Min and Max of dataHora.
                    agrupado.datainicio_itinerario = registro.datainicio.Value.ToString("dd/MM/yy HH:mm");
                    agrupado.datafinal_itinerario = registro.datafinal.Value.ToString("dd/MM/yy HH:mm");
                    agrupado.tipo = tipo;
                    agrupado.hodometrocalc = ((decimal)(registro.hodometrocalc));
                    agrupado.velocidademaxima = (decimal)(registro.velocidademaxima);
                    agrupado.consumo_parcial = (int)(registro.consumo_parcial);
                    // Same guard and derivations as for the page totals, applied to this section's
                    // sums.
                    agrupado.tempototal = registro.tempototal == 0 ? 1 : (int)(registro.tempototal);
                    agrupado.tempomovimento = registro.tempo_movimento == 0 ? 1 : (int)(registro.tempo_movimento);
                    agrupado.tempoparado = agrupado.tempototal - agrupado.tempomovimento;
                    agrupado.percmovimento = 100.0M * agrupado.tempomovimento / (decimal)(agrupado.tempototal);
                    agrupado.percparado = 100.0M - agrupado.percmovimento;
                    agrupado.velocidademedia = 3600.0M * ((decimal)(registro.hodometrocalc)) / ((decimal)(agrupado.tempomovimento));
                    agrupado.velocidademediaP = 3600.0M * ((decimal)(registro.hodometrocalc)) / ((decimal)(agrupado.tempototal));

                    // When any pedal band has time, two charts are built: active and inactive
                    // pedal. Otherwise a single RPM chart is built under the active key.
                    if ((registro.tempopedalacel1 > 0) || (registro.tempopedalacel2 > 0) || (registro.tempopedalacel3 > 0) || (registro.tempopedalacel4 > 0) || (registro.tempopedalacel5 > 0))
                    {
                        #region Gráfico Ativo
                        // Column chart over the five RPM bands, comparing the time in each band
                        // with the time the accelerator was active in it.
                        var chartAtivo = new JQChart
                        {
                            Type = ChartType.Column,
                            ID = "graph_ativo_" + registro.codigo_veiculo + "_" + registro.codigo_agrupador,
                            Title = new ChartTitleSettings
                            {
                                Text = "RPM x Acelerador ativo x Tempo"
                            },
                            XAxis = new List<ChartXAxisSettings>
                            {
                                new ChartXAxisSettings
                                {
                                    // The same categorias list instance is shared by every chart
                                    // of this section.
                                    Categories = categorias
                                }
                            },
                            YAxis = new List<ChartYAxisSettings>
                            {
                                new ChartYAxisSettings
                                {
                                    // Y values are seconds. The JavaScript tooltip splits them
                                    // into hours, minutes and seconds, so 3725 shows as 01:02:05,
                                    // while the column labels show only 01:02.
                                    Title = new ChartTitleSettings
                                    {
                                        Text = "Tempo"
                                    },
                                    Labels = new ChartLabelSettings
                                    {
                                        Formatter = "function() {return this.value;}"
                                    },
                                    Min = 0
                                }
                            },
                            Legend = new ChartLegendSettings
                            {
                                Layout = ChartLegendLayout.horizontal,
                                BackgroundColor = "#FFFFFF",
                                Align = ChartHorizontalAlign.center,
                                VerticalAlign = ChartVerticalAlign.bottom,
                                X = 0,
                                Y = 0,
                                Floating = false,
                                Shadow = true
                            },
                            Series = new List<ChartSeriesSettings> 
                            {
                                new ChartSeriesSettings
                                {
                                    // First series: seconds spent in each RPM band, cast from the
                                    // nullable band sums.
                                    Stack = "0",
                                    Name = "Giro Motor (RPM) x100",
                                    Data = new List<ChartPoint>().FromCollection(new List<int>() { (int)registro.faixagiro1, (int)registro.faixagiro2, (int)registro.faixagiro3, (int)registro.faixagiro4, (int)registro.faixagiro5 }),
                                    Color = "#4572a7"
                                },
                                new ChartSeriesSettings
                                {
                                    Stack = "0",
                                    Name = "Acelerador Ativo",
                                    Data = new List<ChartPoint>().FromCollection(new List<int>() { registro.tempopedalacel1, registro.tempopedalacel2, registro.tempopedalacel3, registro.tempopedalacel4, registro.tempopedalacel5 }),
                                    Color = "#5ebd7e"
                                }
                            },
                            ToolTip = new ChartToolTipSettings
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
                            },
                            Width = (int)(totalWidth * 0.50),
                            PlotOptions = new ChartPlotOptionsSettings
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
                            },
                            Exporting = { enabled = false }
                        };

                        // The key uses agrupado.codigoagrupador and not the chart ID, because
                        // getHtmlRelatorio looks charts up by that code. Dictionary.Add throws if
                        // the key already exists.
                        graphs.Add("grafico_ativo_" + agrupado.codigoagrupador, chartAtivo);
                        #endregion

                        #region Gráfico Inativo
                        // Same layout as the active chart, with the second series showing time in
                        // each band without the accelerator active.
                        var chartInativo = new JQChart
                        {
                            Type = ChartType.Column,
                            ID = "graph_inativo_" + registro.codigo_veiculo + "_" + registro.codigo_agrupador,
                            Title = new ChartTitleSettings
                            {
                                Text = "RPM x Acelerador inativo x Tempo"
                            },
                            XAxis = new List<ChartXAxisSettings>
                            {
                                new ChartXAxisSettings
                                {
                                    // Reuses the same five band labels as the active chart, so
                                    // both images line up column for column.
                                    Categories = categorias
                                }
                            },
                            YAxis = new List<ChartYAxisSettings>
                            {
                                new ChartYAxisSettings
                                {
                                    // Same seconds-based axis and formatters as the active chart.
                                    Title = new ChartTitleSettings
                                    {
                                        Text = "Tempo"
                                    },
                                    Labels = new ChartLabelSettings
                                    {
                                        Formatter = "function() {return this.value;}"
                                    },
                                    Min = 0
                                }
                            },
                            Legend = new ChartLegendSettings
                            {
                                Layout = ChartLegendLayout.horizontal,
                                BackgroundColor = "#FFFFFF",
                                Align = ChartHorizontalAlign.center,
                                VerticalAlign = ChartVerticalAlign.bottom,
                                X = 0,
                                Y = 0,
                                Floating = false,
                                Shadow = true
                            },
                            Series = new List<ChartSeriesSettings> 
                            {
                                new ChartSeriesSettings
                                {
                                    // Inactive time is band time minus active pedal time per band:
                                    // 600 s in a band with 450 s active gives 150.
                                    Stack = "0",
                                    Name = "Giro Motor (RPM) x100",
                                    Data = new List<ChartPoint>().FromCollection(new List<int>() { (int)registro.faixagiro1, (int)registro.faixagiro2, (int)registro.faixagiro3, (int)registro.faixagiro4, (int)registro.faixagiro5 }),
                                    Color = "#4572a7"
                                },
                                new ChartSeriesSettings
                                {
                                    Stack = "0",
                                    Name = "Acelerador Inativo",
                                    Data = new List<ChartPoint>().FromCollection(new List<int>() { (int)registro.faixagiro1-registro.tempopedalacel1, (int)registro.faixagiro2-registro.tempopedalacel2, (int)registro.faixagiro3-registro.tempopedalacel3, (int)registro.faixagiro4-registro.tempopedalacel4, (int)registro.faixagiro5-registro.tempopedalacel5 }),
                                    Color = "#9c9c9c"
                                }
                            },
                            ToolTip = new ChartToolTipSettings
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
                            },
                            Width = (int)(totalWidth * 0.50),
                            PlotOptions = new ChartPlotOptionsSettings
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
                            },
                            Exporting = { enabled = false }
                        };

                        // The only place an inactive key is added, which is why getHtmlRelatorio
                        // guards its lookup.
                        graphs.Add("grafico_inativo_" + agrupado.codigoagrupador, chartInativo);
                        #endregion
                    }
                    else
                    {
                        // Without pedal data the single chart is stored under the active key, so
                        // the unguarded lookup in getHtmlRelatorio still finds it for every
                        // section.
                        var chart = new JQChart
                        {
                            Type = ChartType.Column,
                            ID = "graph_ativo_" + registro.codigo_veiculo + "_" + registro.codigo_agrupador,
                            Title = new ChartTitleSettings
                            {
                                Text = "RPM x Tempo"
                            },
                            XAxis = new List<ChartXAxisSettings>
                            {
                                new ChartXAxisSettings
                                {
                                    // Same band labels as the pedal charts.
                                    Categories = categorias
                                }
                            },
                            YAxis = new List<ChartYAxisSettings>
                            {
                                new ChartYAxisSettings
                                {
                                    Title = new ChartTitleSettings
                                    {
                                        Text = "Tempo"
                                    },
                                    Labels = new ChartLabelSettings
                                    {
                                        Formatter = "function() {return this.value;}"
                                    },
                                    Min = 0
                                }
                            },
                            Legend = new ChartLegendSettings
                            {
                                Layout = ChartLegendLayout.horizontal,
                                BackgroundColor = "#FFFFFF",
                                Align = ChartHorizontalAlign.center,
                                VerticalAlign = ChartVerticalAlign.bottom,
                                X = 0,
                                Y = 0,
                                Floating = false,
                                Shadow = true
                            },
                            Series = new List<ChartSeriesSettings> 
                            {
                                new ChartSeriesSettings
                                {
                                    // The only series here is the band time, since no pedal values
                                    // were recorded.
                                    Stack = "0",
                                    Name = "Giro Motor (RPM) x100",
                                    Data = new List<ChartPoint>().FromCollection(new List<int>() { (int)registro.faixagiro1, (int)registro.faixagiro2, (int)registro.faixagiro3, (int)registro.faixagiro4, (int)registro.faixagiro5 }),
                                    Color = "#4572a7"
                                }
                            },
                            ToolTip = new ChartToolTipSettings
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
                            },
                            Width = (int)(totalWidth * 0.50),
                            PlotOptions = new ChartPlotOptionsSettings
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
                            },
                            Exporting = { enabled = false }
                        };

                        // Same key pattern as the active chart in the other branch.
                        graphs.Add("grafico_ativo_" + agrupado.codigoagrupador, chart);
                    }

                    // Sections are added in the order of registros.
                    relatorio.agrupados.Add(agrupado);
                }

                // The page carries both the charts and the view data. GeneratePDF and
                // getHtmlRelatorio read both from it.
                pagina.setGraphs(graphs);
                pagina.dados.Add("viewData", relatorio);
                pagina.indexPagina = page;
                // With 3 groups aux is 3, so pages 0, 1 and 2 are created and only page 2 is
                // flagged as last.
                pagina.ultimaPagina = page == aux - 1;
                ultimaPaginaDefault = pagina.ultimaPagina;
                paginas.Add(pagina);
                page++;
            }

            // Monta o container de páginas acima
            var listaPages = new PagesBaseViewModel(paginas);
            // Takes the flag of the last page built, which is true when any group existed and
            // false when there were none.
            listaPages.ultimaPagina = ultimaPaginaDefault;
            // Uses the property and not the local counter.
            if (this.page.HasValue) listaPages.indexPagina = (int)this.page;
            // Title entry on the container itself, next to the pages.
            listaPages.dados.Add("Titulo", "RPM x Tempo");

            return listaPages;
        }

        /// <summary>
        /// Reserves 25 units from the given width, and each chart uses half of the rest. A width of
        /// 1025 gives totalWidth 1000 and charts 500 wide.
        /// </summary>
        public void setTotalWidth(int width)
        {
            totalWidth = width - 25;
        }

        /// <summary>
        /// Método que retorna os parâmetros do filtro do relatório
        /// </summary>
        /// <returns></returns>
        public IViewModel GetParams()
        {
            // Builds the data for the filter form: the type options and the vehicles with Hro data
            // in the last hour.
            IBaseViewModel response = new BaseViewModel();

            // Vehicles is the preselected type.
            var tipos = new List<SelectListItem>() {
                new SelectListItem(){
                    Text = "Motoristas",
                    Value = TIPO_MOTORISTA
                },
                new SelectListItem(){
                    Text = "Veículos",
                    Value = TIPO_VEICULO,
                    Selected = true
                }
            };

            response.dados.Add("tipos", tipos);

            var listagemVeiculos = new List<SelectListItem>();

            Expression<Func<TelemetriaHro, object>> select =
                    x => (x.Veiculo);

            // The window runs from the start of the previous hour to the start of the current one.
            // At 14:37 it is 13:00:00 to 14:00:00, with the date written by ToShortDateString in
            // the current culture.
            var agora = DateTime.Now;
            var umaHoraAntes = agora.AddHours(-1);
            String dataI = umaHoraAntes.ToShortDateString() + " " + umaHoraAntes.Hour.ToString() + ":00:00";
            String dataF = agora.ToShortDateString() + " " + agora.Hour.ToString() + ":00:00";
            // Writes the window into the shared filter, so getEspecifications below applies it,
            // and so does any later query on the same instance.
            _filtro.AddFiltro("data", dataI, dataF, "entre", "");

            // Each matching Hro row yields its Veiculo through the projection, which the loop
            // reads as Veiculos.
            foreach (Veiculos veiculo in telemetriaHro.Find(getEspecifications(), select))
            {
                listagemVeiculos.Add(new SelectListItem()
                {
                    Text = veiculo.identificador + " | " + veiculo.placa + " | " + veiculo.descricao,
                    Value = veiculo.codigo.ToString()
                });
            }

            // Options are sorted by their display text.
            response.dados.Add("veiculos", listagemVeiculos.OrderBy(x => x.Text).ToList());

            return response;
        }

        /// <summary>
        /// Static type options headed by a "nenhum" placeholder. Reads no field, so any constructor
        /// works.
        /// </summary>
        public Dictionary<string, List<SelectListItem>> LoadTipo()
        {
            var lista = new Dictionary<string, List<SelectListItem>>();

            var tipo = new List<SelectListItem>()
            {
                 new SelectListItem()
                 {
                     Text = "Selecionar",
                     Value = "nenhum"
                 },
                 new SelectListItem()
                 {
                     Text = "Motoristas",
                     Value = TIPO_MOTORISTA
                 },
                 new SelectListItem()
                 {
                     Text = "Veículos",
                     Value = TIPO_VEICULO
                 }
            };
            lista.Add("tipo", tipo);

            return lista;
        }

        /// <summary>
        /// Lists the subtype options for the current "tipo" filter value: vehicles with Hro rows,
        /// or drivers with Hrom rows. Any other value returns an empty list under "subtipo".
        /// </summary>
        public Dictionary<string, List<SelectListItem>> LoadSubtipo()
        {
            var lista = new Dictionary<string, List<SelectListItem>>();

            var subtipo = new List<SelectListItem>();

            var tipo = _filtro.PegarValorCampo("tipo");

            // Vehicle branch: collects the vehicle codes from Hro rows that match the filter, then
            // loads the vehicles with those codes.
            if (tipo.Equals(TIPO_VEICULO))
            {
                Expression<Func<TelemetriaHro, TelemetriaPorHora.VeiculoAux>> select1 =
                    x => new TelemetriaPorHora.VeiculoAux()
                    {
                        codigo = (int)x.codigo_veiculo
                    };
                // The codes may repeat, since one comes per matching row. Contains only tests
                // membership, so repeats do not duplicate vehicles.
                var registros = (telemetriaHro.Find(getEspecifications(), select1)).Select(x => x.codigo).ToList();
                Expression<Func<Veiculos, bool>> select = x => registros.Contains(x.codigo);
                subtipo = veiculos.List(select).ToList().Select(x => new SelectListItem()
                {
                    Text = x.identificador + " | " + x.placa + " | " + x.descricao,
                    Value = x.codigo.ToString()
                }).ToList();
            }
            else if (tipo.Equals(TIPO_MOTORISTA))
            {
                // Driver branch: the same two-step lookup using Hrom rows and driver codes.
                Expression<Func<TelemetriaHrom, TelemetriaPorHora.MotoristaAux>> select =
                    x => new TelemetriaPorHora.MotoristaAux()
                    {
                        codigo = x.codigo_motorista
                    };
                var registros = (telemetriaHrom.Find(getEspecificationsTelemetriaHrom(), select)).Select(x => x.codigo).ToList();
                Expression<Func<Motoristas, bool>> select1 = x => registros.Contains(x.codigo);
                // The option value is the driver code itself, a string, which the text also shows
                // after "RFID".
                subtipo = motoristas.List(select1).ToList().Select(x => new SelectListItem()
                {
                    Text = "Matrícula " + x.matricula + " - " + x.nome + " - RFID " + x.codigo,
                    Value = x.codigo
                }).ToList();
            }

            // Stored under "subtipo" in both branches, and empty when tipo matched neither.
            lista.Add("subtipo", subtipo);

            return lista;
        }

        /// <summary>
        /// Starts from rows with a vehicle and adds an And clause for each filter field that has a
        /// value and the expected filter type. A field with a different filter type adds nothing.
        /// </summary>
        private IEspecificacao<TelemetriaHro> getEspecifications()
        {
            var especificacao = EspecificacaoTelemetriaHro.VeiculosNotNull();

            #region "FILTROS"

            //  Empresas
            if (_filtro.CampoContemValor("empresas"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("empresas");
                var valorFiltro = _filtro.PegarValorCampo("empresas");

                if (tipoFiltro.Equals("lista"))
                {
                    // The value is JSON, for example "[1,2]". An empty array adds no company
                    // restriction.
                    var lista = JsonConvert.DeserializeObject<List<Int32>>(valorFiltro);
                    if (lista.Count > 0)
                    {
                        especificacao = especificacao.And(EspecificacaoTelemetriaHro.ListaEmpresas(lista));
                    }
                }
            }

            // Subtipo
            if (_filtro.CampoContemValor("subTipo"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("subTipo");
                var valorFiltro = _filtro.PegarValorCampo("subTipo");

                if (tipoFiltro.Equals("lista"))
                {
                    // A comma-separated list of vehicle codes kept as strings, for example "10,11"
                    // becomes ["10","11"].
                    var lista = valorFiltro.Split(',').ToList();
                    especificacao = especificacao.And(EspecificacaoTelemetriaHro.ListaVeiculos(lista));
                }
            }


            // Data
            if (_filtro.CampoContemValor("data"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("data");
                var valorFiltro = _filtro.PegarValorCampo("data");

                if (tipoFiltro.Equals("entre"))
                {
                    var datafinal = _filtro.PegarValor2Campo("data");
                    // Both bounds are parsed with the current culture.
                    especificacao = especificacao.And(EspecificacaoTelemetriaHro.DataEntre(Convert.ToDateTime(valorFiltro), Convert.ToDateTime(datafinal)));
                }
            }

            // DataHora
            if (_filtro.CampoContemValor("dataHora"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("dataHora");
                var valorFiltro = _filtro.PegarValorCampo("dataHora");

                if (tipoFiltro.Equals("entre"))
                {
                    var datafinal = _filtro.PegarValor2Campo("dataHora");
                    // When "data" and "dataHora" are both set, both ranges apply together, so only
                    // their overlap matches.
                    especificacao = especificacao.And(EspecificacaoTelemetriaHro.DataEntre(Convert.ToDateTime(valorFiltro), Convert.ToDateTime(datafinal)));
                }
            }

            #endregion

            return especificacao;
        }

        /// <summary>
        /// Same filters as the parameterless overload, plus one DataNot clause per collected
        /// record. With 500 collected rows the specification gains 500 clauses.
        /// </summary>
        private IEspecificacao<TelemetriaHro> getEspecifications(List<TelemetriaAux> dados)
        {
            var especificacao = EspecificacaoTelemetriaHro.VeiculosNotNull();

            #region "FILTROS"

            //  Empresas
            if (_filtro.CampoContemValor("empresas"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("empresas");
                var valorFiltro = _filtro.PegarValorCampo("empresas");

                if (tipoFiltro.Equals("lista"))
                {
                    var lista = JsonConvert.DeserializeObject<List<Int32>>(valorFiltro);
                    if (lista.Count > 0)
                    {
                        especificacao = especificacao.And(EspecificacaoTelemetriaHro.ListaEmpresas(lista));
                    }
                }
            }

            // Data
            if (_filtro.CampoContemValor("data"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("data");
                var valorFiltro = _filtro.PegarValorCampo("data");

                if (tipoFiltro.Equals("entre"))
                {
                    var datafinal = _filtro.PegarValor2Campo("data");
                    especificacao = especificacao.And(EspecificacaoTelemetriaHro.DataEntre(Convert.ToDateTime(valorFiltro), Convert.ToDateTime(datafinal)));
                }
            }

            // Subtipo
            if (_filtro.CampoContemValor("subTipo"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("subTipo");
                var valorFiltro = _filtro.PegarValorCampo("subTipo");

                if (tipoFiltro.Equals("lista"))
                {
                    var lista = valorFiltro.Split(',').ToList();
                    especificacao = especificacao.And(EspecificacaoTelemetriaHro.ListaVeiculos(lista));
                }
            }

            // DataHora
            if (_filtro.CampoContemValor("dataHora"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("dataHora");
                var valorFiltro = _filtro.PegarValorCampo("dataHora");

                if (tipoFiltro.Equals("entre"))
                {
                    var datafinal = _filtro.PegarValor2Campo("dataHora");
                    especificacao = especificacao.And(EspecificacaoTelemetriaHro.DataEntre(Convert.ToDateTime(valorFiltro), Convert.ToDateTime(datafinal)));
                }
            }

            if (dados.Any())
            {
                dados.ForEach(dado =>
                {
                    // Casts dataHora from DateTime?, so each record must carry a time.
                    especificacao = especificacao.And(EspecificacaoTelemetriaHro.DataNot((DateTime)dado.dataHora));
                });
            }

            #endregion

            return especificacao;
        }

        /// <summary>
        /// Like the parameterless overload, but the vehicle restriction comes from the subTipos
        /// argument instead of the filter. An empty list leaves the vehicles unrestricted.
        /// </summary>
        private IEspecificacao<TelemetriaHro> getEspecifications(List<String> subTipos)
        {
            var especificacao = EspecificacaoTelemetriaHro.VeiculosNotNull();

            #region "FILTROS"

            //  Empresas
            if (_filtro.CampoContemValor("empresas"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("empresas");
                var valorFiltro = _filtro.PegarValorCampo("empresas");

                if (tipoFiltro.Equals("lista"))
                {
                    var lista = JsonConvert.DeserializeObject<List<Int32>>(valorFiltro);
                    if (lista.Count > 0)
                    {
                        especificacao = especificacao.And(EspecificacaoTelemetriaHro.ListaEmpresas(lista));
                    }
                }
            }

            // Subtipo
            if (subTipos.Any())
            {
                especificacao = especificacao.And(EspecificacaoTelemetriaHro.ListaVeiculos(subTipos));
            }

            // Data
            if (_filtro.CampoContemValor("data"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("data");
                var valorFiltro = _filtro.PegarValorCampo("data");

                if (tipoFiltro.Equals("entre"))
                {
                    var datafinal = _filtro.PegarValor2Campo("data");
                    especificacao = especificacao.And(EspecificacaoTelemetriaHro.DataEntre(Convert.ToDateTime(valorFiltro), Convert.ToDateTime(datafinal)));
                }
            }

            // DataHora
            if (_filtro.CampoContemValor("dataHora"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("dataHora");
                var valorFiltro = _filtro.PegarValorCampo("dataHora");

                if (tipoFiltro.Equals("entre"))
                {
                    var datafinal = _filtro.PegarValor2Campo("dataHora");
                    especificacao = especificacao.And(EspecificacaoTelemetriaHro.DataEntre(Convert.ToDateTime(valorFiltro), Convert.ToDateTime(datafinal)));
                }
            }

            #endregion

            return especificacao;
        }

        /// <summary>
        /// Starts from rows with a driver and applies the company, date and subtype filters to
        /// Hrom.
        /// </summary>
        private IEspecificacao<TelemetriaHrom> getEspecificationsTelemetriaHrom()
        {
            var especificacao = EspecificacaoTelemetriaHrom.MotoristaNotNull();

            #region "FILTROS"

            //  Empresas
            if (_filtro.CampoContemValor("empresas"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("empresas");
                var valorFiltro = _filtro.PegarValorCampo("empresas");

                if (tipoFiltro.Equals("lista"))
                {
                    var lista = JsonConvert.DeserializeObject<List<Int32>>(valorFiltro);
                    if (lista.Count > 0)
                    {
                        especificacao = especificacao.And(EspecificacaoTelemetriaHrom.ListaEmpresas(lista));
                    }
                }
            }

            // Data
            if (_filtro.CampoContemValor("data"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("data");
                var valorFiltro = _filtro.PegarValorCampo("data");

                if (tipoFiltro.Equals("entre"))
                {
                    var datafinal = _filtro.PegarValor2Campo("data");
                    especificacao = especificacao.And(EspecificacaoTelemetriaHrom.DataEntre(Convert.ToDateTime(valorFiltro), Convert.ToDateTime(datafinal)));
                }
            }

            // Subtipo
            if (_filtro.CampoContemValor("subTipo"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("subTipo");
                var valorFiltro = _filtro.PegarValorCampo("subTipo");

                if (tipoFiltro.Equals("lista"))
                {
                    var lista = valorFiltro.Split(',').ToList();
                    // The subtype list is read as driver codes in driver mode and as vehicle codes
                    // in vehicle mode, choosing ListaMotoristas or ListaMotoristasVeiculos.
                    var tipo = _filtro.PegarValorCampo("tipo");

                    if (tipo.Equals(TIPO_MOTORISTA))
                    {
                        especificacao = especificacao.And(EspecificacaoTelemetriaHrom.ListaMotoristas(lista));
                    }
                    else if (tipo.Equals(TIPO_VEICULO))
                    {
                        especificacao = especificacao.And(EspecificacaoTelemetriaHrom.ListaMotoristasVeiculos(lista));
                    }
                }
            }

            // DataHora
            if (_filtro.CampoContemValor("dataHora"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("dataHora");
                var valorFiltro = _filtro.PegarValorCampo("dataHora");

                if (tipoFiltro.Equals("entre"))
                {
                    var datafinal = _filtro.PegarValor2Campo("dataHora");
                    especificacao = especificacao.And(EspecificacaoTelemetriaHrom.DataEntre(Convert.ToDateTime(valorFiltro), Convert.ToDateTime(datafinal)));
                }
            }

            #endregion

            return especificacao;
        }

        /// <summary>
        /// Classe auxiliar que retorna os viewdata
        /// </summary>
        public class RpmTempoViewData
        {
            /// <summary>
            /// One shape serves both a page header and each of its sections. Sections leave
            /// agrupados null, and only pages fill it.
            /// </summary>
            public RpmTempoViewData() { }

            public string descricaoagrupador { get; set; }
            public string codigoagrupador { get; set; }
            public string descricaoveiculo { get; set; }
            public int codigoveiculo { get; internal set; }
            public DateTime datainicio_selecionado { get; set; }
            public DateTime datafinal_selecionado { get; set; }
            public String datainicio_itinerario { get; set; }
            public String datafinal_itinerario { get; set; }
            public string tipo { get; set; }
            public decimal hodometrocalc { get; set; }
            public decimal velocidademaxima { get; set; }
            public int consumo_parcial { get; set; }
            /// <summary>
            /// tempototal, tempomovimento and tempoparado are seconds, read by TimeSpan.FromSeconds
            /// in getHtmlRelatorio. As built in GetData, tempototal and tempomovimento are at least
            /// 1.
            /// </summary>
            public int tempototal { get; set; }
            public int tempomovimento { get; set; }
            public int tempoparado { get; set; }
            public decimal percmovimento { get; set; }
            public decimal percparado { get; set; }
            public decimal velocidademedia { get; set; }
            public decimal velocidademediaP { get; set; }
            /// <summary>
            /// Set only on page-level instances, one entry per section, in the order rendered.
            /// </summary>
            public List<RpmTempoViewData> agrupados { get; set; }
        }

        /// <summary>
        /// Classe de Agrupamento
        /// </summary>
        public class AgrupadorAux
        {
            #region Métodos de Acesso

            /// <summary>
            /// Per-page group: the raw records of one driver or vehicle, plus their sums over
            /// nullable columns.
            /// </summary>
            public List<TelemetriaAux> agrupados { get; set; }

            public string codigo_agrupador { get; set; }

            public int? consumo_parcial { get; set; }

            public DateTime? datafinal { get; set; }

            public DateTime? datainicio { get; set; }

            public string descricaoagrupador { get; set; }

            public Decimal? hodometrocalc { get; set; }

            /// <summary>
            /// tempototal of the first and last record in the group, in query order.
            /// </summary>
            public int? tempoprimeirogomo { get; set; }

            public int? tempototal { get; set; }

            public int? tempoultimogomo { get; set; }

            public int? tempo_movimento { get; set; }

            public int? velocidademaxima { get; set; }

            #endregion
        }

        /// <summary>
        /// One flattened telemetry row from either table. GetData reuses the same type for
        /// per-section sums, which also fill datainicio and datafinal.
        /// </summary>
        public class TelemetriaAux
        {
            #region Métodos de Acesso

            public int? operacao { get; set; }
            public int? codigo_veiculo { get; set; }
            /// <summary>
            /// Driver code on Hrom rows and vehicle code as a string on Hro rows. On a section it
            /// holds the key of that section's grouping.
            /// </summary>
            public string codigo_agrupador { get; set; }
            public string identificador_agrupador { get; set; }
            public DateTime? dataHora { get; set; }
            /// <summary>
            /// Empty on raw rows. Set only on section aggregates, as the min and max dataHora.
            /// </summary>
            public DateTime? datainicio { get; set; }
            public DateTime? datafinal { get; set; }
            public int? qtde_freio_pe { get; set; }
            public Decimal? hodometrocalc { get; set; }
            public string descricaoveiculo { get; set; }
            public string descricaooperacao { get; set; }
            public string descricaoagrupador { get; set; }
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
            /// Seconds in each of the five RPM bands, matching the five axis labels built from
            /// giro1 to giro5.
            /// </summary>
            public int? faixagiro1 { get; set; }
            public int? faixagiro2 { get; set; }
            public int? faixagiro3 { get; set; }
            public int? faixagiro4 { get; set; }
            public int? faixagiro5 { get; set; }

            /// <summary>
            /// Non-nullable, so a row without pedal data sums as 0. That makes the pedal check in
            /// GetData choose the single-chart branch.
            /// </summary>
            public int tempopedalacel1 { get; set; }
            public int tempopedalacel2 { get; set; }
            public int tempopedalacel3 { get; set; }
            public int tempopedalacel4 { get; set; }
            public int tempopedalacel5 { get; set; }

            /// <summary>
            /// Filled only by the Hrom projection. Vehicle-mode sections are grouped on it.
            /// </summary>
            public String codigo_motorista { get; set; }
            #endregion
        }
    }
}
