/*
 * Builds a weekday column chart that shows, for each day, the share of hourmeter time spent in
 * collection as a percentage. GetData loads SetoresRealizados records that match a specification.
 * getEspecifications builds that specification from the current filter. For each valid record,
 * GetData adds the record's hourmeter span to the weekday total. It then walks the linked
 * TabelasRepositorio readings to add up the collection spans. GetFilter describes the filter
 * fields that can be offered, each with its lookup SQL. setTotalWidth and setGraphID only store
 * values that GetData later reads for the chart, so they need to be called before it.
 */
#region NameSpaces

using System;
using System.Collections.Generic;
using System.Linq;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Specifications.Relatorios;
using System.Web.Mvc;
using Newtonsoft.Json;
using Trirand.Web.Mvc;
using System.Linq.Expressions;

#endregion

namespace Dashboard.Dominio.Servicos.Relatorios
{
    /// <summary>
    /// Report service whose GetData override returns the chart view model; the filter passed to the
    /// constructor decides which records are included.
    /// </summary>
    public class TempoProdutivoTotal : Services
    {
        #region Attributes

        /// <summary>
        /// Source of the SetoresRealizados records; GetData queries it using the result of
        /// getEspecifications.
        /// </summary>
        private IRepository<SetoresRealizados> repositorio;
        /// <summary>
        /// Source of the timestamped readings for each record, matched through chave_estrangeira,
        /// from which collection intervals are measured.
        /// </summary>
        private IRepository<TabelasRepositorio> tabelasRepositorio;

        #endregion

        #region Public Methods

        /// <summary>
        /// Chart width in pixels, set only through setTotalWidth; it stays 0 if that method is
        /// never called.
        /// </summary>
        private int totalWidth { get; set; }
        /// <summary>
        /// Suffix appended to the chart ID; if setGraphID is never called it stays null, and
        /// concatenation then leaves just the fixed prefix.
        /// </summary>
        private string graphID { get; set; }

        /// <summary>
        /// Filter read by getEspecifications and GetFilter; both dereference it, so it has to be
        /// supplied through a constructor.
        /// </summary>
        private IFiltro _filtro;

        #region Construtores

        /// <summary>
        /// Leaves both repositories and the filter null, so GetData and GetFilter cannot run on an
        /// instance made this way.
        /// </summary>
        public TempoProdutivoTotal() { }

        /// <summary>
        /// Supplies only the filter: enough for GetFilter, but GetData still needs the
        /// repositories.
        /// </summary>
        public TempoProdutivoTotal(IFiltro filtro) {
            _filtro = filtro;
        }

        /// <summary>
        /// The only constructor that sets everything GetData uses.
        /// </summary>
        public TempoProdutivoTotal(IRepository<SetoresRealizados> repo, IRepository<TabelasRepositorio> repoTabelasRepositorio, IFiltro filtro)
        {
            this.repositorio = repo;
            this.tabelasRepositorio = repoTabelasRepositorio;
            this._filtro = filtro;
        }

        #endregion

        #region Funções

