/*
 * Builds the pages of the hourly telemetry report, in an analytic form or a synthetic (summed)
 * form. The filter decides the grouping (vehicle, driver, or one of two agrupamento columns). The
 * matching hourly telemetry rows and alarm rows are loaded into the common TelemetriaAux and
 * AlarmesAux shapes, then grouped and summed. Each telemetry group becomes one page: derived
 * percentages, speeds and efficiencies, five Highcharts charts, and the page's alarms, whose
 * excess is subtracted from a score. Both entry points run the same path and read class state
 * (_filtro, the repositories, agrupado, totalWidth, page), so the filter must be filled before
 * either is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web.UI.WebControls;
using Trirand.Web.Mvc;

namespace Dashboard.Dominio.Servicos.Relatorios
{
public partial class TelemetriaPorHoraService: Dashboard.Dominio.Interfaces.Services
{    
	/// <summary>
	/// Synthetic entry point: runs the analytic path with sintetico set to true and passes export
	/// through unchanged.
	/// </summary>
	private Dashboard.Dominio.Interfaces.IViewModel GetDataSintetico(bool export) {
            // Sintético: the analytic pages summed over the vehicles of each agrupador (and over its operations when agrupado)
            return GetDataAnalitico(export, true);
	}

	/// <summary>
	/// Returns a PagesBaseViewModel with one page per aggregated telemetry group. With sintetico
	/// false, a group is vehicle + agrupador + operation. With sintetico true, it is agrupador +
	/// operation, and with agrupado also set, the agrupador alone. No matching rows means no pages
	/// and a view model whose ultimaPagina is false.
	/// </summary>
	private Dashboard.Dominio.Interfaces.IViewModel GetDataAnalitico(bool export, bool sintetico = false) {
            List<Dashboard.Dominio.Interfaces.IBaseViewModel> paginas = new List<Dashboard.Dominio.Interfaces.IBaseViewModel>();
            // tipoAgrupamento starts as the raw filter text. It may be replaced below, and it must
            // end equal to one of the four TIPO_ constants, or no data is loaded.
            string tipoAgrupamento = _filtro.PegarValorCampo("tipo");
            // The period bounds are parsed once here. They select which alarm weight rows apply in
            // the Entity Framework branches, and they are copied to every page's viewData.
            DateTime periodoInicio = Convert.ToDateTime(_filtro.PegarValorCampo("data"));
            // PegarValor2Campo reads the second value of the same "data" field, the end of the
            // range.
            DateTime periodoFim = Convert.ToDateTime(_filtro.PegarValor2Campo("data"));
            string operacaoPagina = null;
            // operacaoPagina stays null unless the filter carries it. Null means all grouped rows
            // become pages. Otherwise it selects a single page further down.
            if (_filtro.CampoContemValor("operacaoPagina")) operacaoPagina = _filtro.PegarValorCampo("operacaoPagina");
            int intTipo;
            // Only a positive integer tipo goes through the operation link table. A tipo that is
            // not numeric, or is zero or negative, is compared with the TIPO_ constants exactly as
            // given.
            if (int.TryParse(tipoAgrupamento, out intTipo) && intTipo > 0)
            {
                // Convert.ToInt32 throws if "operacao" is not numeric, so a numeric tipo needs a
                // numeric operation in the filter.
                var operacao = Convert.ToInt32(_filtro.PegarValorCampo("operacao"));
                // The lambda is cast to a typed Expression so the repository List call can
                // translate it into a query rather than run it in memory.
                var cmd = (Expression<Func<Dashboard.Contexto.Models.OperacoesVinculacoesTabelas, bool>>)(x => x.codigo_operacoes.Equals(operacao) && x.codigo_vinculacoes_tabelas.Equals(intTipo));
                // Only the first link for this operation/tipo pair is used. When none exists, the
                // empty branch below leaves tipoAgrupamento as the numeric text.
                var vinculacoes = operacoesVinculacoesTabelas.List(cmd).FirstOrDefault();
                // campo_telemetria values 1 to 4 map to vehicle, driver, agrupamento 1 and
                // agrupamento 2. Any other value keeps the numeric text, which then matches none
                // of the branches, so both lists stay empty.
                if (vinculacoes == null) { }
                else if (vinculacoes.campo_telemetria.Equals(1)) tipoAgrupamento = TIPO_VEICULO;
                else if (vinculacoes.campo_telemetria.Equals(2)) tipoAgrupamento = TIPO_MOTORISTA;
                else if (vinculacoes.campo_telemetria.Equals(3)) tipoAgrupamento = TIPO_AGRUPAMENTO1;
                else if (vinculacoes.campo_telemetria.Equals(4)) tipoAgrupamento = TIPO_AGRUPAMENTO2;
            }
            // Each branch below fills these two lists in the same shape, so the grouping, paging
            // and alarm scoring after the branches do not depend on the grouping type.
            var telemetriaList = new List<TelemetriaAux>();
            var alarmes = new List<AlarmesAux>();
            // Vehicle grouping: the agrupador is the vehicle code as a string, so the grouping key
            // and the alarm matching compare strings in every branch.
            if (tipoAgrupamento.Equals(TIPO_VEICULO))
            {
                // Projection into TelemetriaAux, run by the query provider. The vehicle's
                // identifier and description become both the vehicle label and the agrupador
                // label.
                Expression<Func<Dashboard.Contexto.Models.TelemetriaHro, TelemetriaAux>> proj_tel = x => new TelemetriaAux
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
                };
                // getEspecifications() supplies the filter criteria for telemetria_hro. The
                // projection limits the columns read to those listed above.
                telemetriaList.AddRange(telemetriaHro.Find(getEspecifications(), proj_tel));

                // Alarm projection for the vehicle grouping. codigo_agrupador is built the same
                // way as in the telemetry projection, so alarms line up with pages at the per-page
                // alarm loop.
                Expression<Func<Dashboard.Contexto.Models.AlarmesHroTelemetria, AlarmesAux>> proj = x => new AlarmesAux
                {
                    codigo_veiculo = x.codigo_veiculo,
                    codigo_agrupador = x.codigo_veiculo.ToString(),
                    operacao = x.codigo_operacao,
                    datahora = x.datahora,
                    codigo_alarme = x.codigoalarme,
                    descricao = x.DescricaoAlarmesOperacao.descricao,
                    permitido = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= periodoInicio && ((p.data_fim == null) || p.data_fim >= periodoFim)).Select(p => p.permitido).FirstOrDefault(),
                    peso = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= periodoInicio && ((p.data_fim == null) || p.data_fim >= periodoFim)).Select(p => p.peso).FirstOrDefault(),
                    toleranciaquantidade = x.DescricaoAlarmesOperacao.toleranciaquantidade,
                    quantidade_vezes = x.quantidade,
                    duracao = x.duracao
                };
                // The alarm specification is built separately from the telemetry one because it
                // targets a different table.
                alarmes.AddRange(alarmesHroTelemetria.Find(getEspecificationsAlarmesHroTelemetria(), proj));
            }
            else if (tipoAgrupamento.Equals(TIPO_MOTORISTA))
            {
                // Driver grouping reads telemetria_hrom with raw SQL. Column aliases must match
                // TelemetriaAux property names, since SqlQuery maps by name. The agrupador is the
                // trimmed driver code, and the label starts empty and is filled below.
                telemetriaList.AddRange((telemetriaHrom as Repository<Dashboard.Contexto.Models.TelemetriaHrom>).context.Database.SqlQuery<TelemetriaAux>(@"SELECT codigo_operacao operacao,
	                                                                                                        codigo_veiculo,
	                                                                                                        trim(codigo_motorista) codigo_agrupador,
	                                                                                                        datahora,
	                                                                                                        qtde_freio_pe,
	                                                                                                        hodometro hodometrocalc,
	                                                                                                        '' descricaoagrupador,
	                                                                                                        vel_maxima velocidademaxima,
	                                                                                                        consumo_parcial,
	                                                                                                        tempo_movimento,
	                                                                                                        tempo_movimento1,
	                                                                                                        tempo_movimento2,
	                                                                                                        tempo_movimento3,
	                                                                                                        tempo_movimento4,
	                                                                                                        tempo_total tempototal,
                                                                                                            tempo_faixaverde tempofaixaverde,
	                                                                                                        tempo_dentro_faixaverde tempodentrofaixaverde,
	                                                                                                        qtde_freio_estacionamento,
	                                                                                                        faixa_velocidade1 velocidade1,
	                                                                                                        faixa_velocidade2 velocidade2,
	                                                                                                        faixa_velocidade3 velocidade3,
	                                                                                                        faixa_velocidade4 velocidade4,
	                                                                                                        faixa_velocidade5 velocidade5,
	                                                                                                        faixa_velocidade6 velocidade6,
	                                                                                                        faixa_giro1 faixagiro1,
	                                                                                                        faixa_giro2 faixagiro2,
	                                                                                                        faixa_giro3 faixagiro3,
	                                                                                                        faixa_giro4 faixagiro4,
	                                                                                                        faixa_giro5 faixagiro5
                                                                                                        FROM telemetria_hrom th
                                                                                                        WHERE " + getWhereTelemetriaHrom()));
                // All drivers are loaded once and matched in memory for every telemetry and alarm
                // row.
                var motoristasList = motoristas.List().ToList();
                // A row's driver is found by code, or by matricula trimmed and left-padded with
                // zeros to six characters. For example matricula "1234" becomes "001234" and
                // matches a code "001234".
                foreach (var item in telemetriaList) {
                	// The label is looked up first because it needs the original driver code,
                	// which the next line replaces. With no match the label becomes null.
                	item.descricaoagrupador = motoristasList.FirstOrDefault(x => x.codigo == item.codigo_agrupador || x.matricula?.Trim().PadLeft(6, '0') == item.codigo_agrupador.Trim())?.nome;
                	// The agrupador becomes the driver's matricula when a driver matches,
                	// otherwise it keeps the raw code. The alarm rows get the same conversion
                	// later so both sides group under the same key.
                	item.codigo_agrupador = motoristasList.FirstOrDefault(x => x.codigo == item.codigo_agrupador || x.matricula?.Trim().PadLeft(6, '0') == item.codigo_agrupador.Trim())?.matricula ?? item.codigo_agrupador;
                }

            	// The alarm SQL takes the period as text parameters. Both values start from a
            	// fixed default that is used when the filter has no "data" value.
            	var dataInicio = "2000-01-01";
                var dataFim = "2000-01-01";
                if (_filtro.CampoContemValor("data")) {
                    var tipo = _filtro.PegarTipoFiltro("data");
                    var val1 = _filtro.PegarValorCampo("data");
                    string[] dia;
                    // The filter value is split on a space into a day part and a time part. A
                    // value without a space makes inicio[1] throw.
                    string[] inicio = val1.Split(' ');
                    dataInicio = inicio[1];
                    dia = inicio[0].Split('/');
                    // Reorders "dd/MM/yyyy hh:mm" into "yyyy-MM-dd hh:mm". Day, month and year
                    // come from the pieces split on '/'.
                    dataInicio = dia[2] + "-" + dia[1] + "-" + dia[0] + " " + dataInicio;
                    // Without an "entre" filter type, start and end are the same instant.
                    dataFim = dataInicio;
                    // Only the "entre" (between) filter type has a second value. It is reformatted
                    // the same way into dataFim.
                    if (tipo.Equals("entre")) {
                        var val2 = _filtro.PegarValor2Campo("data");
                        string[] final = val2.Split(' ');
                        dataFim = final[1];
                        dia = final[0].Split('/');
                        dataFim = dia[2] + "-" + dia[1] + "-" + dia[0] + " " + dataFim;
                    }
                }

                // Alarm SQL for the driver grouping. Per alarm code, each subquery takes one
                // weight row (limit 1) that covers the period. @p0 and @p1 are bound to dataInicio
                // and dataFim in that order. The LEFT JOIN keeps alarms without a description row,
                // leaving descricao and toleranciaquantidade null.
                alarmes.AddRange((alarmesHromTelemetria as Repository<Dashboard.Contexto.Models.AlarmesHromTelemetria>).context.Database.SqlQuery<AlarmesAux>(@"SELECT  aht.codigo_veiculo,
	                                                                                                                            aht.codigo_motorista codigo_agrupador,
                                                                                                                                aht.codigo_operacao operacao,
                                                                                                                                aht.datahora,
                                                                                                                                aht.codigoalarme codigo_alarme,
                                                                                                                                aht.quantidade quantidade_vezes,
                                                                                                                                aht.duracao,
                                                                                                                                dao.descricao,
                                                                                                                                dao.toleranciaquantidade,
	                                                                                                                            (SELECT ap.permitido FROM alarmes_pesovigente ap WHERE ap.codigoalarmeoperacao = aht.codigoalarme AND ap.data_vigencia <= @p0 and (ap.data_fim is null OR ap.data_fim >= @p1) limit 1) permitido,
	                                                                                                                            (SELECT ap.peso FROM alarmes_pesovigente ap WHERE ap.codigoalarmeoperacao = aht.codigoalarme AND ap.data_vigencia <= @p0 and (ap.data_fim is null OR ap.data_fim >= @p1) limit 1) peso
                                                                                                                            FROM alarmes_hrom_telemetria aht
                                                                                                                            LEFT JOIN descricaoalarmesoperacao dao ON dao.codigo = aht.codigoalarme
                                                                                                                            WHERE " + getWhereAlarmesHrom(), dataInicio, dataFim));
                // Applies the same code-or-padded-matricula conversion as the telemetry rows.
                // Without it, the string comparison with registro.codigo_agrupador in the page
                // loop would miss these alarms.
                foreach (var item in alarmes) item.codigo_agrupador = motoristasList.FirstOrDefault(x => x.codigo == item.codigo_agrupador || x.matricula?.Trim().PadLeft(6, '0') == item.codigo_agrupador.Trim())?.matricula ?? item.codigo_agrupador;
            }
            else if (tipoAgrupamento.Equals(TIPO_AGRUPAMENTO1))
            {
                Expression<Func<Dashboard.Contexto.Models.TelemetriaHroa1, TelemetriaAux>> proj_tel = x => new TelemetriaAux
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
                    faixagiro5 = x.faixa_giro5,
                };
                // Uses the agrupamento-1 specification, which targets telemetria_hroa1 rather than
                // the vehicle table.
                telemetriaList.AddRange(telemetriaHroa1.Find(getEspecificationsTelemetriaHroa1(), proj_tel));

                // Same alarm projection as the vehicle branch, keyed by agrupamento1 so alarms
                // match the agrupamento-1 pages.
                Expression<Func<Dashboard.Contexto.Models.AlarmesHroa1Telemetria, AlarmesAux>> proj1 = x => new AlarmesAux
                {
                    codigo_veiculo = x.codigo_veiculo,
                    codigo_agrupador = x.agrupamento1,
                    operacao = x.codigo_operacao,
                    datahora = x.datahora,
                    codigo_alarme = x.codigoalarme,
                    descricao = x.DescricaoAlarmesOperacao.descricao,
                    permitido = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= periodoInicio && ((p.data_fim == null) || p.data_fim >= periodoFim)).Select(p => p.permitido).FirstOrDefault(),
                    peso = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= periodoInicio && ((p.data_fim == null) || p.data_fim >= periodoFim)).Select(p => p.peso).FirstOrDefault(),
                    toleranciaquantidade = x.DescricaoAlarmesOperacao.toleranciaquantidade,
                    quantidade_vezes = x.quantidade,
                    duracao = x.duracao
                };
                alarmes.AddRange(alarmesHroa1Telemetria.Find(getEspecificationsAlarmesHroa1Telemetria(), proj1));
            }
            else if (tipoAgrupamento.Equals(TIPO_AGRUPAMENTO2))
            {
                Expression<Func<Dashboard.Contexto.Models.TelemetriaHroa2, TelemetriaAux>> proj_tel = x => new TelemetriaAux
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
                    faixagiro5 = x.faixa_giro5,
                };
                telemetriaList.AddRange(telemetriaHroa2.Find(getEspecificationsTelemetriaHroa2(), proj_tel));

                Expression<Func<Dashboard.Contexto.Models.AlarmesHroa2Telemetria, AlarmesAux>> proj2 = x => new AlarmesAux
                {
                    codigo_veiculo = x.codigo_veiculo,
                    codigo_agrupador = x.agrupamento2,
                    operacao = x.codigo_operacao,
                    datahora = x.datahora,
                    codigo_alarme = x.codigoalarme,
                    descricao = x.DescricaoAlarmesOperacao.descricao,
                    permitido = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= periodoInicio && ((p.data_fim == null) || p.data_fim >= periodoFim)).Select(p => p.permitido).FirstOrDefault(),
                    peso = x.DescricaoAlarmesOperacao.AlarmesPesoVigentes.Where(p => p.data_vigencia <= periodoInicio && ((p.data_fim == null) || p.data_fim >= periodoFim)).Select(p => p.peso).FirstOrDefault(),
                    toleranciaquantidade = x.DescricaoAlarmesOperacao.toleranciaquantidade,
                    quantidade_vezes = x.quantidade,
                    duracao = x.duracao
                };
                alarmes.AddRange(alarmesHroa2Telemetria.Find(getEspecificationsAlarmesHroa2Telemetria(), proj2));
            }

            // Groups the hourly rows into one result per page. A null key member removes that
            // dimension from the grouping, which is how the synthetic modes merge vehicles or
            // operations. Counts, times and bands are summed, speed takes the max, and the dates
            // become the first and last hours. Labels, and any operation or vehicle not in the
            // key, come from the group's first row, in the order the rows were loaded.
            var resultList = telemetriaList.GroupBy(x => new { codigo_veiculo = sintetico ? null : x.codigo_veiculo, x.codigo_agrupador, operacao = (sintetico && agrupado) ? null : x.operacao }).Select(x => new TelemetriaAux
                                                                                                    {
                                                                                                        operacao = x.First().operacao,
                                                                                                        codigo_veiculo = x.Key.codigo_veiculo ?? x.First().codigo_veiculo,
                                                                                                        qtde_veiculos = x.Select(g => g.codigo_veiculo).Distinct().Count(),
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
                                                                                                        tempoprimeirogomo = x.First().tempototal, //primeiro registro
                                                                                                        tempoultimogomo = x.Last().tempototal, //ultimo registro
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
                                                                                                    }).OrderBy(x => x.codigo_agrupador).ThenBy(x => x.operacao).ToList();
            
            // Alarms are grouped in the same way, but the vehicle becomes 0 in synthetic mode and
            // the operation is always kept. A synthetic-and-agrupado page can therefore list one
            // alarm row per operation. Counts and durations are summed, and permitido and peso
            // take the largest value.
            var resultListAlarmes = alarmes.GroupBy(x => new { codigo_veiculo = sintetico ? 0 : x.codigo_veiculo, x.codigo_agrupador, x.codigo_alarme, x.operacao }).Select(x => new AlarmesAux()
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
                                            toleranciaquantidade = x.First().toleranciaquantidade,
                                        }).ToList();

            // Keys of the form "operacao-veiculo", e.g. "3-15", built from every grouped row
            // before the page filter below. The view always gets the full list for its operation
            // selector.
            var operadores = resultList.Select(x => x.operacao.ToString() + "-" + x.codigo_veiculo.ToString()).Distinct().ToList();

            if (resultList.Count > 0)
            {
                // A key longer than two characters keeps the matching rows. "0" keeps the first
                // page and "-1" the last, in agrupador/operation order. Any other value, such as
                // "5", leaves all rows.
                if (operacaoPagina != null && operacaoPagina.Length > 2) resultList = resultList.Where(x => (x.operacao.ToString() + "-" + x.codigo_veiculo.ToString()).Equals(operacaoPagina)).ToList();
                else if (operacaoPagina != null && operacaoPagina.Equals("0")) resultList = new List<TelemetriaAux>() { resultList.First() };
                else if (operacaoPagina != null && operacaoPagina.Equals("-1")) resultList = new List<TelemetriaAux>() { resultList.Last() };
            }

            // page numbers the pages from 0. ultimaPagina holds the count, so the page with index
            // count - 1 is flagged as last.
            var page = 0;
            var ultimaPagina = resultList.Count;
            var ultima = false;
            // Operations and vehicles are loaded once and looked up in memory for each page.
            var listaOperacoes = operacoes.List().ToList();
            var veiculos1 = veiculos.List().ToList();
            foreach (var registro in resultList) {
                Dashboard.Dominio.Interfaces.IBaseViewModel pagina = new Dashboard.Dominio.ViewModel.BaseViewModel();
                TelemetriaViewData dados = new TelemetriaViewData();
                Dictionary<string, JQChart> charts = new Dictionary<string, JQChart>();
                // The engine-speed bands are summed as decimal so the weighted mean and the giro
                // percentages can divide by the total.
                var somaGiros = (decimal)registro.faixagiro1 + (decimal)registro.faixagiro2 + (decimal)registro.faixagiro3 + (decimal)registro.faixagiro4 + (decimal)registro.faixagiro5;
                // The mean is only set when some band time exists. With all bands zero,
                // mediaGiroMotor keeps its default and division by zero is avoided.
                if (somaGiros > decimal.Zero)
                {
                    var pes1 = new decimal(750);
                    var pes2 = new decimal(1250);
                    var pes3 = new decimal(1750);
                    var pes4 = new decimal(2250);
                    var pes5 = new decimal(2750);
                    // Weighted mean of fixed per-band weights. For example, 10 in band 1 and 30 in
                    // band 2 give (750·10 + 1250·30) / 40 = 1125.
                    var calMedGir = (pes1 * (decimal)registro.faixagiro1) + (pes2 * (decimal)registro.faixagiro2) + (pes3 * (decimal)registro.faixagiro3) + (pes4 * (decimal)registro.faixagiro4) + (pes5 * (decimal)registro.faixagiro5);
                    calMedGir /= somaGiros;
                    dados.mediaGiroMotor = calMedGir;
                }
                var registroOperacao = listaOperacoes.FirstOrDefault(x => x.codigo.Equals(registro.operacao));
                // In synthetic mode codigo_veiculo is the group's first vehicle, so the label
                // shows one vehicle even when qtde_veiculos is larger.
                var registroVeiculo = veiculos1.FirstOrDefault(x => x.codigo.Equals(registro.codigo_veiculo));
                var veic = "-";
                // Falls back to "-" when the vehicle code is not in the vehicles table.
                if (registroVeiculo != null) veic = registroVeiculo.identificador + " " + registroVeiculo.descricao;
                dados.descricaoagrupador = registro.descricaoagrupador;
                dados.codigoagrupador = registro.codigo_agrupador;
                dados.descricaooperacao = registroOperacao != null ? registroOperacao.descricao : string.Empty;
                // operacao and codigo_veiculo are nullable here. .Value assumes the grouped row
                // has both, which holds when the source rows do.
                dados.codigooperacao = registro.operacao.Value;
                dados.descricaoveiculo = veic;
                dados.codigoveiculo = registro.codigo_veiculo.Value;
                dados.datainicio_selecionado = periodoInicio;
                dados.datafinal_selecionado = periodoFim;
                // Shows the first hour as date plus a two-digit hour ("08:00"), followed by the
                // minutes part of that hour's tempototal. For example 1500 s becomes "25 min".
                // Format "mm" shows only the 0 to 59 minutes part.
                dados.datainicio_itinerario = registro.datainicio.Value.ToShortDateString() + " " + ((registro.datainicio.Value.Hour.ToString().Length.Equals(1)) ? "0" + registro.datainicio.Value.Hour.ToString() : registro.datainicio.Value.Hour.ToString()) + ":00 (" + TimeSpan.FromSeconds((int)registro.tempoprimeirogomo).ToString("mm") + " min)";
                // Same format for the last hour, using the tempototal of the group's last row.
                dados.datafinal_itinerario = registro.datafinal.Value.ToShortDateString() + " " + ((registro.datafinal.Value.Hour.ToString().Length.Equals(1)) ? "0" + registro.datafinal.Value.Hour.ToString() : registro.datafinal.Value.Hour.ToString()) + ":00 (" + TimeSpan.FromSeconds((int)registro.tempoultimogomo).ToString("mm") + " min)";
                dados.tipo = tipoAgrupamento;
                dados.hodometrocalc = registro.hodometrocalc.Value;
                dados.velocidademaxima = (decimal)registro.velocidademaxima;
                dados.consumo_parcial = (int)registro.consumo_parcial;
                dados.kmporlitro = (float) registro.hodometrocalc / (float)registro.consumo_parcial;
                dados.freioEstacionamento = (int)registro.qtde_freio_estacionamento;
                dados.freioPe = registro.qtde_freio_pe.Value;
                dados.tempoDentroFaixaVerde = (int)registro.tempodentrofaixaverde;
                dados.tempoFaixaVerde = (int)registro.tempofaixaverde;
                dados.tipo_relatorio = sintetico ? TIPO_RELATORIO_SINTETICO : TIPO_RELATORIO_ANALITICO;
                // Analytic pages always cover one vehicle. Synthetic pages use the distinct
                // vehicle count of the group, which also decides below whether per-vehicle giro
                // labels are loaded.
                dados.totalveiculos = sintetico ? registro.qtde_veiculos.Value : 1;
                // A zero total, movement time or green-band time is replaced by 1, so the
                // divisions below never divide by zero. The zero counts as one second.
                dados.tempototal = (registro.tempototal == 0) ? 1 : (int)registro.tempototal;
                dados.tempomovimento = (registro.tempo_movimento == 0) ? 1 : (int)registro.tempo_movimento;
                dados.tempofaixaverde = (registro.tempofaixaverde == 0) ? 1 : (int)registro.tempofaixaverde;
                // Stopped time and the percentages come from the adjusted values. For example,
                // total 3600 and movement 2700 give 900 stopped, 75% moving and 25% stopped.
                dados.tempoparado = dados.tempototal - dados.tempomovimento;
                dados.percmovimento = new decimal(100) * dados.tempomovimento / dados.tempototal;
                dados.percparado = new decimal(100) - dados.percmovimento;
                // Times are seconds (they go through TimeSpan.FromSeconds), so 3600 turns distance
                // per second into distance per hour. For example 90 over 2700 s of movement gives
                // 120. The "P" variant divides by the total time, stops included.
                dados.velocidademedia = new decimal(3600) * registro.hodometrocalc.Value / dados.tempomovimento;
                dados.velocidademediaP = new decimal(3600) * registro.hodometrocalc.Value / dados.tempototal;
                // Driver efficiency is the share of green-band time spent inside the band, e.g.
                // 1500 of 2000 gives 75. Operation efficiency is the green-band share of total
                // time, e.g. 2000 of 3600 gives about 55.56.
                dados.eficienciamot = (decimal)registro.tempodentrofaixaverde * 100 / dados.tempofaixaverde;
                dados.eficienciaope = (decimal)registro.tempofaixaverde * 100 / dados.tempototal;
                dados.ieficienciamot = 100 - dados.eficienciamot;
                dados.ieficienciaope = 100 - dados.eficienciaope;
                // The score starts at the driver efficiency. Each matching alarm's discount is
                // subtracted from it in the alarm loop, and it is floored at zero at the end.
                dados.nota = dados.eficienciamot;


                // Pie of driver efficiency against its complement. The two slices always add up to
                // 100.
                JQChart graph_eficiencia_motorista = new JQChart();
                graph_eficiencia_motorista.Type = ChartType.Pie;
                // The chart ID combines vehicle, agrupador and operation, so charts on pages with
                // different keys get different IDs.
                graph_eficiencia_motorista.ID = "graph_efMot_" + registro.codigo_veiculo.ToString() + "_" + registro.codigo_agrupador.ToString() + "_" + registro.operacao.ToString();
                graph_eficiencia_motorista.Title = new ChartTitleSettings { Text = "Eficiência do Motorista" };
                graph_eficiencia_motorista.Series = new List<ChartSeriesSettings>
                {
                    new ChartSeriesSettings { Data = new List<ChartPoint>
                        { new ChartPoint { X = "Eficiência", Y = dados.eficienciamot}, new ChartPoint { X = "Ineficiência", Y = dados.ieficienciamot } }, Type=ChartType.Pie }
                 };
                // Tooltip and label formatters are JavaScript strings passed through to Highcharts
                // on the client. They show two decimals and a percent sign.
                graph_eficiencia_motorista.ToolTip = new ChartToolTipSettings { Formatter = "function() {return '<b>' + this.point.name + '</b> <br> ' + Highcharts.numberFormat(this.y, 2) +'% ';}" };
                // Each pie takes a quarter of totalWidth and each column chart half, so a row can
                // hold two pies and one column chart.
                graph_eficiencia_motorista.Width = (int)(totalWidth * 0.25);
                graph_eficiencia_motorista.PlotOptions = new ChartPlotOptionsSettings
                {
                    Pie = new ChartPieSettings
                    {
                        AllowPointSelect = true,
                        Size = Unit.Percentage(200),
                        DataLabels = new ChartDataLabelSettings
                        {
                            Enabled = true,
                            Formatter = "function() {return Highcharts.numberFormat(this.y, 2) +'% ';}"
                        }
                    }
                };
                // Client-side export of each chart is turned off. The Exporting settings object is
                // expected to exist on a new JQChart.
                graph_eficiencia_motorista.Exporting.enabled = false;
                charts.Add("eficiencia_motorista", graph_eficiencia_motorista);

                // Pie of operation efficiency against its complement, laid out like the driver
                // pie.
                JQChart graph_eficiencia_operacao = new JQChart();
                graph_eficiencia_operacao.Type = ChartType.Pie;
                graph_eficiencia_operacao.ID = "graph_efOp_" + registro.codigo_veiculo.ToString() + "_" + registro.codigo_agrupador.ToString() + "_" + registro.operacao.ToString();
                graph_eficiencia_operacao.Title = new ChartTitleSettings { Text = "Eficiência da Operação" };
                graph_eficiencia_operacao.Series = new List<ChartSeriesSettings>
                {
                     new ChartSeriesSettings { Data = new List<ChartPoint>
                        { new ChartPoint { X = "Eficiência", Y = dados.eficienciaope}, new ChartPoint { X = "Ineficiência", Y = dados.ieficienciaope } }, Type=ChartType.Pie }
                };
                graph_eficiencia_operacao.ToolTip = new ChartToolTipSettings { Formatter = "function() {return '<b>' + this.point.name + '</b> <br> ' + Highcharts.numberFormat(this.y, 2) +'% ';}" };
                graph_eficiencia_operacao.Width = (int)(totalWidth * 0.25);
                graph_eficiencia_operacao.PlotOptions = new ChartPlotOptionsSettings
                {
                    Pie = new ChartPieSettings
                    {
                        AllowPointSelect = true,
                        Size = Unit.Percentage(200),
                        DataLabels = new ChartDataLabelSettings
                        {
                            Enabled = true,
                            Formatter = "function() {return Highcharts.numberFormat(this.y, 2) +'% ';}"
                        }
                    }
                };
                graph_eficiencia_operacao.Exporting.enabled = false;
                charts.Add("eficiencia_operacao", graph_eficiencia_operacao);

                // Columns showing how the movement time splits across four time-of-day blocks.
                JQChart graph_periodo_movimentacao = new JQChart();
                graph_periodo_movimentacao.Type = ChartType.Column;
                graph_periodo_movimentacao.ID = "graph_per_mov_" + registro.codigo_veiculo.ToString() + "_" + registro.codigo_agrupador.ToString() + "_" + registro.operacao.ToString();
                graph_periodo_movimentacao.Title = new ChartTitleSettings { Text = "Período de Movimentação" };
                graph_periodo_movimentacao.XAxis = new List<ChartXAxisSettings> { new ChartXAxisSettings { Categories = new List<string> { "06h - 12h", "12h - 18h", "18h - 24h", "0h - 6h" } } };
                graph_periodo_movimentacao.YAxis = new List<ChartYAxisSettings> { new ChartYAxisSettings { Title = new ChartTitleSettings { Text = "Percentual" }, Min = 0, TickInterval = 10 } };
                graph_periodo_movimentacao.Legend = new ChartLegendSettings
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
                // Each value is that block's movement time as a percentage of the adjusted
                // movement time. The values pair with the categories by position:
                // tempo_movimento2, 3, 4 and 1 go to "06h - 12h", "12h - 18h", "18h - 24h" and "0h
                // - 6h".
                var listaPer = new List<decimal> { (new decimal(100) * (decimal)registro.tempo_movimento2 / dados.tempomovimento), (new decimal(100) * (decimal)registro.tempo_movimento3) / dados.tempomovimento, (new decimal(100) * (decimal)registro.tempo_movimento4 / dados.tempomovimento), (new decimal(100) * (decimal)registro.tempo_movimento1) / dados.tempomovimento };
                graph_periodo_movimentacao.Series = new List<ChartSeriesSettings>
                {
                    new ChartSeriesSettings { Stack = "0", Name = "% Movimentação", Data = new List<ChartPoint>().FromCollection(listaPer) },
                };
                graph_periodo_movimentacao.ToolTip = new ChartToolTipSettings { Formatter = "function() {return this.series.name + '<br />' + this.x + ': ' + Highcharts.numberFormat(this.y, 2) + '%';}" };
                graph_periodo_movimentacao.Width = (int)(totalWidth * 0.5);
                graph_periodo_movimentacao.PlotOptions = new ChartPlotOptionsSettings
                {
                    Column = new ChartColumnSettings
                    {
                        DataLabels = new ChartDataLabelSettings
                        {
                            Enabled = true,
                            Formatter = "function() {return '<b>' + Highcharts.numberFormat(this.y, 2) + '%</b>';}",
                            Y = -20
                        }
                    }
                };
                graph_periodo_movimentacao.Exporting.enabled = false;
                charts.Add("periodo_movimentacao", graph_periodo_movimentacao);

                // Columns showing the share of time in each of the six speed bands.
                JQChart graph_tempo_velocidade = new JQChart();
                graph_tempo_velocidade.Type = ChartType.Column;
                graph_tempo_velocidade.ID = "graph_tem_vel_" + registro.codigo_veiculo.ToString() + "_" + registro.codigo_agrupador.ToString() + "_" + registro.operacao.ToString();
                graph_tempo_velocidade.Title = new ChartTitleSettings { Text = "Tempo(%) x Velocidade (km/h)" };
                graph_tempo_velocidade.XAxis = new List<ChartXAxisSettings> { new ChartXAxisSettings { Categories = new List<string> { "0 - 20", "20 - 40", "40 - 60", "60 - 80", "80 - 100", "100 - 120" } } };
                graph_tempo_velocidade.YAxis = new List<ChartYAxisSettings> { new ChartYAxisSettings { Title = new ChartTitleSettings { Text = "Percentual" }, Min = 0, TickInterval = 10 } };
                graph_tempo_velocidade.Legend = new ChartLegendSettings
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
                // Band times are summed so each band can be shown as a share of the total.
                var somaVel = (decimal)registro.velocidade1 + (decimal)registro.velocidade2 + (decimal)registro.velocidade3 + (decimal)registro.velocidade4 + (decimal)registro.velocidade5 + (decimal)registro.velocidade6;
                // Each band is 100 · band / sum, or zero for all six when the sum is zero. With a
                // non-zero sum the six values add up to 100.
                var listaVeloc = new List<decimal> { 
                    (somaVel.Equals(decimal.Zero) ? decimal.Zero : (new decimal(100) * (decimal)registro.velocidade1 / somaVel)), 
                    (somaVel.Equals(decimal.Zero) ? decimal.Zero : (new decimal(100) * (decimal)registro.velocidade2 / somaVel)), 
                    (somaVel.Equals(decimal.Zero) ? decimal.Zero : (new decimal(100) * (decimal)registro.velocidade3 / somaVel)), 
                    (somaVel.Equals(decimal.Zero) ? decimal.Zero : (new decimal(100) * (decimal)registro.velocidade4 / somaVel)), 
                    (somaVel.Equals(decimal.Zero) ? decimal.Zero : (new decimal(100) * (decimal)registro.velocidade5 / somaVel)), 
                    (somaVel.Equals(decimal.Zero) ? decimal.Zero : (new decimal(100) * (decimal)registro.velocidade6 / somaVel)) 
                };
                graph_tempo_velocidade.Series = new List<ChartSeriesSettings>
                {
                    new ChartSeriesSettings { Stack = "0", Name = "Velocidade x Tempo", Data = new List<ChartPoint>().FromCollection(listaVeloc) },
                };
                graph_tempo_velocidade.ToolTip = new ChartToolTipSettings { Formatter = "function() {return this.series.name + '<br />' + this.x + ': ' + Highcharts.numberFormat(this.y, 2) + '%';}" };
                graph_tempo_velocidade.Width = (int)(totalWidth * 0.5);
                graph_tempo_velocidade.PlotOptions = new ChartPlotOptionsSettings
                {
                    Column = new ChartColumnSettings
                    {
                        DataLabels = new ChartDataLabelSettings
                        {
                            Enabled = true,
                            Formatter = "function() {return '<b>' + Highcharts.numberFormat(this.y, 2) + '%</b>';}",
                            Y = -20
                        }
                    }
                };
                graph_tempo_velocidade.Exporting.enabled = false;
                charts.Add("tempo_velocidade", graph_tempo_velocidade);


                // Columns showing the share of time in each of the five engine-speed bands. The
                // title gives the unit as hundreds of rpm.
                JQChart graph_tempo_giro = new JQChart();
                graph_tempo_giro.Type = ChartType.Column;
                graph_tempo_giro.ID = "graph_tem_giro_" + registro.codigo_veiculo.ToString() + "_" + registro.codigo_agrupador.ToString() + "_" + registro.operacao.ToString();
                graph_tempo_giro.Title = new ChartTitleSettings { Text = "Tempo (%) x Giro Motor (x100rpm)" };
                
                // Default band labels, used for synthetic pages covering several vehicles and for
                // vehicles without a parameter row.
                var faixaGiro = new string[] { "5-10", "10-15", "15-20", "20-25", "> 25" };
                // Only single-vehicle pages load that vehicle's own band limits, since merged
                // vehicles may have different limits.
                if (dados.totalveiculos < 2)
                {
                    var cdVeiculo = dados.codigoveiculo;
                    // Reads the vehicle's telemetry parameters with raw SQL through the
                    // telemetria_hrom context. This is built by concatenating the numeric vehicle
                    // code.
                    var lstVeiculosFaixa = (telemetriaHrom as Repository<Dashboard.Contexto.Models.TelemetriaHrom>).context.Database.SqlQuery<VeiculoFaixa>(@"SELECT  * FROM veiculos_parametros_telemetria 
                                                                                                                                                  WHERE CODIGOVEICULO = " + cdVeiculo.ToString()).ToList<VeiculoFaixa>();
                    if (lstVeiculosFaixa.Count > 0)
                    {
                        // Only the first parameter row is used. Each limit is divided by 100 to
                        // match the x100rpm axis, e.g. limits 500 and 1000 give "5-10". The last
                        // band is open-ended ("> GIRO5/100").
                        faixaGiro[0] = lstVeiculosFaixa[0].GIRO1 / 100 + "-" + lstVeiculosFaixa[0].GIRO2 / 100;
                        faixaGiro[1] = lstVeiculosFaixa[0].GIRO2 / 100 + "-" + lstVeiculosFaixa[0].GIRO3 / 100;
                        faixaGiro[2] = lstVeiculosFaixa[0].GIRO3 / 100 + "-" + lstVeiculosFaixa[0].GIRO4 / 100;
                        faixaGiro[3] = lstVeiculosFaixa[0].GIRO4 / 100 + "-" + lstVeiculosFaixa[0].GIRO5 / 100;
                        faixaGiro[4] = "> " + lstVeiculosFaixa[0].GIRO5 / 100;
                    }
                }
                graph_tempo_giro.XAxis = new List<ChartXAxisSettings> { new ChartXAxisSettings { Categories = new List<string> { faixaGiro[0], faixaGiro[1], faixaGiro[2], faixaGiro[3], faixaGiro[4] } } };
                graph_tempo_giro.YAxis = new List<ChartYAxisSettings> { new ChartYAxisSettings { Title = new ChartTitleSettings { Text = "Percentual" }, Min = 0, TickInterval = 10 } };
                graph_tempo_giro.Legend = new ChartLegendSettings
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
                // Band shares of somaGiros, with all zeros when it is zero, in the same order as
                // the five labels.
                var listaGiro = new List<decimal> { 
                    (somaGiros.Equals(decimal.Zero) ? decimal.Zero : (new decimal(100) * (decimal)registro.faixagiro1 / somaGiros)), 
                    (somaGiros.Equals(decimal.Zero) ? decimal.Zero : (new decimal(100) * (decimal)registro.faixagiro2 / somaGiros)), 
                    (somaGiros.Equals(decimal.Zero) ? decimal.Zero : (new decimal(100) * (decimal)registro.faixagiro3 / somaGiros)), 
                    (somaGiros.Equals(decimal.Zero) ? decimal.Zero : (new decimal(100) * (decimal)registro.faixagiro4 / somaGiros)),
                    (somaGiros.Equals(decimal.Zero) ? decimal.Zero : (new decimal(100) * (decimal)registro.faixagiro5 / somaGiros))
                };
                graph_tempo_giro.Series = new List<ChartSeriesSettings>
                {
                     new ChartSeriesSettings { Stack = "0", Name = "Giro x Tempo", Data = new List<ChartPoint>().FromCollection(listaGiro) },
                };
                graph_tempo_giro.ToolTip = new ChartToolTipSettings { Formatter = "function() {return this.series.name + '<br />' + this.x + ': ' + Highcharts.numberFormat(this.y, 2) + '%';}" };
                graph_tempo_giro.Width = (int)(totalWidth * 0.5);
                graph_tempo_giro.PlotOptions = new ChartPlotOptionsSettings
                {
                    Column = new ChartColumnSettings
                    {
                        DataLabels = new ChartDataLabelSettings
                        {
                            Enabled = true,
                            Formatter = "function() {return '<b>' + Highcharts.numberFormat(this.y, 2) + '%</b>';}",
                            Y = -20
                        }
                    }
                };
                graph_tempo_giro.Exporting.enabled = false;
                charts.Add("tempo_giro", graph_tempo_giro);

                // Picks this page's alarms. The agrupador must always match. The operation must
                // match unless the page is synthetic and agrupado. The vehicle must match unless
                // the page is synthetic, where alarm vehicles were grouped as 0. Alarms are taken
                // in operation order.
                foreach (var alarm in resultListAlarmes.Where(x => x.codigo_agrupador.Equals(registro.codigo_agrupador) && ((sintetico && agrupado) || x.operacao.Equals(registro.operacao.Value)) && (sintetico || x.codigo_veiculo.Equals(registro.codigo_veiculo.Value))).OrderBy(x => x.operacao))
                {
                    // A synthetic agrupado page spans several operations, so each alarm gets its
                    // own operation's name and driver efficiency.
                    if (sintetico && agrupado)
                    {
                        // Reads the ungrouped hourly rows, so the per-operation green-band times
                        // are summed from scratch.
                        var telemetriaOperacao = telemetriaList.Where(x => x.codigo_agrupador == registro.codigo_agrupador && x.operacao == alarm.operacao).ToList();
                        alarm.descricaoOperacao = listaOperacoes.Where(x => x.codigo.Equals(alarm.operacao)).Select(x => x.descricao).FirstOrDefault();
                        alarm.tempoFaixaVerdeOperacao = (decimal)telemetriaOperacao.Sum(x => x.tempofaixaverde);
                        alarm.tempoDentroFaixaVerdeOperacao = (decimal)telemetriaOperacao.Sum(x => x.tempodentrofaixaverde);
                        // Efficiency is zero when that operation has no green-band time, which
                        // avoids a division by zero.
                        alarm.eficienciaMotorista = (alarm.tempoFaixaVerdeOperacao > 0) ? alarm.tempoDentroFaixaVerdeOperacao * 100 / alarm.tempoFaixaVerdeOperacao : 0;
                    }
                    // A missing weight row leaves permitido null. Zero means nothing is allowed
                    // and the full count or duration counts as excess.
                    if (alarm.permitido == null) alarm.permitido = decimal.Zero;
                    // Tolerance "T" measures the alarm by occurrence count. Any other value,
                    // including null from the LEFT JOIN, measures it by duration in seconds.
                    if (alarm.toleranciaquantidade == "T")
                    {
                        alarm.registrado = alarm.quantidade_vezes.ToString();
                        // The allowed count is permitido percent of the raw group tempototal,
                        // rounded by Convert.ToInt32. For example permitido 2 with 3600 s allows
                        // 72.
                        alarm.strPermitido = Convert.ToInt32((alarm.permitido * registro.tempototal / 100)).ToString();
                        // Excess is count minus the allowed count, floored at zero. For example
                        // 100 occurrences with 72 allowed give 28.
                        alarm.excedido = alarm.quantidade_vezes - Convert.ToInt32((alarm.permitido * registro.tempototal / 100));
                        if (alarm.excedido < decimal.Zero) alarm.excedido = decimal.Zero;
                        alarm.strExcedido = alarm.excedido.ToString();
                        if (alarm.peso == null) alarm.peso = decimal.Zero;
                        // The discount is weight · excess / green-band time · 100. For example
                        // peso 1, excess 28 and 2000 s give 1.4. With no green-band time the
                        // discount is left unset.
                        if (registro.tempofaixaverde > 0) alarm.descontos = alarm.peso.Value * alarm.excedido / registro.tempofaixaverde.Value * 100;
                    }
                    else
                    {
                        // Recorded, allowed and excess values are shown as durations built from
                        // seconds through Util.Horas.
                        alarm.registrado = Dashboard.Dominio.Components.Util.Horas(TimeSpan.FromSeconds(alarm.duracao));
                        // permitido is truncated to an integer before use. For example 5 over 3600
                        // s allows 180 s.
                        alarm.strPermitido = Dashboard.Dominio.Components.Util.Horas(TimeSpan.FromSeconds((int)(((int)alarm.permitido * registro.tempototal) / 100)));
                        // Excess seconds are duration minus allowed seconds, floored at zero. For
                        // example 300 s recorded with 180 allowed gives 120 s.
                        alarm.excedido = alarm.duracao - (int)(((int)alarm.permitido * registro.tempototal) / 100);
                        if (alarm.excedido < decimal.Zero) alarm.excedido = decimal.Zero;
                        alarm.strExcedido = Dashboard.Dominio.Components.Util.Horas(TimeSpan.FromSeconds((int)alarm.excedido));
                        if (alarm.peso == null) alarm.peso = decimal.Zero;
                        if (registro.tempofaixaverde > 0) alarm.descontos = alarm.peso.Value * alarm.excedido / registro.tempofaixaverde.Value * 100;
                    }
                    // Discounts are never negative, so an alarm can only lower the score.
                    if (alarm.descontos < decimal.Zero) alarm.descontos = decimal.Zero;
                    dados.nota -= alarm.descontos;
                    // The scored alarm object is added to the page, and the same instance stays in
                    // resultListAlarmes.
                    dados.alarmes.Add(alarm);
                }

                // The score is floored at zero after all discounts, so it ends between 0 and the
                // driver efficiency.
                if (dados.nota < decimal.Zero) dados.nota = decimal.Zero;

                pagina.setGraphs(charts);
                pagina.dados.Add("viewData", dados);
                pagina.indexPagina = page;
                // The flag is true only on the page with the highest index.
                pagina.ultimaPagina = ((page == (ultimaPagina - 1)));
                // After the loop, ultima holds the last page's flag. It is true when at least one
                // page was built and false when there were none.
                ultima = pagina.ultimaPagina;
                paginas.Add(pagina);
                page += 1;
            }

            // The page list becomes the report view model. Its indexPagina is the class's page
            // value when one is set.
            Dashboard.Dominio.Interfaces.IViewModel viewModel = new Dashboard.Dominio.ViewModel.PagesBaseViewModel(paginas);
            viewModel.ultimaPagina = ultima;
            if (this.page != null) viewModel.indexPagina = (int)this.page;
            // The title depends only on the mode. "operacoes" carries the full key list built
            // before the page filter.
            viewModel.dados.Add("Titulo", sintetico ? "Telemetria Por Hora - Sintético" : "Telemetria Por Hora - Analítico");
            viewModel.dados.Add("operacoes", operadores);
            return viewModel;
        }
}
}
