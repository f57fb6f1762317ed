/*
 * Builds a column chart of a productive-to-total ratio for each day of the week, using records
 * from two repositories that are narrowed by user filters. GetData reads the filtered
 * SetoresRealizados records and turns each valid one's horimeter span into a daily total. It then
 * scans that record's TabelasRepositorio rows for "col" flag readings and adds them to a daily
 * collection sum. Each day's percentage becomes one chart column. getEspecifications turns the
 * shared IFiltro into a specification, and GetFilter lists the filter fields and lookup queries a
 * client can offer. setTotalWidth and setGraphID should be called before GetData because the chart
 * reads both values.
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
    /// GetData needs the three-argument constructor, because it reads both repositories and the
    /// filter; the other constructors leave the repositories null.
    /// </summary>
    public class TempoProdutivoTotalService : Services
    {
        /// <summary>
        /// Source of the per-sector execution records that GetData aggregates by weekday.
        /// </summary>
        private IRepository<SetoresRealizados> repositorio;
        private IRepository<TabelasRepositorio> tabelasRepositorio;
        /// <summary>
        /// Shared by getEspecifications and GetFilter; both only read field values, filter types
        /// and second values from it.
        /// </summary>
        private IFiltro _filtro;
        /// <summary>
        /// Holds the chart width after setTotalWidth takes 25 off; it stays 0 if setTotalWidth is
        /// never called.
        /// </summary>
        private int totalWidth { get; set; }
        /// <summary>
        /// Appended to the fixed chart ID prefix so several charts can sit on one page; if it is
        /// never set, the ID is just the prefix.
        /// </summary>
        private string graphID { get; set; }

        /// <summary>
        /// One accumulator per weekday: the sum of horimeter spans and the sum of collection spans,
        /// both in the same horimeter units.
        /// </summary>
        private class TempoProdutivoTotalCalculo
        {
            public TempoProdutivoTotalCalculo()
            {
                horimetroTotal = 0;
                horimetroColeta = 0;
            }

            public int horimetroTotal { get; set; }
            public int horimetroColeta { get; set; }
            /// <summary>
            /// Percentage of collection over total, e.g. total 200 and collection 50 give
            /// 50/200*100 = 25; the conversion to decimal keeps the fraction that integer division
            /// would drop.
            /// </summary>
            public decimal valorCalculado
            {
                get
                {
                    // A day with no valid records has a total of 0, so it reports 0 instead of
                    // dividing by zero.
                    if (horimetroTotal.Equals(0)) return 0;
                    else
                        return (Convert.ToDecimal(horimetroColeta) / Convert.ToDecimal(horimetroTotal)) * 100;
                }
            }

            //Tempo Produtivo / Tempo Total
        }

        public TempoProdutivoTotalService()
        {

        }

        public TempoProdutivoTotalService(IFiltro filtro)
        {
            _filtro = filtro;
        }

        public TempoProdutivoTotalService(IRepository<SetoresRealizados> repo, IRepository<TabelasRepositorio> repoTabelasRepositorio, IFiltro filtro)
        {
            repositorio = repo;
            tabelasRepositorio = repoTabelasRepositorio;
            _filtro = filtro;
        }

        /// <summary>
        /// Pipeline: filtered query, per-record validation, weekday totals, per-record collection
        /// scan, then percentages into a single chart series.
        /// </summary>
        public IViewModel GetData(Boolean export = false)
        {
            // The specification is evaluated once here, and the list is materialized before the
            // loop.
            List<SetoresRealizados> result = repositorio.Find(getEspecifications()).ToList();

            var series = new List<ChartSeriesSettings>();

            // All seven days are created up front so the indexer below never misses a key, and
            // days with no data still produce a 0 column.
            var tempoPorDias = new Dictionary<DayOfWeek, TempoProdutivoTotalCalculo>()
            {
                { DayOfWeek.Monday, new TempoProdutivoTotalCalculo() },
                { DayOfWeek.Tuesday, new TempoProdutivoTotalCalculo() },
                { DayOfWeek.Wednesday, new TempoProdutivoTotalCalculo() },
                { DayOfWeek.Thursday, new TempoProdutivoTotalCalculo() },
                { DayOfWeek.Friday, new TempoProdutivoTotalCalculo() },
                { DayOfWeek.Saturday, new TempoProdutivoTotalCalculo() },
                { DayOfWeek.Sunday, new TempoProdutivoTotalCalculo() }
            };

            foreach (var setorRealizado in result)
            {
                // A record counts only if both horimeter readings and the end time exist, both
                // readings are positive, and the start reading is not above the end reading; all
                // others are skipped.
                if( setorRealizado.horimetro == null ||
                    setorRealizado.horimetro_fim == null ||
                    setorRealizado.horimetro > setorRealizado.horimetro_fim ||
                    setorRealizado.datahora_fim == null ||
                    setorRealizado.horimetro <= 0 ||
                    setorRealizado.horimetro_fim <= 0
                ) continue;

                // datahora_inicio is non-nullable here, so only the end needed the null check
                // above.
                TimeSpan tsDif = setorRealizado.datahora_fim.Value - setorRealizado.datahora_inicio;

                //Para coletas que tiveram mais que um dia de execução, melhor mandar fora da comparação.
                if (tsDif.TotalHours > 24) continue;

                // The weekday comes from data_execucao, not from the start or end timestamps, so a
                // record crossing midnight is counted on its execution date.
                DayOfWeek dayOfWeek = setorRealizado.data_execucao.DayOfWeek;
                // Example: horimetro 120 and horimetro_fim 150 add 30 to that weekday's total.
                tempoPorDias[dayOfWeek].horimetroTotal += (setorRealizado.horimetro_fim.Value - setorRealizado.horimetro.Value);

                //Será verificado os horimetros, verificar quais destes horimetros tem o tipo_flag_valorvalido igual a 'col' -> Coleta
                //Se o tipo_flag_valorvalido foi coleta, será calculado a diferença do horimetro, comparando o horimetro baixo com o
                //primeiro horimetro que pegou da tabela tabeltasrepositorio e somado na variavel horimetroColeta

                //Se barrar dessa maneira: veículo - dia - horimetro - flag >> 3 - 24/04 - 5 ok - ligado
                //                                                              3 - 24/04 - 4 err - coleta >> Joga na coleta o 4 - 5

                bool flagColeta = false;
                // valorColetaTemp and veiculoColeta hold the reading and vehicle of the last "col"
                // row until the next non-col row closes the interval.
                int valorColetaTemp = 0;
                int? veiculoColeta = null;
                // One query per accepted record, fetching the rows that share its
                // chave_estrangeira. Sorting by vehicle and then time keeps each vehicle's
                // readings in sequence, so the "next row" pairing below stays within one vehicle's
                // timeline.
                foreach (var tabela in tabelasRepositorio.List(x => x.chave_estrangeira.Equals(setorRealizado.chave_estrangeira)).OrderBy(x => x.codigoveiculo).ThenBy(x => x.datahora))
                {
                    // Rows without a reading are skipped without clearing the flag, so a pending
                    // "col" reading pairs with the next row that has a reading.
                    if (tabela.horimetro == null) continue;

                    // The match ignores surrounding spaces and case, so " COL " counts. A later
                    // "col" row overwrites an earlier pending one.
                    if (tabela.tipo_flag_valorvalido != null &&  tabela.tipo_flag_valorvalido.Trim().ToLower().Equals("col"))
                    {
                        flagColeta = true;
                        valorColetaTemp = tabela.horimetro.Value;
                        veiculoColeta = tabela.codigoveiculo;
                        continue;
                    }

                    // Only the first non-col row after a "col" row closes the interval, and the
                    // flag is cleared either way.
                    if (flagColeta)
                    {
                        flagColeta = false;
                        // Example: vehicle 3 with "col" at 4 followed by a row at 5 adds 5 - 4 =
                        // 1. If the next row belongs to another vehicle, nothing is added.
                        if (veiculoColeta == tabela.codigoveiculo)
                            tempoPorDias[dayOfWeek].horimetroColeta += tabela.horimetro.Value - valorColetaTemp;
                        valorColetaTemp = 0;
                    }
                }
            }

            // Values are read from tempoPorDias, whose entries were added Monday through Sunday;
            // the X-axis labels SEG..DOM are matched to them by position.
            var datasConvert = new List<decimal>();

            foreach (var keyValuePair in tempoPorDias)
                datasConvert.Add(keyValuePair.Value.valorCalculado);

            // A single unnamed series is used; the legend is disabled below because there is
            // nothing to tell apart.
            series.Add(new ChartSeriesSettings()
            {
                Data = new List<ChartPoint>().FromCollection(datasConvert)
            });

            // Width and ID depend on setTotalWidth and setGraphID having been called before this
            // method.
            JQChart chart = new JQChart()
            {
                ID = "graphTempoProdutivoTotal" + graphID,
                Width = totalWidth,
                Type = ChartType.Column,
                Title = new ChartTitleSettings
                {
                    Text = "Tempo Produtivo / Tempo Total"
                },
                Series = series
            };
            chart.YAxis = new List<ChartYAxisSettings>() { new ChartYAxisSettings { Title = new ChartTitleSettings { Text = "Tempo Produtivo / Tempo Total" } } };
            // The order of these labels must match the Monday-to-Sunday insertion order of
            // tempoPorDias.
            chart.XAxis = new List<ChartXAxisSettings> { new ChartXAxisSettings { Categories = new List<string>() { "SEG", "TER", "QUA", "QUI", "SEX", "SAB", "DOM" } } };
            // These JavaScript strings run on the client in Highcharts and show the value with two
            // decimals and a percent sign; the value is already multiplied by 100.
            chart.ToolTip = new ChartToolTipSettings
            {
                Formatter = "function() {return this.x + ': <b>'+ Highcharts.numberFormat(this.y, 2) +'%</b>' ;}"
            };
            chart.PlotOptions = new ChartPlotOptionsSettings
            {
                Column = new ChartColumnSettings
                {
                    DataLabels = new ChartDataLabelSettings
                    {
                        Enabled = true,
                        Formatter = "function(){ return Highcharts.numberFormat(this.y, 2) + ' %';  }"
                    }
                }
            };
            chart.Legend = new ChartLegendSettings { Enabled = false };
            // "Titulo" is added to the view model's dados next to the chart for the consuming
            // view.
            var viewModel = new BaseViewModel(chart);
            
            viewModel.dados.Add("Titulo", "Tempo Produtivo / Tempo Total");

            return viewModel;
        }

        public IViewModel GetDataDetalhamento()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Starts from records that have a sector code and ANDs one clause per filled-in filter
        /// field. A filter type that matches no branch adds nothing, and a field with no value is
        /// ignored.
        /// </summary>
        private IEspecificacao<SetoresRealizados> getEspecifications()
        {
            var especification = EspecificacaoSetoresRealizados.CodigoSetorNotNull();

            // The companies value is a JSON array of integers; an empty array adds no clause.
            if (_filtro.CampoContemValor("empresas"))
            {
                var empresasTipoFiltro = _filtro.PegarTipoFiltro("empresas"); //A princípio lista.
                var empresasCampoFiltro = _filtro.PegarValorCampo("empresas");

                if (empresasTipoFiltro.Equals("lista"))
                {
                    var empresasFiltradas = JsonConvert.DeserializeObject<List<int>>(empresasCampoFiltro);
                    if (empresasFiltradas.Count > 0)
                        especification = especification.And(EspecificacaoSetoresRealizados.ListaEmpresas(empresasFiltradas));
                }
            }
            // For "lista" and "selecionar", the value is a comma-separated string split as-is,
            // without trimming, so "1, 2" yields "1" and " 2".
            if (_filtro.CampoContemValor("identificador"))
            {
                var identificadorTipoFiltro = _filtro.PegarTipoFiltro("identificador"); //A princípio igual, contem, e lista
                var identificadorCampoFiltro = _filtro.PegarValorCampo("identificador");

                if (identificadorTipoFiltro.Equals("igual"))
                    especification = especification.And(EspecificacaoSetoresRealizados.IdentificadorIgual(identificadorCampoFiltro));
                else if (identificadorTipoFiltro.Equals("diferente"))
                    especification = especification.And(EspecificacaoSetoresRealizados.IdentificadorDiferente(identificadorCampoFiltro));
                else if (identificadorTipoFiltro.Equals("contem"))
                    especification = especification.And(EspecificacaoSetoresRealizados.ContemIdentificador(identificadorCampoFiltro));
                else if (identificadorTipoFiltro.Equals("lista"))
                {
                    var testeLista = identificadorCampoFiltro.Split(',').ToList();
                    especification = especification.And(EspecificacaoSetoresRealizados.ListaIdentificadores(testeLista));
                }
                else if (identificadorTipoFiltro.Equals("selecionar"))
                {
                    //2016-07 - A partir daqui, será buscado pelo código dos veículos e não pelo identificador.
                    var listaCodigoVeiculos = identificadorCampoFiltro.Split(',').ToList();
                    especification = especification.And(EspecificacaoSetoresRealizados.ListaCodigoVeiculos(listaCodigoVeiculos));
                }

            }
            // Same type branches as identificador: "selecionar" matches sector codes, while
            // "lista" and the others match on the sector fields used by
            // EspecificacaoSetoresRealizados.
            if (_filtro.CampoContemValor("setor"))
            {
                var setorTipoFiltro = _filtro.PegarTipoFiltro("setor"); // A princípio igual, contem, lista
                var setorCampoFiltro = _filtro.PegarValorCampo("setor");

                if (setorTipoFiltro.Equals("igual"))
                    especification = especification.And(EspecificacaoSetoresRealizados.SetorIgual(setorCampoFiltro));
                else if (setorTipoFiltro.Equals("diferente"))
                    especification = especification.And(EspecificacaoSetoresRealizados.SetorDiferente(setorCampoFiltro));
                else if (setorTipoFiltro.Equals("contem"))
                    especification = especification.And(EspecificacaoSetoresRealizados.ContemSetor(setorCampoFiltro));
                else if (setorTipoFiltro.Equals("lista"))
                {
                    var testeLista = setorCampoFiltro.Split(',').ToList();
                    especification = especification.And(EspecificacaoSetoresRealizados.ListaSetores(testeLista));
                }
                else if (setorTipoFiltro.Equals("selecionar"))
                {
                    //2016-07 - A partir daqui, será buscado pelo código dos setores e não pela descrição do setor.
                    var listaCodigoSetores = setorCampoFiltro.Split(',').ToList();
                    especification = especification.And(EspecificacaoSetoresRealizados.ListaCodigoSetores(listaCodigoSetores));
                }
            }
            // "igual" and "entre" parse dates with Convert.ToDateTime, and "ultimos" parses a
            // count with Convert.ToInt32. Text that cannot be parsed throws FormatException.
            if (_filtro.CampoContemValor("data"))
            {
                var dataTipoFiltro = _filtro.PegarTipoFiltro("data"); // A princípio igual, entre, hoje, ontem, semana, mes, ano
                var dataCampoFiltro = _filtro.PegarValorCampo("data");

                if (dataTipoFiltro.Equals("igual"))
                    especification = especification.And(EspecificacaoSetoresRealizados.DataIgual(Convert.ToDateTime(dataCampoFiltro)));
                else if (dataTipoFiltro.Equals("entre"))
                {
                    // The period end is the filter's second value; the first value is the start.
                    var dataPeriodoFinalCampoFiltro = _filtro.PegarValor2Campo("data");
                    especification = especification.And(EspecificacaoSetoresRealizados.DataEntre(Convert.ToDateTime(dataCampoFiltro), Convert.ToDateTime(dataPeriodoFinalCampoFiltro)));
                }
                else if (dataTipoFiltro.Equals("hoje"))
                    especification = especification.And(EspecificacaoSetoresRealizados.DataHoje());
                else if (dataTipoFiltro.Equals("ontem"))
                    especification = especification.And(EspecificacaoSetoresRealizados.DataOntem());
                else if (dataTipoFiltro.Equals("semana"))
                    especification = especification.And(EspecificacaoSetoresRealizados.DataSemana());
                else if (dataTipoFiltro.Equals("mes"))
                    especification = especification.And(EspecificacaoSetoresRealizados.DataMes());
                else if (dataTipoFiltro.Equals("ano"))
                    especification = especification.And(EspecificacaoSetoresRealizados.DataAno());
                else if (dataTipoFiltro.Equals("ultimos"))
                    especification = especification.And(EspecificacaoSetoresRealizados.DataUltimos(Convert.ToInt32(dataCampoFiltro)));
            }
            // Unlike the other fields, "lista" and "selecionar" share one branch here and both
            // build a macro sector list.
            if (_filtro.CampoContemValor("macro_setor"))
            {
                var macroSetorTipoFiltro = _filtro.PegarTipoFiltro("macro_setor"); // A princípio igual, contém, lista
                var macroSetorCampoFiltro = _filtro.PegarValorCampo("macro_setor");

                if (macroSetorTipoFiltro.Equals("igual"))
                    especification = especification.And(EspecificacaoSetoresRealizados.MacroSetorIgual(macroSetorCampoFiltro));
                else if (macroSetorTipoFiltro.Equals("diferente"))
                    especification = especification.And(EspecificacaoSetoresRealizados.MacroSetorDiferente(macroSetorCampoFiltro));
                else if (macroSetorTipoFiltro.Equals("contem"))
                    especification = especification.And(EspecificacaoSetoresRealizados.ContemMacroSetor(macroSetorCampoFiltro));
                else if (macroSetorTipoFiltro.Equals("lista") || macroSetorTipoFiltro.Equals("selecionar"))
                {
                    var testeLista = macroSetorCampoFiltro.Split(',').ToList();
                    especification = especification.And(EspecificacaoSetoresRealizados.ListaMacroSetores(testeLista));
                }
            }
            // The single-value comparisons convert the value to int, so non-numeric text throws,
            // while "lista" and "selecionar" pass the split strings through unconverted.
            if (_filtro.CampoContemValor("operacao"))
            {
                var operacaoTipoFiltro = _filtro.PegarTipoFiltro("operacao"); // A princípio igual, diferente, entre, lista
                var operacaoCampoFiltro = _filtro.PegarValorCampo("operacao");
                if (operacaoTipoFiltro.Equals("igual"))
                    especification = especification.And(EspecificacaoSetoresRealizados.OperacaoIgual(Convert.ToInt32(operacaoCampoFiltro)));
                else if (operacaoTipoFiltro.Equals("diferente"))
                    especification = especification.And(EspecificacaoSetoresRealizados.OperacaoDiferente(Convert.ToInt32(operacaoCampoFiltro)));
                else if (operacaoTipoFiltro.Equals("maior"))
                    especification = especification.And(EspecificacaoSetoresRealizados.OperacaoMaior(Convert.ToInt32(operacaoCampoFiltro)));
                else if (operacaoTipoFiltro.Equals("menor"))
                    especification = especification.And(EspecificacaoSetoresRealizados.OperacaoMenor(Convert.ToInt32(operacaoCampoFiltro)));
                else if (operacaoTipoFiltro.Equals("entre"))
                {
                    // Both bounds are converted to int; the first value is the lower bound passed
                    // first.
                    var operacao2CampoFiltro = _filtro.PegarValor2Campo("operacao");
                    especification = especification.And(EspecificacaoSetoresRealizados.OperacaoEntre(Convert.ToInt32(operacaoCampoFiltro), Convert.ToInt32(operacao2CampoFiltro)));
                }
                else if (operacaoTipoFiltro.Equals("lista"))
                {
                    var testeLista = operacaoCampoFiltro.Split(',').ToList();
                    especification = especification.And(EspecificacaoSetoresRealizados.ListaOperacoes(testeLista));
                }
                else if (operacaoTipoFiltro.Equals("selecionar"))
                {
                    //2016-07 - A partir daqui, será buscado pelo código da operação
                    var listaCodigoSetores = operacaoCampoFiltro.Split(',').ToList();
                    especification = especification.And(EspecificacaoSetoresRealizados.ListaCodigoOperacoes(listaCodigoSetores));
                }
            }
            return especification;
        }

        /// <summary>
        /// Describes the filters the client may offer. Each one has a field key, a display name, a
        /// value type and, except for data, a query that lists the selectable values.
        /// </summary>
        public JsonResult GetFilter()
        {
            IFiltroJson filterJson = new FiltroJson();

            var extraSQL = String.Empty;

            // Entries that do not parse as integers are dropped, e.g. ["3","x","7"] becomes " and
            // CODIGOEMPRESA in (3,7)". If none parse, no company clause is added to any query.
            if (_filtro.CampoContemValor("empresas"))
            {
                var empresasCampoFiltro = _filtro.PegarValorCampo("empresas");
                var empresasDesserializada = JsonConvert.DeserializeObject<List<string>>(empresasCampoFiltro);
                int codigoEmpresa;
                var empresasValidas = empresasDesserializada.Where(x => int.TryParse(x, out codigoEmpresa)).ToList();
                if (empresasValidas.Count > 0)
                    extraSQL = " and CODIGOEMPRESA in (" + String.Join(",",empresasValidas) + ")";
            }
            // extraSQL is appended to the WHERE clause of each lookup query, so it must begin with
            // " and".
            filterJson.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "operacao",
                NOMEAMIGAVEL = "Operação",
                TIPO = "numero",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM operacoes WHERE APAGADO = 'F'" + extraSQL
            });
            filterJson.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "identificador",
                NOMEAMIGAVEL = "Veículo",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, CONCAT(IDENTIFICADOR, ' - ', DESCRICAO) FROM veiculos WHERE APAGADO = 'F'" + extraSQL
            });
            filterJson.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "setor",
                NOMEAMIGAVEL = "Setor",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, CONCAT(DESCRICAO, ' - ', MACRO_SETOR) FROM setores WHERE APAGADO = 'F'" + extraSQL
            });
            filterJson.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "macro_setor",
                NOMEAMIGAVEL = "Macro Setor",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT MACRO_SETOR FROM setores WHERE APAGADO = 'F'" + extraSQL
            });
            // Data has no lookup query; the client supplies the date or range itself.
            filterJson.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "data",
                NOMEAMIGAVEL = "Data",
                TIPO = "data"
            });
            // The result is whatever FiltroJson produces from the filters added in this order.
            return filterJson.GetJson();
        }

        public string GenerateExcel()
        {
            throw new NotImplementedException();
        }

        public string GeneratePDF()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The 25 is subtracted from the given width, e.g. 800 becomes 775.
        /// </summary>
        public void setTotalWidth(int width)
        {
            totalWidth = width -25;
        }

        /// <summary>
        /// Must run before GetData, which reads it when building the chart ID.
        /// </summary>
        public void setGraphID(string id)
        {
            graphID = id;
        }
    }
}
