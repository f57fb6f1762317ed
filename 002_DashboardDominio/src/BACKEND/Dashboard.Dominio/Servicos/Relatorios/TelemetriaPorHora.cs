/*
 * Produces telemetry report rows for one client and date range. SQL queries over simplified
 * telemetry views, joined to client, operation, speed, grouping and equipment tables, return
 * aggregated TelemetriaAux rows. ListarAgrupamentoOperacao and
 * ListarAgrupamentoOperacaoConsolidado regroup those rows in memory, sort them, hand the count to
 * RetornarPagina and then attach alarm summaries from ListarAlarmes. The "checkvalue" search field
 * chooses between matching one alarm summary to one row and copying each summary onto every row of
 * its operation and grouper. Every Add… helper builds an InformacaoAlarmeView from a dynamic alarm
 * and uses codigo_alarme to choose where it lands, while SearchParameters travels by ref through
 * each paging call.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity.SqlServer;
using System.Linq;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using ExcelLibrary.SpreadSheet;
using MySql.Data.MySqlClient;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    /// <summary>
    /// Extends Services, from which RetornarPagina is called through base. The listing methods also
    /// call ListarOperacao, ListarFaixaVelocidade, ListarAlarmes, tratarFiltros, ExecutarDataSet
    /// and Mapper without qualification.
    /// </summary>
    public class TelemetriaPorHora : Services
    {
        /// <summary>
        /// Fetches per-row telemetry through ListarTempoVelocidade and collapses it in memory into
        /// one TelemetriaAux per operation, vehicle and grouper, then attaches alarm summaries.
        /// With checkvalue "1", each summary is matched to the single row with its vehicle, grouper
        /// and operation. Otherwise, summaries are built per grouper and operation and copied onto
        /// every vehicle row that shares them. The returned list holds every grouped row, and
        /// paging information is only written into parametros.
        /// </summary>
        public IEnumerable<TelemetriaAux> ListarAgrupamentoOperacao(SearchParameters parametros, string codigocliente, DateTime? dataInicio, DateTime? dataFim, int codigoModelo)
        {
            // Only the exact string "1" selects the per-vehicle alarm path. Null, "", "0" or any
            // other value falls through to the else branches at both decision points below, so the
            // grouping step and the alarm step take the same side.
            var check = parametros.retornarcampovalor("checkvalue");
            var listaRetorno = new List<TelemetriaAux>();

            // A null operation list ends the method with an empty list before any query runs, so
            // neither RetornarPagina nor ListarAlarmes is reached. An empty but non-null list does
            // not stop it.
            var listaOperacoes = ListarOperacao(codigocliente, parametros.conta);
            if (listaOperacoes == null)
            {
                return listaRetorno;
            } 

            var listaVelocidades = ListarFaixaVelocidade(codigocliente, parametros.conta);            

            // Passes an empty codigoAgrupador, which fails the IsNullOrEmpty guard, so no grouper
            // filter is added. It also passes eliminarOperacoes 4, which is not 1, so rows without
            // a matching operation are kept alongside the rest.
            var dadosTelemetria = ListarTempoVelocidade(parametros, codigocliente, dataInicio, dataFim, "", codigoModelo, 4);

            if (check != null && check == "1")
            {
                // Each group becomes one row. Counters and times are summed, dataHora gives the
                // earliest and latest dates, velocidademaxima takes its maximum, and descriptions
                // come from the group's first row. LINQ Sum over int? skips nulls and yields 0 for
                // an all-null group, while Max yields null in that case, so tempototal values of
                // 30 and null sum to 30. tempoprimeirogomo and tempoultimogomo copy tempototal
                // from the first and last rows, which follow query order because GroupBy keeps
                // source order.
                listaRetorno = (from info in dadosTelemetria
                                group info by new { info.operacao, info.codigo_veiculo, info.codigo_agrupador } into x
                                select new TelemetriaAux
                                             {
                                                 // operacao is part of the grouping key, so the first
                                                 // row's value always equals x.Key.operacao.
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
                                             }).ToList();


                // Sorts by the grouper code as a string with the default comparer, so "10" comes
                // before "9". It then sorts by operation, with null operations ahead of any
                // number.
                listaRetorno = listaRetorno.OrderBy(p => p.codigo_agrupador).ThenBy(p => p.operacao).ToList();
            }
            else
            {
                // Uses the same key and the same aggregates as the branch above; only the final
                // ordering and the way alarms are attached differ.
                listaRetorno = (from info in dadosTelemetria
                                group info by new { info.operacao, info.codigo_veiculo, info.codigo_agrupador } into x
                                select new TelemetriaAux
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
                                }).ToList();


                // The extra descricaoveiculo key orders the vehicle rows inside each grouper and
                // operation. This matches the per-vehicle order the alarm loop below uses when it
                // copies summaries.
                listaRetorno = listaRetorno.OrderBy(p => p.codigo_agrupador).ThenBy(p => p.operacao).ThenBy(p => p.descricaoveiculo).ToList();
            }

            // Reports the number of grouped rows, not query rows, to the base paging logic.
            // ListarTempoVelocidade has already called the SQL-string overload with the same
            // parametros, so this count call comes second. Because parametros is passed by ref,
            // whatever it holds after this call is what ListarAlarmes receives next.
            base.RetornarPagina(ref parametros, listaRetorno.Count());

            // Forwards false and codigoModelo unchanged. Dados is cast directly, so a non-null
            // Dados that is not a List<Alarme> throws InvalidCastException here.
            var listaAlarmes = ListarAlarmes(parametros, codigocliente, dataInicio, dataFim, false, codigoModelo);
            // ToViewList turns the alarms into view objects that carry the keys and counters
            // grouped below: vehicle, grouper, alarm code, operation, occurrences, duration,
            // weight and tolerance.
            var viewAlarmes = ((List<Alarme>)listaAlarmes.Dados).ToViewList();

            // Tests checkvalue exactly as the grouping step did, so the alarm keys line up with
            // the row keys chosen above.
            if (check != null && check == "1")
            {
                // Groups alarms on the three telemetry keys plus codigo_alarme, so each summary
                // covers one alarm type for one vehicle, grouper and operation. Occurrences and
                // durations are summed, and permitido and peso take the highest value in the
                // group. toleranciaduracao is not assigned here, so it stays null and is what the
                // helper passes on as tempo_estouro.
                var listaAlarmesAux = (from info in viewAlarmes
                        group info by new { info.codigo_veiculo, info.codigo_agrupador, info.codigo_alarme, info.operacao } into x
                        select new AlarmesAux
                                   {
                                       // The description and toleranciaquantidade come from the
                                       // first alarm in each group; later alarms in the group are
                                       // not consulted for them.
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


                // The telemetry rows are unique per operation, grouper and vehicle, so the lookup
                // finds at most one row. An alarm summary with no telemetry row for its key is
                // dropped. A row whose operacao is null never matches, because the lifted
                // comparison with an int is false.
                foreach (var alarme in listaAlarmesAux)
                {
                    // FirstOrDefault yields null when nothing matches, and the following check
                    // skips that case.
                    var view = listaRetorno.Where(v => v.operacao == alarme.operacao && v.codigo_agrupador == alarme.codigo_agrupador && v.codigo_veiculo == alarme.codigo_veiculo).FirstOrDefault(); 
                       
                    // TelemetriaAux is a class, so the helper writes straight into the element
                    // that listaRetorno holds.
                    if (view != null)
                        AddInformacoesAlarmesPorVeiculoConsolidado(alarme, ref view);
                }
            }
            else
            {
                // The vehicle is left out of the key, so one summary covers every vehicle of a
                // grouper and operation. The anonymous type declares toleranciaduracao explicitly
                // as a null int?, because the helper reads every member dynamically and a missing
                // member would raise a runtime binder exception.
                var listaAlarmesAux = (from info in viewAlarmes
                                       group info by new { info.codigo_agrupador, info.codigo_alarme, info.operacao } into x
                                       select new
                                       {
                                           // descricao is projected from the first alarm of the
                                           // group under its own name.
                                           x.First().descricao,
                                           operacao = x.Key.operacao,
                                           toleranciaduracao = (int?)null,
                                           descricaoOperacao = x.First().descricaoOperacao,
                                           codigo_agrupador = x.Key.codigo_agrupador,
                                           codigo_alarme = x.Key.codigo_alarme,
                                           quantidade_vezes = x.Sum(g => g.quantidade_vezes),
                                           permitido = x.Max(g => g.permitido),
                                           peso = x.Max(g => g.peso),
                                           duracao = x.Sum(g => g.duracao),
                                           toleranciaquantidade = x.First().toleranciaquantidade
                                       }).ToList();


                // Every vehicle row of the matched operation and grouper receives the same
                // group-level figures. For example, if alarm 5 occurs 4 times for one vehicle and
                // 3 times for another in the same grouper and operation, both rows show
                // quantidade_vezes 7.
                foreach (var alarme in listaAlarmesAux)
                {
                    // ToList builds a new list that holds the same TelemetriaAux references, so
                    // changes made through it show up in listaRetorno. Its descricaoveiculo
                    // ordering does not reorder listaRetorno. When nothing matches, the helper
                    // receives an empty list and writes nothing.
                    var view = listaRetorno.Where(v => v.operacao == alarme.operacao && v.codigo_agrupador == alarme.codigo_agrupador).OrderBy(p => p.descricaoveiculo).ToList();

                    AddInformacoesAlarmesOperacaoConsolidado(alarme, ref view);
                }
            }

            // The list comes back whole; RetornarPagina only received its count.
            return listaRetorno;
        }

        /// <summary>
        /// Follows the same pipeline as ListarAgrupamentoOperacao, but it is fed by
        /// ListarTelemetriaPorOperacaoConsolidado and groups by operation and grouper only. As a
        /// result, vehicles are merged into one row per pair.
        /// </summary>
        public IEnumerable<TelemetriaAux> ListarAgrupamentoOperacaoConsolidado(SearchParameters parametros, string codigocliente, DateTime? dataInicio, DateTime? dataFim, int codigoModelo)
        {
            // Applies the same rule as the per-vehicle method: only the exact string "1" selects
            // the first branch at both decision points.
            var check = parametros.retornarcampovalor("checkvalue");
            // A null operation list does not end this method early, so the queries and the alarm
            // lookup run regardless.
            var listaOperacoes = ListarOperacao(codigocliente, parametros.conta);
            var listaVelocidades = ListarFaixaVelocidade(codigocliente, parametros.conta);
            var listaRetorno = new List<TelemetriaAux>();
            
            // Rows from the aggregated query over the simplified report view feed both groupings
            // below.
            var dadosTelemetria = ListarTelemetriaPorOperacaoConsolidado(parametros, codigocliente, dataInicio, dataFim, codigoModelo);

            if (check != null && check == "1")
            {
                // With vehicles merged, codigo_veiculo and descricaoveiculo come from whichever
                // row is first in the group, so they name one vehicle among several.
                listaRetorno = (from info in dadosTelemetria
                                group info by new { info.operacao, info.codigo_agrupador } into x
                                select new TelemetriaAux
                                {
                                    operacao = x.First().operacao,
                                    codigo_agrupador = x.Key.codigo_agrupador,
                                    datainicio = x.Min(g => g.dataHora),
                                    datafinal = x.Max(g => g.dataHora),
                                    qtde_freio_pe = x.Sum(g => g.qtde_freio_pe),
                                    hodometrocalc = x.Sum(g => g.hodometrocalc),
                                    codigo_veiculo = x.First().codigo_veiculo,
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
                                }).ToList();

                // Sorts by the grouper code as a string, then by operation with nulls first, as in
                // the per-vehicle method.
                listaRetorno = listaRetorno.OrderBy(p => p.codigo_agrupador).ThenBy(p => p.operacao).ToList();
            }
            else
            {
                // Differs from the branch above only in leaving codigo_veiculo unset, so these
                // rows carry a null vehicle code.
                listaRetorno = (from info in dadosTelemetria
                                group info by new { info.operacao, info.codigo_agrupador } into x
                                select new TelemetriaAux
                                {
                                    operacao = x.First().operacao,                                    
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
                                    faixagiro5 = x.Sum(g => g.faixagiro5),
                                }).ToList();


                // descricaoveiculo here is the first row's description, so the third sort key
                // orders by one representative vehicle per row.
                listaRetorno = listaRetorno.OrderBy(p => p.codigo_agrupador).ThenBy(p => p.operacao).ThenBy(p => p.descricaoveiculo).ToList();
            }

            // Counts the merged rows for paging, after ListarTelemetriaPorOperacaoConsolidado has
            // already passed its SQL to the other RetornarPagina overload with the same
            // parametros.
            base.RetornarPagina(ref parametros, listaRetorno.Count());

            // As in the per-vehicle method, Dados must be a List<Alarme> for the direct cast to
            // succeed.
            var listaAlarmes = ListarAlarmes(parametros, codigocliente, dataInicio, dataFim, false, codigoModelo);
            var viewAlarmes = ((List<Alarme>)listaAlarmes.Dados).ToViewList();
            if (check != null && check == "1")
            {
                // Groups alarms by grouper, alarm and operation, which matches the telemetry key.
                // codigo_veiculo is left at 0 and toleranciaduracao at null, and neither of them
                // affects which row is chosen.
                var listaAlarmesAux = (from info in viewAlarmes
                                       group info by new { info.codigo_agrupador,  info.codigo_alarme, info.operacao } into x
                                       select new AlarmesAux
                                       {
                                           descricao = x.First().descricao,
                                           operacao = x.Key.operacao,
                                           descricaoOperacao = x.First().descricaoOperacao,
                                           codigo_agrupador = x.Key.codigo_agrupador,
                                           codigo_alarme = x.Key.codigo_alarme,
                                           quantidade_vezes = x.Sum(g => g.quantidade_vezes),
                                           permitido = x.Max(g => g.permitido),
                                           peso = x.Max(g => g.peso),
                                           duracao = x.Sum(g => g.duracao),
                                           toleranciaquantidade = x.First().toleranciaquantidade
                                       }).ToList();


                foreach (var alarme in listaAlarmesAux)
                {
                    // Rows are unique per operation and grouper, so at most one row matches. A
                    // summary with no row is dropped, and a row with a null operacao never
                    // matches.
                    var view = listaRetorno.Where(v => v.operacao == alarme.operacao && v.codigo_agrupador == alarme.codigo_agrupador).FirstOrDefault();

                    // This helper fills only the alarm slots and leaves the row's codigo_veiculo_*
                    // fields untouched.
                    if (view != null)
                        AddInformacoesAlarmesPorOperacaoConsolidado(alarme, ref view);
                }
            }
            else
            {
                // Operation is left out of the key and replaced by the constant 0. Each summary
                // therefore spans all operations of a grouper for one alarm type, and the lookup
                // below only finds rows whose operacao is 0.
                var listaAlarmesAux = (from info in viewAlarmes
                                       group info by new {  info.codigo_agrupador, info.codigo_alarme } into x
                                       select new
                                       {
                                           // descricaoOperacao is taken from the first alarm in
                                           // the group, so with operations merged it names just
                                           // one of them.
                                           x.First().descricao,
                                           operacao = 0,
                                           toleranciaduracao = (int?)null,
                                           descricaoOperacao = x.First().descricaoOperacao,
                                           codigo_agrupador = x.Key.codigo_agrupador,
                                           codigo_alarme = x.Key.codigo_alarme,
                                           quantidade_vezes = x.Sum(g => g.quantidade_vezes),
                                           permitido = x.Max(g => g.permitido),
                                           peso = x.Max(g => g.peso),
                                           duracao = x.Sum(g => g.duracao),
                                           toleranciaquantidade = x.First().toleranciaquantidade
                                       }).ToList();


                foreach (var alarme in listaAlarmesAux)
                {
                    // Rows are unique per operation and grouper, so this list holds at most the
                    // single operation-0 row of the summary's grouper.
                    var view = listaRetorno.Where(v => v.operacao == alarme.operacao && v.codigo_agrupador == alarme.codigo_agrupador).OrderBy(p => p.descricaoveiculo).ToList();

                    AddInformacoesAlarmesOperacaoConsolidado(alarme, ref view);
                }
            }
            return listaRetorno;
        }

        /// <summary>
        /// Builds and runs an aggregated SQL statement over the simplified report view for one
        /// client and date range. Operation-specific totals use SUM(IF(m.operacao = n, column, 0)).
        /// A row with operacao 2 therefore adds its velocidade1 only to velocidade1manobra and not
        /// to any other suffixed column, while the unsuffixed faixagiro sums take every row.
        /// tratarFiltros and paging finish the statement before ExecutarDataSet runs it and Mapper
        /// converts the DataSet.
        /// </summary>
        public List<TelemetriaAux> ListarTelemetriaPorOperacaoConsolidado(SearchParameters parametros, string codigocliente, DateTime? dataInicio, DateTime? dataFim, int codigoModelo)
        {
            // GetValueOrDefault turns a null date into DateTime.MinValue. The bounds run from
            // 00:00 of the first day to 23:59 of the last day, and BETWEEN includes both ends.
            var ini = dataInicio.GetValueOrDefault().ToString("yyyy-MM-dd") + " 00:00";
            // If only dataFim is null, the end bound falls on DateTime.MinValue's day, which lies
            // before any real start bound, so BETWEEN selects no rows.
            var fim = dataFim.GetValueOrDefault().ToString("yyyy-MM-dd") + " 23:59";

            // The client filter reads the "codigoCliente" search field, escaped with
            // MySqlHelper.EscapeString and set to an empty string when missing, rather than the
            // codigocliente argument. The argument goes only to ExecutarDataSet. The INNER JOIN on
            // posicao keeps only view rows that have a position for the same equipment at exactly
            // the same dataHora. dataHora, datainicio, qtde_freio_pe and hodometrocalc take the
            // smallest value in each SQL group, not a sum.
            var sql = "SELECT                                                                " +
                      "	 c.codigo as codigo_cliente,                                          " +
                      "	 c.descricao as descricaocliente,                                     " +                     

                      //Consumo Parcial
                      "	 SUM(m.consumo_parcial) AS consumo_parcial,                           " +
                      "	 MIN(m.dataHora) AS dataHora,                                         " +                      
                    
                      "	 MIN(m.datainicio) as datainicio,                                     " +
                      "	 MIN(m.qtde_freio_pe) as qtde_freio_pe,                               " +
                      "	 MIN(m.hodometrocalc) as hodometrocalc,                               " +

                      //Faixa Giro + Faixa Rpm
                      "    SUM(IF(m.operacao = 0, m.faixagiro1, 0)) as faixagiro1fora,          " +
                      "    SUM(IF(m.operacao = 0, m.faixagiro2, 0)) as faixagiro2fora,          " +
                      "    SUM(IF(m.operacao = 0, m.faixagiro3, 0)) as faixagiro3fora,          " +
                      "    SUM(IF(m.operacao = 0, m.faixagiro4, 0)) as faixagiro4fora,          " +
                      "    SUM(IF(m.operacao = 0, m.faixagiro5, 0)) as faixagiro5fora,          " +

                      "    SUM(IF(m.operacao = 1, m.faixagiro1, 0)) as faixagiro1dentro,        " +
                      "    SUM(IF(m.operacao = 1, m.faixagiro2, 0)) as faixagiro2dentro,        " +
                      "    SUM(IF(m.operacao = 1, m.faixagiro3, 0)) as faixagiro3dentro,        " +
                      "    SUM(IF(m.operacao = 1, m.faixagiro4, 0)) as faixagiro4dentro,        " +
                      "    SUM(IF(m.operacao = 1, m.faixagiro5, 0)) as faixagiro5dentro,        " +

                      "    SUM(IF(m.operacao = 2, m.faixagiro1, 0)) as faixagiro1manobra,       " +
                      "    SUM(IF(m.operacao = 2, m.faixagiro2, 0)) as faixagiro2manobra,       " +
                      "    SUM(IF(m.operacao = 2, m.faixagiro3, 0)) as faixagiro3manobra,       " +
                      "    SUM(IF(m.operacao = 2, m.faixagiro4, 0)) as faixagiro4manobra,       " +
                      "    SUM(IF(m.operacao = 2, m.faixagiro5, 0)) as faixagiro5manobra,       " +

                      "    SUM(IF(m.operacao = 3, m.faixagiro1, 0)) as faixagiro1externa,       " +
                      "    SUM(IF(m.operacao = 3, m.faixagiro2, 0)) as faixagiro2externa,       " +
                      "    SUM(IF(m.operacao = 3, m.faixagiro3, 0)) as faixagiro3externa,       " +
                      "    SUM(IF(m.operacao = 3, m.faixagiro4, 0)) as faixagiro4externa,       " +
                      "    SUM(IF(m.operacao = 3, m.faixagiro5, 0)) as faixagiro5externa,       " +

                      "    SUM(m.faixagiro1) as faixagiro1,                                     " +
                      "    SUM(m.faixagiro2) as faixagiro2,                                     " +
                      "    SUM(m.faixagiro3) as faixagiro3,                                     " +
                      "    SUM(m.faixagiro4) as faixagiro4,                                     " +
                      "    SUM(m.faixagiro5) as faixagiro5,                                     " +
                    
                      //Tempo Faixa Verde                                                                                                                                                                                                      
                      "	 SUM(m.tempofaixaverde) as tempofaixaverde,                           " +
                      "	 SUM(m.tempo_faixa_verde) as tempodentrofaixaverde,                   " +

                      /* INICIO VELOCIDADES */
                      //Velocidades Fora
                      "	 SUM(IF(m.operacao = 0, m.velocidade1, 0)) as velocidade1fora,        " +
                      "	 SUM(IF(m.operacao = 0, m.velocidade2, 0)) as velocidade2fora,        " +
                      "	 SUM(IF(m.operacao = 0, m.velocidade3, 0)) as velocidade3fora,        " +
                      "	 SUM(IF(m.operacao = 0, m.velocidade4, 0)) as velocidade4fora,        " +
                      "	 SUM(IF(m.operacao = 0, m.velocidade5, 0)) as velocidade5fora,        " +
                      "	 SUM(IF(m.operacao = 0, m.velocidade6, 0)) as velocidade6fora,        " +
                      //Velocidades Dentro
                      "	 SUM(IF(m.operacao = 1, m.velocidade1, 0)) as velocidade1dentro,      " +
                      "	 SUM(IF(m.operacao = 1, m.velocidade2, 0)) as velocidade2dentro,      " +
                      "	 SUM(IF(m.operacao = 1, m.velocidade3, 0)) as velocidade3dentro,      " +
                      "	 SUM(IF(m.operacao = 1, m.velocidade4, 0)) as velocidade4dentro,      " +
                      "	 SUM(IF(m.operacao = 1, m.velocidade5, 0)) as velocidade5dentro,      " +
                      "	 SUM(IF(m.operacao = 1, m.velocidade6, 0)) as velocidade6dentro,      " +
                      //Velocidades Manobra
                      "	 SUM(IF(m.operacao = 2, m.velocidade1, 0)) as velocidade1manobra,     " +
                      "	 SUM(IF(m.operacao = 2, m.velocidade2, 0)) as velocidade2manobra,     " +
                      "	 SUM(IF(m.operacao = 2, m.velocidade3, 0)) as velocidade3manobra,     " +
                      "	 SUM(IF(m.operacao = 2, m.velocidade4, 0)) as velocidade4manobra,     " +
                      "	 SUM(IF(m.operacao = 2, m.velocidade5, 0)) as velocidade5manobra,     " +
                      "	 SUM(IF(m.operacao = 2, m.velocidade6, 0)) as velocidade6manobra,     " +
                      /* FIM VELOCIDADES */

                      //Operação
                      "	 SUM(IF(m.operacao = 0, m.tempo_movimento, 0)) as tempo_movimento1fora,      " +
                      "	 SUM(IF(m.operacao = 1, m.tempo_movimento, 0)) as tempo_movimento1dentro,    " +
                      "	 SUM(IF(m.operacao = 2, m.tempo_movimento, 0)) as tempo_movimento1manobra,   " +
                      "	 SUM(IF(m.operacao = 3, m.tempo_movimento, 0)) as tempo_movimento1externa,   " +
                      "	 SUM(IF(m.operacao = 0, m.velocidademaxima, 0)) as velocidademaxima1fora,    " +
                      "	 SUM(IF(m.operacao = 1, m.velocidademaxima, 0)) as velocidademaxima1dentro,  " +
                      "	 SUM(IF(m.operacao = 2, m.velocidademaxima, 0)) as velocidademaxima1manobra, " +
                      "	 SUM(m.tempoparado) as tempo_parado,                                  " +
                      "	 SUM(m.tempomotorparado) as tempo_motor_parado,                       " +
                      "    o.codigo AS operacao,                                                " +
                      "    o.descricao AS descricaooperacao,                                    " +
        
                      //Grupo equipamento
                      "	 DATE_FORMAT(eq.dataHora, '%d-%m-%Y %H:%i') as data_ultima_posicao,   " +
                     
                      "	 '' as pontoapoio,                                                    " +
                      "	 SUM(m.tempo_movimento4) as tempo_movimento4,   " +
                      "	 SUM(m.tempototal) as tempototal                                      " +
                      
                      "FROM behronrastreamento.view_relatorio_simplificado m                  " + 
                      "	LEFT JOIN cliente c                                                    " +
                      "		ON c.codigo = m.codigo_cliente                                     " +
                      "	LEFT JOIN operacao o                                                   " +
                      "		ON o.codigo = m.operacao                                           " +
                      "	LEFT JOIN velocidade v                                                 " +
                      "		ON v.codigo_cliente = m.codigo_cliente                             " +
                      "	LEFT JOIN agrupamento_equipamento ae                                   " +
                      "		ON ae.codigo_equipamento = m.codigo_veiculo                        " +
                      "		AND ae.codigo_cliente = m.codigo_cliente                           " +
                      "	LEFT JOIN agrupador ag                                                 " +
                      "		on  ag.codigo = ae.codigo_agrupador                                " +
                      "	LEFT JOIN equipamento eq                                               " +
                      "		on eq.denominacao = m.codigo_veiculo                               " +
                      "	INNER JOIN posicao p                                                   " +
                      "		on eq.denominacao = p.denominacao                                  " +
                      "		and p.dataHora = m.dataHora                                        " +
                      "WHERE                                                                   " +
                      "	m.dataHora BETWEEN '" + ini + "' AND '" + fim + "'                   " +
                      "	and m.codigo_cliente = '" + MySqlHelper.EscapeString(parametros.retornarcampovalor("codigoCliente") ?? "") + "'";
                      
            // Zero means no model filter. Any other value is appended as a bare integer, so
            // codigoModelo 7 adds " and (eq.modelo = 7)", and rows whose equipment did not join
            // fail that comparison.
            if (codigoModelo != 0)
            {
                sql += " and (eq.modelo = " + codigoModelo + ")";
            }

            // Produces one result row per client code from the velocidade join, grouper,
            // equipment, equipment timestamp, operation and grouper description. Rows that differ
            // only in equipment timestamp therefore come back separately.
            sql += " GROUP BY                                " +
                          "	v.codigo_cliente,                      " +
                          "	ae.codigo_agrupador,                   " +
                          "	ae.codigo_equipamento,                 " +
                          "	eq.dataHora,                           " +
                          "	o.codigo,                              " +
                          "	ag.descricao                           ";

            // tratarFiltros receives the whole statement, GROUP BY included, together with the
            // search parameters, and its return value replaces sql.
            sql = tratarFiltros(sql, parametros);
            // This SQL-string overload of RetornarPagina runs before the query. The calling
            // listing method later calls the count overload on the same parametros.
            this.RetornarPagina(ref parametros, sql);
            // Passes the codigocliente argument to ExecutarDataSet alongside the SQL, and
            // Mapper.Converter maps the resulting DataSet onto TelemetriaAux rows.
            var listaRetorno = Mapper.Converter<TelemetriaAux>(ExecutarDataSet(sql, codigocliente));

            return listaRetorno;
        }

        /// <summary>
        /// Builds the same statement as ListarTelemetriaPorOperacaoConsolidado, with four
        /// differences. It reads from visoes_simplificado, draws tempofaixaverde from
        /// tempo_faixa_verde_fora, and adds qtde_freio_pedentro and hodometrocalcdentro. It also
        /// accepts optional grouper and operation filters. ListarAgrupamentoOperacao uses it as its
        /// row source.
        /// </summary>
        public List<TelemetriaAux> ListarTempoVelocidade(SearchParameters parametros, string codigocliente, DateTime? dataInicio, DateTime? dataFim, string codigoAgrupador, int codigoModelo, int eliminarOperacoes)
        {
            // Date bounds work as in the consolidated query: a null date becomes
            // DateTime.MinValue, and the range runs from 00:00 on the first day to 23:59 on the
            // last.
            var ini = dataInicio.GetValueOrDefault().ToString("yyyy-MM-dd") + " 00:00";
            var fim = dataFim.GetValueOrDefault().ToString("yyyy-MM-dd") + " 23:59";

            // qtde_freio_pedentro and hodometrocalcdentro use MIN(IF(m.operacao <> 0, column,
            // NULL)). MIN ignores NULL, so they take the smallest value among rows with a nonzero
            // operation and are NULL for a group without such rows. The client filter again comes
            // from the "codigoCliente" search field, not from the codigocliente argument.
            var sql = "SELECT                                                                     " +
                          "	 c.codigo as codigo_cliente,                                          " +
                          "	 c.descricao as descricaocliente,                                     " +                     
                          
                          //Consumo Parcial
                          "	 SUM(m.consumo_parcial) AS consumo_parcial,                           " +
                          "	 MIN(m.dataHora) AS dataHora,                                         " +                      
                        
                          "	 MIN(m.datainicio) as datainicio,                                     " +
                          "	 MIN(m.qtde_freio_pe) as qtde_freio_pe,                               " +
                          "	 MIN(m.hodometrocalc) as hodometrocalc,                               " +
                          "	 MIN(IF(m.operacao <> 0, m.qtde_freio_pe, null)) as qtde_freio_pedentro,        " +
                          "	 MIN(IF(m.operacao <> 0, m.hodometrocalc, null)) as hodometrocalcdentro,        " +

                          //Faixa Giro + Faixa Rpm
                          "    SUM(IF(m.operacao = 0, m.faixagiro1, 0)) as faixagiro1fora,          " +
                          "    SUM(IF(m.operacao = 0, m.faixagiro2, 0)) as faixagiro2fora,          " +
                          "    SUM(IF(m.operacao = 0, m.faixagiro3, 0)) as faixagiro3fora,          " +
                          "    SUM(IF(m.operacao = 0, m.faixagiro4, 0)) as faixagiro4fora,          " +
                          "    SUM(IF(m.operacao = 0, m.faixagiro5, 0)) as faixagiro5fora,          " +

                          "    SUM(IF(m.operacao = 1, m.faixagiro1, 0)) as faixagiro1dentro,        " +
                          "    SUM(IF(m.operacao = 1, m.faixagiro2, 0)) as faixagiro2dentro,        " +
                          "    SUM(IF(m.operacao = 1, m.faixagiro3, 0)) as faixagiro3dentro,        " +
                          "    SUM(IF(m.operacao = 1, m.faixagiro4, 0)) as faixagiro4dentro,        " +
                          "    SUM(IF(m.operacao = 1, m.faixagiro5, 0)) as faixagiro5dentro,        " +

                          "    SUM(IF(m.operacao = 2, m.faixagiro1, 0)) as faixagiro1manobra,       " +
                          "    SUM(IF(m.operacao = 2, m.faixagiro2, 0)) as faixagiro2manobra,       " +
                          "    SUM(IF(m.operacao = 2, m.faixagiro3, 0)) as faixagiro3manobra,       " +
                          "    SUM(IF(m.operacao = 2, m.faixagiro4, 0)) as faixagiro4manobra,       " +
                          "    SUM(IF(m.operacao = 2, m.faixagiro5, 0)) as faixagiro5manobra,       " +

                          "    SUM(IF(m.operacao = 3, m.faixagiro1, 0)) as faixagiro1externa,       " +
                          "    SUM(IF(m.operacao = 3, m.faixagiro2, 0)) as faixagiro2externa,       " +
                          "    SUM(IF(m.operacao = 3, m.faixagiro3, 0)) as faixagiro3externa,       " +
                          "    SUM(IF(m.operacao = 3, m.faixagiro4, 0)) as faixagiro4externa,       " +
                          "    SUM(IF(m.operacao = 3, m.faixagiro5, 0)) as faixagiro5externa,       " +

                          "    SUM(m.faixagiro1) as faixagiro1,                                     " +
                          "    SUM(m.faixagiro2) as faixagiro2,                                     " +
                          "    SUM(m.faixagiro3) as faixagiro3,                                     " +
                          "    SUM(m.faixagiro4) as faixagiro4,                                     " +
                          "    SUM(m.faixagiro5) as faixagiro5,                                     " +
                        
                          //Tempo Faixa Verde                                                                                                                                                                                                                 
                          "	 SUM(m.tempo_faixa_verde_fora) as tempofaixaverde,                    " +
                          "	 SUM(m.tempo_faixa_verde) as tempodentrofaixaverde,                   " +

                          /* INICIO VELOCIDADES */
                          //Velocidades Fora
                          "	 SUM(IF(m.operacao = 0, m.velocidade1, 0)) as velocidade1fora,        " +
                          "	 SUM(IF(m.operacao = 0, m.velocidade2, 0)) as velocidade2fora,        " +
                          "	 SUM(IF(m.operacao = 0, m.velocidade3, 0)) as velocidade3fora,        " +
                          "	 SUM(IF(m.operacao = 0, m.velocidade4, 0)) as velocidade4fora,        " +
                          "	 SUM(IF(m.operacao = 0, m.velocidade5, 0)) as velocidade5fora,        " +
                          "	 SUM(IF(m.operacao = 0, m.velocidade6, 0)) as velocidade6fora,        " +
                          //Velocidades Dentro
                          "	 SUM(IF(m.operacao = 1, m.velocidade1, 0)) as velocidade1dentro,      " +
                          "	 SUM(IF(m.operacao = 1, m.velocidade2, 0)) as velocidade2dentro,      " +
                          "	 SUM(IF(m.operacao = 1, m.velocidade3, 0)) as velocidade3dentro,      " +
                          "	 SUM(IF(m.operacao = 1, m.velocidade4, 0)) as velocidade4dentro,      " +
                          "	 SUM(IF(m.operacao = 1, m.velocidade5, 0)) as velocidade5dentro,      " +
                          "	 SUM(IF(m.operacao = 1, m.velocidade6, 0)) as velocidade6dentro,      " +
                          //Velocidades Manobra
                          "	 SUM(IF(m.operacao = 2, m.velocidade1, 0)) as velocidade1manobra,     " +
                          "	 SUM(IF(m.operacao = 2, m.velocidade2, 0)) as velocidade2manobra,     " +
                          "	 SUM(IF(m.operacao = 2, m.velocidade3, 0)) as velocidade3manobra,     " +
                          "	 SUM(IF(m.operacao = 2, m.velocidade4, 0)) as velocidade4manobra,     " +
                          "	 SUM(IF(m.operacao = 2, m.velocidade5, 0)) as velocidade5manobra,     " +
                          "	 SUM(IF(m.operacao = 2, m.velocidade6, 0)) as velocidade6manobra,     " +
                          /* FIM VELOCIDADES */
                          
                          //Operação
                          "	 SUM(IF(m.operacao = 0, m.tempo_movimento, 0)) as tempo_movimento1fora,      " +
                          "	 SUM(IF(m.operacao = 1, m.tempo_movimento, 0)) as tempo_movimento1dentro,    " +
                          "	 SUM(IF(m.operacao = 2, m.tempo_movimento, 0)) as tempo_movimento1manobra,   " +
                          "	 SUM(IF(m.operacao = 3, m.tempo_movimento, 0)) as tempo_movimento1externa,   " +
                          "	 SUM(IF(m.operacao = 0, m.velocidademaxima, 0)) as velocidademaxima1fora,    " +
                          "	 SUM(IF(m.operacao = 1, m.velocidademaxima, 0)) as velocidademaxima1dentro,  " +
                          "	 SUM(IF(m.operacao = 2, m.velocidademaxima, 0)) as velocidademaxima1manobra, " +
                          "	 SUM(m.tempoparado) as tempo_parado,                                  " +
                          "	 SUM(m.tempomotorparado) as tempo_motor_parado,                       " +
                          "    o.codigo AS operacao,                                                " +
                          "    o.descricao AS descricaooperacao,                                    " +
            
                          //Grupo equipamento
                          "	 DATE_FORMAT(eq.dataHora, '%d-%m-%Y %H:%i') as data_ultima_posicao,   " +
                         
                          "	 '' as pontoapoio,                                                    " +
                          "	 SUM(m.tempo_movimento4) as tempo_movimento4,   " +
                          "	 SUM(m.tempototal) as tempototal                                      " +
                          
                          "FROM behronrastreamento.visoes_simplificado m                        " + 
                          "	LEFT JOIN cliente c                                                    " +
                          "		ON c.codigo = m.codigo_cliente                                     " +
                          "	LEFT JOIN operacao o                                                   " +
                          "		ON o.codigo = m.operacao                                           " +
                          "	LEFT JOIN velocidade v                                                 " +
                          "		ON v.codigo_cliente = m.codigo_cliente                             " +
                          "	LEFT JOIN agrupamento_equipamento ae                                   " +
                          "		ON ae.codigo_equipamento = m.codigo_veiculo                        " +
                          "		AND ae.codigo_cliente = m.codigo_cliente                           " +
                          "	LEFT JOIN agrupador ag                                                 " +
                          "		on  ag.codigo = ae.codigo_agrupador                                " +
                          "	LEFT JOIN equipamento eq                                               " +
                          "		on eq.denominacao = m.codigo_veiculo                               " +
                          "	INNER JOIN posicao p                                                   " +
                          "		on eq.denominacao = p.denominacao                                  " +
                          "		and p.dataHora = m.dataHora                                        " +
                          "WHERE                                                                   " +
                          "	m.dataHora BETWEEN '" + ini + "' AND '" + fim + "'                   " +
                          "	and m.codigo_cliente = '" + MySqlHelper.EscapeString(parametros.retornarcampovalor("codigoCliente") ?? "") + "'";

            // Applies the same model filter as before: 0 skips it, and any other value is appended
            // as an integer.
            if (codigoModelo != 0)
                sql += " and (eq.modelo = " + codigoModelo + ")";

            // The grouper filter is skipped for null, "" and "0". Any other value, say "12", is
            // escaped and compared as a quoted string, giving " and (ag.codigo = '12')".
            if (codigoAgrupador != "0" && !String.IsNullOrEmpty(codigoAgrupador))
                sql += " and (ag.codigo = '" + MySqlHelper.EscapeString(codigoAgrupador) + "')";

            // Only the value 1 adds this filter, which keeps just the rows whose LEFT JOIN to
            // operacao found no match. Every other value, including the 4 passed by
            // ListarAgrupamentoOperacao, leaves operations unfiltered.
            if (eliminarOperacoes == 1)
                sql += " and (o.codigo is null)";

            // Uses the same grouping columns as the consolidated query, so each result row is one
            // client code, grouper, equipment, equipment timestamp, operation and grouper
            // description.
            sql += " GROUP BY                                  " +
                          "	v.codigo_cliente,                      " +
                          "	ae.codigo_agrupador,                   " +
                          "	ae.codigo_equipamento,                 " +
                          "	eq.dataHora,                           " +
                          "	o.codigo,                              " +
                          "	ag.descricao                           ";

            // Filters and paging are applied in the same order as in the consolidated query: first
            // tratarFiltros, then the SQL-string RetornarPagina.
            sql = tratarFiltros(sql, parametros);
            this.RetornarPagina(ref parametros, sql);
            var listaRetorno = Mapper.Converter<TelemetriaAux>(ExecutarDataSet(sql, codigocliente));

            return listaRetorno;
        }

        public DadosTelemetria ObterTelemetriaPorOperacao(string codigoCliente)
        {
            // Selects the code and description of each operation that belongs to the client.
            const string sqlOperacao = "SELECT o.codigo, o.descricao FROM operacao o WHERE o.codigo_cliente = @codigoCliente";

            DataSet statement = ExecutarDataSet(sqlOperacao, codigoCliente);
            // Mapper.Converter maps the operation columns onto OperacaoAux, and ToList
            // materialises them before statement is reused.
            var listaOperacao = Mapper.Converter<OperacaoAux>(statement).ToList();

            const string sqlFaixa = "SELECT v.codigo_cliente, v.codigo, v.faixa_entre FROM velocidade v WHERE v.codigo_cliente = @codigoCliente;";

            // statement now refers to the speed-range result; the operation list was already
            // materialised, so it is unaffected.
            statement = ExecutarDataSet(sqlFaixa, codigoCliente);
            var listaFaixa = Mapper.Converter<FaixaVelocidadeAux>(statement).ToList();

            // Each list is stored in its own property, Faixas for the speed ranges and Operacoes
            // for the operations.
            return new DadosTelemetria { Faixas = listaFaixa, Operacoes = listaOperacao };
        }

        /// <summary>
        /// Unlike the string-built queries above, this one is parameterized. It returns one row per
        /// client code from the velocidade join and resolved operation, plus per model when
        /// codigoModelo is nonzero. IFNULL(o.codigo, 0) puts rows whose operation has no operacao
        /// record into bucket 0. Most sums count a row only when that bucket equals m.operacao. A
        /// row with m.operacao 7 and no record therefore adds nothing to velocidade1 in bucket 0,
        /// while consumo_parcial, tempo_parado, tempo_motor_parado and tempo_movimento_cat4 include
        /// it anyway.
        /// </summary>
        public List<TelemetriaAux> ListarTelemetriaPorOperacao(string codigocliente, string dataInicial, string horaInicial, string dataFinal, string horaFinal, int codigoModelo)
        {
            // The range is built in SQL by joining each date and time string with a space, so the
            // parts must combine into a value MySQL compares as a datetime. The equipment join
            // requires ativo = 1. With a model filter, rows from inactive or unknown equipment
            // fail eq.modelo = @modelo and drop out, and only then is eq.modelo added to GROUP BY.
            var sql = @"SELECT 
                                        		c.codigo codigocliente, c.descricao descricaocliente, 
		                                        IFNULL(o.codigo, 0) operacao, 
                                        		DATE_FORMAT(eq.dataHora, '%d-%m-%Y %H:%i') data_ultima_posicao, 
                                        		'' pontoapoio, 
                                        	-- Consumo
                                        		Sum(m.consumo_parcial) consumo_parcial,
                                        	-- Velocidades
                                        		SUM(IF(IFNULL(o.codigo, 0) = m.operacao, m.velocidade1, 0)) velocidade1,
		                                        SUM(IF(IFNULL(o.codigo, 0) = m.operacao, m.velocidade2, 0)) velocidade2,
		                                        SUM(IF(IFNULL(o.codigo, 0) = m.operacao, m.velocidade3, 0)) velocidade3,
		                                        SUM(IF(IFNULL(o.codigo, 0) = m.operacao, m.velocidade4, 0)) velocidade4,
		                                        SUM(IF(IFNULL(o.codigo, 0) = m.operacao, m.velocidade5, 0)) velocidade5,
		                                        SUM(IF(IFNULL(o.codigo, 0) = m.operacao, m.velocidade6, 0)) velocidade6,
		                                        SUM(IF(IFNULL(o.codigo, 0) = m.operacao, m.tempo_movimento, 0)) tempo_movimento,
		                                        SUM(IF(IFNULL(o.codigo, 0) = m.operacao, m.tempo_movimento1, 0)) tempo_movimento1,
		                                        SUM(IF(IFNULL(o.codigo, 0) = m.operacao, m.tempo_movimento2, 0)) tempo_movimento2,
		                                        SUM(IF(IFNULL(o.codigo, 0) = m.operacao, m.tempo_movimento3, 0)) tempo_movimento3,
		                                        SUM(IF(IFNULL(o.codigo, 0) = m.operacao, m.tempo_movimento4, 0)) tempo_movimento4,
                                        	-- Tipos velocidades
                                        		SUM(IF(IFNULL(o.codigo, 0) = m.operacao, m.velocidademaxima, 0)) velocidademaxima,
                                        		Sum(m.tempoparado) tempo_parado,
                                        		Sum(m.tempomotorparado) tempo_motor_parado,
                                        		Sum(m.tempo_movimento4) tempo_movimento_cat4,
                                        	-- Variacao Velocidade	
		                                        SUM(IF(IFNULL(o.codigo, 0) = m.operacao, m.variacao_mais3, 0)) variacao_mais3,
                                        		SUM(IF(IFNULL(o.codigo, 0) = m.operacao, m.variacao_menos3, 0)) variacao_menos3,
	                                        -- Faixa Velocidade
                                            SUM(IF(IFNULL(o.codigo, 0) = m.operacao, m.faixagiro1, 0)) faixagiro1,
                                            SUM(IF(IFNULL(o.codigo, 0) = m.operacao, m.faixagiro2, 0)) faixagiro2,
                                            SUM(IF(IFNULL(o.codigo, 0) = m.operacao, m.faixagiro3, 0)) faixagiro3,
                                            SUM(IF(IFNULL(o.codigo, 0) = m.operacao, m.faixagiro4, 0)) faixagiro4,
                                            SUM(IF(IFNULL(o.codigo, 0) = m.operacao, m.faixagiro5, 0)) faixagiro5,
                                            SUM(IF(IFNULL(o.codigo, 0) = m.operacao, m.tempofaixaverde, 0)) tempofaixaverde,
                                            SUM(IF(IFNULL(o.codigo, 0) = m.operacao, m.tempototal, 0)) tempototal,
                                            SUM(IF(IFNULL(o.codigo, 0) = m.operacao, m.tempofaixavermelha, 0)) tempofaixavermelha,
                                            SUM(IF(IFNULL(o.codigo, 0) = m.operacao, m.tempo_faixa_verde, 0)) tempodentrofaixaverde
                                        
                                        FROM
                                        	visoes_simplificado m
                                        	LEFT JOIN cliente c ON c.codigo = m.codigo_cliente
                                        	LEFT JOIN operacao o ON o.codigo = m.operacao
                                        	LEFT JOIN velocidade v ON v.codigo_cliente = m.codigo_cliente
                                        	-- LEFT JOIN usuario_equipamento ue ON ue.codigo_usuario = @usuario	AND ue.codigo_tipo_permissao = 9
                                        	LEFT JOIN equipamento eq ON eq.denominacao = m.codigo_veiculo	AND eq.ativo = 1
                                        WHERE 
                                        	m.codigo_cliente = @codigoCliente 
	                                        AND m.dataHora BETWEEN concat(@dataInicio, ' ', @horaInicio) AND concat(@dataFim, ' ', @horaFinal)                                        
                                        	" + (codigoModelo != 0 ? "AND eq.modelo = @modelo" : "") + @"
                                        GROUP BY 
                                        	v.codigo_cliente," + (codigoModelo != 0 ? "eq.modelo," : "") + @"
                                        	IFNULL(o.codigo, 0)";

            // Values are passed as MyParameter objects, and @modelo is supplied even when the
            // model clause is absent from the text.
            var parametros = new MyParameter[] {
                new MyParameter("@usuario", Verificacao.retornarCodigoUsuario().ToString()),
                new MyParameter("@codigoCliente", codigocliente),
                new MyParameter("@dataInicio", dataInicial),
                new MyParameter("@horaInicio", horaInicial),
                new MyParameter("@dataFim", dataFinal),
                new MyParameter("@horaFinal", horaFinal),
                new MyParameter("@modelo", codigoModelo) };

            // This ExecutarDataSet overload takes the parameter array in place of a client code.
            DataSet statement = ExecutarDataSet(sql, parametros);
            // Mapper.Converter maps the columns onto TelemetriaAux rows returned as a list.
            return Mapper.Converter<TelemetriaAux>(statement).ToList();
        }

        /// <summary>
        /// Builds one InformacaoAlarmeView from a dynamic alarm summary and places it on a
        /// TelemetriaPorHoraView together with the vehicle code. infracao is occurrences minus
        /// tolerance, and pontuacao is that difference times peso. For example, 5 occurrences with
        /// tolerance 2 and peso 1.5 give 3 and 4.5, while 1 occurrence with tolerance 3 gives -2
        /// and -2 times peso. Members are resolved at run time, so the argument must expose every
        /// member read here.
        /// </summary>
        public void AddInformacoesAlarmesPorVeiculo(dynamic alarmes, ref TelemetriaPorHoraView telemetria)
        {
            var infoAlarme = new InformacaoAlarmeView
            {
                descricaoCatalogo = alarmes.descricao,
                quantidade_vezes = alarmes.quantidade_vezes,
                toleranciaquantidade = alarmes.toleranciaquantidade,
                infracao = alarmes.quantidade_vezes - alarmes.toleranciaquantidade,
                peso = alarmes.peso,
                pontuacao = (alarmes.quantidade_vezes - alarmes.toleranciaquantidade) * alarmes.peso,
                duracao = alarmes.duracao,
                tempo_estouro = alarmes.toleranciaduracao,
                permitido = alarmes.permitido
            };

            // Each listed code writes both a vehicle code and an alarm slot. Codes 3, 8, 10 to 14,
            // 16, 17 and anything above 20 have no case and leave telemetria unchanged.
            switch (alarmes.codigo_alarme)
            {
                case 1: 
                    telemetria.codigo_veiculo_impacto = alarmes.codigo_veiculo;
                    telemetria.alarme_impacto = infoAlarme;
                    break;
                case 2:
                    telemetria.codigo_veiculo_estresse_lc = alarmes.codigo_veiculo;
                    telemetria.alarme_estresse_lc = infoAlarme;
                    break;
                case 4:
                    telemetria.codigo_veiculo_estresse_lc_dc = alarmes.codigo_veiculo;
                    telemetria.alarme_estresse_lc_dc = infoAlarme;
                    break;
                case 5:
                    telemetria.codigo_veiculo_excesso_velocidade = alarmes.codigo_veiculo;
                    telemetria.alarme_excesso_velocidade = infoAlarme;
                    break;
                case 6:
                    telemetria.codigo_veiculo_excesso_faixa_velocidade = alarmes.codigo_veiculo;
                    telemetria.alarme_excesso_faixa_velocidade = infoAlarme;
                    break;
                case 7:
                    telemetria.codigo_veiculo_excesso_faixa_vermelha = alarmes.codigo_veiculo;
                    telemetria.alarme_excesso_faixa_vermelha = infoAlarme;
                    break;
                case 9:
                    telemetria.codigo_veiculo_ocioso = alarmes.codigo_veiculo;
                    telemetria.alarme_ocioso = infoAlarme;
                    break;
                case 15: 
                    telemetria.codigo_veiculo_excesso_faixa_verde = alarmes.codigo_veiculo;
                    telemetria.alarme_excesso_faixa_verde = infoAlarme;
                    break;
                // Codes 18 to 20 fill the brake-pedal, rpm and hodometer slots under the property
                // names shown.
                case 18:
                      telemetria.codigo_veiculo_excesso_pedal_freio = alarmes.codigo_veiculo;
                      telemetria.alarme_excesso_pedal_freio = infoAlarme;
                      break;
                case 19:
                      telemetria.codigo_veiculo_excesso_nos_rpm = alarmes.codigo_veiculo;
                      telemetria.alarme_excesso_rpm_nos = infoAlarme;
                      break;
                case 20:
                      telemetria.codigo_veiculo_excesso_nos_hodometro = alarmes.codigo_veiculo;
                      telemetria.alarme_excesso_hodometro_nos = infoAlarme;
                      break;
            }
        }

        /// <summary>
        /// Builds the InformacaoAlarmeView with the same arithmetic as
        /// AddInformacoesAlarmesPorVeiculo but sets only the alarm slots. The view's
        /// codigo_veiculo_* fields keep whatever they held before.
        /// </summary>
        public void AddInformacoesAlarmesPorOperacao(dynamic alarmes, ref TelemetriaPorHoraView telemetria)
        {
            var infoAlarme = new InformacaoAlarmeView
            {
                descricaoCatalogo = alarmes.descricao,
                quantidade_vezes = alarmes.quantidade_vezes,
                toleranciaquantidade = alarmes.toleranciaquantidade,
                infracao = alarmes.quantidade_vezes - alarmes.toleranciaquantidade,
                peso = alarmes.peso,
                pontuacao = (alarmes.quantidade_vezes - alarmes.toleranciaquantidade) * alarmes.peso,
                duracao = alarmes.duracao,
                tempo_estouro = alarmes.toleranciaduracao,
                permitido = alarmes.permitido
            };

            // Uses the same code-to-slot mapping as the per-vehicle helper, and codes without a
            // case leave the view untouched.
            switch (alarmes.codigo_alarme)
            {
                case 1:
                    telemetria.alarme_impacto = infoAlarme;
                    break;
                case 2:
                    telemetria.alarme_estresse_lc = infoAlarme;
                    break;
                case 4:
                    telemetria.alarme_estresse_lc_dc = infoAlarme;
                    break;
                case 5:
                    telemetria.alarme_excesso_velocidade = infoAlarme;
                    break;
                case 6:
                    telemetria.alarme_excesso_faixa_velocidade = infoAlarme;
                    break;
                case 7:
                    telemetria.alarme_excesso_faixa_vermelha = infoAlarme;
                    break;
                case 9:
                    telemetria.alarme_ocioso = infoAlarme;
                    break;
                case 15:
                    telemetria.alarme_excesso_faixa_verde = infoAlarme;
                    break;
                  case 18:
                      telemetria.alarme_excesso_pedal_freio = infoAlarme;
                      break;
                  case 19:
                      telemetria.alarme_excesso_rpm_nos = infoAlarme;
                      break;
                  case 20:
                      telemetria.alarme_excesso_hodometro_nos = infoAlarme;
                      break;
            }
        }

        #region Consolidado
        /// <summary>
        /// Per-vehicle helper for TelemetriaAux rows, used by the checkvalue "1" path of
        /// ListarAgrupamentoOperacao. It stores the summary's codigo_veiculo next to each alarm
        /// slot. The AlarmesAux passed there has a null toleranciaduracao, which is what reaches
        /// tempo_estouro.
        /// </summary>
        public void AddInformacoesAlarmesPorVeiculoConsolidado(dynamic alarmes, ref TelemetriaAux telemetria)
        {
            var infoAlarme = new InformacaoAlarmeView
            {
                descricaoCatalogo = alarmes.descricao,
                quantidade_vezes = alarmes.quantidade_vezes,
                toleranciaquantidade = alarmes.toleranciaquantidade,
                infracao = alarmes.quantidade_vezes - alarmes.toleranciaquantidade,
                peso = alarmes.peso,
                pontuacao = (alarmes.quantidade_vezes - alarmes.toleranciaquantidade) * alarmes.peso,
                duracao = alarmes.duracao,
                tempo_estouro = alarmes.toleranciaduracao,
                permitido = alarmes.permitido
            };

            // Uses the same mapping as the other helpers: for each listed code, the vehicle code
            // and the slot are written together.
            switch (alarmes.codigo_alarme)
            {
                case 1:
                    telemetria.codigo_veiculo_impacto = alarmes.codigo_veiculo;
                    telemetria.alarme_impacto = infoAlarme;
                    break;
                case 2:
                    telemetria.codigo_veiculo_estresse_lc = alarmes.codigo_veiculo;
                    telemetria.alarme_estresse_lc = infoAlarme;
                    break;
                case 4:
                    telemetria.codigo_veiculo_estresse_lc_dc = alarmes.codigo_veiculo;
                    telemetria.alarme_estresse_lc_dc = infoAlarme;
                    break;
                case 5:
                    telemetria.codigo_veiculo_excesso_velocidade = alarmes.codigo_veiculo;
                    telemetria.alarme_excesso_velocidade = infoAlarme;
                    break;
                case 6:
                    telemetria.codigo_veiculo_excesso_faixa_velocidade = alarmes.codigo_veiculo;
                    telemetria.alarme_excesso_faixa_velocidade = infoAlarme;
                    break;
                case 7:
                    telemetria.codigo_veiculo_excesso_faixa_vermelha = alarmes.codigo_veiculo;
                    telemetria.alarme_excesso_faixa_vermelha = infoAlarme;
                    break;
                case 9:
                    telemetria.codigo_veiculo_ocioso = alarmes.codigo_veiculo;
                    telemetria.alarme_ocioso = infoAlarme;
                    break;
                case 15:
                    telemetria.codigo_veiculo_excesso_faixa_verde = alarmes.codigo_veiculo;
                    telemetria.alarme_excesso_faixa_verde = infoAlarme;
                    break;
                case 18:
                      telemetria.codigo_veiculo_excesso_pedal_freio = alarmes.codigo_veiculo;
                      telemetria.alarme_excesso_pedal_freio = infoAlarme;
                      break;
                case 19:
                      telemetria.codigo_veiculo_excesso_nos_rpm = alarmes.codigo_veiculo;
                      telemetria.alarme_excesso_rpm_nos = infoAlarme;
                      break;
                case 20:
                      telemetria.codigo_veiculo_excesso_nos_hodometro = alarmes.codigo_veiculo;
                      telemetria.alarme_excesso_hodometro_nos = infoAlarme;
                      break;

            }
        }

        /// <summary>
        /// Used by both non-"1" branches, it gives every row in the list its own new
        /// InformacaoAlarmeView built from the same summary. The rows therefore hold equal but
        /// separate objects. Rows are changed in place through their references, and an empty list
        /// does nothing.
        /// </summary>
        public void AddInformacoesAlarmesOperacaoConsolidado(dynamic alarmes, ref List<TelemetriaAux> telemetria)
        {
            foreach (TelemetriaAux view in telemetria)
            {
                var infoAlarme = new InformacaoAlarmeView
                {
                    descricaoCatalogo = alarmes.descricao,
                    quantidade_vezes = alarmes.quantidade_vezes,
                    toleranciaquantidade = alarmes.toleranciaquantidade,
                    infracao = alarmes.quantidade_vezes - alarmes.toleranciaquantidade,
                    peso = alarmes.peso,
                    pontuacao = (alarmes.quantidade_vezes - alarmes.toleranciaquantidade) * alarmes.peso,
                    duracao = alarmes.duracao,
                    tempo_estouro = alarmes.toleranciaduracao,
                    permitido = alarmes.permitido
                };

                // Only the alarm slot is written, not codigo_veiculo_*, because the summaries
                // passed here span several vehicles and carry no codigo_veiculo member.
                switch (alarmes.codigo_alarme)
                {
                    case 1:
                        view.alarme_impacto = infoAlarme;
                        break;
                    case 2:
                        view.alarme_estresse_lc = infoAlarme;
                        break;
                    case 4:
                        view.alarme_estresse_lc_dc = infoAlarme;
                        break;
                    case 5:
                        view.alarme_excesso_velocidade = infoAlarme;
                        break;
                    case 6:
                        view.alarme_excesso_faixa_velocidade = infoAlarme;
                        break;
                    case 7:
                        view.alarme_excesso_faixa_vermelha = infoAlarme;
                        break;
                    case 9:
                        view.alarme_ocioso = infoAlarme;
                        break;
                    case 15:
                        view.alarme_excesso_faixa_verde = infoAlarme;
                        break;
                      case 18:
                          view.alarme_excesso_pedal_freio = infoAlarme;
                          break;
                      case 19:
                          view.alarme_excesso_rpm_nos = infoAlarme;
                          break;
                      case 20:
                          view.alarme_excesso_hodometro_nos = infoAlarme;
                          break;
 
                }
            }
        }

        /// <summary>
        /// Used by the checkvalue "1" path of ListarAgrupamentoOperacaoConsolidado. It fills only
        /// alarm slots and leaves the row's codigo_veiculo_* fields as they were.
        /// </summary>
        public void AddInformacoesAlarmesPorOperacaoConsolidado(dynamic alarmes, ref TelemetriaAux telemetria)
        {
            var infoAlarme = new InformacaoAlarmeView
            {
                descricaoCatalogo = alarmes.descricao,
                quantidade_vezes = alarmes.quantidade_vezes,
                toleranciaquantidade = alarmes.toleranciaquantidade,
                infracao = alarmes.quantidade_vezes - alarmes.toleranciaquantidade,
                peso = alarmes.peso,
                pontuacao = (alarmes.quantidade_vezes - alarmes.toleranciaquantidade) * alarmes.peso,
                duracao = alarmes.duracao,
                tempo_estouro = alarmes.toleranciaduracao,
                permitido = alarmes.permitido
            };

            // Uses the same code-to-slot mapping as the other helpers; unlisted codes change
            // nothing.
            switch (alarmes.codigo_alarme)
            {
                case 1:
                    telemetria.alarme_impacto = infoAlarme;
                    break;
                case 2:
                    telemetria.alarme_estresse_lc = infoAlarme;
                    break;
                case 4:
                    telemetria.alarme_estresse_lc_dc = infoAlarme;
                    break;
                case 5:
                    telemetria.alarme_excesso_velocidade = infoAlarme;
                    break;
                case 6:
                    telemetria.alarme_excesso_faixa_velocidade = infoAlarme;
                    break;
                case 7:
                    telemetria.alarme_excesso_faixa_vermelha = infoAlarme;
                    break;
                case 9:
                    telemetria.alarme_ocioso = infoAlarme;
                    break;
                case 15:
                    telemetria.alarme_excesso_faixa_verde = infoAlarme;
                    break;
                  case 18:
                     telemetria.alarme_excesso_pedal_freio = infoAlarme;
                     break;
                  case 19:
                     telemetria.alarme_excesso_rpm_nos = infoAlarme;
                     break;
                  case 20:
                     telemetria.alarme_excesso_hodometro_nos = infoAlarme;
                     break;
            }
        }
        #endregion

        /// <summary>
        /// Row shape shared by the SQL mapping and the in-memory grouping. Mapper.Converter maps
        /// query columns into it, the LINQ projections fill the aggregate fields, and the alarm
        /// helpers fill the codigo_veiculo_* and alarme_* pairs. Most numeric fields are nullable:
        /// LINQ Sum skips their nulls and returns 0, while Max returns null when every value is
        /// null.
        /// </summary>
        [Serializable]
        public class TelemetriaAux
        {
            /// <summary>
            /// Null values sort first in the listing methods' OrderBy and never equal an alarm
            /// summary's int operacao.
            /// </summary>
            public int? operacao { get; set; }
            public string descricaooperacao { get; set; }
            public string descricaoagrupador { get; set; }
            /// <summary>
            /// Null in rows from the consolidated non-"1" grouping. In its "1" branch it comes from
            /// the group's first row, and in the per-vehicle method it is part of the key.
            /// </summary>
            public int? codigo_veiculo { get; set; }
            public string descricaoveiculo { get; set; }
            /// <summary>
            /// Summed once in SQL and again across each in-memory group.
            /// </summary>
            public int? consumo_parcial { get; set; }
            public int? velocidademaxima { get; set; }
            public int? velocidade1 { get; set; }
            public int? velocidade2 { get; set; }
            public int? velocidade3 { get; set; }
            public int? velocidade4 { get; set; }
            public int? velocidade5 { get; set; }
            public int? velocidade6 { get; set; }
            public int? faixagiro1 { get; set; }
            public int? faixagiro2 { get; set; }
            public int? faixagiro3 { get; set; }
            public int? faixagiro4 { get; set; }
            public int? faixagiro5 { get; set; }
            public int? tempo_movimento { get; set; }
            public int? tempo_movimento1 { get; set; }
            public int? tempo_movimento2 { get; set; }
            public int? tempo_movimento3 { get; set; }
            public int? tempo_movimento4 { get; set; }
            public int tempoparado { get; set; }
            public int? tempototal { get; set; }
            /// <summary>
            /// Set from tempototal of the first row of each in-memory group, in query order.
            /// </summary>
            public int? tempoprimeirogomo { get; set; }
            /// <summary>
            /// Set from tempototal of the last row of each in-memory group, in query order.
            /// </summary>
            public int? tempoultimogomo { get; set; }
            public int? tempofaixaverde { get; set; }
            public int? tempofaixavermelha { get; set; }
            public int variacao_mais3 { get; set; }
            public int variacao_menos3 { get; set; }
            public int variacao_somatorio { get; set; }
            /// <summary>
            /// The listing methods set datainicio to the group's earliest dataHora and datafinal to
            /// its latest; datafim is not written by them.
            /// </summary>
            public DateTime? datainicio { get; set; }
            public DateTime? datafim { get; set; }
            public DateTime? datafinal { get; set; }
            public int tempomotorparado { get; set; }
            public int setup { get; set; }
            /// <summary>
            /// The first sort key in both listing methods and part of every grouping key. It is
            /// compared with ordinary string equality, so two null codes count as equal.
            /// </summary>
            public string codigo_agrupador { get; set; }
            public int codigo_alarme { get; set; }

            /// <summary>
            /// Holds the MIN over the view rows of each SQL group, and the listing methods then sum
            /// it across each in-memory group.
            /// </summary>
            public int? qtde_freio_pe { get; set; }
            public decimal? hodometrocalc { get; set; }
            /// <summary>
            /// Sourced from the view's tempo_faixa_verde column in the three listing queries.
            /// </summary>
            public int? tempodentrofaixaverde { get; set; }

            public int qtde_freio_pedentro { get; set; }
            public decimal hodometrocalcdentro { get; set; }

            public int? qtde_freio_estacionamento { get; set; }

            /// <summary>
            /// The earliest m.dataHora of a query row; its minimum and maximum across a group
            /// become datainicio and datafinal.
            /// </summary>
            public DateTime? dataHora { get; set; }

            /// <summary>
            /// Written together with alarme_impacto by the per-vehicle helpers for alarm code 1.
            /// The same pattern holds for each codigo_veiculo_* and alarme_* pair below, with the
            /// codes given in the helpers' switches.
            /// </summary>
            public int? codigo_veiculo_impacto { get; set; }
            public InformacaoAlarmeView alarme_impacto { get; set; }
            public int? codigo_veiculo_estresse_lc { get; set; }
            public InformacaoAlarmeView alarme_estresse_lc { get; set; }
            public int? codigo_veiculo_estresse_lc_dc { get; set; }
            public InformacaoAlarmeView alarme_estresse_lc_dc { get; set; }
            public int? codigo_veiculo_excesso_velocidade { get; set; }
            public InformacaoAlarmeView alarme_excesso_velocidade { get; set; }
            public int? codigo_veiculo_excesso_faixa_velocidade { get; set; }
            public InformacaoAlarmeView alarme_excesso_faixa_velocidade { get; set; }
            public int? codigo_veiculo_excesso_faixa_vermelha { get; set; }
            public InformacaoAlarmeView alarme_excesso_faixa_vermelha { get; set; }
            public int? codigo_veiculo_ocioso { get; set; }
            public InformacaoAlarmeView alarme_ocioso { get; set; }
            public int? codigo_veiculo_excesso_faixa_verde { get; set; }
            public InformacaoAlarmeView alarme_excesso_faixa_verde { get; set; }
            public int? codigo_veiculo_excesso_pedal_freio { get; set; }
            public InformacaoAlarmeView alarme_excesso_pedal_freio { get; set; }
            public int? codigo_veiculo_excesso_nos_rpm { get; set; }
            public InformacaoAlarmeView alarme_excesso_rpm_nos { get; set; }
            public int? codigo_veiculo_excesso_nos_hodometro { get; set; }
            public InformacaoAlarmeView alarme_excesso_hodometro_nos { get; set; }
        }

        /// <summary>
        /// Typed alarm summary built in the two checkvalue "1" branches and read back dynamically
        /// by the helpers. Neither projection assigns toleranciaduracao, so it reaches
        /// tempo_estouro as null.
        /// </summary>
        [Serializable]
        public class AlarmesAux
        {
            /// <summary>
            /// Non-nullable, while TelemetriaAux.operacao is int?, so row lookups compare the two
            /// with lifted equality.
            /// </summary>
            public int operacao { get; set; }
            public string descricaoOperacao { get; set; }
            public string descricao { get; set; }
            /// <summary>
            /// The helpers subtract toleranciaquantidade from this sum to get infracao.
            /// </summary>
            public int quantidade_vezes { get; set; }
            public decimal? permitido { get; set; }
            /// <summary>
            /// Holds the group maximum, and the helpers multiply infracao by it to get pontuacao.
            /// </summary>
            public decimal? peso { get; set; }
            public int duracao { get; set; }
            public int? toleranciaquantidade { get; set; }
            public int? toleranciaduracao { get; set; }
            /// <summary>
            /// Stays 0 when the consolidated projection leaves it out; only the per-vehicle helper
            /// copies it into the row.
            /// </summary>
            public int codigo_veiculo { get; set; }
            public string codigo_agrupador { get; set; }
            /// <summary>
            /// Chooses the slot in the helpers' switch, and codes without a case are ignored.
            /// </summary>
            public int codigo_alarme { get; set; }
        }

    }
}
