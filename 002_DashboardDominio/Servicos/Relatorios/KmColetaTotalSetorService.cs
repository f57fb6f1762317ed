/*
 * Builds a stacked-column chart giving, for each sector, the share of odometer distance driven
 * while collecting out of the total distance driven. GetData loads sector runs that match a
 * specification, which getEspecifications builds from the shared filter. It adds up each run's
 * odometer span as total km, then walks that run's repository rows ordered by vehicle and time,
 * adding the distance between a "col" row and the next valid row. GetFilter describes which
 * filters the screen may offer, narrowing their option queries to the selected companies.
 * setTotalWidth and setGraphID set the width and ID suffix GetData uses; if they are never called,
 * the width stays 0 and the ID has no suffix.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dashboard.Dominio.Interfaces;
using Dashboard.Contexto.Models;
using Trirand.Web.Mvc;
using Dashboard.Dominio.ViewModel;
using Newtonsoft.Json;
using Dashboard.Dominio.Specifications.Relatorios;
using System.Drawing.Imaging;
using ExcelLibrary.SpreadSheet;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class KmColetaTotalSetorService : Services
    {
        /// <summary>
        /// Source of sector runs; only the three-argument constructor assigns it, and GetData reads
        /// it.
        /// </summary>
        IRepository<SetoresRealizados> repositorio;
        /// <summary>
        /// Per-run detail rows, matched to a run through chave_estrangeira; also set only by the
        /// three-argument constructor.
        /// </summary>
        IRepository<TabelasRepositorio> tabelasRepositorio;
        /// <summary>
        /// Shared filter values read by both getEspecifications and GetFilter.
        /// </summary>
        IFiltro _filtro;
        private int totalWidth { get; set; }
        private string graphID { get; set; }
        public KmColetaTotalSetorService() { }

        /// <summary>
        /// Supplies only the filter, which is enough for GetFilter but leaves both repositories
        /// unset for GetData.
        /// </summary>
        public KmColetaTotalSetorService(IFiltro filtro)
        {
            _filtro = filtro;
        }

        public KmColetaTotalSetorService(IRepository<SetoresRealizados> repo, IRepository<TabelasRepositorio> repoTabelasRepositorio, IFiltro filtro)
        {
 	        repositorio = repo;
            tabelasRepositorio = repoTabelasRepositorio;
            _filtro = filtro;
        }

        public IViewModel GetData(bool export = false)
        {
            IBaseViewModel baseViewModel;
            // Materialises every matching run so they can be grouped by sector in memory.
            List<SetoresRealizados> setores = repositorio.Find(getEspecifications()).ToList();
            List<ChartSeriesSettings> series = new List<ChartSeriesSettings>();
            // Each distinct sector code yields at most one chart series.
            List<int> setoresCodigosDistinct = setores.Select(x => x.codigosetor.Value).Distinct().ToList();
            foreach(int setor in setoresCodigosDistinct)
            {
                string setorDescricao = string.Empty;
                long kmColeta = 0;
                long kmTotal = 0;
                foreach(SetoresRealizados setorRealizado in setores.Where(x => x.codigosetor.Equals(setor)))
                {
                    // The label comes from the first run of the sector that has its Setores
                    // loaded; if none has, the series name stays empty.
                    if(string.IsNullOrEmpty(setorDescricao) && setorRealizado.Setores != null)
                        setorDescricao = setorRealizado.Setores.descricao + " - " + setorRealizado.Setores.macro_setor;

                    // A run missing either odometer reading adds to neither total nor collection
                    // km, and its detail rows are not scanned.
                    if (!setorRealizado.hodometro.HasValue || !setorRealizado.hodometro_fim.HasValue)
                        continue;
                    // Example: hodometro 1000 and hodometro_fim 1250 add 250 km to the sector
                    // total.
                    kmTotal += setorRealizado.hodometro_fim.Value - setorRealizado.hodometro.Value;
                    // Open-segment state: whether a collection segment is in progress, its
                    // starting odometer and the vehicle that started it.
                    var stOpen = false;
                    long hodometro = 0;
                    int? veiculoColeta = null;
                    // Ordering by vehicle then time keeps each vehicle's rows together, so a
                    // segment normally closes on that vehicle's next reading.
                    foreach (TabelasRepositorio dados in tabelasRepositorio.List(x => x.chave_estrangeira.Equals(setorRealizado.chave_estrangeira)).OrderBy(x => x.codigoveiculo).ThenBy(x => x.datahora))
                    {
                        // Rows without an odometer reading neither open nor close a segment.
                        if (!dados.hodometro.HasValue)
                            continue;
                        // A "col" flag, compared after trimming and lowercasing, opens a segment
                        // or restarts an open one, so consecutive "col" rows only move the
                        // starting point forward.
                        if((dados.tipo_flag_valorvalido != null) && dados.tipo_flag_valorvalido.Trim().ToLower().Equals("col"))
                        {
                            stOpen = true;
                            hodometro = (long)dados.hodometro.Value;
                            veiculoColeta = dados.codigoveiculo;
                        }
                        else if(stOpen)
                        {
                            // Any other valid row closes the open segment; such rows are ignored
                            // while no segment is open.
                            stOpen = false;
                            // If the closing row belongs to another vehicle, because the ordering
                            // crossed a vehicle boundary, the segment is dropped. Example: "col"
                            // at 5000 followed by the same vehicle at 5040 adds 40 km.
                            if (veiculoColeta == dados.codigoveiculo)
                                kmColeta += (long)dados.hodometro.Value - hodometro;
                            hodometro = 0;
                        }
                    }
                }
                // Sectors with zero total km get no series, which also avoids dividing by zero.
                if(kmTotal == 0)
                    continue;

                // Each series has a single point holding the percentage. Example: 40 km collecting
                // over 250 km total gives 16.
                series.Add(new ChartSeriesSettings
                {
                    Name = setorDescricao,
                    Data = new List<ChartPoint> { new ChartPoint { Y = (Convert.ToDecimal(kmColeta) / Convert.ToDecimal(kmTotal)) * 100 } }
                });
                
            }
            // graphID is appended so several instances of this chart can have distinct IDs on one
            // page.
            var chart = new JQChart {
                ID = "graphKmColetaTotalSetor" + graphID,
                Width = totalWidth,
                Type = ChartType.StackedColumn,
                Title = new ChartTitleSettings { Text = "Km Coleta / Km Total por Setor" },
                Series = series,
                YAxis = new List<ChartYAxisSettings>
                {
                    new ChartYAxisSettings
                    {
                        Title = new ChartTitleSettings { Text = "Km Coleta / Km Total" }
                    }
                },
                XAxis = new List<ChartXAxisSettings>
                {
                    new ChartXAxisSettings
                    {
                        // A single empty category makes every sector series stack in one column.
                        Categories = new List<string>() { "" }
                    }
                },
                ToolTip = new ChartToolTipSettings
                {
                    Formatter = "function() {return this.series.name + ': <b>'+ Highcharts.numberFormat(this.y, 2) +'%</b>' ;}"
                }
            };

            baseViewModel = new BaseViewModel(chart);
            // The title is also passed in the view model's data dictionary under "Titulo".
            baseViewModel.dados.Add("Titulo", "Km Coleta / Km Total por Setor");
            return baseViewModel;
        }

        public IViewModel GetDataDetalhamento() 
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Starts from the CodigoSetorNotNull clause and ANDs one clause per filter field that has
        /// a value; the filter type string selects the clause, and an unrecognised type adds
        /// nothing.
        /// </summary>
        private Dominio.Interfaces.IEspecificacao<SetoresRealizados> getEspecifications()
        {
            Dominio.Interfaces.IEspecificacao<SetoresRealizados> specification = EspecificacaoSetoresRealizados.CodigoSetorNotNull();

            #region Empresa
            if (_filtro.CampoContemValor("empresas"))
            {
                var tipo = _filtro.PegarTipoFiltro("empresas");
                var valor = _filtro.PegarValorCampo("empresas");
                if (tipo.Equals("lista"))
                {
                    // The company value is read as a JSON array of integers; an empty array adds
                    // no clause.
                    var l = JsonConvert.DeserializeObject<List<int>>(valor);
                    if (l.Count > 0)
                        specification = specification.And(EspecificacaoSetoresRealizados.ListaEmpresas(l));
                }
            }
            #endregion

            #region Identificador
            if (_filtro.CampoContemValor("identificador"))
            {
                var tipo = _filtro.PegarTipoFiltro("identificador");
                var valor = _filtro.PegarValorCampo("identificador");
                if (tipo.Equals("igual"))
                    specification = specification.And(EspecificacaoSetoresRealizados.IdentificadorIgual(valor));
                else if (tipo.Equals("diferente"))
                    specification = specification.And(EspecificacaoSetoresRealizados.IdentificadorDiferente(valor));
                else if (tipo.Equals("contem"))
                    specification = specification.And(EspecificacaoSetoresRealizados.ContemIdentificador(valor));
                else if (tipo.Equals("lista"))
                {
                    // Comma-separated values are passed on without trimming, so spaces after
                    // commas stay part of each item.
                    var l = valor.Split(',').ToList();
                    specification = specification.And(EspecificacaoSetoresRealizados.ListaIdentificadores(l));
                }
                else if (tipo.Equals("selecionar"))
                {
                    // "selecionar" passes the selected codes to ListaCodigoVeiculos as strings.
                    var l = valor.Split(',').ToList();
                    specification = specification.And(EspecificacaoSetoresRealizados.ListaCodigoVeiculos(l));
                }
            }
            #endregion

            #region Operacao
            if (_filtro.CampoContemValor("operacao"))
            {
                // The operation filter ignores its type and is always treated as a comma-separated
                // list.
                var valor = _filtro.PegarValorCampo("operacao");
                var l = valor.Split(',').ToList();
                specification = specification.And(EspecificacaoSetoresRealizados.ListaOperacoes(l));
            }
            #endregion


            #region Setor
            if (_filtro.CampoContemValor("setor"))
            {
                var tipo = _filtro.PegarTipoFiltro("setor");
                var valor = _filtro.PegarValorCampo("setor");
                if (tipo.Equals("igual"))
                    specification = specification.And(EspecificacaoSetoresRealizados.SetorIgual(valor));
                else if (tipo.Equals("diferente"))
                    specification = specification.And(EspecificacaoSetoresRealizados.SetorDiferente(valor));
                else if (tipo.Equals("contem"))
                    specification = specification.And(EspecificacaoSetoresRealizados.ContemSetor(valor));
                else if (tipo.Equals("lista"))
                {
                    var l = valor.Split(',').ToList();
                    specification = specification.And(EspecificacaoSetoresRealizados.ListaSetores(l));
                }
                else if (tipo.Equals("selecionar"))
                {
                    var l = valor.Split(',').ToList();
                    specification = specification.And(EspecificacaoSetoresRealizados.ListaCodigoSetores(l));
                }
            }
            #endregion

            #region Data
            if (_filtro.CampoContemValor("data"))
            {
                var tipo = _filtro.PegarTipoFiltro("data");
                // Convert.ToDateTime parses with the current culture, and an unparseable value
                // throws.
                var valor1 = _filtro.PegarValorCampo("data");
                if (tipo.Equals("igual"))
                    specification = specification.And(EspecificacaoSetoresRealizados.DataIgual(Convert.ToDateTime(valor1)));
                else if (tipo.Equals("entre"))
                {
                    // A second value is read only for "entre", as the end of the range.
                    var valor2 = _filtro.PegarValor2Campo("data");
                    specification = specification.And(EspecificacaoSetoresRealizados.DataEntre(Convert.ToDateTime(valor1), Convert.ToDateTime(valor2)));
                }
                else if (tipo.Equals("hoje"))
                    specification = specification.And(EspecificacaoSetoresRealizados.DataHoje());
                else if (tipo.Equals("ontem"))
                    specification = specification.And(EspecificacaoSetoresRealizados.DataOntem());
                else if (tipo.Equals("semana"))
                    specification = specification.And(EspecificacaoSetoresRealizados.DataSemana());
                else if (tipo.Equals("mes"))
                    specification = specification.And(EspecificacaoSetoresRealizados.DataMes());
                else if (tipo.Equals("ano"))
                    specification = specification.And(EspecificacaoSetoresRealizados.DataAno());
                else if (tipo.Equals("ultimos"))
                    specification = specification.And(EspecificacaoSetoresRealizados.DataUltimos(Convert.ToInt32(valor1)));
            }
            #endregion

            return specification;
        }

        public System.Web.Mvc.JsonResult GetFilter()
        {
            IFiltroJson filtroJson = new FiltroJson();

            string whereEmpresa = string.Empty;
            if (_filtro.CampoContemValor("empresas"))
            {
                // Company values are read as strings, and only those that parse as integers are
                // kept. Example: ["3","x","7"] yields " and CODIGOEMPRESA in (3,7)".
                var empresas = JsonConvert.DeserializeObject<List<string>>(_filtro.PegarValorCampo("empresas"));
                int codigoEmpresa;
                var codigosEmpresas = empresas.Where(e => int.TryParse(e, out codigoEmpresa)).ToList();
                if (codigosEmpresas.Count > 0)
                    whereEmpresa = " and CODIGOEMPRESA in (" + string.Join(",", codigosEmpresas) + ")";
            }

            // The same company clause is appended to the vehicle, sector and operation option
            // queries; the date filter has no query.
            filtroJson.AddFiltro(new FiltroDisponivel { CAMPO = "identificador", NOMEAMIGAVEL = "Veículo", TIPO = "texto", FILTRAR = "SELECT DISTINCT CODIGO, CONCAT(IDENTIFICADOR, ' - ', DESCRICAO) FROM veiculos WHERE APAGADO = 'F'" + whereEmpresa });
            filtroJson.AddFiltro(new FiltroDisponivel { CAMPO = "setor", NOMEAMIGAVEL = "Setor", TIPO = "texto", FILTRAR = "SELECT DISTINCT CODIGO, CONCAT(DESCRICAO, ' - ', MACRO_SETOR) FROM setores WHERE APAGADO = 'F'" + whereEmpresa });
            filtroJson.AddFiltro(new FiltroDisponivel { CAMPO = "data", NOMEAMIGAVEL = "Data", TIPO = "data" });
            // The operation filter is built through the constructor that also sets its type to
            // "selecionar".
            filtroJson.AddFiltro(new FiltroDisponivel("operacao", "Operação", "texto", "SELECT DISTINCT DESCRICAO FROM operacoes WHERE APAGADO = 'F'" + whereEmpresa, "selecionar"));

            return filtroJson.GetJson();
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
            // 25 pixels are taken off the given width; for example, 800 becomes 775.
            totalWidth = width - 25;
        }

        public void setGraphID(string id)
        {
            // Stored as the suffix GetData appends to the chart ID.
            graphID = id;
        }
    }
}
