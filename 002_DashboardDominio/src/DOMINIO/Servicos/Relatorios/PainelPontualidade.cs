/*
 * Builds a punctuality dashboard for terminal trips over a filtered period. GetData loads trip
 * rows through a specification that getEspecificationsLinhasTerminais composes from the shared
 * filter. It splits the rows into three groups: rows with alarm flags, rows fully realized without
 * flags, and pending rows. Pending rows are then judged inside or outside tolerance by comparing
 * expected times plus a tolerance against the current clock. Link descriptions, alarm texts and
 * tolerances come from further repositories, and the resulting buckets fill a view data object and
 * four jqChart definitions placed in the returned view model. GetFilter describes the period
 * filter the page offers, and setTotalWidth can set the width of the wide chart before GetData
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Specifications.Relatorios;
using Dashboard.Dominio.ViewModel;
using Newtonsoft.Json;
using Trirand.Web.Mvc;


namespace Dashboard.Dominio.Servicos.Relatorios
{
    /// <summary>
    /// Holds one filter and a set of repositories for a request. Every method reads the same filter
    /// instance, so it must already carry the user's choices when GetData or the specification
    /// builder runs.
    /// </summary>
    public class PainelPontualidade : Services
    {
        /// <summary>
        /// Read by GetData for the "periodo" field and by getEspecificationsLinhasTerminais for
        /// "empresas" and "periodo". Both constructors set it.
        /// </summary>
        private IFiltro filtro;
        /// <summary>
        /// Queried twice in GetData: first with the composed specification for the rows themselves,
        /// then by date for the terminal and group pairs used to resolve each row's next terminal.
        /// </summary>
        private IRepository<LinhasTerminais> linhasTerminais;
        /// <summary>
        /// Loaded whole into memory once per GetData call. Each entry ties a start group to an end
        /// group and may carry its own late-arrival and late-departure tolerances and a
        /// description.
        /// </summary>
        private IRepository<LinhasEnlaces> linhasEnlaces;
        /// <summary>
        /// Looked up by the arrival vehicle's company code to get the default tolerances for
        /// pending rows.
        /// </summary>
        private IRepository<Empresas> empresas;
        /// <summary>
        /// Queried once per GetData call for all alarm rows together. The results are then filtered
        /// in memory for each row.
        /// </summary>
        private IRepository<AlarmesOperacao> alarmes;
        /// <summary>
        /// Looked up by key once per alarm, and supplies the " - description" tail of the alarm
        /// text when found.
        /// </summary>
        private IRepository<AlarmesJustificativas> justificativas;
        /// <summary>
        /// Looked up by key once per alarm, and supplies the leading description of the alarm text.
        /// </summary>
        private IRepository<DescricaoAlarmesOperacao> descricaoAlarmes;
        /// <summary>
        /// Looked up by key once per alarm, and supplies the text after the colon in the alarm
        /// text.
        /// </summary>
        private IRepository<TratamentoAlarmeOperacao> tratamento;
        private int? height;
        /// <summary>
        /// When set, the evolution chart takes 95% of this width; when null it falls back to 600
        /// pixels. It can come from the full constructor or from setTotalWidth.
        /// </summary>
        private int? width;

        /// <summary>
        /// Leaves every repository null. This suits GetFilter, but GetData reads the terminal
        /// repository as soon as the period filter has a value, so that path needs the full
        /// constructor.
        /// </summary>
        public PainelPontualidade(IFiltro filtro)
        {
            this.filtro = filtro;
        }

        /// <summary>
        /// Takes every repository GetData uses. width may be null here and supplied later through
        /// setTotalWidth.
        /// </summary>
        public PainelPontualidade(IFiltro filtro, IRepository<LinhasTerminais> linhasTerminais, IRepository<LinhasEnlaces> linhasEnlaces, IRepository<Empresas> empresas, IRepository<AlarmesOperacao> alarmes, IRepository<AlarmesJustificativas> justificativas, IRepository<DescricaoAlarmesOperacao> descricaoAlarmes, IRepository<TratamentoAlarmeOperacao> tratamento, int? width, int? height)
        {
            this.filtro = filtro;
            this.linhasTerminais = linhasTerminais;
            this.linhasEnlaces = linhasEnlaces;
            this.empresas = empresas;
            this.alarmes = alarmes;
            this.justificativas = justificativas;
            this.descricaoAlarmes = descricaoAlarmes;
            this.tratamento = tratamento;
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Flat row projected from a LinhasTerminais entity. descricao_enlace and alarme are not
        /// part of the projection; GetData fills them in afterwards, and only for some buckets.
        /// </summary>
        public class LinhasTerminaisPontualidade
        {
            public string chegada_adiantada { get; set; }

            public string chegada_atrasada { get; set; }

            /// <summary>
            /// Taken from the arrival vehicle and null when the row has none. A pending row without
            /// it keeps zero company tolerance.
            /// </summary>
            public int? codigo_empresa { get; set; }

            public int? codigo_grupo_entidade { get; set; }

            public int? codigo_linhas_tabelas { get; set; }

            /// <summary>
            /// Set only for rows whose next terminal is found among the loaded pairs. It becomes an
            /// empty string when no link entry matches or the entry has no description.
            /// </summary>
            public string descricao_enlace { get; set; }

            public string descricao_terminal { get; set; }

            /// <summary>
            /// Drives the whole time axis: the min and max dates, the five chart buckets, and the
            /// order in which pending rows are processed.
            /// </summary>
            public DateTime? hora_prevista_chegada { get; set; }

            public DateTime? hora_prevista_saida { get; set; }

            /// <summary>
            /// Null means the arrival has not happened yet. A row with no alarm flag that lacks
            /// this value or hora_realizada_saida counts as pending.
            /// </summary>
            public DateTime? hora_realizada_chegada { get; set; }

            public DateTime? hora_realizada_saida { get; set; }

            public string identificador_linha { get; set; }

            /// <summary>
            /// Compared with identificador_terminal of the loaded pairs to find the next terminal's
            /// entity group, which selects the link entry. The internal setter allows assignment
            /// only within this assembly.
            /// </summary>
            public string identificador_prox_terminal { get; internal set; }

            public string identificador_terminal { get; internal set; }

            public string identificador_veiculo { get; set; }

            /// <summary>
            /// Each of the four flag strings is tested for exactly "T". Any one of them set puts
            /// the row in the alarm bucket, whatever its realized times.
            /// </summary>
            public string saida_adiantada { get; set; }

            public string saida_atrasada { get; set; }

            /// <summary>
            /// Starts null and grows by one segment per matching alarm. Each segment ends with ";
            /// &lt;br/&gt;", so the text is meant for HTML display.
            /// </summary>
            public string alarme { get; set; }

            /// <summary>
            /// Row key that alarms are matched against through their codigoterminal.
            /// </summary>
            public int codigo { get; set; }

        }

        /// <summary>
        /// Wrapper that exposes a list of rows under the name rows.
        /// </summary>
        public class TabelaResult
        {
            public List<PainelPontualidade.LinhasTerminaisPontualidade> rows { get; set; }
        }

        /// <summary>
        /// Result buckets for one run. RealizadosAlarmes, RealizadosNaTolerancia,
        /// PendenciasDentroTolerancia and PendenciasForaTolerancia split TotalProgramado, so each
        /// row of it lands in exactly one of the four lists.
        /// </summary>
        public class PainelPontualidadeViewData
        {
            /// <summary>
            /// Latest expected arrival among the rows, and the upper end of the last chart bucket.
            /// </summary>
            public DateTime? DataMaxima { get; set; }

            /// <summary>
            /// Earliest expected arrival among the rows, and the start of the first chart bucket.
            /// </summary>
            public DateTime? DataMinima { get; set; }

            public List<PainelPontualidade.LinhasTerminaisPontualidade> PendenciasDentroTolerancia { get; set; }

            public List<PainelPontualidade.LinhasTerminaisPontualidade> PendenciasForaTolerancia { get; set; }

            public List<PainelPontualidade.LinhasTerminaisPontualidade> RealizadosAlarmes { get; set; }

            public List<PainelPontualidade.LinhasTerminaisPontualidade> RealizadosNaTolerancia { get; set; }

            public List<PainelPontualidade.LinhasTerminaisPontualidade> TotalProgramado { get; set; }

        }

        /// <summary>
        /// Returns a page model titled for the panel. If the period filter is empty, or the query
        /// yields no rows, that model holds an empty list. Otherwise it holds one base view model
        /// with the filter description, the view data and four charts under the keys
        /// indice_pontualidade, grafico_status, grafico_alarmes and evolucao_status.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            List<IBaseViewModel> baseViewModels = new List<IBaseViewModel>();
            IBaseViewModel baseViewModel = new BaseViewModel();
            // Without a period the row query is not run at all, and only the title is returned.
            if (this.filtro.CampoContemValor("periodo"))
            {
                // The operator name serves as a format string, and the period value is inserted
                // into it as argument zero.
                baseViewModel.dados.Add("tipoFiltro", string.Format(this.filtro.PegarNomeOperador("periodo"), this.filtro.PegarValorCampo("periodo")));
                // The null checks on VeiculoChegada leave codigo_empresa null and
                // identificador_veiculo empty for rows without an arrival vehicle.
                List<PainelPontualidade.LinhasTerminaisPontualidade> linhas = this.linhasTerminais.Find<PainelPontualidade.LinhasTerminaisPontualidade>(this.getEspecificationsLinhasTerminais(), (LinhasTerminais x) => new PainelPontualidade.LinhasTerminaisPontualidade()
                {
                    codigo = x.codigo,
                    identificador_linha = x.identificador_linha,
                    descricao_terminal = x.descricao_terminal,
                    codigo_linhas_tabelas = x.codigo_linhas_tabelas,
                    hora_prevista_chegada = x.hora_prevista_chegada,
                    hora_prevista_saida = x.hora_prevista_saida,
                    saida_adiantada = x.saida_adiantada,
                    saida_atrasada = x.saida_atrasada,
                    chegada_atrasada = x.chegada_atrasada,
                    chegada_adiantada = x.chegada_adiantada,
                    hora_realizada_saida = x.hora_realizada_saida,
                    hora_realizada_chegada = x.hora_realizada_chegada,
                    codigo_grupo_entidade = x.codigo_grupo_entidade,
                    codigo_empresa = x.VeiculoChegada != null ? x.VeiculoChegada.codigoempresa : null,
                    identificador_veiculo = x.VeiculoChegada != null ? x.VeiculoChegada.identificador : string.Empty,
                    identificador_terminal = x.identificador_terminal,
                    identificador_prox_terminal = x.identificador_proximo_terminal
                }).ToList<PainelPontualidade.LinhasTerminaisPontualidade>();
                // The Max and Min calls, the Value reads and the division in the index below all
                // depend on having at least one row.
                if (linhas.Count > 0)
                {
                    // Max and Min over nullable dates skip null values, so rows without an
                    // expected arrival do not move the range.
                    DateTime? horaMaxima = linhas.Max((PainelPontualidade.LinhasTerminaisPontualidade x) => x.hora_prevista_chegada);
                    DateTime? horaMinima = linhas.Min((PainelPontualidade.LinhasTerminaisPontualidade x) => x.hora_prevista_chegada);
                    // Builds distinct pairs of terminal identifier and entity group from rows
                    // dated after the earliest expected arrival. This table is used only to find
                    // the group of a row's next terminal.
                    var todasLinhas = this.linhasTerminais.Find(EspecificacaoLinhasTerminais.DataSuperior(horaMinima.Value), (LinhasTerminais x) => new { x.identificador_terminal, x.codigo_grupo_entidade }).Distinct().ToList();
                    // Alarm bucket: at least one of the four flags is "T".
                    List<PainelPontualidade.LinhasTerminaisPontualidade> realizadosAlarmes = linhas
                        .Where((PainelPontualidade.LinhasTerminaisPontualidade x) => x.saida_adiantada.Equals("T") || x.saida_atrasada.Equals("T") || x.chegada_atrasada.Equals("T") || x.chegada_adiantada.Equals("T"))
                        .ToList<PainelPontualidade.LinhasTerminaisPontualidade>();
                    // Realized bucket: no flag is set, and both the realized departure and the
                    // realized arrival exist.
                    List<PainelPontualidade.LinhasTerminaisPontualidade> realizadosNaTolerancia = linhas
                        .Where((PainelPontualidade.LinhasTerminaisPontualidade x) => !x.saida_adiantada.Equals("T") && !x.saida_atrasada.Equals("T") && !x.chegada_atrasada.Equals("T") && !x.chegada_adiantada.Equals("T") && x.hora_realizada_saida.HasValue && x.hora_realizada_chegada.HasValue)
                        .ToList<PainelPontualidade.LinhasTerminaisPontualidade>();
                    // Pending bucket: no flag is set, and at least one realized time is missing.
                    // It is left as a lazy query and enumerated once by the GroupBy below.
                    IEnumerable<PainelPontualidade.LinhasTerminaisPontualidade> pendencias = linhas
                        .Where((PainelPontualidade.LinhasTerminaisPontualidade x) => !x.saida_adiantada.Equals("T") && !x.saida_atrasada.Equals("T") && !x.chegada_atrasada.Equals("T") && !x.chegada_adiantada.Equals("T") && (!x.hora_realizada_saida.HasValue || !x.hora_realizada_chegada.HasValue));
                    // Loading the table once keeps the per-row link lookups below in memory
                    // instead of one query per row.
                    List<LinhasEnlaces> enlaces = this.linhasEnlaces.List().ToList<LinhasEnlaces>();
                    List<PainelPontualidade.LinhasTerminaisPontualidade> linhasToleranciaDentro = new List<PainelPontualidade.LinhasTerminaisPontualidade>();
                    List<PainelPontualidade.LinhasTerminaisPontualidade> linhasToleranciaFora = new List<PainelPontualidade.LinhasTerminaisPontualidade>();
                    // Only the link description is set for realized rows. When no next terminal is
                    // found, descricao_enlace stays null rather than empty.
                    realizadosNaTolerancia.ForEach((PainelPontualidade.LinhasTerminaisPontualidade linhaTerminal) =>
                    {
                        var proxTerminal = todasLinhas.FirstOrDefault(y => y.identificador_terminal == linhaTerminal.identificador_prox_terminal);
                        if (proxTerminal != null)
                        {
                            // A link matches when its start group equals this row's group and its
                            // end group equals the next terminal's group. The first match wins.
                            LinhasEnlaces linhasEnlace = enlaces.FirstOrDefault((LinhasEnlaces y) => y.codigogrupoentidadeini == linhaTerminal.codigo_grupo_entidade && y.codigogrupoentidadefim == proxTerminal.codigo_grupo_entidade);
                            linhaTerminal.descricao_enlace = (linhasEnlace != null && linhasEnlace.descricao != null ? linhasEnlace.descricao : string.Empty);
                        }
                    });
                    // Codes of the alarm rows, so their alarms can be fetched with a single query.
                    List<int> codigosTerminais = realizadosAlarmes.Select((PainelPontualidade.LinhasTerminaisPontualidade x) => x.codigo).ToList<int>();
                    var listaAlarmes = this.alarmes.Find(EspecificacaoAlarmesOperacao.AlarmesPorTerminal(codigosTerminais), (AlarmesOperacao x) => new { justificativa = x.codigojustificativa, status = x.codigotratamento, descricao = x.codigodescricao, codigoterminal = x.codigoterminal }).ToList();
                    // For alarm rows the link description is set the same way as for realized
                    // rows, and then the alarm text is appended.
                    realizadosAlarmes.ForEach((PainelPontualidade.LinhasTerminaisPontualidade linhaTerminal) =>
                    {
                        var proxTerminal = todasLinhas.FirstOrDefault(y => y.identificador_terminal == linhaTerminal.identificador_prox_terminal);
                        if (proxTerminal != null)
                        {
                            LinhasEnlaces linhasEnlace = enlaces.FirstOrDefault((LinhasEnlaces y) => y.codigogrupoentidadeini == linhaTerminal.codigo_grupo_entidade && y.codigogrupoentidadefim == proxTerminal.codigo_grupo_entidade);
                            linhaTerminal.descricao_enlace = (linhasEnlace != null && linhasEnlace.descricao != null ? linhasEnlace.descricao : string.Empty);
                        }
                        // Picks this row's alarms from the list loaded once above, by matching
                        // codigoterminal to the row code.
                        var alarmesTerminal = listaAlarmes.Where(x => x.codigoterminal == linhaTerminal.codigo).ToList();
                        if (alarmesTerminal.Any())
                        {
                            // Each alarm adds a segment built as description, ": ", treatment,
                            // optional " - justification", then "; <br/>". With descriptions D, T
                            // and J, two alarms give "D: T - J; <br/>D: T - J; <br/>".
                            alarmesTerminal.ForEach(x =>
                            {
                                // Three key lookups per alarm. A missing description or treatment
                                // contributes an empty string, and a missing justification drops
                                // the " - " part.
                                DescricaoAlarmesOperacao descricaoAlarmesOperacao = this.descricaoAlarmes.Find(x.descricao);
                                AlarmesJustificativas alarmesJustificativas = this.justificativas.Find(x.justificativa);
                                TratamentoAlarmeOperacao tratamentoAlarmeOperacao = this.tratamento.Find(x.status);
                                // The row's current alarme text comes first, so segments
                                // accumulate. string.Concat treats the initial null as empty.
                                object[] partesAlarme = new object[] { linhaTerminal.alarme, (descricaoAlarmesOperacao != null ? descricaoAlarmesOperacao.descricao : string.Empty), ": ", (tratamentoAlarmeOperacao != null ? tratamentoAlarmeOperacao.descricao : string.Empty), (alarmesJustificativas != null ? string.Concat(" - ", alarmesJustificativas.descricao) : string.Empty), "; <br/>" };
                                linhaTerminal.alarme = string.Concat(partesAlarme);
                            });
                        }
                    });
                    // Pending rows are grouped by codigo_linhas_tabelas and ordered by expected
                    // arrival inside each group. Each row is judged on its own, so this order only
                    // sets the order of entries in the two tolerance lists.
                    pendencias.GroupBy((PainelPontualidade.LinhasTerminaisPontualidade x) => x.codigo_linhas_tabelas).ToList().ForEach((IGrouping<int?, PainelPontualidade.LinhasTerminaisPontualidade> grupo) => grupo.ToList<PainelPontualidade.LinhasTerminaisPontualidade>().OrderBy((PainelPontualidade.LinhasTerminaisPontualidade y) => y.hora_prevista_chegada).ToList<PainelPontualidade.LinhasTerminaisPontualidade>().ForEach((PainelPontualidade.LinhasTerminaisPontualidade item) =>
                    {
                        // A row starts inside tolerance, and any overdue missing time moves it
                        // out.
                        bool dentroTolerancia = true;
                        // Both tolerances stay at zero ticks when there is no company. In that
                        // case a missing time becomes overdue as soon as its expected time passes.
                        long toleranciaChegada = 0L;
                        long toleranciaSaida = 0L;
                        // A non-null placeholder lets the checks below run even when the next
                        // terminal is unknown. Whether it overrides the company tolerances depends
                        // on its default property values.
                        LinhasEnlaces linhasEnlace = new LinhasEnlaces();
                        if (item.codigo_empresa.HasValue)
                        {
                            // Company tolerances are the default, and a matching link entry
                            // replaces them below.
                            Empresas empresa = this.empresas.Find(item.codigo_empresa.Value);
                            if (empresa != null)
                            {
                                toleranciaChegada = empresa.bus_tolerancia_cheg_atrasada.Ticks;
                                toleranciaSaida = empresa.bus_tolerancia_saida_atrasada.Ticks;
                            }
                        }
                        // Same next-terminal lookup as for the other buckets. Here it also feeds
                        // the choice of tolerance.
                        var proxTerminal = todasLinhas.FirstOrDefault(y => y.identificador_terminal == item.identificador_prox_terminal);
                        if (proxTerminal != null)
                        {
                            // FirstOrDefault can return null when no link matches. The null check
                            // below then keeps the company tolerances and leaves descricao_enlace
                            // untouched.
                            linhasEnlace = enlaces.FirstOrDefault((LinhasEnlaces y) => y.codigogrupoentidadeini == item.codigo_grupo_entidade && y.codigogrupoentidadefim == proxTerminal.codigo_grupo_entidade);
                        }
                        if (linhasEnlace != null)
                        {
                            // The link's tolerance replaces the company's for arrival and
                            // departure separately. Only the time-of-day part is used, so a stored
                            // 00:05 means a five-minute tolerance.
                            if (linhasEnlace.tolerancia_cheg_atrasada.HasValue)
                            {
                                toleranciaChegada = linhasEnlace.tolerancia_cheg_atrasada.Value.TimeOfDay.Ticks;
                            }
                            if (linhasEnlace.tolerancia_saida_atrasada.HasValue)
                            {
                                toleranciaSaida = linhasEnlace.tolerancia_saida_atrasada.Value.TimeOfDay.Ticks;
                            }
                            // Pending rows get their link description here, because they skip the
                            // realized-row loop above.
                            item.descricao_enlace = (linhasEnlace.descricao != null ? linhasEnlace.descricao : string.Empty);
                        }
                        // Only a missing arrival is checked. A realized arrival never makes a row
                        // overdue on its own.
                        if (!item.hora_realizada_chegada.HasValue)
                        {
                            // Example: expected arrival 10:00 with a five-minute tolerance gives a
                            // limit of 10:05. At 10:06 with no realized arrival, the row moves
                            // outside; at 10:04 it stays inside. The result depends on the clock
                            // at request time.
                            DateTime limiteChegada = item.hora_prevista_chegada.Value.AddTicks(toleranciaChegada);
                            if (DateTime.Now > limiteChegada)
                            {
                                dentroTolerancia = false;
                            }
                        }
                        // Departure is checked the same way, so either side being overdue is
                        // enough to move the row outside.
                        if (!item.hora_realizada_saida.HasValue)
                        {
                            DateTime limiteSaida = item.hora_prevista_saida.Value.AddTicks(toleranciaSaida);
                            if (DateTime.Now > limiteSaida)
                            {
                                dentroTolerancia = false;
                            }
                        }
                        if (dentroTolerancia)
                        {
                            linhasToleranciaDentro.Add(item);
                        }
                        else
                        {
                            linhasToleranciaFora.Add(item);
                        }
                    }));
                    // Gathers the buckets and the date range. The same object is stored in the
                    // view model under "viewData".
                    PainelPontualidade.PainelPontualidadeViewData viewData = new PainelPontualidade.PainelPontualidadeViewData()
                    {
                        DataMinima = horaMinima,
                        DataMaxima = horaMaxima,
                        TotalProgramado = linhas,
                        PendenciasDentroTolerancia = linhasToleranciaDentro,
                        PendenciasForaTolerancia = linhasToleranciaFora,
                        RealizadosAlarmes = realizadosAlarmes,
                        RealizadosNaTolerancia = realizadosNaTolerancia
                    };
                    Dictionary<string, JQChart> graficos = new Dictionary<string, JQChart>();
                    // Share of rows that are realized on time or pending within tolerance, as a
                    // percent of all rows. Example: 100 rows, 70 realized on time and 10 pending
                    // inside gives 80.0. The guard above keeps the divisor above zero.
                    double indicePontualidade = (double)(viewData.RealizadosNaTolerancia.Count + viewData.PendenciasDentroTolerancia.Count) / (double)viewData.TotalProgramado.Count * 100;
                    // Donut chart of the punctuality index, with the index value written into the
                    // subtitle at a fixed offset.
                    JQChart graficoIndice = new JQChart()
                    {
                        Width = 600,
                        Height = 300,
                        Title = new ChartTitleSettings()
                        {
                            Text = "Indice de pontualidade",
                            Align = ChartHorizontalAlign.Left
                        },
                        SubTitle = new ChartTitleSettings()
                        {
                            Text = string.Concat(indicePontualidade.ToString("N1"), "%"),
                            X = -85,
                            Y = 160
                        },
                        Type = ChartType.Pie,
                        ID = "indice_pontualidade",
                        Inverted = true,
                        ToolTip = new ChartToolTipSettings()
                        {
                            Formatter = @"
                                function() {
                                    if(this.point.x === '')
                                        return '';
                                    return '<b>' + this.point.x + '</b>: ' + this.y + ' (' + this.percentage.toFixed(2) + ' %)';
                                }"
                        },
                        PlotOptions = new ChartPlotOptionsSettings()
                        {
                            Pie = new ChartPieSettings()
                            {
                                AllowPointSelect = true,
                                Cursor = "pointer",
                                DataLabels = new ChartDataLabelSettings()
                                {
                                    Enabled = true,
                                    Color = "#000000",
                                    Formatter = @"
                                        function() {
                                            if(this.point.x === '')
                                                return '';
                                            //return this.y + ' (' + this.percentage.toFixed(1) + ' %)';
                                            return this.percentage.toFixed(1) + ' %';
                                        }"
                                },
                                ShowInLegend = true
                            }
                        },
                        Legend = new ChartLegendSettings()
                        {
                            Layout = ChartLegendLayout.Vertical,
                            Align = ChartHorizontalAlign.Right,
                            VerticalAlign = ChartVerticalAlign.Top
                        },
                        Series = new List<ChartSeriesSettings>()
                        {
                            new ChartSeriesSettings()
                            {
                                // InnerSize 80 leaves the centre hole that the subtitle is placed
                                // in.
                                Type = ChartType.Pie,
                                InnerSize = 80,
                                Data = new List<ChartPoint>()
                                {
                                    new ChartPoint()
                                    {
                                        // The three slices add up to the total. The third slice
                                        // merges alarm rows and pending rows outside tolerance,
                                        // matching the rows excluded from the index.
                                        X = "R-Tolerância",
                                        Y = viewData.RealizadosNaTolerancia.Count,
                                        Color = "#0099ff"
                                    },
                                    new ChartPoint()
                                    {
                                        X = "Pend dentro da toler.",
                                        Y = viewData.PendenciasDentroTolerancia.Count,
                                        Color = "#999999"
                                    },
                                    new ChartPoint()
                                    {
                                        X = "Fora da Tolerância",
                                        Y = viewData.RealizadosAlarmes.Count + viewData.PendenciasForaTolerancia.Count,
                                        Color = "#eeeeee"
                                    }
                                }
                            }
                        }
                    };
                    // The dictionary keys repeat the chart IDs. Dictionary.Add throws on a
                    // repeated key, so each key here must stay distinct.
                    graficos.Add("indice_pontualidade", graficoIndice);
                    // Pie of the four status buckets. Because the buckets split the rows, the
                    // slices sum to the total number of rows.
                    JQChart graficoStatus = new JQChart()
                    {
                        Width = 600,
                        Height = 300,
                        Title = new ChartTitleSettings()
                        {
                            Text = "Distribuição dos status",
                            Align = ChartHorizontalAlign.Left
                        },
                        Type = ChartType.Pie,
                        ID = "grafico_status",
                        ToolTip = new ChartToolTipSettings()
                        {
                            Formatter = "function() {return '<b>' + this.point.x + '</b>: ' + this.y + ' (' + this.percentage.toFixed(2)+ ' %)';}"
                        },
                        PlotOptions = new ChartPlotOptionsSettings()
                        {
                            Pie = new ChartPieSettings()
                            {
                                AllowPointSelect = true,
                                Cursor = "pointer",
                                DataLabels = new ChartDataLabelSettings()
                                {
                                    Enabled = true,
                                    Color = "#000000",
                                    Formatter = "function() {return this.percentage.toFixed(1) + ' %';}"
                                },
                                ShowInLegend = true
                            }
                        },
                        Legend = new ChartLegendSettings()
                        {
                            Layout = ChartLegendLayout.Vertical,
                            Align = ChartHorizontalAlign.Right,
                            VerticalAlign = ChartVerticalAlign.Top
                        },
                        Series = new List<ChartSeriesSettings>()
                        {
                            new ChartSeriesSettings()
                            {
                                Type = ChartType.Pie,
                                Data = new List<ChartPoint>()
                                {
                                    new ChartPoint()
                                    {
                                        // Colours for the four statuses match those of the same
                                        // series in the evolution chart, and the two shared slices
                                        // use the index chart's colours.
                                        X = "Pend fora da toler.",
                                        Y = viewData.PendenciasForaTolerancia.Count,
                                        Color = "#ff9900"
                                    },
                                    new ChartPoint()
                                    {
                                        X = "Pend dentro da toler.",
                                        Y = viewData.PendenciasDentroTolerancia.Count,
                                        Color = "#999999"
                                    },
                                    new ChartPoint()
                                    {
                                        X = "R-Tolerância",
                                        Y = viewData.RealizadosNaTolerancia.Count,
                                        Color = "#0099ff"
                                    },
                                    new ChartPoint()
                                    {
                                        X = "R-Alarmes",
                                        Y = viewData.RealizadosAlarmes.Count,
                                        Color = "#e9405a"
                                    }
                                }
                            }
                        }
                    };
                    graficos.Add("grafico_status", graficoStatus);
                    // Pie of alarm kinds among alarm rows. A row with two flags counts in two
                    // slices, so the slice sum can exceed the number of alarm rows.
                    JQChart graficoAlarmes = new JQChart()
                    {
                        Width = 600,
                        Height = 300,
                        Title = new ChartTitleSettings()
                        {
                            Text = "Distribuição dos alarmes",
                            Align = ChartHorizontalAlign.Left
                        },
                        Type = ChartType.Pie,
                        ID = "grafico_alarmes",
                        ToolTip = new ChartToolTipSettings()
                        {
                            Formatter = "function() {return '<b>' + this.point.x + '</b>: ' + this.y + ' (' + this.percentage.toFixed(2)+ ' %)';}"
                        },
                        PlotOptions = new ChartPlotOptionsSettings()
                        {
                            Pie = new ChartPieSettings()
                            {
                                AllowPointSelect = true,
                                Cursor = "pointer",
                                DataLabels = new ChartDataLabelSettings()
                                {
                                    Enabled = true,
                                    Color = "#000000",
                                    Formatter = "function() {return this.percentage.toFixed(1) + ' %';}"
                                },
                                ShowInLegend = true
                            }
                        },
                        Legend = new ChartLegendSettings()
                        {
                            Layout = ChartLegendLayout.Vertical,
                            Align = ChartHorizontalAlign.Right,
                            VerticalAlign = ChartVerticalAlign.Top
                        },
                        Series = new List<ChartSeriesSettings>()
                        {
                            new ChartSeriesSettings()
                            {
                                Type = ChartType.Pie,
                                Data = new List<ChartPoint>()
                                {
                                    new ChartPoint()
                                    {
                                        // Each slice counts alarm rows whose matching flag is
                                        // exactly "T".
                                        X = "Chegada atrasada",
                                        Y = realizadosAlarmes.Count((PainelPontualidade.LinhasTerminaisPontualidade x) => x.chegada_atrasada.Equals("T")),
                                        Color = "#450003"
                                    },
                                    new ChartPoint()
                                    {
                                        X = "Chegada adiantada",
                                        Y = realizadosAlarmes.Count((PainelPontualidade.LinhasTerminaisPontualidade x) => x.chegada_adiantada.Equals("T")),
                                        Color = "#5c0002"
                                    },
                                    new ChartPoint()
                                    {
                                        X = "Saída atrasada",
                                        Y = realizadosAlarmes.Count((PainelPontualidade.LinhasTerminaisPontualidade x) => x.saida_atrasada.Equals("T")),
                                        Color = "#94090d"
                                    },
                                    new ChartPoint()
                                    {
                                        X = "Saída adiantada",
                                        Y = realizadosAlarmes.Count((PainelPontualidade.LinhasTerminaisPontualidade x) => x.saida_adiantada.Equals("T")),
                                        Color = "#d40d12"
                                    }
                                }
                            }
                        }
                    };
                    graficos.Add("grafico_alarmes", graficoAlarmes);
                    // Splits the expected-arrival range into five equal spans. Example: 06:00 to
                    // 11:00 gives one-hour spans labelled 06:00 - 07:00 through 10:00 - 11:00.
                    // Integer division can drop a few ticks, and the last bucket runs to
                    // horaMaxima inclusive to keep them. When min equals max the span is zero and
                    // every row lands in the last bucket.
                    long intervalo = (horaMaxima - horaMinima).Value.Ticks / 5L;
                    DateTime tempo1 = horaMinima.Value.AddTicks(intervalo);
                    DateTime tempo2 = tempo1.AddTicks(intervalo);
                    DateTime tempo3 = tempo2.AddTicks(intervalo);
                    DateTime tempo4 = tempo3.AddTicks(intervalo);
                    // Area chart of how the four statuses spread over the five time spans.
                    JQChart graficoEvolucao = new JQChart();
                    // Example: a width of 1000 gives 950 pixels. Without a width the chart is 600
                    // pixels wide.
                    graficoEvolucao.Width = (this.width.HasValue ? (int)(this.width.Value * 0.95) : 600);
                    graficoEvolucao.Height = 300;
                    graficoEvolucao.Type = ChartType.Area;
                    graficoEvolucao.ID = "evolucao_status";
                    graficoEvolucao.Title = new ChartTitleSettings()
                    {
                        Text = "Evolução dos status",
                        Align = ChartHorizontalAlign.Left
                    };
                    graficoEvolucao.XAxis = new List<ChartXAxisSettings>()
                    {
                        new ChartXAxisSettings()
                        {
                            // Labels show only hours and minutes, so a range longer than a day can
                            // produce repeated labels.
                            Categories = new List<string>()
                            {
                                string.Concat(horaMinima.Value.ToString("HH:mm"), " - ", tempo1.ToString("HH:mm")),
                                string.Concat(tempo1.ToString("HH:mm"), " - ", tempo2.ToString("HH:mm")),
                                string.Concat(tempo2.ToString("HH:mm"), " - ", tempo3.ToString("HH:mm")),
                                string.Concat(tempo3.ToString("HH:mm"), " - ", tempo4.ToString("HH:mm")),
                                string.Concat(tempo4.ToString("HH:mm"), " - ", horaMaxima.Value.ToString("HH:mm"))
                            }
                        }
                    };
                    graficoEvolucao.YAxis = new List<ChartYAxisSettings>()
                    {
                        new ChartYAxisSettings()
                        {
                            Title = new ChartTitleSettings()
                            {
                                Text = "Chegadas e Saídas"
                            }
                        }
                    };
                    // Percent stacking makes each span show the four statuses as shares of that
                    // span, not as raw counts.
                    graficoEvolucao.PlotOptions = new ChartPlotOptionsSettings()
                    {
                        Area = new ChartAreaSettings()
                        {
                            Stacking = ChartSeriesStacking.Percent
                        }
                    };
                    graficoEvolucao.Series = new List<ChartSeriesSettings>()
                    {
                        new ChartSeriesSettings()
                        {
                            // Every series counts rows in the same five spans: the first four
                            // exclude their end, and the last includes horaMaxima. Rows with a
                            // null expected arrival compare false and fall in no span.
                            Name = "R-Alarmes",
                            Data = new List<ChartPoint>().FromCollection(new int[]
                            {
                                realizadosAlarmes.Count((PainelPontualidade.LinhasTerminaisPontualidade x) => x.hora_prevista_chegada >= horaMinima && x.hora_prevista_chegada < tempo1),
                                realizadosAlarmes.Count((PainelPontualidade.LinhasTerminaisPontualidade x) => x.hora_prevista_chegada >= tempo1 && x.hora_prevista_chegada < tempo2),
                                realizadosAlarmes.Count((PainelPontualidade.LinhasTerminaisPontualidade x) => x.hora_prevista_chegada >= tempo2 && x.hora_prevista_chegada < tempo3),
                                realizadosAlarmes.Count((PainelPontualidade.LinhasTerminaisPontualidade x) => x.hora_prevista_chegada >= tempo3 && x.hora_prevista_chegada < tempo4),
                                realizadosAlarmes.Count((PainelPontualidade.LinhasTerminaisPontualidade x) => x.hora_prevista_chegada >= tempo4 && x.hora_prevista_chegada <= horaMaxima)
                            }),
                            Color = "#e9405a"
                        },
                        new ChartSeriesSettings()
                        {
                            Name = "Pend. fora da tolerância",
                            Data = new List<ChartPoint>().FromCollection(new int[]
                            {
                                linhasToleranciaFora.Count((PainelPontualidade.LinhasTerminaisPontualidade x) => x.hora_prevista_chegada >= horaMinima && x.hora_prevista_chegada < tempo1),
                                linhasToleranciaFora.Count((PainelPontualidade.LinhasTerminaisPontualidade x) => x.hora_prevista_chegada >= tempo1 && x.hora_prevista_chegada < tempo2),
                                linhasToleranciaFora.Count((PainelPontualidade.LinhasTerminaisPontualidade x) => x.hora_prevista_chegada >= tempo2 && x.hora_prevista_chegada < tempo3),
                                linhasToleranciaFora.Count((PainelPontualidade.LinhasTerminaisPontualidade x) => x.hora_prevista_chegada >= tempo3 && x.hora_prevista_chegada < tempo4),
                                linhasToleranciaFora.Count((PainelPontualidade.LinhasTerminaisPontualidade x) => x.hora_prevista_chegada >= tempo4 && x.hora_prevista_chegada <= horaMaxima)
                            }),
                            Color = "#ff9900"
                        },
                        new ChartSeriesSettings()
                        {
                            Name = "Pend. dentro da tolerância",
                            Data = new List<ChartPoint>().FromCollection(new int[]
                            {
                                linhasToleranciaDentro.Count((PainelPontualidade.LinhasTerminaisPontualidade x) => x.hora_prevista_chegada >= horaMinima && x.hora_prevista_chegada < tempo1),
                                linhasToleranciaDentro.Count((PainelPontualidade.LinhasTerminaisPontualidade x) => x.hora_prevista_chegada >= tempo1 && x.hora_prevista_chegada < tempo2),
                                linhasToleranciaDentro.Count((PainelPontualidade.LinhasTerminaisPontualidade x) => x.hora_prevista_chegada >= tempo2 && x.hora_prevista_chegada < tempo3),
                                linhasToleranciaDentro.Count((PainelPontualidade.LinhasTerminaisPontualidade x) => x.hora_prevista_chegada >= tempo3 && x.hora_prevista_chegada < tempo4),
                                linhasToleranciaDentro.Count((PainelPontualidade.LinhasTerminaisPontualidade x) => x.hora_prevista_chegada >= tempo4 && x.hora_prevista_chegada <= horaMaxima)
                            }),
                            Color = "#999999"
                        },
                        new ChartSeriesSettings()
                        {
                            Name = "R-Tolerância",
                            Data = new List<ChartPoint>().FromCollection(new int[]
                            {
                                realizadosNaTolerancia.Count((PainelPontualidade.LinhasTerminaisPontualidade x) => x.hora_prevista_chegada >= horaMinima && x.hora_prevista_chegada < tempo1),
                                realizadosNaTolerancia.Count((PainelPontualidade.LinhasTerminaisPontualidade x) => x.hora_prevista_chegada >= tempo1 && x.hora_prevista_chegada < tempo2),
                                realizadosNaTolerancia.Count((PainelPontualidade.LinhasTerminaisPontualidade x) => x.hora_prevista_chegada >= tempo2 && x.hora_prevista_chegada < tempo3),
                                realizadosNaTolerancia.Count((PainelPontualidade.LinhasTerminaisPontualidade x) => x.hora_prevista_chegada >= tempo3 && x.hora_prevista_chegada < tempo4),
                                realizadosNaTolerancia.Count((PainelPontualidade.LinhasTerminaisPontualidade x) => x.hora_prevista_chegada >= tempo4 && x.hora_prevista_chegada <= horaMaxima)
                            }),
                            Color = "#0099ff"
                        }
                    };
                    graficos.Add("evolucao_status", graficoEvolucao);
                    // The charts go into the view model before the view data; both end up in the
                    // single view model added below.
                    baseViewModel.setGraphs(graficos);
                    baseViewModel.dados.Add("viewData", viewData);
                    baseViewModels.Add(baseViewModel);
                }
            }
            // The title is set even when the list is empty, so the page always has a heading.
            return new PagesBaseViewModel(baseViewModels)
            {
                dados = {
                    { "Titulo", "Painel de Pontualidade" }
                }
            };
        }

        /// <summary>
        /// Describes a single date filter named "periodo" with operators hoje, horas and minutos,
        /// preselected to hoje. getEspecificationsLinhasTerminais also handles "ultimos", which
        /// this list does not offer.
        /// </summary>
        public JsonResult GetFilter()
        {
            IFiltroJson filtroJson = new FiltroJson();
            filtroJson.AddFiltro(new Dictionary<string, object>()
            {
                { "CAMPO", "periodo" },
                { "NOMEAMIGAVEL", "Periodo" },
                { "TIPO", "data" },
                { "OPERADORES", string.Format("{0},{1},{2}", "hoje", "horas", "minutos") },
                { "0", new FiltroSelecionado()
                {
                    BLOQUEADO = "2",
                    OPERADOR = "hoje"
                } }
            });
            return filtroJson.GetJson();
        }

        /// <summary>
        /// Starts from the specification for started, non-cancelled rows and adds a company
        /// condition and a date condition when their filter fields have values. GetData calls it
        /// once to run the main query.
        /// </summary>
        private IEspecificacao<LinhasTerminais> getEspecificationsLinhasTerminais()
        {
            IEspecificacao<LinhasTerminais> linhasIniciadasNaoCanceladas = EspecificacaoLinhasTerminais.LinhasIniciadasNaoCanceladas();
            // The company condition applies only when the field has a value, its filter type is
            // "lista" and the JSON array it holds is not empty.
            if (this.filtro.CampoContemValor("empresas"))
            {
                string tipoEmpresas = this.filtro.PegarTipoFiltro("empresas");
                string valorEmpresas = this.filtro.PegarValorCampo("empresas");
                if (tipoEmpresas.Equals("lista"))
                {
                    // The value must be a JSON array of integers, such as [3,7].
                    List<int> empresasSelecionadas = JsonConvert.DeserializeObject<List<int>>(valorEmpresas);
                    if (empresasSelecionadas.Count > 0)
                    {
                        linhasIniciadasNaoCanceladas = linhasIniciadasNaoCanceladas.And(EspecificacaoLinhasTerminais.ListaEmpresas(empresasSelecionadas));
                    }
                }
            }
            // The date condition keeps rows after a start date computed from the period type and
            // value.
            if (this.filtro.CampoContemValor("periodo"))
            {
                string tipoPeriodo = this.filtro.PegarTipoFiltro("periodo");
                string valorPeriodo = this.filtro.PegarValorCampo("periodo");
                // An unrecognised period type leaves the start at the current time, so only rows
                // after now match.
                DateTime dataInicial = DateTime.Now;
                switch (tipoPeriodo)
                {
                    // Midnight of the current day.
                    case "hoje":
                        dataInicial = dataInicial.Date;
                        break;
                    // Whole days back. Example: "2" at 14:20 on some day gives 14:20 two days
                    // earlier.
                    case "ultimos":
                        dataInicial = dataInicial.AddDays((double)(-Convert.ToInt32(valorPeriodo)));
                        break;
                    // Hours back. Example: "3" at 14:20 gives 11:20 the same day.
                    case "horas":
                        dataInicial = dataInicial.AddHours((double)(-Convert.ToInt32(valorPeriodo)));
                        break;
                    // Minutes back. Example: "30" at 14:20 gives 13:50.
                    case "minutos":
                        dataInicial = dataInicial.AddMinutes((double)(-Convert.ToInt32(valorPeriodo)));
                        break;
                }
                linhasIniciadasNaoCanceladas = linhasIniciadasNaoCanceladas.And(EspecificacaoLinhasTerminais.DataMaior(dataInicial));
            }
            return linhasIniciadasNaoCanceladas;
        }

        /// <summary>
        /// Sets the width used for the evolution chart. Calling it before GetData is what makes it
        /// take effect.
        /// </summary>
        public void setTotalWidth(int width)
        {
            this.width = new int?(width);
        }
    }
}
