/*
 * Builds a column chart of average tonnes collected per hour of collection time for each macro
 * sector, and describes the filters that apply to it. GetData loads SetoresRealizados records
 * matching the specification that getEspecifications builds from the IFiltro values. For each
 * distinct macro sector it then walks the related TabelasRepositorio rows, summing timed
 * collection intervals and weights, and emits one series per sector that has collection time.
 * setTotalWidth and setGraphID set the chart's width and ID suffix and only take effect if called
 * before GetData. GetFilter returns the filter fields as JSON, with SQL for the option lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
 
using System.Web;
using System.Web.Mvc;
using System.Linq.Expressions;

using Dashboard.Dominio.Interfaces;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Specifications.Relatorios;

using Trirand.Web.Mvc;

using Newtonsoft.Json;

using Dashboard.Dominio.ViewModel;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class PesoColetaMacroSetor : Services
    {
        private IRepository<SetoresRealizados> repositorio;
        private IRepository<TabelasRepositorio> tabelasRepositorio;
        /// <summary>
        /// Read by getEspecifications and GetFilter; the parameterless constructor leaves it null.
        /// </summary>
        private IFiltro _filtro;
        /// <summary>
        /// Stays 0 unless setTotalWidth is called.
        /// </summary>
        private int totalWidth { set; get; }
        private string graphID { set; get; } 
        /// <summary>
        /// Every dependency stays null; only the three-argument constructor sets all the fields
        /// GetData reads.
        /// </summary>
        public PesoColetaMacroSetor() { }

        /// <summary>
        /// Sets only the filter, which is all GetFilter reads.
        /// </summary>
        public PesoColetaMacroSetor(IFiltro filtro)
        {
            _filtro = filtro;
        }

        public PesoColetaMacroSetor(IRepository<SetoresRealizados> repo, IRepository<TabelasRepositorio> repoTabelasRepositorio, IFiltro filtro)
        {
            repositorio = repo;
            tabelasRepositorio = repoTabelasRepositorio;
            _filtro = filtro;
        }

        /// <summary>
        /// Returns the chart wrapped in a view model whose "Titulo" entry repeats the chart title.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {   
            // Materialized once because the list is enumerated again for every macro sector.
            var data = repositorio.Find(getEspecifications()).ToList();

            List<ChartSeriesSettings> equipamentos = new List<ChartSeriesSettings>();

            // Records without a sector are skipped, and each macro sector name yields at most one
            // series.
            foreach (var macrosetor in data.Where(x => x.Setores != null).Select(x => x.Setores.macro_setor).Distinct().ToList())
            {
                decimal pesoTotal = 0;
                TimeSpan tempoTotal = TimeSpan.Zero;
                foreach (var setorRealizado in data.Where(x => x.Setores != null && x.Setores.macro_setor.Equals(macrosetor)))
                {
                    // The open-interval state is reset per record, so a collection start never
                    // pairs with a row from another record.
                    bool inicioColeta = false;
                    DateTime? dataHoraInicioColeta = null;
                    // Rows are queried per record and sorted by vehicle code, then time, so each
                    // "col" row pairs with the row that follows it in time.
                    foreach (var local in tabelasRepositorio.List(x => x.chave_estrangeira.Equals(setorRealizado.chave_estrangeira)).OrderBy(x => x.codigoveiculo).ThenBy(x => x.datahora))
                    {
                        // The "col" match ignores case and surrounding spaces; two "col" rows in a
                        // row just move the start time forward.
                        if( local.tipo_flag_valorvalido != null && local.tipo_flag_valorvalido.Trim().ToLower().Equals("col"))
                        {
                            inicioColeta = true;
                            dataHoraInicioColeta = local.datahora;
                        }
                        else if (inicioColeta)
                        {
                            // The next non-"col" row closes the interval, so that row is never
                            // counted as weight even when flagged "pes". For example, col at 08:00
                            // then a pes row at 08:30 adds 30 minutes and no weight.
                            inicioColeta = false;
                            tempoTotal += (local.datahora - dataHoraInicioColeta.Value);
                            dataHoraInicioColeta = null;
                        }
                        else if (local.tipo_flag_campo != null && local.tipo_flag_campo.Trim().ToLower().Equals("pes"))
                        {
                            decimal peso;
                            if (decimal.TryParse(local.valor, out peso))
                                pesoTotal += peso;
                        }
                    }
                }

                // Sectors with no collection time produce no column, which also keeps the division
                // below from dividing by zero.
                if (!tempoTotal.TotalSeconds.Equals(0))
                {
                    // The summed weight is scaled down by 1000 to match the tonne axis label.
                    pesoTotal /= (decimal)1000.0;
                    // Tonnes per second times 3600 gives tonnes per hour: 6000 summed becomes 6,
                    // over 7200 seconds gives 3600 * 6 / 7200 = 3 t/h.
                    var media = (decimal)3600.0 * pesoTotal / (decimal)tempoTotal.TotalSeconds;
                    equipamentos.Add(new ChartSeriesSettings
                    {
                        Name = macrosetor,
                        Data = new List<ChartPoint> { new ChartPoint { Y = media }}
                    });
                }
            }


            // A null graphID leaves the ID as the bare prefix.
            var chart1 = new JQChart
            {
                ID = "graphPesoColetaMacroSetor" + graphID,
                Title = new ChartTitleSettings { Text = "Média de Peso / Hora em Coleta por Macro Setor" },
                Width = totalWidth,
                Series = equipamentos,
                Type = ChartType.Column,

                YAxis = new List<ChartYAxisSettings>
                {
                    new ChartYAxisSettings
                    {
                        Title = new ChartTitleSettings { Text = "Toneladas / Hora em Coleta"}
                    }
                },

                XAxis = new List<ChartXAxisSettings>
                {
                    new ChartXAxisSettings
                    {
                        // There is a single category, so every sector's one-point series appears
                        // as a side-by-side column under it.
                        Categories = new List<string>() { "Macro Setores" }
                    }
                },

                ToolTip = new ChartToolTipSettings
                {
                    Formatter = "function() {return this.series.name + ': <b>'+ Highcharts.numberFormat(this.y, 2) +' t/h</b>' ;}"
                },

                PlotOptions = new ChartPlotOptionsSettings
                {
                    Column = new ChartColumnSettings
                    {
                        DataLabels = new ChartDataLabelSettings
                        {
                            Enabled = true,
                            Formatter = "function() {return '<b>' + Highcharts.numberFormat(this.y, 2) + ' t/h</b>';}"
                        }
                    }
                }
            };

            return new BaseViewModel(chart1)
            {
                dados =
                {
                    {"Titulo", "Média de Peso / Hora em Coleta por Macro Setor"}
                }
            };

        }

        /// <summary>
        /// Starts from records with a non-null sector code and ANDs one clause per filled filter
        /// field; a filter type not listed adds no clause.
        /// </summary>
        private IEspecificacao<SetoresRealizados> getEspecifications()
        {

            var res = EspecificacaoSetoresRealizados.CodigoSetorNotNull();

            if (_filtro.CampoContemValor("empresas"))
            {
                String validacao = _filtro.PegarTipoFiltro("empresas");
                String valor1 = _filtro.PegarValorCampo("empresas");
                if (validacao.Equals("lista"))
                {
                    // Companies arrive as a JSON integer array; an empty array adds no
                    // restriction.
                    var lsValor1 = JsonConvert.DeserializeObject<List<int>>(valor1);
                    if (lsValor1.Count > 0)
                    {
                        res = res.And(EspecificacaoSetoresRealizados.ListaEmpresas(lsValor1));
                    }
                }
            }

            if (_filtro.CampoContemValor("identificador"))
            {
                String validacao = _filtro.PegarTipoFiltro("identificador");
                String valor1 = _filtro.PegarValorCampo("identificador");
                if (validacao.Equals("igual"))
                {
                    res = res.And(EspecificacaoSetoresRealizados.IdentificadorIgual(valor1));
                }
                else if (validacao.Equals("diferente"))
                {
                    res = res.And(EspecificacaoSetoresRealizados.IdentificadorDiferente(valor1)); ;
                }
                else if (validacao.Equals("contem"))
                {
                    res = res.And(EspecificacaoSetoresRealizados.ContemIdentificador(valor1));
                }
                else if (validacao.Equals("lista"))
                {
                    // Values are split on commas without trimming, so spaces after commas stay
                    // part of each value.
                    var lsValor1 = valor1.Split(',').ToList();
                    res = res.And(EspecificacaoSetoresRealizados.ListaIdentificadores(lsValor1));
                }
                else if (validacao.Equals("selecionar"))
                {
                    // "selecionar" matches on vehicle codes rather than on identifiers.
                    var lsValor1 = valor1.Split(',').ToList();
                    res = res.And(EspecificacaoSetoresRealizados.ListaCodigoVeiculos(lsValor1));
                }
            }

            if (_filtro.CampoContemValor("macro_setor"))
            {
                String validacao = _filtro.PegarTipoFiltro("macro_setor");
                String valor1 = _filtro.PegarValorCampo("macro_setor");
                if (validacao.Equals("igual"))
                {
                    res = res.And(EspecificacaoSetoresRealizados.MacroSetorIgual(valor1));
                }
                else if (validacao.Equals("diferente"))
                {
                    res = res.And(EspecificacaoSetoresRealizados.MacroSetorDiferente(valor1)); ;
                }
                else if (validacao.Equals("contem"))
                {
                    res = res.And(EspecificacaoSetoresRealizados.ContemMacroSetor(valor1));
                }
                else if (validacao.Equals("lista") || validacao.Equals("selecionar"))
                {
                    // For macro sectors, "lista" and "selecionar" both match a comma-separated
                    // list of names.
                    var lsValor1 = valor1.Split(',').ToList();
                    res = res.And(EspecificacaoSetoresRealizados.ListaMacroSetores(lsValor1));
                }
            }

            if (_filtro.CampoContemValor("data"))
            {
                String validacao = _filtro.PegarTipoFiltro("data");
                String valor1 = _filtro.PegarValorCampo("data");
                if (validacao.Equals("igual"))
                {
                    // Convert.ToDateTime parses with the current culture.
                    res = res.And(EspecificacaoSetoresRealizados.DataIgual(Convert.ToDateTime(
                        valor1)));
                }
                else if (validacao.Equals("entre"))
                {
                    // "entre" is the only date type that reads the second value.
                    String valor2 = _filtro.PegarValor2Campo("data");
                    res = res.And(EspecificacaoSetoresRealizados.DataEntre(
                        Convert.ToDateTime(valor1), 
                        Convert.ToDateTime(valor2)));
                }
                else if (validacao.Equals("hoje"))
                {
                    res = res.And(EspecificacaoSetoresRealizados.DataHoje());
                }
                else if (validacao.Equals("ontem"))
                {
                    res = res.And(EspecificacaoSetoresRealizados.DataOntem());
                }
                else if (validacao.Equals("semana"))
                {
                    res = res.And(EspecificacaoSetoresRealizados.DataSemana());
                }
                else if (validacao.Equals("mes"))
                {
                    res = res.And(EspecificacaoSetoresRealizados.DataMes());
                }
                else if (validacao.Equals("ano"))
                {
                    res = res.And(EspecificacaoSetoresRealizados.DataAno());
                }
                else if (validacao.Equals("ultimos"))
                {
                    // For "ultimos" the first value is a count passed as an integer.
                    res = res.And(EspecificacaoSetoresRealizados.DataUltimos(Convert.ToInt32(valor1)));
                }
            } 

            return res;
        }

        /// <summary>
        /// Lists the vehicle, macro sector and date filters; the first two carry a query whose rows
        /// fill their options.
        /// </summary>
        public JsonResult GetFilter()
        {

            FiltroJson filtros = new FiltroJson();


            String filtro_empresa = String.Empty;
            if (_filtro.CampoContemValor("empresas"))
            {
                // Here the company values are read as strings, and only those that parse as
                // integers are kept, so only digits reach the SQL text. For example, ["3","x","7"]
                // becomes " and CODIGOEMPRESA in (3,7)".
                List<String> lsValor1 = JsonConvert.DeserializeObject<List<String>>(_filtro.PegarValorCampo("empresas"));
                List<int> codigosEmpresa = new List<int>();
                foreach (var valor in lsValor1)
                {
                    int codigo;
                    if (int.TryParse(valor, out codigo))
                        codigosEmpresa.Add(codigo);
                }
                // With no valid company codes, the fragment stays empty and the option queries are
                // not narrowed.
                if (codigosEmpresa.Count > 0)
                {
                    filtro_empresa = " and CODIGOEMPRESA in (" + string.Join(",", codigosEmpresa) + ")";
                }
            }

            // Vehicle options pair each code with "identifier - description" from non-deleted
            // vehicles.
            filtros.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "identificador",
                NOMEAMIGAVEL = "Veículo",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, CONCAT(IDENTIFICADOR, ' - ', DESCRICAO) FROM veiculos WHERE APAGADO = 'F'" + filtro_empresa
            });


            // Macro sector options are the distinct names from non-deleted sectors, narrowed by
            // the same company fragment.
            filtros.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "macro_setor",
                NOMEAMIGAVEL = "Macro Setor",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT MACRO_SETOR FROM setores WHERE APAGADO = 'F'" + filtro_empresa
            });


            // The date filter carries no query, since its values are typed in rather than chosen
            // from a list.
            filtros.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "data",
                NOMEAMIGAVEL = "Data",
                TIPO = "data"
            });

            return filtros.GetJson();
        }

        public void setTotalWidth(int width)
        {
            // The chart is 25 narrower than the given width; for example, 800 gives 775.
            totalWidth = width - 25;
        }
        public void setGraphID(string id)
        {
            // Appended to the chart ID prefix in GetData.
            graphID = id;
        }
    }
}
