/*
 * Builds a punctuality dashboard for scheduled terminal stops in a chosen time period, and
 * describes the filter that the screen offers. GetData reads the "periodo" and "empresas" filter
 * values through getEspecificationsLinhasTerminais and loads the matching stops. It splits them
 * into four disjoint groups: realized with a deviation flag, realized within tolerance, pending
 * within tolerance and pending outside it. It adds link descriptions and alarm text to rows, then
 * turns the group counts into four JQChart charts and a PainelPontualidadeViewData placed in a
 * single page view model. GetFilter declares the period filter that GetData later reads back
 * through IFiltro.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Specifications.Relatorios;
using Dashboard.Dominio.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Trirand.Web.Mvc;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    /// <summary>
    /// Needs the long constructor before GetData can query anything. The short one only supports
    /// GetFilter. The report, PDF, Excel, graph-id and detail members either throw
    /// NotSupportedException or are not otherwise used here.
    /// </summary>
    public class PainelPontualidadeService : Services
    {
        /// <summary>
        /// One flattened row per scheduled terminal stop, projected from LinhasTerminais in
        /// GetData. The four adiantada/atrasada strings count as raised only when equal to "T".
        /// descricao_enlace and alarme start empty and are filled in later, depending on which
        /// group the row falls in.
        /// </summary>
        public class LinhasTerminaisPontualidade
        {
            public string chegada_adiantada { get; set; }
            public string chegada_atrasada { get; set; }
            public int? codigo_empresa { get; set; }
            public int? codigo_grupo_entidade { get; set; }
            public int? codigo_linhas_tabelas { get; set; }
            public string descricao_enlace { get; set; }
            public string descricao_terminal { get; set; }
            public DateTime? hora_prevista_chegada { get; set; }
            public DateTime? hora_prevista_saida { get; set; }
            public DateTime? hora_realizada_chegada { get; set; }
            public DateTime? hora_realizada_saida { get; set; }
            public string identificador_linha { get; set; }
            /// <summary>
            /// Matched against identificador_terminal of other stops to find the next terminal.
            /// That match then selects the link (enlace) whose description and tolerances apply to
            /// this row.
            /// </summary>
            public string identificador_prox_terminal { get; internal set; }
            public string identificador_terminal { get; internal set; }
            public string identificador_veiculo { get; set; }
            public string saida_adiantada { get; set; }
            public string saida_atrasada { get; set; }
            public string alarme { get; set; }
            public int codigo { get; set; }
        }

        /// <summary>
        /// Wrapper that exposes a list of rows under the name rows.
        /// </summary>
        public class TabelaResult
        {
            public List<LinhasTerminaisPontualidade> rows { get; set; }
        }

        /// <summary>
        /// Result of GetData, stored under "viewData". TotalProgramado holds every loaded row. The
        /// other four lists split those rows with no overlap, so their counts add up to
        /// TotalProgramado.Count. DataMinima and DataMaxima are the earliest and latest scheduled
        /// arrival.
        /// </summary>
        public class PainelPontualidadeViewData
        {
            public DateTime? DataMaxima { get; set; }
            public DateTime? DataMinima { get; set; }
            public List<LinhasTerminaisPontualidade> PendenciasDentroTolerancia { get; set; }
            public List<LinhasTerminaisPontualidade> PendenciasForaTolerancia { get; set; }
            public List<LinhasTerminaisPontualidade> RealizadosAlarmes { get; set; }
            public List<LinhasTerminaisPontualidade> RealizadosNaTolerancia { get; set; }
            public List<LinhasTerminaisPontualidade> TotalProgramado { get; set; }
        }

        /// <summary>
        /// Source of the "periodo" and "empresas" values that drive both the query and the
        /// "tipoFiltro" label.
        /// </summary>
        private IFiltro filtro;
        private IRepository<LinhasTerminais> linhasTerminais;
        private IRepository<LinhasEnlaces> linhasEnlaces;
        private IRepository<Empresas> empresas;
        private IRepository<AlarmesOperacao> alarmes;
        private IRepository<AlarmesJustificativas> justificativas;
        private IRepository<DescricaoAlarmesOperacao> descricaoAlarmes;
        private IRepository<TratamentoAlarmeOperacao> tratamento;
        /// <summary>
        /// Set by the constructor or setTotalWidth. width sizes the fourth chart; height is only
        /// stored here.
        /// </summary>
        private int? height;
        private int? width;

        /// <summary>
        /// Sets only the filter. Repositories and sizes stay null, which suits GetFilter, since it
        /// touches none of them.
        /// </summary>
        public PainelPontualidadeService(IFiltro filtro)
        {
            this.filtro = filtro;
        }

        /// <summary>
        /// Full constructor needed by GetData. width may be null, in which case the evolution chart
        /// falls back to 600 pixels.
        /// </summary>
        public PainelPontualidadeService(IFiltro filtro, IRepository<LinhasTerminais> linhasTerminais, IRepository<LinhasEnlaces> linhasEnlaces, IRepository<Empresas> empresas, IRepository<AlarmesOperacao> alarmes, IRepository<AlarmesJustificativas> justificativas, IRepository<DescricaoAlarmesOperacao> descricaoAlarmes, IRepository<TratamentoAlarmeOperacao> tratamento, int? width, int? height)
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
        /// Returns a PagesBaseViewModel titled "Painel de Pontualidade" in every case. It holds one
        /// BaseViewModel with charts and viewData only when a period is set and at least one stop
        /// matches. Otherwise the page list is empty.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            List<IBaseViewModel> view = new List<IBaseViewModel>();

            IBaseViewModel baseViewModel = new BaseViewModel();

            // Without a period nothing is queried, and the view model comes back with no pages.
            if (filtro.CampoContemValor("periodo"))
            {
                // Builds the label by formatting the operator's display name with the period
                // value. The label lives on baseViewModel, so it is lost when no rows match,
                // because that object is then never added to the view.
                baseViewModel.dados.Add("tipoFiltro", String.Format(filtro.PegarNomeOperador("periodo"), filtro.PegarValorCampo("periodo")));

                // Loads the filtered stops and copies their fields into rows. The company and
                // vehicle come from VeiculoChegada. When it is missing, codigo_empresa is null and
                // identificador_veiculo is empty, so that row later gets no company tolerance.
                var linhasTerminaisProgramadas = linhasTerminais.Find(getEspecificationsLinhasTerminais(), x => new LinhasTerminaisPontualidade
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
                    codigo_empresa = (x.VeiculoChegada != null ? x.VeiculoChegada.codigoempresa : null),
                    identificador_veiculo = (x.VeiculoChegada != null ? x.VeiculoChegada.identificador : String.Empty),
                    identificador_terminal = x.identificador_terminal,
                    identificador_prox_terminal = x.identificador_proximo_terminal
                }).ToList();

                // Guards every step below. The percentage divides by the total count, and the time
                // buckets need the min and max times.
                if (linhasTerminaisProgramadas.Count > 0)
                {
                    // The bounds of the scheduled arrival times. They set the bucket boundaries of
                    // the evolution chart and the lower date limit for the next-terminal lookup.
                    DateTime? horaMaxima = linhasTerminaisProgramadas.Max(x => x.hora_prevista_chegada);
                    DateTime? horaMinima = linhasTerminaisProgramadas.Min(x => x.hora_prevista_chegada);

                    // Distinct terminal and group pairs with date after the earliest scheduled
                    // arrival. They are searched by terminal identifier to find a row's next
                    // terminal and its group, which selects the link.
                    var todasLinhas = linhasTerminais.Find(EspecificacaoLinhasTerminais.DataSuperior(horaMinima.Value), x => new { x.identificador_terminal, x.codigo_grupo_entidade }).Distinct().ToList();
                    // Realized with alarms: at least one of the four flags equals "T". A row with
                    // several flags still appears once here.
                    var linhasRealizadas = linhasTerminaisProgramadas.Where(x => ((x.saida_adiantada.Equals("T") || x.saida_atrasada.Equals("T") || x.chegada_atrasada.Equals("T") || x.chegada_adiantada.Equals("T")))).ToList();

                    // Realized within tolerance: no flag raised and both realized departure and
                    // arrival recorded.
                    List<LinhasTerminaisPontualidade> linhasRealizadasNaTolerancia = linhasTerminaisProgramadas.Where(x => !x.saida_adiantada.Equals("T") && !x.saida_atrasada.Equals("T") && !x.chegada_atrasada.Equals("T") && !x.chegada_adiantada.Equals("T") && x.hora_realizada_saida != null && x.hora_realizada_chegada != null).ToList();
                    // Pending: no flag raised but at least one realized time missing. Together
                    // with the two lists above, this covers every loaded row exactly once.
                    var linhasRestantes = linhasTerminaisProgramadas.Where(x => !x.saida_adiantada.Equals("T") && !x.saida_atrasada.Equals("T") && !x.chegada_atrasada.Equals("T") && !x.chegada_adiantada.Equals("T") && (x.hora_realizada_saida == null || x.hora_realizada_chegada == null));
                    // All links are loaded once into memory and searched per row by start and end
                    // group.
                    var enlaces = linhasEnlaces.List().ToList();

                    var linhasToleranciaDentro = new List<LinhasTerminaisPontualidade>();
                    var linhasToleranciaFora = new List<LinhasTerminaisPontualidade>();

                    // Only attaches the link description to rows realized within tolerance. Their
                    // classification is already final.
                    linhasRealizadasNaTolerancia
                        .ForEach(linhaTerminal =>
                        {
                            // A row whose next-terminal identifier matches no loaded terminal
                            // keeps descricao_enlace unset.
                            var proxTerminal = todasLinhas.FirstOrDefault(y => y.identificador_terminal == linhaTerminal.identificador_prox_terminal);

                            if (proxTerminal != null)
                            {
                                var enlace = enlaces
                                    .FirstOrDefault(y => y.codigogrupoentidadeini == linhaTerminal.codigo_grupo_entidade && y.codigogrupoentidadefim == proxTerminal.codigo_grupo_entidade);

                                // When the next terminal exists but no link joins the two groups,
                                // or the link has no description, an empty string is stored.
                                linhaTerminal.descricao_enlace = (enlace != null && enlace.descricao != null ? enlace.descricao : String.Empty);

                            }

                            if (linhaTerminal.descricao_terminal != null)
                                linhaTerminal.descricao_terminal = (linhaTerminal.descricao_terminal);
                        });

                    // The codes of flagged rows. Alarms are fetched only for these, in one query,
                    // instead of once per row.
                    var chaves = linhasRealizadas.Select(x => x.codigo).ToList();
                    // Keeps only the lookup codes and the terminal code. The descriptions are
                    // resolved per alarm below.
                    var listaAlarmes = alarmes.Find(EspecificacaoAlarmesOperacao.AlarmesPorTerminal(chaves), x => new
                     {
                         justificativa = x.codigojustificativa,
                         status = x.codigotratamento,
                         descricao = x.codigodescricao,
                         x.codigoterminal
                     }).ToList();

                    // For each flagged row, sets the link description the same way as above, then
                    // builds the HTML alarm text.
                    linhasRealizadas
                        .ForEach(linhaTerminal =>
                        {
                            var proxTerminal = todasLinhas.FirstOrDefault(y => y.identificador_terminal == linhaTerminal.identificador_prox_terminal);

                            if (proxTerminal != null)
                            {

                                var enlace = enlaces
                                    .FirstOrDefault(y => y.codigogrupoentidadeini == linhaTerminal.codigo_grupo_entidade && y.codigogrupoentidadefim == proxTerminal.codigo_grupo_entidade);

                                linhaTerminal.descricao_enlace = (enlace != null && enlace.descricao != null ? enlace.descricao : String.Empty);
                            }

                            // Alarms are tied to rows by the alarm's terminal code equal to the
                            // row's codigo.
                            var alarmesTerminal = listaAlarmes.Where(x => x.codigoterminal == linhaTerminal.codigo);

                            if (alarmesTerminal.Any())
                            {
                                alarmesTerminal.ToList().ForEach(x =>
                                {
                                    var des = descricaoAlarmes.Find(x.descricao);
                                    var jus = justificativas.Find(x.justificativa);
                                    var trat = tratamento.Find(x.status);
                                    // Appends one entry per alarm in the form "description:
                                    // treatment - justification; <br/>". Missing lookups give
                                    // empty parts, and the " - " part is left out when there is no
                                    // justification. For example, description "Atraso" with
                                    // treatment "Aberto" and no justification adds "Atraso:
                                    // Aberto; <br/>".
                                    linhaTerminal.alarme = linhaTerminal.alarme + (des != null ? des.descricao : string.Empty) + ": " + (trat != null ? trat.descricao : string.Empty) + (jus != null ? " - " + jus.descricao : string.Empty) + "; <br/>";
                                });
                            }

                            if (linhaTerminal.descricao_terminal != null)
                                linhaTerminal.descricao_terminal = (linhaTerminal.descricao_terminal);

                        });

                    // Pending rows are grouped by schedule table and then sorted by scheduled
                    // arrival within each group. This only affects the order in which rows enter
                    // the two pending lists.
                    var linhasTerminaisPendentesAgrupadas = linhasRestantes
                        .GroupBy(x => x.codigo_linhas_tabelas)
                        .ToList();

                    linhasTerminaisPendentesAgrupadas
                        .ForEach(x =>
                        {
                            var items = x.ToList().OrderBy(y => y.hora_prevista_chegada).ToList();
                            foreach (var item in items)
                            {
                                if (item.descricao_terminal != null)
                                    item.descricao_terminal = (item.descricao_terminal);

                                // A pending row counts as within tolerance unless a missing
                                // realized time is already overdue. The tolerances default to zero
                                // ticks.
                                var toleranciaDentro = true;
                                var toleranciaChegada = (long)0;
                                var toleranciaSaida = (long)0;
                                // Starts as an empty link object, not null. If no next terminal is
                                // found, the block below still runs on it, and only
                                // descricao_enlace becomes empty. If a next terminal is found but
                                // no link matches, this becomes null and the block is skipped.
                                var terminalEspecificoLinha = new Contexto.Models.LinhasEnlaces();

                                // First source of tolerance: the company of the arrival vehicle. A
                                // link tolerance below takes precedence.
                                if (item.codigo_empresa.HasValue)
                                {
                                    var emp = empresas.Find(item.codigo_empresa.Value);

                                    if (emp != null)
                                    {
                                        toleranciaChegada = emp.bus_tolerancia_cheg_atrasada.Ticks;
                                        toleranciaSaida = emp.bus_tolerancia_saida_atrasada.Ticks;
                                    }
                                }

                                var proxTerminal = todasLinhas.FirstOrDefault(y => y.identificador_terminal == item.identificador_prox_terminal);

                                // The link is found by the row's group as start and the next
                                // terminal's group as end.
                                if (proxTerminal != null)
                                    terminalEspecificoLinha = enlaces
                                        .FirstOrDefault(y => y.codigogrupoentidadeini == item.codigo_grupo_entidade && y.codigogrupoentidadefim == proxTerminal.codigo_grupo_entidade);

                                if (terminalEspecificoLinha != null)
                                {
                                    // Link tolerances are stored as dates and only the time of day
                                    // is used. A value of 00:05 therefore means five minutes. Each
                                    // side overrides the company value only when set.
                                    if (terminalEspecificoLinha.tolerancia_cheg_atrasada != null)
                                        toleranciaChegada = terminalEspecificoLinha.tolerancia_cheg_atrasada.Value.TimeOfDay.Ticks;

                                    if (terminalEspecificoLinha.tolerancia_saida_atrasada != null)
                                        toleranciaSaida = terminalEspecificoLinha.tolerancia_saida_atrasada.Value.TimeOfDay.Ticks;

                                    item.descricao_enlace = (terminalEspecificoLinha.descricao != null ? terminalEspecificoLinha.descricao : String.Empty);
                                }

                                // No recorded arrival: overdue once the scheduled arrival plus
                                // tolerance has passed. For example, 10:00 plus 5 minutes is
                                // overdue from 10:05, so at 10:06 the row moves to outside
                                // tolerance.
                                if (item.hora_realizada_chegada == null)
                                {
                                    var horarioChegada = item.hora_prevista_chegada.Value.AddTicks(toleranciaChegada);
                                    if (DateTime.Now > horarioChegada)
                                        toleranciaDentro = false;
                                }

                                // The same check for departure. Either an overdue arrival or an
                                // overdue departure is enough to mark the row outside tolerance.
                                if (item.hora_realizada_saida == null)
                                {
                                    var horarioSaida = item.hora_prevista_saida.Value.AddTicks(toleranciaSaida);
                                    if (DateTime.Now > horarioSaida)
                                        toleranciaDentro = false;
                                }

                                // Each pending row lands in exactly one of the two lists.
                                if (toleranciaDentro)
                                    linhasToleranciaDentro.Add(item);
                                else
                                    linhasToleranciaFora.Add(item);
                            }
                        });

                    // Splits the span from earliest to latest scheduled arrival into five equal
                    // parts. Integer tick division drops any remainder. For example, 06:00 to
                    // 11:00 gives one hour per part. If all arrivals share one time, the part is
                    // zero and every boundary equals the minimum.
                    var intervalo = (horaMaxima.HasValue && horaMinima.HasValue ? (horaMaxima - horaMinima).Value.Ticks : new TimeSpan().Ticks) / 5;
                    // Boundaries of the five buckets. The first four are half-open, and the last
                    // runs from tempo4 up to and including horaMaxima, so the latest arrival is
                    // counted. With the 06:00 to 11:00 example, the boundaries are 07:00, 08:00,
                    // 09:00 and 10:00.
                    DateTime tempo1 = horaMinima.Value.AddTicks(intervalo);
                    DateTime tempo2 = tempo1.AddTicks(intervalo);
                    DateTime tempo3 = tempo2.AddTicks(intervalo);
                    DateTime tempo4 = tempo3.AddTicks(intervalo);

                    // The lists placed here are the same list objects that the charts count below.
                    PainelPontualidadeViewData viewData = new PainelPontualidadeViewData()
                    {
                        DataMinima = horaMinima,
                        DataMaxima = horaMaxima,
                        TotalProgramado = linhasTerminaisProgramadas,
                        PendenciasDentroTolerancia = linhasToleranciaDentro,
                        PendenciasForaTolerancia = linhasToleranciaFora,
                        RealizadosAlarmes = linhasRealizadas,
                        RealizadosNaTolerancia = linhasRealizadasNaTolerancia
                    };

                    #region graficos

                    // Each key equals the chart's ID, so the page can find a chart by the same
                    // name.
                    Dictionary<string, JQChart> graficos = new Dictionary<string, JQChart>();

                    #region primeiro grafico (indice de pontualidade)
                    // Share of stops that are on time or still can be: realized within tolerance
                    // plus pending within tolerance, over the total. For example, 40 plus 10 of
                    // 100 gives 50.0, shown with one decimal as the subtitle.
                    double prc_andamento = ((double)(viewData.RealizadosNaTolerancia.Count + viewData.PendenciasDentroTolerancia.Count) / (double)viewData.TotalProgramado.Count) * 100;

                    // A donut chart with three slices that add up to the total. The formatters
                    // return an empty label for any point whose category is an empty string.
                    JQChart grafico1 = new JQChart()
                    {
                        Width = 600,
                        Height = 300,
                        Title = new ChartTitleSettings()
                        {
                            Text = "Indice de pontualidade",
                            Align = ChartHorizontalAlign.Center
                        },
                        SubTitle = new ChartTitleSettings()
                        {
                            Text = prc_andamento.ToString("N1") + "%",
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
                            new ChartSeriesSettings
                            {
                                // InnerSize makes a ring. The third slice merges flagged rows and
                                // overdue pending rows into one "outside tolerance" figure.
                                Type = ChartType.Pie,
                                InnerSize = 80,
                                Data = new List<ChartPoint>()
                                {
                                    new ChartPoint{X = "R-Tolerância", Y = viewData.RealizadosNaTolerancia.Count, Color = "#0099ff" },
                                    new ChartPoint{X = "Pend dentro da toler.", Y = viewData.PendenciasDentroTolerancia.Count, Color = "#999999" },
                                    new ChartPoint{X = "Fora da Tolerância", Y = viewData.RealizadosAlarmes.Count + viewData.PendenciasForaTolerancia.Count, Color = "#eeeeee" }
                                }
                            }
                        }
                    };

                    // The key is the same as the ID set above.
                    graficos.Add("indice_pontualidade", grafico1);
                    #endregion

                    #region segundo grafico (distribuição de status)
                    // A plain pie with one slice per group. The four slices match the four
                    // disjoint lists, so together they equal the total.
                    JQChart grafico2 = new JQChart()
                    {
                        Width = 600,
                        Height = 300,
                        Title = new ChartTitleSettings()
                        {
                            Text = "Distribuição dos status",
                            Align = ChartHorizontalAlign.Center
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
                            new ChartSeriesSettings
                            {
                                // Colors match those of the same groups in the evolution chart.
                                Type = ChartType.Pie,
                                Data = new List<ChartPoint>()
                                {
                                    new ChartPoint{X = "Pend fora da toler.", Y = viewData.PendenciasForaTolerancia.Count, Color = "#ff9900" },
                                    new ChartPoint{X = "Pend dentro da toler.", Y = viewData.PendenciasDentroTolerancia.Count, Color = "#999999" },
                                    new ChartPoint{X = "R-Tolerância", Y = viewData.RealizadosNaTolerancia.Count, Color = "#0099ff" },
                                    new ChartPoint{X = "R-Alarmes", Y = viewData.RealizadosAlarmes.Count, Color = "#e9405a" }
                                }
                            }
                        }
                    };
                    graficos.Add("grafico_status", grafico2);
                    #endregion

                    #region terceiro grafico (distribuição de alarmes)
                    // A pie of which alarm flags were raised among realized rows.
                    JQChart grafico3 = new JQChart()
                    {
                        Width = 600,
                        Height = 300,
                        Title = new ChartTitleSettings()
                        {
                            Text = "Distribuição dos alarmes",
                            Align = ChartHorizontalAlign.Center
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
                            new ChartSeriesSettings
                            {
                                // Counts flags, not rows. A row with both a late arrival and a
                                // late departure adds to two slices, so the sum can exceed the
                                // number of flagged rows.
                                Type = ChartType.Pie,
                                Data = new List<ChartPoint>()
                                {
                                    new ChartPoint{X = "Chegada atrasada", Y = linhasRealizadas.Count(x => x.chegada_atrasada.Equals("T")), Color = "#450003" },
                                    new ChartPoint{X = "Chegada adiantada", Y = linhasRealizadas.Count(x => x.chegada_adiantada.Equals("T")), Color = "#5c0002" },
                                    new ChartPoint{X = "Saída atrasada", Y = linhasRealizadas.Count(x => x.saida_atrasada.Equals("T")), Color = "#94090d" },
                                    new ChartPoint{X = "Saída adiantada", Y = linhasRealizadas.Count(x => x.saida_adiantada.Equals("T")), Color = "#d40d12" }
                                }
                            }
                        }
                    };

                    graficos.Add("grafico_alarmes", grafico3);
                    #endregion

                    #region quarto grafico (evolução dos status)

                    // A stacked area chart of how the four groups spread over the five time
                    // buckets of scheduled arrival.
                    JQChart grafico4 = new JQChart();
                    // Uses 95% of the available width when known. For example, 1000 becomes 950.
                    // Otherwise it uses 600.
                    grafico4.Width = (width != null ? (int)(width.Value * 0.95) : 600);
                    grafico4.Height = 300;
                    grafico4.Type = ChartType.Area;
                    grafico4.ID = "evolucao_status";
                    grafico4.Title =
                        new ChartTitleSettings()
                        {
                            Text = "Evolução dos status",
                            Align = ChartHorizontalAlign.Center
                        };
                    // Labels read "start - end" in hours and minutes. They show only the time of
                    // day, so a period spanning midnight gives labels that do not sort by date.
                    grafico4.XAxis =
                        new List<ChartXAxisSettings>()
                        {
                                new ChartXAxisSettings
                                {
                                    Categories = new List<string>() {
                                        horaMinima.Value.ToString("HH:mm") + " - " + tempo1.ToString("HH:mm"),
                                        tempo1.ToString("HH:mm") + " - " + tempo2.ToString("HH:mm"),
                                        tempo2.ToString("HH:mm") + " - " + tempo3.ToString("HH:mm"),
                                        tempo3.ToString("HH:mm") + " - " + tempo4.ToString("HH:mm"),
                                        tempo4.ToString("HH:mm") + " - " + horaMaxima.Value.ToString("HH:mm")
                                    }
                                }
                        };

                    grafico4.YAxis =
                        new List<ChartYAxisSettings>()
                        {
                                new ChartYAxisSettings()
                                {
                                    Title = new ChartTitleSettings()
                                    {
                                        Text = "Chegadas e Saídas"
                                    }
                                }
                        };
                    // Normal stacking piles the series, so the height of each bucket equals the
                    // total count of stops scheduled in it.
                    grafico4.PlotOptions = new ChartPlotOptionsSettings()
                    {
                        Area = new ChartAreaSettings()
                        {
                            Stacking = ChartSeriesStacking.Normal
                        }
                    };
                    // Each series counts its list per bucket with the same boundaries as the
                    // labels. The last bucket includes horaMaxima.
                    grafico4.Series = new List<ChartSeriesSettings>()
                        {
                            new ChartSeriesSettings
                            {
                                // Rows with a null scheduled arrival match no bucket, because
                                // comparisons with null are false.
                                Name = "R-Alarmes",
                                Data = new List<ChartPoint>().FromCollection(new[]
                                {
                                    linhasRealizadas.Count(x => x.hora_prevista_chegada >= horaMinima && x.hora_prevista_chegada < tempo1),
                                    linhasRealizadas.Count(x => x.hora_prevista_chegada >= tempo1 && x.hora_prevista_chegada < tempo2),
                                    linhasRealizadas.Count(x => x.hora_prevista_chegada >= tempo2 && x.hora_prevista_chegada < tempo3),
                                    linhasRealizadas.Count(x => x.hora_prevista_chegada >= tempo3 && x.hora_prevista_chegada < tempo4),
                                    linhasRealizadas.Count(x => x.hora_prevista_chegada >= tempo4 && x.hora_prevista_chegada <= horaMaxima)
                                }),
                                Color = "#e9405a"
                            },
                            new ChartSeriesSettings
                            {
                                Name = "Pend. fora da tolerância",
                                Data = new List<ChartPoint>().FromCollection(new[]
                                {
                                    linhasToleranciaFora.Count(x => x.hora_prevista_chegada >= horaMinima && x.hora_prevista_chegada < tempo1),
                                    linhasToleranciaFora.Count(x => x.hora_prevista_chegada >= tempo1 && x.hora_prevista_chegada < tempo2),
                                    linhasToleranciaFora.Count(x => x.hora_prevista_chegada >= tempo2 && x.hora_prevista_chegada < tempo3),
                                    linhasToleranciaFora.Count(x => x.hora_prevista_chegada >= tempo3 && x.hora_prevista_chegada < tempo4),
                                    linhasToleranciaFora.Count(x => x.hora_prevista_chegada >= tempo4 && x.hora_prevista_chegada <= horaMaxima)
                                }),
                                Color = "#ff9900"
                            },
                            new ChartSeriesSettings
                            {
                                Name = "Pend. dentro da tolerância",
                                Data = new List<ChartPoint>().FromCollection(new[]
                                {
                                    linhasToleranciaDentro.Count(x => x.hora_prevista_chegada >= horaMinima && x.hora_prevista_chegada < tempo1),
                                    linhasToleranciaDentro.Count(x => x.hora_prevista_chegada >= tempo1 && x.hora_prevista_chegada < tempo2),
                                    linhasToleranciaDentro.Count(x => x.hora_prevista_chegada >= tempo2 && x.hora_prevista_chegada < tempo3),
                                    linhasToleranciaDentro.Count(x => x.hora_prevista_chegada >= tempo3 && x.hora_prevista_chegada < tempo4),
                                    linhasToleranciaDentro.Count(x => x.hora_prevista_chegada >= tempo4 && x.hora_prevista_chegada <= horaMaxima)
                                }),
                                Color = "#999999"
                            },
                            new ChartSeriesSettings
                            {
                                Name = "R-Tolerância",
                                Data = new List<ChartPoint>().FromCollection(new[]
                                {
                                    linhasRealizadasNaTolerancia.Count(x => x.hora_prevista_chegada >= horaMinima && x.hora_prevista_chegada < tempo1),
                                    linhasRealizadasNaTolerancia.Count(x => x.hora_prevista_chegada >= tempo1 && x.hora_prevista_chegada < tempo2),
                                    linhasRealizadasNaTolerancia.Count(x => x.hora_prevista_chegada >= tempo2 && x.hora_prevista_chegada < tempo3),
                                    linhasRealizadasNaTolerancia.Count(x => x.hora_prevista_chegada >= tempo3 && x.hora_prevista_chegada < tempo4),
                                    linhasRealizadasNaTolerancia.Count(x => x.hora_prevista_chegada >= tempo4 && x.hora_prevista_chegada <= horaMaxima)
                                }),
                                Color = "#0099ff"
                            }
                        };

                    graficos.Add("evolucao_status", grafico4);

                    #endregion

                    #endregion

                    // The charts and viewData go on the single page model, and that page is added
                    // only on this path.
                    baseViewModel.setGraphs(graficos);
                    baseViewModel.dados.Add("viewData", viewData);
                    view.Add(baseViewModel);
                }
            }
            // The title is set even when the page list is empty.
            var viewModel = new PagesBaseViewModel(view);
            viewModel.dados.Add("Titulo", "Painel de Pontualidade");
            return viewModel;
        }

        /// <summary>
        /// Declares one date filter, "periodo", with the operators hoje, horas and minutos,
        /// preselected to hoje. The "CAMPO" name is the key that GetData and
        /// getEspecificationsLinhasTerminais look up.
        /// </summary>
        public JsonResult GetFilter()
        {
            IFiltroJson filter = new FiltroJson();

            // The entry under key "0" is the initial selection. Its BLOQUEADO value is passed
            // through as is.
            filter.AddFiltro(new Dictionary<string, object>()
            {
                { "CAMPO", "periodo" },
                { "NOMEAMIGAVEL", "Periodo" },
                { "TIPO", "data" },
                { "OPERADORES", String.Format("{0},{1},{2}", "hoje", "horas", "minutos") },
                { "0", new FiltroSelecionado()
                {
                    BLOQUEADO = "2",
                    OPERADOR = "hoje"
                }}
            });

            // The declared filters are serialized into an MVC JsonResult for the client.
            return filter.GetJson();
        }

        /// <summary>
        /// Replaces the width given to the constructor. It affects only the evolution chart, built
        /// on the next GetData call.
        /// </summary>
        public void setTotalWidth(int width)
        {
            this.width = width;
        }

        /// <summary>
        /// These output members are not supported here, and each throws NotSupportedException when
        /// called.
        /// </summary>
        public string GeneratePDF()
        {
            throw new NotSupportedException();
        }

        public string GenerateExcel()
        {
            throw new NotSupportedException();
        }

        public void setGraphID(string id)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Drill-down is not supported and always throws.
        /// </summary>
        public IViewModel GetDataDetalhamento()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Builds the query for stops. It always starts from started, non-cancelled stops, then
        /// narrows by company list and start time when those filter values are present.
        /// </summary>
        private IEspecificacao<LinhasTerminais> getEspecificationsLinhasTerminais()
        {
            // The base condition is always applied, even when no filter value is set.
            IEspecificacao<LinhasTerminais> specification = EspecificacaoLinhasTerminais.LinhasIniciadasNaoCanceladas();

            if (filtro.CampoContemValor("empresas"))
            {
                string tipoFiltro = filtro.PegarTipoFiltro("empresas");
                string valor = filtro.PegarValorCampo("empresas");

                // Only the "lista" type is handled. The value must be a JSON array of integers,
                // for example "[3,7]", and other types add no company condition.
                if (tipoFiltro.Equals("lista"))
                {
                    List<int> codigoEmpresas = JsonConvert.DeserializeObject<List<int>>(valor);
                    // An empty array adds no condition, so every company is included.
                    if (codigoEmpresas.Count > 0) specification = specification.And(EspecificacaoLinhasTerminais.ListaEmpresas(codigoEmpresas));
                }
            }

            // Reads the operator type here, while GetData's label uses the operator's display
            // name.
            if (filtro.CampoContemValor("periodo"))
            {
                string tipo = filtro.PegarTipoFiltro("periodo");
                string valor = filtro.PegarValorCampo("periodo");

                // Any type the switch does not name leaves the start at the current moment.
                DateTime Inicio = DateTime.Now;

                // Types other than "hoje" turn the numeric value into a negative offset from now.
                // For example, "horas" with "2" starts two hours ago. The switch also handles
                // "ultimos" in days, though GetFilter does not offer it.
                switch (tipo)
                {
                    case "hoje":
                        // Today from midnight on. The value is ignored for this type.
                        Inicio = Inicio.Date;
                        break;

                    case "ultimos":
                        Inicio = Inicio.AddDays((-Convert.ToInt32(valor)));
                        break;

                    case "horas":
                        Inicio = Inicio.AddHours((-Convert.ToInt32(valor)));
                        break;

                    case "minutos":
                        Inicio = Inicio.AddMinutes((-Convert.ToInt32(valor)));
                        break;
                }

                // Only stops dated after the computed start are kept.
                specification = specification.And(EspecificacaoLinhasTerminais.DataMaior(Inicio));
            }

            return specification;
        }
    }
}
