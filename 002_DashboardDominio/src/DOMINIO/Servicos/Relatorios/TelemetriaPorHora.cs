/*
 * Builds the analytical hourly-telemetry report as one page per vehicle, grouping key and
 * operation. The filter's "tipo" picks one of four record families (vehicle, driver, grouping 1,
 * grouping 2), and GetDataAnalitico loads that family's hourly telemetry and alarm rows over the
 * "data" date range. The rows are summed per group, and the group list can be narrowed by
 * "operacaoPagina". Each group then becomes a BaseViewModel holding a TelemetriaViewData with
 * derived times, speeds, efficiencies and a score, five JQChart graphs and its scored alarms. All
 * pages are wrapped in a PagesBaseViewModel along with a title and the list of operation-vehicle
 * pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Dashboard.Contexto;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using Trirand.Web.Mvc;
using Dashboard.Dominio.ViewModel;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public partial class TelemetriaPorHora : Services
    {
        /// <summary>
        /// Consulta Analítica
        /// </summary>
        private IViewModel GetDataAnalitico(bool export)
        {
            // intTipo is only meaningful when TryParse succeeds. Only a positive value sends the
            // type through the operation-link lookup below.
            int intTipo;
            Boolean blnLastIteration;
            string operacaoPagina;
            int cod;
            DateTime dataInicio, dataFim;

            // The first and second values of the "data" filter field bound the report. They also
            // choose which alarm weight is in force and are copied to every page as the selected
            // period.
            dataInicio = Convert.ToDateTime(_filtro.PegarValorCampo("data"));
            dataFim = Convert.ToDateTime(_filtro.PegarValor2Campo ("data"));
            // operacaoPagina stays null when the filter has no such field, and then the group list
            // is not narrowed.
            operacaoPagina = null;
            if (_filtro.CampoContemValor("operacaoPagina"))
            {
                operacaoPagina = _filtro.PegarValorCampo("operacaoPagina");
            }
            List<Dashboard.Dominio.Interfaces.IBaseViewModel>
                listaModels = new List<Dashboard.Dominio.Interfaces.IBaseViewModel>();
            // tipo starts as the raw filter text. It can be replaced below, and its final value
            // must equal one of the four TIPO_ constants or no data is loaded.
            string tipo = _filtro.PegarValorCampo ("tipo");
            // A non-numeric tipo skips the lookup and is compared directly against the TIPO_
            // constants.
            if (Int32.TryParse(tipo, out intTipo))
            {
                if (intTipo > 0)
                {
                    // The "operacao" field is read only on this path, so it needs to hold an
                    // integer whenever tipo is a positive number.
                    int operacao = Convert.ToInt32(_filtro.PegarValorCampo("operacao"));
                    // The predicate matches the link row for this operation and this numeric type
                    // code. It is built as an expression so the repository List call can apply it
                    // as a query filter.
                    var whereOperacoesVinculacoesTabelas = (Expression<Func<OperacoesVinculacoesTabelas, bool>>)(x => (x.codigo_operacoes.Equals(operacao)
                         && x.codigo_vinculacoes_tabelas.Equals(intTipo)));
                    // The first matching link row is used. Its campo_telemetria decides which
                    // record family the numeric type stands for.
                    var operacoesVinculacoesTabelas = this.operacoesVinculacoesTabelas.List(whereOperacoesVinculacoesTabelas).FirstOrDefault();
                    int? campoTelemetria = operacoesVinculacoesTabelas.campo_telemetria;
                    // campo_telemetria values 1 to 4 map to vehicle, driver, grouping 1 and
                    // grouping 2. Any other value, including null, leaves tipo as the numeric
                    // text, which matches no branch below and produces an empty report.
                    if (campoTelemetria.Equals(1))
                    {
                        tipo = TIPO_VEICULO;
                    }
                    else if (campoTelemetria.Equals(2))
                    {
                        tipo = TIPO_MOTORISTA;
                    }
                    else if (campoTelemetria.Equals(3))
                    {
                        tipo = TIPO_AGRUPAMENTO1;
                    }
                    else if (campoTelemetria.Equals(4))
                    {
                        tipo = TIPO_AGRUPAMENTO2;
                    }
                }
            }

            // Both lists stay empty if tipo matches none of the four branches. Then no pages are
            // built and only the title and an empty operations list are returned.
            List<TelemetriaAux> listaTelemetria = new List<TelemetriaAux>();
            List<AlarmesAux> listaAlarmes = new List<AlarmesAux>();

            // The four branches share one shape and differ only in source entity, repository,
            // specification method and the column copied into codigo_agrupador. Each fills
            // listaTelemetria and listaAlarmes with the same TelemetriaAux and AlarmesAux shapes
            // so the rest of the method can ignore the family.
            if (tipo.Equals(TIPO_VEICULO))
            {
                // For vehicles the grouping key is the vehicle code turned into text. This is the
                // only branch that also fills descricaoveiculo; the later per-page description is
                // looked up again from the vehicle list anyway.
                Expression<Func<TelemetriaHro, TelemetriaAux>> selectorTelemetria = (x => new TelemetriaAux()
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
                    faixagiro5 = x.faixa_giro5
                });
                // Rows are restricted by the specification from getEspecifications and projected
                // through the selector. The result holds one TelemetriaAux per hourly record.
                listaTelemetria.AddRange(telemetriaHro.Find(getEspecifications(), selectorTelemetria));

                // permitido and peso come from the weight entry valid for the whole selected
                // period: starting on or before dataInicio and either open-ended or ending on or
                // after dataFim. When no entry qualifies, FirstOrDefault leaves them null, and
                // null is later treated as 0.
                Expression<Func<AlarmesHroTelemetria, AlarmesAux>> selectorAlarmes = (x => new AlarmesAux()
                {
                    codigo_veiculo = x.codigo_veiculo,
                    codigo_agrupador = x.codigo_veiculo.ToString(),
                    operacao = x.codigo_operacao,
                    datahora = x.datahora,
                    codigo_alarme = x.codigoalarme,
                    descricao = x.DescricaoAlarmesOperacao.descricao,
                    permitido = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= dataInicio && (p.data_fim == null || p.data_fim >= dataFim)).Select(p => p.permitido).FirstOrDefault(),
                    peso = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= dataInicio && (p.data_fim == null || p.data_fim >= dataFim)).Select(p => p.peso).FirstOrDefault(),
                    duracao = x.duracao,
                    toleranciaquantidade = x.DescricaoAlarmesOperacao.toleranciaquantidade,
                    quantidade_vezes = x.quantidade
                });
                // Alarm rows use a specification separate from the telemetry one. They are joined
                // to telemetry only later, by vehicle, grouping key and operation.
                listaAlarmes.AddRange(alarmesHroTelemetria.Find(getEspecificationsAlarmesHroTelemetria(), selectorAlarmes));
            }
            else if (tipo.Equals(TIPO_MOTORISTA))
            {
                // For drivers the grouping key is the driver code and the grouping description is
                // the driver name. descricaoveiculo is left unset here.
                Expression<Func<TelemetriaHrom, TelemetriaAux>> selectorTelemetria = (x => new TelemetriaAux()
                {
                    operacao = x.codigo_operacao,
                    codigo_veiculo = x.codigo_veiculo,
                    codigo_agrupador = x.codigo_motorista,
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
                    faixagiro5 = x.faixa_giro5
                });
                // The driver family reads from its own repository and specification method, but
                // the projected rows have the same shape as the vehicle rows.
                listaTelemetria.AddRange(telemetriaHrom.Find(getEspecificationsTelemetriaHrom(), selectorTelemetria));

                // The alarm selector uses the driver code as the grouping key, matching the
                // telemetry selector above so the later join lines up.
                Expression<Func<AlarmesHromTelemetria, AlarmesAux>> selectorAlarmes = (x => new AlarmesAux()
                {
                    codigo_veiculo = x.codigo_veiculo,
                    codigo_agrupador = x.codigo_motorista,
                    operacao = x.codigo_operacao,
                    datahora = x.datahora,
                    codigo_alarme = x.codigoalarme,
                    descricao = x.DescricaoAlarmesOperacao.descricao,
                    permitido = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= dataInicio && (p.data_fim == null || p.data_fim >= dataFim)).Select(p => p.permitido).FirstOrDefault(),
                    peso = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= dataInicio && (p.data_fim == null || p.data_fim >= dataFim)).Select(p => p.peso).FirstOrDefault(),
                    duracao = x.duracao,
                    toleranciaquantidade = x.DescricaoAlarmesOperacao.toleranciaquantidade,
                    quantidade_vezes = x.quantidade
                });
                listaAlarmes.AddRange(alarmesHromTelemetria.Find(getEspecificationsAlarmesHromTelemetria(), selectorAlarmes));
            }
            else if (tipo.Equals(TIPO_AGRUPAMENTO1))
            {
                // For grouping 1 the key is the agrupamento1 column and the description comes from
                // the related Agrupamento.
                Expression<Func<TelemetriaHroa1, TelemetriaAux>> selectorTelemetria = (x => new TelemetriaAux()
                {
                    operacao = x.codigo_operacao,
                    codigo_veiculo = x.codigo_veiculo,
                    codigo_agrupador = x.agrupamento1,
                    dataHora = x.datahora,
                    qtde_freio_pe = x.qtde_freio_pe,
                    hodometrocalc = x.hodometro,
                    descricaoagrupador = x.Agrupamento.descricao,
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
                    faixagiro5 = x.faixa_giro5
                });
                // The telemetry rows for grouping 1 come from telemetriaHroa1 under its own
                // specification.
                listaTelemetria.AddRange(telemetriaHroa1.Find(getEspecificationsTelemetriaHroa1(), selectorTelemetria));

                // The alarm rows here must take the same agrupamento1 column as the telemetry
                // rows, or no alarm would attach to a page.
                Expression<Func<AlarmesHroa1Telemetria, AlarmesAux>> selectorAlarmes = (x => new AlarmesAux()
                {
                    codigo_veiculo = x.codigo_veiculo,
                    codigo_agrupador = x.agrupamento1,
                    operacao = x.codigo_operacao,
                    datahora = x.datahora,
                    codigo_alarme = x.codigoalarme,
                    descricao = x.DescricaoAlarmesOperacao.descricao,
                    permitido = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= dataInicio && (p.data_fim == null || p.data_fim >= dataFim)).Select(p => p.permitido).FirstOrDefault(),
                    peso = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= dataInicio && (p.data_fim == null || p.data_fim >= dataFim)).Select(p => p.peso).FirstOrDefault(),
                    duracao = x.duracao,
                    toleranciaquantidade = x.DescricaoAlarmesOperacao.toleranciaquantidade,
                    quantidade_vezes = x.quantidade
                });
                listaAlarmes.AddRange(alarmesHroa1Telemetria.Find(getEspecificationsAlarmesHroa1Telemetria(), selectorAlarmes));
            }
            else if (tipo.Equals(TIPO_AGRUPAMENTO2))
            {
                // Grouping 2 mirrors grouping 1 but takes the agrupamento2 column as the key.
                Expression<Func<TelemetriaHroa2, TelemetriaAux>> selectorTelemetria = (x => new TelemetriaAux()
                {
                    operacao = x.codigo_operacao,
                    codigo_veiculo = x.codigo_veiculo,
                    codigo_agrupador = x.agrupamento2,
                    dataHora = x.datahora,
                    qtde_freio_pe = x.qtde_freio_pe,
                    hodometrocalc = x.hodometro,
                    descricaoagrupador = x.Agrupamento.descricao,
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
                    faixagiro5 = x.faixa_giro5
                });
                // The telemetry rows for grouping 2 come from telemetriaHroa2 under its own
                // specification.
                listaTelemetria.AddRange(telemetriaHroa2.Find(getEspecificationsTelemetriaHroa2(), selectorTelemetria));

                // The alarm rows for grouping 2 are keyed on agrupamento2 as well.
                Expression<Func<AlarmesHroa2Telemetria, AlarmesAux>> selectorAlarmes = (x => new AlarmesAux()
                {
                    codigo_veiculo = x.codigo_veiculo,
                    codigo_agrupador = x.agrupamento2,
                    operacao = x.codigo_operacao,
                    datahora = x.datahora,
                    codigo_alarme = x.codigoalarme,
                    descricao = x.DescricaoAlarmesOperacao.descricao,
                    permitido = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= dataInicio && (p.data_fim == null || p.data_fim >= dataFim)).Select(p => p.permitido).FirstOrDefault(),
                    peso = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= dataInicio && (p.data_fim == null || p.data_fim >= dataFim)).Select(p => p.peso).FirstOrDefault(),
                    duracao = x.duracao,
                    toleranciaquantidade = x.DescricaoAlarmesOperacao.toleranciaquantidade,
                    quantidade_vezes = x.quantidade
                });
                listaAlarmes.AddRange(alarmesHroa2Telemetria.Find(getEspecificationsAlarmesHroa2Telemetria(), selectorAlarmes));
            }

            // The hourly rows collapse into one row per vehicle, grouping key and operation, and
            // each such row becomes one report page. Counters and times are summed and maximum
            // speed is maxed. datainicio and datafinal are the earliest and latest hour.
            // tempoprimeirogomo and tempoultimogomo take tempototal from the first and last row in
            // the order Find returned them, which lines up with those hours only if that order is
            // chronological. The groups are sorted by codigo_agrupador as text (so "10" sorts
            // before "9") and then by operation.
            List<TelemetriaAux> listaTelemetriaGroup = listaTelemetria.GroupBy(x => new
            {
                x.codigo_veiculo,
                x.codigo_agrupador,
                x.operacao
            }).Select(x => new TelemetriaAux()
            {
                operacao = x.First().operacao,
                codigo_veiculo = x.Key.codigo_veiculo,
                codigo_agrupador = x.Key.codigo_agrupador,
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
                faixagiro5 = x.Sum(g => g.faixagiro5)
            }).OrderBy(x => x.codigo_agrupador).ThenBy(x => x.operacao).ToList();

            // Alarms are grouped on the telemetry key plus the alarm code, so each page gets at
            // most one row per alarm type. Counts and durations are summed, while permitido and
            // peso take the group maximum. Example: two rows of alarm 7 with quantidades 3 and 4
            // become one row with quantidade_vezes 7.
            List<AlarmesAux> listaAlarmesGroup = listaAlarmes.GroupBy(x => new
            {
                x.codigo_veiculo,
                x.codigo_agrupador,
                x.codigo_alarme,
                x.operacao
            }).Select(x => new AlarmesAux()
            {
                descricao = x.First().descricao,
                operacao = x.Key.operacao,
                codigo_veiculo = x.Key.codigo_veiculo,
                codigo_agrupador = x.Key.codigo_agrupador,
                codigo_alarme = x.Key.codigo_alarme,
                quantidade_vezes = x.Sum(g => g.quantidade_vezes),
                permitido = x.Max(g => g.permitido),
                peso = x.Max(g => g.peso),
                duracao = x.Sum(g => g.duracao),
                toleranciaquantidade = x.First().toleranciaquantidade
            }).ToList();

            // The pairs are formatted as "operation-vehicle", for example operation 5 on vehicle
            // 12 gives "5-12". The list is built before the page narrowing below, so it always
            // lists every group found.
            List<string> listaOperacoes = listaTelemetriaGroup.Select(x => x.operacao.ToString() + "-" + x.codigo_veiculo.ToString()).Distinct().ToList();

            // With no groups, the First and Last calls below would throw, so the narrowing only
            // runs on a non-empty list.
            if (listaTelemetriaGroup.Count > 0)
            {
                // A value longer than two characters keeps only the groups accepted by
                // SomenteDuasOperacoesNaTelemetria. The checks are ordered so that "-1" (length 2)
                // and "0" are never caught by this length test.
                if (operacaoPagina != null && operacaoPagina.Length > 2)
                {
                    listaTelemetriaGroup = listaTelemetriaGroup.Where(this.SomenteDuasOperacoesNaTelemetria).ToList();
                }
                else if (operacaoPagina != null && operacaoPagina.Equals("0"))
                {
                    // "0" keeps only the first group in the agrupador/operation order, giving a
                    // single page.
                    listaTelemetriaGroup =
                        new List<TelemetriaAux>()
                            {
                                listaTelemetriaGroup.First()
                            };
                }
                else if (operacaoPagina != null && operacaoPagina.Equals("-1"))
                {
                    // "-1" keeps only the last group in the agrupador/operation order.
                    listaTelemetriaGroup =
                        new List<TelemetriaAux>()
                            {
                                listaTelemetriaGroup.Last()
                            };
                }
            }
            
            IViewModel retorno;
            // cod is the zero-based page index given to each page as it is built.
            cod = 0;
            // The page count is read after narrowing, so ultimaPagina below marks the last page
            // that is actually produced.
            int numeroDePaginas = listaTelemetriaGroup.Count;
            blnLastIteration = false;
            // All operations and vehicles are loaded into memory once, so each page resolves its
            // descriptions with an in-memory search instead of a repository call per group.
            List<Operacoes> lstAuxOperacoes = operacoes.List().ToList();
            List<Veiculos> lstAuxVeiculos = veiculos.List().ToList();
            // Each group yields one page. Its viewData and its five charts are built from the
            // group's summed values, and then the page's alarms are scored against those same
            // totals.
            foreach (var registro in listaTelemetriaGroup)
            {
                IBaseViewModel viewModel = new BaseViewModel();
                TelemetriaViewData viewData = new TelemetriaViewData();
                var listaGraficos = new Dictionary<string, JQChart>();

                //CALCULOS PARA FAIXAS DE GIRO:
                decimal totalGiro = registro.faixagiro1.Value + registro.faixagiro2.Value + registro.faixagiro3.Value + registro.faixagiro4.Value + registro.faixagiro5.Value;
                // The five rpm bands are all read with .Value above, so they must be non-null. The
                // weighted mean is taken only when some time was recorded; otherwise
                // mediaGiroMotor keeps its default.
                if (totalGiro > 0)
                {
                    // Each band is weighted by the midpoint of its range on the rpm chart's axis
                    // ("5-10" x100 rpm gives 750). Example: band 1 = 10 and band 3 = 30 give (7500
                    // + 52500) / 40 = 1500 rpm.
                    decimal somaPonderadaGiro = 750m * (decimal)registro.faixagiro1
                                                + 1250m * (decimal)registro.faixagiro2
                                                + 1750m * (decimal)registro.faixagiro3
                                                + 2250m * (decimal)registro.faixagiro4
                                                + 2750m * (decimal)registro.faixagiro5;
                    viewData.mediaGiroMotor = somaPonderadaGiro / totalGiro;
                }
                
                // A missing operation gives an empty description and does not stop the page.
                Operacoes objOperacoes = lstAuxOperacoes.FirstOrDefault(x => x.codigo.Equals(registro.operacao));


                // A vehicle not found in the list shows as "-".
                Veiculos objVeiculo = lstAuxVeiculos.FirstOrDefault(x => x.codigo.Equals(registro.codigo_veiculo));
                string descricaoVeiculo = "-";
                if (objVeiculo != null)
                {
                    descricaoVeiculo = objVeiculo.identificador + " " + objVeiculo.descricao;
                }
                viewData.descricaoagrupador = registro.descricaoagrupador;
                viewData.codigoagrupador = registro.codigo_agrupador;
                viewData.descricaooperacao = objOperacoes != null ? objOperacoes.descricao : String.Empty;
                // The operation and vehicle codes are nullable and are cast directly, so every
                // group needs both set.
                viewData.codigooperacao = (int) registro.operacao;
                viewData.descricaoveiculo = descricaoVeiculo;
                viewData.codigoveiculo = (int) registro.codigo_veiculo;
                // Every page carries the same selected filter period, separate from the group's
                // own first and last hour.
                viewData.datainicio_selecionado = dataInicio;
                viewData.datafinal_selecionado = dataFim;
                // The value has the form "<short date> HH:00 (mm min)". Single-digit hours get a
                // leading zero, so hour 7 shows "07:00". The "mm" part is the minutes field of the
                // first hour's tempototal in seconds, so 1800 seconds shows "30" and a value of an
                // hour or more shows only the minutes past the hour.
                viewData.datainicio_itinerario = registro.datainicio.Value.ToShortDateString() + " " +
                                                 (registro.datainicio.Value.Hour.ToString().Length.Equals(1)
                                                      ? "0" + registro.datainicio.Value.Hour.ToString()
                                                      : registro.datainicio.Value.Hour.ToString()) + ":00 (" +
                                                 TimeSpan.FromSeconds((double) registro.tempoprimeirogomo).ToString("mm") +
                                                 " min)";
                // This is the same layout as the start, built from the last hour and its
                // tempototal.
                viewData.datafinal_itinerario = registro.datafinal.Value.ToShortDateString() + " " +
                                                (registro.datafinal.Value.Hour.ToString().Length.Equals(1)
                                                     ? "0" + registro.datafinal.Value.Hour.ToString()
                                                     : registro.datafinal.Value.Hour.ToString()) + ":00 (" +
                                                TimeSpan.FromSeconds((double) registro.tempoultimogomo)
                                                        .ToString("mm") + " min)";
                viewData.tipo = tipo;
                // hodometrocalc.Value requires the summed distance to be non-null.
                viewData.hodometrocalc = registro.hodometrocalc.Value;
                viewData.velocidademaxima = (decimal) registro.velocidademaxima;
                viewData.consumo_parcial = (int) registro.consumo_parcial;
                viewData.freioEstacionamento = (int) registro.qtde_freio_estacionamento;
                viewData.freioPe = (int) registro.qtde_freio_pe;
                viewData.tempoDentroFaixaVerde = (int) registro.tempodentrofaixaverde;
                viewData.tempoFaixaVerde = (int) registro.tempofaixaverde;
                // Pages from this method are always marked with the analytical report type.
                viewData.tipo_relatorio = TIPO_RELATORIO_ANALITICO;
                // A null or zero total, movement or green-band time is stored as 1 so the
                // divisions below never divide by zero. Example: a total of 0 gives tempototal 1,
                // movement 1 and tempoparado 0.
                viewData.tempototal = registro.tempototal == 0 || registro.tempototal == null ? 1 : (int) registro.tempototal;
                viewData.tempomovimento = registro.tempo_movimento == 0 || registro.tempo_movimento == null ? 1 : (int) registro.tempo_movimento;
                viewData.tempofaixaverde = registro.tempofaixaverde == 0 || registro.tempofaixaverde == null ? 1 : (int) registro.tempofaixaverde;

                // Stopped time is whatever part of the total is not movement. Example: total 3600
                // s with 1800 s moving gives 1800 s stopped and 50% moving.
                viewData.tempoparado = viewData.tempototal - viewData.tempomovimento;
                // The percentage is computed in decimal; casting only the numerator is enough to
                // keep the fraction from being cut off by integer division.
                viewData.percmovimento = 100 * (decimal) viewData.tempomovimento / viewData.tempototal;
                viewData.percparado = 100 - viewData.percmovimento;
                // The distance is scaled by 3600 and divided by seconds, giving distance per hour.
                // velocidademedia uses moving time and velocidademediaP uses total time. Example:
                // distance 30 over 1800 s moving and 3600 s total gives 60 and 30.
                viewData.velocidademedia = ((3600) * (decimal) registro.hodometrocalc.Value) / viewData.tempomovimento;
                viewData.velocidademediaP = ((3600) * (decimal) registro.hodometrocalc.Value) / viewData.tempototal;
                // Driver efficiency is the share of green-band time spent inside the band.
                // Example: 900 of 1200 s gives 75. The numerator is the raw summed value, while
                // the denominator is the guarded one.
                viewData.eficienciamot = ((decimal) registro.tempodentrofaixaverde * 100) / viewData.tempofaixaverde;
                // Operation efficiency is the share of total time spent in the green band.
                // Example: 1200 of 3600 s gives 33.33.
                viewData.eficienciaope = ((decimal) registro.tempofaixaverde * 100) / viewData.tempototal;
                // The complements make each pie's two slices add up to 100.
                viewData.ieficienciamot = 100 - viewData.eficienciamot;
                viewData.ieficienciaope = 100 - viewData.eficienciaope;
                // The score starts at driver efficiency, and each alarm's deduction is subtracted
                // in the alarm loop further down.
                viewData.nota = viewData.eficienciamot;

                //EFICIÊNCIA DO MOTORISTA
                var graphEfMot = new JQChart();
                // The driver-efficiency pie has two slices: efficiency and its complement.
                graphEfMot.Type = ChartType.Pie;
                // The ID joins vehicle, grouping key and operation, which is the grouping key of
                // this page, so chart IDs differ between pages of the same report.
                graphEfMot.ID = "graph_efMot_" + registro.codigo_veiculo.ToString() + "_" +
                                registro.codigo_agrupador.ToString() + "_" + registro.operacao.ToString();
                graphEfMot.Title = new ChartTitleSettings()
                                       {
                                           Text = "Eficiência do Motorista"
                                       };

                // The X values become the slice names that the tooltip formatter reads as
                // point.name.
                var seriedataEfMot = new List<ChartPoint>()
                                         {
                                             new ChartPoint {X = "Eficiência", Y = viewData.eficienciamot},
                                             new ChartPoint {X = "Ineficiência", Y = viewData.ieficienciamot}
                                         };

                graphEfMot.Series = new List<ChartSeriesSettings>()
                                        {
                                            new ChartSeriesSettings
                                                {
                                                    Data = seriedataEfMot,
                                                    Type = ChartType.Pie
                                                }
                                        };

                // The JavaScript formatters use Highcharts.numberFormat, so the page that renders
                // these charts must load Highcharts.
                graphEfMot.ToolTip = new ChartToolTipSettings()
                                         {
                                             Formatter = @"function() {return '<b>' + this.point.name + '</b> <br> ' + Highcharts.numberFormat(this.y, 2) +'% ';}"
                                         };
                // The pies take a quarter of totalWidth each, and the column charts further down
                // take half.
                graphEfMot.Width = (int) (totalWidth * 0.25);
                graphEfMot.PlotOptions = new ChartPlotOptionsSettings()
                                             {
                                                 Pie = new ChartPieSettings()
                                                           {
                                                               AllowPointSelect = true,
                                                               Size = System.Web.UI.WebControls.Unit.Percentage(200),
                                                               DataLabels = new ChartDataLabelSettings()
                                                                                {
                                                                                    Enabled = true,
                                                                                    Formatter =
                                                                                        @"function() {return Highcharts.numberFormat(this.y, 2) +'% ';}"
                                                                                }
                                                           }
                                             };

                // Chart export is turned off on every chart on the page.
                graphEfMot.Exporting.enabled = false;
                // The dictionary keys are the names the page uses to find each chart, so each key
                // appears once per page.
                listaGraficos.Add("eficiencia_motorista", graphEfMot);

                //EFICIÊNCIA DA OPERAÇÃO
                var graphEfOp = new JQChart();
                // The operation-efficiency pie is built the same way as the driver pie, from
                // eficienciaope and its complement.
                graphEfOp.Type = ChartType.Pie;
                // This ID follows the same vehicle, grouping and operation pattern, with its own
                // prefix.
                graphEfOp.ID = "graph_efOp_" + registro.codigo_veiculo.ToString() + "_" + registro.codigo_agrupador.ToString() +
                               "_" + registro.operacao.ToString();
                graphEfOp.Title = new ChartTitleSettings()
                                      {
                                          Text = "Eficiência da Operação"
                                      };

                var seriedataEfOp = new List<ChartPoint>()
                                        {
                                            new ChartPoint {X = "Eficiência", Y = viewData.eficienciaope},
                                            new ChartPoint {X = "Ineficiência", Y = viewData.ieficienciaope}
                                        };

                graphEfOp.Series = new List<ChartSeriesSettings>()
                                       {
                                           new ChartSeriesSettings
                                               {
                                                   Data = seriedataEfOp,
                                                   Type = ChartType.Pie
                                               }
                                       };

                graphEfOp.ToolTip = new ChartToolTipSettings()
                                        {
                                            Formatter = @"function() {return '<b>' + this.point.name + '</b> <br> ' + Highcharts.numberFormat(this.y, 2) +'% ';}"
                                        };
                graphEfOp.Width = (int) (totalWidth * 0.25);
                graphEfOp.PlotOptions = new ChartPlotOptionsSettings()
                                            {
                                                Pie = new ChartPieSettings()
                                                          {
                                                              AllowPointSelect = true,
                                                              Size = System.Web.UI.WebControls.Unit.Percentage(200),
                                                              DataLabels = new ChartDataLabelSettings()
                                                                               {
                                                                                   Enabled = true,
                                                                                   Formatter =
                                                                                       @"function() {return Highcharts.numberFormat(this.y, 2) +'% ';}"
                                                                               }
                                                          }
                                            };

                graphEfOp.Exporting.enabled = false;
                // This chart is registered under its own fixed key.
                listaGraficos.Add("eficiencia_operacao", graphEfOp);

                //GRAFICO PERCENTUAL DE MOVIMENTAÇÃO
                var graphPerMov = new JQChart();
                // The movement-period column chart shows how moving time is split across four
                // six-hour windows.
                graphPerMov.Type = ChartType.Column;
                graphPerMov.ID = "graph_per_mov_" + registro.codigo_veiculo.ToString() + "_" +
                                 registro.codigo_agrupador.ToString() + "_" + registro.operacao.ToString();
                graphPerMov.Title = new ChartTitleSettings()
                                        {
                                            Text = "Período de Movimentação"
                                        };
                graphPerMov.XAxis = new List<ChartXAxisSettings>()
                                        {
                                            new ChartXAxisSettings
                                                {
                                                    // The categories start at 06h, so the data below is
                                                    // listed in the same shifted order.
                                                    Categories =
                                                        new List<string>()
                                                            {"06h - 12h", "12h - 18h", "18h - 24h", "0h - 6h"}
                                                }
                                        };
                graphPerMov.YAxis = new List<ChartYAxisSettings>()
                                        {
                                            new ChartYAxisSettings()
                                                {
                                                    Title = new ChartTitleSettings()
                                                                {
                                                                    Text = "Percentual"
                                                                },
                                                    Min = 0,
                                                    TickInterval = 10
                                                }
                                        };

                graphPerMov.Legend = new ChartLegendSettings()
                                         {
                                             Layout = ChartLegendLayout.Horizontal,
                                             BackgroundColor = "#FFFFFF",
                                             Align = ChartHorizontalAlign.Center,
                                             VerticalAlign = ChartVerticalAlign.Bottom,
                                             X = 0,
                                             Y = 0,
                                             Floating = false,
                                             Shadow = true
                                         };

                // tempo_movimento2, 3 and 4 fill the 06h–24h columns and tempo_movimento1 fills
                // the "0h - 6h" column, matching the category order above. Each value is a share
                // of the guarded movement time. Example: 900 of 1800 s shows as 50.
                var dataPerMov = new List<decimal>()
                                     {
                                         100*(decimal) registro.tempo_movimento2/viewData.tempomovimento,
                                         100*(decimal) registro.tempo_movimento3/viewData.tempomovimento,
                                         100*(decimal) registro.tempo_movimento4/viewData.tempomovimento,
                                         100*(decimal) registro.tempo_movimento1/viewData.tempomovimento
                                     };

                // FromCollection turns the decimal list into chart points in list order, one per
                // category.
                graphPerMov.Series = new List<ChartSeriesSettings>()
                                         {
                                             new ChartSeriesSettings()
                                                 {
                                                     Stack = "0",
                                                     Name = "% Movimentação",
                                                     Data = new List<ChartPoint>().FromCollection(dataPerMov)
                                                 }
                                         };
                graphPerMov.ToolTip = new ChartToolTipSettings()
                                          {
                                              Formatter = @"function() {return this.series.name + '<br />' + this.x + ': ' + Highcharts.numberFormat(this.y, 2) + '%';}"
                                          };
                // The column charts take half of totalWidth each.
                graphPerMov.Width = (int) (totalWidth * 0.5);
                graphPerMov.PlotOptions = new ChartPlotOptionsSettings()
                                              {
                                                  Column = new ChartColumnSettings()
                                                               {
                                                                   DataLabels = new ChartDataLabelSettings()
                                                                                    {
                                                                                        Enabled = true,
                                                                                        Formatter =
                                                                                            @"function() {return '<b>' + Highcharts.numberFormat(this.y, 2) + '%</b>';}",
                                                                                        Y = -20
                                                                                    }
                                                               }
                                              };
                graphPerMov.Exporting.enabled = false;
                // This chart is registered under its own fixed key.
                listaGraficos.Add("periodo_movimentacao", graphPerMov);

                //GRÁFICO TEMPO X VELOCIDADE
                var graphTemVel = new JQChart();
                // The speed chart shows the time share of each of six speed bands.
                graphTemVel.Type = ChartType.Column;
                graphTemVel.ID = "graph_tem_vel_" + registro.codigo_veiculo.ToString() + "_" + registro.codigo_agrupador.ToString() +
                                 "_" + registro.operacao.ToString();
                graphTemVel.Title = new ChartTitleSettings()
                                        {
                                            Text = "Tempo(%) x Velocidade (km/h)"
                                        };
                graphTemVel.XAxis = new List<ChartXAxisSettings>()
                                        {
                                            new ChartXAxisSettings
                                                {
                                                    Categories =
                                                        new List<string>()
                                                            {
                                                                "0 - 20", "20 - 40", "40 - 60", "60 - 80", "80 - 100",
                                                                "100 - 120"
                                                            }
                                                }
                                        };
                graphTemVel.YAxis = new List<ChartYAxisSettings>()
                                        {
                                            new ChartYAxisSettings()
                                                {
                                                    Title = new ChartTitleSettings()
                                                                {
                                                                    Text = "Percentual"
                                                                },
                                                    Min = 0,
                                                    TickInterval = 10
                                                }
                                        };
                graphTemVel.Legend = new ChartLegendSettings()
                                         {
                                             Layout = ChartLegendLayout.Horizontal,
                                             BackgroundColor = "#FFFFFF",
                                             Align = ChartHorizontalAlign.Center,
                                             VerticalAlign = ChartVerticalAlign.Bottom,
                                             X = 0,
                                             Y = 0,
                                             Floating = false,
                                             Shadow = true
                                         };

                // The six speed bands are summed to give the denominator for their percentages.
                var totalVel = (decimal) registro.velocidade1 + (decimal) registro.velocidade2 +
                               (decimal) registro.velocidade3 + (decimal) registro.velocidade4 +
                               (decimal) registro.velocidade5 + (decimal) registro.velocidade6;
                // Each band is shown as a percentage of the summed band time, and all six are 0
                // when nothing was recorded. Example: bands of 10, 30 and four zeros give 25, 75,
                // 0, 0, 0, 0.
                var dataTemVel = new List<decimal>()
                                     {
                                         totalVel.Equals(0) ? 0 : 100*(decimal) registro.velocidade1/totalVel,
                                         totalVel.Equals(0) ? 0 : 100*(decimal) registro.velocidade2/totalVel,
                                         totalVel.Equals(0) ? 0 : 100*(decimal) registro.velocidade3/totalVel,
                                         totalVel.Equals(0) ? 0 : 100*(decimal) registro.velocidade4/totalVel,
                                         totalVel.Equals(0) ? 0 : 100*(decimal) registro.velocidade5/totalVel,
                                         totalVel.Equals(0) ? 0 : 100*(decimal) registro.velocidade6/totalVel
                                     };

                graphTemVel.Series = new List<ChartSeriesSettings>()
                                         {
                                             new ChartSeriesSettings()
                                                 {
                                                     Stack = "0",
                                                     Name = "Velocidade x Tempo",
                                                     Data = new List<ChartPoint>().FromCollection(dataTemVel)
                                                 }
                                         };
                graphTemVel.ToolTip = new ChartToolTipSettings()
                                          {
                                              Formatter = @"function() {return this.series.name + '<br />' + this.x + ': ' + Highcharts.numberFormat(this.y, 2) + '%';}"
                                          };

                graphTemVel.Width = (int) (totalWidth * 0.5);
                graphTemVel.PlotOptions = new ChartPlotOptionsSettings()
                                              {
                                                  Column = new ChartColumnSettings()
                                                               {
                                                                   DataLabels = new ChartDataLabelSettings()
                                                                                    {
                                                                                        Enabled = true,
                                                                                        Formatter =
                                                                                            @"function() {return '<b>' + Highcharts.numberFormat(this.y, 2) + '%</b>';}",
                                                                                        Y = -20
                                                                                    }
                                                               }
                                              };
                graphTemVel.Exporting.enabled = false;
                // This chart is registered under its own fixed key.
                listaGraficos.Add("tempo_velocidade", graphTemVel);

                //GRÁFICO TEMPO X GIRO
                var graphTemGiro = new JQChart();
                // The rpm chart reuses totalGiro from the weighted-mean step, so the bars and the
                // mean come from the same band totals.
                graphTemGiro.Type = ChartType.Column;
                graphTemGiro.ID = "graph_tem_giro_" + registro.codigo_veiculo.ToString() + "_" + registro.codigo_agrupador.ToString() +
                                  "_" + registro.operacao.ToString();
                graphTemGiro.Title = new ChartTitleSettings()
                                         {
                                             Text = "Tempo (%) x Giro Motor (x100rpm)"
                                         };
                // The five categories are in units of 100 rpm, which is where the 750 to 2750
                // midpoints come from.
                graphTemGiro.XAxis = new List<ChartXAxisSettings>()
                                         {
                                             new ChartXAxisSettings
                                                 {
                                                     Categories =
                                                         new List<string>()
                                                             {
                                                                 "5-10", "10-15", "15-20", "20-25", "25-30"
                                                             }
                                                 }
                                         };
                graphTemGiro.YAxis = new List<ChartYAxisSettings>()
                                         {
                                             new ChartYAxisSettings()
                                                 {
                                                     Title = new ChartTitleSettings()
                                                                 {
                                                                     Text = "Percentual"
                                                                 },
                                                     Min = 0,
                                                     TickInterval = 10
                                                 }
                                         };
                graphTemGiro.Legend = new ChartLegendSettings()
                                          {
                                              Layout = ChartLegendLayout.Horizontal,
                                              BackgroundColor = "#FFFFFF",
                                              Align = ChartHorizontalAlign.Center,
                                              VerticalAlign = ChartVerticalAlign.Bottom,
                                              X = 0,
                                              Y = 0,
                                              Floating = false,
                                              Shadow = true
                                          };

                // Each rpm band is shown as a share of totalGiro, with all bands set to 0 when it
                // is zero.
                var dataTempGiro = new List<decimal>()
                                       {
                                           totalGiro.Equals(0) ? 0 : 100*(decimal) registro.faixagiro1/totalGiro,
                                           totalGiro.Equals(0) ? 0 : 100*(decimal) registro.faixagiro2/totalGiro,
                                           totalGiro.Equals(0) ? 0 : 100*(decimal) registro.faixagiro3/totalGiro,
                                           totalGiro.Equals(0) ? 0 : 100*(decimal) registro.faixagiro4/totalGiro,
                                           totalGiro.Equals(0) ? 0 : 100*(decimal) registro.faixagiro5/totalGiro
                                       };

                graphTemGiro.Series = new List<ChartSeriesSettings>()
                                          {
                                              new ChartSeriesSettings
                                                  {
                                                      Stack = "0",
                                                      Name = "Giro x Tempo",
                                                      Data = new List<ChartPoint>().FromCollection(dataTempGiro)
                                                  }
                                          };
                graphTemGiro.ToolTip = new ChartToolTipSettings()
                                           {
                                               Formatter = @"function() {return this.series.name + '<br />' + this.x + ': ' + Highcharts.numberFormat(this.y, 2) + '%';}"
                                           };

                graphTemGiro.Width = (int) (totalWidth * 0.5);
                graphTemGiro.PlotOptions = new ChartPlotOptionsSettings()
                                               {
                                                   Column = new ChartColumnSettings()
                                                                {
                                                                    DataLabels = new ChartDataLabelSettings()
                                                                                     {
                                                                                         Enabled = true,
                                                                                         Formatter =
                                                                                             @"function() {return '<b>' + Highcharts.numberFormat(this.y, 2) + '%</b>';}",
                                                                                         Y = -20
                                                                                     }
                                                                }
                                               };
                graphTemGiro.Exporting.enabled = false;
                // This is the fifth chart; the page's graph dictionary is complete after this.
                listaGraficos.Add("tempo_giro", graphTemGiro);

                //BUSCA O ALARME DESSA LINHA
                foreach (var itemAlarme in listaAlarmesGroup.Where(x => x.codigo_agrupador.Equals(registro.codigo_agrupador)
                    && x.operacao.Equals(registro.operacao.Value)
                    && x.codigo_veiculo.Equals(registro.codigo_veiculo.Value)))
                {
                    //permitido
                    if (itemAlarme.permitido == null)
                    {
                        // A missing allowed percentage counts as 0, so the full count or duration
                        // of the alarm counts as excess.
                        itemAlarme.permitido = new decimal();
                    }


                    //se for tolerancia de quantidade
                    if (itemAlarme.toleranciaquantidade == "T")
                    {
                        //registrado
                        itemAlarme.registrado = itemAlarme.quantidade_vezes.ToString();

                        //strPermitido
                        itemAlarme.strPermitido =
                            Convert.ToInt32((itemAlarme.permitido*(decimal) (int) registro.tempototal)/new decimal(100)).
                                ToString();


                        //excedido
                        itemAlarme.excedido = (decimal) (itemAlarme.quantidade_vezes - Convert.ToInt32((itemAlarme.permitido*(decimal) (int) registro.tempototal)/new decimal(100)));

                        // An alarm under its allowance is clamped to zero excess, so it deducts
                        // nothing.
                        if (itemAlarme.excedido < 0)
                        {
                            itemAlarme.excedido = 0;
                        }

                        //strExcedido
                        itemAlarme.strExcedido = itemAlarme.excedido.ToString();

                        // A missing weight counts as 0, so the alarm is listed but costs no
                        // points.
                        if (itemAlarme.peso == null)
                        {
                            itemAlarme.peso = new decimal();
                        }


                        //descontos
                        if (registro.tempofaixaverde > 0)
                        {
                            // The deduction is weight times excess per green-band second, scaled
                            // by 100. Example: weight 0.5, excess 8 and 1200 s gives 0.333. With
                            // no green-band time it is skipped and descontos keeps its existing
                            // value.
                            itemAlarme.descontos = ((itemAlarme.peso.Value*itemAlarme.excedido)/(decimal) registro.tempofaixaverde)*100;
                        }
                    }
                    else
                    {
                        //registrado
                        itemAlarme.registrado = TimeSpan.FromSeconds((double) itemAlarme.duracao).ToString(@"hh\:mm\:ss");

                        //strpermitido
                        itemAlarme.strPermitido =
                            TimeSpan.FromSeconds(
                                (int) itemAlarme.permitido*(int) registro.tempototal/100).ToString(@"hh\:mm\:ss");

                        //excedido
                        itemAlarme.excedido = (decimal) (itemAlarme.duracao - (int) itemAlarme.permitido*(int) registro.tempototal/100);

                        // A duration under its allowance is clamped to zero excess, so it deducts
                        // nothing.
                        if (itemAlarme.excedido < 0)
                        {
                            itemAlarme.excedido = 0;
                        }

                        //strExcedido
                        itemAlarme.strExcedido = TimeSpan.FromSeconds((int) itemAlarme.excedido).ToString(@"hh\:mm\:ss");

                        // A missing weight counts as 0, so the alarm costs no points.
                        if (itemAlarme.peso == null)
                        {
                            itemAlarme.peso = new decimal();
                        }

                        //descontos
                        if (registro.tempofaixaverde > 0)
                        {
                            // This uses the same deduction formula as the count branch, applied to
                            // excess seconds instead of excess occurrences.
                            itemAlarme.descontos = ((itemAlarme.peso.Value*itemAlarme.excedido)/(decimal) registro.tempofaixaverde)*100;
                        }
                    }
                    // A deduction is never allowed to raise the score.
                    if (itemAlarme.descontos < 0)
                    {
                        itemAlarme.descontos = 0;
                    }
                    // The scored alarm row is attached to this page. Its group key includes
                    // vehicle, grouping and operation, so it matches this group alone.
                    viewData.nota = viewData.nota - itemAlarme.descontos;
                    viewData.alarmes.Add(itemAlarme);
                }

                // Large deductions can take the score below zero, so it is floored at 0.
                if (viewData.nota < 0)
                {
                    viewData.nota = 0;
                }

                // The page holds its charts plus the viewData under the key "viewData".
                viewModel.setGraphs(listaGraficos);
                viewModel.dados.Add("viewData", viewData);
                // Page indexes run from 0 in the order of the narrowed, sorted group list.
                viewModel.indexPagina = cod;
                // Only the final page of this list is flagged as last. Example: with 3 groups,
                // index 2 is the last page.
                viewModel.ultimaPagina = cod == (numeroDePaginas - 1);
                // After the loop this holds the last page's flag, which is true whenever at least
                // one page was built and false when none were.
                blnLastIteration = viewModel.ultimaPagina;
                listaModels.Add(viewModel);
                cod++;
            }
            // The wrapper's ultimaPagina is set from the loop's result, so an empty report is not
            // flagged as last.
            IViewModel viewModelPrincipal = new PagesBaseViewModel(listaModels);
            viewModelPrincipal.ultimaPagina = blnLastIteration;
            // A requested page number, when present, overrides the wrapper's index.
            if (page != null)
            {
                viewModelPrincipal.indexPagina = (int)page;
            }
            viewModelPrincipal.dados.Add("Titulo", "Telemetria Por Hora - Analítico");
            // Pages are added to the wrapper in page order. The "operacoes" list carries every
            // operation-vehicle pair found before narrowing, so the caller can offer choices
            // beyond the pages shown.
            viewModelPrincipal.dados.Add("operacoes", listaOperacoes);
            retorno = viewModelPrincipal;
            return retorno;
        }
    }
}
