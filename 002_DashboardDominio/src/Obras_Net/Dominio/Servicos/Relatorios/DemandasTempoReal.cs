/*
 * Builds a real-time report of demand activity over the last 24 hours. GetData loads the demands
 * that match the filter-built specification, counts each opening, assignment, closing and logged
 * status entry into two-hour buckets per status through getHorasStatus and getHora, and turns each
 * status into one chart series. GetDataDetalhamento runs the same query and lists the matching
 * demands in a table. getEspecifications turns the IFiltro values into the specification that both
 * views share, and GetFilter describes the filter fields a client can offer. setTotalWidth and
 * setGraphID feed values that GetData reads, so they are called before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dashboard.Dominio.Specifications.Relatorios;
using Dashboard.Contexto.Models;
using Trirand.Web.Mvc;
using System.Web.Configuration;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using Dashboard.Dominio.Components;

using Grid;
using Dashboard.Dominio.Components.Grid;

using Dashboard.Dominio.Components.Grid.Interfaces;
using System.Web.Mvc;


namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class DemandasTempoReal : Services
    {

        /// <summary>
        /// Both dependencies are set only by the two-argument constructor. GetData,
        /// GetDataDetalhamento and getEspecifications dereference them, so an instance built with
        /// the parameterless constructor cannot produce data.
        /// </summary>
        private IRepository<Demandas> repositorio;
        private IFiltro _filtro;
        /// <summary>
        /// These two constants define the time window and the bucket size. With 24 and 2 the labels
        /// are -24h, -22h, ... -2h plus "Agora", which makes 13 categories. Keep ULTIMAS_HORAS a
        /// multiple of INTERVALO_HORAS. The label loops stop above 0, but getHora only yields
        /// "Agora" when its loop lands exactly on 0.
        /// </summary>
        private const int ULTIMAS_HORAS = 24;
        private const int INTERVALO_HORAS = 2;

        public DemandasTempoReal()
        {
        }

        public DemandasTempoReal(IRepository<Demandas> repo, IFiltro filtro)
        {
            repositorio = repo;
            _filtro = filtro;
        }

        /// <summary>
        /// Builds the chart in several steps: query the filtered demands, build the hour labels,
        /// accumulate per-status bucket counts, turn each status into a series, then set the axes,
        /// title, tooltip, width and click handler.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            // The same specification drives the detail table, so a clicked chart and its detail
            // list see the same set of demands.
            List<Demandas> demandasList = repositorio.Find(this.getEspecifications()).ToList();
            
            
            JQChart grafico = new JQChart();

            // If setGraphID was never called, graphID is null and the concatenation yields only
            // the prefix.
            grafico.ID = "graphDemandasTempoReal" + graphID;
            
            
            List<string> horas = new List<string>();
            List<ChartSeriesSettings> series = new List<ChartSeriesSettings>();

            Dictionary<string, Dictionary<string, int>> quantidadeHoras = new Dictionary<string, Dictionary<string, int>>();
            

            
            // Walks from 24 down to 2 in steps of 2, giving "-24h" ... "-2h". "Agora" is then
            // appended for the most recent bucket. These strings must match the keys that
            // getHorasStatus creates and getHora returns.
            for (int horasAnterior = ULTIMAS_HORAS; horasAnterior > 0; horasAnterior -= INTERVALO_HORAS)
            {
                horas.Add("-" + horasAnterior.ToString() + "h");
            }
            horas.Add("Agora");

            Dictionary<string, int> quantidadeHoraInitCollection = new Dictionary<string, int>();
            
            foreach (string dateFilter in horas)
            {
                quantidadeHoraInitCollection.Add(dateFilter, 0);
            }



            // quantidadeHoras starts empty and gains a key only when a status has at least one
            // event inside the window. With no matching demands the chart keeps its 13 categories
            // but has no series.
            foreach (Demandas demanda in demandasList)
            {
                quantidadeHoras = this.getHorasStatus(demanda, quantidadeHoras);
            }


            foreach (KeyValuePair<string, Dictionary<string,int>> dicionarioStatus in quantidadeHoras)
            {
                #region Filtro por Status
                // This is a second status pass on the series themselves. The specification already
                // restricts which demands load, but each demand still adds counts to the fixed
                // "NAO ATRIBUIDA", "ABERTA" and "FINALIZADA" series and to its log statuses. Only
                // "selecionar" filters hide series.
                if (_filtro.CampoContemValor("status"))
                {
                    string tipoFiltro = _filtro.PegarTipoFiltro("status");
                    string valorFiltro = _filtro.PegarValorCampo("status");

                    // Example: with the value "ABERTA,FINALIZADA", the "NAO ATRIBUIDA" series is
                    // skipped. Split does not trim, so "ABERTA, FINALIZADA" would also drop
                    // FINALIZADA, because " FINALIZADA" does not match it.
                    if (tipoFiltro.Equals("selecionar") && (!valorFiltro.Split(',').ToList().Contains(dicionarioStatus.Key)))
                    {
                        continue;
                    }
                }
                #endregion

                // Each inner dictionary is created with its keys in the same order as horas.
                // Points are taken by enumerating it, so point positions depend on that order
                // matching the X-axis categories.
                List<int> quantidadeHoraCollection = new List<int>();
                foreach (KeyValuePair<string, int> quantidadeDia in dicionarioStatus.Value)
                {
                    quantidadeHoraCollection.Add(quantidadeDia.Value);
                }

                series.Add(new ChartSeriesSettings()
                {
                    Name = dicionarioStatus.Key,
                    Data = new List<ChartPoint>().FromCollection(quantidadeHoraCollection)
                });
                
                
                
            }

            





            grafico.XAxis = new List<ChartXAxisSettings>() 
            {
                new ChartXAxisSettings() { Categories = horas }
            };


            // Min = 0 keeps the count axis anchored at zero even when every bucket is empty.
            grafico.YAxis = new List<ChartYAxisSettings>()
            {
                new ChartYAxisSettings()
                {
                    Title = new ChartTitleSettings(){ Text = "Quantidade" },
                    Min = 0
                }
            };


            grafico.Title = new ChartTitleSettings()
            {
                Text = "Demandas em Tempo Real"
            };


            grafico.Series = series;

            // The Highcharts formatter shows the series name, the category label and the count
            // with zero decimals.
            grafico.ToolTip = new ChartToolTipSettings()
            {
                Formatter = "function() {return this.series.name + '<br/>' + this.x + ': <b>'+ Highcharts.numberFormat(this.y, 0) +'</b>' ;}",
            };
            // If setTotalWidth was not called, this is 0.
            grafico.Width = totalWidth;
            grafico.Type = default(ChartType);

            grafico.ClassName = "graphDemandasTempoReal";


            
            // Every point gets a pointer cursor and a click handler. The handler passes the event
            // and a URL to openNewReportFromGraph. The URL is the app-settings value under
            // Util.GetRequisicaoInterna followed by "DemandasTempoReal/Detalhamento".
            grafico.PlotOptions = new ChartPlotOptionsSettings()
            {
                Series = new ChartSeriesPlotSettings()
                {
                    cursor = "pointer",
                    events = new ChartPlotOptionsClientSideEvents()
                    {
                        Click = "function (event) { \r\n" +
                                "    openNewReportFromGraph(event, '" + WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "DemandasTempoReal/Detalhamento'); \r\n" +
                                "}"
                    }
                }
            };

            return new BaseViewModel(grafico) { dados = { { "Titulo", "Demandas em Tempo Real" } } };
        }

        /// <summary>
        /// Adds one demand's events to the running counts and returns the same dictionary it
        /// received. A demand can count in several series: once each for opening, assignment and
        /// closing if they fall in the window, plus once per log entry.
        /// </summary>
        private Dictionary<string, Dictionary<string, int>> getHorasStatus(Demandas demanda, Dictionary<string, Dictionary<string, int>> quantidadeHoras)
        {
            // The cutoff is now minus 24 hours, recomputed on every call. Events at or after it
            // are counted.
            DateTime intervalo = DateTime.Now.AddHours(-ULTIMAS_HORAS);
            


            // data_abertura is nullable. A null date makes the lifted comparison false, so demands
            // without that date are skipped here; the same holds for the other two dates.
            if (demanda.data_abertura >= intervalo)
            {
                // Opening times are counted under the "NAO ATRIBUIDA" series.
                string status = "NAO ATRIBUIDA";
                // A status key is created lazily with all 13 buckets at zero. This keeps every
                // series the same length as the category list, even when it has counts in only one
                // bucket.
                if (!quantidadeHoras.ContainsKey(status))
                {
                    Dictionary<string, int> quantidadeHoraInitCollection = new Dictionary<string, int>();
                    for (int horasAnterior = ULTIMAS_HORAS; horasAnterior > 0; horasAnterior -= INTERVALO_HORAS)
                    {
                        quantidadeHoraInitCollection.Add("-" + horasAnterior.ToString() + "h", 0);
                    }
                    quantidadeHoraInitCollection.Add("Agora", 0);

                    quantidadeHoras.Add(status, quantidadeHoraInitCollection);
                }
                
                string horas = this.getHora(demanda.data_abertura.Value);

                // getHora returns "-h" for a timestamp later than its own current time. That label
                // is not a key, so such events are silently not counted.
                if (quantidadeHoras[status].ContainsKey(horas))
                {
                    quantidadeHoras[status][horas]++;
                }

            }

            if (demanda.data_atribuido >= intervalo)
            {
                // Assignment times are counted under the "ABERTA" series.
                string status = "ABERTA";
                if (!quantidadeHoras.ContainsKey(status))
                {
                    Dictionary<string, int> quantidadeHoraInitCollection = new Dictionary<string, int>();
                    for (int horasAnterior = ULTIMAS_HORAS; horasAnterior > 0; horasAnterior -= INTERVALO_HORAS)
                    {
                        quantidadeHoraInitCollection.Add("-" + horasAnterior.ToString() + "h", 0);
                    }
                    quantidadeHoraInitCollection.Add("Agora", 0);

                    quantidadeHoras.Add(status, quantidadeHoraInitCollection);
                }

                string horas = this.getHora(demanda.data_atribuido.Value);

                if (quantidadeHoras[status].ContainsKey(horas))
                {
                    quantidadeHoras[status][horas]++;
                }

            }

            if (demanda.data_fechamento >= intervalo)
            {
                // Closing times are counted under the "FINALIZADA" series.
                string status = "FINALIZADA";
                if (!quantidadeHoras.ContainsKey(status))
                {
                    Dictionary<string, int> quantidadeHoraInitCollection = new Dictionary<string, int>();
                    for (int horasAnterior = ULTIMAS_HORAS; horasAnterior > 0; horasAnterior -= INTERVALO_HORAS)
                    {
                        quantidadeHoraInitCollection.Add("-" + horasAnterior.ToString() + "h", 0);
                    }
                    quantidadeHoraInitCollection.Add("Agora", 0);

                    quantidadeHoras.Add(status, quantidadeHoraInitCollection);
                }
                string horas = this.getHora(demanda.data_fechamento.Value);

                if (quantidadeHoras[status].ContainsKey(horas))
                {
                    quantidadeHoras[status][horas]++;
                }

            }

            #region Apontamentos
            // Each log entry counts under its own status string. If that string equals one of the
            // three fixed keys, its counts merge into that series.
            foreach (var apontamentos in demanda.DemandasApontamentos)
            {
                if (apontamentos.data >= intervalo)
                {
                    if (!quantidadeHoras.ContainsKey(apontamentos.status))
                    {
                        Dictionary<string, int> quantidadeHoraInitCollection = new Dictionary<string, int>();
                        for (int horasAnterior = ULTIMAS_HORAS; horasAnterior > 0; horasAnterior -= INTERVALO_HORAS)
                        {
                            quantidadeHoraInitCollection.Add("-" + horasAnterior.ToString() + "h", 0);
                        }
                        quantidadeHoraInitCollection.Add("Agora", 0);

                        quantidadeHoras.Add(apontamentos.status, quantidadeHoraInitCollection);
                    }


                    string horas = this.getHora(apontamentos.data);

                    if (quantidadeHoras[apontamentos.status].ContainsKey(horas))
                    {
                        quantidadeHoras[apontamentos.status][horas]++;
                    }
                }
            }
            #endregion
            return quantidadeHoras;
        }

        /// <summary>
        /// Picks the largest offset from 24 down to 0 (step 2) for which the timestamp is at or
        /// before now minus that offset. Example: an event 5 hours ago fails at 24 through 6 and
        /// matches at 4, so it returns "-4h". An event 1 hour ago first matches at 0 and returns
        /// "Agora". An event 30 hours ago matches at 24.
        /// </summary>
        private string getHora(DateTime dataRegistro)
        {
            DateTime agora = DateTime.Now;
            string hora = string.Empty;
            for (int horasAnterior = ULTIMAS_HORAS; horasAnterior >= 0; horasAnterior -= INTERVALO_HORAS)
            {
                if (dataRegistro <= agora.AddHours(horasAnterior * -1))
                {
                    hora = horasAnterior.ToString();
                    break;
                }
            }

            // "0" maps to "Agora". An empty hora, meaning no offset matched because the time is in
            // the future, falls through and becomes "-h".
            if (!hora.Equals("0"))
            {
                return "-" + hora + "h";
            }
            else
            {
                return "Agora";
            }
        }

        
        /// <summary>
        /// Starts from demands changed in the last ULTIMAS_HORAS hours. It then narrows the result
        /// with an And for each filter field whose type is "selecionar". Filters of any other type
        /// are ignored.
        /// </summary>
        private IEspecificacao<Demandas> getEspecifications()
        {
            IEspecificacao<Demandas> specification = EspecificacaoDemandas.AlteradasUltimasHoras(ULTIMAS_HORAS);

            

            #region Filtro por Quantidade de Horas desde última atualização
            // An "igual" hours filter replaces the base specification instead of combining with
            // it, so the 24-hour restriction no longer applies. Convert.ToInt32 throws on a
            // non-numeric value. nomeStatus is read from the filter as passed.
            if (_filtro.CampoContemValor("quantidadeHoras"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("quantidadeHoras");
                string valorFiltro = _filtro.PegarValorCampo("quantidadeHoras");
                string nomeStatus = _filtro.PegarValorCampo("nomeStatus");
                if (tipoFiltro.Equals("igual"))
                {
                    specification = EspecificacaoDemandas.QuantidadeHorasDesdeAtualizacao(Convert.ToInt32(valorFiltro), 2, nomeStatus);
                }
            }
            #endregion


            #region Filtro por Status
            if (_filtro.CampoContemValor("status"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("status");
                string valorFiltro = _filtro.PegarValorCampo("status");

                if (tipoFiltro.Equals("selecionar"))
                {
                    // Values arrive as one comma-separated string and are split without trimming.
                    // The same pattern repeats for macro_setor, regiao, setor, bairro,
                    // responsavel, fiscal, prioridade and origem. Each adds its own list
                    // specification with And, so all active filters must hold together.
                    List<string> filtros = valorFiltro.Split(',').ToList();
                    specification = specification.And(EspecificacaoDemandas.ListaStatus(filtros));
                }
            }
            #endregion

            #region Filtro por Macrosetor
            if (_filtro.CampoContemValor("macro_setor"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("macro_setor");
                string valorFiltro = _filtro.PegarValorCampo("macro_setor");

                if (tipoFiltro.Equals("selecionar"))
                {
                    List<string> filtros = valorFiltro.Split(',').ToList();
                    specification = specification.And(EspecificacaoDemandas.ListaMacroSetores(filtros));
                }
            }
            #endregion

            #region Filtro por Região
            if (_filtro.CampoContemValor("regiao"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("regiao");
                string valorFiltro = _filtro.PegarValorCampo("regiao");

                if (tipoFiltro.Equals("selecionar"))
                {
                    List<string> filtros = valorFiltro.Split(',').ToList();
                    specification = specification.And(EspecificacaoDemandas.ListaRegioes(filtros));
                }
            }
            #endregion

            #region Filtro por Setor
            if (_filtro.CampoContemValor("setor"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("setor");
                string valorFiltro = _filtro.PegarValorCampo("setor");

                if (tipoFiltro.Equals("selecionar"))
                {
                    List<string> filtros = valorFiltro.Split(',').ToList();
                    specification = specification.And(EspecificacaoDemandas.ListaSetores(filtros));
                }
            }
            #endregion

            #region Filtro por Bairro
            if (_filtro.CampoContemValor("bairro"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("bairro");
                string valorFiltro = _filtro.PegarValorCampo("bairro");

                if (tipoFiltro.Equals("selecionar"))
                {
                    List<string> filtros = valorFiltro.Split(',').ToList();
                    specification = specification.And(EspecificacaoDemandas.ListaBairros(filtros));
                }
            }
            #endregion

            #region Filtro por Responsavel
            if (_filtro.CampoContemValor("responsavel"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("responsavel");
                string valorFiltro = _filtro.PegarValorCampo("responsavel");

                if (tipoFiltro.Equals("selecionar"))
                {
                    List<string> filtros = valorFiltro.Split(',').ToList();
                    specification = specification.And(EspecificacaoDemandas.ListaResponsaveis(filtros));
                }
            }
            #endregion

            #region Filtro por Fiscal
            if (_filtro.CampoContemValor("fiscal"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("fiscal");
                string valorFiltro = _filtro.PegarValorCampo("fiscal");

                if (tipoFiltro.Equals("selecionar"))
                {
                    List<string> filtros = valorFiltro.Split(',').ToList();
                    specification = specification.And(EspecificacaoDemandas.ListaFiscais(filtros));
                }
            }
            #endregion

            #region Filtro por Prioridade
            if (_filtro.CampoContemValor("prioridade"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("prioridade");
                string valorFiltro = _filtro.PegarValorCampo("prioridade");

                if (tipoFiltro.Equals("selecionar"))
                {
                    List<string> filtros = valorFiltro.Split(',').ToList();
                    specification = specification.And(EspecificacaoDemandas.ListaPrioridade(filtros));
                }
            }
            #endregion

            #region Filtro por Origem
            if (_filtro.CampoContemValor("origem"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("origem");
                string valorFiltro = _filtro.PegarValorCampo("origem");

                if (tipoFiltro.Equals("selecionar"))
                {
                    List<string> filtros = valorFiltro.Split(',').ToList();
                    specification = specification.And(EspecificacaoDemandas.ListaOrigem(filtros));
                }
            }
            #endregion

            return specification;
        }

		/// <summary>
		/// Loads demands with the same specification as GetData and renders one table row per
		/// demand, in twelve columns that match the header list.
		/// </summary>
		public IViewModel GetDataDetalhamento()
		{
            List<Demandas> demandasList = repositorio.Find(this.getEspecifications()).ToList();



            Grid.Grid grid = new Grid.Grid();
            grid.CssClass = "tablePersonalBorda";
            grid.addAttributes("width", "100%");
            grid.emptyTableText = "Nenhuma demanda encontrada com as definições especificadas";



            grid.addHeader(new List<string>() { "ID da Demanda", "Data de abertura", "Origem", 
                "Responsável pela abertura", "Tipo de demanda", "Macro Setor", "Região", "Setor ", "Bairro", 
                "Responsável", "Prioridade", "Status" });

           

            // Holds the extra class for the current row. It starts empty, so the first row gets "
            // trPersonalBorda1" and the second gets "trPersonalCinza trPersonalBorda1",
            // alternating from there.
            string classRowUtil = "";

            foreach (Demandas demanda in demandasList.ToList())
            {
                // Responsavel and Fiscal fall back to an empty cell when null. A null
                // data_abertura prints as an empty string through Nullable's ToString.
                var tableBody = new GridRow(new List<ICell>{
                    new GridTd(){InnerHtml = demanda.codigo.ToString()},
                    new GridTd(){InnerHtml = demanda.data_abertura.ToString()},
                    new GridTd(){InnerHtml = demanda.origem},
                    new GridTd(){InnerHtml = demanda.Responsavel != null ? demanda.Responsavel.NOME : string.Empty},
                    new GridTd(){InnerHtml = demanda.TipoServico.descricao},
                    new GridTd(){InnerHtml = demanda.MacroSetor.descricao},
                    new GridTd(){InnerHtml = demanda.Regiao.descricao},
                    new GridTd(){InnerHtml = demanda.Setor.descricao},
                    new GridTd(){InnerHtml = demanda.Bairro.descricao},
                    new GridTd(){InnerHtml = demanda.Fiscal != null ? demanda.Fiscal.nome : string.Empty},
                    new GridTd(){InnerHtml = demanda.prioridade},
                    new GridTd(){InnerHtml = demanda.status}
            });

                tableBody.CssClass = classRowUtil + " trPersonalBorda1";
                grid.addRow(tableBody);


                // Toggles between empty and "trPersonalCinza" after each row to produce the
                // striping.
                classRowUtil = string.IsNullOrEmpty(classRowUtil) ? "trPersonalCinza" : string.Empty;
            }




            return new BaseViewModel(grid){
                dados = { { "Titulo", "Detalhamento de Demandas em Tempo Real" } }
            };
		}

        /// <summary>
        /// Returns JSON describing nine filterable fields. Their CAMPO keys match the names that
        /// getEspecifications reads, so a client-chosen value reaches the query. "quantidadeHoras"
        /// and "nomeStatus" are read there but are not listed here.
        /// </summary>
        public JsonResult GetFilter()
        {
            FiltroJson jsonFiltro = new FiltroJson();

            // FILTRAR holds the SQL text a consumer uses to list the selectable values for this
            // field. The NOMEAMIGAVEL labels follow the table headers, for example "responsavel"
            // is shown as "Responsável pela abertura" and "fiscal" as "Responsável".
            jsonFiltro.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "status",
                NOMEAMIGAVEL = "Status",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT STATUS FROM demandas"
            });

            jsonFiltro.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "macro_setor",
                NOMEAMIGAVEL = "Macro Setor",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_macro_setores"
            });

            jsonFiltro.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "regiao",
                NOMEAMIGAVEL = "Região",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_regioes"
            });

            jsonFiltro.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "setor",
                NOMEAMIGAVEL = "Setor",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_setores"
            });

            jsonFiltro.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "bairro",
                NOMEAMIGAVEL = "Bairro",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_bairros"
            });

            jsonFiltro.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "responsavel",
                NOMEAMIGAVEL = "Responsável pela abertura",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, NOME FROM usuarios"
            });

            jsonFiltro.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "fiscal",
                NOMEAMIGAVEL = "Responsável",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, NOME FROM fiscais"
            });

            jsonFiltro.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "prioridade",
                NOMEAMIGAVEL = "Prioridade",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT PRIORIDADE FROM demandas"
            });

            jsonFiltro.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "origem",
                NOMEAMIGAVEL = "Origem",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT ORIGEM FROM demandas"
            });



            return jsonFiltro.GetJson();
        }

        /// <summary>
        /// Chart width that GetData uses, set only through setTotalWidth.
        /// </summary>
        private int totalWidth { get; set; }


        public void setTotalWidth(int width)
        {
            // Subtracts 25 from the given width, so 800 gives a chart width of 775.
            totalWidth = width - 25;
        }

        private string graphID { get; set; }
        /// <summary>
        /// The stored value is appended to the chart element ID in GetData. ClassName stays
        /// "graphDemandasTempoReal" regardless.
        /// </summary>
        public void setGraphID(string id)
        {
            graphID = id;
        }
    }
}
