/*
 * Builds a ranking report from telemetry and alarm rows. It reads a date range, a grouping type
 * and paging values from _filtro, then splits the range into whole days and partial edge hours.
 * For the chosen grouping (vehicle, driver, or one of two groupings) it loads rows from hour-level
 * and day-level sources and sums them per operation and grouping key. It computes an efficiency
 * percentage, subtracts alarm penalties to get a score, and sorts the results. Depending on
 * ranking_sintetico, it builds either one grid per operation or one merged grid, and wraps the
 * grids in a paged view model. Along the way it adds date filters to _filtro and removes "data",
 * so it changes shared filter state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Components.Grid.Interfaces;
using System.Linq.Expressions;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Specifications.Relatorios;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public partial class TelemetriaPorHora : Services
    {
        /// <summary>
        /// Returns null when no grouped telemetry row survives the filtering below. Otherwise it
        /// returns a PagesBaseViewModel holding one page per operation, or one synthetic page. When
        /// export is true, the operacaoPagina restriction is not applied, so every operation keeps
        /// its grid.
        /// </summary>
        private IViewModel GetDataRanking(bool export)
        {
            // aux holds the report range, the page operation, the km cut and the parsed type. Its
            // dataInicio and dataFim are also captured by the alarm projection expressions, where
            // they pick the weight record in force over the whole range.
            sw aux = new sw();
            // Each grid built below gets its own view model, and all of them are appended here in
            // build order.
            List<IBaseViewModel> lstViewModels = new List<IBaseViewModel>();            

            // tipo starts as the raw filter text and is compared against the TIPO_ constants
            // later. It is replaced only when it parses as a positive integer and a binding with a
            // known campo_telemetria is found for the operation.
            var tipo = _filtro.PegarValorCampo("tipo");

            // Both ends come from the "data" field: the first value is the start and the second is
            // the end. Both keep their hour parts, and those hours drive the splitting below.
            aux.dataInicio = Convert.ToDateTime(_filtro.PegarValorCampo("data"));
            aux.dataFim = Convert.ToDateTime(_filtro.PegarValor2Campo("data"));

            // These four values cut a long range into parts. dataInicial and dataInicialNull bound
            // the whole-day stretch, while dataFinal and dataFinalNull mark where the partial
            // first day ends and the partial last day begins. A null dataFinal or dataFinalNull
            // means that edge needs no separate hour-level window.
            DateTime? dataInicial = null;
            DateTime? dataFinal = null;
            DateTime? dataInicialNull = null;
            DateTime? dataFinalNull = null;
            
            // A start that is not at hour 0, in a range of at least 48 hours, leaves a partial
            // first day. Example: a start at 14:00 on day D plus one day minus 14 hours gives
            // dataInicial = D+1 00:00, and dataFinal = D 23:00. The hours from 14:00 to 23:00 are
            // then read hour by hour, and whole days begin at the next midnight.
            if(aux.dataInicio.Hour != 0 && (aux.dataFim - aux.dataInicio).TotalHours >= 48){
                dataInicial = aux.dataInicio.AddDays(1).AddHours(aux.dataInicio.Hour * -1);
                // The 23:00 time is built by appending text to the short date string and parsing
                // it back. The round trip therefore relies on the current culture's short date
                // format being one that Convert.ToDateTime accepts.
                dataFinal = Convert.ToDateTime(aux.dataInicio.ToShortDateString() + " 23:00:00");
            }else{
                // For a range under 48 hours or a start at hour 0, the day stretch begins at the
                // requested start.
                dataInicial = aux.dataInicio;
            }

            // Mirrors the start case at the other end: an end hour other than 23, in a range of at
            // least 48 hours, leaves a partial last day. Example: an end at 10:00 on day E gives
            // dataInicialNull = E-1 23:00, which closes the day stretch. It also gives
            // dataFinalNull = E 00:00, from which the hours up to 10:00 are read hour by hour.
            if(aux.dataFim.Hour != 23 && (aux.dataFim - aux.dataInicio).TotalHours >= 48){
                dataInicialNull = Convert.ToDateTime(aux.dataFim.AddDays(-1).ToShortDateString() + " 23:00:00");
                dataFinalNull = Convert.ToDateTime(aux.dataFim.ToShortDateString() + " 00:00:00");
            }else{
                // Otherwise the day stretch runs to the requested end. For ranges under 48 hours,
                // dataInicialNull is simply the end used by the hour filter below.
                dataInicialNull = aux.dataFim;
            }

            
            // entre turns on the day-level sources and ignorarTelemetriaHora turns on the
            // hour-level sources. When both are true, rows from both are appended to the same
            // lists and summed together later.
            bool entre = false;
            bool ignorarTelemetriaHora = false;
            // Day-level rows are read for any range of 48 hours or more, and for a shorter range
            // that starts at hour 0 and ends at hour 23. The "dataDia" filter spans dataInicial to
            // dataInicialNull, so for a long range with partial edges it covers only the whole
            // days between them.
            if((aux.dataFim - aux.dataInicio).TotalHours >= 48 || (aux.dataInicio.Hour == 0 && aux.dataFim.Hour == 23)){
                entre = true;
                _filtro.AddFiltro("dataDia", Convert.ToDateTime(dataInicial).ToString(), Convert.ToDateTime(dataInicialNull).ToString(), "entre");
            }

            // Hour-level rows are needed when either edge was split off above, or when a range
            // under 48 hours does not run from hour 0 to hour 23. Example: 08:00 to 18:00 on one
            // day sets only this flag, while 00:00 to 23:00 on one day sets only entre.
            if((dataFinal != null || dataFinalNull != null) || ((aux.dataFim - aux.dataInicio).TotalHours < 48 && (aux.dataInicio.Hour != 0 || aux.dataFim.Hour != 23))){
                ignorarTelemetriaHora = true;
                // Under 48 hours no edge values were set, so the "dataHora" filter spans the full
                // requested start to end. For longer ranges no "dataHora" filter is added; the
                // edge windows are passed as DataEntre specifications in each branch instead.
                if((aux.dataFim - aux.dataInicio).TotalHours < 48)
                    _filtro.AddFiltro("dataHora", Convert.ToDateTime(dataInicial).ToString(), Convert.ToDateTime(dataInicialNull).ToString(), "entre");
            }

            // "data" is removed only after both ends have been read from it and the derived day
            // and hour filters have been added.
            _filtro.RemoveCampo("data");
            // operacaoPagina stays null when the filter has no "operacaoPagina" value. A null
            // value disables the per-operation selection further down.
            aux.operacaoPagina = null;
            if (_filtro.CampoContemValor("operacaoPagina"))
                aux.operacaoPagina = Convert.ToInt32(_filtro.PegarValorCampo("operacaoPagina"));

            // The km cut defaults to 0. It is replaced only when "km_corte" is present and not
            // empty, and a non-numeric value makes Convert.ToDecimal throw.
            aux.kmCorte = System.Convert.ToDecimal(0);

            if(_filtro.CampoContemValor("km_corte")
                && !string.IsNullOrEmpty(_filtro.PegarValorCampo("km_corte"))
            )
                aux.kmCorte = System.Convert.ToDecimal(_filtro.PegarValorCampo("km_corte"));

            // A tipo that parses as a positive integer is read as a binding table code rather than
            // one of the TIPO_ constants. The operation's binding then resolves it to one of those
            // constants.
            if (int.TryParse(tipo, out aux.intTipo) && aux.intTipo > 0)
            {
                // Convert.ToInt32 throws on non-numeric text, so a numeric tipo needs a numeric
                // "operacao" value in the filter.
                var operacao = Convert.ToInt32(_filtro.PegarValorCampo("operacao"));

                 // Busca vinculação de telemetria para resolver se o código é agrupamento1/2 ou outro campo
                Expression<Func<OperacoesVinculacoesTabelas, bool>> where = x => x.codigo_operacoes.Equals(operacao) && x.codigo_vinculacoes_tabelas.Equals(aux.intTipo);
                // Only the first matching binding is used when several rows share the same
                // operation and code.
                OperacoesVinculacoesTabelas vinculacaoTelemetria = operacoesVinculacoesTabelas.List(where).FirstOrDefault();
                // If no binding is found, or campo_telemetria is outside 1 to 4, tipo keeps its
                // numeric text. No branch below then matches, both lists stay empty, and the
                // method returns null at the empty check.
                if (vinculacaoTelemetria == null) { }
                else if (vinculacaoTelemetria.campo_telemetria == 1) { tipo = TIPO_VEICULO; } // Veiculo
                else if (vinculacaoTelemetria.campo_telemetria == 2) { tipo = TIPO_MOTORISTA; } // Motorista

                else if (vinculacaoTelemetria.campo_telemetria == 3) { tipo = TIPO_AGRUPAMENTO1; } // agrupamento1
                else if (vinculacaoTelemetria.campo_telemetria == 4) { tipo = TIPO_AGRUPAMENTO2; } // agrupamento2
            }
            // rotulo becomes the header of the description column in every grid, detailed or
            // synthetic.
            string rotulo = string.Empty;
            // Hour-level and day-level rows of every branch are appended to these two lists, so
            // the grouping step sees them as one set.
            List<TelemetriaAux> lstTelemetria = new List<TelemetriaAux>();            
            List<AlarmesAux> lstAlarmes = new List<AlarmesAux>();            

            // Operations are loaded in full so each per-operation grid can show its description.
            // Alarm descriptions are loaded in full because the scoring loop looks up each alarm
            // by operation and code.
            var lstOperacoes = operacoes.List().ToList();
            // lstAgrupadores maps a grouping code, as text, to the description, matricula and
            // codigoEmpresa used in the rows. A key missing from it drops the ranking row.
            var lstAgrupadores = new List<Agrupadores>();
            var lstDescricaoAlarmesOperacao = descricaoAlarmesOperacao.List().ToList();
            
            // Each of the four branches follows the same pattern with its own sources. It fills
            // lstAgrupadores, optionally appends hour-level rows, then optionally appends
            // day-level rows. Every row is mapped into TelemetriaAux or AlarmesAux, with
            // codigo_agrupador set to that branch's grouping key as text.
            if (tipo.Equals(TIPO_VEICULO))
            {
                rotulo = "Veículo";
                // The vehicle description joins identifier, plate and description with " / ". The
                // grids later split it on '/' into three columns, so the layout relies on none of
                // the three parts containing a slash.
                lstAgrupadores = veiculos.List<Agrupadores>(x => new Agrupadores { codigo = x.codigo.ToString(), descricao = x.identificador + " / " + x.placa + " / " + x.descricao }).ToList();

                // Hour-level rows are read only when the hour flag was set from the range above.
                if(ignorarTelemetriaHora){
                    // The projection is built once and reused by the one or two queries below. For
                    // vehicles, the grouping key is the vehicle code converted to text so it
                    // matches Agrupadores.codigo.
                    Expression<Func<TelemetriaHro, TelemetriaAux>> selecaoTelemetria = x => new TelemetriaAux {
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
                        };
                    // permitido and peso come from the first weight record that starts on or
                    // before the report start and either has no end or ends on or after the report
                    // end. Both values are reset and chosen again in memory during scoring.
                    Expression<Func<AlarmesHroTelemetria, AlarmesAux>> selecaoAlarmes = x => new AlarmesAux
                        {
                            codigo_veiculo = x.codigo_veiculo,
                            codigo_agrupador = x.codigo_veiculo.ToString(),
                            operacao = x.codigo_operacao,
                            datahora = x.datahora,
                            descricaoOperacao = x.Operacao.descricao,
                            codigo_alarme = x.codigoalarme,
                            descricao = x.DescricaoAlarmesOperacao.descricao,
                            permitido = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= aux.dataInicio && (p.data_fim == null || p.data_fim >= aux.dataFim)).Select(p => p.permitido).FirstOrDefault(),
                            peso = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= aux.dataInicio && (p.data_fim == null || p.data_fim >= aux.dataFim)).Select(p => p.peso).FirstOrDefault(),
                            toleranciaquantidade = x.DescricaoAlarmesOperacao.toleranciaquantidade,
                            quantidade_vezes = x.quantidade,
                            duracao = x.duracao
                        };

                    // When both edge values are null the range is under 48 hours, and its window
                    // is already in the "dataHora" filter. One query per source is then enough.
                    if(dataFinal == null && dataFinalNull == null){
                        lstTelemetria.AddRange(telemetriaHro.Find<TelemetriaAux>(getEspecifications(), selecaoTelemetria));
                        lstAlarmes.AddRange(alarmesHroTelemetria.Find<AlarmesAux>(getEspecificationsAlarmesHroTelemetria(), selecaoAlarmes));
                    }else{
                        // Head window: from the requested start to dataFinal, which is 23:00 of
                        // the first day. It is combined with the base specification using And.
                        if(dataFinal != null){
                            lstTelemetria.AddRange(telemetriaHro.Find<TelemetriaAux>(getEspecifications().And(EspecificacaoTelemetriaHro.DataEntre(aux.dataInicio, Convert.ToDateTime(dataFinal))), selecaoTelemetria));
                            lstAlarmes.AddRange(alarmesHroTelemetria.Find<AlarmesAux>(getEspecificationsAlarmesHroTelemetria().And(EspecificacaoAlarmesHroTelemetria.DataEntre(aux.dataInicio, Convert.ToDateTime(dataFinal))), selecaoAlarmes));
                        }

                        // Tail window: from dataFinalNull, which is 00:00 of the last day, to the
                        // requested end. For a long range with two partial edges, both windows run
                        // and their rows are appended to the same lists.
                        if(dataFinalNull != null){
                            lstTelemetria.AddRange(telemetriaHro.Find<TelemetriaAux>(getEspecifications().And(EspecificacaoTelemetriaHro.DataEntre(Convert.ToDateTime(dataFinalNull), aux.dataFim)), selecaoTelemetria));
                            lstAlarmes.AddRange(alarmesHroTelemetria.Find<AlarmesAux>(getEspecificationsAlarmesHroTelemetria().And(EspecificacaoAlarmesHroTelemetria.DataEntre(Convert.ToDateTime(dataFinalNull), aux.dataFim)), selecaoAlarmes));
                        }
                    }
                }

                // Day-level rows come from the day source's own specification builder. They are
                // appended after any hour-level rows, so the grouping step sums both kinds for the
                // same key.
                if (entre) {
                    // Uses the same field mapping as the hour-level projection, applied to the
                    // day-level vehicle source.
                    lstTelemetria.AddRange(telemetriaRo.Find<TelemetriaAux>(getEspecificationsTelemetriaRo(),
                    x => new TelemetriaAux {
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
                    }));
                    // Day-level alarms use the same mapping and the same weight-record validity
                    // rule as the hour-level alarm projection.
                    lstAlarmes.AddRange(
                    alarmesRoTelemetria.Find<AlarmesAux>(getEspecificationsAlarmesRoTelemetria(),
                    x => new AlarmesAux
                    {
                        codigo_veiculo = x.codigo_veiculo,
                        codigo_agrupador = x.codigo_veiculo.ToString(),
                        operacao = x.codigo_operacao,
                        datahora = x.datahora,
                        descricaoOperacao = x.Operacao.descricao,
                        codigo_alarme = x.codigoalarme,
                        descricao = x.DescricaoAlarmesOperacao.descricao,
                        permitido = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= aux.dataInicio && (p.data_fim == null || p.data_fim >= aux.dataFim)).Select(p => p.permitido).FirstOrDefault(),
                        peso = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= aux.dataInicio && (p.data_fim == null || p.data_fim >= aux.dataFim)).Select(p => p.peso).FirstOrDefault(),
                        toleranciaquantidade = x.DescricaoAlarmesOperacao.toleranciaquantidade,
                        quantidade_vezes = x.quantidade,
                        duracao = x.duracao
                    }));
                }
            }
            else if (tipo.Equals(TIPO_MOTORISTA))
            {
                // Driver branch: the grouping key is the driver code. codigoEmpresa is carried
                // along so the synthetic ranking can keep apart equal driver codes that have
                // different codigoEmpresa values.
                rotulo = "Motorista";
                // matricula and codigoEmpresa are filled only in this branch. For other types they
                // stay at their defaults, so the synthetic merge key reduces to the identifier
                // plus that default.
                lstAgrupadores = motoristas.List<Agrupadores>(x => new Agrupadores { codigo = x.codigo.ToString(), descricao = x.nome, matriculaMotorista = x.matricula, codigoEmpresa = x.codigoempresa }).ToList();

                if(ignorarTelemetriaHora){
                    // Unlike the vehicle branch, codigo_agrupador is taken directly from
                    // codigo_motorista, and codigoEmpresa is also mapped.
                    Expression<Func<TelemetriaHrom, TelemetriaAux>> selecaoTelemetria = x => new TelemetriaAux {
                            operacao = x.codigo_operacao,
                            codigo_veiculo = x.codigo_veiculo,
                            codigo_agrupador = x.codigo_motorista,
                            codigoEmpresa = x.codigoempresa,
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
                        };
                    // Driver alarms are keyed by codigo_motorista, so they match the driver
                    // telemetry groups in the scoring loop.
                    Expression<Func<AlarmesHromTelemetria, AlarmesAux>> selecaoAlarmes = x => new AlarmesAux
                        {
                            codigo_veiculo = x.codigo_veiculo,
                            codigo_agrupador = x.codigo_motorista,
                            operacao = x.codigo_operacao,
                            datahora = x.datahora,
                            descricaoOperacao = x.Operacao.descricao,
                            codigo_alarme = x.codigoalarme,
                            descricao = x.DescricaoAlarmesOperacao.descricao,
                            permitido = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= aux.dataInicio && (p.data_fim == null || p.data_fim >= aux.dataFim)).Select(p => p.permitido).FirstOrDefault(),
                            peso = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= aux.dataInicio && (p.data_fim == null || p.data_fim >= aux.dataFim)).Select(p => p.peso).FirstOrDefault(),
                            toleranciaquantidade = x.DescricaoAlarmesOperacao.toleranciaquantidade,
                            quantidade_vezes = x.quantidade,
                            duracao = x.duracao
                        };

                    // Applies the same single-window or head/tail split as the vehicle branch,
                    // using the driver hour-level sources and their specification builders.
                    if(dataFinal == null && dataFinalNull == null){
                        lstTelemetria.AddRange(telemetriaHrom.Find<TelemetriaAux>(getEspecificationsTelemetriaHrom(), selecaoTelemetria));
                        lstAlarmes.AddRange(alarmesHromTelemetria.Find<AlarmesAux>(getEspecificationsAlarmesHromTelemetria(), selecaoAlarmes));
                    }else{
                        if(dataFinal != null){
                            lstTelemetria.AddRange(telemetriaHrom.Find<TelemetriaAux>(getEspecificationsTelemetriaHrom().And(EspecificacaoTelemetriaHrom.DataEntre(aux.dataInicio, Convert.ToDateTime(dataFinal))), selecaoTelemetria));
                            lstAlarmes.AddRange(alarmesHromTelemetria.Find<AlarmesAux>(getEspecificationsAlarmesHromTelemetria().And(EspecificacaoAlarmesHromTelemetria.DataEntre(aux.dataInicio, Convert.ToDateTime(dataFinal))), selecaoAlarmes));
                        }

                        if(dataFinalNull != null){
                            lstTelemetria.AddRange(telemetriaHrom.Find<TelemetriaAux>(getEspecificationsTelemetriaHrom().And(EspecificacaoTelemetriaHrom.DataEntre(Convert.ToDateTime(dataFinalNull), aux.dataFim)), selecaoTelemetria));
                            lstAlarmes.AddRange(alarmesHromTelemetria.Find<AlarmesAux>(getEspecificationsAlarmesHromTelemetria().And(EspecificacaoAlarmesHromTelemetria.DataEntre(Convert.ToDateTime(dataFinalNull), aux.dataFim)), selecaoAlarmes));
                        }
                    }
                }

                // Driver day-level rows also carry codigoEmpresa, which joins codigo_agrupador in
                // the synthetic merge key.
                if (entre) {
                    lstTelemetria.AddRange(telemetriaRom.Find<TelemetriaAux>(getEspecificationsTelemetriaRom(),
                    x => new TelemetriaAux {
                        operacao = x.codigo_operacao,
                        codigo_veiculo = x.codigo_veiculo,
                        codigoEmpresa = x.codigoempresa,
                        codigo_agrupador = x.codigo_motorista,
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
                    }));
                    // Day-level driver alarms are appended to the same list as the hour-level ones
                    // and summed with them per key, operation and alarm code.
                    lstAlarmes.AddRange(
                    alarmesRomTelemetria.Find<AlarmesAux>(getEspecificationsAlarmesRomTelemetria(),
                    x => new AlarmesAux
                    {
                        codigo_veiculo = x.codigo_veiculo,
                        codigo_agrupador = x.codigo_motorista,
                        operacao = x.codigo_operacao,
                        datahora = x.datahora,
                        descricaoOperacao = x.Operacao.descricao,
                        codigo_alarme = x.codigoalarme,
                        descricao = x.DescricaoAlarmesOperacao.descricao,
                        permitido = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= aux.dataInicio && (p.data_fim == null || p.data_fim >= aux.dataFim)).Select(p => p.permitido).FirstOrDefault(),
                        peso = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= aux.dataInicio && (p.data_fim == null || p.data_fim >= aux.dataFim)).Select(p => p.peso).FirstOrDefault(),
                        toleranciaquantidade = x.DescricaoAlarmesOperacao.toleranciaquantidade,
                        quantidade_vezes = x.quantidade,
                        duracao = x.duracao
                    }));
                }
            }
            else if (tipo.Equals(TIPO_AGRUPAMENTO1))
            {
                // First grouping branch. Both grouping branches read their descriptions from the
                // same agrupamento source, so codes from either grouping are looked up in one
                // list.
                rotulo = "Agrupamento 1";
                lstAgrupadores = agrupamento.List<Agrupadores>(x => new Agrupadores { codigo = x.codigo.ToString(), descricao = x.descricao }).ToList();

                if(ignorarTelemetriaHora){
                    // The grouping key is the row's agrupamento1 value.
                    Expression<Func<TelemetriaHroa1, TelemetriaAux>> selecaoTelemetria = x => new TelemetriaAux {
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
                        };
                    Expression<Func<AlarmesHroa1Telemetria, AlarmesAux>> selecaoAlarmes = x => new AlarmesAux
                        {
                            codigo_veiculo = x.codigo_veiculo,
                            codigo_agrupador = x.agrupamento1,
                            operacao = x.codigo_operacao,
                            datahora = x.datahora,
                            descricaoOperacao = x.Operacao.descricao,
                            codigo_alarme = x.codigoalarme,
                            descricao = x.DescricaoAlarmesOperacao.descricao,
                            permitido = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= aux.dataInicio && (p.data_fim == null || p.data_fim >= aux.dataFim)).Select(p => p.permitido).FirstOrDefault(),
                            peso = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= aux.dataInicio && (p.data_fim == null || p.data_fim >= aux.dataFim)).Select(p => p.peso).FirstOrDefault(),
                            toleranciaquantidade = x.DescricaoAlarmesOperacao.toleranciaquantidade,
                            quantidade_vezes = x.quantidade,
                            duracao = x.duracao
                        };

                    // Applies the same head/tail window logic as the vehicle branch, against the
                    // first grouping's hour-level sources.
                    if(dataFinal == null && dataFinalNull == null){
                        lstTelemetria.AddRange(telemetriaHroa1.Find<TelemetriaAux>(getEspecificationsTelemetriaHroa1(), selecaoTelemetria));
                        lstAlarmes.AddRange(alarmesHroa1Telemetria.Find<AlarmesAux>(getEspecificationsAlarmesHroa1Telemetria(), selecaoAlarmes));
                    }else{
                        if(dataFinal != null){
                            lstTelemetria.AddRange(telemetriaHroa1.Find<TelemetriaAux>(getEspecificationsTelemetriaHroa1().And(EspecificacaoTelemetriaHroa1.DataEntre(aux.dataInicio, Convert.ToDateTime(dataFinal))), selecaoTelemetria));
                            lstAlarmes.AddRange(alarmesHroa1Telemetria.Find<AlarmesAux>(getEspecificationsAlarmesHroa1Telemetria().And(EspecificacaoAlarmesHroa1Telemetria.DataEntre(aux.dataInicio, Convert.ToDateTime(dataFinal))), selecaoAlarmes));
                        }

                        if(dataFinalNull != null){
                            lstTelemetria.AddRange(telemetriaHroa1.Find<TelemetriaAux>(getEspecificationsTelemetriaHroa1().And(EspecificacaoTelemetriaHroa1.DataEntre(Convert.ToDateTime(dataFinalNull), aux.dataFim)), selecaoTelemetria));
                            lstAlarmes.AddRange(alarmesHroa1Telemetria.Find<AlarmesAux>(getEspecificationsAlarmesHroa1Telemetria().And(EspecificacaoAlarmesHroa1Telemetria.DataEntre(Convert.ToDateTime(dataFinalNull), aux.dataFim)), selecaoAlarmes));
                        }
                    }
                }

                if (entre) {
                    // Day-level rows for the first grouping, keyed by agrupamento1 like the
                    // hour-level rows.
                    lstTelemetria.AddRange(telemetriaRoa1.Find<TelemetriaAux>(getEspecificationsTelemetriaRoa1(),
                    x => new TelemetriaAux {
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
                    }));
                    lstAlarmes.AddRange(
                        alarmesRoa1Telemetria.Find<AlarmesAux>(getEspecificationsAlarmesRoa1Telemetria(),
                        x => new AlarmesAux
                        {
                            codigo_veiculo = x.codigo_veiculo,
                            codigo_agrupador = x.agrupamento1,
                            operacao = x.codigo_operacao,
                            datahora = x.datahora,
                            descricaoOperacao = x.Operacao.descricao,
                            codigo_alarme = x.codigoalarme,
                            descricao = x.DescricaoAlarmesOperacao.descricao,
                            permitido = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= aux.dataInicio && (p.data_fim == null || p.data_fim >= aux.dataFim)).Select(p => p.permitido).FirstOrDefault(),
                            peso = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= aux.dataInicio && (p.data_fim == null || p.data_fim >= aux.dataFim)).Select(p => p.peso).FirstOrDefault(),
                            toleranciaquantidade = x.DescricaoAlarmesOperacao.toleranciaquantidade,
                            quantidade_vezes = x.quantidade,
                            duracao = x.duracao
                        })
                    );
                }
            }
            else if (tipo.Equals(TIPO_AGRUPAMENTO2))
            {
                // Second grouping branch. It uses the same agrupamento description list as the
                // first grouping.
                rotulo = "Agrupamento 2";
                lstAgrupadores = agrupamento.List<Agrupadores>(x => new Agrupadores { codigo = x.codigo.ToString(), descricao = x.descricao }).ToList();

                if(ignorarTelemetriaHora){
                    // The grouping key is the row's agrupamento2 value.
                    Expression<Func<TelemetriaHroa2, TelemetriaAux>> selecaoTelemetria = x => new TelemetriaAux {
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
                        };
                    Expression<Func<AlarmesHroa2Telemetria, AlarmesAux>> selecaoAlarmes = x => new AlarmesAux
                        {
                            codigo_veiculo = x.codigo_veiculo,
                            codigo_agrupador = x.agrupamento2,
                            operacao = x.codigo_operacao,
                            datahora = x.datahora,
                            descricaoOperacao = x.Operacao.descricao,
                            codigo_alarme = x.codigoalarme,
                            descricao = x.DescricaoAlarmesOperacao.descricao,
                            permitido = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= aux.dataInicio && (p.data_fim == null || p.data_fim >= aux.dataFim)).Select(p => p.permitido).FirstOrDefault(),
                            peso = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= aux.dataInicio && (p.data_fim == null || p.data_fim >= aux.dataFim)).Select(p => p.peso).FirstOrDefault(),
                            toleranciaquantidade = x.DescricaoAlarmesOperacao.toleranciaquantidade,
                            quantidade_vezes = x.quantidade,
                            duracao = x.duracao
                        };

                    // Applies the same head/tail window logic against the second grouping's
                    // hour-level sources.
                    if(dataFinal == null && dataFinalNull == null){
                        lstTelemetria.AddRange(telemetriaHroa2.Find<TelemetriaAux>(getEspecificationsTelemetriaHroa2(), selecaoTelemetria));
                        lstAlarmes.AddRange(alarmesHroa2Telemetria.Find<AlarmesAux>(getEspecificationsAlarmesHroa2Telemetria(), selecaoAlarmes));
                    }else{
                        if(dataFinal != null){
                            lstTelemetria.AddRange(telemetriaHroa2.Find<TelemetriaAux>(getEspecificationsTelemetriaHroa2().And(EspecificacaoTelemetriaHroa2.DataEntre(aux.dataInicio, Convert.ToDateTime(dataFinal))), selecaoTelemetria));
                            lstAlarmes.AddRange(alarmesHroa2Telemetria.Find<AlarmesAux>(getEspecificationsAlarmesHroa2Telemetria().And(EspecificacaoAlarmesHroa2Telemetria.DataEntre(aux.dataInicio, Convert.ToDateTime(dataFinal))), selecaoAlarmes));
                        }

                        if(dataFinalNull != null){
                            lstTelemetria.AddRange(telemetriaHroa2.Find<TelemetriaAux>(getEspecificationsTelemetriaHroa2().And(EspecificacaoTelemetriaHroa2.DataEntre(Convert.ToDateTime(dataFinalNull), aux.dataFim)), selecaoTelemetria));
                            lstAlarmes.AddRange(alarmesHroa2Telemetria.Find<AlarmesAux>(getEspecificationsAlarmesHroa2Telemetria().And(EspecificacaoAlarmesHroa2Telemetria.DataEntre(Convert.ToDateTime(dataFinalNull), aux.dataFim)), selecaoAlarmes));
                        }
                    }
                }

                if(entre) {
                    // Day-level rows for the second grouping, keyed by agrupamento2.
                    lstTelemetria.AddRange(telemetriaRoa2.Find<TelemetriaAux>(getEspecificationsTelemetriaRoa2(),
                    x => new TelemetriaAux {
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
                    }));
                    lstAlarmes.AddRange(
                        alarmesRoa2Telemetria.Find<AlarmesAux>(getEspecificationsAlarmesRoa2Telemetria(),
                        x => new AlarmesAux
                        {
                            codigo_veiculo = x.codigo_veiculo,
                            codigo_agrupador = x.agrupamento2,
                            operacao = x.codigo_operacao,
                            datahora = x.datahora,
                            descricaoOperacao = x.Operacao.descricao,
                            codigo_alarme = x.codigoalarme,
                            descricao = x.DescricaoAlarmesOperacao.descricao,
                            permitido = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= aux.dataInicio && (p.data_fim == null || p.data_fim >= aux.dataFim)).Select(p => p.permitido).FirstOrDefault(),
                            peso = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= aux.dataInicio && (p.data_fim == null || p.data_fim >= aux.dataFim)).Select(p => p.peso).FirstOrDefault(),
                            toleranciaquantidade = x.DescricaoAlarmesOperacao.toleranciaquantidade,
                            quantidade_vezes = x.quantidade,
                            duracao = x.duracao
                        })
                    );
                }
            }
            #region Ranking

            // Sums rows per operation and grouping key, so hour and day rows for the same key
            // merge here. Only km, total time and the two green-band times are kept; speed, rpm
            // and brake fields are not carried past this point. codigo_veiculo and codigoEmpresa
            // come from the first row of each group. The sort by key, then operation, fixes the
            // order in which rankings are built before the score sort.
            List<TelemetriaAux> lstTelemetriaAux = lstTelemetria
                .GroupBy(x => new { x.operacao, x.codigo_agrupador })
                .Select(x => new TelemetriaAux
                {
                    operacao = x.Key.operacao,
                    codigo_agrupador = x.Key.codigo_agrupador,
                    codigo_veiculo = x.Select(j => j.codigo_veiculo).FirstOrDefault(),
                    codigoEmpresa = x.Select(j => j.codigoEmpresa).FirstOrDefault(),
                    hodometrocalc = x.Sum(j => j.hodometrocalc),
                    tempototal = x.Sum(j => j.tempototal),
                    tempofaixaverde = x.Sum(j => j.tempofaixaverde),
                    tempodentrofaixaverde = x.Sum(j => j.tempodentrofaixaverde)
                })
                .OrderBy(x => x.codigo_agrupador)
                .ThenBy(x => x.operacao).ToList();
                                                                    
            // Sums alarms per grouping key, operation and alarm code. quantidade_vezes and duracao
            // add up across hour and day rows, while the descriptive fields and the weight values
            // come from the first row of each group.
            List<AlarmesAux> listAlarmesAux = lstAlarmes.GroupBy(x => new { x.codigo_agrupador, x.operacao, x.codigo_alarme })
            .Select(x => new AlarmesAux
            {
                codigo_veiculo = x.Select(j => j.codigo_veiculo).FirstOrDefault(),
                codigo_agrupador = x.Select(j => j.codigo_agrupador).FirstOrDefault(),
                descricaoOperacao = x.Select(j => j.descricaoOperacao).FirstOrDefault(),
                operacao = x.Select(j => j.operacao).FirstOrDefault(),
                datahora = x.Select(j => j.datahora).FirstOrDefault(),
                descricao = x.Select(j => j.descricao).FirstOrDefault(),
                permitido = x.Select(j => j.permitido).FirstOrDefault(),
                peso = x.Select(j => j.peso).FirstOrDefault(),
                toleranciaquantidade = x.Select(j => j.toleranciaquantidade).FirstOrDefault(),
                quantidade_vezes = x.Sum(j => j.quantidade_vezes),
                duracao = x.Sum(j => j.duracao)
            }).ToList();

            // Detailed mode keeps only groups where both total time and in-band time are present,
            // since both feed the efficiency and allowance formulas. Synthetic mode instead drops
            // groups whose key is "0" after trimming.
            if(!ranking_sintetico)
                lstTelemetriaAux = lstTelemetriaAux.Where(a => a.tempototal != null && a.tempodentrofaixaverde != null).ToList();
            else
                {
                    // The distinct keys other than "0" are collected first. RemoveAll then keeps
                    // every row whose key is in that list, and this applies to every type, not
                    // just drivers.
                    var motoristasAgrupados = lstTelemetriaAux.GroupBy(a => a.codigo_agrupador).Select(a => a.Key).Select(m => m).Where(a => a.Trim() != "0").ToList();
                    
                   lstTelemetriaAux.RemoveAll(delegate (TelemetriaAux t){ return !motoristasAgrupados.Contains(t.codigo_agrupador);});
                }

            // When no row survives, the caller gets null instead of an empty page set.
            if (lstTelemetriaAux.Count() == 0)
                return null;

            // Distinct operation codes in ascending order. They define the per-operation grids
            // and, in detailed mode, the "operacoes" list returned to the caller.
            List<int> lstOperacao = lstTelemetriaAux.Select(x => (int)x.operacao).Distinct().OrderBy(x => x).ToList();

            #region pagina
            // operacaoPagina 0 selects the first operation and any negative value selects the
            // last. Example: with operations 3, 7 and 12, an operacaoPagina of -1 selects 12.
            if (aux.operacaoPagina != null && aux.operacaoPagina.Equals(0))
            {
                aux.operacaoPagina = lstOperacao.First();
            }else if (aux.operacaoPagina != null && aux.operacaoPagina < 0)
                {
                    aux.operacaoPagina = lstOperacao.Last();
                }

            var lstOperacaoPag= lstOperacao;

            // A positive page operation narrows both the rows and the operation list to that
            // operation, giving a single grid. Exports skip this step and keep every operation. In
            // detailed mode, a value that matches no operation empties both lists, and no grid is
            // built.
            if (aux.operacaoPagina != null && aux.operacaoPagina > 0 && !export)
            {
                lstTelemetriaAux = lstTelemetriaAux.Where(x => x.operacao == aux.operacaoPagina).ToList();
                lstOperacaoPag = lstOperacaoPag.Where(x => x == aux.operacaoPagina).ToList();
            }

            #endregion

            int pagina = 0;
            // maxPage counts grouped rows after paging. ultimaPagina is set only for the grid
            // whose index equals maxPage - 1.
            int maxPage = lstTelemetriaAux.Count;
            bool lastPage = false;
            List<TelemetriaRanking> lstRanking = new List<TelemetriaRanking>();            

            foreach (var telemetria in lstTelemetriaAux)
            {


                // A row whose key has no entry in lstAgrupadores produces no ranking and is left
                // out of every grid.
                TelemetriaRanking ranking = new TelemetriaRanking();
                var agrupador = lstAgrupadores.FirstOrDefault(x => x.codigo == telemetria.codigo_agrupador);
                if (agrupador != null)
                {
                    ranking.descricao = agrupador.descricao;
                    ranking.matricula = agrupador.matriculaMotorista;
                    ranking.hodometro = telemetria.hodometrocalc;
                    ranking.identificador = telemetria.codigo_agrupador;
                    // Efficiency is in-band time as a percentage of green-band time, with a zero
                    // denominator replaced by 1. Example: 3600 s in band out of 4800 s gives 3600
                    // * 100 / 4800 = 75.
                    ranking.eficiencia = ((decimal)telemetria.tempodentrofaixaverde * 100) / (decimal)(telemetria.tempofaixaverde == 0 ? 1 : telemetria.tempofaixaverde.Value);
                    ranking.tempodentrofaixaverde = telemetria.tempodentrofaixaverde;
                    // inconformidades starts at 0 and collects the penalty of every alarm with the
                    // same key and operation as this row.
                    ranking.inconformidades = 0;
                    ranking.operacao = Convert.ToInt32(telemetria.operacao);
                    ranking.codigoEmpresa = agrupador.codigoEmpresa;

                    foreach (var alarme in listAlarmesAux.Where(a => a.codigo_agrupador == telemetria.codigo_agrupador && a.operacao == telemetria.operacao))
                    {
                        // First requires an alarm description for the operation and code. A
                        // grouped alarm without one raises InvalidOperationException and stops the
                        // report.
                        var descricaoOperacao = lstDescricaoAlarmesOperacao.First(a => a.codigo_operacao == alarme.operacao && a.codigo == alarme.codigo_alarme);

                        // The weight record is chosen again in memory with the same validity rule
                        // as the projections. permitido and peso are reset to 0 first, so an alarm
                        // with no valid record gets an allowance of 0 and a weight of 0.
                        var pesoVigente = descricaoOperacao.AlarmesPesoVigentes.FirstOrDefault(a => a.data_vigencia <= aux.dataInicio && (a.data_fim == null || a.data_fim >= aux.dataFim));

                        alarme.permitido = 0;
                        alarme.peso = 0;

                        if (pesoVigente != null)
                        {
                            if (pesoVigente.permitido != null)
                                alarme.permitido = pesoVigente.permitido;
                        }


                        if (pesoVigente != null) {
                            if (pesoVigente.peso != null)
                                alarme.peso = pesoVigente.peso == null ? (int?)null : pesoVigente.peso;
                        }

                        // "T" marks count-based alarms. The allowance is permitido percent of
                        // total time, passed through Convert.ToInt32, and the excess is the
                        // occurrence count above it. Example: permitido 2 and tempototal 3600 give
                        // an allowance of 72, so 100 occurrences give excedido 28.
                        if (descricaoOperacao.toleranciaquantidade == "T")
                        {
                            alarme.registrado = alarme.quantidade_vezes.ToString();
                            alarme.strPermitido = (Convert.ToInt32((alarme.permitido * telemetria.tempototal / 100))).ToString();
                            alarme.excedido =alarme.quantidade_vezes - Convert.ToInt32((alarme.permitido * telemetria.tempototal / 100));
                            // An excess below zero means the alarm stayed within its allowance.
                            // Clamping it to 0 makes such alarms cost nothing.
                            if (alarme.excedido < 0)
                                alarme.excedido = 0;

                            alarme.strExcedido = alarme.excedido.ToString();
                            if (alarme.peso == null)
                                alarme.peso = 0;

                            // The penalty is weight times excess, divided by green-band time,
                            // times 100. It is computed only when green-band time is positive;
                            // otherwise descontos is left as it was.
                            if (telemetria.tempofaixaverde > 0)
                                alarme.descontos = ((alarme.peso.Value * alarme.excedido) / telemetria.tempofaixaverde.Value) * 100;
                        }
                        else
                        {
                            // Any other tolerance value is duration-based. duracao is in seconds,
                            // the allowance is permitido percent of total time in seconds, and
                            // Util.Horas formats each value as hours. Example: permitido 5 and
                            // tempototal 7200 give an allowance of 360 s, so a duracao of 500 s
                            // gives excedido 140.
                            alarme.registrado = Dashboard.Dominio.Components.Util.Horas(TimeSpan.FromSeconds(alarme.duracao));
                            alarme.strPermitido = Dashboard.Dominio.Components.Util.Horas(TimeSpan.FromSeconds((int)alarme.permitido * (telemetria.tempototal == null ? 0 : telemetria.tempototal.Value) / 100));
                            // A null total time counts as 0. The allowance is then 0, and the
                            // whole recorded duration counts as excess.
                            alarme.excedido = alarme.duracao - (int)alarme.permitido * (telemetria.tempototal == null ? 0 : telemetria.tempototal.Value) / 100;
                            if (alarme.excedido < 0)
                                alarme.excedido = 0;

                            alarme.strExcedido = Dashboard.Dominio.Components.Util.Horas(TimeSpan.FromSeconds((int)alarme.excedido));


                            if (alarme.peso == null)
                                alarme.peso = 0;

                            if (telemetria.tempofaixaverde > 0)
                                alarme.descontos = ((alarme.peso.Value * alarme.excedido) / telemetria.tempofaixaverde.Value) * 100;
                        }

                        // Negative penalties are clamped to 0, so no alarm adds to the score.
                        if (alarme.descontos < 0)
                            alarme.descontos = 0;

                        ranking.inconformidades += alarme.descontos;
                    }


                    // The score is efficiency minus the summed penalties, rounded by formatting
                    // with "N" (two decimals, current culture) and parsing back. Example: 75 -
                    // 1.256 = 73.744, which becomes 73.74. A score below 0 is then raised to 0.
                    ranking.pontuacao = ranking.eficiencia - ranking.inconformidades;
                    ranking.pontuacao = Convert.ToDecimal(ranking.pontuacao.ToString("N"));

                    if (ranking.pontuacao < 0)
                        ranking.pontuacao = 0;

                    lstRanking.Add(ranking);
                }
            }

            // Rows are sorted by descending score, with descending efficiency breaking ties. Both
            // output modes walk rows in this order.
            lstRanking = lstRanking.OrderByDescending(x => x.pontuacao).ThenByDescending(x => x.eficiencia).ToList();

            

            
            // Detailed mode builds one grid per operation in lstOperacaoPag. Each grid holds that
            // operation's rows in the order sorted above.
            if(!ranking_sintetico){
                foreach (var op in lstOperacaoPag)
                {
                    string cssTr1 = "";
                    int posicao = 0;
                    // pont holds the previous row's score. Starting it at 101 means the first row
                    // is counted only when its score is below 101.
                    decimal pont = 101;

                    var gridRanking = new Grid.Grid();
                    gridRanking.CssClass = "tablePersonalBorda";
                    gridRanking.addAttributes("id", "table-grid");
                    gridRanking.addAttributes("width", "100%");

                    // The grid name is the operation code, followed by the operation's description
                    // when that operation is found.
                    var operacao = lstOperacoes.FirstOrDefault(a => a.codigo == op);
                    gridRanking.gridName = op.ToString();

                    if (operacao != null)
                        gridRanking.gridName = gridRanking.gridName + " " + operacao.descricao;                

                    // The header layout depends on the type. Drivers show the identifier as RFID
                    // plus a Matrícula column, vehicles split out Identificador and Placa, and
                    // other types show only Identificador. The column counts match the cells each
                    // row adds below.
                    if (tipo.Equals(TIPO_MOTORISTA))                
                        gridRanking.addHeader(new GridRow() { CssClass = "trPersonalBorda1" }.AddCell(new GridTd { InnerHtml = "Posição", Align = "center", CssClass = "sort seta-cima" }).AddCell(new GridTd { InnerHtml = "RFID", Align = "center", CssClass = "sort" }).AddCell(new GridTd { InnerHtml = "Matrícula", Align = "center", CssClass = "sort" }).AddCell(new GridTd { InnerHtml = rotulo, Align = "center", CssClass = "sort" }).AddCell(new GridTd { InnerHtml = "Eficiência", Align = "center", CssClass = "sort" }).AddCell(new GridTd { InnerHtml = "Inconformidades", Align = "center", CssClass = "sort" }).AddCell(new GridTd { InnerHtml = "Pontuação", Align = "center", CssClass = "sort" }).AddCell(new GridTd { InnerHtml = "KM Percorrido", Align = "center", CssClass = "sort" }));            
                    else if (tipo.Equals(TIPO_VEICULO))
                        gridRanking.addHeader(new GridRow() { CssClass = "trPersonalBorda1" }.AddCell(new GridTd { InnerHtml = "Posição", Align = "center", CssClass = "sort seta-cima" }).AddCell(new GridTd { InnerHtml = "Identificador", Align = "center", CssClass = "sort" }).AddCell(new GridTd { InnerHtml = "Placa", Align = "center", CssClass = "sort" }).AddCell(new GridTd { InnerHtml = rotulo, Align = "center", CssClass = "sort" }).AddCell(new GridTd { InnerHtml = "Eficiência", Align = "center", CssClass = "sort" }).AddCell(new GridTd { InnerHtml = "Inconformidades", Align = "center", CssClass = "sort" }).AddCell(new GridTd { InnerHtml = "Pontuação", Align = "center", CssClass = "sort" }).AddCell(new GridTd { InnerHtml = "KM Percorrido", Align = "center", CssClass = "sort" }));
                    else
                        gridRanking.addHeader(new GridRow() { CssClass = "trPersonalBorda1" }.AddCell(new GridTd { InnerHtml = "Posição", Align = "center", CssClass = "sort seta-cima" }).AddCell(new GridTd { InnerHtml = "Identificador", Align = "center", CssClass = "sort" }).AddCell(new GridTd { InnerHtml = rotulo, Align = "center", CssClass = "sort" }).AddCell(new GridTd { InnerHtml = "Eficiência", Align = "center", CssClass = "sort" }).AddCell(new GridTd { InnerHtml = "Inconformidades", Align = "center", CssClass = "sort" }).AddCell(new GridTd { InnerHtml = "Pontuação", Align = "center", CssClass = "sort" }).AddCell(new GridTd { InnerHtml = "KM Percorrido", Align = "center", CssClass = "sort" }));                
                                        
                    foreach (var registro in lstRanking.Where(c => c.operacao == op).ToList()){
                        // With pontos, positions are dense: a row advances only when its score is
                        // lower than the previous one, so ties share a position. Example: scores
                        // 90, 90, 80 give positions 1, 1, 2; without pontos they give 1, 2, 3.
                        if(pontos){
                            if(registro.pontuacao < pont){
                                posicao++;
                            }
                        }else{
                            posicao++;
                        }

                        // For vehicles, the first three cells are the three '/' parts of the
                        // description, each keeping its surrounding spaces. Other types show
                        // codigo_agrupador in the first of these cells.
                        IRow row = new GridRow() { CssClass = cssTr1 + " trPersonalBorda1" }.AddCell(new GridTd { InnerHtml = posicao.ToString(), Align = "center" })
                        .AddCell(new GridTd { InnerHtml = tipo.Equals(TIPO_VEICULO) ? registro.descricao.Split('/')[0] : registro.identificador, Align = "center" });

                        if (tipo.Equals(TIPO_VEICULO))
                            row.AddCell(new GridTd { InnerHtml = registro.descricao.Split('/')[1], Align = "center" });

                        if (tipo.Equals(TIPO_MOTORISTA)){
                            row.AddCell(new GridTd { InnerHtml = registro.matricula, Align = "center" });
                        }

                        // The km cell passes hodometro through Convert.ToDecimal and formats it
                        // with "N", so a null total shows as zero.
                        row
                        .AddCell(new GridTd { InnerHtml = tipo.Equals(TIPO_VEICULO) ? registro.descricao.Split('/')[2] : registro.descricao, Align = "center" })
                        .AddCell(new GridTd { InnerHtml = registro.strEficiencia, Align = "center" })
                        .AddCell(new GridTd { InnerHtml = registro.strInconformidades, Align = "center" })
                        .AddCell(new GridTd { InnerHtml = registro.strPontuacao, Align = "center" })
                        .AddCell(new GridTd { InnerHtml = Convert.ToDecimal(registro.hodometro).ToString("N"), Align = "center" });


                        gridRanking.addRow(row);

                        // Alternates the "trPersonalCinza" class on every other row.
                        cssTr1 = string.IsNullOrEmpty(cssTr1) ? "trPersonalCinza" : string.Empty;
                        pont = registro.pontuacao;
                    }

                    // When orderBy is set, the grid is reordered by that column after all rows,
                    // including their positions, have been added.
                    if (orderBy != null)
                        gridRanking.orderByColumn((int)orderBy, orderType);

                    // Each grid gets its own view model that carries pontos, tipo and the report
                    // kind, and is titled with the operation's description.
                    IBaseViewModel viewModel = new BaseViewModel(gridRanking);
                    var viewData = new TelemetriaViewData();
                    viewData.pontos = pontos;
                    viewData.tipo = tipo;
                    viewData.tipo_relatorio = TIPO_RELATORIO_RANKING;
                    viewModel.dados.Add("viewData", viewData);
                    viewModel.Title = "OPERAÇÃO: " + (operacao != null ? operacao.descricao : string.Empty);
                    viewModel.indexPagina = pagina;
                    // pagina counts grids, while maxPage counts grouped rows, and ultimaPagina
                    // compares the two. lastPage ends up holding the value of the last grid built.
                    viewModel.ultimaPagina = pagina == maxPage - 1;
                    lastPage = viewModel.ultimaPagina;

                    lstViewModels.Add(viewModel);
                    pagina++;
                }
            }else{
                // Synthetic mode merges every operation into one grid.
                List<TelemetriaRanking> lstNova = new List<TelemetriaRanking>();
                var listaReg = lstRanking;
                
                // Without pontos, scores are rescaled so the highest becomes 100, with a maximum
                // of 0 replaced by 1. Example: a maximum of 80 turns a score of 60 into 60 * 100 /
                // 80 = 75. Max needs at least one ranking row.
                if(!pontos){
                    decimal maximo = listaReg.Max(c => c.pontuacao);

                    if(maximo.Equals(0))
                        maximo = 1;

                    int i = 0;
                    foreach (var ranking in listaReg.ToList())
                    {
                        // Indexing listaReg by position works because the loop walks a copy of the
                        // same list in the same order. The records are the same objects held in
                        // lstRanking.
                        listaReg[i].pontuacao = (ranking.pontuacao * 100) / maximo;
                        i++;
                    }
                }

                lstNova.AddRange(listaReg);
                // Merged keys are recorded here, so later records in the snapshot with the same
                // identificador + codigoEmpresa are skipped.
                var lstIdentificadorSintetico = new List<string>();

                foreach(var registro in lstNova.ToList()){
                    if(!lstIdentificadorSintetico.Contains(registro.identificador + registro.codigoEmpresa)){
                        lstIdentificadorSintetico.Add(registro.identificador + registro.codigoEmpresa);

                         decimal pontuacao = 0;
                         decimal kmTotal = 0;
                         decimal pesoTotal = 0;
                         decimal pesoNota = 0;

                         // Every record of the key, including registro itself, is removed from
                         // lstNova and folded into one. Km values add up, and each score is
                         // weighted by its in-band time. Example: a score of 80 with 3000 s and a
                         // score of 60 with 1000 s give (80*3000 + 60*1000) / 4000 = 75.
                         foreach(var registroOp in lstNova.Where(c => (c.identificador + c.codigoEmpresa) == (registro.identificador + registro.codigoEmpresa)).ToList()){
                            pesoTotal += Convert.ToDecimal(registroOp.tempodentrofaixaverde);
                            pontuacao = registroOp.pontuacao;
                            // Negative scores count as 0 in the weighted sum.
                            if(pontuacao < 0)
                                pontuacao = 0;
                            kmTotal += registroOp.hodometro == null ? 0 : registroOp.hodometro.Value;
                            pesoNota += Convert.ToDecimal(registroOp.tempodentrofaixaverde) * pontuacao;
                            lstNova.Remove(registroOp);
                         }

                         // registro is re-added below as the single merged record, holding the
                         // summed km and the weighted score.
                         registro.hodometro = kmTotal;

                         // When the total in-band time is zero, the weighted average is skipped
                         // and registro keeps its own score.
                         if(pesoTotal > 0)
                         registro.pontuacao = pesoNota / pesoTotal;

                         // Rounds to two decimals the same way as the per-operation scores.
                         registro.pontuacao = Convert.ToDecimal(registro.pontuacao.ToString("N"));
                        lstNova.Add(registro);
                    }
                }

                // The merged records are sorted again, because averaging changes their order.
                lstNova = lstNova.OrderByDescending(x => x.pontuacao).ThenByDescending(x => x.eficiencia).ToList();

                var gridRankingSintetico = new Grid.Grid();
                gridRankingSintetico.CssClass = "tablePersonalBorda";
                gridRankingSintetico.addAttributes("id", "table-grid");
                gridRankingSintetico.addAttributes("width", "100%");

                gridRankingSintetico.gridName = "Sintético";  

                string cssTr2 = "";
                int posicao = 0;
                // Uses the same dense-position logic as the detailed grids, starting from 101.
                decimal pont2 = 101;

                // Synthetic headers drop the efficiency and penalty columns. For grouping types,
                // the km column is titled Hodômetro.
                if (tipo.Equals(TIPO_MOTORISTA))                
                        gridRankingSintetico.addHeader(new GridRow() { CssClass = "trPersonalBorda1" }.AddCell(new GridTd { InnerHtml = "Posição", Align = "center", CssClass = "sort seta-cima" }).AddCell(new GridTd { InnerHtml = "RFID", Align = "center", CssClass = "sort" }).AddCell(new GridTd { InnerHtml = "Matrícula", Align = "center", CssClass = "sort" }).AddCell(new GridTd { InnerHtml = rotulo, Align = "center", CssClass = "sort" }).AddCell(new GridTd { InnerHtml = "Pontuação", Align = "center", CssClass = "sort" }).AddCell(new GridTd { InnerHtml = "KM Percorrido", Align = "center", CssClass = "sort" }));            
                    else if (tipo.Equals(TIPO_VEICULO))
                        gridRankingSintetico.addHeader(new GridRow() { CssClass = "trPersonalBorda1" }.AddCell(new GridTd { InnerHtml = "Posição", Align = "center", CssClass = "sort seta-cima" }).AddCell(new GridTd { InnerHtml = "Identificador", Align = "center", CssClass = "sort" }).AddCell(new GridTd { InnerHtml = "Placa", Align = "center", CssClass = "sort" }).AddCell(new GridTd { InnerHtml = rotulo, Align = "center", CssClass = "sort" }).AddCell(new GridTd { InnerHtml = "Pontuação", Align = "center", CssClass = "sort" }).AddCell(new GridTd { InnerHtml = "KM Percorrido", Align = "center", CssClass = "sort" }));
                    else
                        gridRankingSintetico.addHeader(new GridRow() { CssClass = "trPersonalBorda1" }.AddCell(new GridTd { InnerHtml = "Posição", Align = "center", CssClass = "sort seta-cima" }).AddCell(new GridTd { InnerHtml = "Identificador", Align = "center", CssClass = "sort" }).AddCell(new GridTd { InnerHtml = rotulo, Align = "center", CssClass = "sort" }).AddCell(new GridTd { InnerHtml = "Pontuação", Align = "center", CssClass = "sort" }).AddCell(new GridTd { InnerHtml = "Hodômetro", Align = "center", CssClass = "sort" }));

                foreach (var registro in lstNova)
                {
                    if(pontos){
                        if(registro.pontuacao < pont2){
                            posicao++;
                        }
                    }else{
                        posicao++;
                    }

                     // Each row carries the same identifier, plate or matricula, and description
                     // cells as the detailed grids, followed by the merged score and the summed
                     // km.
                     IRow row = new GridRow() { CssClass = cssTr2 + " trPersonalBorda1" }.AddCell(new GridTd { InnerHtml = posicao.ToString(), Align = "center" })
                        .AddCell(new GridTd { InnerHtml = tipo.Equals(TIPO_VEICULO) ? registro.descricao.Split('/')[0] : registro.identificador, Align = "center" });

                        if (tipo.Equals(TIPO_VEICULO))
                            row.AddCell(new GridTd { InnerHtml = registro.descricao.Split('/')[1], Align = "center" });

                        if (tipo.Equals(TIPO_MOTORISTA)){
                            row.AddCell(new GridTd { InnerHtml = registro.matricula, Align = "center" });
                        }

                        row
                        .AddCell(new GridTd { InnerHtml = tipo.Equals(TIPO_VEICULO) ? registro.descricao.Split('/')[2] : registro.descricao, Align = "center" })
                        .AddCell(new GridTd { InnerHtml = registro.strPontuacao, Align = "center" })
                        .AddCell(new GridTd { InnerHtml = Convert.ToDecimal(registro.hodometro).ToString("N"), Align = "center" });


                    gridRankingSintetico.addRow(row);

                    cssTr2 = string.IsNullOrEmpty(cssTr2) ? "trPersonalCinza" : string.Empty;
                    pont2 = registro.pontuacao;
                }

                // The orderBy column index refers to the synthetic layout, which has fewer columns
                // than the detailed grids.
                if (orderBy != null)
                    gridRankingSintetico.orderByColumn((int)orderBy, orderType);

                // The single synthetic page is titled "Todas" and also records "descricaooperacao"
                // as "Todas".
                IBaseViewModel viewModel2 = new BaseViewModel(gridRankingSintetico);
                var viewData = new TelemetriaViewData();
                viewData.tipo = tipo;
                viewData.pontos = pontos;
                viewData.tipo_relatorio = TIPO_RELATORIO_RANKING;
                viewModel2.dados.Add("viewData", viewData);
                viewModel2.dados.Add("descricaooperacao", "Todas");
                viewModel2.Title = "OPERAÇÃO: " + "Todas";
                viewModel2.indexPagina = pagina;
                viewModel2.ultimaPagina = pagina == maxPage - 1;
                lastPage = viewModel2.ultimaPagina;
                
                lstViewModels.Add(viewModel2);
                pagina++;
                // Emptying lstOperacao leaves the returned "operacoes" list empty for the
                // synthetic report.
                lstOperacao = new List<int>();
            }



            #endregion

            // All pages are wrapped in one PagesBaseViewModel. The title depends on pontos,
            // "operacoes" lists the operation codes as text, and indexPagina is taken from page
            // when it is set.
            IViewModel viewModelPages = new PagesBaseViewModel(lstViewModels);
            viewModelPages.dados.Add("Titulo", pontos ? "Relatório de Pontos" : "Telemetria Por Hora - Ranking");
            viewModelPages.dados.Add("operacoes", lstOperacao.Select(i => i.ToString()).ToList());
            viewModelPages.ultimaPagina = lastPage;
            if (page != null) viewModelPages.indexPagina = (int)page;
            return viewModelPages;
        }
    }
}