        /// <summary>
        /// The export flag is not read here; the result is the same chart either way.
        /// </summary>
        public override IViewModel GetData(bool export = false)
        {
            List<SetoresRealizados> listaSetorRealizado = repositorio.Find(getEspecifications()).ToList<SetoresRealizados>();

            List<ChartSeriesSettings> seriesSetting = new List<ChartSeriesSettings>();

            // All seven days are preloaded so that indexing by any DayOfWeek always finds a key.
            // The bars are read back by enumerating this dictionary, so they match the SEG..DOM
            // labels only while enumeration follows this Monday-first insertion order.
            Dictionary<DayOfWeek, TempoProdutivoTotalCalculo> dicionarioValor = new Dictionary<DayOfWeek, TempoProdutivoTotalCalculo>
            {
                { DayOfWeek.Monday, new TempoProdutivoTotalCalculo() },
                { DayOfWeek.Tuesday, new TempoProdutivoTotalCalculo() },
                { DayOfWeek.Wednesday, new TempoProdutivoTotalCalculo() },
                { DayOfWeek.Thursday, new TempoProdutivoTotalCalculo() },
                { DayOfWeek.Friday, new TempoProdutivoTotalCalculo() },
                { DayOfWeek.Saturday, new TempoProdutivoTotalCalculo() },
                { DayOfWeek.Sunday, new TempoProdutivoTotalCalculo() }
            };

            foreach (SetoresRealizados setorRealizado in listaSetorRealizado)
            {
                // A record counts only if both hourmeter readings are present and positive, the
                // end reading is not below the start, and an end timestamp exists.
                if ( setorRealizado.horimetro != null 
                    && setorRealizado.horimetro_fim != null
                    && setorRealizado.horimetro <= setorRealizado.horimetro_fim
                    && setorRealizado.datahora_fim != null
                    && setorRealizado.horimetro > 0 
                    && setorRealizado.horimetro_fim > 0 )
                {
                    TimeSpan dif = (TimeSpan) (setorRealizado.datahora_fim - setorRealizado.datahora_inicio);

                    // Records whose wall-clock span is more than 24 hours are skipped entirely;
                    // they add nothing to either the total or the collection sum.
                    if ( dif.TotalHours <= 24 ) 
                    {
                        // Records are grouped by the weekday of data_execucao, not by the weekday
                        // of the start timestamp.
                        DayOfWeek diaDaSemana = setorRealizado.data_execucao.DayOfWeek;

                        // Each reading is cast to int before subtracting, so any fractional part
                        // is dropped first; for example, 10.7 and 12.2 would add 12 - 10 = 2.
                        dicionarioValor[diaDaSemana].horimetroTotal += (int) setorRealizado.horimetro_fim - (int) setorRealizado.horimetro;

                        //Linkar o chave estrangeira do setor realizado com a tRepo

                        bool iniciouLeituraHorimetro = false;

                        int horimetroInicio = 0;

                        // Ordering by vehicle and then by time turns the readings into a timeline.
                        // The open-interval flag below is not reset when codigoveiculo changes, so
                        // an interval can start on one vehicle's row and close on the next
                        // vehicle's row.
                        foreach (TabelasRepositorio tabelaRepositorio in tabelasRepositorio
                                                                            .List(x => x.chave_estrangeira.Equals(setorRealizado.chave_estrangeira))
                                                                            .OrderBy(x => x.codigoveiculo)
                                                                            .ThenBy(x => x.datahora) ) 
                        {
                            // The flag is trimmed and compared in lower case, so " COL " also
                            // opens an interval; a null flag is treated like any non-"col" row.
                            if (tabelaRepositorio.tipo_flag_valorvalido != null && tabelaRepositorio.tipo_flag_valorvalido.Trim().ToLower().Equals("col"))
                            {
                                //Para iniciar a leitura do horímetro da coleta
                                    iniciouLeituraHorimetro = true;
                                    // A run of consecutive "col" rows keeps moving the start
                                    // forward, so the interval is measured from the last of them.
                                    // For example, col at 100, col at 103, then another row at 108
                                    // adds 5.
                                    horimetroInicio = (int) tabelaRepositorio.horimetro;
                            }
                            else if ( iniciouLeituraHorimetro ) 
                            {
                                // Only the first non-"col" row after an opening closes the
                                // interval; later non-"col" rows add nothing until another "col"
                                // row appears. A "col" row with no row after it contributes
                                // nothing.
                                iniciouLeituraHorimetro = false;

                                // Example: col at 100 followed by a reading of 104 adds 4 to this
                                // weekday's collection total.
                                dicionarioValor[diaDaSemana].horimetroColeta += (int)tabelaRepositorio.horimetro - horimetroInicio;

                                horimetroInicio = 0;
                            }
                        }

                        
                    }
                }                
            }

            // One percentage per weekday, in the dictionary's enumeration order.
            List<decimal> imprimir = new List<decimal>();
            foreach (KeyValuePair<DayOfWeek, TempoProdutivoTotalCalculo> entry in dicionarioValor)
            {
                // Days with no qualifying records give 0 here rather than a gap in the chart.
                imprimir.Add(entry.Value.valorCalculado);
            }

            // A single unnamed series is used, which fits with the legend being turned off below.
            seriesSetting.Add(new ChartSeriesSettings
            {
                Data = new List<ChartPoint>().FromCollection(imprimir)
            });

            #region Montando o Gráfico

            // The tooltip and data label formatters are JavaScript strings passed to the client
            // chart library; both format y with two decimals and a percent sign, and the tooltip
            // also prefixes the category label.
            JQChart chart = new JQChart
            {
                ID = "graphTempoProdutivoTotal" + this.graphID,
                Width = this.totalWidth,
                Type = ChartType.Column,
                Title = new ChartTitleSettings()
                {
                    Text = "Tempo Produtivo / Tempo Total"
                },
                Series = seriesSetting,
                YAxis = new List<ChartYAxisSettings>
                {
                    new ChartYAxisSettings
                    {
                        Title = new ChartTitleSettings() { Text = "Tempo Produtivo / Tempo Total" }
                    }
                },
                XAxis = new List<ChartXAxisSettings>
                {
                    new ChartXAxisSettings {
                        // Labels are matched by position, so these seven labels have to stay in
                        // the same order as the dictionary's entries.
                        Categories = new List<string>() {"SEG", "TER", "QUA", "QUI", "SEX", "SAB", "DOM" }
                    }
                },
                ToolTip = new ChartToolTipSettings()
                {
                    Formatter = "function() {return this.x + ': <b>'+ Highcharts.numberFormat(this.y, 2) +'%</b>' ;}"
                },
                PlotOptions = new ChartPlotOptionsSettings()
                {
                    Column = new ChartColumnSettings()
                    {
                        DataLabels = new ChartDataLabelSettings()
                        {
                            Enabled = true,
                            Formatter = "function(){ return Highcharts.numberFormat(this.y, 2) + ' %';  }"
                        }
                    }
                },
                Legend = new ChartLegendSettings
                {
                    Enabled = false
                }
            };
            #endregion

            // Wraps the chart and adds a "Titulo" entry to the view model's dados collection.
            BaseViewModel baseViewModel = new BaseViewModel(chart)
            {
                dados = {
                    { "Titulo", "Tempo Produtivo / Tempo Total" }
                }
            };

            return baseViewModel;
        }

