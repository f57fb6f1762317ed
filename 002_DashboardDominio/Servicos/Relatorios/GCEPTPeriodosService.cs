/*
 * Builds a driver ranking over one or more selected periods from telemetry and alarm data, and
 * renders it as an HTML grid, an Excel file or a PDF. GetDataList reads the selected period ids
 * from the shared filter and adds a date range covering those periods to that same filter. It then
 * loads telemetry and alarms through specification builders that read the filter, so the date
 * range must be added before those queries run. Each driver's efficiency and alarm penalties are
 * computed, joined with the participants' bonuses and discounts, scaled so the top score is 100,
 * filtered and sorted with configurable tie-breakers. GetData turns that list into a grid, and
 * GenerateExcel and GeneratePDF export GetData's output.
 */
using Dashboard.Contexto;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Components.Grid.Interfaces;
using Dashboard.Dominio.Infrastructure.Attributes;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Specifications.Relatorios;
using Dashboard.Dominio.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Web;
using System.Web.Mvc;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    /// <summary>
    /// Every public data method ends up in GetDataList, whose result depends on the values held in
    /// Filtro when it is called.
    /// </summary>
    public class GCEPTPeriodosService : Services
    {
        private readonly IRepository<TelemetriaHrom> TelemetriaHromRepository;
        private readonly IRepository<AlarmesHromTelemetria> AlarmesHromRepository;
        private readonly IRepository<Motoristas> MotoristasRepository;
        private readonly IRepository<DescricaoAlarmesOperacao> DescricaoAlarmesOperacaoRepository;
        private readonly IRepository<GCEPTPeriodos> PeriodosRepository;
        private readonly IRepository<GCEPTCriterioDesempate> CriterioDesempateRepository;
        /// <summary>
        /// Shared by every method here. GetDataList both reads it and writes a "data" range into
        /// it, and the specification builders later read that range.
        /// </summary>
        private readonly IFiltro Filtro;

        /// <summary>
        /// Passed to the exporters' GetUrlPath to build the address that is returned.
        /// </summary>
        public string Requisicao { get; set; }

        public GCEPTPeriodosService(
            IRepository<GCEPTPeriodos> _periodosRepository,
            IRepository<TelemetriaHrom> _telemetriaHromRepository,
            IRepository<AlarmesHromTelemetria> _alarmesHromRepository,
            IRepository<Motoristas> _motoristasRepository,
            IRepository<DescricaoAlarmesOperacao> _descricaoAlarmesOperacaoRepository,
            IRepository<GCEPTCriterioDesempate> _criterioDesempateRepository,
            IFiltro _filtro)
        {
            PeriodosRepository = _periodosRepository;
            TelemetriaHromRepository = _telemetriaHromRepository;
            MotoristasRepository = _motoristasRepository;
            AlarmesHromRepository = _alarmesHromRepository;
            DescricaoAlarmesOperacaoRepository = _descricaoAlarmesOperacaoRepository;
            CriterioDesempateRepository = _criterioDesempateRepository;
            Filtro = _filtro;
        }

        #region Base

        /// <summary>
        /// Lists the active periods as select items labelled "Nome - De dd/MM/yyyy Até dd/MM/yyyy".
        /// The value is the period Id, the same kind of number GetDataList parses from the
        /// comma-separated "periodos" filter.
        /// </summary>
        public IViewModel GetParams()
        {
            IBaseViewModel model = new BaseViewModel();

            var periodos = PeriodosRepository.Find(getEspecificationsPeriodo()).ToList();

            var periodosSelectList = periodos.Select(x => new SelectListItem()
            {
                Text = string.Format("{0} - De {1} Até {2}", x.Nome, x.DataInicio.ToString("dd/MM/yyyy"), x.DataFim.ToString("dd/MM/yyyy")),
                Value = x.Id.ToString()
            }).ToList();

            // Stored under the "Periodos" key of the model's data dictionary.
            model.dados.Add("Periodos", periodosSelectList);

            return model;
        }

        /// <summary>
        /// Exports the GetData grid to a sheet titled "Ranking GCEPT" and returns the address built
        /// from Requisicao.
        /// </summary>
        public string GenerateExcel()
        {
            Excel excel = new Excel((IBaseViewModel)GetData(true), "Ranking GCEPT");
            excel.GenerateExcel();

            return excel.GetUrlPath(Requisicao);
        }

        /// <summary>
        /// Renders each page of the GetData model as HTML, styles it with the inline CSS and
        /// produces a portrait PDF, then returns its address.
        /// </summary>
        public string GeneratePDF()
        {
            string path = string.Empty;

            IBaseViewModel model = (IBaseViewModel)GetData(true);

            List<IHtmlString> arrayGrid = new List<IHtmlString>();

            // The name comes from the current time with slashes and colons stripped. The folder
            // tied to it is deleted once the PDF has been generated.
            ConvertChart c = new ConvertChart("TelemetriaPorHora" + DateTime.Now.ToString().Replace("/", "").Replace(":", ""));

            foreach (IBaseViewModel iModel in model.getPages())
                arrayGrid.Add(new HtmlString(iModel.getGridHtml().ToString()));

            // tablePersonalBorda matches the CssClass that GetData sets on the table, so these
            // cell rules apply to the exported grid.
            string css = @"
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

            var t = new PDF(arrayGrid);
            t.setOrientation("portrait");
            t.AddCss(css);
            t.setFileName("Ranking GCEPT");
            t.setHeader("Ranking GCEPT");
            t.GeneratePdf();

            c.deleteFolder();

            return t.GetUrlPath(Requisicao);
        }

        /// <summary>
        /// Builds a one-page grid from GetDataList. Rows arrive already in ranking order, so
        /// Posição is just the index plus one.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            var iData = GetDataList();
            // "1" selects the detailed eight-column layout. Any other value selects the six-column
            // summary.
            string tipoRelatorio = Filtro.PegarValorCampo("tipoRelatorio");

            // pt-BR uses a comma as the decimal separator, so 75.5 is shown as "75,50".
            CultureInfo culture = new CultureInfo("pt-BR");

            var table = new Grid.Grid();
            table.CssClass = "tablePersonalBorda";
            table.addAttributes("id", "table-grid");
            table.addAttributes("width", "100%");

            if (tipoRelatorio == "1")
            {
                IRow rowHeader = new GridRow(new List<ICell>()
                {
                    (ICell) new GridTd(){ InnerHtml = "Posição", Align = "center" },
                    (ICell) new GridTd(){ InnerHtml = "Matrícula", Align = "center" },
                    (ICell) new GridTd(){ InnerHtml = "Motorista", Align = "center" },
                    (ICell) new GridTd(){ InnerHtml = "Eficiência", Align = "center" },
                    (ICell) new GridTd(){ InnerHtml = "Inconformidades", Align = "center" },
                    (ICell) new GridTd(){ InnerHtml = "Descontos", Align = "center" },
                    (ICell) new GridTd(){ InnerHtml = "Acréscimos", Align = "center" },
                    (ICell) new GridTd(){ InnerHtml = "Pontuação Final", Align = "center" }
                })
                { CssClass = "trPersonalBorda1" };

                table.addHeader(rowHeader);

                for (int i = 0; i < iData.Count; i++)
                {
                    table.addRow(new GridRow(new List<ICell>()
                    {
                        (ICell) new GridTd(){ InnerHtml = (i + 1).ToString(), Align = "center" },
                        (ICell) new GridTd(){ InnerHtml = iData[i].Matricula, Align = "center" },
                        (ICell) new GridTd(){ InnerHtml = iData[i].Nome, Align = "center" },
                        (ICell) new GridTd(){ InnerHtml = iData[i].Eficiencia.ToString("0.00",culture), Align = "center" },
                        (ICell) new GridTd(){ InnerHtml = iData[i].Inconformidades.ToString("0.00",culture), Align = "center" },
                        (ICell) new GridTd(){ InnerHtml = iData[i].Descontos.ToString("0.00",culture), Align = "center" },
                        (ICell) new GridTd(){ InnerHtml = iData[i].Acrescimos.ToString("0.00",culture), Align = "center" },
                        (ICell) new GridTd(){ InnerHtml = iData[i].PontuacaoFinal.ToString("0.00",culture), Align = "center" },
                    }));
                }
            }
            else
            {
                IRow rowHeader = new GridRow(new List<ICell>()
                {
                    (ICell) new GridTd(){ InnerHtml = "Posição", Align = "center" },
                    (ICell) new GridTd(){ InnerHtml = "Matrícula", Align = "center" },
                    (ICell) new GridTd(){ InnerHtml = "Motorista", Align = "center" },
                    (ICell) new GridTd(){ InnerHtml = "Eficiência", Align = "center" },
                    (ICell) new GridTd(){ InnerHtml = "Descontos e Acréscimos", Align = "center" },
                    (ICell) new GridTd(){ InnerHtml = "Pontuação Final", Align = "center" }
                })
                { CssClass = "trPersonalBorda1" };

                table.addHeader(rowHeader);

                for (int i = 0; i < iData.Count; i++)
                {
                    // The merged column adds the three signed components. Inconformidades and
                    // Descontos are already negative, so -3.00 + -1.50 + 2.00 is shown as "-2,50".
                    table.addRow(new GridRow(new List<ICell>()
                    {
                        (ICell) new GridTd(){ InnerHtml = (i + 1).ToString(), Align = "center" },
                        (ICell) new GridTd(){ InnerHtml = iData[i].Matricula, Align = "center" },
                        (ICell) new GridTd(){ InnerHtml = iData[i].Nome, Align = "center" },
                        (ICell) new GridTd(){ InnerHtml = iData[i].Eficiencia.ToString("0.00",culture), Align = "center" },
                        (ICell) new GridTd(){ InnerHtml = (iData[i].Inconformidades+iData[i].Descontos+iData[i].Acrescimos).ToString("0.00",culture), Align = "center" },
                        (ICell) new GridTd(){ InnerHtml = iData[i].PontuacaoFinal.ToString("0.00",culture), Align = "center" },
                    }));
                }
            }

            // Wrapped in a single page, because the PDF export iterates getPages.
            return new PagesBaseViewModel(new List<IBaseViewModel>()
            {
                (IBaseViewModel) new BaseViewModel(table)
            });
        }
        #endregion

        /// <summary>
        /// Ranks drivers over the union of the selected periods. Telemetry gives efficiency, alarms
        /// give penalties, and participant records give bonuses and discounts. Scores are scaled,
        /// filtered and ordered by score and then by the active tie-break criteria.
        /// </summary>
        public List<TelemetriaGCEPT> GetDataList()
        {
            List<TelemetriaGCEPT> ilData = new List<TelemetriaGCEPT>();
            List<DescricaoAlarmesOperacao> alarmesDescricoes = DescricaoAlarmesOperacaoRepository.List().ToList();
            // "periodos" must be a comma-separated list of integers; Convert.ToInt32 throws on any
            // non-numeric piece, including an empty one.
            int[] idsPeriodo = Filtro.PegarValorCampo("periodos").Split(',').Select(x => Convert.ToInt32(x)).ToArray();
            // Active tie-break criteria, sorted by their configured Ordem. Each Id is cast to
            // TipoCriterioDesempate, so the Ids must match values of that enum.
            List<GCEPTCriterioDesempate> criterios = CriterioDesempateRepository.List(x => x.Ativo == 1).OrderBy(x => x.Ordem).ToList();
            List<TipoCriterioDesempate> tiposCriterios = new List<TipoCriterioDesempate>();
            foreach (GCEPTCriterioDesempate criterio in criterios)
                tiposCriterios.Add((TipoCriterioDesempate)criterio.Id);

            // Only active periods among the requested ids count. If none match, an empty list is
            // returned before any telemetry is read.
            List<GCEPTPeriodos> periodos = PeriodosRepository.List(x => x.Ativo && idsPeriodo.Contains(x.Id)).ToList();
            if (periodos.Count == 0)
                return ilData;

            // The range runs from the earliest start to the latest end of the chosen periods,
            // including any gaps between them.
            DateTime dataInicio = periodos.Min(x => x.DataInicio), dataFim = periodos.Max(x => x.DataFim);

            // Writes the range into the shared filter so both specification builders pick it up,
            // which is why this must run before the two Find calls below. ToShortDateString here
            // and Convert.ToDateTime there both use the current culture, so the string
            // round-trips.
            Filtro.AddFiltro("data", dataInicio.ToShortDateString(), dataFim.ToShortDateString(), "entre", "");

            // One row per driver code, with green-band times and odometer summed over the whole
            // range.
            List<TelemetriaAux> iTelemetria = TelemetriaHromRepository.Find(getEspecificationsTelemetriaHrom(), x => new TelemetriaAux
            {
                CodigoMotorista = x.codigo_motorista,
                TempoFaixaVerde = x.tempo_faixaverde,
                TempoDentroFaixaVerde = x.tempo_dentro_faixaverde,
                Hodometro = x.hodometro,
            }).GroupBy(x => x.CodigoMotorista).Select(x => new TelemetriaAux
            {
                CodigoMotorista = x.Key,
                TempoFaixaVerde = x.Sum(y => y.TempoFaixaVerde),
                TempoDentroFaixaVerde = x.Sum(y => y.TempoDentroFaixaVerde),
                Hodometro = x.Sum(y => y.Hodometro),
            }).ToList();

            // One row per alarm code and driver, with counts and durations summed, so each pair is
            // weighed once.
            List<AlarmesAux> iAlarmes = AlarmesHromRepository.Find(getEspecificationsAlarmesHromTelemetria(), x => new AlarmesAux
            {
                CodigoAlarme = x.codigoalarme,
                CodigoMotorista = x.codigo_motorista,
                Quantidade = x.quantidade,
                Duracao = x.duracao
            }).GroupBy(x => new { x.CodigoAlarme, x.CodigoMotorista }).Select(x => new AlarmesAux
            {
                CodigoMotorista = x.Key.CodigoMotorista,
                CodigoAlarme = x.Key.CodigoAlarme,
                Quantidade = x.Sum(y => y.Quantidade),
                Duracao = x.Sum(y => y.Duracao)
            }).ToList();

            // All drivers are loaded, with neither the company nor the date filter, to look up
            // name, registration and company by code.
            List<MotoristasAux> iMotoristas = MotoristasRepository.List(x => new MotoristasAux
            {
                Codigo = x.codigo,
                Nome = x.nome,
                MatriculaMotorista = x.matricula,
                CodigoEmpresa = x.codigoempresa
            }).ToList();

            // A telemetry row with no matching driver keeps none of the fields set below and gets
            // no penalties.
            foreach (var item in iTelemetria)
            {
                var motorista = iMotoristas.FirstOrDefault(x => x.Codigo.Equals(item.CodigoMotorista));
                if (motorista == null)
                    continue;

                item.MatriculaMotorista = motorista.MatriculaMotorista;
                item.codigoEmpresa = motorista.CodigoEmpresa;
                item.NomeMotorista = motorista.Nome;
                // Efficiency is the percentage of green-band time spent inside the band: 450 out
                // of 600 gives 75. A zero total is divided by 1 instead, so no division by zero
                // occurs.
                item.Eficiencia = ((decimal)item.TempoDentroFaixaVerde * 100) / ((item.TempoFaixaVerde) == 0 ? 1 : ((decimal)item.TempoFaixaVerde));

                foreach (var itemAlarme in iAlarmes.Where(x => x.CodigoMotorista.Equals(item.CodigoMotorista)))
                {
                    // First throws if an alarm code has no description, so every alarm code in the
                    // data needs a DescricaoAlarmesOperacao row.
                    var alarme = alarmesDescricoes.First(x => x.codigo.Equals(itemAlarme.CodigoAlarme));

                    // Takes the first weight rule whose validity covers the whole range, meaning
                    // it started on or before dataInicio and is open-ended or ends on or after
                    // dataFim. With no such rule, allowance and weight stay 0, and the alarm adds
                    // no discount.
                    var alarmesPesos = alarme.AlarmesPesoVigentes.FirstOrDefault(p => p.data_vigencia <= dataInicio && (p.data_fim == null || p.data_fim >= dataFim));

                    itemAlarme.Permitido = 0;
                    itemAlarme.Peso = 0;

                    if (alarmesPesos?.permitido != null)
                        itemAlarme.Permitido = alarmesPesos.permitido;

                    if (alarmesPesos?.peso != null)
                        itemAlarme.Peso = (decimal?)alarmesPesos.peso;

                    if (itemAlarme.Peso == null)
                        itemAlarme.Peso = 0;

                    // "T" measures the excess by occurrence count. Any other value uses the summed
                    // duration, and both branches then apply the same formula.
                    if (alarme.toleranciaquantidade == "T")
                    {
                        // Only occurrences above the allowance count: 5 alarms with 3 allowed give
                        // 2. Fewer than allowed is clamped to 0.
                        itemAlarme.Excedido = itemAlarme.Quantidade - (int)itemAlarme.Permitido;

                        if (itemAlarme.Excedido < 0)
                            itemAlarme.Excedido = 0;

                        // The discount is weight times excess per unit of green-band time, as a
                        // percentage. Weight 2, excess 2 and time 400 give 2*2/400*100 = 1. With
                        // zero time, this step is skipped.
                        if (item.TempoFaixaVerde > 0)
                            itemAlarme.Descontos = (((decimal)itemAlarme.Peso) * ((decimal)itemAlarme.Excedido) / ((decimal)item.TempoFaixaVerde)) * 100;
                    }
                    else
                    {
                        itemAlarme.Excedido = itemAlarme.Duracao - (int)itemAlarme.Permitido;

                        if (itemAlarme.Excedido < 0)
                            itemAlarme.Excedido = 0;

                        if (item.TempoFaixaVerde > 0)
                            itemAlarme.Descontos = (((decimal)itemAlarme.Peso) * ((decimal)itemAlarme.Excedido) / ((decimal)item.TempoFaixaVerde)) * 100;
                    }

                    if (itemAlarme.Descontos < 0)
                        itemAlarme.Descontos = 0;

                    // Accumulates the driver's alarm penalties as a positive total; it is negated
                    // when the ranking row is built.
                    item.Inconformidades += itemAlarme.Descontos;
                }
            }

            // Flattens the participants of every selected period and keeps the active ones not
            // eliminated by a rule. Each registration is merged into one entry with summed totals,
            // taking the company from its first entry.
            var itemParticipantes = periodos.Aggregate(new List<GCEPTParticipantes>(), (seed, arg) => { seed.AddRange(arg.Participantes); return seed; })
                .Where(x => x.Ativo && !x.EliminadoRegra).GroupBy(x => x.MatriculaMotorista)
                .Select(x => new GCEPTParticipantes
                {
                    MatriculaMotorista = x.Key,
                    EmpresaId = x.First().EmpresaId,
                    TotalAcrescimos = x.Sum(y => y.TotalAcrescimos),
                    TotalDescontos = x.Sum(y => y.TotalDescontos),
                    HorasTrabalho = x.Sum(y => y.HorasTrabalho),
                    QuantidadeAlarmes = x.Sum(y => y.QuantidadeAlarmes),
                    QuantidadeConvocacoes = x.Sum(y => y.QuantidadeConvocacoes),
                    Pontuacao = x.Sum(y => y.Pontuacao)
                });

            // The minimum distance applies to the odometer summed over the whole range. It runs
            // after penalties are computed, so it only removes drivers from the join below.
            if (Filtro.CampoContemValor("kilometragemMinima"))
            {
                var kmMinimo = Convert.ToDecimal(Filtro.PegarValorCampo("kilometragemMinima"));
                iTelemetria = iTelemetria.Where(x => x.Hodometro >= kmMinimo).ToList();
            }

            foreach (var itemParticipante in itemParticipantes)
            {
                // Participants are joined to telemetry by comparing the registration with the
                // driver code and the company. SingleOrDefault gives null when nothing matches,
                // and that participant is skipped; it throws if more than one row matches.
                var itemTelemetria = iTelemetria.Where(x => x.CodigoMotorista == itemParticipante.MatriculaMotorista && x.codigoEmpresa == itemParticipante.EmpresaId).SingleOrDefault();

                if (itemTelemetria == null)
                    continue;

                // Inconformidades and Descontos are stored negative so the four components add up
                // to PontuacaoFinal. Efficiency 75, penalties 3, discounts 1.5 and bonuses 2 give
                // 72.5.
                ilData.Add(new TelemetriaGCEPT
                {
                    Matricula = itemTelemetria.MatriculaMotorista,
                    Nome = itemTelemetria.NomeMotorista,
                    Eficiencia = itemTelemetria.Eficiencia,
                    Inconformidades = itemTelemetria.Inconformidades * -1,
                    Acrescimos = Convert.ToDecimal(itemParticipante.TotalAcrescimos),
                    Descontos = Convert.ToDecimal(itemParticipante.TotalDescontos) * -1,
                    PontuacaoFinal = itemTelemetria.Eficiencia - itemTelemetria.Inconformidades - Convert.ToDecimal(itemParticipante.TotalDescontos) + Convert.ToDecimal(itemParticipante.TotalAcrescimos),
                    HorasTrabalho = itemParticipante.HorasTrabalho,
                    QuantidadeAlarmes = itemParticipante.QuantidadeAlarmes,
                    QuantidadeConvocacoes = itemParticipante.QuantidadeConvocacoes
                });
            }

            // Returning here avoids calling Max on an empty list, which would throw.
            if (ilData.Count == 0)
                return ilData;

            var maiorPontuacaoFinal = ilData.Max(x => x.PontuacaoFinal);
            // This factor lifts the top score to exactly 100: a top of 80 gives 1.25, and 60 then
            // becomes 75. If the top score is zero or negative, values stay unscaled.
            var iMaiorPontuacao = maiorPontuacaoFinal > 0 ? 100 / maiorPontuacaoFinal : 1;

            foreach (var item in ilData)
            {
                // Each value is scaled and truncated toward zero at two decimals. With a factor of
                // 1, 72.456 becomes 72.45 and -1.239 becomes -1.23.
                item.Eficiencia = Math.Truncate((100 * item.Eficiencia) * iMaiorPontuacao) / 100;
                item.Inconformidades = Math.Truncate((100 * item.Inconformidades) * iMaiorPontuacao) / 100;
                item.Acrescimos = Math.Truncate((100 * item.Acrescimos) * iMaiorPontuacao) / 100;
                item.Descontos = Math.Truncate((100 * item.Descontos) * iMaiorPontuacao) / 100;
                item.PontuacaoFinal = Math.Truncate((100 * item.PontuacaoFinal) * iMaiorPontuacao) / 100;
                // Truncating each part separately can leave the parts slightly off the truncated
                // total. The gap is folded into Eficiencia so the displayed columns still sum to
                // PontuacaoFinal.
                item.Eficiencia += (item.PontuacaoFinal - (item.Eficiencia + item.Inconformidades + item.Acrescimos + item.Descontos));
            }

            // Compared against the scaled score, not the raw one.
            if (Filtro.CampoContemValor("pontuacaoMinima"))
            {
                var pontuacaoMinima = Convert.ToDecimal(Filtro.PegarValorCampo("pontuacaoMinima"));
                ilData = ilData.Where(x => x.PontuacaoFinal >= pontuacaoMinima).ToList();
            }

            // Highest score first. The tie-breakers below only reorder rows whose score and
            // earlier keys are equal.
            var ilDataOrdenado = ilData.OrderByDescending(x => x.PontuacaoFinal).AsQueryable();

            var param = Expression.Parameter(typeof(TelemetriaGCEPT), "x");

            foreach (var tipoCriterio in tiposCriterios)
            {
                // Reads the ReflectionOrderByAttribute on the enum member for this criterion. A
                // member without it adds no ordering.
                var attribute = (ReflectionOrderByAttribute)Attribute.GetCustomAttribute(tipoCriterio.GetType().GetField(Enum.GetName(tipoCriterio.GetType(), tipoCriterio)), typeof(ReflectionOrderByAttribute));
                if (attribute == null)
                    continue;

                var propertyInfo = typeof(TelemetriaGCEPT).GetProperty(attribute.PropertyName);
                // The attribute's Ascending flag picks ThenBy or ThenByDescending.
                var methodName = attribute.Ascending ? nameof(Queryable.ThenBy) : nameof(Queryable.ThenByDescending);

                // Uses the first Queryable overload with that name, closed over TelemetriaGCEPT
                // and double?. The named property must therefore be of type double? for the lambda
                // and the call to match.
                var genericMethod = typeof(Queryable).GetMethods().Where(x => x.Name == methodName).ElementAt(0).MakeGenericMethod(typeof(TelemetriaGCEPT), typeof(double?));

                var propertyExpression = Expression.Property(param, propertyInfo.Name);
                // Builds x => x.Property as an expression tree over the shared parameter.
                var selectorExpression = Expression.Lambda<Func<TelemetriaGCEPT, double?>>(propertyExpression, param);

                // Each call appends one more key after the previous ones, keeping the criteria in
                // their configured Ordem.
                ilDataOrdenado = (IOrderedQueryable<TelemetriaGCEPT>)genericMethod.Invoke(null, new object[] { ilDataOrdenado, selectorExpression });
            }

            // The query runs over the in-memory list, so this only applies the built ordering.
            ilData = ilDataOrdenado.ToList();

            return ilData;
        }

        #region Especificacoes
        /// <summary>
        /// Telemetry specification: rows with a driver, optionally limited to a list of companies
        /// and to an inclusive date range.
        /// </summary>
        private IEspecificacao<TelemetriaHrom> getEspecificationsTelemetriaHrom()
        {
            var espec = EspecificacaoTelemetriaHrom.MotoristaNotNull();

            if (Filtro.CampoContemValor("empresas"))
            {
                string tipo = Filtro.PegarTipoFiltro("empresas");
                string valor = Filtro.PegarValorCampo("empresas");

                if (tipo.Equals("lista"))
                {
                    // "lista" values are a JSON array of company ids. An empty array adds no
                    // restriction.
                    var listaEmpresas = JsonConvert.DeserializeObject<List<int>>(valor);
                    if (listaEmpresas.Count > 0)
                        espec = espec.And(EspecificacaoTelemetriaHrom.ListaEmpresas(listaEmpresas));
                }
            }

            if (Filtro.CampoContemValor("data"))
            {
                string tipo = Filtro.PegarTipoFiltro("data");
                string valor = Filtro.PegarValorCampo("data");

                if (tipo.Equals("entre"))
                {
                    string valor2 = Filtro.PegarValor2Campo("data");

                    // The upper bound moves to the last millisecond of the end day, so a day D at
                    // 00:00 becomes D at 23:59:59.999 and records from the whole final day are
                    // included.
                    espec = espec.And(EspecificacaoTelemetriaHrom.DataEntre(Convert.ToDateTime(valor), Convert.ToDateTime(valor2).Date.AddDays(1).AddMilliseconds(-1)));
                }
            }

            return espec;
        }

        /// <summary>
        /// Active periods, narrowed to a JSON list of companies when the "empresas" filter is a
        /// non-empty "lista".
        /// </summary>
        private IEspecificacao<GCEPTPeriodos> getEspecificationsGCEPTPeriodos()
        {
            var espec = EspecificacaoGCEPTPeriodos.Ativos();

            if (Filtro.CampoContemValor("empresas"))
            {
                string tipo = Filtro.PegarTipoFiltro("empresas");
                string valor = Filtro.PegarValorCampo("empresas");

                if (tipo.Equals("lista"))
                {
                    var listaEmpresas = JsonConvert.DeserializeObject<List<int>>(valor);
                    if (listaEmpresas.Count > 0)
                        espec = espec.And(EspecificacaoGCEPTPeriodos.ListaEmpresas(listaEmpresas));
                }
            }

            return espec;
        }

        /// <summary>
        /// Applies the same company and date filters as the telemetry specification to alarm
        /// records, so both sources cover the same companies and dates.
        /// </summary>
        private IEspecificacao<AlarmesHromTelemetria> getEspecificationsAlarmesHromTelemetria()
        {
            var espec = EspecificacaoAlarmesHromTelemetria.MotoristaNotNull();

            if (Filtro.CampoContemValor("empresas"))
            {
                string tipo = Filtro.PegarTipoFiltro("empresas");
                string valor = Filtro.PegarValorCampo("empresas");

                if (tipo.Equals("lista"))
                {
                    var listaEmpresas = JsonConvert.DeserializeObject<List<int>>(valor);
                    if (listaEmpresas.Count > 0)
                        espec = espec.And(EspecificacaoAlarmesHromTelemetria.ListaEmpresas(listaEmpresas));
                }
            }

            if (Filtro.CampoContemValor("data"))
            {
                string tipo = Filtro.PegarTipoFiltro("data");
                string valor = Filtro.PegarValorCampo("data");

                if (tipo.Equals("entre"))
                {
                    string valor2 = Filtro.PegarValor2Campo("data");

                    // Same end-of-day adjustment as for telemetry, so alarms from the final day
                    // are counted.
                    espec = espec.And(EspecificacaoAlarmesHromTelemetria.DataEntre(Convert.ToDateTime(valor), Convert.ToDateTime(valor2).Date.AddDays(1).AddMilliseconds(-1)));
                }
            }

            return espec;
        }
        #endregion

        #region Metodos Padroes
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
        /// Active periods only, without the company filter; GetParams uses this to fill the period
        /// list.
        /// </summary>
        private IEspecificacao<GCEPTPeriodos> getEspecificationsPeriodo()
        {
            return EspecificacaoGCEPTPeriodos.Ativos();
        }
        #endregion
    }
}
