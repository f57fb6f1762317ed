/*
 * Builds a driver ranking over one or more selected periods. GetDataList reads the period ids and
 * optional thresholds from the shared Filtro, sums telemetry and alarm figures per driver over the
 * combined date range, and merges them with the per-period participant bonuses and deductions. It
 * rescales the scores so the best final score becomes 100, applies an optional minimum-score cut,
 * and sorts by final score and then by the active tie-break criteria. GetData renders that list as
 * an HTML grid whose columns depend on "tipoRelatorio", and GeneratePDF turns the grid into a PDF
 * and returns its URL. GetDataList writes a "data" range into Filtro before the telemetry and
 * alarm specification builders read it, so that call order matters.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Components.Grid.Interfaces;
using Dashboard.Dominio.Infrastructure;
using Dashboard.Dominio.Infrastructure.Attributes;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Specifications.Relatorios;
using Dashboard.Dominio.ViewModel;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using Trirand.Web.Mvc;
using System.Reflection;
using System.Linq.Expressions;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    /// <summary>
    /// Apart from Requisicao, it keeps no per-call state; every report method takes its parameters
    /// from the injected Filtro.
    /// </summary>
    public class GCEPTPeriodos : Interfaces.Services
    {
        private readonly IRepository<TelemetriaHrom> TelemetriaHromRepository;
        private readonly IRepository<AlarmesHromTelemetria> AlarmesHromRepository;
        private readonly IRepository<Dashboard.Contexto.Models.Motoristas> MotoristasRepository;
        private readonly IRepository<DescricaoAlarmesOperacao> DescricaoAlarmesOperacaoRepository;
        private readonly IRepository<Dashboard.Contexto.Models.GCEPTPeriodos> PeriodosRepository;
        private readonly IRepository<GCEPTCriterioDesempate> CriterioDesempateRepository;

        /// <summary>
        /// Filtro is both read and written here: GetDataList adds a "data" entry, and that same
        /// instance then carries the computed range into the specification builders.
        /// </summary>
        private readonly IFiltro Filtro;

        /// <summary>
        /// GeneratePDF passes this value to pdf.GetUrlPath to build the link it returns.
        /// </summary>
        public string Requisicao { get; set; }

        public GCEPTPeriodos(Dashboard.Dominio.Interfaces.IRepository<Dashboard.Contexto.Models.GCEPTPeriodos> _periodosRepository, IRepository<TelemetriaHrom> _telemetriaHromRepository, IRepository<AlarmesHromTelemetria> _alarmesHromRepository, IRepository<Dashboard.Contexto.Models.Motoristas> _motoristasRepository, IRepository<DescricaoAlarmesOperacao> _descricaoAlarmesOperacaoRepository, IRepository<GCEPTCriterioDesempate> _criterioDesempateRepository, IFiltro _filtro)
        {
            this.PeriodosRepository = _periodosRepository;
            this.TelemetriaHromRepository = _telemetriaHromRepository;
            this.MotoristasRepository = _motoristasRepository;
            this.AlarmesHromRepository = _alarmesHromRepository;
            this.DescricaoAlarmesOperacaoRepository = _descricaoAlarmesOperacaoRepository;
            this.CriterioDesempateRepository = _criterioDesempateRepository;
            this.Filtro = _filtro;
        }

        /// <summary>
        /// Responsável por adicionar os atributos que deverão ser retornados no método index e os atributos de pesquisar dos relatórios.
        /// </summary>
        /// <returns></returns>
        public IViewModel GetParams()
        {
            BaseViewModel result = new BaseViewModel();

            // ToList runs before Select, so string.Format and the "dd/MM/yyyy" formatting happen
            // in memory on the loaded periods. Each item shows the name and both dates, and its
            // Value holds the period Id that GetDataList later parses from the comma-separated
            // "periodos" field.
            List<SelectListItem> itens = PeriodosRepository.Find(getEspecificationsPeriodo()).ToList().Select(x => new SelectListItem { Text = string.Format("{0} - De {1} Até {2}", x.Nome, x.DataInicio.ToString("dd/MM/yyyy"), x.DataFim.ToString("dd/MM/yyyy")), Value = x.Id.ToString() }).ToList();
            
            // The option list is exposed under the "Periodos" key of the view model's data
            // dictionary.
            result.dados.Add("Periodos", itens);

            return result;
        }

        public string GenerateExcel()
        {
            throw new NotImplementedException();
        }

        public string GeneratePDF()
        {
            List<IHtmlString> Pages = new List<IHtmlString>();
            // The cast to IBaseViewModel gives access to getPages; GetData wraps its grid as a
            // single page.
            IBaseViewModel view = (IBaseViewModel)GetData(true);
            ConvertChart ChartImage = new ConvertChart("TelemetriaPorHora" + DateTime.Now.ToString().Replace("/", "").Replace(":", ""));

            // Each page's grid HTML becomes one entry in the list that the PDF object renders.
            foreach (IBaseViewModel item in view.getPages())
                Pages.Add(new HtmlString(item.getGridHtml().ToString()));

            // The class names here match those assigned in GetData, such as tablePersonalBorda on
            // the table, so the exported grid keeps its borders and font sizes.
            string cssDefault = @"
h1 {
    margin-bottom: 10px;
    font-size: 14px;
}

h2 {
    margin-bottom: 5px;
    font-size: 12px;
}

thead tr {
    border: 1px solid black;
    background-color: #464949;
    color: #ffffff;
}

.tablePersonalBorda {
    border-collapse: collapse;
    width: 100%;
    margin-top: 10px;
}

.trPersonalCinza {
    background-color: #D8D8D8;
}

.tablePersonalBorda td {
    border-collapse: collapse;
    padding: 4px;
    font-size: 10px;
}";

            // Orientation, CSS, file name and header are set before GeneratePdf, so the generated
            // file picks them up.
            PDF pdf = new PDF(Pages);
            pdf.setOrientation("portrait");
            pdf.AddCss(cssDefault);
            pdf.setFileName("Ranking GCEPT");
            pdf.setHeader("Ranking GCEPT");
            pdf.GeneratePdf();
            ChartImage.deleteFolder();

            // GetUrlPath runs after generation and builds the returned address from the Requisicao
            // value.
            return pdf.GetUrlPath(Requisicao);
        }

        public IViewModel GetData(bool export = false)
        {
            // GetDataList returns drivers already ranked and sorted, so the position column below
            // is just the list index plus one.
            List<TelemetriaGCEPT> result = GetDataList();
            string tipoRelatorio = Filtro.PegarValorCampo("tipoRelatorio");
            // The pt-BR culture makes "0.00" use a comma as the decimal separator; for example,
            // 87.5 is shown as "87,50".
            System.Globalization.CultureInfo provider = new System.Globalization.CultureInfo("pt-BR");

            Grid.Grid grid = new Grid.Grid();
            grid.CssClass = "tablePersonalBorda";
            grid.addAttributes("id", "table-grid");
            grid.addAttributes("width", "100%");

            // A value of "1" selects the detailed eight-column layout. Any other value, including
            // a missing one, uses the compact layout that merges the three adjustment columns into
            // one.
            if (tipoRelatorio == "1")
            {
                IRow headerRow = new GridRow(new List<ICell> {
                    new GridTd() { InnerHtml = "Posição", Align = "center"},
                    new GridTd() { InnerHtml = "Matrícula", Align = "center"},
                    new GridTd() { InnerHtml = "Motorista", Align = "center"},
                    new GridTd() { InnerHtml = "Eficiência", Align = "center"},
                    new GridTd() { InnerHtml = "Inconformidades", Align = "center" },
                    new GridTd() { InnerHtml = "Descontos", Align = "center" },
                    new GridTd() { InnerHtml = "Acréscimos", Align = "center" },
                    new GridTd() { InnerHtml = "Pontuação Final", Align = "center" }
                })
                {
                    CssClass = "trPersonalBorda1"
                };

                grid.addHeader(headerRow);

                // Position is i + 1, so the first element (highest final score) is ranked 1.
                for (int i = 0; i < result.Count; i++) 
                {
                    grid.addRow(new GridRow(new List<ICell> {
                        new GridTd() { InnerHtml = (i + 1).ToString(), Align = "center"},
                        new GridTd() { InnerHtml = result[i].Matricula, Align = "center"},
                        new GridTd() { InnerHtml = result[i].Nome, Align = "center"},
                        new GridTd() { InnerHtml = result[i].Eficiencia.ToString("0.00",provider), Align = "center" },
                        new GridTd() { InnerHtml = result[i].Inconformidades.ToString("0.00",provider), Align = "center" },
			new GridTd() { InnerHtml = result[i].Descontos.ToString("0.00",provider), Align = "center" },
                        new GridTd() { InnerHtml = result[i].Acrescimos.ToString("0.00",provider), Align = "center" },
                        new GridTd() { InnerHtml = result[i].PontuacaoFinal.ToString("0.00",provider), Align = "center" }
                    }));

                }
            }
            else
            {
                IRow headerRow = new GridRow(new List<ICell> {
                    new GridTd() { InnerHtml = "Posição", Align = "center"},
                    new GridTd() { InnerHtml = "Matrícula", Align = "center"},
                    new GridTd() { InnerHtml = "Motorista", Align = "center"},
                    new GridTd() { InnerHtml = "Eficiência", Align = "center"},
                    new GridTd() { InnerHtml = "Descontos e Acréscimos", Align = "center" },
                    new GridTd() { InnerHtml = "Pontuação Final", Align = "center" }
                })
                {
                    CssClass = "trPersonalBorda1"
                };

                grid.addHeader(headerRow);

                // Same ranking order as the detailed layout, with fewer columns.
                for (int i = 0; i < result.Count; i++) 
                {
                    // The merged column adds Inconformidades and Descontos, which are already
                    // negative, to Acrescimos; for example, -3.20 + -1.00 + 2.50 is shown as
                    // "-1,70".
                    grid.addRow(new GridRow(new List<ICell> {
                        new GridTd() { InnerHtml = (i + 1).ToString(), Align = "center"},
                        new GridTd() { InnerHtml = result[i].Matricula, Align = "center"},
                        new GridTd() { InnerHtml = result[i].Nome, Align = "center"},
                        new GridTd() { InnerHtml = result[i].Eficiencia.ToString("0.00",provider), Align = "center" },
                        new GridTd() { InnerHtml = (result[i].Inconformidades + result[i].Descontos + result[i].Acrescimos).ToString("0.00",provider), Align = "center" },
                        new GridTd() { InnerHtml = result[i].PontuacaoFinal.ToString("0.00",provider), Align = "center" }
                    }));
                }

            }

            // The grid is wrapped as the only page, which is the shape GeneratePDF iterates over.
            return new PagesBaseViewModel(new List<IBaseViewModel>{
                    (IBaseViewModel)new BaseViewModel(grid)
            });
        }

        public List<TelemetriaGCEPT> GetDataList()
        {
            // "periodos" must hold comma-separated integers such as "3,5". An empty or non-numeric
            // piece makes Convert.ToInt32 throw a FormatException.
            int[] idsPeriodo = Filtro.PegarValorCampo("periodos").Split(',').Select(x => Convert.ToInt32(x)).ToArray();
            List<TelemetriaGCEPT> result = new List<TelemetriaGCEPT>();
            // All alarm descriptions are loaded once, so the per-alarm lookups in the loop below
            // run in memory.
            List<DescricaoAlarmesOperacao> alarmesDescricaoList = DescricaoAlarmesOperacaoRepository.List().ToList();

            //Pegar os criterios de desempate aplicaveis
            List<GCEPTCriterioDesempate> criterios = CriterioDesempateRepository.List(x => x.Ativo == 1).OrderBy(x => x.Ordem).ToList();
            List<TipoCriterioDesempate> _ordem = new List<TipoCriterioDesempate>();
            foreach (GCEPTCriterioDesempate item in criterios)
            {
                // Each criterion Id is cast directly to the enum, so stored Ids must equal
                // TipoCriterioDesempate values. The list keeps the ascending Ordem sequence, which
                // later becomes tie-break precedence.
                _ordem.Add((TipoCriterioDesempate)item.Id);
            }
            

            // Only active periods among the requested ids are used; ids that match nothing are
            // silently dropped.
            List<Dashboard.Contexto.Models.GCEPTPeriodos> periodos = PeriodosRepository.List(x => x.Ativo && idsPeriodo.Contains(x.Id)).ToList();
            if (periodos.Count == 0)
                return result;

            // The range runs from the earliest start to the latest end, so picking two
            // non-adjacent periods (say January and March) also pulls in telemetry for the gap
            // between them.
            DateTime dataInicio = periodos.Min(x => x.DataInicio), dataFim = periodos.Max(x => x.DataFim);
            // This adds an "entre" filter on "data", which getEspecificationsTelemetriaHrom and
            // getEspecificationsAlarmesHromTelemetria read when the two queries below build their
            // specifications. The dates are written with ToShortDateString and later parsed with
            // Convert.ToDateTime, both using the current culture.
            Filtro.AddFiltro("data", dataInicio.ToShortDateString(), dataFim.ToShortDateString(), "entre", "");
            
            // The projection runs in the query; grouping and summing per driver code happen in
            // memory after ToList. The result therefore has at most one row per CodigoMotorista.
            List<TelemetriaAux> resultTelemetria = TelemetriaHromRepository.Find<TelemetriaAux>(getEspecificationsTelemetriaHrom(), x => new TelemetriaAux
            {
                CodigoMotorista = x.codigo_motorista,
                TempoFaixaVerde = x.tempo_faixaverde,
                TempoDentroFaixaVerde = x.tempo_dentro_faixaverde,
                Hodometro = x.hodometro
            }).ToList().GroupBy(x => x.CodigoMotorista).Select(x => new TelemetriaAux {
                CodigoMotorista = x.Key,
                TempoFaixaVerde = x.Sum(y => y.TempoFaixaVerde),
                TempoDentroFaixaVerde = x.Sum(y => y.TempoDentroFaixaVerde),
                Hodometro = x.Sum(y => y.Hodometro)
            }).ToList();

            // Rows are grouped by the (alarm code, driver code) pair. Tuple compares by value, so
            // every row with the same pair is merged into one total of quantity and duration.
            List<AlarmesAux> alarmesList = AlarmesHromRepository.Find<AlarmesAux>(getEspecificationsAlarmesHromTelemetria(), x => new AlarmesAux
            {
                CodigoAlarme = x.codigoalarme,
                CodigoMotorista = x.codigo_motorista,
                Quantidade = x.quantidade,
                Duracao = x.duracao
            }).ToList().GroupBy(x => new Tuple<int, string>(x.CodigoAlarme, x.CodigoMotorista)).Select(x => new AlarmesAux
            {
                CodigoMotorista = x.Key.Item2,
                CodigoAlarme = x.Key.Item1,
                Quantidade = x.Sum(y => y.Quantidade),
                Duracao = x.Sum(y => y.Duracao)
            }).ToList();

            //Recuperar os informações de motorista para pegar o nome e matrícula
            List<MotoristasAux> motoristas = MotoristasRepository.List<MotoristasAux>(x => new MotoristasAux {
                Codigo = x.codigo,
                Nome = x.nome,
                MatriculaMotorista = x.matricula,
                CodigoEmpresa = x.codigoempresa
            });

            // Telemetry rows whose driver code has no driver record are skipped here. Their name,
            // company, efficiency and alarm deductions are never filled in.
            foreach (TelemetriaAux item in resultTelemetria)
            {
                // Driver codes are compared with Equals, so the match is exact and case-sensitive
                // for strings.
                MotoristasAux motorista = motoristas.FirstOrDefault(x => x.Codigo.Equals(item.CodigoMotorista));

                if (motorista == null)
                    continue;

                item.MatriculaMotorista = motorista.MatriculaMotorista;
                item.codigoEmpresa = motorista.CodigoEmpresa;
                item.NomeMotorista = motorista.Nome;
                //Calcula a eficiencia do motorista
                item.Eficiencia = (decimal)item.TempoDentroFaixaVerde * 100 / (item.TempoFaixaVerde == 0 ? 1 : (decimal)item.TempoFaixaVerde);

                //Pega os alarmes do motorista baseado no data frame alarmesList
                var alarmesListMotorista = alarmesList.Where(x => x.CodigoMotorista.Equals(item.CodigoMotorista));

                // Every summed alarm pair for this driver adds its deduction to the driver's
                // Inconformidades.
                foreach (AlarmesAux itemAlarme in alarmesListMotorista)
                {
                    // First throws InvalidOperationException when an alarm code has no description
                    // row.
                    DescricaoAlarmesOperacao alarmeDescricao = alarmesDescricaoList.First(x => x.codigo.Equals(itemAlarme.CodigoAlarme));

                    // The chosen weight is the first one that started on or before dataInicio and
                    // is either open-ended or ends on or after dataFim, so it must cover the whole
                    // combined range.
                    AlarmesPesoVigente alarmePeso = alarmeDescricao.AlarmesPesoVigentes.FirstOrDefault(p => (p.data_vigencia <= dataInicio && p.data_fim == null) || (p.data_vigencia <= dataInicio && p.data_fim >= dataFim));

                    // Both values are reset first, so an alarm with no matching weight gets zero
                    // allowance and zero weight, which yields no deduction.
                    itemAlarme.Permitido = 0;
                    itemAlarme.Peso = 0;

                    if (alarmePeso != null && alarmePeso.permitido != null)
                        itemAlarme.Permitido = alarmePeso.permitido;
                    if (alarmePeso != null && alarmePeso.peso != null)
                        itemAlarme.Peso = Convert.ToDecimal(alarmePeso.peso);
                    if (itemAlarme.Peso == null)
                        itemAlarme.Peso = 0;

                    // "T" measures the excess by occurrence count; any other value measures it by
                    // accumulated duration. Example: Quantidade 12, Permitido 10, Peso 0.5,
                    // TempoFaixaVerde 200 gives Excedido 2 and Descontos 0.5 × 2 / 200 × 100 =
                    // 0.5.
                    if (alarmeDescricao.toleranciaquantidade == "T")
                    {
                        itemAlarme.Excedido = itemAlarme.Quantidade - (int)itemAlarme.Permitido.Value;
                        if (itemAlarme.Excedido < 0) itemAlarme.Excedido = 0;
                        // This guard avoids dividing by zero; when no green-band time exists, no
                        // deduction is computed for this alarm.
                        if (item.TempoFaixaVerde > 0)
                            itemAlarme.Descontos = itemAlarme.Peso.Value * itemAlarme.Excedido / item.TempoFaixaVerde * 100;
                    }
                    else
                    {
                        itemAlarme.Excedido = itemAlarme.Duracao - (int)itemAlarme.Permitido.Value;
                        if (itemAlarme.Excedido < 0) itemAlarme.Excedido = 0;
                        if (item.TempoFaixaVerde > 0)
                            itemAlarme.Descontos = itemAlarme.Peso.Value * itemAlarme.Excedido / item.TempoFaixaVerde * 100;
                    }

                    // Deductions are clamped to zero so an alarm can never raise the score.
                    if (itemAlarme.Descontos < 0) itemAlarme.Descontos = 0;

                    // The sum is kept positive here and flipped to negative when the result row is
                    // built.
                    item.Inconformidades += itemAlarme.Descontos;

                }

            }

            //Tem que estar presente em no mínimo um período
            //Tem que ter a quilometragem mínima ou default
            IEnumerable<Dashboard.Contexto.Models.GCEPTParticipantes> grouping = periodos.Aggregate(new List<Dashboard.Contexto.Models.GCEPTParticipantes>(), (seed, arg) => 
            {
                // The participants of all selected periods are flattened into one list. The chain
                // then keeps active, non-eliminated entries and merges them per
                // MatriculaMotorista, summing the totals and taking EmpresaId from the first
                // entry. Aggregate runs immediately, but Where/GroupBy are deferred until the
                // foreach below.
                seed.AddRange(arg.Participantes);
                return seed;
            }).Where(x => x.Ativo && !x.EliminadoRegra).GroupBy(x => x.MatriculaMotorista).Select(x => new Dashboard.Contexto.Models.GCEPTParticipantes {
                MatriculaMotorista = x.Key,
                EmpresaId = x.First().EmpresaId,
                TotalAcrescimos = x.Sum(y => y.TotalAcrescimos),
                TotalDescontos = x.Sum(y => y.TotalDescontos),
                HorasTrabalho = x.Sum(y => y.HorasTrabalho),
                QuantidadeAlarmes = x.Sum(y => y.QuantidadeAlarmes),
                QuantidadeConvocacoes = x.Sum(y => y.QuantidadeConvocacoes),
                Pontuacao = x.Sum(y => y.Pontuacao)
            });

            // The minimum distance is compared with the odometer total summed over the whole
            // range. Drivers below it drop out of resultTelemetria, so they find no match in the
            // participant loop and leave the ranking.
            if (Filtro.CampoContemValor("kilometragemMinima"))
            {
                decimal kmMinimo = Convert.ToDecimal(Filtro.PegarValorCampo("kilometragemMinima"));
                
                resultTelemetria = resultTelemetria.Where(x => x.Hodometro >= kmMinimo).ToList();
            }
                
            foreach (Dashboard.Contexto.Models.GCEPTParticipantes itemParticipante in grouping)
            {
                // A participant's matricula is matched against the telemetry driver code together
                // with the company. Because telemetry was grouped per driver code, at most one row
                // can match, so SingleOrDefault does not throw here.
                TelemetriaAux resultado = resultTelemetria.Where(x => x.CodigoMotorista == itemParticipante.MatriculaMotorista && x.codigoEmpresa == itemParticipante.EmpresaId).SingleOrDefault();
                
                // Participants without telemetry in the range, or filtered out by distance, are
                // left out of the ranking.
                if (resultado == null)
                    continue;

                // Inconformidades and Descontos are stored as negatives for display.
                // PontuacaoFinal is efficiency minus inconformities minus deductions plus bonuses;
                // for example, 80 − 5 − 2 + 3 = 76.
                result.Add(new TelemetriaGCEPT {
                    Matricula = resultado.MatriculaMotorista,
                    Nome = resultado.NomeMotorista,
                    Eficiencia = resultado.Eficiencia,
                    Inconformidades = resultado.Inconformidades * -1,
                    Acrescimos = Convert.ToDecimal(itemParticipante.TotalAcrescimos),
                    Descontos = Convert.ToDecimal(itemParticipante.TotalDescontos) * -1,
                    PontuacaoFinal = resultado.Eficiencia - resultado.Inconformidades - Convert.ToDecimal(itemParticipante.TotalDescontos) + Convert.ToDecimal(itemParticipante.TotalAcrescimos),
                    HorasTrabalho = itemParticipante.HorasTrabalho,
                    QuantidadeAlarmes = itemParticipante.QuantidadeAlarmes,
                    QuantidadeConvocacoes = itemParticipante.QuantidadeConvocacoes
                });
            }

            // Returning early keeps the Max call below from running on an empty list.
            if (result.Count == 0)
                return result;

            //Converter a pontuação da tabela para 100%

            decimal fator = 100.00M / result.Max(x => x.PontuacaoFinal);

            // The factor is 100 divided by the highest final score. With a top score of 76 it is
            // about 1.3158, so the leader becomes 100 and everyone else scales proportionally.
            // Each column is then cut to two decimals with Math.Truncate. A top score of zero
            // makes the decimal division throw DivideByZeroException.
            foreach (TelemetriaGCEPT item in result)
            {
                item.Eficiencia = ((Math.Truncate(100M * item.Eficiencia * fator)) / 100M);
                item.Inconformidades = ((Math.Truncate(100M * item.Inconformidades * fator)) / 100M);
                item.Acrescimos = ((Math.Truncate(100M * item.Acrescimos * fator)) / 100M);
                item.Descontos = ((Math.Truncate(100M * item.Descontos * fator)) / 100M);
                item.PontuacaoFinal = ((Math.Truncate(100M * item.PontuacaoFinal * fator)) / 100M);

                // Math.Truncate moves negative values toward zero, so the remainder can be
                // positive or negative. Folding it into Eficiencia makes the displayed columns add
                // up exactly to the displayed final score.
                decimal sobra = item.PontuacaoFinal - (item.Eficiencia + item.Inconformidades + item.Acrescimos + item.Descontos);

                //Adjusta os resultados de acordo com a pontução final truncada ao colocado na tabela
                //Por ser um truncate, sempre irá faltar valor da pontuação
                item.Eficiencia += sobra;
            }

            // The minimum score is compared against the rescaled values, so it is expressed on the
            // 0–100 scale.
            if (Filtro.CampoContemValor("pontuacaoMinima"))
            {
                decimal pontuacaoMinima = Convert.ToDecimal(Filtro.PegarValorCampo("pontuacaoMinima"));
                 
                result = result.Where(x => x.PontuacaoFinal >= pontuacaoMinima).ToList();
            }
                
            // Final score descending is the primary order. AsQueryable lets the reflected
            // Queryable.ThenBy calls chain onto the in-memory list.
            IQueryable<TelemetriaGCEPT> sortedResult = result.OrderByDescending(x => x.PontuacaoFinal).AsQueryable();
            var parametro = Expression.Parameter(typeof(TelemetriaGCEPT), "x");

            foreach (TipoCriterioDesempate ordemItem in _ordem)
            {
                ReflectionOrderByAttribute reflectionAttribute;
                // The ReflectionOrderByAttribute is read from the enum field that matches the
                // criterion's name; criteria without the attribute add no ordering.
                if ((reflectionAttribute = (ReflectionOrderByAttribute)Attribute.GetCustomAttribute(ordemItem.GetType().GetField(Enum.GetName(ordemItem.GetType(), ordemItem)), typeof(ReflectionOrderByAttribute))) != null)
                {
                    PropertyInfo prop = typeof(TelemetriaGCEPT).GetProperty(reflectionAttribute.PropertyName);
                    string methodName = reflectionAttribute.Ascending ? "ThenBy" : "ThenByDescending";
                    // This takes the first public Queryable method with that name and closes it
                    // over TelemetriaGCEPT and double?. The cast to
                    // Expression<Func<TelemetriaGCEPT, double?>> therefore requires the named
                    // property to be of type double?.
                    MethodInfo thenBy = typeof(Queryable).GetMethods().Where(x => x.Name == methodName).ElementAt(0).MakeGenericMethod(new Type[]
                    {
                        typeof(TelemetriaGCEPT),
                        typeof(double?)
                    });
                    Expression<Func<TelemetriaGCEPT, double?>> ordenacao = (Expression<Func<TelemetriaGCEPT, double?>>)Expression.Lambda(Expression.Property(parametro, prop.Name), new ParameterExpression[]
                    {
                        parametro
                    });
                    // Each criterion is appended after the previous ones, so a criterion with a
                    // lower Ordem decides ties before those that follow.
                    sortedResult = (IOrderedQueryable<TelemetriaGCEPT>)thenBy.Invoke(null, new object[]
                    {
                        sortedResult,
                        ordenacao
                    });
                }
            }

            // The sort is applied here, materializing the ordered queryable back into a list.
            result = sortedResult.ToList();

            return result;
        }

        /// <summary>
        /// A non-null driver is always required. A company list is added only when "empresas" has
        /// type "lista" and holds a non-empty JSON array of integers. A date range is added only
        /// when "data" has type "entre".
        /// </summary>
        private IEspecificacao<TelemetriaHrom> getEspecificationsTelemetriaHrom()
        {
            IEspecificacao<TelemetriaHrom> espec = EspecificacaoTelemetriaHrom
                .MotoristaNotNull();

            if (Filtro.CampoContemValor("empresas"))
            {

                string tipo = Filtro.PegarTipoFiltro("empresas");
                string valor = Filtro.PegarValorCampo("empresas").ToString();

                if (tipo.Equals("lista"))
                {
                    // The value is parsed as a JSON integer array, such as "[1,2]".
                    List<int> arrayEmpresas = JsonConvert.DeserializeObject<List<int>>(valor);

                    if (arrayEmpresas.Count > 0)
                    {
                        espec = espec
                            .And(EspecificacaoTelemetriaHrom.ListaEmpresas(arrayEmpresas));
                    }
                }
            }

            if (Filtro.CampoContemValor("data"))
            {
                string tipo = Filtro.PegarTipoFiltro("data");
                string valorDe = Filtro.PegarValorCampo("data");

                if (tipo.Equals("entre"))
                {
                    string valorAte = Filtro.PegarValor2Campo("data");
                    // The end moves to the last millisecond of its day, so a range ending on a
                    // given day includes all of that day's records; the start is used as parsed.
                    espec = espec.And(EspecificacaoTelemetriaHrom.DataEntre(Convert.ToDateTime(valorDe), Convert.ToDateTime(valorAte).Date.AddDays(1).AddMilliseconds(-1)));
                }
            }
            return espec;
        }

        private IEspecificacao<Dashboard.Contexto.Models.GCEPTPeriodos> getEspecificationsGCEPTPeriodos()
        {
            IEspecificacao<Dashboard.Contexto.Models.GCEPTPeriodos> espec = EspecificacaoGCEPTPeriodos.Ativos();

            if (Filtro.CampoContemValor("empresas"))
            {
                string tipo = Filtro.PegarTipoFiltro("empresas");
                string valor = Filtro.PegarValorCampo("empresas").ToString();

                if (tipo.Equals("lista"))
                {
                    List<int> arrayEmpresas = JsonConvert.DeserializeObject<List<int>>(valor);

                    if (arrayEmpresas.Count > 0)
                    {
                        espec = espec
                            .And(EspecificacaoGCEPTPeriodos.ListaEmpresas(arrayEmpresas));
                    }
                }
            }
            return espec;
        }

        /// <summary>
        /// This mirrors the telemetry builder for alarm rows, so both queries see the same
        /// companies and the same range that GetDataList wrote into Filtro.
        /// </summary>
        private IEspecificacao<AlarmesHromTelemetria> getEspecificationsAlarmesHromTelemetria()
        {
            IEspecificacao<AlarmesHromTelemetria> espec = EspecificacaoAlarmesHromTelemetria
                .MotoristaNotNull();

            if (Filtro.CampoContemValor("empresas"))
            {

                string tipo = Filtro.PegarTipoFiltro("empresas");
                string valor = Filtro.PegarValorCampo("empresas").ToString();

                if (tipo.Equals("lista"))
                {
                    List<int> arrayEmpresas = JsonConvert.DeserializeObject<List<int>>(valor);

                    if (arrayEmpresas.Count > 0)
                    {
                        espec = espec
                            .And(EspecificacaoAlarmesHromTelemetria.ListaEmpresas(arrayEmpresas));
                    }
                }
            }

            if (Filtro.CampoContemValor("data"))
            {
                string tipo = Filtro.PegarTipoFiltro("data");
                string valorDe = Filtro.PegarValorCampo("data");

                if (tipo.Equals("entre"))
                {
                    string valorAte = Filtro.PegarValor2Campo("data");
                    // The same end-of-day extension keeps the alarm rows aligned with the
                    // telemetry range.
                    espec = espec.And(EspecificacaoAlarmesHromTelemetria.DataEntre(Convert.ToDateTime(valorDe), Convert.ToDateTime(valorAte).Date.AddDays(1).AddMilliseconds(-1)));
                }
            }
            return espec;
        }

        public IViewModel GetDataDetalhamento()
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

        public void setTotalWidth(int width)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Only the active-period rule applies here, so GetParams lists active periods of every
        /// company.
        /// </summary>
        private IEspecificacao<Dashboard.Contexto.Models.GCEPTPeriodos> getEspecificationsPeriodo()
        {
            return EspecificacaoGCEPTPeriodos.Ativos();
        }
    }
}
