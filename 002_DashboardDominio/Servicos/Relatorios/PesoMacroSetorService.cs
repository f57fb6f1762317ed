/*
 * Builds a column chart of tons per hour for each macro sector from recorded sector passages, and
 * describes which filters that report offers. GetData loads the records matched by the
 * specification that getEspecifications assembles from the shared IFiltro. For each record it adds
 * up elapsed time, and it looks up weight values in a second repository, converting the totals
 * into one chart series per macro sector. GetFilter turns the company filter into a SQL fragment
 * that it appends to the queries listing the filter options. Call setTotalWidth and setGraphID
 * before GetData, because the chart reads both values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Trirand.Web.Mvc;
using System.Globalization;

using Newtonsoft.Json;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Specifications.Relatorios;
using Dashboard.Dominio.ViewModel;
using Dashboard.Contexto.Models;
using System.Linq.Expressions;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class PesoMacroSetorService : Services
    {
        /// <summary>
        /// Sector records that GetData queries through the specification from getEspecifications.
        /// </summary>
        private IRepository<SetoresRealizados> repositorio;
        /// <summary>
        /// Key/value rows; rows flagged "pes" that share a record's chave_estrangeira supply that
        /// record's weight.
        /// </summary>
        private IRepository<TabelasRepositorio> tabelasRepositorio;
        /// <summary>
        /// Filter state shared by getEspecifications and GetFilter.
        /// </summary>
        private IFiltro _filtro;
        /// <summary>
        /// Chart width in pixels, stored by setTotalWidth; it stays 0 if that method is never
        /// called.
        /// </summary>
        private int totalWidth { get; set; }
        /// <summary>
        /// Suffix for the chart ID; while null, concatenation leaves the ID as just
        /// "graphPesoMacroSetor".
        /// </summary>
        private string graphID { get; set; }

        public PesoMacroSetorService()
        {

        }

        public PesoMacroSetorService(IFiltro filtro)
        {
            _filtro = filtro;
        }

        /// <summary>
        /// GetData needs this constructor, since it uses both repositories and the filter.
        /// </summary>
        public PesoMacroSetorService(IRepository<SetoresRealizados> repo, IRepository<TabelasRepositorio> repoTabelasRepositorio, IFiltro filtro)
        {
            repositorio = repo;
            tabelasRepositorio = repoTabelasRepositorio;
            _filtro = filtro;
        }


        /// <summary>
        /// Groups the filtered records by macro sector, sums each group's weight and duration, and
        /// emits one single-point series per sector, holding weight per hour.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            IBaseViewModel model;
            
            var dados = repositorio.Find(this.getEspecifications()).ToList();

            var data = new List<ChartSeriesSettings>();

            // Records without Setores are left out. Each distinct macro_setor name becomes one
            // series.
            var macroSetores = dados.Where(x => x.Setores != null).Select(x => x.Setores.macro_setor).Distinct().ToList();

            foreach (var macrosetor in macroSetores)
            {
                decimal peso = 0;
                TimeSpan tempo = TimeSpan.Zero;

                foreach(var setorRealizado in dados.Where(x => x.Setores != null && x.Setores.macro_setor.Equals(macrosetor)))
                {
                    // Records with no end time or zero duration are skipped before the weight
                    // lookup, so they add neither time nor weight.
                    if (setorRealizado.datahora_inicio.Equals(setorRealizado.datahora_fim) || !setorRealizado.datahora_fim.HasValue)
                        continue;

                    tempo += (setorRealizado.datahora_fim.Value - setorRealizado.datahora_inicio);

                    // Matches rows with the same foreign key whose flag, trimmed and lowercased,
                    // is "pes". One repository query runs per counted record.
                    Expression<Func<TabelasRepositorio, bool>> query = x =>
                        x.chave_estrangeira.Equals(setorRealizado.chave_estrangeira) &&
                        x.tipo_flag_campo.Trim().ToLower().Equals("pes");

                    foreach (var t in tabelasRepositorio.List(query))
                    {
                        decimal result;
                        // TryParse uses the current culture, and values that fail to parse add
                        // nothing to the weight.
                        if (decimal.TryParse(t.valor, out result))
                            peso += result;
                    }
                }                 

                // A sector with no counted time is dropped from the chart, which also keeps the
                // division below away from zero.
                if (tempo.TotalSeconds.Equals(0))
                    continue;

                // Scales the summed weight by one thousandth, to match the "Toneladas / Hora"
                // axis.
                peso /= 1000;

                // Converts weight per second into weight per hour. For example, a weight sum of
                // 4500 becomes 4.5 and a duration of 1h30 is 5400 s, so 3600 × 4.5 / 5400 = 3 T/h.
                decimal total = ((3600 * peso) / (decimal)tempo.TotalSeconds);

                data.Add(new ChartSeriesSettings
                {
                    Name = macrosetor,
                    Data = new List<ChartPoint>
                    {
                        new ChartPoint
                        {
                            // Each series has only this point, so every macro sector shows as its
                            // own column.
                            Y = total
                        }
                    }
                });
            }

            var graph = new JQChart
            {
                ID = "graphPesoMacroSetor" + this.graphID,
                Width = this.totalWidth,
                Type = ChartType.Column,
                Title = new ChartTitleSettings
                {
                    Text = "Peso / Hora por Macro Setor"
                },
                Series = data,

                YAxis = new List<ChartYAxisSettings>
                {
                    new ChartYAxisSettings
                    {
                        Title = new ChartTitleSettings
                        {
                            Text = "Toneladas / Hora"
                        }
                    }
                },
                XAxis = new List<ChartXAxisSettings> 
                {
                    new ChartXAxisSettings
                    {
                        // A single category, so all sector columns sit side by side under it.
                        Categories = new List<string>() { "Macro Setores" }
                    }
                },
            };

            // JavaScript run in the browser by Highcharts. It shows the series name and the value
            // rounded to two decimals, followed by T/h.
            graph.ToolTip = new ChartToolTipSettings()
            {
                Formatter = "function() {return this.series.name + ': <b>'+ Highcharts.numberFormat(this.y, 2) +' T/h</b>' ;}"
            };

            model = new BaseViewModel(graph);
            // The title is also passed in dados under "Titulo" for the view.
            model.dados.Add("Titulo", "Peso / Hora por Macro Setor");

            return model;
        }

        /// <summary>
        /// Starts from the CodigoSetorNotNull condition and ANDs one condition for each filter
        /// field that has a value. An operator not listed for a field adds nothing.
        /// </summary>
        private IEspecificacao<SetoresRealizados> getEspecifications()
        {
            IEspecificacao<SetoresRealizados> where = EspecificacaoSetoresRealizados.CodigoSetorNotNull();

            //EMPRESAS
            if (_filtro.CampoContemValor("empresas"))
            {
                string tipoOperador = _filtro.PegarTipoFiltro("empresas");
                string valor = _filtro.PegarValorCampo("empresas");

                if (tipoOperador.Equals("lista"))
                {
                    // The company value is read as a JSON array of integers; an empty array adds
                    // no condition.
                    var listaEmpresas = JsonConvert.DeserializeObject<List<Int32>>(valor);
                    if (listaEmpresas.Count > 0)
                        where = where.And(EspecificacaoSetoresRealizados.ListaEmpresas(listaEmpresas));
                }
            }

            //VEICULO
            if (_filtro.CampoContemValor("identificador"))
            {
                string tipoOperador = _filtro.PegarTipoFiltro("identificador");
                string valor = _filtro.PegarValorCampo("identificador");

                if (tipoOperador.Equals("igual"))
                    where = where.And(EspecificacaoSetoresRealizados.IdentificadorIgual(valor));
                else if (tipoOperador.Equals("diferente"))
                    where = where.And(EspecificacaoSetoresRealizados.IdentificadorDiferente(valor));
                else if (tipoOperador.Equals("contem"))
                    where = where.And(EspecificacaoSetoresRealizados.ContemIdentificador(valor));
                else if (tipoOperador.Equals("lista"))
                {
                    // Both list operators split on commas: "lista" compares identifiers, while
                    // "selecionar" compares vehicle codes.
                    var listaIdentificador = valor.Split(',').ToList();
                    where = where.And(EspecificacaoSetoresRealizados.ListaIdentificadores(listaIdentificador));
                }
                else if (tipoOperador.Equals("selecionar"))
                {
                    var listaIdentificador = valor.Split(',').ToList();
                    where = where.And(EspecificacaoSetoresRealizados.ListaCodigoVeiculos(listaIdentificador));
                }
            }

            //MACRO SETOR
            if (_filtro.CampoContemValor("macro_setor"))
            {
                string tipoOperador = _filtro.PegarTipoFiltro("macro_setor");
                string valor = _filtro.PegarValorCampo("macro_setor");

                if (tipoOperador.Equals("igual"))
                    where = where.And(EspecificacaoSetoresRealizados.MacroSetorIgual(valor));
                else if (tipoOperador.Equals("diferente"))
                    where = where.And(EspecificacaoSetoresRealizados.MacroSetorDiferente(valor));
                else if (tipoOperador.Equals("contem"))
                    where = where.And(EspecificacaoSetoresRealizados.ContemMacroSetor(valor));
                else if (tipoOperador.Equals("lista") || tipoOperador.Equals("selecionar"))
                {
                    // For macro sectors, "lista" and "selecionar" build the same list condition.
                    var listaMacroSetor = valor.Split(',').ToList();
                    where = where.And(EspecificacaoSetoresRealizados.ListaMacroSetores(listaMacroSetor));
                }
            }

            //DATA
            if (_filtro.CampoContemValor("data"))
            {
                string tipoOperador = _filtro.PegarTipoFiltro("data");
                string valor = _filtro.PegarValorCampo("data");

                // Dates are parsed with Convert.ToDateTime, which follows the current culture.
                if (tipoOperador.Equals("igual"))
                    where = where.And(EspecificacaoSetoresRealizados
                        .DataIgual(Convert.ToDateTime(valor)));

                else if (tipoOperador.Equals("entre"))
                {
                    // Only "entre" reads the second value, which gives the upper bound of the
                    // range.
                    var valor2 = _filtro.PegarValor2Campo("data");
                    where = where.And(EspecificacaoSetoresRealizados
                        .DataEntre(Convert.ToDateTime(valor), Convert.ToDateTime(valor2)));
                }
                else if (tipoOperador.Equals("hoje"))
                    where = where.And(EspecificacaoSetoresRealizados.DataHoje());
                else if (tipoOperador.Equals("ontem"))
                    where = where.And(EspecificacaoSetoresRealizados.DataOntem());
                else if (tipoOperador.Equals("semana"))
                    where = where.And(EspecificacaoSetoresRealizados.DataSemana());
                else if (tipoOperador.Equals("mes"))
                    where = where.And(EspecificacaoSetoresRealizados.DataMes());
                else if (tipoOperador.Equals("ano"))
                    where = where.And(EspecificacaoSetoresRealizados.DataAno());
                else if (tipoOperador.Equals("ultimos"))
                    where = where.And(EspecificacaoSetoresRealizados.DataUltimos(Convert.ToInt32(valor)));

            }

            // "ultimos" passes its value as an integer count to DataUltimos.
            return where;
        }

        /// <summary>
        /// Declares three filters: vehicle, macro sector and date. The first two carry SQL that
        /// lists their options, narrowed to the chosen companies.
        /// </summary>
        public JsonResult GetFilter()
        {
            IFiltroJson filtroJson = new FiltroJson();

            string filtroEmpresa = string.Empty;

            if (_filtro.CampoContemValor("empresas"))
            {
                // Here the company list is read as strings, unlike the integer list in
                // getEspecifications.
                var	Empresas = JsonConvert.DeserializeObject<List<string>>(_filtro.PegarValorCampo("empresas"));
                // Keeps only entries that parse as integers and writes them back in invariant form
                // before they reach the SQL text. For example, ["3","x","12"] yields " and
                // CODIGOEMPRESA in (3,12)".
                var codigosEmpresas = Empresas
                    .Select(e => { int codigo; return int.TryParse(e, out codigo) ? codigo.ToString(CultureInfo.InvariantCulture) : null; })
                    .Where(e => e != null)
                    .ToList();
                // If no entry survives, filtroEmpresa stays empty and the option queries are left
                // unrestricted.
                if (codigosEmpresas.Count > 0)
                    filtroEmpresa = " and CODIGOEMPRESA in (" + string.Join(",", codigosEmpresas) + ")";
            }

            // The same company fragment is appended to both option queries.
            filtroJson.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "identificador",
                NOMEAMIGAVEL = "Veículo",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, CONCAT(IDENTIFICADOR, ' - ', DESCRICAO) FROM veiculos WHERE APAGADO = 'F'" + filtroEmpresa
            });

            filtroJson.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "macro_setor",
                NOMEAMIGAVEL = "Macro Setor",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT MACRO_SETOR FROM setores WHERE APAGADO = 'F'" + filtroEmpresa
            });

            // The date filter has no option query.
            filtroJson.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "data",
                NOMEAMIGAVEL = "Data",
                TIPO = "data"
            });

            return filtroJson.GetJson();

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

        public void setTotalWidth(int width)
        {
            // Keeps the chart 25 pixels narrower than the given width; for example, 800 becomes
            // 775.
            totalWidth = width - 25;
        }

        public void setGraphID(string id)
        {
            // The ID is added to the chart's ID prefix, letting several instances coexist on one
            // page.
            graphID = id;
        }


    }
}
