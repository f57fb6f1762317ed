/*
 * Builds a column chart of weight throughput in tonnes per hour for each macro sector from
 * completed sector records selected by the user's filter values. GetData loads the records through
 * the specification that getEspecifications assembles from IFiltro. It groups them by macro
 * sector, sums their durations and the numeric weight values found in the tables repository, and
 * turns each sector's totals into one series. GetFilter returns the filter fields the client can
 * offer, with SQL that lists their options narrowed by the selected companies. setTotalWidth and
 * setGraphID feed the chart size and ID, so they need calling before GetData; only the
 * three-argument constructor sets the repositories that GetData uses.
 */
using Trirand.Web.Mvc;
using System.Web.Mvc;
using Dashboard.Dominio.Interfaces;
using Dashboard.Contexto.Models;
using Dashboard.Contexto;
using Infraestrutura;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using Dashboard.Dominio.Specifications.Relatorios;
using System.Data;
using Dashboard.Dominio.ViewModel;
using Newtonsoft.Json;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class PesoMacroSetor : Services
    {
        /// <summary>
        /// Source of the sector records that GetData groups and measures.
        /// </summary>
        private IRepository<SetoresRealizados> repositorio;
        /// <summary>
        /// Looked up once per counted record to find its weight rows.
        /// </summary>
        private IRepository<TabelasRepositorio> tabelasRepositorio;
        private IFiltro _filtro;

        /// <summary>
        /// Stored already reduced by setTotalWidth, and used unchanged as the chart width.
        /// </summary>
        private int totalWidth { get; set; }
        private string graphID { get; set; }

        public PesoMacroSetor() { }

        public PesoMacroSetor(IFiltro filtro)
        {
            _filtro = filtro;
        }

        public PesoMacroSetor(IRepository<SetoresRealizados> repo, IRepository<TabelasRepositorio> repoTabelasRepositorio, IFiltro filtro)
        {
            this.repositorio = repo;
            this.tabelasRepositorio = repoTabelasRepositorio;
            _filtro = filtro;
        }
        
        /// <summary>
        /// Returns a view model wrapping the chart; a sector appears only when its counted records
        /// add up to a non-zero duration.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {

            // Materialised once so that the sector list and each per-sector pass both read the
            // same in-memory records.
            var data = repositorio.Find(getEspecifications()).ToList();
            
            var series = new List<ChartSeriesSettings>();



            // Records without a Setores reference are excluded here and in the inner loop, and
            // Distinct gives each macro sector at most one series.
            foreach (var macrosetor in data.Where(x=>x.Setores!=null).Select(x=>x.Setores.macro_setor).Distinct().ToList())
            {
                decimal totalMacroSetor = 0;
                TimeSpan totalTempo = TimeSpan.Zero;

                // A record is counted only when it has an end time that differs from its start; a
                // missing end fails the second check.
                foreach (var setorRealizado in data.Where(x => x.Setores != null && x.Setores.macro_setor.Equals(macrosetor)))
                {
                    if(!setorRealizado.datahora_inicio.Equals(setorRealizado.datahora_fim))
                    if(setorRealizado.datahora_fim.HasValue)
                    {
                        // Time is added before the weights, so a record with no weight rows still
                        // lengthens the sector's time and lowers its rate.
                        totalTempo = totalTempo + (setorRealizado.datahora_fim.Value - setorRealizado.datahora_inicio);
                        // Matches rows on the record's foreign key whose flag, once trimmed and
                        // lower-cased, is "pes"; all matching rows are summed.
                        foreach (var t in tabelasRepositorio.List(x => x.chave_estrangeira.Equals(setorRealizado.chave_estrangeira) && x.tipo_flag_campo.Trim().ToLower().Equals("pes")))
                        {
                            decimal aux;
                            // Values that fail to parse are skipped silently, and the parse
                            // follows the current culture's decimal separator.
                            if (decimal.TryParse(t.valor, out aux))
                            {
                                totalMacroSetor = totalMacroSetor + aux;
                            }

                        }
                    }
                }

                // Skipping a zero total avoids dividing by zero, and it also leaves that sector
                // out of the chart.
                if (!totalTempo.TotalSeconds.Equals(0))
                {
                    /*passando de Kg/seg para Ton/hora*/
                    totalMacroSetor = totalMacroSetor / 1000;
                    // Kilograms become tonnes, then tonnes over seconds becomes tonnes per hour;
                    // for example, 1500 kg over 1800 s gives 1.5 t, and 3600 * 1.5 / 1800 = 3 t/h.
                    totalMacroSetor = (3600 * totalMacroSetor) / (decimal)(totalTempo.TotalSeconds);

                    series.Add(new ChartSeriesSettings
                    {
                        Name = macrosetor,
                        Data = new List<ChartPoint>()
                        {
                            new ChartPoint
                            {
                                // One point with no X value, so it sits under the single category
                                // below.
                                Y =totalMacroSetor
                            }
                        }
                    });


                }

               
            }


            // With no graphID set, the ID is just the prefix, because concatenating a null string
            // adds nothing.
            var chart = new JQChart
            {
                ID = "graphPesoMacroSetor" + graphID,
                Width = totalWidth,
                Type = ChartType.Column,
                Title = new ChartTitleSettings
                {
                    Text = "Peso / Hora por Macro Setor"
                },
                YAxis = new List<ChartYAxisSettings>
                {
                    new ChartYAxisSettings
                    {
                        Title = new ChartTitleSettings
                        {
                            Text = "Toneladas / Hora",
                        }
                    }
                },
                XAxis = new List<ChartXAxisSettings>
                {

                    new ChartXAxisSettings
                    {
                        // A single category places every macro-sector series side by side in one
                        // column group.
                        Categories = new List<string>{"Macro Setores"}
                    }
                },
                ToolTip = new ChartToolTipSettings
                {
                    Formatter = "function() {return this.series.name + ': <b>'+ Highcharts.numberFormat(this.y, 2) +' T/h</b>' ;}"
                },
                Series = series
            };
            // The title is repeated in dados so that the caller can read it apart from the chart.
            return new BaseViewModel(chart)
            {
                dados = { { "Titulo", "Peso / Hora por Macro Setor" } }
            };

        }

        /// <summary>
        /// Starts from records whose sector code is not null and ANDs one condition for each filter
        /// field that has a value; a type string not matched below adds nothing for that field.
        /// </summary>
        private IEspecificacao<SetoresRealizados> getEspecifications()
        {
            /*inicia a especificação*/
            var spec = EspecificacaoSetoresRealizados.CodigoSetorNotNull();

            if (_filtro.CampoContemValor("empresas"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("empresas");
                var valor = _filtro.PegarValorCampo("empresas");
                // Companies are handled only for the "lista" type, read as a JSON array of
                // integers; an empty array adds no condition.
                if (tipoFiltro.Equals("lista"))
                {
                    var conv = JsonConvert.DeserializeObject<List<int>>(valor);
                    if (conv.Count > 0)
                        spec = spec.And(EspecificacaoSetoresRealizados.ListaEmpresas(conv));
                }
            }

            if (_filtro.CampoContemValor("identificador"))
            {

                var tipoFiltro = _filtro.PegarTipoFiltro("identificador");
                var valor = _filtro.PegarValorCampo("identificador");
                if (tipoFiltro.Equals("igual"))
                {
                    spec = spec.And(EspecificacaoSetoresRealizados.IdentificadorIgual(valor));
                }
                else if (tipoFiltro.Equals("diferente"))
                {
                    spec = spec.And(EspecificacaoSetoresRealizados.IdentificadorDiferente(valor));
                }
                else if (tipoFiltro.Equals("contem"))
                {
                    spec = spec.And(EspecificacaoSetoresRealizados.ContemIdentificador(valor));
                }
                else if (tipoFiltro.Equals("lista"))
                {
                    // "lista" and "selecionar" split the value the same way but filter different
                    // columns, identifiers versus vehicle codes; pieces are not trimmed, so a
                    // space after a comma stays in the value.
                    List<string> lista = valor.Split(',').ToList<string>();
                    spec = spec.And(EspecificacaoSetoresRealizados.ListaIdentificadores(lista));
                }
                else if (tipoFiltro.Equals("selecionar"))
                {
                    List<string> lista = valor.Split(',').ToList<string>();
                    spec = spec.And(EspecificacaoSetoresRealizados.ListaCodigoVeiculos(lista));
                }
            }

            if (_filtro.CampoContemValor("macro_setor"))
            {
                var tipoFiltro = _filtro.PegarTipoFiltro("macro_setor");
                var valor = _filtro.PegarValorCampo("macro_setor");
                if (tipoFiltro.Equals("igual"))
                {
                    spec = spec.And(EspecificacaoSetoresRealizados.MacroSetorIgual(valor));
                }
                else if (tipoFiltro.Equals("diferente"))
                {
                    spec = spec.And(EspecificacaoSetoresRealizados.MacroSetorDiferente(valor));
                }
                else if (tipoFiltro.Equals("contem"))
                {
                    spec = spec.And(EspecificacaoSetoresRealizados.ContemMacroSetor(valor));
                }
                else if (tipoFiltro.Equals("lista")|| tipoFiltro.Equals("selecionar"))
                {
                    // Both list types map to the same macro-sector list condition.
                    List<string> lista = valor.Split(',').ToList<string>();
                    spec = spec.And(EspecificacaoSetoresRealizados.ListaMacroSetores(lista));
                }
            }

            if (_filtro.CampoContemValor("data"))
            {

                var tipoFiltro = _filtro.PegarTipoFiltro("data");
                var valor = _filtro.PegarValorCampo("data");
                if (tipoFiltro.Equals("igual"))
                {
                    // Convert.ToDateTime uses the current culture and throws on text it cannot
                    // parse.
                    spec = spec.And(EspecificacaoSetoresRealizados.DataIgual(Convert.ToDateTime(valor)));
                }
                else if (tipoFiltro.Equals("entre"))
                {
                    // Only "entre" reads the second value, as the end of the range.
                    var valor2 = _filtro.PegarValor2Campo("data");
                    spec = spec.And(EspecificacaoSetoresRealizados.DataEntre(Convert.ToDateTime(valor), Convert.ToDateTime(valor2)));
                }
                else if (tipoFiltro.Equals("hoje"))
                {
                    spec = spec.And(EspecificacaoSetoresRealizados.DataHoje());
                }
                else if (tipoFiltro.Equals("ontem"))
                {
                    spec = spec.And(EspecificacaoSetoresRealizados.DataOntem());
                }
                else if (tipoFiltro.Equals("semana"))
                {

                    spec = spec.And(EspecificacaoSetoresRealizados.DataSemana());

                }
                else if (tipoFiltro.Equals("mes"))
                {
                    spec = spec.And(EspecificacaoSetoresRealizados.DataMes());
                }
                else if (tipoFiltro.Equals("ano"))
                {
                    spec = spec.And(EspecificacaoSetoresRealizados.DataAno());
                }
                else if (tipoFiltro.Equals("ultimos"))
                {
                    // Here the value is a count, so it must be an integer string or Convert
                    // throws.
                    spec = spec.And(EspecificacaoSetoresRealizados.DataUltimos(Convert.ToInt32(valor)));
                }
            }

            return spec;

        }

        /// <summary>
        /// Builds the filter descriptions that the client shows; the company clause is shared by
        /// both SQL lookups.
        /// </summary>
        public JsonResult GetFilter()
        {

            var _filtroJson = new FiltroJson();

            string auxEmpresas = string.Empty;

            if (_filtro.CampoContemValor("empresas"))
            {
                // Entries are read as strings, and only those that parse as integers are kept and
                // rewritten in invariant form, so the IN list holds only numbers; when none parse,
                // no company clause is appended.
                var conv = JsonConvert.DeserializeObject<List<string>>(_filtro.PegarValorCampo("empresas"));
                var codigos = conv
                    .Select(c => { int n; return int.TryParse(c, NumberStyles.Integer, CultureInfo.InvariantCulture, out n) ? (int?)n : null; })
                    .Where(n => n.HasValue)
                    .Select(n => n.Value.ToString(CultureInfo.InvariantCulture))
                    .ToList();
                if (codigos.Count > 0)
                    auxEmpresas = " and CODIGOEMPRESA in (" + string.Join(",", codigos) + ")";
            }
            // The vehicle options query returns the code and a label joining the identifier and
            // the description.
            _filtroJson.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "identificador",
                NOMEAMIGAVEL = "Veículo",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, CONCAT(IDENTIFICADOR, ' - ', DESCRICAO) FROM veiculos WHERE APAGADO = 'F'" + auxEmpresas
            });

            // Macro-sector options are narrowed by the same company clause.
            _filtroJson.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "macro_setor",
                NOMEAMIGAVEL = "Macro Setor",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT MACRO_SETOR FROM setores WHERE APAGADO = 'F'" + auxEmpresas
            });

            // The date field has no options query.
            _filtroJson.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "data",
                NOMEAMIGAVEL = "Data",
                TIPO = "data"
            });

            return _filtroJson.GetJson();

        }

        /// <summary>
        /// Keeps 25 units less than the given width for the chart, so 800 becomes 775.
        /// </summary>
        public void setTotalWidth(int width)
        {
            this.totalWidth = width - 25;
        }

        /// <summary>
        /// Appended to the fixed chart ID prefix in GetData.
        /// </summary>
        public void setGraphID(string id)
        {
            this.graphID = id;
        }
    }
}