        #region Util

        /// <summary>
        /// Per-weekday accumulator that holds the two hourmeter sums from which the percentage is
        /// derived.
        /// </summary>
        private class TempoProdutivoTotalCalculo
        {
            public TempoProdutivoTotalCalculo()
            {
                this.horimetroTotal = 0;
                this.horimetroColeta = 0;
            }

            #region Atributes

            /// <summary>
            /// Sum over each counted record of its end reading minus its start reading.
            /// </summary>
            public int horimetroTotal { get; set; }
            /// <summary>
            /// Sum of the closed collection intervals measured from the readings table.
            /// </summary>
            public int horimetroColeta { get; set; }

            /// <summary>
            /// The two sums come from different sources, so nothing caps the result at 100.
            /// </summary>
            public decimal valorCalculado
            {
                get {
                    // Returning 0 when the total is zero avoids a division by zero for days with
                    // no counted records.
                    if (horimetroTotal.Equals(0))
                        return 0;

                    // Example: collection 30 and total 120 give 30 / 120 * 100 = 25.
                    return Convert.ToDecimal(horimetroColeta) / Convert.ToDecimal(horimetroTotal) * 100;
                }
            }

            #endregion
        }

        #endregion

        /// <summary>
        /// Starts from a specification requiring a sector code, then ANDs one clause for each
        /// filter field that has a value. A type that none of the branches recognises adds nothing
        /// for that field.
        /// </summary>
        private IEspecificacao<SetoresRealizados> getEspecifications()
        {
            IEspecificacao<SetoresRealizados> specification = EspecificacaoSetoresRealizados.CodigoSetorNotNull();

            #region Empresa

            if (this._filtro.CampoContemValor("empresas"))
            {
                string tipo = this._filtro.PegarTipoFiltro("empresas");
                string valor = this._filtro.PegarValorCampo("empresas");
                if (tipo.Equals("lista"))
                {
                    // The value has to be a JSON array of integers; an empty array adds no company
                    // restriction.
                    List<int> listaEmpresas = JsonConvert.DeserializeObject<List<int>>(valor);
                    if (listaEmpresas.Count > 0)
                    {
                        specification = specification.And(EspecificacaoSetoresRealizados.ListaEmpresas(listaEmpresas));
                    }
                }
            }
            #endregion

            #region VeiculosRealizados

            if (_filtro.CampoContemValor("identificador"))
            {
                string tipo = _filtro.PegarTipoFiltro("identificador");
                string valor = _filtro.PegarValorCampo("identificador");
                if (tipo.Equals("igual"))
                {
                    specification = specification.And(EspecificacaoSetoresRealizados.IdentificadorIgual(valor));
                }
                else if (tipo.Equals("diferente"))
                {
                    specification = specification.And(EspecificacaoSetoresRealizados.IdentificadorDiferente(valor));
                }
                else if (tipo.Equals("contem"))
                {
                    specification = specification.And(EspecificacaoSetoresRealizados.ContemIdentificador(valor));
                }
                else if (tipo.Equals("lista"))
                {
                    // The comma split keeps spaces and empty entries as they are; for example, "a,
                    // b" gives "a" and " b".
                    List<string> listaVeiculosRealizados = valor.Split(',').ToList<string>();
                    specification = specification.And(EspecificacaoSetoresRealizados.ListaIdentificadores(listaVeiculosRealizados));
                }
                else if (tipo.Equals("selecionar"))
                {
                    List<string> listaVeiculosRealizados = valor.Split(',').ToList<string>();
                    specification = specification.And(EspecificacaoSetoresRealizados.ListaCodigoVeiculos(listaVeiculosRealizados));
                }
            }

            #endregion
            #region Setores

            if (_filtro.CampoContemValor("setor"))
            {
                string tipo = _filtro.PegarTipoFiltro("setor");
                string valor = _filtro.PegarValorCampo("setor");
                if (tipo.Equals("igual"))
                {
                    specification = specification.And(EspecificacaoSetoresRealizados.SetorIgual(valor));
                }
                else if (tipo.Equals("diferente"))
                {
                    specification = specification.And(EspecificacaoSetoresRealizados.SetorDiferente(valor));
                }
                else if (tipo.Equals("contem"))
                {
                    specification = specification.And(EspecificacaoSetoresRealizados.ContemSetor(valor));
                }
                else if (tipo.Equals("lista"))
                {
                    List<string> listaSetores = valor.Split(',').ToList<string>();
                    specification = specification.And(EspecificacaoSetoresRealizados.ListaSetores(listaSetores));
                }
                else if (tipo.Equals("selecionar"))
                {
                    List<string> listaSetores = valor.Split(',').ToList<string>();
                    specification = specification.And(EspecificacaoSetoresRealizados.ListaCodigoSetores(listaSetores));
                }
            }

            #endregion
            #region Data

            if (_filtro.CampoContemValor("data"))
            {
                string tipo = _filtro.PegarTipoFiltro("data");
                string valor = _filtro.PegarValorCampo("data");

                // Convert.ToDateTime throws on text it cannot parse as a date, so a malformed date
                // filter makes GetData fail.
                if (tipo.Equals("igual"))
                {
                    specification = specification.And(EspecificacaoSetoresRealizados.DataIgual(Convert.ToDateTime(valor)));
                }
                else if (tipo.Equals("entre"))
                {
                    // The "entre" type reads its upper bound from the second value of the same
                    // field.
                    string valor2 = _filtro.PegarValor2Campo("data");
                    specification = specification.And(EspecificacaoSetoresRealizados.DataEntre(Convert.ToDateTime(valor), Convert.ToDateTime(valor2)));
                }
                else if (tipo.Equals("hoje"))
                {
                    specification = specification.And(EspecificacaoSetoresRealizados.DataHoje());
                }
                else if (tipo.Equals("ontem"))
                {
                    specification = specification.And(EspecificacaoSetoresRealizados.DataOntem());
                }
                else if (tipo.Equals("semana"))
                {
                    specification = specification.And(EspecificacaoSetoresRealizados.DataSemana());
                }
                else if (tipo.Equals("mes"))
                {
                    specification = specification.And(EspecificacaoSetoresRealizados.DataMes());
                }
                else if (tipo.Equals("ano"))
                {
                    specification = specification.And(EspecificacaoSetoresRealizados.DataAno());
                }
                else if (tipo.Equals("ultimos"))
                {
                    // The value is a count for DataUltimos; non-numeric text makes Convert.ToInt32
                    // throw.
                    specification = specification.And(EspecificacaoSetoresRealizados.DataUltimos(Convert.ToInt32(valor)));
                }
            }

            #endregion
            #region MacroSetor

            if (this._filtro.CampoContemValor("macro_setor"))
            {
                string tipo = this._filtro.PegarTipoFiltro("macro_setor");
                string valor = this._filtro.PegarValorCampo("macro_setor");

                if (tipo.Equals("igual"))
                {
                    specification = specification.And(EspecificacaoSetoresRealizados.MacroSetorIgual(valor));
                }
                else if (tipo.Equals("diferente"))
                {
                    specification = specification.And(EspecificacaoSetoresRealizados.MacroSetorDiferente(valor));
                }
                else if (tipo.Equals("contem"))
                {
                    specification = specification.And(EspecificacaoSetoresRealizados.ContemMacroSetor(valor));
                }
                else if (tipo.Equals("lista") || tipo.Equals("selecionar"))
                {
                    List<string> listaMacroSetor = valor.Split(',').ToList<string>();
                    specification = specification.And(EspecificacaoSetoresRealizados.ListaMacroSetores(listaMacroSetor));
                }
            }

            #endregion
            #region Operacao

            if (this._filtro.CampoContemValor("operacao"))
            {
                string tipo = this._filtro.PegarTipoFiltro("operacao");
                string valor = this._filtro.PegarValorCampo("operacao");

                if (tipo.Equals("igual"))
                {
                    // Every numeric operation comparison converts the text with Convert.ToInt32,
                    // which throws on non-numeric input.
                    specification = specification.And(EspecificacaoSetoresRealizados.OperacaoIgual(Convert.ToInt32(valor)));
                }
                else if (tipo.Equals("diferente"))
                {
                    specification = specification.And(EspecificacaoSetoresRealizados.OperacaoDiferente(Convert.ToInt32(valor)));
                }
                else if (tipo.Equals("maior"))
                {
                    specification = specification.And(EspecificacaoSetoresRealizados.OperacaoMaior(Convert.ToInt32(valor)));
                }
                else if (tipo.Equals("menor"))
                {
                    specification = specification.And(EspecificacaoSetoresRealizados.OperacaoMenor(Convert.ToInt32(valor)));
                }
                else if (tipo.Equals("entre"))
                {
                    String valor2 = _filtro.PegarValor2Campo("operacao");
                    specification = specification.And(EspecificacaoSetoresRealizados.OperacaoEntre(Convert.ToInt32(valor), Convert.ToInt32(valor2)));
                }
                else if (tipo.Equals("lista"))
                {
                    List<string> listaOperacoes = valor.Split(',').ToList<string>();
                    specification = specification.And(EspecificacaoSetoresRealizados.ListaOperacoes(listaOperacoes));
                }
                else if (tipo.Equals("selecionar"))
                {
                    List<string> listaOperacoes = valor.Split(',').ToList<string>();
                    specification = specification.And(EspecificacaoSetoresRealizados.ListaCodigoOperacoes(listaOperacoes));
                }
            }

            #endregion

            return (specification);
        }

