/*
 * Builds a report of vehicle stops. Filter values from IFiltro become a specification for the stop
 * repository. GetData then filters the stops by stop duration and groups them into one grid page
 * per vehicle, which GenerateExcel and GeneratePDF render in export mode. GetParams, LoadVeiculos
 * and GetFilter supply the option lists and filter definitions, running raw SQL through the
 * DbContext. getAddress fills in one stop's address on demand, through the Geocode component while
 * the day's request counter is below 2500 and through a TCP socket server otherwise; each
 * constructor sets a different subset of fields, so which methods can run depends on the one used.
 */
#region

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Web;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Components.Grid.Options;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Specifications.Relatorios;
using Dashboard.Dominio.ViewModel;
using Infraestrutura;
using System.Web.Mvc;
using Trirand.Web.Mvc;
using MySql.Data.MySqlClient;
using FirebirdSql.Data.FirebirdClient;
using System.Web.Configuration;
using Dashboard.Contexto.Models;
using Newtonsoft.Json;

#endregion

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class PontosDeParadaService : Interfaces.Services
    {
        /// <summary>
        /// Stop repository: GetData queries it with the built specification, and getAddress loads
        /// and saves one stop through it.
        /// </summary>
        private IRepository<Contexto.Models.PontosParada> repositorio;
        /// <summary>
        /// Per-day counter of geocode requests, set only by the constructor taking two
        /// repositories, so getAddress needs that constructor.
        /// </summary>
        private IRepository<RequisicoesGeocodeDiarias> requisicoesGeocodeDiarias;
        private IFiltro _filtro;
        /// <summary>
        /// Used by Opcoes for raw SQL; only the three-argument constructor sets it, so GetParams
        /// and LoadVeiculos need that constructor.
        /// </summary>
        private System.Data.Entity.DbContext context;

        public PontosDeParadaService()
        {
        }

        public PontosDeParadaService(IFiltro filtro)
        {
            _filtro = filtro;
        }

        public PontosDeParadaService(IRepository<Contexto.Models.PontosParada> repo, IFiltro filtro)
        {
            repositorio = repo;
            _filtro = filtro;
        }

        public PontosDeParadaService(IRepository<Contexto.Models.PontosParada> repo, IRepository<RequisicoesGeocodeDiarias> requisicoesGeocodeDiarias)
        {
            repositorio = repo;
            this.requisicoesGeocodeDiarias = requisicoesGeocodeDiarias;
        }

        public PontosDeParadaService(IRepository<Contexto.Models.PontosParada> repo, IFiltro filtro, System.Data.Entity.DbContext context)
        {
            repositorio = repo;
            _filtro = filtro;
            this.context = context;
        }

        public IBaseViewModel GetParams()
        {
            IBaseViewModel retorno = new BaseViewModel();
            var where = " WHERE 1 = 1";
            if (_filtro.CampoContemValor("empresas"))
            {
                // Keeps only entries that parse as integers before they go into the IN list;
                // ["1","x","3"] gives " AND CODIGOEMPRESA IN (1,3)". With none left, no company
                // clause is added.
                var codigosEmpresas = JsonConvert.DeserializeObject<List<string>>(_filtro.PegarValorCampo("empresas")).Where(e => { int codigoEmpresa; return int.TryParse(e, out codigoEmpresa); }).ToList();
                if (codigosEmpresas.Count > 0)
                    where += " AND CODIGOEMPRESA IN (" + String.Join(",", codigosEmpresas) + ")";
            }

            // Operations and references share the same company clause; the vehicle list is empty
            // here, and LoadVeiculos returns vehicle options under the same key.
            retorno.dados.Add("Operacoes", Opcoes("SELECT CODIGO, DESCRICAO FROM operacoes" + where + " ORDER BY DESCRICAO"));
            retorno.dados.Add("referencias", Opcoes("SELECT CODIGO, DESCRICAO FROM referencias" + where + " ORDER BY DESCRICAO"));
            retorno.dados.Add("veiculos", new List<SelectListItem>());
            return retorno;
        }

        public object LoadVeiculos(string tipo_veiculo, string operacoes)
        {
            var where = " WHERE v.APAGADO = 'F'";
            if (tipo_veiculo.ToLower().Equals("todos"))
                where = " WHERE 1 = 1";
            else if (tipo_veiculo.ToLower().Equals("apagados"))
                where = " WHERE v.APAGADO = 'T'";

            // An empty operations list adds " AND 1 = 2", so no vehicles come back; otherwise
            // vehicles linked to any listed operation are returned, and DISTINCT removes repeats
            // from vehicles joined to several operations.
            var operacoesCod = JsonConvert.DeserializeObject<List<int>>(operacoes);
            where += operacoesCod.Count > 0 ? " AND vo.CODIGOOPERACOES IN (" + String.Join(",", operacoesCod) + ")" : " AND 1 = 2";

            return new Dictionary<string, List<SelectListItem>> { { "veiculos", Opcoes("SELECT DISTINCT v.CODIGO, CONCAT(v.IDENTIFICADOR, ' - ', v.DESCRICAO) DESCRICAO" +
                " FROM veiculos v LEFT JOIN veiculos_operacoes vo ON vo.CODIGOVEICULO = v.CODIGO" + where + " ORDER BY DESCRICAO") } };
        }

        private List<SelectListItem> Opcoes(string sql)
        {
            // Each row maps to TabelaSelectGenerico and then to a dropdown item with descricao as
            // text and codigo as value, so callers select CODIGO and DESCRICAO columns.
            return context.Database.SqlQuery<TabelaSelectGenerico>(sql).ToList().Select(x => new SelectListItem { Text = x.descricao, Value = x.codigo }).ToList();
        }

        /// <summary>
        /// With export true, the map column and the address link are left out, and the header and
        /// total row are sized to match.
        /// </summary>
        public Interfaces.IViewModel GetData(bool export = false)
        {
			IBaseViewModel pagina;
			List<IBaseViewModel> paginas = new List<IBaseViewModel>();


			// Only the "igual" and "entre" arrival values are checked as dates. If a check fails,
			// no query runs and the result carries the title but no pages, instead of reaching
			// Convert.ToDateTime in getEspecifications.
			var valido = true;
			if (_filtro.CampoContemValor("chegada"))
			{
				var tipoChegada = _filtro.PegarTipoFiltro("chegada");
				var valorChegada = _filtro.PegarValorCampo("chegada");
				DateTime valorTest;
				if (tipoChegada.Equals("igual"))
				{
					if (!DateTime.TryParse(valorChegada, out valorTest))
					{
						valido = false;
					}
				}
				if (tipoChegada.Equals("entre"))
				{
					var valorChegada1 = _filtro.PegarValor2Campo("chegada");
					if (!DateTime.TryParse(valorChegada, out valorTest) || !DateTime.TryParse(valorChegada1, out valorTest))
					{
						valido = false;
					}
				}
			}

			if (valido)
			{
				// The specification runs in the repository; everything after this works on the
				// list in memory.
				var pontos_parada = repositorio.Find(getEspecifications()).ToList();


				if (_filtro.CampoContemValor("parada_minima"))
				{
					var tipoPeriodoParada = _filtro.PegarTipoFiltro("parada_minima");
					// The value is read as "hh:mm:ss" and turned into whole seconds, so "00:10:30"
					// gives 630. Every operator drops stops that have no departure time.
					var paradaMinima = _filtro.PegarValorCampo("parada_minima").Split(':');
					var paradaMinimaTimeSpan = new TimeSpan(Convert.ToInt32(paradaMinima[0]), Convert.ToInt32(paradaMinima[1]), Convert.ToInt32(paradaMinima[2]));
					var parada_minima = (int)paradaMinimaTimeSpan.TotalSeconds;

					// Durations are truncated to whole seconds before comparing, so a stop of
					// 630.8 seconds counts as equal to 630.
					if (tipoPeriodoParada.Equals("igual"))
					{
						pontos_parada = pontos_parada.Where(x => x.saida != null && ((int)(x.saida.Value - x.chegada).TotalSeconds) == parada_minima).ToList();
					}
					if (tipoPeriodoParada.Equals("diferente"))
					{
						pontos_parada = pontos_parada.Where(x => x.saida != null && ((int)(x.saida.Value - x.chegada).TotalSeconds) != parada_minima).ToList();
					}
					if (tipoPeriodoParada.Equals("maior"))
					{
						pontos_parada = pontos_parada.Where(x => x.saida != null && ((int)(x.saida.Value - x.chegada).TotalSeconds) > parada_minima).ToList();
					}
					if (tipoPeriodoParada.Equals("menor"))
					{
						pontos_parada = pontos_parada.Where(x => x.saida != null && ((int)(x.saida.Value - x.chegada).TotalSeconds) < parada_minima).ToList();
					}
					else if (tipoPeriodoParada.Equals("entre"))
					{
						// For "entre", a second hh:mm:ss value is the upper bound and both bounds
						// are exclusive: 00:10:00 to 00:20:00 keeps stops strictly between 600 and
						// 1200 seconds.
						var paradaMinimaEntre = _filtro.PegarValor2Campo("parada_minima").Split(':');
						var paradaMinimaTimeSpanEntre = new TimeSpan(Convert.ToInt32(paradaMinimaEntre[0]), Convert.ToInt32(paradaMinimaEntre[1]), Convert.ToInt32(paradaMinimaEntre[2]));
						var paradaMinimaEntreSeg = (int)paradaMinimaTimeSpanEntre.TotalSeconds;
						pontos_parada = pontos_parada.Where(x => x.saida != null && (x.saida.Value - x.chegada).TotalSeconds > parada_minima && (x.saida.Value - x.chegada).TotalSeconds < paradaMinimaEntreSeg).ToList();
					}
				}



				// One page per distinct vehicle, in the order each vehicle first appears in the
				// filtered list.
				List<int> lista_veiculos = pontos_parada.Select(p => p.codigo_veiculo).Distinct().ToList();


				//Para cada resltado gera os dados
				foreach (var codVeiculo in lista_veiculos)
				{
					var grid = new Grid.Grid();
					grid.CssClass = "tablePersonalBorda";
					grid.addAttributes("width", "100%");

					// The vehicle's first stop supplies the identifier, description and plate used
					// in the grid name and page title.
					var aux = pontos_parada.First(p => p.codigo_veiculo.Equals(codVeiculo));

					grid.gridName = "Veículo: " + (aux.Veiculos != null ? aux.Veiculos.identificador : string.Empty) + " - " + aux.descricao_veiculo
						+ " Placa: " + aux.placa;

					// A vehicle whose first stop has no loaded Veiculos record gets no page, even
					// though its grid object was created.
					if (aux.Veiculos != null)
					{

						// The location header spans two columns on screen, covering the address
						// cell and the map cell of each row.
						var header = new GridRow(new List<Dashboard.Dominio.Components.Grid.Interfaces.ICell> {
						new GridTd { InnerHtml = "Início", Align = "center"},
						new GridTd { InnerHtml = "Fim", Align = "center"},
						new GridTd { InnerHtml = "Permanência", Align = "center"},
						new GridTd { InnerHtml = "Parada", Align = "center"},
						new GridTd { InnerHtml = "Localização", Align = "center", ColSpan = export ? 1 : 2}
					});
						header.CssClass = "trPersonalCinza trPersonalBorda1";
						grid.addRow(header);

						var cssTr = "";
					    // Only stops with a departure add to the total; open stops contribute
					    // nothing.
					    var totalTempo = new TimeSpan();

					    foreach (var ponto in pontos_parada.Where(p => p.codigo_veiculo.Equals(codVeiculo)).OrderBy(p => p.chegada).ToList())
					    {
					        var chegada = ponto.chegada;
					        var saida = ponto.saida;
					        var tempoChegada = string.Empty;
					        if (saida != null)
					        {
					            // TimeSpan.ToString gives "hh:mm:ss", or "d.hh:mm:ss" once a stop
					            // lasts more than a day.
					            var tempoParado = Convert.ToDateTime(saida) - chegada;
					            tempoChegada = tempoParado.ToString();
					            totalTempo = totalTempo + tempoParado;
					        }

					        var referencia = string.Empty;
					        // The stop's own reference wins. Otherwise the nearest reference is
					        // shown with its distance formatted by "N" under the current culture.
					        // With neither, the stop is labelled "Parada desconhecida".
					        if (ponto.Referencia != null)
					        {
					            referencia += ponto.Referencia.descricao;
					        }
					        else if (ponto.ReferenciaProxima != null)
					        {
					            referencia += ponto.ReferenciaProxima.descricao;
					            referencia += " (" + Convert.ToDecimal(ponto.distancia_cliente_referencia_perto).ToString("N") + "m)";
					        }

					        if (string.IsNullOrEmpty(referencia))
					        {
					            referencia = "Parada desconhecida";
					        }

					        // Joins whichever parts exist: street "Rua A", number 10 and city
					        // "Campinas" with uf "SP" give "Rua A, 10, Campinas - SP". A null or
					        // zero number is left out.
					        var Address = string.Empty;
					        if (!string.IsNullOrEmpty(ponto.endereco))
					        {
					            Address = ponto.endereco;
					        }
					        if (ponto.numero != null && ponto.numero > 0)
					        {
					            Address += ", " + ponto.numero;
					        }
					        if (!string.IsNullOrEmpty(ponto.bairro))
					        {
					            Address += ", " + ponto.bairro;
					        }
					        if (!string.IsNullOrEmpty(ponto.cidade))
					        {
					            Address += ", " + ponto.cidade;
					        }
					        if (!string.IsNullOrEmpty(ponto.uf))
					        {
					            Address += " - " + ponto.uf;
					        }

					        var row = new GridRow()
					        {
					            CssClass = cssTr + " trPersonalBorda1"
					        };
					        row.AddCell(new GridTd() { InnerHtml = chegada.ToString(), Align = "center"});
					        row.AddCell(new GridTd() { InnerHtml = saida.HasValue ? saida.ToString() : string.Empty, Align = "center" });
					        row.AddCell(new GridTd() { InnerHtml = tempoChegada, Align = "center" });
					        row.AddCell(new GridTd() { InnerHtml = referencia });
					        var gridEvent = new GridEvents();
					        var tableCss = "";

					        bool useHtml = false;

					        // Verifica se tem endereco na consulta, se nao deve buscar
					        if (string.IsNullOrEmpty(Address) && !export)
					        {
					            Address = @"<a href='#'>Endereço</a>";
					            gridEvent.click = "getLatLong();";
					            gridEvent.ID = ponto.codigo.ToString();
					            gridEvent.jsFunctionData = new Dictionary<string, string> {{"latitude", ponto.latitude.ToString()},
					                {"longitude", ponto.longitude.ToString()}};
					            gridEvent.useCss = false;
					            useHtml = true;
					        }

					        row.AddCell(new GridTd() { InnerHtml = Address, gridEvents = gridEvent, CssClass = tableCss, Align = "center", useHtml = useHtml});


					        if (!export)
					        {
						        var cellMapa = new GridEvents();
						        cellMapa.click = "getLatLong();";
                                cellMapa.ID = ponto.codigo.ToString();
                                cellMapa.useCss = false;
						        // Coordinates are divided by 1,000,000 and printed with five
						        // decimals using en-US separators, so -23550520 becomes
						        // "-23.55052" whatever the server culture. The extra "mapa" entry
						        // sets this cell's event data apart from the address link's.
						        var nfi = new CultureInfo("en-US", false).NumberFormat;
						        var Latitude = (decimal)ponto.latitude / 1000000;
						        var lat = Latitude.ToString("N5", nfi);
						        var Longitude = (decimal)ponto.longitude / 1000000;
						        var lon = Longitude.ToString("N5", nfi);
						        cellMapa.jsFunctionData = new Dictionary<string, string>
						        { {"latitude", lat },
							        {"longitude", lon },
                                    {"mapa", "true" }
						        };

						        row.AddCell(new GridTd() { InnerHtml = "<a href='#'>Mapa</a>", gridEvents = cellMapa, Align = "center", useHtml = true });
					        }


							grid.addRow(row);
							// Alternates between no class and trPersonalCinza after each row,
							// which stripes the grid.
							cssTr = string.IsNullOrEmpty(cssTr) ? "trPersonalCinza" : string.Empty;

						}

						// Counts all of the vehicle's stops, including those without a departure.
						var countParada = pontos_parada.Count(p => p.codigo_veiculo.Equals(codVeiculo));

						// The total cell spans the whole row: 5 columns in export and 6 on screen.
						// The days separator is replaced, so 1.02:30:00 reads "1 dias 02:30:00".
						grid.addRow(new GridRow(new List<Components.Grid.Interfaces.ICell>()
						{
							new GridTd() { InnerHtml = "Numero de Paradas: " + countParada + " Tempo parado: " + totalTempo.ToString().Replace(".", " dias "),
								ColSpan = export ? 5 : 6 , CssClass = "rowTotal"}
						})
						{ CssClass = "trPersonalBorda1" });

                        pagina = new BaseViewModel(grid);
						pagina.Title = "Veículo: " + aux.Veiculos.identificador + " - " + aux.descricao_veiculo
													+ " Placa: " + aux.placa;
						paginas.Add(pagina);
					}
				}
			}



			// Returned even when no page was built, always carrying the report title.
			var retorno = new PagesBaseViewModel(paginas)
			{
				dados = { { "Titulo", "Relatório de Pontos de Parada" } }
			};

			return retorno;
        }

        public string GenerateExcel()
        {
			// Passes the export-mode report, the current filter and the definitions from GetFilter
			// to the Excel component, then returns the URL path of the generated file.
			Excel excel = new Excel((IBaseViewModel)GetData(true), "PontosDeParada", "", true, _filtro, GetFilter(), false);
            excel.GenerateExcel();

            return excel.GetUrlPath();
        }


        
        public string GeneratePDF()
        {
	        IBaseViewModel page = (IBaseViewModel)GetData(true);
	        List<IHtmlString> grids = new List<IHtmlString>();
	        foreach (IBaseViewModel temp in page.getPages())
	        {
		        // Each vehicle page becomes an h1 with its title followed by its grid HTML, in
		        // page order.
		        IHtmlString aux = new HtmlString("<h1>" + temp.Title + "</h1>" + temp.getGridHtml());
		        grids.Add(aux);
				
	        }

			var pdf = new PDF(grids);

            pdf.setFileName("Pontos de parada por veículo");
            pdf.setHeader("Pontos de Parada por Veículo");
            pdf.setOrientation("landscape");
            // These rules style the CSS classes that GetData assigns to tables, rows and the total
            // cell.
            pdf.AddCss
                (@"td {
                            padding-right: 5px;
                            padding-left: 5px;
                        }

                        .GridTable{
                            font-family:arial;
                            font-size:11px;
                            border-bottom: 1px solid black;
                        }
                        
                        .TdTitle2{
                            font-size: 17px;
                            border-bottom: 1px solid black;
                            height:40px;
                            text-align:center;
                            font-weight: bold;
                        }

                        .trPersonalCinza {
                            background-color: #D8D8D8;
                        }

                        .tablePersonalBorda {
                            border-collapse: collapse;
                        }
                        
                        .rowTotal{
                            border-top: 1px solid black;
                            font-weight: bold;
                            font-size: 13px;
                        }

                        h1 {
                            margin-bottom: 10px;
                        }

                        .tablePersonalBorda tr {
                            height:25px;
                        }");
            // Runs after the file name, header, orientation and CSS are set; the returned URL path
            // points to the generated PDF.
            pdf.GeneratePdf();

            return pdf.GetUrlPath();
        }

		/// <summary>
		/// Defines four filters. Reference and vehicle pick lists are filled by SQL, the arrival
		/// date/time filter is preset to "hoje", and the stop-duration filter of type "tempo" holds
		/// the hh:mm:ss value that GetData parses.
		/// </summary>
		public JsonResult GetFilter()
		{

			var filtroJson = new FiltroJson();
			var empresas = string.Empty;
			if (_filtro.CampoContemValor("empresas"))
			{
				var empresaStr = _filtro.PegarValorCampo("empresas");
				var empresasJson = JsonConvert.DeserializeObject<List<string>>(empresaStr);
				// Same integer check as GetParams; the resulting clause, such as " and
				// CODIGOEMPRESA in (1,3)", is appended to both pick-list queries.
				var codigosEmpresas = empresasJson.Where(e => { int codigoEmpresa; return int.TryParse(e, out codigoEmpresa); }).ToList();
				if (codigosEmpresas.Count > 0)
				{
					empresas = " and CODIGOEMPRESA in (" + String.Join(",", codigosEmpresas) + ")";
				}
			}

			// Display names containing accents are HTML-encoded before being sent.
			filtroJson.AddFiltro(new Dictionary<string, object>
				{
					{"CAMPO", "referencia"},
					{"NOMEAMIGAVEL", HttpUtility.HtmlEncode("Cliente/Referência")},
					{"TIPO", "numero"},
					{"FILTRAR", "SELECT DISTINCT CODIGO, DESCRICAO FROM referencias WHERE 1" + empresas},
					{"OPERADORES", "selecionar"}
				});
			filtroJson.AddFiltro(new Dictionary<string, object>
				{
					{"CAMPO", "veiculo"},
					{"NOMEAMIGAVEL", HttpUtility.HtmlEncode("Veículo")},
					{"TIPO", "numero"},
					{"FILTRAR", "SELECT DISTINCT CODIGO, CONCAT(IDENTIFICADOR, ' - ', DESCRICAO) FROM veiculos WHERE APAGADO = 'F'" + empresas},
					{"OPERADORES", "selecionar"}
				});
			filtroJson.AddFiltro(new Dictionary<string, object>
				{
					{"CAMPO", "chegada"},
					{"NOMEAMIGAVEL", "Data"},
					{"TIPO", "datahora"},
					{"0", new FiltroSelecionado
									{
										BLOQUEADO = "2",
										OPERADOR = "hoje"
									}
					}
				});
			filtroJson.AddFiltro(new Dictionary<string, object>
				{
					{"CAMPO", "parada_minima"},
					{"NOMEAMIGAVEL", HttpUtility.HtmlEncode("Parada mínima")},
					{"TIPO", "tempo"}
				});

			return filtroJson.GetJson();
		}


		private IEspecificacao<PontosParada> getEspecifications()
		{
			// Starts from stops that have a vehicle code and ANDs on one specification per filled
			// filter; empty filters add nothing.
			IEspecificacao<PontosParada> specs = EspecificacaoPontosDeParada.CodigoVeiculoNotNull();

			if (_filtro.CampoContemValor("empresas"))
			{
				var tipoEmpresa = _filtro.PegarTipoFiltro("empresas");
				var empresas = _filtro.PegarValorCampo("empresas");
				if (tipoEmpresa.Equals("lista"))
				{
					// Here companies are read as a JSON list of integers, and only with the
					// "lista" operator; an empty list adds no restriction.
					var strEmpresas = JsonConvert.DeserializeObject<List<int>>(empresas);
					if (strEmpresas.Count > 0)
						specs = specs.And(EspecificacaoPontosDeParada.ListaEmpresas(strEmpresas));
				}
			}
			if (_filtro.CampoContemValor("veiculo"))
			{
				var tipoVeiculo = _filtro.PegarTipoFiltro("veiculo");
				var veiculo = _filtro.PegarValorCampo("veiculo");
				if (tipoVeiculo.Equals("selecionar"))
				{
					// Vehicle codes arrive comma-separated and are converted to integers, while
					// the reference codes below are passed on as strings.
					var veiculoArray = veiculo.Split(',').Select(v => Convert.ToInt32(v)).ToList();
					specs = specs.And(EspecificacaoPontosDeParada.ListaCodigoVeiculos(veiculoArray));
				}
			}

            if (_filtro.CampoContemValor("referencia"))
            {
                var tipoReferencia = _filtro.PegarTipoFiltro("referencia");
                var referencia = _filtro.PegarValorCampo("referencia");
                if (tipoReferencia.Equals("selecionar"))
                {
                    var referenciaArray = referencia.Split(',').ToList();
                    specs = specs.And(EspecificacaoPontosDeParada.CodigosClientesReferencias(referenciaArray));
                }
            }

            if (_filtro.CampoContemValor("chegada"))
			{
				var tipoChegada = _filtro.PegarTipoFiltro("chegada");
				var chegada = _filtro.PegarValorCampo("chegada");
				// "igual" and "entre" convert the dates checked in GetData. The relative operators
				// need no value, and "ultimos" converts the value to an integer count. Any other
				// operator adds nothing.
				if (tipoChegada.Equals("igual"))
				{
					specs = specs.And(EspecificacaoPontosDeParada.ChegadaIgual(Convert.ToDateTime(chegada)));
				}
				else if (tipoChegada.Equals("entre"))
				{
					var chegada2 = _filtro.PegarValor2Campo("chegada");
					specs = specs.And(EspecificacaoPontosDeParada.ChegadaEntre(Convert.ToDateTime(chegada), Convert.ToDateTime(chegada2)));
				}
				else if (tipoChegada.Equals("hoje"))
				{
					specs = specs.And(EspecificacaoPontosDeParada.ChegadaHoje());
				}
				else if (tipoChegada.Equals("ontem"))
				{
					specs = specs.And(EspecificacaoPontosDeParada.ChegadaOntem());
				}
				else if (tipoChegada.Equals("semana"))
				{
					specs = specs.And(EspecificacaoPontosDeParada.ChegadaSemana());
				}
				else if (tipoChegada.Equals("mes"))
				{
					specs = specs.And(EspecificacaoPontosDeParada.ChegadaMes());
				}
				else if (tipoChegada.Equals("ano"))
				{
					specs = specs.And(EspecificacaoPontosDeParada.ChegadaAno());
				}
				else if (tipoChegada.Equals("ultimos"))
				{
					specs = specs.And(EspecificacaoPontosDeParada.DataUltimos(Convert.ToInt32(chegada)));
				}
			}

			return specs;
		}

		/// <summary>
		/// These members do nothing here, and GetDataDetalhamento returns null.
		/// </summary>
		public void setTotalWidth(int width)
        {
        }

        public Interfaces.IViewModel GetDataDetalhamento()
        {
            return null;
        }

        public void setGraphID(string id)
        {
        }

        public string getAddress(int id, int latitude, int longitude)
        {
            var retorno = string.Empty;
	        bool emcallback = false;
			// Loads the stop by code; if it does not exist, an empty string is returned before any
			// lookup or counting.
			var codigo = repositorio.Find(EspecificacaoPontosDeParada.CodigoIgual(id)).FirstOrDefault();

	        if (codigo == null)
	        {
		        return retorno;
	        }

	        // Today's counter row; when none exists, a new one with count 0 is created and
	        // inserted at the end.
	        var quantidade = requisicoesGeocodeDiarias.Find(EspecificacaoRequisicoesGeocodeDiarias.RqueisicaoPorData(DateTime.Now.Date)).FirstOrDefault();

	        if (quantidade == null)
	        {
		        quantidade = new RequisicoesGeocodeDiarias();
		        quantidade.quantidade = 0;
		        quantidade.dia = DateTime.Now.Date;
	        }


            var regex = new Regex("[^0123456789]");

            // The Geocode component is tried only while today's count is below 2500. At or above
            // that count, on a status other than "OK", or on any exception, the socket lookup
            // below is used instead.
            if (quantidade.quantidade < 2500)
	        {
		        try
		        {
					var geocode = new Dashboard.Dominio.Components.Geocode(latitude, longitude);
			        var address = geocode.getAddressResponse();

			        if (address.status.Equals("OK"))
			        {

				        // Only the first result's components are read, and each matching type
				        // fills one field of the stop.
				        foreach(var addr in address.results[0].address_components)
				        {
					        if (addr.types.Contains("street_number"))
					        {
						        // A ranged number keeps its first part and non-digits are
						        // stripped, so "100-120" gives 100 and "12A" gives 12; if nothing
						        // parses, numero is left unchanged.
						        if (addr.short_name.Contains("-"))
						        {
							        addr.short_name = addr.short_name.Split('-').First();
						        }
						        int number;
						        if (Int32.TryParse(regex.Replace(addr.short_name, ""), out number ))
						        {
							        codigo.numero = number;
						        } 
					        }
					        else if (addr.types.Contains("route"))
					        {
								codigo.endereco = addr.short_name;
					        }
					        else if (addr.types.Contains("neighborhood") || addr.types.Contains("sublocality_level_1"))
					        {
								codigo.bairro = addr.short_name;
					        }
					        else if (addr.types.Contains("locality"))
					        {
						        codigo.cidade = addr.short_name;
					        }
                            else if (addr.types.Contains("administrative_area_level_1"))
                            {
                                codigo.uf = addr.short_name;
                            }
				        }

			        }
			        else
			        {
						emcallback = true;
			        }
		        }
		        catch
		        {
					emcallback = true;
				}
		        
	        }
	        else
	        {
				emcallback = true;
	        }

	        if (emcallback)
	        {
				// Coordinates are scaled by 1,000,000 under the current culture, then a comma
				// decimal separator is swapped for a dot, so "-23,55052" becomes "-23.55052".
				string lats = (Convert.ToDecimal(latitude) / 1000000).ToString();
		        string longs = (Convert.ToDecimal(longitude) / 1000000).ToString();

				

		        string waypoint = lats.Replace(',','.') + "," + longs.Replace(',', '.');

		        // The request is a fixed-layout ASCII line: a prefix, two 16-character
		        // space-padded fields, a 5-digit zero-padded length and the waypoint. A
		        // 19-character waypoint is sent as "00019" followed by the waypoint. Server, port
		        // and one field come from app settings.
		        string str = "End" +
		        "PontosDeParada".PadRight(16, ' ') +
		        WebConfigurationManager.AppSettings["MAPLINK_SOCKET_EMPRESA"].PadRight(16, ' ') +
		        waypoint.Length.ToString().PadLeft(5,'0') + waypoint;

		        Int32 port = Convert.ToInt32(WebConfigurationManager.AppSettings["MAPLINK_SOCKET_PORT"]);
		        TcpClient client = new TcpClient(WebConfigurationManager.AppSettings["MAPLINK_SOCKET_SERVER"], port);

		        NetworkStream nwStream = client.GetStream();
		        byte[] bytesToSend = System.Text.Encoding.ASCII.GetBytes(str);

		        //---send the text---
		        nwStream.Write(bytesToSend, 0, bytesToSend.Length);


				//---read back the text---
		        var address = JsonConvert.DeserializeObject<Dictionary<string, string>>(GeocodeService.LerResposta(nwStream, System.Text.Encoding.UTF7).Remove(0, 3));

		        // By here the reply has been read as UTF-7, stripped of its first three characters
		        // and parsed as a JSON object; its keys rua, numero, bairro, cidade and estado are
		        // copied below.
		        nwStream.Close();
		        client.Close();
		        // A null reply returns a failure link at once, so neither the stop nor the counter
		        // is saved.
		        if (address == null)
		        {
			        return "<a href='#'>Falha no Geocode</a>";
		        }

		        codigo.endereco = address["rua"];
		        if (!String.IsNullOrEmpty(address["numero"]))
		        {
			        codigo.numero = Convert.ToInt32(address["numero"]);
		        }
		        codigo.bairro = address["bairro"];
		        codigo.cidade = address["cidade"];
		        codigo.uf = address["estado"];

	        }

	        // The stop is saved with whatever address fields were set, and the counter goes up
	        // once per call whichever source answered.
	        repositorio.SaveChanges();

	        quantidade.quantidade++;
	        // A code of 0 marks the counter row created above, which must be inserted before
	        // saving.
	        if (quantidade.codigo == 0)
	        {
		        requisicoesGeocodeDiarias.Insert(quantidade);
	        }
	        requisicoesGeocodeDiarias.SaveChanges();


	        retorno = codigo.endereco;
	        // The number is appended whenever it is not null, including 0, unlike the address
	        // column built in GetData.
	        if (codigo.numero != null)
	        {
		        retorno += ", " + codigo.numero;
	        }
	        if (!string.IsNullOrEmpty(codigo.bairro))
	        {
		        retorno += ", " + codigo.bairro;
	        }
	        if (!string.IsNullOrEmpty(codigo.cidade))
	        {
		        retorno += ", " + codigo.cidade;
	        }
	        if (!string.IsNullOrEmpty(codigo.uf))
	        {
		        retorno += " - " + codigo.uf;
	        }

	        return retorno;
        }
    }
}
