/*
 * Computes, for each weekday, the share of odometer distance driven while collecting (km coleta)
 * over the total distance of executed sectors, and returns it as a column chart of percentages.
 * GetData fetches SetoresRealizados matching a specification that getEspecifications builds from
 * the IFiltro fields. It sums each record's total distance into its weekday bucket, then scans the
 * related TabelasRepositorio readings to add the distance covered between a "col" flag and the
 * next reading. GetFilter describes the filter fields and the SQL that lists their options.
 * setTotalWidth and setGraphID feed state into the chart, so callers set them before GetData.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using Trirand.Web.Mvc;
using System.Linq.Expressions;
using Dashboard.Dominio.Specifications.Relatorios;
using Newtonsoft.Json;
using Dashboard.Dominio.ViewModel;
using System.Web.Mvc;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class KmColetaTotalSemanaService : Services
    {
        /// <summary>
        /// Source of the executed sector records; only the three-argument constructor sets it, so
        /// GetData needs that constructor.
        /// </summary>
        private IRepository<SetoresRealizados> repositorio;
        /// <summary>
        /// Per-record readings (odometer, flag, vehicle, time), linked to a sector record through
        /// chave_estrangeira.
        /// </summary>
        private IRepository<TabelasRepositorio> tabelasRepositorio;
        /// <summary>
        /// Filter values and operators read by getEspecifications and GetFilter; the parameterless
        /// constructor leaves it null.
        /// </summary>
        private IFiltro _filtro;

        /// <summary>
        /// Chart width in pixels, set by setTotalWidth; it stays 0 if that is never called.
        /// </summary>
        private int totalWidth { get; set; }
        /// <summary>
        /// Suffix of the chart's HTML ID so several charts on one page get distinct IDs; a null
        /// value interpolates as an empty string.
        /// </summary>
        private string graphID { get; set; }

        public KmColetaTotalSemanaService() : base() { }
        /// <summary>
        /// Enough for GetFilter, which reads only the filter; GetData would hit the unset
        /// repositories.
        /// </summary>
        public KmColetaTotalSemanaService(IFiltro filtro) : base()
        {
            _filtro = filtro;
        }

        public KmColetaTotalSemanaService(IRepository<SetoresRealizados> repo, IRepository<TabelasRepositorio> repoTabelasRepositorio,
            IFiltro filtro) : base()
        {
            repositorio = repo;
            tabelasRepositorio = repoTabelasRepositorio;
            _filtro = filtro;
        }

        public IViewModel GetData(bool export = false)
        {
            // The combined specification is handed to the repository, and ToList loads all
            // matching records before any weekday grouping.
            List<SetoresRealizados> setoresRealizados = repositorio
                                                                .Find(getEspecifications())
                                                                .ToList();
            List<ChartSeriesSettings> series = new List<ChartSeriesSettings>();

            // One accumulator per weekday, inserted Monday to Sunday to match the SEG..DOM axis
            // labels; every possible DayOfWeek has a key, so the indexer below never misses.
            Dictionary<DayOfWeek, KmColetaTotalSemanaCalculo> dic = new Dictionary<DayOfWeek, KmColetaTotalSemanaCalculo>
            {
                { DayOfWeek.Monday, new KmColetaTotalSemanaCalculo() },
                { DayOfWeek.Tuesday, new KmColetaTotalSemanaCalculo() },
                { DayOfWeek.Wednesday, new KmColetaTotalSemanaCalculo() },
                { DayOfWeek.Thursday, new KmColetaTotalSemanaCalculo() },
                { DayOfWeek.Friday, new KmColetaTotalSemanaCalculo() },
                { DayOfWeek.Saturday, new KmColetaTotalSemanaCalculo() },
                { DayOfWeek.Sunday, new KmColetaTotalSemanaCalculo() },
            };

            foreach (var setorRealizado in setoresRealizados)
            {
                // A record counts only if both odometer readings and an end time exist, both
                // readings are positive and the end reading is not below the start; anything else
                // is skipped silently.
                if (setorRealizado.hodometro == null || setorRealizado.hodometro_fim == null || setorRealizado.hodometro > setorRealizado.hodometro_fim || setorRealizado.datahora_fim == null || setorRealizado.hodometro <= 0 || setorRealizado.hodometro_fim <= 0) continue;
                var duracao = setorRealizado.datahora_fim.Value - setorRealizado.datahora_inicio;
                // Records lasting more than 24 hours are dropped; e.g. start 08:00 and end 09:00
                // the next day give 25 hours and are excluded.
                if (duracao.TotalHours > 24) continue;

                // The bucket comes from data_execucao, not from the start or end timestamps.
                var diaSemana = setorRealizado.data_execucao.DayOfWeek;

                // Total distance of the record, e.g. readings 10500 and 10620 add 120 to that
                // weekday.
                dic[diaSemana].hodometroTotal += (long)(setorRealizado.hodometro_fim.Value - setorRealizado.hodometro.Value);

                // State of the collection scan for this record: whether a "col" reading is open,
                // its odometer value and its vehicle.
                bool checkColeta = false;
                int tmpValue = 0;
                int? veiculoColeta = null;

                // Readings are sorted by vehicle and then time, so a "col" reading is paired with
                // the next reading of the same vehicle where one follows.
                foreach (var x in tabelasRepositorio.List(x => x.chave_estrangeira.Equals(setorRealizado.chave_estrangeira))
                                                    .OrderBy(x => x.codigoveiculo)
                                                    .ThenBy(x => x.datahora))
                {
                    // Readings without an odometer value neither open nor close a collection
                    // stretch.
                    if (!x.hodometro.HasValue)
                        continue;
                    // se achou a flag de coleta
                    if (x.tipo_flag_valorvalido != null && x.tipo_flag_valorvalido.Trim().ToLower().Equals("col"))
                    {
                        // A later "col" reading before any closing reading replaces the open start
                        // value and vehicle.
                        checkColeta = true;
                        tmpValue = (int)x.hodometro;
                        veiculoColeta = x.codigoveiculo;
                    }
                    else if (checkColeta)
                    {
                        // Any non-"col" reading closes the open stretch, even when the distance is
                        // not added.
                        checkColeta = false;
                        // The distance counts only if the closing reading is from the vehicle that
                        // opened it; e.g. "col" at 10520 and next reading at 10580 on the same
                        // vehicle add 60.
                        if (veiculoColeta == x.codigoveiculo)
                            dic[diaSemana].hodometroColeta += (((int)x.hodometro) - tmpValue);
                        tmpValue = 0;
                    }
                }
            }

            List<decimal> validDataValue = new List<decimal>();

            // Values are added in the dictionary's enumeration order, which the axis labels rely
            // on being Monday first.
            foreach (var x in dic) validDataValue.Add(x.Value.valorCalculado);

            series.Add(new ChartSeriesSettings
            {
                Data = new List<ChartPoint>().FromCollection(validDataValue)
            });

            // ID combines a fixed prefix with graphID, and the width comes from setTotalWidth.
            JQChart graphKmColetaTotalSemana = new JQChart
            {
                ID = $"graphKmColetaTotalSemana{graphID}",
                Width = totalWidth,
                Type = ChartType.Column,
                Title = new ChartTitleSettings { Text = $"Km Coleta / Km Total" },
                Series = series,
                YAxis = new List<ChartYAxisSettings>
                {
                    new ChartYAxisSettings
                    {
                        Title = new ChartTitleSettings { Text = $"Km Coleta / Km Total" }
                    }
                },
                XAxis = new List<ChartXAxisSettings>
                {
                    new ChartXAxisSettings
                    {
                        // Labels line up with the seven values in the Monday-to-Sunday order of
                        // dic.
                        Categories = new List<string> { "SEG", "TER", "QUA", "QUI", "SEX", "SAB", "DOM" }
                    }
                },
                ToolTip = new ChartToolTipSettings
                {
                    Formatter = @"function() {return this.x + ': <b>'+ Highcharts.numberFormat(this.y, 2) +'%</b>' ;}"
                },
                PlotOptions = new ChartPlotOptionsSettings
                {
                    Column = new ChartColumnSettings
                    {
                        DataLabels = new ChartDataLabelSettings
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

            // The title is also put into the view model's data under "Titulo" for the view.
            IBaseViewModel viewModel = new BaseViewModel(graphKmColetaTotalSemana);
            viewModel.dados.Add("Titulo", "Km Coleta / Km Total");
            return viewModel;
        }

        /// <summary>
        /// Starts from the rule that the sector code is not null and ANDs one extra condition for
        /// each filter field that has a value; an operator not matched by any branch adds nothing
        /// for that field.
        /// </summary>
        private IEspecificacao<SetoresRealizados> getEspecifications()
        {
            IEspecificacao<SetoresRealizados> EspecificacaoCombinada = EspecificacaoSetoresRealizados.CodigoSetorNotNull();

            // Companies are applied only with the "lista" operator; the value is expected to be a
            // JSON array of integers, and an empty array adds no condition.
            if (_filtro.CampoContemValor("empresas"))
            {
                var tipoFiltroOperador = _filtro.PegarTipoFiltro("empresas");
                var empresas = _filtro.PegarValorCampo("empresas");

                if (tipoFiltroOperador.Equals("lista"))
                {
                    var tmp = JsonConvert.DeserializeObject<List<int>>(empresas);
                    if (tmp.Count > 0) EspecificacaoCombinada = EspecificacaoCombinada.And(EspecificacaoSetoresRealizados.ListaEmpresas(tmp));
                }
            }

            if (_filtro.CampoContemValor("identificador"))
            {
                var tipoFiltroOperador = _filtro.PegarTipoFiltro("identificador");
                var identificador = _filtro.PegarValorCampo("identificador");

                // Operators are compared with case-sensitive Equals, so they must arrive exactly
                // in lower case.
                if (tipoFiltroOperador.Equals("igual"))
                    EspecificacaoCombinada = EspecificacaoCombinada.And(EspecificacaoSetoresRealizados.IdentificadorIgual(identificador));
                else if (tipoFiltroOperador.Equals("diferente"))
                    EspecificacaoCombinada = EspecificacaoCombinada.And(EspecificacaoSetoresRealizados.IdentificadorDiferente(identificador));
                else if (tipoFiltroOperador.Equals("contem"))
                    EspecificacaoCombinada = EspecificacaoCombinada.And(EspecificacaoSetoresRealizados.ContemIdentificador(identificador));
                else if (tipoFiltroOperador.Equals("lista"))
                {
                    // Comma-separated values are split without trimming, so "A1, B2" yields "A1"
                    // and " B2"; "lista" filters by identifier text, "selecionar" by vehicle code.
                    var listaId = identificador.Split(',').ToList();
                    EspecificacaoCombinada = EspecificacaoCombinada.And(EspecificacaoSetoresRealizados.ListaIdentificadores(listaId));
                }
                else if (tipoFiltroOperador.Equals("selecionar"))
                {
                    var listaCodVeiculo = identificador.Split(',').ToList();
                    EspecificacaoCombinada = EspecificacaoCombinada.And(EspecificacaoSetoresRealizados.ListaCodigoVeiculos(listaCodVeiculo));
                }
            }

            if (_filtro.CampoContemValor("setor"))
            {
                var tipoFiltroOperador = _filtro.PegarTipoFiltro("setor");
                var setor = _filtro.PegarValorCampo("setor");

                if (tipoFiltroOperador.Equals("igual"))
                    EspecificacaoCombinada = EspecificacaoCombinada.And(EspecificacaoSetoresRealizados.SetorIgual(setor));
                else if (tipoFiltroOperador.Equals("diferente"))
                    EspecificacaoCombinada = EspecificacaoCombinada.And(EspecificacaoSetoresRealizados.SetorDiferente(setor));
                else if (tipoFiltroOperador.Equals("contem"))
                    EspecificacaoCombinada = EspecificacaoCombinada.And(EspecificacaoSetoresRealizados.ContemSetor(setor));
                else if (tipoFiltroOperador.Equals("lista"))
                {
                    // Same split as for identificador: "lista" filters by sector text,
                    // "selecionar" by sector code.
                    var listaId = setor.Split(',').ToList();
                    EspecificacaoCombinada = EspecificacaoCombinada.And(EspecificacaoSetoresRealizados.ListaSetores(listaId));
                }
                else if (tipoFiltroOperador.Equals("selecionar"))
                {
                    var listaCodSetor = setor.Split(',').ToList();
                    EspecificacaoCombinada = EspecificacaoCombinada.And(EspecificacaoSetoresRealizados.ListaCodigoSetores(listaCodSetor));
                }
            }

            if (_filtro.CampoContemValor("data"))
            {
                // "igual" and "entre" parse their values with Convert.ToDateTime, "entre" taking
                // the upper bound from the second value; "ultimos" parses the value as an integer
                // count; the other operators need no value.
                var tipoFiltroOperador = _filtro.PegarTipoFiltro("data");
                var data = _filtro.PegarValorCampo("data");

                if (tipoFiltroOperador.Equals("igual"))
                    EspecificacaoCombinada = EspecificacaoCombinada.And(EspecificacaoSetoresRealizados.DataIgual(Convert.ToDateTime(data)));
                else if (tipoFiltroOperador.Equals("entre"))
                {
                    var data2 = _filtro.PegarValor2Campo("data");
                    EspecificacaoCombinada = EspecificacaoCombinada.And(EspecificacaoSetoresRealizados.DataEntre(Convert.ToDateTime(data), Convert.ToDateTime(data2)));
                }
                else if (tipoFiltroOperador.Equals("hoje"))
                    EspecificacaoCombinada = EspecificacaoCombinada.And(EspecificacaoSetoresRealizados.DataHoje());
                else if (tipoFiltroOperador.Equals("ontem"))
                    EspecificacaoCombinada = EspecificacaoCombinada.And(EspecificacaoSetoresRealizados.DataOntem());
                else if (tipoFiltroOperador.Equals("semana"))
                    EspecificacaoCombinada = EspecificacaoCombinada.And(EspecificacaoSetoresRealizados.DataSemana());
                else if (tipoFiltroOperador.Equals("mes"))
                    EspecificacaoCombinada = EspecificacaoCombinada.And(EspecificacaoSetoresRealizados.DataMes());
                else if (tipoFiltroOperador.Equals("ano"))
                    EspecificacaoCombinada = EspecificacaoCombinada.And(EspecificacaoSetoresRealizados.DataAno());
                else if (tipoFiltroOperador.Equals("ultimos"))
                    EspecificacaoCombinada = EspecificacaoCombinada.And(EspecificacaoSetoresRealizados.DataUltimos(Convert.ToInt32(data)));
            }

            if (_filtro.CampoContemValor("macro_setor"))
            {
                var tipoFiltroOperador = _filtro.PegarTipoFiltro("macro_setor");
                var macro_setor = _filtro.PegarValorCampo("macro_setor");

                if (tipoFiltroOperador.Equals("igual"))
                    EspecificacaoCombinada = EspecificacaoCombinada.And(EspecificacaoSetoresRealizados.MacroSetorIgual(macro_setor));
                else if (tipoFiltroOperador.Equals("diferente"))
                    EspecificacaoCombinada = EspecificacaoCombinada.And(EspecificacaoSetoresRealizados.MacroSetorDiferente(macro_setor));
                else if (tipoFiltroOperador.Equals("contem"))
                    EspecificacaoCombinada = EspecificacaoCombinada.And(EspecificacaoSetoresRealizados.ContemMacroSetor(macro_setor));
                else if (tipoFiltroOperador.Equals("lista") || tipoFiltroOperador.Equals("selecionar"))
                {
                    // For macro sectors both "lista" and "selecionar" map to the same list
                    // condition.
                    var lista = macro_setor.Split(',').ToList();
                    EspecificacaoCombinada = EspecificacaoCombinada.And(EspecificacaoSetoresRealizados.ListaMacroSetores(lista));
                }
            }

            if (_filtro.CampoContemValor("operacao"))
            {
                var tipoFiltroOperador = _filtro.PegarTipoFiltro("operacao");
                var operacao = _filtro.PegarValorCampo("operacao");

                // Comparison operators convert the value to an integer, while the list operators
                // pass the split strings on as they are.
                if (tipoFiltroOperador.Equals("igual"))
                    EspecificacaoCombinada = EspecificacaoCombinada.And(EspecificacaoSetoresRealizados.OperacaoIgual(Convert.ToInt32(operacao)));
                else if (tipoFiltroOperador.Equals("diferente"))
                    EspecificacaoCombinada = EspecificacaoCombinada.And(EspecificacaoSetoresRealizados.OperacaoDiferente(Convert.ToInt32(operacao)));
                else if (tipoFiltroOperador.Equals("maior"))
                    EspecificacaoCombinada = EspecificacaoCombinada.And(EspecificacaoSetoresRealizados.OperacaoMaior(Convert.ToInt32(operacao)));
                else if (tipoFiltroOperador.Equals("menor"))
                    EspecificacaoCombinada = EspecificacaoCombinada.And(EspecificacaoSetoresRealizados.OperacaoMenor(Convert.ToInt32(operacao)));
                else if (tipoFiltroOperador.Equals("entre"))
                {
                    var operacao2 = _filtro.PegarValor2Campo("operacao");
                    EspecificacaoCombinada = EspecificacaoCombinada.And(EspecificacaoSetoresRealizados.OperacaoEntre(Convert.ToInt32(operacao), Convert.ToInt32(operacao2)));
                }
                else if (tipoFiltroOperador.Equals("lista"))
                {
                    var lista = operacao.Split(',').ToList();
                    EspecificacaoCombinada = EspecificacaoCombinada.And(EspecificacaoSetoresRealizados.ListaOperacoes(lista));
                }
                else if (tipoFiltroOperador.Equals("selecionar"))
                {
                    var lista = operacao.Split(',').ToList();
                    EspecificacaoCombinada = EspecificacaoCombinada.And(EspecificacaoSetoresRealizados.ListaCodigoOperacoes(lista));
                }
            }

            return EspecificacaoCombinada;
        }

        /// <summary>
        /// Describes each filter field (name, label, type) and, except for the date, the SQL that
        /// lists its selectable options; the company filter, if present, narrows every such query.
        /// </summary>
        public JsonResult GetFilter()
        {
            IFiltroJson json = new FiltroJson();
            string filtroEmpresa = string.Empty;

            if (_filtro.CampoContemValor("empresas"))
            {
                // Here the companies are read as a JSON array of strings, unlike
                // getEspecifications, which reads integers.
                var listaEmpresas = JsonConvert.DeserializeObject<List<string>>(_filtro.PegarValorCampo("empresas"));
                // Only entries that int.TryParse accepts are kept, so only integer text reaches
                // the SQL below.
                listaEmpresas = listaEmpresas.Where(e => { int codigo; return int.TryParse(e, out codigo); }).ToList();
                // Entries are parsed again and joined, e.g. ["3","x","7"] gives " and
                // CODIGOEMPRESA in (3,7)"; with no valid entries filtroEmpresa stays empty and the
                // queries are not narrowed.
                if (listaEmpresas.Count > 0) filtroEmpresa = $" and CODIGOEMPRESA in ({string.Join(",", listaEmpresas.Select(e => int.Parse(e)))})";
            }

            json.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "operacao",
                NOMEAMIGAVEL = "Operação",
                TIPO = "numero",
                FILTRAR = $"SELECT DISTINCT CODIGO, DESCRICAO FROM operacoes WHERE APAGADO = 'F'{filtroEmpresa}"
            });

            json.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "identificador",
                NOMEAMIGAVEL = "Veículo",
                TIPO = "texto",
                FILTRAR = $"SELECT DISTINCT CODIGO, CONCAT(IDENTIFICADOR, ' - ', DESCRICAO) FROM veiculos WHERE APAGADO = 'F'{filtroEmpresa}"
            });

            json.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "setor",
                NOMEAMIGAVEL = "Setor",
                TIPO = "texto",
                FILTRAR = $"SELECT DISTINCT CODIGO, CONCAT(DESCRICAO, ' - ', MACRO_SETOR) FROM setores WHERE APAGADO = 'F'{filtroEmpresa}"
            });

            json.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "macro_setor",
                NOMEAMIGAVEL = "Macro Setor",
                TIPO = "texto",
                FILTRAR = $"SELECT DISTINCT MACRO_SETOR FROM setores WHERE APAGADO = 'F'{filtroEmpresa}"
            });

            // The date field has no option query; its values come from the operators handled in
            // getEspecifications.
            json.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "data",
                NOMEAMIGAVEL = "Data",
                TIPO = "data"
            });

            return json.GetJson();
        }

        public IViewModel GetDataDetalhamento()
        {
            throw new NotImplementedException();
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
        /// Must be called before GetData to take effect.
        /// </summary>
        public void setTotalWidth(int width)
        {
            // Stores 25 pixels less than given, e.g. 800 becomes 775.
            totalWidth = width - 25;
        }

        public void setGraphID(string id)
        {
            graphID = id;
        }

        /// <summary>
        /// Per-weekday accumulator of total and collection distance, both starting at zero.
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

            public decimal valorCalculado
            {
                get
                {
                    // A day with no counted distance yields 0 instead of dividing by zero.
                    if (hodometroTotal.Equals(0L)) return 0;
                    // Percentage of collection distance over total, e.g. 60 of 120 gives 50;
                    // decimal division keeps the fraction that the chart shows with two decimals.
                    return Convert.ToDecimal(hodometroColeta) / Convert.ToDecimal(hodometroTotal) * 100;
                }
            }
        }
    }
}
