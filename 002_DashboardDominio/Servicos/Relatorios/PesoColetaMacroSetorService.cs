/*
 * Builds a column chart of average tonnes per hour spent in collection for each macro sector, plus
 * the filter definitions that drive it. GetData loads the matching SetoresRealizados records using
 * a specification that getEspecifications assembles from the shared _filtro. For each record it
 * walks the related TabelasRepositorio rows, adding up time between a "col" row and the next row
 * and summing "pes" weights. setTotalWidth and setGraphID must be called before GetData, because
 * the chart reads their values when it is built. GetFilter reads the same _filtro to limit the
 * vehicle and macro sector option queries to the chosen companies.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using Dashboard.Dominio.Specifications.Relatorios;
using Trirand.Web.Mvc;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using ExcelLibrary.SpreadSheet;
using Newtonsoft.Json;
using System.Web.UI.HtmlControls;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class PesoColetaMacroSetorService : Services
    {
        /// <summary>
        /// Source of the realized sector records that are grouped by macro sector; only the
        /// three-argument constructor sets it, and GetData needs it.
        /// </summary>
        private IRepository<SetoresRealizados> repositorio;
        /// <summary>
        /// Rows tied to a realized sector through chave_estrangeira; GetData reads the collection
        /// flags, timestamps and weight values from them.
        /// </summary>
        private IRepository<TabelasRepositorio> tabelasRepositorio;

        private IFiltro _filtro;
        /// <summary>
        /// Chart width in pixels; it stays 0 unless setTotalWidth is called before GetData.
        /// </summary>
        private int totalWidth { get; set; }
        /// <summary>
        /// Suffix for the chart ID; if it is left null, concatenation yields just
        /// "graphPesoColetaMacroSetor".
        /// </summary>
        private string graphID { get; set; }

        /// <summary>
        /// Leaves the repositories and the filter unset, so neither GetData nor GetFilter can run
        /// on an instance built this way.
        /// </summary>
        public PesoColetaMacroSetorService()
        {

        }

        /// <summary>
        /// Enough for GetFilter, which only reads the filter; GetData also needs the repositories.
        /// </summary>
        public PesoColetaMacroSetorService(IFiltro filtro)
        {
            _filtro = filtro;
        }

        public PesoColetaMacroSetorService(IRepository<SetoresRealizados> repo, IRepository<TabelasRepositorio> repoTabelasRepositorio, IFiltro filtro)
        {
            repositorio = repo;
            tabelasRepositorio = repoTabelasRepositorio;
            _filtro = filtro;
        }

        public Dashboard.Dominio.Interfaces.IViewModel GetData(bool export = false)
        {
            IBaseViewModel objViewModel;
            // Materialised once, because the list is enumerated again for the distinct sectors and
            // then once per sector.
            var lstObj = repositorio.Find(this.getEspecifications()).ToList();

            List<ChartSeriesSettings> listaSeries = new List<ChartSeriesSettings>();

            // Records with no Setores are skipped here and in the per-sector query, so they add to
            // no total.
            var Distinct = lstObj.Where(x => x.Setores != null).Select(x => x.Setores.macro_setor).Distinct().ToList();

            foreach (var macrosetor in Distinct)
            {
                // Both totals reset for each macro sector and add up over every record in that
                // sector.
                decimal pesoTotal = 0;
                TimeSpan tempoTotal = TimeSpan.Zero;

                var lstObjMacroSetor = lstObj.Where(x => x.Setores != null && x.Setores.macro_setor.Equals(macrosetor));
                foreach (var setorRealizado in lstObjMacroSetor)
                {
                    // Pairing state is reset per record, so a collection left open at the end of
                    // one record's rows never closes against another record's rows.
                    bool dentroColeta = false;
                    DateTime? dataHoraInicioColeta = null;
                    int? veiculoInicioColeta = null;

                    // Ordering by vehicle, then time, puts each collection start right before the
                    // next row of the same vehicle; a separate List query runs for each record.
                    var lstObjTabelasRepositorio = tabelasRepositorio.List(x => x.chave_estrangeira.Equals(setorRealizado.chave_estrangeira)).OrderBy(x => x.codigoveiculo).ThenBy(x => x.datahora);
                    foreach (var item in lstObjTabelasRepositorio)
                    {
                        // The flag is trimmed and lower-cased, so " COL " also counts; a second
                        // "col" before any other row replaces the open start time.
                        if (item.tipo_flag_valorvalido != null && item.tipo_flag_valorvalido.Trim().ToLower().Equals("col"))
                        {
                            dentroColeta = true;
                            dataHoraInicioColeta = item.datahora;
                            veiculoInicioColeta = item.codigoveiculo;

                        }
                        else
                        {
                            // The first non-"col" row after a start closes the interval. For
                            // example, "col" at 08:00 and the next row at 08:30 for the same
                            // vehicle adds 30 minutes.
                            if (dentroColeta)
                            {
                                dentroColeta = false;
                                // When the closing row belongs to a different vehicle, the
                                // interval is discarded rather than measured across the vehicle
                                // boundary.
                                if (veiculoInicioColeta == item.codigoveiculo)
                                    tempoTotal += item.datahora - dataHoraInicioColeta.Value;

                                dataHoraInicioColeta = null;
                            }
                            // Weights are summed from every non-"col" row flagged "pes", inside a
                            // collection or not; a row flagged "col" never adds weight.
                            if (item.tipo_flag_campo != null && item.tipo_flag_campo.Trim().ToLower().Equals("pes"))
                            {
                                decimal peso;
                                // Values that fail to parse under the current culture are ignored
                                // without error.
                                if(decimal.TryParse(item.valor, out peso))
                                pesoTotal += peso;
                            }
                        }
                    }
                }

                // Sectors with no measured collection time are left off the chart, which also
                // avoids dividing by zero below.
                if (tempoTotal.TotalSeconds.Equals(0))
                    continue;

                // Divided by 1000 to match the "Toneladas / Hora" unit on the y axis.
                pesoTotal = pesoTotal / 1000;
                // Weight per second scaled to per hour. For example, a sum of 1500 gives 1.5, and
                // over 1800 seconds 3600 * 1.5 / 1800 = 3 t/h.
                decimal total = (3600 * pesoTotal) / (decimal)tempoTotal.TotalSeconds;

                // One series per macro sector with a single point, so each sector becomes its own
                // coloured column.
                listaSeries.Add(new ChartSeriesSettings
                {
                    Name = macrosetor,
                    Data = new List<ChartPoint> 
                        { 
                            new ChartPoint 
                            { 
                                Y = total
                            } 
                        }
                });
            }

            JQChart graph;
            // The graphID suffix keeps the element IDs apart when several instances of this chart
            // are rendered.
            graph = new JQChart()
            {
                ID = "graphPesoColetaMacroSetor" + graphID,
                Width = totalWidth,
                Type = ChartType.Column, 
                Title = new ChartTitleSettings()
                {
                    Text = "Média de Peso / Hora em Coleta por Macro Setor"
                },
                Series = listaSeries,
                YAxis = new List<ChartYAxisSettings>{
                    new ChartYAxisSettings
                    {    
                        Title = new ChartTitleSettings() { Text = "Toneladas / Hora em Coleta" },
                    }
                },
                XAxis = new List<ChartXAxisSettings>
                {
                    new ChartXAxisSettings 
                    {
                        // A single category, so all sector columns sit side by side in one group.
                        Categories = new List<string>(){"Macro Setores"}
                    }
                },
                ToolTip = new ChartToolTipSettings()
                {
                    Formatter = "function() {return this.series.name + ': <b>'+ Highcharts.numberFormat(this.y, 2) +' t/h</b>' ;}"
                },
                PlotOptions = new ChartPlotOptionsSettings()
                {
                    Column = new ChartColumnSettings()
                    {
                        DataLabels = new ChartDataLabelSettings()
                        {
                            Enabled = true,
                            Formatter = "function() {return '<b>' + Highcharts.numberFormat(this.y, 2) + ' t/h</b>';}"
                        }

                    }
                }
            };

            // The view model carries the chart together with a "Titulo" entry holding the chart
            // title.
            objViewModel = new BaseViewModel(graph);
            objViewModel.dados.Add("Titulo", "Média de Peso / Hora em Coleta por Macro Setor");
            return objViewModel;
        }

        /// <summary>
        /// Starts from records with a sector code and ANDs in a condition for each filter field
        /// that has a value; an unrecognised filter type adds nothing for that field.
        /// </summary>
        private IEspecificacao<SetoresRealizados> getEspecifications()
        {
            //filtro base
            IEspecificacao<SetoresRealizados> especificacaoGeral = EspecificacaoSetoresRealizados.CodigoSetorNotNull();

            // verificar se o filtro empresa foi passado, se sim adiciona na busca o filtro
            if (_filtro.CampoContemValor("empresas"))
            {
                string tipoEmpresa = _filtro.PegarTipoFiltro("empresas");
                string valorEmpresa = _filtro.PegarValorCampo("empresas");

                if (tipoEmpresa.Equals("lista"))
                {
                    // The company value is read as a JSON array of integers; an empty array adds
                    // no condition.
                    var lstEmpresas = JsonConvert.DeserializeObject<List<int>>(valorEmpresa);
                    if (lstEmpresas.Count > 0)
                        especificacaoGeral = especificacaoGeral.And(EspecificacaoSetoresRealizados.ListaEmpresas(lstEmpresas));
                }
            }

            //verificar se o filtro veiculo foi passado, se sim, adiciona a busca o filtro
            if (_filtro.CampoContemValor("identificador"))
            {
                string tipoIdentificador = _filtro.PegarTipoFiltro("identificador");
                string valorVeiculo = _filtro.PegarValorCampo("identificador");

                // Vehicle match modes: equal, not equal and contains apply to one value, while the
                // list modes take comma-separated input.
                if (tipoIdentificador.Equals("igual"))
                    especificacaoGeral = especificacaoGeral.And(EspecificacaoSetoresRealizados.IdentificadorIgual(valorVeiculo));
                else if (tipoIdentificador.Equals("diferente"))
                    especificacaoGeral = especificacaoGeral.And(EspecificacaoSetoresRealizados.IdentificadorDiferente(valorVeiculo));
                else if (tipoIdentificador.Equals("contem"))
                    especificacaoGeral = especificacaoGeral.And(EspecificacaoSetoresRealizados.ContemIdentificador(valorVeiculo));
                else if (tipoIdentificador.Equals("lista"))
                {
                    // "lista" matches the comma-separated values against vehicle identifiers.
                    List<string> listCodVeiculos = valorVeiculo.Split(',').ToList();
                    especificacaoGeral = especificacaoGeral.And(EspecificacaoSetoresRealizados.ListaIdentificadores(listCodVeiculos));
                }
                else if (tipoIdentificador.Equals("selecionar"))
                {
                    // "selecionar" matches the same kind of input against vehicle codes instead of
                    // identifiers.
                    List<string> listCodVeiculos = valorVeiculo.Split(',').ToList();
                    especificacaoGeral = especificacaoGeral.And(EspecificacaoSetoresRealizados.ListaCodigoVeiculos(listCodVeiculos));
                }
            }

            // verificar se o filtro macro_setor foi passado, se sim, adiciona a
            // busca o filtro
            if (_filtro.CampoContemValor("macro_setor"))
            {
                string tipoMacroSetor = _filtro.PegarTipoFiltro("macro_setor");
                string valorMacroSetor = _filtro.PegarValorCampo("macro_setor");

                if (tipoMacroSetor.Equals("igual"))
                    especificacaoGeral = especificacaoGeral.And(EspecificacaoSetoresRealizados.MacroSetorIgual(valorMacroSetor));
                else if (tipoMacroSetor.Equals("diferente"))
                    especificacaoGeral = especificacaoGeral.And(EspecificacaoSetoresRealizados.MacroSetorDiferente(valorMacroSetor));
                else if (tipoMacroSetor.Equals("contem"))
                    especificacaoGeral = especificacaoGeral.And(EspecificacaoSetoresRealizados.ContemMacroSetor(valorMacroSetor));
                else if (tipoMacroSetor.Equals("lista") || tipoMacroSetor.Equals("selecionar"))
                {
                    List<string> listMacroSetor = valorMacroSetor.Split(',').ToList();
                    especificacaoGeral = especificacaoGeral.And(EspecificacaoSetoresRealizados.ListaMacroSetores(listMacroSetor));
                }
            }

            // verificar se o filtro data foi passado, se sim adiciona a busca o
            // filtro
            if (_filtro.CampoContemValor("data"))
            {
                string tipodata = _filtro.PegarTipoFiltro("data");
                string valordata = _filtro.PegarValorCampo("data");

                // Dates go through Convert.ToDateTime, so the current culture decides how the
                // filter text is parsed.
                if (tipodata.Equals("igual"))
                    especificacaoGeral = especificacaoGeral.And(EspecificacaoSetoresRealizados.DataIgual(Convert.ToDateTime(valordata)));
                else if (tipodata.Equals("entre"))
                {
                    // "entre" takes its second bound from the field's second value.
                    var valordata2 = _filtro.PegarValor2Campo("data");
                    especificacaoGeral = especificacaoGeral.And(EspecificacaoSetoresRealizados.DataEntre(Convert.ToDateTime(valordata), Convert.ToDateTime(valordata2)));
                }
                else if (tipodata.Equals("hoje"))
                    especificacaoGeral = especificacaoGeral.And(EspecificacaoSetoresRealizados.DataHoje());
                else if (tipodata.Equals("ontem"))
                    especificacaoGeral = especificacaoGeral.And(EspecificacaoSetoresRealizados.DataOntem());
                else if (tipodata.Equals("semana"))
                    especificacaoGeral = especificacaoGeral.And(EspecificacaoSetoresRealizados.DataSemana());
                else if (tipodata.Equals("mes"))
                    especificacaoGeral = especificacaoGeral.And(EspecificacaoSetoresRealizados.DataMes());
                else if (tipodata.Equals("ano"))
                    especificacaoGeral = especificacaoGeral.And(EspecificacaoSetoresRealizados.DataAno());
                else if (tipodata.Equals("ultimos"))
                    especificacaoGeral = especificacaoGeral.And(EspecificacaoSetoresRealizados.DataUltimos(Convert.ToInt32(valordata)));
            }

            return especificacaoGeral;
        }

        /// <summary>
        /// Describes the vehicle, macro sector and date filters, each with a SQL query for its
        /// options where it has one; the company filter narrows those queries.
        /// </summary>
        public JsonResult GetFilter()
        {
            IFiltroJson filtroJson = new FiltroJson();

            string whereComplementar = string.Empty;
            if (_filtro.CampoContemValor("empresas"))
            {
                // Company values are read as strings and only the ones that parse as integers are
                // kept. For example, ["3","x","7"] yields " and CODIGOEMPRESA in (3,7)".
                var lstEmpresas = JsonConvert.DeserializeObject<List<string>>(_filtro.PegarValorCampo("empresas"));
                int codigoEmpresa;
                lstEmpresas = lstEmpresas.Where(x => int.TryParse(x, out codigoEmpresa)).ToList();
                if (lstEmpresas.Count > 0)
                    whereComplementar = " and CODIGOEMPRESA in (" + string.Join(",", lstEmpresas) + ")";
            }

            // The query returns each vehicle's code with an "IDENTIFICADOR - DESCRICAO" label,
            // limited to rows not flagged as deleted.
            filtroJson.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "identificador",
                NOMEAMIGAVEL = "Veículo",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, CONCAT(IDENTIFICADOR, ' - ', DESCRICAO) FROM veiculos WHERE APAGADO = 'F'" + whereComplementar
            });

            filtroJson.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "macro_setor",
                NOMEAMIGAVEL = "Macro Setor",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT MACRO_SETOR FROM setores WHERE APAGADO = 'F'" + whereComplementar,
            });

            // The date filter carries no query, since its options are the fixed date types handled
            // in getEspecifications.
            filtroJson.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "data",
                NOMEAMIGAVEL = "Data",
                TIPO = "data",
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
            // Takes 25 pixels off the width it is given, so 800 gives a chart 775 pixels wide.
            totalWidth = width - 25;
        }

        public void setGraphID(string id)
        {
            // Stored for the chart ID built in GetData, so it has to be set before that call.
            graphID = id;
        }
    }
}
