/*
 * Builds a column chart that shows, for each sector, collection kilometres as a percentage of the
 * total kilometres covered by that sector's completed runs, and describes the filters the
 * dashboard can offer for it. getEspecifications turns the values held in IFiltro into one
 * combined specification. GetData uses it to load the sector records, then reads each record's
 * linked readings to add up the kilometres driven while collecting, and wraps the chart in a view
 * model. setTotalWidth and setGraphID should be called before GetData, because the chart takes its
 * width and ID from them. GetData only works after the three-argument constructor, since it is the
 * only constructor that sets both repositories.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using System.Collections.Generic;
using Trirand.Web.Mvc;

using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using Dashboard.Dominio.Servicos;
using Dashboard.Dominio.Specifications.Relatorios;
using Newtonsoft.Json;

namespace Dashboard.Dominio.Servicos.Relatorios
{
	public class KmColetaTotalSetor : Services
	{
		//  ATRIBUTOS
		private IRepository<SetoresRealizados> repositorio;
		/// <summary>
		/// Holds the timed readings linked to each sector record through chave_estrangeira; GetData
		/// queries it once for every record that has both odometer values.
		/// </summary>
		private IRepository<TabelasRepositorio> tabelasRepositorio;
		private IFiltro _filtro;

		/// <summary>
		/// Stays 0 and null until the setters are called; a null graphID just leaves the chart ID
		/// without a suffix.
		/// </summary>
		private int totalWidth { get; set; }
		private string graphID { get; set; }

		/*********************************************/
		/*  PUBLICO                                  */
		/*********************************************/

		//  CONSTRUTORES
		public KmColetaTotalSetor()
		{
		}

		public KmColetaTotalSetor(IFiltro filtro)
		{
			this._filtro = filtro;
		}

		public KmColetaTotalSetor(IRepository<SetoresRealizados> repo, IRepository<TabelasRepositorio> repoTabelasRepositorio, IFiltro filtro)
		{
			this.repositorio = repo;
			this.tabelasRepositorio = repoTabelasRepositorio;
			this._filtro = filtro;
		}

		//  METODOS
		public IViewModel GetData(bool export = false)
		{
			List<SetoresRealizados> setores = this.repositorio.Find(this.getEspecifications()).ToList();
			List<ChartSeriesSettings> seriesSettings = new List<ChartSeriesSettings>();

			// Groups the loaded records by distinct sector code, so each sector becomes one series
			// with one point.
			foreach (int setor in setores.Select(x => (int) x.codigosetor.Value).Distinct().ToList())
			{
				string nomeSetor = string.Empty;
				long totalColeta = 0;
				long totalodo = 0;

				foreach (var setorRealizado in setores.Where(x => x.codigosetor.Equals(setor)))
				{
					// The series name comes from the first record whose Setores is loaded; if none
					// is loaded, the series has an empty name.
					if (string.IsNullOrEmpty(nomeSetor) && setorRealizado.Setores != null)
					{
						nomeSetor = setorRealizado.Setores.descricao + " - " + setorRealizado.Setores.macro_setor;
					}

					// This state is reset for each record, so a collection run never carries over
					// from one record's readings to the next.
					bool emColeta = false;
					long hodometroAnterior = 0;
					int? veiculoAnterior = null;

					if (setorRealizado.hodometro != null && setorRealizado.hodometro_fim != null)
					{

						// The total is the record's whole odometer span. Records missing either
						// reading add nothing and are not scanned.
						totalColeta += (long) setorRealizado.hodometro_fim - (long) setorRealizado.hodometro;

						// Ordering by vehicle and then time keeps each vehicle's readings
						// together, which the vehicle-change check below depends on.
						foreach (TabelasRepositorio tabelaRepositorio in tabelasRepositorio
							.List(x => x.chave_estrangeira.Equals(setorRealizado.chave_estrangeira))
							.OrderBy(x => x.codigoveiculo)
							.ThenBy(x => x.datahora))
						{
							// When the vehicle changes while a run is open, that run is dropped
							// without adding any kilometres.
							if (emColeta && veiculoAnterior != tabelaRepositorio.codigoveiculo)
							{
								emColeta = false;
								hodometroAnterior = 0;
							}
							veiculoAnterior = tabelaRepositorio.codigoveiculo;

							// A "col" reading opens or restarts a run at its odometer value. The
							// first non-"col" reading after it closes the run. For example, col at
							// 1000, col at 1010, then another type at 1030 adds 1030 - 1010 = 20.
							if (tabelaRepositorio.tipo_flag_valorvalido != null &&
							    tabelaRepositorio.tipo_flag_valorvalido.Trim().ToLower().Equals("col"))
							{
								emColeta = true;
								hodometroAnterior = (long) tabelaRepositorio.hodometro;
							}
							else if (emColeta)
							{
								emColeta = false;
								totalodo += (long) tabelaRepositorio.hodometro - hodometroAnterior;
								hodometroAnterior = 0;
							}
						}
					}
				}

				// Skipping sectors with a zero span avoids a division by zero below.
				if (totalColeta != 0)
				{
					seriesSettings.Add(new Trirand.Web.Mvc.ChartSeriesSettings()
					{
						Name = nomeSetor,
						Data = new List<ChartPoint>()
						{
							new ChartPoint()
							{
								// The decimal conversion avoids integer division. For example, 30
								// km of collection over a 120 km span gives 25.
								Y = (Convert.ToDecimal(totalodo) / Convert.ToDecimal(totalColeta) * 100)
							}
						}
					});
				}
			}

			JQChart graficokmColetaTotalSetor = new JQChart
			{
				ID = "graphKmColetaTotalSetor" + this.graphID,
				Width = this.totalWidth,
				Type = ChartType.Column,
				Title = new ChartTitleSettings()
				{
					Text = "Km Coleta / Km Total por Setor"
				},
				Series = seriesSettings,
				YAxis = new List<ChartYAxisSettings>()
				{
					new ChartYAxisSettings()
					{
						Title = new ChartTitleSettings()
						{
							Text = "Km Coleta / Km Total"
						}
					}
				},
				XAxis = new List<ChartXAxisSettings>()
				{
					new ChartXAxisSettings()
					{
						// With one empty category, every sector's single point appears as a column
						// side by side in the same group.
						Categories = new List<string>()
						{
							""
						}
					}
				},
				ToolTip = new ChartToolTipSettings()
				{
					Formatter = @"function() {return this.series.name + ': <b>'+ Highcharts.numberFormat(this.y, 2) +'%</b>' ;}"
				}
			};

			ViewModel.BaseViewModel VM =
			new BaseViewModel(graficokmColetaTotalSetor)
			{
				dados =
				{
					{"Titulo", "Km Coleta / Km Total por Setor"},

				}
			};

			return VM;
		}

		/*********************************************/
		/*  Detalhe de especificação                 */
		/*********************************************/

		//  METODOS
		private IEspecificacao<SetoresRealizados> getEspecifications()
		{
			// Each field that has a value ANDs one more condition onto this base. A filter type
			// that no branch matches adds nothing.
			IEspecificacao<SetoresRealizados> especificacao = EspecificacaoSetoresRealizados.CodigoSetorNotNull();

			if (this._filtro.CampoContemValor("empresas"))
			{
				string tipoFiltro = this._filtro.PegarTipoFiltro("empresas");
				string valorFiltro = this._filtro.PegarValorCampo("empresas");

				if (tipoFiltro.Equals("lista"))
				{
					// The company value is a JSON array of integers, and an empty array adds no
					// condition.
					List<int> empresas = JsonConvert.DeserializeObject<List<int>>(valorFiltro);
					if (empresas.Count > 0)
						especificacao = especificacao.And(EspecificacaoSetoresRealizados.ListaEmpresas(empresas));
				}
			}
			if (this._filtro.CampoContemValor("identificador"))
			{
				string tipoFiltro = this._filtro.PegarTipoFiltro("identificador");
				string valorFiltro = this._filtro.PegarValorCampo("identificador");

				if (tipoFiltro.Equals("igual"))
				{
					especificacao = especificacao.And(EspecificacaoSetoresRealizados.IdentificadorIgual(valorFiltro));
				}
				else if (tipoFiltro.Equals("diferente"))
				{
					especificacao = especificacao.And(EspecificacaoSetoresRealizados.IdentificadorDiferente(valorFiltro));
				}
				else if (tipoFiltro.Equals("contem"))
				{
					especificacao = especificacao.And(EspecificacaoSetoresRealizados.ContemIdentificador(valorFiltro));
				}
				else if (tipoFiltro.Equals("lista"))
				{
					// The value is split on commas without trimming, so any spaces stay part of
					// each item.
					List<string> identificadores = valorFiltro.Split(',').ToList<string>();
					especificacao = especificacao.And(EspecificacaoSetoresRealizados.ListaIdentificadores(identificadores));
				}
				else if (tipoFiltro.Equals("selecionar"))
				{
					List<string> chaves = valorFiltro.Split(',').ToList<string>();
					especificacao = especificacao.And(EspecificacaoSetoresRealizados.ListaCodigoVeiculos(chaves));
				}
			}
			if (this._filtro.CampoContemValor("setor"))
			{
				string tipoFiltro = this._filtro.PegarTipoFiltro("setor");
				string valorFiltro = this._filtro.PegarValorCampo("setor");

				if (tipoFiltro.Equals("igual"))
				{
					especificacao = especificacao.And(EspecificacaoSetoresRealizados.SetorIgual(valorFiltro));
				}
				else if (tipoFiltro.Equals("diferente"))
				{
					especificacao = especificacao.And(EspecificacaoSetoresRealizados.SetorDiferente(valorFiltro));
				}
				else if (tipoFiltro.Equals("contem"))
				{
					especificacao = especificacao.And(EspecificacaoSetoresRealizados.ContemSetor(valorFiltro));
				}
				else if (tipoFiltro.Equals("lista"))
				{
					List<string> setores = valorFiltro.Split(',').ToList<string>();
					especificacao = especificacao.And(EspecificacaoSetoresRealizados.ListaSetores(setores));
				}
				else if (tipoFiltro.Equals("selecionar"))
				{
					List<string> chaves = valorFiltro.Split(',').ToList<string>();
					especificacao = especificacao.And(EspecificacaoSetoresRealizados.ListaCodigoSetores(chaves));
				}
			}
			if (this._filtro.CampoContemValor("data"))
			{
				string tipoFiltro = this._filtro.PegarTipoFiltro("data");
				string valorFiltro = this._filtro.PegarValorCampo("data");

				if (tipoFiltro.Equals("igual"))
				{
					// Convert.ToDateTime parses with the current culture, so the expected date
					// format depends on it.
					especificacao = especificacao.And(EspecificacaoSetoresRealizados.DataIgual(Convert.ToDateTime(valorFiltro)));
				}
				else if (tipoFiltro.Equals("entre"))
				{
					// Only the "entre" type reads the second value, which is used as the end of
					// the range.
					string valorFiltro2 = this._filtro.PegarValor2Campo("data");
					especificacao = especificacao.And(EspecificacaoSetoresRealizados.DataEntre(Convert.ToDateTime(valorFiltro), Convert.ToDateTime(valorFiltro2)));
				}
				else if (tipoFiltro.Equals("hoje"))
				{
					especificacao = especificacao.And(EspecificacaoSetoresRealizados.DataHoje());
				}
				else if (tipoFiltro.Equals("ontem"))
				{
					especificacao = especificacao.And(EspecificacaoSetoresRealizados.DataOntem());
				}
				else if (tipoFiltro.Equals("semana"))
				{
					especificacao = especificacao.And(EspecificacaoSetoresRealizados.DataSemana());
				}
				else if (tipoFiltro.Equals("mes"))
				{
					especificacao = especificacao.And(EspecificacaoSetoresRealizados.DataMes());
				}
				else if (tipoFiltro.Equals("ano"))
				{
					especificacao = especificacao.And(EspecificacaoSetoresRealizados.DataAno());
				}
				else if (tipoFiltro.Equals("ultimos"))
				{
					// Here the value is read as a count, so it must parse as an integer or
					// Convert.ToInt32 throws.
					especificacao = especificacao.And(EspecificacaoSetoresRealizados.DataUltimos(Convert.ToInt32(valorFiltro)));
				}
			}

			return especificacao;
		}

		public JsonResult GetFilter()
		{
			IFiltroJson f = new FiltroJson();
			string estender = string.Empty;

			// Only list entries that parse as integers are kept. If none remain, the option
			// queries below are not restricted by company.
			if (this._filtro.CampoContemValor("empresas"))
			{
				List<String> lista = JsonConvert.DeserializeObject<List<string>>(_filtro.PegarValorCampo("empresas"));
				List<string> codigos = lista.Where(v => { int n; return int.TryParse(v, out n); }).ToList();
				if (codigos.Count > 0)
					estender = " and CODIGOEMPRESA in (" + string.Join(",", codigos) + ")";
			}

			// FILTRAR holds the query that lists the choices for this field, and it carries the
			// same company restriction as the setor entry.
			f.AddFiltro(new FiltroDisponivel()
			{
				CAMPO = "identificador",
				NOMEAMIGAVEL = "Veículo",
				TIPO = "texto",
				FILTRAR = "SELECT DISTINCT CODIGO, CONCAT(IDENTIFICADOR, ' - ', DESCRICAO) FROM veiculos WHERE APAGADO = 'F'" + estender,
			});

			f.AddFiltro(new FiltroDisponivel()
			{
				CAMPO = "setor",
				NOMEAMIGAVEL = "Setor",
				TIPO = "texto",
				FILTRAR = "SELECT DISTINCT CODIGO, CONCAT(DESCRICAO, ' - ', MACRO_SETOR) FROM setores WHERE APAGADO = 'F'" + estender,
			});

			// Without FILTRAR, the date filter offers no option list; its kinds are the ones
			// getEspecifications handles.
			f.AddFiltro(new FiltroDisponivel()
			{
				CAMPO = "data",
				NOMEAMIGAVEL = "Data",
				TIPO = "data"
			});

			return f.GetJson();
		}

		public void setTotalWidth(int width)
		{
			// The chart gets 25 less than the width given; for example, 800 becomes 775.
			this.totalWidth = width - 25;
		}

		public void setGraphID(string id)
		{
			graphID = id;
		}
	}
}
