/*
 * Builds the hourly telemetry ranking report from the shared _filtro: it reads a date range and
 * options, loads per-hour telemetry and alarm rows for vehicles, drivers or one of two groupings,
 * and turns them into score tables. Rows are summed per operation and grouping key. An efficiency,
 * tempodentrofaixaverde over tempofaixaverde, is reduced by penalties for alarms that go beyond
 * their permitted share, and the result is ranked. Depending on ranking_sintetico, the output is
 * either one grid page per operation or a single merged grid weighted by time in the band, wrapped
 * in a paged view model. SomarTelemetria and SomarAlarmes fold grouped rows into the first row of
 * each group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web.Mvc.Html;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Components.Grid.Interfaces;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using Dashboard.Contexto.Models;
using System.Data;
using Trirand.Web.Mvc;
using Dashboard.Dominio.Specifications.Relatorios;
using MySql.Data.MySqlClient;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public partial class TelemetriaPorHoraService : Services
    {
        /// <summary>
        /// Produces the ranking view model, or null when no telemetry row survives the filters.
        /// When export is true, the single-operation page filter is not applied, so every operation
        /// gets its own grid. Besides _filtro, it reads class state (ranking_sintetico, pontos,
        /// orderBy, orderType, page) and the repositories of the partial class. The steps run in a
        /// fixed order: resolve the dates and the type, load and re-key the rows, aggregate,
        /// filter, score, then render.
        /// </summary>
        private IViewModel GetDataRanking(bool export)
        {
            var listModel = new List<IBaseViewModel>();

            // Both ends come from the "data" filter field: the first value is the start and the
            // second value is the end. The query lambdas below capture this object, so the alarm
            // weight validity checks compare against these exact instants, not against the split
            // sub-ranges.
            var filtro = new
            {

                dataInicio = Convert.ToDateTime(_filtro.PegarValorCampo("data")),
                dataFim = Convert.ToDateTime(_filtro.PegarValor2Campo("data"))
            };

            // These bounds decide whether the data is read in one query or in two date-bounded
            // queries. In practice, only dataFinalHora2 and dataIniciaHora2 feed the ranges, while
            // dataFinalHora serves only as a flag through HasValue.
            DateTime? dataIniciaHora = null;
            DateTime? dataFinalHora = null;
            DateTime? dataIniciaHora2 = null;
            DateTime? dataFinalHora2 = null;

            // Start bound: if the range begins exactly at hour 0, or spans less than 48 hours, no
            // split is needed and dataFinalHora stays null. Otherwise the partial first day is
            // marked off, and the non-null dataFinalHora later forces the split-query path.
            if (filtro.dataInicio.Hour.Equals(0) || (filtro.dataFim - filtro.dataInicio).TotalHours < 48)
            {
                dataIniciaHora = filtro.dataInicio;
            }
            else
            {
                
                // Adding one day and then subtracting the start hour lands on the next midnight
                // while keeping the minutes. For example, a start at 14:00 on day D becomes 00:00
                // on day D+1, and a start at 14:30 would become 00:30.
                dataIniciaHora = filtro.dataInicio.AddDays(1).AddHours(filtro.dataInicio.Hour * -1);
                // The date is turned into text and parsed back with the current culture, so this
                // yields 23:00 on the start day itself.
                dataFinalHora = Convert.ToDateTime(filtro.dataInicio.ToShortDateString() + " 23:00:00");

            }

            // The end bound mirrors the start: an end at hour 23, or a span under 48 hours, keeps
            // dataFinalHora2 equal to the exact end and leaves dataIniciaHora2 null. Both branches
            // assign dataFinalHora2, so it is never null after this block.
            if (filtro.dataFim.Hour.Equals(23) || (filtro.dataFim - filtro.dataInicio).TotalHours < 48)
            {
                dataFinalHora2 = filtro.dataFim;
            }
            else
            {
                // Example: an end at 10:00 on day D+3 gives dataFinalHora2 = 23:00 on day D+2 and
                // dataIniciaHora2 = 00:00 on day D+3. The later queries then read [dataInicio,
                // dataFinalHora2] and [dataIniciaHora2, dataFim] separately, and their results are
                // appended to the same lists.
                dataFinalHora2 = Convert.ToDateTime(filtro.dataFim.AddDays(-1).ToShortDateString() + " 23:00:00");
                dataIniciaHora2 = Convert.ToDateTime(filtro.dataFim.ToShortDateString() + " 00:00:00");
            }
            

            // These two flags choose the row sources. filtroVinculacao enables the hourly tables
            // (Hro, Hrom, Hroa1, Hroa2), and filtroOperacao enables the Ro/Rom/Roa tables. Rows
            // from both sources are added to the same lists and aggregated together later.
            var filtroOperacao = false;
            var filtroVinculacao = true;
            // codigoPagina stays null unless "operacaoPagina" has a value. After the operations
            // are known, 0 selects the first operation and any negative number selects the last
            // one.
            int? codigoPagina = null;
            if (_filtro.CampoContemValor("operacaoPagina"))
                codigoPagina = Convert.ToInt32(_filtro.PegarValorCampo("operacaoPagina"));

            var kmCorte = 0m;
            if (_filtro.CampoContemValor("km_corte") && !string.IsNullOrEmpty(_filtro.PegarValorCampo("km_corte")))
                kmCorte = Convert.ToDecimal(_filtro.PegarValorCampo("km_corte"));

            // tipo normally holds one of the TIPO_ constants. A positive integer instead names a
            // picklist table, which is translated to a constant through the operation's link
            // record. tipo is dereferenced by Equals below, so the field must be present.
            var tipo = _filtro.PegarValorCampo("tipo");
            int picklist;
            if (int.TryParse(tipo, out picklist) && picklist > 0)
            {
                var operacao = Convert.ToInt32(_filtro.PegarValorCampo("operacao"));
                // The link is looked up by both the "operacao" field and the picklist number, and
                // only the first match is used. If no link exists, tipo keeps its numeric text.
                var vinculacao = operacoesVinculacoesTabelas.List(x => x.codigo_operacoes.Equals(operacao) && x.codigo_vinculacoes_tabelas.Equals(picklist)).FirstOrDefault();
                // campo_telemetria values 1 to 4 map to vehicle, driver, grouping 1 and grouping
                // 2. Any other value, or a missing link, leaves tipo matching none of the branches
                // below. In that case both lists stay empty and the method returns null before
                // building a grid.
                if (vinculacao == null) { }
                else if (vinculacao.campo_telemetria.Equals(1))
                    tipo = TIPO_VEICULO;
                else if (vinculacao.campo_telemetria.Equals(2))
                    tipo = TIPO_MOTORISTA;
                else if (vinculacao.campo_telemetria.Equals(3))
                    tipo = TIPO_AGRUPAMENTO1;
                else if (vinculacao.campo_telemetria.Equals(4))
                    tipo = TIPO_AGRUPAMENTO2;
            }

            
            // tipoDescricao becomes the header text of the description column. listAgrupador holds
            // the entities being ranked; each telemetry row must match one by codigo, or the row
            // is dropped from the ranking.
            var tipoDescricao = string.Empty;
            var listTelemetria = new List<TelemetriaAux>();
            var listAlarmes = new List<AlarmesAux>();
            // The full operation list is used only to find descriptions for grid titles, and the
            // full alarm description list is used to find each alarm's tolerance kind and its
            // current weight during scoring.
            var listOperacoes = operacoes.List().ToList();
            var listAgrupador = new List<Agrupadores>();
            var listaDescricaoAlarmes = descricaoAlarmesOperacao.List().ToList();

            // Vehicle ranking: each row is keyed by the vehicle code as text.
            if (tipo.Equals(TIPO_VEICULO))
            {
                tipoDescricao = "Veículo";

                // The description joins identificador, placa and descricao with " / ". The vehicle
                // grids later split this text on '/' and take parts 0, 1 and 2 for three separate
                // columns, so this format and the column code must change together.
                listAgrupador.AddRange(
                    veiculos.List(x => new Agrupadores
                    {
                        codigo = x.codigo.ToString(),
                        descricao = x.identificador + " / " + x.placa + " / " + x.descricao
                    }).ToList()
                );


                // Hourly source: either one query with the base specification alone, or up to two
                // queries, each narrowed with DataEntre to a sub-range.
                if (filtroVinculacao)
                {
                    // The single query runs only when neither bound was split. That happens when
                    // the span is under 48 hours, or when the range starts at hour 0 and ends at
                    // hour 23. No DataEntre is added here, so the dates come only from
                    // getEspecifications().
                    if (!dataFinalHora.HasValue && !dataIniciaHora2.HasValue)
                    {
                        // codigo_agrupador is the vehicle code converted to text, so it compares
                        // equal to the Agrupadores codigo built from the same code above. Only the
                        // hodometer and the three time totals are summed later; the remaining
                        // fields come from whichever row is first in its group.
                        listTelemetria.AddRange(
                            telemetriaHro.Find(
                                getEspecifications(),
                                hro => new TelemetriaAux
                                {
                                    operacao = hro.codigo_operacao,
                                    codigo_veiculo = hro.codigo_veiculo,
                                    codigo_agrupador = hro.codigo_veiculo.ToString(),
                                    dataHora = hro.datahora,
                                    qtde_freio_pe = hro.qtde_freio_pe,
                                    hodometrocalc = hro.hodometro,
                                    velocidademaxima = hro.vel_maxima,
                                    consumo_parcial = hro.consumo_parcial,
                                    tempo_movimento = hro.tempo_movimento,
                                    tempo_movimento1 = hro.tempo_movimento1,
                                    tempo_movimento2 = hro.tempo_movimento2,
                                    tempo_movimento3 = hro.tempo_movimento3,
                                    tempo_movimento4 = hro.tempo_movimento4,
                                    tempototal = hro.tempo_total,
                                    tempofaixaverde = hro.tempo_faixaverde,
                                    tempodentrofaixaverde = hro.tempo_dentro_faixaverde,
                                    qtde_freio_estacionamento = hro.qtde_freio_estacionamento,
                                    velocidade1 = hro.faixa_velocidade1,
                                    velocidade2 = hro.faixa_velocidade2,
                                    velocidade3 = hro.faixa_velocidade3,
                                    velocidade4 = hro.faixa_velocidade4,
                                    velocidade5 = hro.faixa_velocidade5,
                                    velocidade6 = hro.faixa_velocidade6,
                                    faixagiro1 = hro.faixa_giro1,
                                    faixagiro2 = hro.faixa_giro2,
                                    faixagiro3 = hro.faixa_giro3,
                                    faixagiro4 = hro.faixa_giro4,
                                    faixagiro5 = hro.faixa_giro5
                                }
                            )
                        );

                        // The permitido and peso projected here use the validity window of the
                        // whole filter range. The scoring loop resets both and reloads them from
                        // listaDescricaoAlarmes, so these projected values do not reach the score.
                        listAlarmes.AddRange(
                            alarmesHroTelemetria.Find<AlarmesAux>(
                                getEspecificationsAlarmesHroTelemetria(),
                                x => new AlarmesAux
                                {
                                    codigo_veiculo = x.codigo_veiculo,
                                    codigo_agrupador = x.codigo_veiculo.ToString(),
                                    operacao = x.codigo_operacao,
                                    datahora = x.datahora,
                                    descricaoOperacao = x.Operacao.descricao,
                                    codigo_alarme = x.codigoalarme,
                                    descricao = x.DescricaoAlarmesOperacao.descricao,
                                    permitido = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= filtro.dataInicio && (p.data_fim == null || p.data_fim >= filtro.dataFim)).Select(p => p.permitido).FirstOrDefault(),
                                    peso = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= filtro.dataInicio && (p.data_fim == null || p.data_fim >= filtro.dataFim)).Select(p => p.peso).FirstOrDefault(),
                                    toleranciaquantidade = x.DescricaoAlarmesOperacao.toleranciaquantidade,
                                    quantidade_vezes = x.quantidade,
                                    duracao = x.duracao
                                }
                            )
                        );
                    }
                    else
                    {
                        // This block always runs, because dataFinalHora2 is always set. It covers
                        // dataInicio up to dataFinalHora2, which is the exact end when the end was
                        // not split. Example: from 14:00 on day D to 23:00 on day D+3, this is the
                        // only query, covering the whole range.
                        if (dataFinalHora2.HasValue)
                        {
                            listTelemetria.AddRange(
                                telemetriaHro.Find(
                                    getEspecifications().And(EspecificacaoTelemetriaHro.DataEntre(filtro.dataInicio, dataFinalHora2.Value)),
                                    hro => new TelemetriaAux
                                    {
                                        operacao = hro.codigo_operacao,
                                        codigo_veiculo = hro.codigo_veiculo,
                                        codigo_agrupador = hro.codigo_veiculo.ToString(),
                                        dataHora = hro.datahora,
                                        qtde_freio_pe = hro.qtde_freio_pe,
                                        hodometrocalc = hro.hodometro,
                                        velocidademaxima = hro.vel_maxima,
                                        consumo_parcial = hro.consumo_parcial,
                                        tempo_movimento = hro.tempo_movimento,
                                        tempo_movimento1 = hro.tempo_movimento1,
                                        tempo_movimento2 = hro.tempo_movimento2,
                                        tempo_movimento3 = hro.tempo_movimento3,
                                        tempo_movimento4 = hro.tempo_movimento4,
                                        tempototal = hro.tempo_total,
                                        tempofaixaverde = hro.tempo_faixaverde,
                                        tempodentrofaixaverde = hro.tempo_dentro_faixaverde,
                                        qtde_freio_estacionamento = hro.qtde_freio_estacionamento,
                                        velocidade1 = hro.faixa_velocidade1,
                                        velocidade2 = hro.faixa_velocidade2,
                                        velocidade3 = hro.faixa_velocidade3,
                                        velocidade4 = hro.faixa_velocidade4,
                                        velocidade5 = hro.faixa_velocidade5,
                                        velocidade6 = hro.faixa_velocidade6,
                                        faixagiro1 = hro.faixa_giro1,
                                        faixagiro2 = hro.faixa_giro2,
                                        faixagiro3 = hro.faixa_giro3,
                                        faixagiro4 = hro.faixa_giro4,
                                        faixagiro5 = hro.faixa_giro5
                                    }
                                )
                            );

                            // The alarms use the same sub-range as the telemetry above, so alarms
                            // and telemetry for a key come from the same period.
                            listAlarmes.AddRange(
                                alarmesHroTelemetria.Find<AlarmesAux>(
                                    getEspecificationsAlarmesHroTelemetria()
                                        .And(EspecificacaoAlarmesHroTelemetria.DataEntre(filtro.dataInicio, dataFinalHora2.Value)),
                                    x => new AlarmesAux
                                    {
                                        codigo_veiculo = x.codigo_veiculo,
                                        codigo_agrupador = x.codigo_veiculo.ToString(),
                                        operacao = x.codigo_operacao,
                                        datahora = x.datahora,
                                        descricaoOperacao = x.Operacao.descricao,
                                        codigo_alarme = x.codigoalarme,
                                        descricao = x.DescricaoAlarmesOperacao.descricao,
                                        permitido = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= filtro.dataInicio && (p.data_fim == null || p.data_fim >= filtro.dataFim)).Select(p => p.permitido).FirstOrDefault(),
                                        peso = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= filtro.dataInicio && (p.data_fim == null || p.data_fim >= filtro.dataFim)).Select(p => p.peso).FirstOrDefault(),
                                        toleranciaquantidade = x.DescricaoAlarmesOperacao.toleranciaquantidade,
                                        quantidade_vezes = x.quantidade,
                                        duracao = x.duracao
                                    }
                                )
                            );
                        }

                        // This second query covers only the final day, from its midnight to the
                        // real end. Example: an end at 10:00 on day D+3 reads 00:00 to 10:00 on
                        // that day.
                        if (dataIniciaHora2.HasValue)
                        {
                            listTelemetria.AddRange(
                                telemetriaHro.Find(
                                    getEspecifications().And(EspecificacaoTelemetriaHro.DataEntre(dataIniciaHora2.Value, filtro.dataFim)),
                                    hro => new TelemetriaAux
                                    {
                                        operacao = hro.codigo_operacao,
                                        codigo_veiculo = hro.codigo_veiculo,
                                        codigo_agrupador = hro.codigo_veiculo.ToString(),
                                        dataHora = hro.datahora,
                                        qtde_freio_pe = hro.qtde_freio_pe,
                                        hodometrocalc = hro.hodometro,
                                        velocidademaxima = hro.vel_maxima,
                                        consumo_parcial = hro.consumo_parcial,
                                        tempo_movimento = hro.tempo_movimento,
                                        tempo_movimento1 = hro.tempo_movimento1,
                                        tempo_movimento2 = hro.tempo_movimento2,
                                        tempo_movimento3 = hro.tempo_movimento3,
                                        tempo_movimento4 = hro.tempo_movimento4,
                                        tempototal = hro.tempo_total,
                                        tempofaixaverde = hro.tempo_faixaverde,
                                        tempodentrofaixaverde = hro.tempo_dentro_faixaverde,
                                        qtde_freio_estacionamento = hro.qtde_freio_estacionamento,
                                        velocidade1 = hro.faixa_velocidade1,
                                        velocidade2 = hro.faixa_velocidade2,
                                        velocidade3 = hro.faixa_velocidade3,
                                        velocidade4 = hro.faixa_velocidade4,
                                        velocidade5 = hro.faixa_velocidade5,
                                        velocidade6 = hro.faixa_velocidade6,
                                        faixagiro1 = hro.faixa_giro1,
                                        faixagiro2 = hro.faixa_giro2,
                                        faixagiro3 = hro.faixa_giro3,
                                        faixagiro4 = hro.faixa_giro4,
                                        faixagiro5 = hro.faixa_giro5
                                    }
                                )
                            );

                            // Alarms for the final-day slice are added to the same list.
                            // Duplicates across the two slices are summed together later by
                            // SomarAlarmes.
                            listAlarmes.AddRange(
                                alarmesHroTelemetria.Find<AlarmesAux>(
                                    getEspecificationsAlarmesHroTelemetria()
                                        .And(EspecificacaoAlarmesHroTelemetria.DataEntre(dataIniciaHora2.Value, filtro.dataFim)),
                                    x => new AlarmesAux
                                    {
                                        codigo_veiculo = x.codigo_veiculo,
                                        codigo_agrupador = x.codigo_veiculo.ToString(),
                                        operacao = x.codigo_operacao,
                                        datahora = x.datahora,
                                        descricaoOperacao = x.Operacao.descricao,
                                        codigo_alarme = x.codigoalarme,
                                        descricao = x.DescricaoAlarmesOperacao.descricao,
                                        permitido = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= filtro.dataInicio && (p.data_fim == null || p.data_fim >= filtro.dataFim)).Select(p => p.permitido).FirstOrDefault(),
                                        peso = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= filtro.dataInicio && (p.data_fim == null || p.data_fim >= filtro.dataFim)).Select(p => p.peso).FirstOrDefault(),
                                        toleranciaquantidade = x.DescricaoAlarmesOperacao.toleranciaquantidade,
                                        quantidade_vezes = x.quantidade,
                                        duracao = x.duracao
                                    }
                                )
                            );

                        }
                         
                    }
                    

                }

                // The Ro tables are read with their own specifications and no date split. Their
                // rows are keyed the same way as the hourly rows, so they merge into the same
                // groups.
                if (filtroOperacao)
                {

                    listTelemetria.AddRange(
                   telemetriaRo.Find<TelemetriaAux>(
                       getEspecificationsTelemetriaRo(),
                       x => new TelemetriaAux
                       {
                           operacao = x.codigo_operacao,
                           codigo_veiculo = x.codigo_veiculo,
                           codigo_agrupador = x.codigo_veiculo.ToString(),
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
                           faixagiro5 = x.faixa_giro5
                       }
                    )
                );

                // Alarm rows from the Ro source use the same projection and validity window as the
                // hourly alarms.
                listAlarmes.AddRange(
                    alarmesRoTelemetria.Find<AlarmesAux>(
                        getEspecificationsAlarmesRoTelemetria(),
                        x => new AlarmesAux
                        {
                            codigo_veiculo = x.codigo_veiculo,
                            codigo_agrupador = x.codigo_veiculo.ToString(),
                            operacao = x.codigo_operacao,
                            datahora = x.datahora,
                            descricaoOperacao = x.Operacao.descricao,
                            codigo_alarme = x.codigoalarme,
                            descricao = x.DescricaoAlarmesOperacao.descricao,
                            permitido = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= filtro.dataInicio && (p.data_fim == null || p.data_fim >= filtro.dataFim)).Select(p => p.permitido).FirstOrDefault(),
                            peso = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= filtro.dataInicio && (p.data_fim == null || p.data_fim >= filtro.dataFim)).Select(p => p.peso).FirstOrDefault(),
                            toleranciaquantidade = x.DescricaoAlarmesOperacao.toleranciaquantidade,
                            quantidade_vezes = x.quantidade,
                            duracao = x.duracao
                        }
                    )
                );
                }
            }
            else if (tipo.Equals(TIPO_MOTORISTA))
            {
                // Driver ranking: rows are loaded with raw SQL and re-keyed to the driver's
                // matricula before aggregation.
                tipoDescricao = "Motorista";

                // matriculaMotorista and codigoEmpresa are carried along. Later, matricula fills
                // the Matrícula column, and codigoEmpresa becomes part of the merge key in the
                // synthetic ranking.
                listAgrupador.AddRange(
                   motoristas.List(x => new Agrupadores
                   {
                       codigo = x.codigo.ToString(),
                       descricao = x.nome,
                       matriculaMotorista = x.matricula,
                       codigoEmpresa = x.codigoempresa
                   }).ToList()
               );

                // Each entry's key is replaced by its matricula. The telemetry and alarm loops
                // below rewrite codigo_agrupador to the same matricula, which is what lets the
                // lookup in the scoring loop find the driver.
                foreach (var motorista in listAgrupador)
                {
                    motorista.codigo = motorista.matriculaMotorista;
                }

                if (filtroVinculacao)
                {
                    // All drivers are loaded into memory so each row can be matched by code or by
                    // padded matricula without one query per row.
                    var listaMotoristas = motoristas.List().ToList();
                    


                    // Database.SqlQuery maps result columns to TelemetriaAux properties by name,
                    // so each alias here must match a property name exactly. The driver code is
                    // trimmed, and descricaoagrupador is returned empty so it can be filled in
                    // after matching. The WHERE text comes from getWhereTelemetriaHrom() and is
                    // concatenated as is.
                    listTelemetria.AddRange(
                        (telemetriaHrom as Repository<TelemetriaHrom>).context.Database.SqlQuery<TelemetriaAux>(

                                                                                    "SELECT codigo_operacao operacao,\r\n" +
                                                                                    "	                                                                                                        codigo_veiculo,\r\n" +
                                                                                    "	                                                                                                        trim(codigo_motorista) codigo_agrupador,\r\n" +
                                                                                    "                                                                                                            codigoempresa codigoEmpresa,\r\n" +
                                                                                    "	                                                                                                        datahora,\r\n" +
                                                                                    "	                                                                                                        qtde_freio_pe,\r\n" +
                                                                                    "	                                                                                                        hodometro hodometrocalc,\r\n" +
                                                                                    "	                                                                                                        '' descricaoagrupador,\r\n" +
                                                                                    "	                                                                                                        vel_maxima velocidademaxima,\r\n" +
                                                                                    "	                                                                                                        consumo_parcial,\r\n" +
                                                                                    "	                                                                                                        tempo_movimento,\r\n" +
                                                                                    "	                                                                                                        tempo_movimento1,\r\n" +
                                                                                    "	                                                                                                        tempo_movimento2,\r\n" +
                                                                                    "	                                                                                                        tempo_movimento3,\r\n" +
                                                                                    "	                                                                                                        tempo_movimento4,\r\n" +
                                                                                    "	                                                                                                        tempo_total tempototal,\r\n" +
                                                                                    "                                                                                                            tempo_faixaverde tempofaixaverde,\r\n" +
                                                                                    "	                                                                                                        tempo_dentro_faixaverde tempodentrofaixaverde,\r\n" +
                                                                                    "	                                                                                                        qtde_freio_estacionamento,\r\n" +
                                                                                    "	                                                                                                        faixa_velocidade1 velocidade1,\r\n" +
                                                                                    "	                                                                                                        faixa_velocidade2 velocidade2,\r\n" +
                                                                                    "	                                                                                                        faixa_velocidade3 velocidade3,\r\n" +
                                                                                    "	                                                                                                        faixa_velocidade4 velocidade4,\r\n" +
                                                                                    "	                                                                                                        faixa_velocidade5 velocidade5,\r\n" +
                                                                                    "	                                                                                                        faixa_velocidade6 velocidade6,\r\n" +
                                                                                    "	                                                                                                        faixa_giro1 faixagiro1,\r\n" +
                                                                                    "	                                                                                                        faixa_giro2 faixagiro2,\r\n" +
                                                                                    "	                                                                                                        faixa_giro3 faixagiro3,\r\n" +
                                                                                    "	                                                                                                        faixa_giro4 faixagiro4,\r\n" +
                                                                                    "	                                                                                                        faixa_giro5 faixagiro5\r\n" +
                                                                                    "                                                                                                        FROM telemetria_hrom th\r\n" +
                                                                                    "                                                                                                        WHERE " + getWhereTelemetriaHrom() + "").ToList());
                                                                        
                    // These placeholders are the dates used for the alarm weight subqueries when
                    // "data" has no value.
                    var dataInicial = "2000-01-01";
                    var dataFinal = "2000-01-01";
                    if (_filtro.CampoContemValor("data"))
                    {
                        // The filter type decides whether a second date exists. For any type other
                        // than "entre", both parameters get the same instant.
                        var tipo_filtro = _filtro.PegarTipoFiltro("data");
                        var dataField = _filtro.PegarValorCampo("data");
                        // The text is expected as date, a space, then time, with the date as
                        // day/month/year. Example: "dd/mm/yyyy hh:mm" becomes "yyyy-mm-dd hh:mm".
                        // A value without a space or two slashes makes the indexing throw.
                        var data = dataField.Split(' ');
                        dataInicial = data[1];
                        data = data[0].Split('/');
                        dataInicial = data[2] + "-" + data[1] + "-" + data[0] + " " + dataInicial;
                        dataFinal = dataInicial;
                        // With "entre", the second value of the field is reformatted the same way
                        // and becomes @dataFinal.
                        if (tipo_filtro.Equals("entre"))
                        {
                            var dataField2 = _filtro.PegarValor2Campo("data");
                            var data2 = dataField2.Split(' ');
                            dataFinal = data2[1];
                            data2 = data2[0].Split('/');
                            dataFinal = data2[2] + "-" + data2[1] + "-" + data2[0] + " " + dataFinal;

                        }
                    }
                    // LEFT JOINs keep alarm rows that have no description or operation record,
                    // leaving those columns null. Each correlated subquery takes one weight record
                    // whose validity starts on or before @dataInicial and is open or ends on or
                    // after @dataFinal, with LIMIT 1 picking one when several qualify. Only the
                    // dates are passed as parameters; the WHERE text is concatenated.
                    listAlarmes.AddRange(
                        (alarmesHromTelemetria as Repository<AlarmesHromTelemetria>).context.Database.SqlQuery<AlarmesAux>(

                            "SELECT  aht.codigo_veiculo,\r\n" +
                            "	                                                                                                                            aht.codigo_motorista codigo_agrupador,\r\n" +
                            "                                                                                                                                aht.codigo_operacao operacao,\r\n" +
                            "                                                                                                                                o.descricao descricaoOperacao,                                                      \r\n" +
                            "                                                                                                                                aht.datahora,\r\n" +
                            "                                                                                                                                aht.codigoalarme codigo_alarme,\r\n" +
                            "                                                                                                                                aht.quantidade quantidade_vezes,\r\n" +
                            "                                                                                                                                aht.duracao,\r\n" +
                            "                                                                                                                                dao.descricao,\r\n" +
                            "                                                                                                                                dao.toleranciaquantidade,\r\n" +
                            "	                                                                                                                            (SELECT ap.permitido FROM alarmes_pesovigente ap WHERE ap.codigoalarmeoperacao = aht.codigoalarme AND ap.data_vigencia <= @dataInicial and (ap.data_fim is null OR ap.data_fim >= @dataFinal) limit 1) permitido,\r\n" +
                            "	                                                                                                                            (SELECT ap.peso FROM alarmes_pesovigente ap WHERE ap.codigoalarmeoperacao = aht.codigoalarme AND ap.data_vigencia <= @dataInicial and (ap.data_fim is null OR ap.data_fim >= @dataFinal) limit 1) peso\r\n" +


                            "                                                                                                                            FROM alarmes_hrom_telemetria aht\r\n" +
                            "                                                                                                                            LEFT JOIN descricaoalarmesoperacao dao ON dao.codigo = aht.codigoalarme\r\n" +
                            "                                                                                                                            LEFT JOIN operacoes o ON o.codigo = aht.codigo_operacao\r\n" +
                            "                                                                                                                            WHERE " + getWhereAlarmesHrom() + "",
                            new MySqlParameter("@dataInicial", dataInicial),
                            new MySqlParameter("@dataFinal", dataFinal)).ToList());

                    // The raw driver codes are converted to the keys of listAgrupador. A driver
                    // matches when its codigo equals the row key, or when its matricula, trimmed
                    // and left-padded with zeros to six characters, equals the trimmed row key.
                    foreach (var item in listTelemetria)
                    {
                        // The name must be read before the next line overwrites codigo_agrupador;
                        // otherwise the second lookup would use the matricula instead of the raw
                        // code. Example: a raw key "000123" matches matricula "123" and takes that
                        // driver's name. A row with a null key throws at Trim.
                        item.descricaoagrupador = listaMotoristas.FirstOrDefault(x => x.codigo == item.codigo_agrupador || x.matricula?.Trim().PadLeft(6, '0') == item.codigo_agrupador.Trim())?.nome;
                        // If no driver matches, the raw key is kept. Such rows then find no entry
                        // in listAgrupador and are skipped in the scoring loop.
                        item.codigo_agrupador = listaMotoristas.FirstOrDefault(x => x.codigo == item.codigo_agrupador || x.matricula?.Trim().PadLeft(6, '0') == item.codigo_agrupador.Trim())?.matricula ?? item.codigo_agrupador;
                    }

                    // Alarms only need the key rewritten, using the same matching rule, so that
                    // they join the telemetry rows by matricula and operation.
                    foreach (var item in listAlarmes)
                    {
                        item.codigo_agrupador = listaMotoristas.FirstOrDefault(x => x.codigo == item.codigo_agrupador || x.matricula?.Trim().PadLeft(6, '0') == item.codigo_agrupador.Trim())?.matricula ?? item.codigo_agrupador;
                    }

                }

                // The Rom source already trims the driver code but is not re-keyed by matricula
                // here. Its rows only join listAgrupador if the trimmed code already equals a
                // matricula.
                if (filtroOperacao)
                {

                    listTelemetria.AddRange(
                   telemetriaRom.Find<TelemetriaAux>(
                       getEspecificationsTelemetriaRom(),
                       x => new TelemetriaAux
                       {
                           operacao = x.codigo_operacao,
                           codigo_veiculo = x.codigo_veiculo,
                           codigoEmpresa = x.codigoempresa,
                           codigo_agrupador = x.codigo_motorista.Trim(),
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
                           faixagiro5 = x.faixa_giro5
                       }
                    )
                );


                    // Rom alarms keep the untrimmed driver code as their key.
                    listAlarmes.AddRange(
                        alarmesHromTelemetria.Find<AlarmesAux>(
                            getEspecificationsAlarmesHromTelemetria(),
                            x => new AlarmesAux
                            {
                                codigo_veiculo = x.codigo_veiculo,
                                codigo_agrupador = x.codigo_motorista,
                                operacao = x.codigo_operacao,
                                datahora = x.datahora,
                                descricaoOperacao = x.Operacao.descricao,
                                codigo_alarme = x.codigoalarme,
                                descricao = x.DescricaoAlarmesOperacao.descricao,
                                permitido = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= filtro.dataInicio && (p.data_fim == null || p.data_fim >= filtro.dataFim)).Select(p => p.permitido).FirstOrDefault(),
                                peso = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= filtro.dataInicio && (p.data_fim == null || p.data_fim >= filtro.dataFim)).Select(p => p.peso).FirstOrDefault(),
                                toleranciaquantidade = x.DescricaoAlarmesOperacao.toleranciaquantidade,
                                quantidade_vezes = x.quantidade,
                                duracao = x.duracao
                            }
                        )
                    );

                }
            }
            else if (tipo.Equals(TIPO_AGRUPAMENTO1))
            {
                // Grouping 1 ranking: codigo_agrupador comes straight from the agrupamento1 column
                // and is compared as text with the agrupamento codes.
                tipoDescricao = "Agrupamento 1";

                // The codes are converted to text so they compare equal to the agrupamento1 values
                // in the rows below.
                listAgrupador.AddRange(
                    agrupamento.List(x => new Agrupadores
                    {
                        codigo = x.codigo.ToString(),
                        descricao = x.descricao
                    }).ToList()
                );

                if (filtroVinculacao)
                {
                    // The split decision is the same as in the vehicle branch: one query when no
                    // bound was split, otherwise up to two slices.
                    if (!dataFinalHora.HasValue && !dataIniciaHora2.HasValue)
                    {
                        // No re-keying happens here, so agrupamento1 must already hold the
                        // agrupamento code as text for the row to survive the lookup in the
                        // scoring loop.
                        listTelemetria.AddRange(
                            telemetriaHroa1.Find(
                                getEspecificationsTelemetriaHroa1(),
                                hroa1 => new TelemetriaAux
                                {
                                    operacao = hroa1.codigo_operacao,
                                    codigo_veiculo = hroa1.codigo_veiculo,
                                    codigo_agrupador = hroa1.agrupamento1,
                                    dataHora = hroa1.datahora,
                                    qtde_freio_pe = hroa1.qtde_freio_pe,
                                    hodometrocalc = hroa1.hodometro,
                                    velocidademaxima = hroa1.vel_maxima,
                                    consumo_parcial = hroa1.consumo_parcial,
                                    tempo_movimento = hroa1.tempo_movimento,
                                    tempo_movimento1 = hroa1.tempo_movimento1,
                                    tempo_movimento2 = hroa1.tempo_movimento2,
                                    tempo_movimento3 = hroa1.tempo_movimento3,
                                    tempo_movimento4 = hroa1.tempo_movimento4,
                                    tempototal = hroa1.tempo_total,
                                    tempofaixaverde = hroa1.tempo_faixaverde,
                                    tempodentrofaixaverde = hroa1.tempo_dentro_faixaverde,
                                    qtde_freio_estacionamento = hroa1.qtde_freio_estacionamento,
                                    velocidade1 = hroa1.faixa_velocidade1,
                                    velocidade2 = hroa1.faixa_velocidade2,
                                    velocidade3 = hroa1.faixa_velocidade3,
                                    velocidade4 = hroa1.faixa_velocidade4,
                                    velocidade5 = hroa1.faixa_velocidade5,
                                    velocidade6 = hroa1.faixa_velocidade6,
                                    faixagiro1 = hroa1.faixa_giro1,
                                    faixagiro2 = hroa1.faixa_giro2,
                                    faixagiro3 = hroa1.faixa_giro3,
                                    faixagiro4 = hroa1.faixa_giro4,
                                    faixagiro5 = hroa1.faixa_giro5
                                }

                            )
                        );

                        // Alarm rows are keyed by agrupamento1 so they join the telemetry rows of
                        // the same group and operation.
                        listAlarmes.AddRange(
                            alarmesHroa1Telemetria.Find<AlarmesAux>(
                                getEspecificationsAlarmesHroa1Telemetria(),
                                x => new AlarmesAux
                                {
                                    codigo_veiculo = x.codigo_veiculo,
                                    codigo_agrupador = x.agrupamento1,
                                    operacao = x.codigo_operacao,
                                    datahora = x.datahora,
                                    descricaoOperacao = x.Operacao.descricao,
                                    codigo_alarme = x.codigoalarme,
                                    descricao = x.DescricaoAlarmesOperacao.descricao,
                                    permitido = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= filtro.dataInicio && (p.data_fim == null || p.data_fim >= filtro.dataFim)).Select(p => p.permitido).FirstOrDefault(),
                                    peso = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= filtro.dataInicio && (p.data_fim == null || p.data_fim >= filtro.dataFim)).Select(p => p.peso).FirstOrDefault(),
                                    toleranciaquantidade = x.DescricaoAlarmesOperacao.toleranciaquantidade,
                                    quantidade_vezes = x.quantidade,
                                    duracao = x.duracao
                                }

                            )
                        );
                    }
                    else
                    {
                        // This runs on every split path, since dataFinalHora2 is always assigned,
                        // and covers the start through dataFinalHora2.
                        if (dataFinalHora2.HasValue)
                        {

                            listTelemetria.AddRange(
                                telemetriaHroa1.Find(
                                    getEspecificationsTelemetriaHroa1()
                                        .And(EspecificacaoTelemetriaHroa1.DataEntre(filtro.dataInicio, dataFinalHora2.Value)),
                                    hroa1 => new TelemetriaAux
                                    {
                                        operacao = hroa1.codigo_operacao,
                                        codigo_veiculo = hroa1.codigo_veiculo,
                                        codigo_agrupador = hroa1.agrupamento1,
                                        dataHora = hroa1.datahora,
                                        qtde_freio_pe = hroa1.qtde_freio_pe,
                                        hodometrocalc = hroa1.hodometro,
                                        velocidademaxima = hroa1.vel_maxima,
                                        consumo_parcial = hroa1.consumo_parcial,
                                        tempo_movimento = hroa1.tempo_movimento,
                                        tempo_movimento1 = hroa1.tempo_movimento1,
                                        tempo_movimento2 = hroa1.tempo_movimento2,
                                        tempo_movimento3 = hroa1.tempo_movimento3,
                                        tempo_movimento4 = hroa1.tempo_movimento4,
                                        tempototal = hroa1.tempo_total,
                                        tempofaixaverde = hroa1.tempo_faixaverde,
                                        tempodentrofaixaverde = hroa1.tempo_dentro_faixaverde,
                                        qtde_freio_estacionamento = hroa1.qtde_freio_estacionamento,
                                        velocidade1 = hroa1.faixa_velocidade1,
                                        velocidade2 = hroa1.faixa_velocidade2,
                                        velocidade3 = hroa1.faixa_velocidade3,
                                        velocidade4 = hroa1.faixa_velocidade4,
                                        velocidade5 = hroa1.faixa_velocidade5,
                                        velocidade6 = hroa1.faixa_velocidade6,
                                        faixagiro1 = hroa1.faixa_giro1,
                                        faixagiro2 = hroa1.faixa_giro2,
                                        faixagiro3 = hroa1.faixa_giro3,
                                        faixagiro4 = hroa1.faixa_giro4,
                                        faixagiro5 = hroa1.faixa_giro5
                                    }
                                )
                            );
                            // Grouping 1 alarms use the same first slice as the telemetry.
                            listAlarmes.AddRange(
                                alarmesHroa1Telemetria.Find<AlarmesAux>(
                                    getEspecificationsAlarmesHroa1Telemetria()
                                        .And(EspecificacaoAlarmesHroa1Telemetria.DataEntre(filtro.dataInicio, dataFinalHora2.Value)),
                                    x => new AlarmesAux
                                    {
                                        codigo_veiculo = x.codigo_veiculo,
                                        codigo_agrupador = x.agrupamento1,
                                        operacao = x.codigo_operacao,
                                        datahora = x.datahora,
                                        descricaoOperacao = x.Operacao.descricao,
                                        codigo_alarme = x.codigoalarme,
                                        descricao = x.DescricaoAlarmesOperacao.descricao,
                                        permitido = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= filtro.dataInicio && (p.data_fim == null || p.data_fim >= filtro.dataFim)).Select(p => p.permitido).FirstOrDefault(),
                                        peso = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= filtro.dataInicio && (p.data_fim == null || p.data_fim >= filtro.dataFim)).Select(p => p.peso).FirstOrDefault(),
                                        toleranciaquantidade = x.DescricaoAlarmesOperacao.toleranciaquantidade,
                                        quantidade_vezes = x.quantidade,
                                        duracao = x.duracao
                                    }

                                )

                            );

                        }

                        // The final-day slice runs only when the end was split off at midnight.
                        if (dataIniciaHora2.HasValue)
                        {

                            listTelemetria.AddRange(
                                telemetriaHroa1.Find(
                                    getEspecificationsTelemetriaHroa1()
                                        .And(EspecificacaoTelemetriaHroa1.DataEntre(dataIniciaHora2.Value, filtro.dataFim)),
                                    hroa1 => new TelemetriaAux
                                    {
                                        operacao = hroa1.codigo_operacao,
                                        codigo_veiculo = hroa1.codigo_veiculo,
                                        codigo_agrupador = hroa1.agrupamento1,
                                        dataHora = hroa1.datahora,
                                        qtde_freio_pe = hroa1.qtde_freio_pe,
                                        hodometrocalc = hroa1.hodometro,
                                        velocidademaxima = hroa1.vel_maxima,
                                        consumo_parcial = hroa1.consumo_parcial,
                                        tempo_movimento = hroa1.tempo_movimento,
                                        tempo_movimento1 = hroa1.tempo_movimento1,
                                        tempo_movimento2 = hroa1.tempo_movimento2,
                                        tempo_movimento3 = hroa1.tempo_movimento3,
                                        tempo_movimento4 = hroa1.tempo_movimento4,
                                        tempototal = hroa1.tempo_total,
                                        tempofaixaverde = hroa1.tempo_faixaverde,
                                        tempodentrofaixaverde = hroa1.tempo_dentro_faixaverde,
                                        qtde_freio_estacionamento = hroa1.qtde_freio_estacionamento,
                                        velocidade1 = hroa1.faixa_velocidade1,
                                        velocidade2 = hroa1.faixa_velocidade2,
                                        velocidade3 = hroa1.faixa_velocidade3,
                                        velocidade4 = hroa1.faixa_velocidade4,
                                        velocidade5 = hroa1.faixa_velocidade5,
                                        velocidade6 = hroa1.faixa_velocidade6,
                                        faixagiro1 = hroa1.faixa_giro1,
                                        faixagiro2 = hroa1.faixa_giro2,
                                        faixagiro3 = hroa1.faixa_giro3,
                                        faixagiro4 = hroa1.faixa_giro4,
                                        faixagiro5 = hroa1.faixa_giro5
                                    }

                                )
                            );

                            // Final-day alarms are added here and merged with the first slice by
                            // SomarAlarmes.
                            listAlarmes.AddRange(
                                alarmesHroa1Telemetria.Find<AlarmesAux>(
                                    getEspecificationsAlarmesHroa1Telemetria()
                                        .And(EspecificacaoAlarmesHroa1Telemetria.DataEntre(dataIniciaHora2.Value, filtro.dataFim)),
                                    x => new AlarmesAux
                                    {
                                        codigo_veiculo = x.codigo_veiculo,
                                        codigo_agrupador = x.agrupamento1,
                                        operacao = x.codigo_operacao,
                                        datahora = x.datahora,
                                        descricaoOperacao = x.Operacao.descricao,
                                        codigo_alarme = x.codigoalarme,
                                        descricao = x.DescricaoAlarmesOperacao.descricao,
                                        permitido = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= filtro.dataInicio && (p.data_fim == null || p.data_fim >= filtro.dataFim)).Select(p => p.permitido).FirstOrDefault(),
                                        peso = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= filtro.dataInicio && (p.data_fim == null || p.data_fim >= filtro.dataFim)).Select(p => p.peso).FirstOrDefault(),
                                        toleranciaquantidade = x.DescricaoAlarmesOperacao.toleranciaquantidade,
                                        quantidade_vezes = x.quantidade,
                                        duracao = x.duracao
                                    }

                                )

                            );

                        }

                    }


                }

                // Roa1 rows join the grouping 1 keys directly through agrupamento1.
                if (filtroOperacao)
                {
                    listTelemetria.AddRange(
                        telemetriaRoa1.Find<TelemetriaAux>(
                            getEspecificationsTelemetriaRoa1(),
                            x => new TelemetriaAux
                            {
                                operacao = x.codigo_operacao,
                                codigo_veiculo = x.codigo_veiculo,
                                codigo_agrupador = x.agrupamento1,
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
                                faixagiro5 = x.faixa_giro5
                            }
                        )
                    );

                    // Roa1 alarms are keyed the same way, so they add to the same alarm groups.
                    listAlarmes.AddRange(
                        alarmesRoa1Telemetria.Find<AlarmesAux>(
                            getEspecificationsAlarmesRoa1Telemetria(),
                            x => new AlarmesAux
                            {
                                codigo_veiculo = x.codigo_veiculo,
                                codigo_agrupador = x.agrupamento1,
                                operacao = x.codigo_operacao,
                                datahora = x.datahora,
                                descricaoOperacao = x.Operacao.descricao,
                                codigo_alarme = x.codigoalarme,
                                descricao = x.DescricaoAlarmesOperacao.descricao,
                                permitido = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= filtro.dataInicio && (p.data_fim == null || p.data_fim >= filtro.dataFim)).Select(p => p.permitido).FirstOrDefault(),
                                peso = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= filtro.dataInicio && (p.data_fim == null || p.data_fim >= filtro.dataFim)).Select(p => p.peso).FirstOrDefault(),
                                toleranciaquantidade = x.DescricaoAlarmesOperacao.toleranciaquantidade,
                                quantidade_vezes = x.quantidade,
                                duracao = x.duracao
                            }
                        )
                    );
                }





            }
            else if (tipo.Equals(TIPO_AGRUPAMENTO2))
            {
                // Grouping 2 follows grouping 1 exactly, but reads the agrupamento2 column and the
                // Hroa2/Roa2 tables.
                tipoDescricao = "Agrupamento 2";

                // The same agrupamento list as grouping 1 supplies the descriptions, so
                // agrupamento2 values are matched against those codes.
                listAgrupador.AddRange(
                    agrupamento.List(x => new Agrupadores
                    {
                        codigo = x.codigo.ToString(),
                        descricao = x.descricao
                    }).ToList()
                );

                if (filtroVinculacao)
                {
                    // Single query unless a bound was split, as in the other branches.
                    if (!dataFinalHora.HasValue && !dataIniciaHora2.HasValue)
                    {
                        listTelemetria.AddRange(
                            telemetriaHroa2.Find(
                                getEspecificationsTelemetriaHroa2(),
                                hroa2 => new TelemetriaAux
                                {
                                    operacao = hroa2.codigo_operacao,
                                    codigo_veiculo = hroa2.codigo_veiculo,
                                    codigo_agrupador = hroa2.agrupamento2,
                                    dataHora = hroa2.datahora,
                                    qtde_freio_pe = hroa2.qtde_freio_pe,
                                    hodometrocalc = hroa2.hodometro,
                                    velocidademaxima = hroa2.vel_maxima,
                                    consumo_parcial = hroa2.consumo_parcial,
                                    tempo_movimento = hroa2.tempo_movimento,
                                    tempo_movimento1 = hroa2.tempo_movimento1,
                                    tempo_movimento2 = hroa2.tempo_movimento2,
                                    tempo_movimento3 = hroa2.tempo_movimento3,
                                    tempo_movimento4 = hroa2.tempo_movimento4,
                                    tempototal = hroa2.tempo_total,
                                    tempofaixaverde = hroa2.tempo_faixaverde,
                                    tempodentrofaixaverde = hroa2.tempo_dentro_faixaverde,
                                    qtde_freio_estacionamento = hroa2.qtde_freio_estacionamento,
                                    velocidade1 = hroa2.faixa_velocidade1,
                                    velocidade2 = hroa2.faixa_velocidade2,
                                    velocidade3 = hroa2.faixa_velocidade3,
                                    velocidade4 = hroa2.faixa_velocidade4,
                                    velocidade5 = hroa2.faixa_velocidade5,
                                    velocidade6 = hroa2.faixa_velocidade6,
                                    faixagiro1 = hroa2.faixa_giro1,
                                    faixagiro2 = hroa2.faixa_giro2,
                                    faixagiro3 = hroa2.faixa_giro3,
                                    faixagiro4 = hroa2.faixa_giro4,
                                    faixagiro5 = hroa2.faixa_giro5
                                }
                            )
                        );

                        // Grouping 2 alarms are keyed by agrupamento2.
                        listAlarmes.AddRange(alarmesHroa2Telemetria.Find<AlarmesAux>(
                                getEspecificationsAlarmesHroa2Telemetria(),
                                x => new AlarmesAux
                                {
                                    codigo_veiculo = x.codigo_veiculo,
                                    codigo_agrupador = x.agrupamento2,
                                    operacao = x.codigo_operacao,
                                    datahora = x.datahora,
                                    descricaoOperacao = x.Operacao.descricao,
                                    codigo_alarme = x.codigoalarme,
                                    descricao = x.DescricaoAlarmesOperacao.descricao,
                                    permitido = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= filtro.dataInicio && (p.data_fim == null || p.data_fim >= filtro.dataFim)).Select(p => p.permitido).FirstOrDefault(),
                                    peso = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= filtro.dataInicio && (p.data_fim == null || p.data_fim >= filtro.dataFim)).Select(p => p.peso).FirstOrDefault(),
                                    toleranciaquantidade = x.DescricaoAlarmesOperacao.toleranciaquantidade,
                                    quantidade_vezes = x.quantidade,
                                    duracao = x.duracao
                                }

                        )
                        );
                    }
                    else
                    {
                        // First slice, from the start through dataFinalHora2.
                        if (dataFinalHora2.HasValue)
                        {
                            listTelemetria.AddRange(
                                telemetriaHroa2.Find(
                                    getEspecificationsTelemetriaHroa2()
                                        .And(EspecificacaoTelemetriaHroa2.DataEntre(filtro.dataInicio, dataFinalHora2.Value)),
                                    hroa2 => new TelemetriaAux
                                    {
                                        operacao = hroa2.codigo_operacao,
                                        codigo_veiculo = hroa2.codigo_veiculo,
                                        codigo_agrupador = hroa2.agrupamento2,
                                        dataHora = hroa2.datahora,
                                        qtde_freio_pe = hroa2.qtde_freio_pe,
                                        hodometrocalc = hroa2.hodometro,
                                        velocidademaxima = hroa2.vel_maxima,
                                        consumo_parcial = hroa2.consumo_parcial,
                                        tempo_movimento = hroa2.tempo_movimento,
                                        tempo_movimento1 = hroa2.tempo_movimento1,
                                        tempo_movimento2 = hroa2.tempo_movimento2,
                                        tempo_movimento3 = hroa2.tempo_movimento3,
                                        tempo_movimento4 = hroa2.tempo_movimento4,
                                        tempototal = hroa2.tempo_total,
                                        tempofaixaverde = hroa2.tempo_faixaverde,
                                        tempodentrofaixaverde = hroa2.tempo_dentro_faixaverde,
                                        qtde_freio_estacionamento = hroa2.qtde_freio_estacionamento,
                                        velocidade1 = hroa2.faixa_velocidade1,
                                        velocidade2 = hroa2.faixa_velocidade2,
                                        velocidade3 = hroa2.faixa_velocidade3,
                                        velocidade4 = hroa2.faixa_velocidade4,
                                        velocidade5 = hroa2.faixa_velocidade5,
                                        velocidade6 = hroa2.faixa_velocidade6,
                                        faixagiro1 = hroa2.faixa_giro1,
                                        faixagiro2 = hroa2.faixa_giro2,
                                        faixagiro3 = hroa2.faixa_giro3,
                                        faixagiro4 = hroa2.faixa_giro4,
                                        faixagiro5 = hroa2.faixa_giro5
                                    }
                                )
                            );

                            listAlarmes.AddRange(
                                alarmesHroa2Telemetria.Find<AlarmesAux>(
                                    getEspecificationsAlarmesHroa2Telemetria()
                                        .And(EspecificacaoAlarmesHroa2Telemetria.DataEntre(filtro.dataInicio, dataFinalHora2.Value)),
                                    x => new AlarmesAux
                                    {
                                        codigo_veiculo = x.codigo_veiculo,
                                        codigo_agrupador = x.agrupamento2,
                                        operacao = x.codigo_operacao,
                                        datahora = x.datahora,
                                        descricaoOperacao = x.Operacao.descricao,
                                        codigo_alarme = x.codigoalarme,
                                        descricao = x.DescricaoAlarmesOperacao.descricao,
                                        permitido = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= filtro.dataInicio && (p.data_fim == null || p.data_fim >= filtro.dataFim)).Select(p => p.permitido).FirstOrDefault(),
                                        peso = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= filtro.dataInicio && (p.data_fim == null || p.data_fim >= filtro.dataFim)).Select(p => p.peso).FirstOrDefault(),
                                        toleranciaquantidade = x.DescricaoAlarmesOperacao.toleranciaquantidade,
                                        quantidade_vezes = x.quantidade,
                                        duracao = x.duracao
                                    }

                                )

                            );
                        }

                        // Final-day slice, from midnight of the end day to the real end.
                        if (dataIniciaHora2.HasValue)
                        {
                            listTelemetria.AddRange(
                                telemetriaHroa2.Find(
                                    getEspecificationsTelemetriaHroa2()
                                        .And(EspecificacaoTelemetriaHroa2.DataEntre(dataIniciaHora2.Value, filtro.dataFim)),
                                    hroa2 => new TelemetriaAux
                                    {
                                        operacao = hroa2.codigo_operacao,
                                        codigo_veiculo = hroa2.codigo_veiculo,
                                        codigo_agrupador = hroa2.agrupamento2,
                                        dataHora = hroa2.datahora,
                                        qtde_freio_pe = hroa2.qtde_freio_pe,
                                        hodometrocalc = hroa2.hodometro,
                                        velocidademaxima = hroa2.vel_maxima,
                                        consumo_parcial = hroa2.consumo_parcial,
                                        tempo_movimento = hroa2.tempo_movimento,
                                        tempo_movimento1 = hroa2.tempo_movimento1,
                                        tempo_movimento2 = hroa2.tempo_movimento2,
                                        tempo_movimento3 = hroa2.tempo_movimento3,
                                        tempo_movimento4 = hroa2.tempo_movimento4,
                                        tempototal = hroa2.tempo_total,
                                        tempofaixaverde = hroa2.tempo_faixaverde,
                                        tempodentrofaixaverde = hroa2.tempo_dentro_faixaverde,
                                        qtde_freio_estacionamento = hroa2.qtde_freio_estacionamento,
                                        velocidade1 = hroa2.faixa_velocidade1,
                                        velocidade2 = hroa2.faixa_velocidade2,
                                        velocidade3 = hroa2.faixa_velocidade3,
                                        velocidade4 = hroa2.faixa_velocidade4,
                                        velocidade5 = hroa2.faixa_velocidade5,
                                        velocidade6 = hroa2.faixa_velocidade6,
                                        faixagiro1 = hroa2.faixa_giro1,
                                        faixagiro2 = hroa2.faixa_giro2,
                                        faixagiro3 = hroa2.faixa_giro3,
                                        faixagiro4 = hroa2.faixa_giro4,
                                        faixagiro5 = hroa2.faixa_giro5
                                    }
                                )
                            );

                            listAlarmes.AddRange(
                                alarmesHroa2Telemetria.Find<AlarmesAux>(
                                    getEspecificationsAlarmesHroa2Telemetria()
                                        .And(EspecificacaoAlarmesHroa2Telemetria.DataEntre(dataIniciaHora2.Value, filtro.dataFim)),
                                    x => new AlarmesAux
                                    {
                                        codigo_veiculo = x.codigo_veiculo,
                                        codigo_agrupador = x.agrupamento2,
                                        operacao = x.codigo_operacao,
                                        datahora = x.datahora,
                                        descricaoOperacao = x.Operacao.descricao,
                                        codigo_alarme = x.codigoalarme,
                                        descricao = x.DescricaoAlarmesOperacao.descricao,
                                        permitido = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= filtro.dataInicio && (p.data_fim == null || p.data_fim >= filtro.dataFim)).Select(p => p.permitido).FirstOrDefault(),
                                        peso = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= filtro.dataInicio && (p.data_fim == null || p.data_fim >= filtro.dataFim)).Select(p => p.peso).FirstOrDefault(),
                                        toleranciaquantidade = x.DescricaoAlarmesOperacao.toleranciaquantidade,
                                        quantidade_vezes = x.quantidade,
                                        duracao = x.duracao
                                    }

                                )

                            );
                        }
                    }



                }

                // Roa2 rows are keyed by agrupamento2, like the hourly grouping 2 rows.
                if (filtroOperacao)
                {
                    listTelemetria.AddRange(
                        telemetriaRoa2.Find<TelemetriaAux>(
                            getEspecificationsTelemetriaRoa2(),
                        x => new TelemetriaAux
                        {
                            operacao = x.codigo_operacao,
                            codigo_veiculo = x.codigo_veiculo,
                            codigo_agrupador = x.agrupamento2,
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
                            faixagiro5 = x.faixa_giro5
                        }
                        )
                    );

                    listAlarmes.AddRange(
                        alarmesRoa2Telemetria.Find<AlarmesAux>(
                            getEspecificationsAlarmesRoa2Telemetria(),
                            x => new AlarmesAux
                            {
                                codigo_veiculo = x.codigo_veiculo,
                                codigo_agrupador = x.agrupamento2,
                                operacao = x.codigo_operacao,
                                datahora = x.datahora,
                                descricaoOperacao = x.Operacao.descricao,
                                codigo_alarme = x.codigoalarme,
                                descricao = x.DescricaoAlarmesOperacao.descricao,
                                permitido = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= filtro.dataInicio && (p.data_fim == null || p.data_fim >= filtro.dataFim)).Select(p => p.permitido).FirstOrDefault(),
                                peso = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= filtro.dataInicio && (p.data_fim == null || p.data_fim >= filtro.dataFim)).Select(p => p.peso).FirstOrDefault(),
                                toleranciaquantidade = x.DescricaoAlarmesOperacao.toleranciaquantidade,
                                quantidade_vezes = x.quantidade,
                                duracao = x.duracao
                            }
                        )
                    );
                }





            }


            // Collapses the rows into one per operation and key, summing hodometrocalc,
            // tempototal, tempofaixaverde and tempodentrofaixaverde. Example: two rows for
            // operation 3 and key "17" with hodometrocalc 12 and 8 become one row with 20.
            // dataHora and the remaining fields are those of the group's first row. The sort by
            // descricaoagrupador only has an effect for drivers, the only branch that fills it.
            listTelemetria = listTelemetria.GroupBy(x => new { x.operacao, x.codigo_agrupador }).Select(x => SomarTelemetria(x)).OrderBy(x => x.descricaoagrupador).ThenBy(x => x.operacao).ToList();

            // Alarms are summed per key, operation and alarm code, adding quantidade_vezes and
            // duracao. This gives exactly one row per alarm type for each telemetry row scored
            // below.
            listAlarmes = listAlarmes.GroupBy(x => new { x.codigo_agrupador, x.operacao, x.codigo_alarme }).Select(x => SomarAlarmes(x)).ToList();



            // Detailed mode keeps only aggregated rows whose dataHora, taken from the group's
            // first row, lies within [dataInicio, dataFim], boundaries included.
            if (ranking_sintetico.Equals(false))
            {
                listTelemetria = listTelemetria.Where(
                    a => filtro.dataInicio <= a.dataHora
                    && filtro.dataFim >= a.dataHora).ToList();
            }
            else
            {
                // Synthetic mode decides per key rather than per row. The key's first aggregated
                // row in list order must fall inside the range, and then all of that key's rows,
                // across every operation, are kept.
                var motoristasAgrupados = listTelemetria.GroupBy(a => a.codigo_agrupador).Select(b => b.First()).Where(
                    a => filtro.dataInicio <= a.dataHora
                    && filtro.dataFim >= a.dataHora).Select(a => a.codigo_agrupador).ToList();

                // Rows whose key failed the check are removed from the list itself, not from a
                // copy.
                listTelemetria.RemoveAll(a => !motoristasAgrupados.Contains(a.codigo_agrupador));
            }

            // With no rows left there is nothing to rank, and the caller receives null instead of
            // an empty view model.
            if (!listTelemetria.Any())
                return null;

            // These are the distinct operations in ascending order, and each becomes a page. The
            // list is used to resolve codigoPagina and to report the page count. operacao.Value
            // throws if any row lacks an operation.
            var listaOperacoes = listTelemetria.Select(a => a.operacao.Value).Distinct().OrderBy(a => a).ToList();

            //Operação da página atual
            if (codigoPagina != null && codigoPagina.Equals(0))
                codigoPagina = listaOperacoes.First();
            else if (codigoPagina != null && codigoPagina < 0)
                codigoPagina = listaOperacoes.Last();

            // Initially this points to the same list as listaOperacoes. Filtering it creates a new
            // list, so listaOperacoes keeps every operation for paging.
            var listaOperacoes2 = listaOperacoes;
            // On screen, a positive codigoPagina narrows both the rows and the grids to one
            // operation. Export skips this step and renders every operation.
            if (codigoPagina != null && codigoPagina > 0 && !export)
            {
                listTelemetria = listTelemetria.Where(a => a.operacao == codigoPagina).ToList();
                listaOperacoes2 = listaOperacoes2.Where(a => a == codigoPagina).ToList();
            }

            // This is the position of the first rendered operation within all operations. Example:
            // operations [2, 5, 9] with page 5 give indexPagina 1, and ultimaPagina 3. If the
            // requested operation is absent, listaOperacoes2 is empty and the lookup searches for
            // 0.
            var indexPagina = listaOperacoes.IndexOf(listaOperacoes2.FirstOrDefault());
            var ultimaPagina = listaOperacoes.Count;
            var dadosUltimaPagina = false;

            // One ranking entry is built per aggregated telemetry row, so a key active in two
            // operations gets two entries.
            var listRanking = new List<TelemetriaRanking>();

            foreach (var telemetria in listTelemetria)
            {
                var item = new TelemetriaRanking();
                // Rows whose key has no matching entry in listAgrupador are dropped here without
                // error.
                var agrupador = listAgrupador.FirstOrDefault(x => x.codigo == telemetria.codigo_agrupador);
                if (agrupador == null) continue;

                item.descricao = agrupador.descricao;
                item.matricula = agrupador.matriculaMotorista;
                item.hodometro = telemetria.hodometrocalc;
                item.identificador = telemetria.codigo_agrupador;
                // Efficiency is the percentage of tempofaixaverde spent in tempodentrofaixaverde.
                // Example: 1800 of 3600 gives 50. A zero denominator is replaced by 1, so a row
                // with no tempofaixaverde scores its raw tempodentrofaixaverde times 100.
                item.eficiencia = ((decimal)telemetria.tempodentrofaixaverde * 100 / ((telemetria.tempofaixaverde == 0) ? 1 : (int)telemetria.tempofaixaverde));
                item.tempodentrofaixaverde = telemetria.tempodentrofaixaverde;
                // Inconformidades starts at zero and accumulates one discount per alarm type
                // below.
                item.inconformidades = 0;
                item.operacao = (int)telemetria.operacao;
                item.codigoEmpresa = agrupador.codigoEmpresa;

                // Only alarms with the same key and operation as this row count against it.
                foreach (var alarme in listAlarmes.Where(a => a.codigo_agrupador == telemetria.codigo_agrupador && a.operacao == telemetria.operacao).ToList())
                {
                    // First throws if an alarm code has no description, so every alarm code must
                    // exist in listaDescricaoAlarmes.
                    var descricao = listaDescricaoAlarmes.First(a => a.codigo == alarme.codigo_alarme);
                    // The weight record applies only if its validity covers the whole filter
                    // range: it starts on or before dataInicio and is open or ends on or after
                    // dataFim. When none qualifies, the alarm gets permitido 0 and peso 0, which
                    // means zero allowance and zero discount.
                    var pesoVigente = descricao.AlarmesPesoVigentes.FirstOrDefault(a => a.data_vigencia <= filtro.dataInicio && (a.data_fim == null || a.data_fim >= filtro.dataFim));

                    // These are reset first so values projected by the queries never leak into the
                    // score.
                    alarme.permitido = 0;
                    alarme.peso = 0;
                    if (pesoVigente?.permitido != null)
                        alarme.permitido = pesoVigente.permitido;
                    
                    if (pesoVigente?.peso != null)
                        alarme.peso = pesoVigente.peso;


                    // Se a tolerancia do alarme for em tempo apenas a quantidade de vezes comete infração
                    if (descricao.toleranciaquantidade == "T")
                    {
                        // Count-based tolerance: the allowance is permitido percent of tempototal,
                        // converted to a whole count. Example: permitido 2 with tempototal 3600
                        // allows 72 occurrences.
                        alarme.registrado = alarme.quantidade_vezes.ToString();
                        alarme.strPermitido = Convert.ToInt32(alarme.permitido * telemetria.tempototal / 100).ToString();
                        // Only occurrences above the allowance count. Example: 100 occurrences
                        // against 72 allowed give 28, and fewer than 72 occurrences are clamped to
                        // 0 on the next lines.
                        alarme.excedido = alarme.quantidade_vezes - Convert.ToInt32(alarme.permitido * telemetria.tempototal / 100);

                        if (alarme.excedido < 0)
                            alarme.excedido = 0;

                        alarme.strExcedido = alarme.excedido.ToString();
                        if (alarme.peso == null)
                            alarme.peso = 0;

                        // The discount is peso times the excess, divided by tempofaixaverde, as a
                        // percentage. Example: peso 5, excess 28 and tempofaixaverde 3600 give
                        // about 3.89. With no tempofaixaverde, no discount is assigned here.
                        if (telemetria.tempofaixaverde > 0)
                            alarme.descontos = ((decimal)alarme.peso * alarme.excedido / (decimal)telemetria.tempofaixaverde) * 100;



                    }
                    else //Se for outra tolerancia cometerá infração por tempo de duração
                    {
                        // Duration-based tolerance: durations are read as seconds and shown as
                        // text through Util.Horas.
                        alarme.registrado = Dashboard.Dominio.Components.Util.Horas(TimeSpan.FromSeconds(alarme.duracao));
                        // The allowed seconds are permitido percent of tempototal, truncated to an
                        // integer. Example: permitido 10 with tempototal 3600 allows 360 seconds.
                        var tempoPermitido = (int)((int)alarme.permitido * telemetria.tempototal / 100);
                        alarme.strPermitido = Dashboard.Dominio.Components.Util.Horas(TimeSpan.FromSeconds(tempoPermitido));

                        // Example: a duration of 500 against 360 allowed gives 140 excess seconds.
                        // With peso 5 and tempofaixaverde 3600, the discount is about 19.44.
                        alarme.excedido = alarme.duracao - tempoPermitido;
                        if (alarme.excedido < 0)
                            alarme.excedido = 0;

                        alarme.strExcedido = Dashboard.Dominio.Components.Util.Horas(TimeSpan.FromSeconds((int)alarme.excedido));

                        if (alarme.peso == null)
                            alarme.peso = 0;

                        if (telemetria.tempofaixaverde > 0)
                            alarme.descontos = ((decimal)alarme.peso * alarme.excedido / (decimal)telemetria.tempofaixaverde) * 100;


                    }

                    // Negative discounts are clamped so an alarm can never raise a score.
                    if (alarme.descontos < 0)
                        alarme.descontos = 0;

                    // All alarm types of this key and operation add their discounts into one
                    // total.
                    item.inconformidades += alarme.descontos;
                }

                // Score is efficiency minus discounts. Example: 50 − 3.89 gives 46.11 after the
                // rounding on the next line.
                item.pontuacao = (item.eficiencia - item.inconformidades);

                // The "N" format rounds to two decimals with the current culture, and
                // Convert.ToDecimal parses the text back with the same culture. This fixes the
                // score at two decimals for sorting and for the tied-position checks.
                item.pontuacao = Convert.ToDecimal(item.pontuacao.ToString("N"));

                // Scores are clamped at zero.
                if (item.pontuacao < 0)
                    item.pontuacao = 0;

                listRanking.Add(item);
            }

            // The best score comes first, and equal scores are ordered by the larger hodometer.
            // Both rendering paths depend on this order for numbering positions.
            listRanking = listRanking.OrderByDescending(a => a.pontuacao).ThenByDescending(a => a.hodometro).ToList();

            

            if (ranking_sintetico == false)
            {
                // Detailed mode produces one grid and one page model per rendered operation.
                foreach (var operacao in listaOperacoes2)
                {
                    // media sums the scores and qtd_viagens counts the rows, which together give
                    // the average shown in the last row.
                    var media = 0d;
                    var qtd_viagens = 0;

                    var table = new Grid.Grid();
                    table.CssClass = "tablePersonalBorda";
                    table.addAttributes("id", "table-grid");
                    table.addAttributes("width", "100%");

                    // The grid name is the operation code, followed by its description when the
                    // operation exists.
                    var descricaoOperacao = listOperacoes.FirstOrDefault(a => a.codigo == operacao);

                    table.gridName = operacao.ToString();

                    if (descricaoOperacao != null)
                        table.gridName += " " + descricaoOperacao.descricao;

                    // The header layouts differ in column count: drivers and vehicles have 8
                    // columns and groupings have 7. The average row's ColSpan below relies on
                    // these counts.
                    if (tipo.Equals(TIPO_MOTORISTA))
                    {
                        GridRow rowp1 = new GridRow(new List<ICell>()
                    {
                        new GridTd(){InnerHtml= "Posição",Align="center", CssClass = "sort seta-cima"},
                        new GridTd(){InnerHtml= "RFID",Align="center", CssClass = "sort"},
                        new GridTd(){InnerHtml= "Matrícula",Align="center", CssClass = "sort"},
                        new GridTd(){InnerHtml= tipoDescricao,Align="center", CssClass = "sort"},
                        new GridTd(){InnerHtml= "Eficiência",Align="center", CssClass = "sort"},
                        new GridTd(){InnerHtml= "Inconformidades",Align="center", CssClass = "sort"},
                        new GridTd(){InnerHtml= "Pontuação",Align="center", CssClass = "sort"},
                        new GridTd(){InnerHtml= "KM Percorrido",Align="center", CssClass = "sort"},
                    });
                        rowp1.CssClass = "trPersonalBorda1";
                        table.addHeader(rowp1);
                    }
                    else if (tipo.Equals(TIPO_VEICULO))
                    {
                        GridRow rowp1 = new GridRow(new List<ICell>()
                    {
                        new GridTd(){InnerHtml= "Posição",Align="center", CssClass = "sort seta-cima"},
                        new GridTd(){InnerHtml= "Identificador",Align="center", CssClass = "sort"},
                        new GridTd(){InnerHtml= "Placa",Align="center", CssClass = "sort"},
                        new GridTd(){InnerHtml= tipoDescricao,Align="center", CssClass = "sort"},
                        new GridTd(){InnerHtml= "Eficiência",Align="center", CssClass = "sort"},
                        new GridTd(){InnerHtml= "Inconformidades",Align="center", CssClass = "sort"},
                        new GridTd(){InnerHtml= "Pontuação",Align="center", CssClass = "sort"},
                        new GridTd(){InnerHtml= "KM Percorrido",Align="center", CssClass = "sort"},
                    });
                        rowp1.CssClass = "trPersonalBorda1";
                        table.addHeader(rowp1);
                    }
                    else
                    {
                        GridRow rowp1 = new GridRow(new List<ICell>()
                    {
                        new GridTd(){InnerHtml= "Posição",Align="center", CssClass = "sort seta-cima"},
                        new GridTd(){InnerHtml= "Identificador",Align="center", CssClass = "sort"},
                        new GridTd(){InnerHtml= tipoDescricao,Align="center", CssClass = "sort"},
                        new GridTd(){InnerHtml= "Eficiência",Align="center", CssClass = "sort"},
                        new GridTd(){InnerHtml= "Inconformidades",Align="center", CssClass = "sort"},
                        new GridTd(){InnerHtml= "Pontuação",Align="center", CssClass = "sort"},
                        new GridTd(){InnerHtml= "KM Percorrido",Align="center", CssClass = "sort"},
                    });
                        rowp1.CssClass = "trPersonalBorda1";
                        table.addHeader(rowp1);
                    }

                    var tr_color = "";
                    int i = 0;
                    // The previous score starts at 101, above the highest efficiency a row gets
                    // when tempodentrofaixaverde does not exceed tempofaixaverde, so the first row
                    // always opens position 1.
                    var pontuacao = 101m;
                    foreach (var registro in listRanking.Where(a => a.operacao == operacao).ToList())
                    {
                        media += (double)registro.pontuacao;
                        qtd_viagens++;
                        // In points mode positions are dense: a new number only starts when the
                        // score drops. Example: scores 90, 90, 80 get positions 1, 1, 2. Otherwise
                        // rows are numbered 1, 2, 3 in order.
                        if (pontos == true)
                        {
                            if (registro.pontuacao < pontuacao)
                            {
                                i++;
                            }
                        }
                        else
                            i++;

                        IRow row = new GridRow() { CssClass = tr_color + " trPersonalBorda1" };
                        row.AddCell(new GridTd() { InnerHtml = i.ToString(), Align = "center" });
                        // For vehicles, part 0 of the " / " description is the identificador, part
                        // 1 the placa and part 2 the descricao. Other types show the key and the
                        // description directly.
                        row.AddCell(new GridTd() { InnerHtml = tipo.Equals(TIPO_VEICULO) ? registro.descricao.Split('/')[0] : registro.identificador, Align = "center" });
                        if (tipo.Equals(TIPO_VEICULO)) row.AddCell(new GridTd() { InnerHtml = registro.descricao.Split('/')[1], Align = "center" });


                        if (tipo.Equals(TIPO_MOTORISTA)) row.AddCell(new GridTd() { InnerHtml = registro.matricula, Align = "center" });

                        row.AddCell(new GridTd() { InnerHtml = tipo.Equals(TIPO_VEICULO) ? registro.descricao.Split('/')[2] : registro.descricao, Align = "center" });
                        row.AddCell(new GridTd() { InnerHtml = registro.strEficiencia, Align = "center" });
                        row.AddCell(new GridTd() { InnerHtml = registro.strInconformidades, Align = "center" });
                        row.AddCell(new GridTd() { InnerHtml = registro.strPontuacao, Align = "center" });
                        // The hodometer is shown with two decimals in the current culture. A null
                        // hodometer converts to 0.
                        row.AddCell(new GridTd() { InnerHtml = Convert.ToDecimal(registro.hodometro).ToString("N"), Align = "center" });
                        table.addRow(row);

                        // Row classes alternate between the grey class and none.
                        tr_color = string.IsNullOrEmpty(tr_color) ? "trPersonalCinza" : string.Empty;

                        // The score is remembered here so the next row can tell whether it ties
                        // with this one.
                        pontuacao = registro.pontuacao;
                    }

                    // Column ordering is requested only after all data rows are added and before
                    // the average row is appended.
                    if (orderBy != null)
                        table.orderByColumn((int)orderBy, orderType);

                    // The label spans 6 columns for the 8-column layouts and 5 for the 7-column
                    // layout, so together with the 2-column value it fills the row.
                    IRow row_media = new GridRow() { CssClass = tr_color + " trPersonalBorda1" };
                    row_media.AddCell(new GridTd()
                    {
                        InnerHtml = "Media Geral",
                        ColSpan = (tipo.Equals(TIPO_MOTORISTA) || tipo.Equals(TIPO_VEICULO)) ? 6 : 5,
                        Align = "left"
                    });
                    // This is a double division. If no ranking entry matched the operation,
                    // qtd_viagens is 0 and the result is NaN.
                    row_media.AddCell(new GridTd()
                    {
                        InnerHtml = (media / qtd_viagens).ToString("N"),
                        ColSpan = 2,
                        Align = "center"
                    });
                    table.addRow(row_media);

                    // Each page carries viewData with the points flag, the type and the ranking
                    // report kind, for the view to read.
                    IBaseViewModel model = new BaseViewModel(table);
                    model.dados.Add("viewData", new TelemetriaViewData()
                    {
                        pontos = pontos,
                        tipo = tipo,
                        tipo_relatorio = TIPO_RELATORIO_RANKING
                    });

                    model.Title = @"OPERAÇÃO: " + (descricaoOperacao != null ? descricaoOperacao.descricao : "");

                    model.indexPagina = indexPagina;
                    // A page is the last when its position equals the operation count minus one.
                    // The flag of the last page built is reported on the outer view model.
                    model.ultimaPagina = indexPagina == ultimaPagina - 1;
                    dadosUltimaPagina = model.ultimaPagina;
                    listModel.Add(model);

                    // The position advances so that, on export, consecutive grids get consecutive
                    // page numbers.
                    indexPagina++;

                }
            }
            else
            {
                // Synthetic mode merges each key's entries across operations into one row and
                // renders a single grid.
                var teste = new List<TelemetriaRanking>();

                // This is the same list object as listRanking, so the normalization below changes
                // those entries too.
                var listaSintetico = listRanking;

                // Without points, scores are rescaled so the best becomes 100. Example: with a
                // maximum of 80, a score of 60 becomes 75. A maximum of 0 is replaced by 1 to
                // avoid dividing by zero.
                if (pontos == false)
                {
                    var maxPontos = listaSintetico.Max(a => a.pontuacao);
                    if (maxPontos.Equals(0)) maxPontos = 1;
                    var indicePontuacao = 0;
                    foreach (var item in listaSintetico.ToList())
                    {
                        listaSintetico[indicePontuacao].pontuacao = item.pontuacao * 100 / maxPontos;
                        indicePontuacao++;
                    }
                }

                teste.AddRange(listaSintetico);

                var listaIds = new List<string>();
                
                // The loop iterates a snapshot while editing teste: each key's entries are removed
                // and the first one is re-added with merged values. listaIds skips the other
                // entries of an already merged key.
                foreach (var registro in teste.ToList())
                {
                    // The merge key joins identificador and codigoEmpresa, so the same
                    // identificador under two companies stays separate.
                    if (listaIds.Contains(registro.identificador + registro.codigoEmpresa)) continue;
                    listaIds.Add(registro.identificador + registro.codigoEmpresa);

                    var soma_tempo_dentro_faixa_verde = 0m; //pontuacao * totempodentrofaixaverde
                    var somahodometro = 0m;
                    var somatotempodentrofaixaverde = 0m;
                    var mediaponderadapontuacao = 0m;
                    // Within a key, each score is weighted by its tempodentrofaixaverde. Example:
                    // 80 with 1000 and 60 with 3000 give (80000 + 180000) / 4000 = 65.
                    foreach (var registroAux in teste.Where(a => a.identificador == registro.identificador && a.codigoEmpresa == registro.codigoEmpresa).ToList())
                    {
                        somatotempodentrofaixaverde += (decimal)registroAux.tempodentrofaixaverde;

                        mediaponderadapontuacao = registroAux.pontuacao;
                        if (mediaponderadapontuacao < 0) mediaponderadapontuacao = 0;

                        // Hodometers are summed across operations, and .Value requires every entry
                        // to have one.
                        somahodometro += registroAux.hodometro.Value;

                        soma_tempo_dentro_faixa_verde += ((decimal)registroAux.tempodentrofaixaverde * mediaponderadapontuacao);



                        // The current registro is removed as well, and it is added back after the
                        // loop.
                        teste.Remove(registroAux);
                    }

                    registro.hodometro = somahodometro;
                    // When the total tempodentrofaixaverde is zero, the entry keeps its own score,
                    // since no weighted average can be formed.
                    if (somatotempodentrofaixaverde > 0)
                        registro.pontuacao = soma_tempo_dentro_faixa_verde / somatotempodentrofaixaverde;
                    // Rounds to two decimals through the culture format, as in the detailed
                    // scores.
                    registro.pontuacao = Convert.ToDecimal(registro.pontuacao.ToString("N"));


                    teste.Add(registro);
                }
                // The merged rows are re-sorted by score, then by hodometer, and the dense
                // position numbering below depends on this order.
                teste = teste.OrderByDescending(a => a.pontuacao).ThenByDescending(a => a.hodometro).ToList();

                var table = new Grid.Grid();
                table.CssClass = "tablePersonalBorda";
                table.addAttributes("id", "table-grid");
                table.addAttributes("width", "100%");

                // The single grid is named for the synthetic view instead of an operation.
                var descricao = "Sintético";

                table.gridName = descricao;


                // The synthetic headers drop the efficiency and discount columns, leaving 6
                // columns for drivers and vehicles and 5 for groupings.
                if (tipo.Equals(TIPO_MOTORISTA))
                {
                    GridRow rowp1 = new GridRow(new List<ICell>()
                    {
                        new GridTd(){InnerHtml= "Posição",Align="center", CssClass = "sort seta-cima"},
                        new GridTd(){InnerHtml= "RFID",Align="center", CssClass = "sort"},
                        new GridTd(){InnerHtml= "Matrícula",Align="center", CssClass = "sort"},
                        new GridTd(){InnerHtml= tipoDescricao,Align="center", CssClass = "sort"},

                        new GridTd(){InnerHtml= "Pontuação",Align="center", CssClass = "sort"},
                        new GridTd(){InnerHtml= "KM Percorrido",Align="center", CssClass = "sort"},
                    });

                    rowp1.CssClass = "trPersonalBorda1";
                    table.addHeader(rowp1);
                }
                else if (tipo.Equals(TIPO_VEICULO))
                {
                    GridRow rowp1 = new GridRow(new List<ICell>()
                    {
                        new GridTd(){InnerHtml= "Posição",Align="center", CssClass = "sort seta-cima"},
                        new GridTd(){InnerHtml= "Identificador",Align="center", CssClass = "sort"},
                        new GridTd(){InnerHtml= "Placa",Align="center", CssClass = "sort"},
                        new GridTd(){InnerHtml= tipoDescricao,Align="center", CssClass = "sort"},

                        new GridTd(){InnerHtml= "Pontuação",Align="center", CssClass = "sort"},
                        new GridTd(){InnerHtml= "KM Percorrido",Align="center", CssClass = "sort"},
                    });
                    rowp1.CssClass = "trPersonalBorda1";
                    table.addHeader(rowp1);
                }
                else
                {
                    GridRow rowp1 = new GridRow(new List<ICell>()
                    {
                        new GridTd(){InnerHtml= "Posição",Align="center", CssClass = "sort seta-cima"},
                        new GridTd(){InnerHtml= "Identificador",Align="center", CssClass = "sort"},
                        new GridTd(){InnerHtml= tipoDescricao,Align="center", CssClass = "sort"},

                        new GridTd(){InnerHtml= "Pontuação",Align="center", CssClass = "sort"},
                        new GridTd(){InnerHtml= "Hodômetro",Align="center", CssClass = "sort"},
                    });
                    rowp1.CssClass = "trPersonalBorda1";
                    table.addHeader(rowp1);
                }

                var tr_color = "";
                int j = 0;
                // The position numbering works the same way as in the detailed grids: dense when
                // pontos is set, sequential otherwise.
                var pontuacao = 101m;
                foreach (var registro in teste)
                {
                    if (pontos == true)
                    {
                        if (registro.pontuacao < pontuacao)
                        {
                            j++;
                        }
                    }
                    else
                        j++;

                    IRow row = new GridRow() { CssClass = tr_color + " trPersonalBorda1" };
                    row.AddCell(new GridTd() { InnerHtml = j.ToString(), Align = "center" });
                    // Vehicle rows split the " / " description into identificador, placa and
                    // descricao, as in the detailed grid.
                    row.AddCell(new GridTd() { InnerHtml = tipo.Equals(TIPO_VEICULO) ? registro.descricao.Split('/')[0] : registro.identificador, Align = "center" });
                    if (tipo.Equals(TIPO_VEICULO)) row.AddCell(new GridTd() { InnerHtml = registro.descricao.Split('/')[1], Align = "center" });


                    if (tipo.Equals(TIPO_MOTORISTA)) row.AddCell(new GridTd() { InnerHtml = registro.matricula, Align = "center" });

                    row.AddCell(new GridTd() { InnerHtml = tipo.Equals(TIPO_VEICULO) ? registro.descricao.Split('/')[2] : registro.descricao, Align = "center" });

                    row.AddCell(new GridTd() { InnerHtml = registro.strPontuacao, Align = "center" });
                    row.AddCell(new GridTd() { InnerHtml = Convert.ToDecimal(registro.hodometro).ToString("N"), Align = "center" });
                    table.addRow(row);

                    tr_color = string.IsNullOrEmpty(tr_color) ? "trPersonalCinza" : string.Empty;

                    pontuacao = registro.pontuacao;
                }

                // Ordering is requested after the rows are added. The synthetic grid has no
                // average row.
                if (orderBy != null)
                    table.orderByColumn((int)orderBy, orderType);


                IBaseViewModel model = new BaseViewModel(table);
                model.dados.Add("viewData", new TelemetriaViewData()
                {
                    tipo = tipo,
                    pontos = pontos,
                    tipo_relatorio = TIPO_RELATORIO_RANKING
                });

                // The page is labeled as covering every operation.
                model.dados.Add("descricaooperacao", "Todas");


                model.Title = @"OPERAÇÃO: Todas";

                model.indexPagina = indexPagina;
                // indexPagina still holds the value computed for the operation filter, so the
                // last-page flag is derived from it and the operation count.
                model.ultimaPagina = indexPagina == ultimaPagina - 1;
                dadosUltimaPagina = model.ultimaPagina;
                listModel.Add(model);

                indexPagina++;

                // The operation list is emptied, so the outer model reports no operations for
                // synthetic mode.
                listaOperacoes = new List<int>();
            }

            // All page models are wrapped into one paged model. Its title depends on pontos, and
            // its operation list feeds page navigation.
            IBaseViewModel viewModel = new PagesBaseViewModel(listModel);
            viewModel.dados.Add("Titulo", pontos ? "Relatório de Pontos" : "Telemetria Por Hora - Ranking");
            viewModel.dados.Add("operacoes", listaOperacoes.Select(a => a.ToString()).ToList());
            viewModel.ultimaPagina = dadosUltimaPagina;

            // When page is set, it overrides the page index that the view starts on.
            if (page != null)
                viewModel.indexPagina = (int)page;

            return viewModel;
        }

        /// <summary>
        /// Folds a group into its first row by adding hodometrocalc, tempototal, tempofaixaverde
        /// and tempodentrofaixaverde. The first row is modified in place and returned, and its
        /// other fields stay as they were. GroupBy never yields an empty group, so First does not
        /// throw here.
        /// </summary>
        private static TelemetriaAux SomarTelemetria(IEnumerable<TelemetriaAux> grupo)
        {
            var primeiro = grupo.First();
            foreach (var t in grupo.Skip(1))
            {
                primeiro.hodometrocalc += t.hodometrocalc;
                primeiro.tempototal += t.tempototal;
                primeiro.tempofaixaverde += t.tempofaixaverde;
                primeiro.tempodentrofaixaverde += t.tempodentrofaixaverde;
            }
            return primeiro;
        }

        /// <summary>
        /// Folds an alarm group into its first row by adding quantidade_vezes and duracao. The
        /// first row is modified in place and returned, so the summed count and duration are the
        /// values checked against the allowance during scoring.
        /// </summary>
        private static AlarmesAux SomarAlarmes(IEnumerable<AlarmesAux> grupo)
        {
            var primeiro = grupo.First();
            foreach (var a in grupo.Skip(1))
            {
                primeiro.quantidade_vezes += a.quantidade_vezes;
                primeiro.duracao += a.duracao;
            }
            return primeiro;
        }
    }
}
