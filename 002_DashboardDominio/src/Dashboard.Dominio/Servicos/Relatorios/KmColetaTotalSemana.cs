/*
 * Builds a column chart of the share of collection kilometres over total kilometres for each
 * weekday, plus the JSON that feeds the report's filter panel. GetData loads SetoresRealizados
 * rows that match a specification built by getEspecifications from the IFiltro fields, then sums
 * odometer distances per weekday into KmColetaTotalSemanaCalculo buckets and hands the percentages
 * to a JQChart. Total distance comes from each row's start and end odometer, while collection
 * distance comes from the TabelasRepositorio readings that share the row's chave_estrangeira.
 * GetFilter reads only the filter, so the filter-only constructor is enough for it, whereas
 * GetData needs the three-argument constructor because it uses both repositories and the filter.
 * setTotalWidth and setGraphID should be called before GetData, since the chart reads their
 * values.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Specifications.Relatorios;
using Dashboard.Dominio.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Trirand.Web.Mvc;

using ExcelLibrary.SpreadSheet;
using System.Data;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    /// <summary>
    /// Km Coleta / Km Total por dia da semana
    /// </summary>
    public class KmColetaTotalSemana : Interfaces.Services
    {
        /// <summary>
        /// Source of the executed sector rows; it is only set by the three-argument constructor,
        /// and GetData queries it first.
        /// </summary>
        private Interfaces.IRepository<SetoresRealizados> repositorio;
        /// <summary>
        /// Source of the timed odometer readings, grouped by chave_estrangeira, from which the
        /// collection kilometres are derived.
        /// </summary>
        private Interfaces.IRepository<TabelasRepositorio> tabelasRepositorio;
        /// <summary>
        /// Request filter read by both getEspecifications and GetFilter; the parameterless
        /// constructor leaves it unset.
        /// </summary>
        private Interfaces.IFiltro _filtro;

        /// <summary>
        /// Konstruktor ohne Parameter
        /// </summary>
        public KmColetaTotalSemana()
        {
        }

        /// <summary>
        /// Konstruktor mit Filter
        /// </summary>
        /// <param name="filtro">Filtro</param>
        public KmColetaTotalSemana(Interfaces.IFiltro filtro)
        {
            // Only the filter is kept here, which serves GetFilter but not GetData.
            this._filtro = filtro;
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="repo">Repositorio</param>
        /// <param name="filtro">Filtro</param>
        public KmColetaTotalSemana(Interfaces.IRepository<SetoresRealizados> repo, Interfaces.IRepository<TabelasRepositorio> repoTabelasRepositorio, Interfaces.IFiltro filtro)
        {
            this.repositorio = repo;
            this.tabelasRepositorio = repoTabelasRepositorio;
            this._filtro = filtro;
        }

        /// <summary>
        /// Chart width in pixels; it stays 0 unless setTotalWidth is called.
        /// </summary>
        private int totalWidth { get; set; }

        /// <summary>
        /// Define a largura total possivel para usar no grafico
        /// </summary>
        /// <param name="width">Largura interna livre do bootstrap</param>
        public void setTotalWidth(int width)
        {
            // Keeps a 25-pixel margin, so a free width of 600 gives a chart 575 wide.
            this.totalWidth = width - 25;
        }

        /// <summary>
        /// Suffix appended to the chart ID so several copies of this chart can share one page.
        /// </summary>
        private string graphID { get; set; }

        /// <summary>
        /// Define o id do grafico para ser unico na tela
        /// </summary>
        /// <param name="id"></param>
        public void setGraphID(string id)
        {
            this.graphID = id;
        }

        /// <summary>
        /// Retorna o resultado de acordo com os parametros definidos pelo filtro
        /// </summary>
        /// <returns></returns>
        public Interfaces.IViewModel GetData(bool export = false)
        {
            // All matching rows are materialised up front; every later step works on this
            // in-memory list.
            List<SetoresRealizados> setoresRealizados = repositorio.Find(getEspecifications()).ToList();
            List<ChartSeriesSettings> series = new List<ChartSeriesSettings>();

            // One bucket per weekday, inserted Monday first and Sunday last; the series built
            // below reads the buckets in the order the dictionary yields them and must line up
            // with the SEG…DOM categories.
            Dictionary<DayOfWeek, KmColetaTotalSemanaCalculo> semanaArray = new Dictionary<DayOfWeek, KmColetaTotalSemanaCalculo> {
                { DayOfWeek.Monday, new KmColetaTotalSemanaCalculo() },
                { DayOfWeek.Tuesday, new KmColetaTotalSemanaCalculo() },
                { DayOfWeek.Wednesday, new KmColetaTotalSemanaCalculo() },
                { DayOfWeek.Thursday, new KmColetaTotalSemanaCalculo() },
                { DayOfWeek.Friday, new KmColetaTotalSemanaCalculo() },
                { DayOfWeek.Saturday, new KmColetaTotalSemanaCalculo() },
                { DayOfWeek.Sunday, new KmColetaTotalSemanaCalculo() }
            };

            foreach(SetoresRealizados setorRealizado in setoresRealizados)
            {
                // A row counts only when both odometer readings are present and the end is not
                // below the start, so the total distance is never negative.
                if (setorRealizado.hodometro != null && setorRealizado.hodometro_fim != null && setorRealizado.hodometro <= setorRealizado.hodometro_fim)
                {
                    // Rows without an end time or with a zero or negative reading are also left
                    // out of both the total and the collection sums.
                    if (setorRealizado.datahora_fim != null && setorRealizado.hodometro > 0 && setorRealizado.hodometro_fim > 0)
                    {
                        TimeSpan diffTime = (TimeSpan)(setorRealizado.datahora_fim - setorRealizado.datahora_inicio);
                        // Trips lasting more than 24 hours are skipped entirely.
                        if(diffTime.TotalHours <= 24)
                        {
                            // The weekday comes from data_execucao, not from the start or end
                            // timestamps, so a trip crossing midnight is counted on its execution
                            // day.
                            DayOfWeek chave = setorRealizado.data_execucao.DayOfWeek;
                            // Total distance is end minus start odometer; a trip from 1000 to 1150
                            // adds 150 to that weekday's total.
                            semanaArray[chave].hodometroTotal += (long)(setorRealizado.hodometro_fim.Value - setorRealizado.hodometro.Value);
                            bool isColeta = false;
                            int ultimoHodometroInicio = 0;
                            // Readings tied to this row are walked in vehicle and then time order;
                            // isColeta and ultimoHodometroInicio form a two-state tracker for open
                            // collection stretches.
                            foreach(var hodo in tabelasRepositorio.List(x => x.chave_estrangeira.Equals(setorRealizado.chave_estrangeira)).OrderBy(x => x.codigoveiculo).ThenBy(x => x.datahora))
                            {
                                // A reading flagged "col" (after trimming and ignoring case) opens
                                // or restarts a collection stretch at its odometer value, so of
                                // several consecutive "col" readings only the last one is used as
                                // the start.
                                if (hodo.tipo_flag_valorvalido != null && hodo.tipo_flag_valorvalido.Trim().ToLower().Equals("col"))
                                {
                                    isColeta = true;
                                    ultimoHodometroInicio = (int)hodo.hodometro.Value;
                                }
                                else if(isColeta)
                                {
                                    // The first non-"col" reading after a stretch closes it;
                                    // readings col 1000, col 1010, other 1040 add 30 to the
                                    // collection sum. A stretch still open when the readings run
                                    // out adds nothing.
                                    isColeta = false;
                                    semanaArray[chave].hodometroColeta += (int)hodo.hodometro.Value - ultimoHodometroInicio;
                                    ultimoHodometroInicio = 0;
                                }
                            }
                        }
                    }
                }
            }

            // Converts each bucket to its percentage, producing seven values in weekday order.
            List<decimal> data = new List<decimal>();
            foreach (KeyValuePair<DayOfWeek, KmColetaTotalSemanaCalculo> pair in semanaArray)
            {
                data.Add(pair.Value.valorCalculado);
            }
            // The whole week is a single unnamed series, which is why the legend is switched off
            // below.
            series.Add(new Trirand.Web.Mvc.ChartSeriesSettings { Data = Trirand.Web.Mvc.PublicListExtensions.FromCollection(new List<ChartPoint>(), data) });

            // The chart ID combines a fixed prefix with graphID, and the width comes from
            // setTotalWidth; the formatters below are JavaScript strings that show each value with
            // two decimals and a percent sign.
            JQChart chartObject = new JQChart
            {
                ID = "graphKmColetaTotalSemana"+this.graphID,
                Width = this.totalWidth,
                Type = ChartType.Column,
                Title = new ChartTitleSettings { Text = "Km Coleta / Km Total" },
                Series = series,
                YAxis = new List<ChartYAxisSettings>{
                    new ChartYAxisSettings
                    {
                        Title = new ChartTitleSettings { Text = "Km Coleta / Km Total" }
                    }
                },
                XAxis = new List<ChartXAxisSettings>
                {
                    new ChartXAxisSettings
                    {
                        Categories = new List<string>{
                            "SEG",
                            "TER",
                            "QUA",
                            "QUI",
                            "SEX",
                            "SAB",
                            "DOM",
                        }
                    }
                },
                ToolTip = new ChartToolTipSettings
                {
                    Formatter = "function() {return this.x + ': <b>'+ Highcharts.numberFormat(this.y, 2) +'%</b>' ;}",
                },
                PlotOptions = new ChartPlotOptionsSettings {
                    Column = new ChartColumnSettings
                    {
                        DataLabels = new ChartDataLabelSettings
                        {
                            Enabled = true,
                            Formatter = "function(){ return Highcharts.numberFormat(this.y, 2) + ' %';  }",
                        }
                    }
                },
                Legend = new ChartLegendSettings
                {
                    Enabled = false
                }
            };

            // The chart travels inside the base view model, with the report title stored under the
            // "Titulo" key.
            return new ViewModel.BaseViewModel(chartObject) { dados = { { "Titulo", "Km Coleta / Km Total" } } };
        }

        /// <summary>
        /// Retorna as especificaçoes para aplicar como filtro nos resultados
        /// </summary>
        /// <returns></returns>
        private Interfaces.IEspecificacao<SetoresRealizados> getEspecifications()
        {
            // Every specification starts by requiring a sector code, and each filter field below
            // narrows it further with And; a field type not listed in its branch adds no
            // condition.
            IEspecificacao<SetoresRealizados> espec = EspecificacaoSetoresRealizados.CodigoSetorNotNull();
            if (_filtro.CampoContemValor("empresas"))
            {
                string filtroTipo = _filtro.PegarTipoFiltro("empresas");
                string filtroValor = _filtro.PegarValorCampo("empresas");
                // For companies, "lista" holds a JSON array of integers; an empty array adds no
                // condition.
                if (filtroTipo.Equals("lista"))
                {
                    List<int> filterRequest = JsonConvert.DeserializeObject<List<int>>(filtroValor);
                    if (filterRequest.Count > 0)
                    {
                        espec = espec.And(EspecificacaoSetoresRealizados.ListaEmpresas(filterRequest));
                    }
                }
            }

            if (_filtro.CampoContemValor("identificador"))
            {
                string filtroTipo = _filtro.PegarTipoFiltro("identificador");
                string filtroValor = _filtro.PegarValorCampo("identificador");
                if (filtroTipo.Equals("igual"))
                {
                    espec = espec.And(EspecificacaoSetoresRealizados.IdentificadorIgual(filtroValor));
                }
                else if (filtroTipo.Equals("diferente"))
                {
                    espec = espec.And(EspecificacaoSetoresRealizados.IdentificadorDiferente(filtroValor));
                }
                else if (filtroTipo.Equals("contem"))
                {
                    espec = espec.And(EspecificacaoSetoresRealizados.ContemIdentificador(filtroValor));
                }
                else if (filtroTipo.Equals("lista"))
                {
                    // Here "lista" and "selecionar" are plain comma-separated text, but they map
                    // to different specifications: identifiers versus vehicle codes.
                    List<string> filterRequest = filtroValor.Split(',').ToList();
                    espec = espec.And(EspecificacaoSetoresRealizados.ListaIdentificadores(filterRequest));
                }
                else if (filtroTipo.Equals("selecionar"))
                {
                    List<string> filterRequest = filtroValor.Split(',').ToList();
                    espec = espec.And(EspecificacaoSetoresRealizados.ListaCodigoVeiculos(filterRequest));
                }
            }

            if (_filtro.CampoContemValor("setor"))
            {
                string filtroTipo = _filtro.PegarTipoFiltro("setor");
                string filtroValor = _filtro.PegarValorCampo("setor");
                if (filtroTipo.Equals("igual"))
                {
                    espec = espec.And(EspecificacaoSetoresRealizados.SetorIgual(filtroValor));
                }
                else if (filtroTipo.Equals("diferente"))
                {
                    espec = espec.And(EspecificacaoSetoresRealizados.SetorDiferente(filtroValor));
                }
                else if (filtroTipo.Equals("contem"))
                {
                    espec = espec.And(EspecificacaoSetoresRealizados.ContemSetor(filtroValor));
                }
                else if (filtroTipo.Equals("lista"))
                {
                    List<string> filterRequest = filtroValor.Split(',').ToList();
                    // As with vehicles, "lista" filters by sector names and "selecionar" by sector
                    // codes.
                    espec = espec.And(EspecificacaoSetoresRealizados.ListaSetores(filterRequest));
                }
                else if (filtroTipo.Equals("selecionar"))
                {
                    List<string> filterRequest = filtroValor.Split(',').ToList();
                    espec = espec.And(EspecificacaoSetoresRealizados.ListaCodigoSetores(filterRequest));
                }
            }

            if (_filtro.CampoContemValor("data"))
            {
                string filtroTipo = _filtro.PegarTipoFiltro("data");
                string filtroValor = _filtro.PegarValorCampo("data");
                if (filtroTipo.Equals("igual"))
                {
                    // Date text is parsed with Convert.ToDateTime, which throws a FormatException
                    // on text it cannot read, so a malformed date aborts GetData.
                    espec = espec.And(EspecificacaoSetoresRealizados.DataIgual(Convert.ToDateTime(filtroValor)));
                }
                else if (filtroTipo.Equals("entre"))
                {
                    // A range needs a second value, read from the filter's second slot.
                    string filtroValor2 = _filtro.PegarValor2Campo("data");
                    espec = espec.And(EspecificacaoSetoresRealizados.DataEntre(Convert.ToDateTime(filtroValor), Convert.ToDateTime(filtroValor2)));
                }
                else if (filtroTipo.Equals("hoje"))
                {
                    // The relative options hoje, ontem, semana, mes and ano take no value; their
                    // bounds come from the specification itself.
                    espec = espec.And(EspecificacaoSetoresRealizados.DataHoje());
                }
                else if (filtroTipo.Equals("ontem"))
                {
                    espec = espec.And(EspecificacaoSetoresRealizados.DataOntem());
                }
                else if (filtroTipo.Equals("semana"))
                {
                    espec = espec.And(EspecificacaoSetoresRealizados.DataSemana());
                }
                else if (filtroTipo.Equals("mes"))
                {
                    espec = espec.And(EspecificacaoSetoresRealizados.DataMes());
                }
                else if (filtroTipo.Equals("ano"))
                {
                    espec = espec.And(EspecificacaoSetoresRealizados.DataAno());
                }
                else if (filtroTipo.Equals("ultimos"))
                {
                    // "ultimos" reads the field value as a count passed to DataUltimos, parsed
                    // with Convert.ToInt32.
                    espec = espec.And(EspecificacaoSetoresRealizados.DataUltimos(Convert.ToInt32(filtroValor)));
                }
            }

            if (_filtro.CampoContemValor("macro_setor"))
            {
                string filtroTipo = _filtro.PegarTipoFiltro("macro_setor");
                string filtroValor = _filtro.PegarValorCampo("macro_setor");
                if (filtroTipo.Equals("igual"))
                {
                    espec = espec.And(EspecificacaoSetoresRealizados.MacroSetorIgual(filtroValor));
                }
                else if (filtroTipo.Equals("diferente"))
                {
                    espec = espec.And(EspecificacaoSetoresRealizados.MacroSetorDiferente(filtroValor));
                }
                else if (filtroTipo.Equals("contem"))
                {
                    espec = espec.And(EspecificacaoSetoresRealizados.ContemMacroSetor(filtroValor));
                }
                else if (filtroTipo.Equals("lista") || filtroTipo.Equals("selecionar"))
                {
                    List<string> filterRequest = filtroValor.Split(',').ToList();
                    espec = espec.And(EspecificacaoSetoresRealizados.ListaMacroSetores(filterRequest));
                }
            }

            if (_filtro.CampoContemValor("operacao"))
            {
                string filtroTipo = _filtro.PegarTipoFiltro("operacao");
                string filtroValor = _filtro.PegarValorCampo("operacao");
                if (filtroTipo.Equals("igual"))
                {
                    // Operation values are parsed as integers for the comparison filters, while
                    // "lista" and "selecionar" pass the raw comma-split strings.
                    espec = espec.And(EspecificacaoSetoresRealizados.OperacaoIgual(Convert.ToInt32(filtroValor)));
                }
                else if (filtroTipo.Equals("diferente"))
                {
                    espec = espec.And(EspecificacaoSetoresRealizados.OperacaoDiferente(Convert.ToInt32(filtroValor)));
                }
                else if (filtroTipo.Equals("maior"))
                {
                    espec = espec.And(EspecificacaoSetoresRealizados.OperacaoMaior(Convert.ToInt32(filtroValor)));
                }
                else if (filtroTipo.Equals("menor"))
                {
                    espec = espec.And(EspecificacaoSetoresRealizados.OperacaoMenor(Convert.ToInt32(filtroValor)));
                }
                else if (filtroTipo.Equals("entre"))
                {
                    string filtroValor2 = _filtro.PegarValor2Campo("operacao");
                    espec = espec.And(EspecificacaoSetoresRealizados.OperacaoEntre(Convert.ToInt32(filtroValor), Convert.ToInt32(filtroValor2)));
                }
                else if (filtroTipo.Equals("lista"))
                {
                    List<string> filterRequest = filtroValor.Split(',').ToList();
                    espec = espec.And(EspecificacaoSetoresRealizados.ListaOperacoes(filterRequest));
                }
                else if (filtroTipo.Equals("selecionar"))
                {
                    List<string> filterRequest = filtroValor.Split(',').ToList();
                    espec = espec.And(EspecificacaoSetoresRealizados.ListaCodigoOperacoes(filterRequest));
                }
            }
            // With no filter fields set, the result is only the sector-code condition.
            return espec;
        }

        /// <summary>
        /// Retorna o json utilizado para carregar o filtro do site
        /// </summary>
        public JsonResult GetFilter()
        {
            // Builds the list of filterable fields and the SQL text each one uses to load its
            // options.
            FiltroJson qFilter = new FiltroJson();
            string filtroExtra = string.Empty;

            if (_filtro.CampoContemValor("empresas"))
            {
                List<int> empresasForFilter = new List<int>();
                // Companies are read here as a JSON array of strings; entries that are not
                // integers are dropped, so ["3","x","7"] yields 3 and 7.
                foreach (string empresa in JsonConvert.DeserializeObject<List<string>>(_filtro.PegarValorCampo("empresas")))
                {
                    int codigoEmpresa;
                    if (int.TryParse(empresa, out codigoEmpresa))
                    {
                        empresasForFilter.Add(codigoEmpresa);
                    }
                }
                if (empresasForFilter.Count > 0)
                {
                    // The company restriction is appended to every option query, so with 3 and 7
                    // each list ends in " and CODIGOEMPRESA in (3,7)"; with no valid company the
                    // queries stay unrestricted.
                    filtroExtra = " and CODIGOEMPRESA in (" + String.Join(",", empresasForFilter) + ")";
                }
            }

            ((IFiltroJson)qFilter).AddFiltro(new FiltroDisponivel { CAMPO = "operacao", NOMEAMIGAVEL = "Operação", TIPO = "numero", FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM operacoes WHERE APAGADO = 'F'" + filtroExtra });
            ((IFiltroJson)qFilter).AddFiltro(new FiltroDisponivel { CAMPO = "identificador", NOMEAMIGAVEL = "Veículo", TIPO = "texto", FILTRAR = "SELECT DISTINCT CODIGO, CONCAT(IDENTIFICADOR, ' - ', DESCRICAO) FROM veiculos WHERE APAGADO = 'F'" + filtroExtra });
            ((IFiltroJson)qFilter).AddFiltro(new FiltroDisponivel { CAMPO = "setor", NOMEAMIGAVEL = "Setor", TIPO = "texto", FILTRAR = "SELECT DISTINCT CODIGO, CONCAT(DESCRICAO, ' - ', MACRO_SETOR) FROM setores WHERE APAGADO = 'F'" + filtroExtra });
            ((IFiltroJson)qFilter).AddFiltro(new FiltroDisponivel { CAMPO = "macro_setor", NOMEAMIGAVEL = "Macro Setor", TIPO = "texto", FILTRAR = "SELECT DISTINCT MACRO_SETOR FROM setores WHERE APAGADO = 'F'" + filtroExtra });
            ((IFiltroJson)qFilter).AddFiltro(new FiltroDisponivel { CAMPO = "data", NOMEAMIGAVEL = "Data", TIPO = "data" });

            return ((IFiltroJson)qFilter).GetJson();
        }

        /// <summary>
        /// Accumulator for one weekday's odometer sums; both sums start at zero so an empty day
        /// reports 0.
        /// </summary>
        private class KmColetaTotalSemanaCalculo
        {
            public KmColetaTotalSemanaCalculo()
            {
                this.hodometroTotal = 0;
                this.hodometroColeta = 0;
            }

            public long hodometroTotal { get; set; }
            public long hodometroColeta { get; set; }

            /// <summary>
            /// Percentage of collection distance over total distance, computed in decimal; coleta
            /// 30 and total 150 give 20. A day with zero total returns 0 to avoid dividing by zero.
            /// </summary>
            public decimal valorCalculado
            {
                get
                {
                    if (this.hodometroTotal.Equals(0))
                    {
                        return 0;
                    }
                    return (Convert.ToDecimal(hodometroColeta) / Convert.ToDecimal(hodometroTotal)) * 100;
                }
            }
        };
    }
}