        /// <summary>
        /// Returns the descriptors of the fields the user can filter on; each lookup query is
        /// narrowed to the selected companies when there are any.
        /// </summary>
        public JsonResult GetFilter()
        {
            FiltroJson filtroJson = new FiltroJson();

            string temporario = string.Empty;

            if (this._filtro.CampoContemValor("empresas"))
            {
                List<string> listaEmpresas = JsonConvert.DeserializeObject<List<string>>(this._filtro.PegarValorCampo("empresas"));
                int codigoEmpresa;
                // Entries that do not parse as int are dropped before being joined into the SQL
                // text. For example, ["3","x","7"] becomes " and CODIGOEMPRESA in (3,7)".
                listaEmpresas = listaEmpresas.Where(x => int.TryParse(x, out codigoEmpresa)).ToList();
                if (listaEmpresas.Count > 0)
                {
                    temporario = " and CODIGOEMPRESA in (" + string.Join(",", listaEmpresas) + ")";
                }
            }

            // The same company clause is appended to each lookup query. When no companies are
            // selected, the queries are used as written.
            filtroJson.AddFiltro(new FiltroDisponivel() { CAMPO = "operacao", NOMEAMIGAVEL = "Operação", TIPO = "numero", FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM operacoes WHERE APAGADO = 'F'" + temporario });
            filtroJson.AddFiltro(new FiltroDisponivel() { CAMPO = "identificador", NOMEAMIGAVEL = "Veículo", TIPO = "texto", FILTRAR = "SELECT DISTINCT CODIGO, CONCAT(IDENTIFICADOR, ' - ', DESCRICAO) FROM veiculos WHERE APAGADO = 'F'" + temporario });
            filtroJson.AddFiltro(new FiltroDisponivel() { CAMPO = "setor", NOMEAMIGAVEL = "Setor", TIPO = "texto", FILTRAR = "SELECT DISTINCT CODIGO, CONCAT(DESCRICAO, ' - ', MACRO_SETOR) FROM setores WHERE APAGADO = 'F'" + temporario });
            filtroJson.AddFiltro(new FiltroDisponivel() { CAMPO = "macro_setor", NOMEAMIGAVEL = "Macro Setor", TIPO = "texto", FILTRAR = "SELECT DISTINCT MACRO_SETOR FROM setores WHERE APAGADO = 'F'" + temporario });
            // The date field has no lookup query.
            filtroJson.AddFiltro(new FiltroDisponivel() { CAMPO = "data", NOMEAMIGAVEL = "Data", TIPO = "data" });

            return filtroJson.GetJson();
        }

        /// <summary>
        /// Stores 25 less than the width it is given; for example, 800 becomes a chart width of
        /// 775.
        /// </summary>
        public void setTotalWidth(int width) {
            this.totalWidth = width - 25;
        }

        /// <summary>
        /// Appended to the fixed "graphTempoProdutivoTotal" prefix to form the chart's ID.
        /// </summary>
        public void setGraphID(string id) {
            this.graphID = id;
        }

        #endregion Public Methods        

		#endregion
    }
}
