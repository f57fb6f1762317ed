/*
 * Builds a "monthly demands" report in two forms: a line chart of counts per status and month for
 * the current half-year, and a detail table with one row per demand. Both GetData and
 * GetDataDetalhamento load demands through the same specification, which getEspecifications
 * composes from the injected filter. For the chart, getMesStatus folds each demand into a shared
 * dictionary of status to month-label counts, and GetData turns each status into one series. The
 * setTotalWidth and setGraphID setters feed the chart's width and ID, so they must be called
 * before GetData for their values to take effect. GetFilter describes to the client which filter
 * fields and operators getEspecifications understands.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using Dashboard.Dominio.Specifications.Relatorios;
using Grid;
using System.Collections.Generic;
using System.Linq;
using System.Web.Configuration;
using System;
using Trirand.Web.Mvc;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Components.Grid.Interfaces;
using System.Web;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class DemandasMensaisService : Services
    {
        /// <summary>
        /// Repository and filter are set only by the two-argument constructor; every data method
        /// dereferences both.
        /// </summary>
        IRepository<Demandas> repositorio;
        IFiltro _filtro;
        /// <summary>
        /// Chart width in pixels, stored already reduced by setTotalWidth; stays 0 if the setter is
        /// never called.
        /// </summary>
        private int totalWidth { get; set; }
        /// <summary>
        /// Suffix for the chart element ID so several copies of this chart can coexist on a page; a
        /// null value simply adds nothing to the ID.
        /// </summary>
        private string graphID { get; set; }

        /// <summary>
        /// Leaves the repository and filter unset, so GetData, GetDataDetalhamento and
        /// getEspecifications need the other constructor.
        /// </summary>
        public DemandasMensaisService() { }

        public DemandasMensaisService(IRepository<Demandas> repo, IFiltro filtro)
        {
            this.repositorio = repo;
            this._filtro = filtro;
        }

		/// <summary>
		/// Loads the filtered demands, counts dated events per status and month, and returns a line
		/// chart wrapped in a view model titled "Demandas Mensais".
		/// </summary>
		public IViewModel GetData(bool export = false)
        {
            var list_array = repositorio.Find(getEspecifications()).ToList();
            
            JQChart chart = new JQChart();
            chart.ID = "graphDemandasMensais"+graphID;
            List<string> meses = new List<string>();
            List<ChartSeriesSettings> series = new List<ChartSeriesSettings>();
            Dictionary<string, Dictionary<string, int>> quantidadeMes = new Dictionary<string, Dictionary<string, int>>();

            // The window is the current half-year: it starts on January 1 when the month is 1 to
            // 6, otherwise on July 1. If today is in September, July 1, August 1 and September 1
            // pass the i <= today test and October 1 stops the loop, giving three categories.
            DateTime today = DateTime.Now;
            for (DateTime i = (today.Month <= 6) ? new DateTime(today.Year, 1, 1) : new DateTime(today.Year, 7, 1); i <= today; i = i.AddMonths(1))
            {
                // Labels use the current culture's full month name plus the year, upper-cased.
                // getMesStatus builds its keys with the same format, so the two must stay in step.
                meses.Add(i.ToString("MMMM/yyyy").ToUpperInvariant());
            }
            
            // The same dictionary is passed in and returned on each call, so counts accumulate
            // across all demands.
            foreach (Demandas demanda in list_array)
            {
                quantidadeMes = getMesStatus(demanda, quantidadeMes);
            }

            foreach (var val in quantidadeMes)
            {
                // Series names come from the three fixed labels and from each apontamento's
                // status, not only from the demand's own status. The status list is therefore
                // checked again here, and a series is kept only when its name appears exactly in
                // the comma-separated selection.
                if (_filtro.CampoContemValor("status"))
                {
                    var tipo2 = _filtro.PegarTipoFiltro("status");
                    var valor2 = _filtro.PegarValorCampo("status");

                    if (tipo2.Equals("selecionar"))
                    {
                        var lista = valor2.Split(',').ToList();
                        if (!lista.Contains(val.Key)) continue;
                    }
                }

                List<int> valores = new List<int>();
                // Each bucket was filled by walking the same months as the categories, so its
                // values are read back in that order and line up with the x-axis by position; a
                // status with no events in a month contributes 0 there.
                foreach (var m in val.Value)
                    valores.Add(m.Value);

                series.Add(new ChartSeriesSettings
                { Name = val.Key, Data = new List<ChartPoint>().FromCollection(valores) });
            }

            chart.XAxis = new List<ChartXAxisSettings> { new ChartXAxisSettings { Categories = meses } };

            chart.YAxis = new List<ChartYAxisSettings>
            {
                new ChartYAxisSettings
                {
                    Title = new ChartTitleSettings { Text = "Quantidade" },
                    Min = 0,
                }
            };
            chart.Title = new ChartTitleSettings { Text = "Demandas Mensais" };
            chart.Series = series;
            chart.ToolTip = new ChartToolTipSettings{
                Formatter = "function() {return this.series.name + '<br/>' + this.x + ': <b>'+ Highcharts.numberFormat(this.y, 0) +'</b>' ;}"
            };
            // Width comes from setTotalWidth; if it was never called, this is 0.
            chart.Width = totalWidth;
            chart.Type = ChartType.Line;
            chart.ClassName = "graphDemandasMensais";
            chart.PlotOptions = new ChartPlotOptionsSettings {
                Series = new ChartSeriesPlotSettings {
                    cursor = "pointer",
                    events = new ChartPlotOptionsClientSideEvents {
                        Click = "function (event) { \r\n    openNewReportFromGraph(event, '" + WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "DemandasMensais/Detalhamento'); \r\n}"
                    }
                }
            };

            IBaseViewModel viewmodel = new BaseViewModel(chart);
            viewmodel.dados.Add("Titulo", "Demandas Mensais");
            return viewmodel;
        }

        /// <summary>
        /// Adds one demand's events to the per-status, per-month counts. The abertura date counts
        /// under "NAO ATRIBUIDA", the atribuido date under "ABERTA", the fechamento date under
        /// "FINALIZADA", and each apontamento under its own status. A status bucket is created on
        /// first use with every window month set to 0.
        /// </summary>
        private Dictionary<string, Dictionary<string, int>> getMesStatus(Demandas demanda, Dictionary<string, Dictionary<string, int>> quantidadeMes)
        {
            DateTime today = DateTime.Now;
            DateTime i = (today.Month <= 6) ? new DateTime(today.Year, 1, 1) : new DateTime(today.Year, 7, 1);
            // The start of the window is saved because each bucket-building loop advances i past
            // today. i is reset from fsti before every block so the next month test and bucket
            // start again at the window's first month.
            DateTime fsti = i;
            if (demanda.data_abertura != null)
            {
                // Only the month number is compared with the window's first month, and the year
                // plays no part. The ContainsKey test below is what drops dates whose month/year
                // label is not among the window's months.
                if (demanda.data_abertura.Value.Month >= i.Month)
                {
                    String status = "NAO ATRIBUIDA";

                    if (!quantidadeMes.ContainsKey(status))
                    {
                        Dictionary<string, int> unasgn = new Dictionary<string, int>();
                        for (; i <= today; i = i.AddMonths(1))
                            unasgn.Add(i.ToString("MMMM/yyyy").ToUpperInvariant(), 0);
                        quantidadeMes.Add(status, unasgn);
                    }
                    var mesun = Convert.ToDateTime(demanda.data_abertura).ToString("MMMM/yyyy").ToUpperInvariant();
                    // A month outside the window has no key, so the event is ignored rather than
                    // added as a new month.
                    if (quantidadeMes[status].ContainsKey(mesun))
                        quantidadeMes[status][mesun]++;
                }
            }
            i = fsti;
            if (demanda.data_atribuido != null)
            {
                if (demanda.data_atribuido.Value.Month >= i.Month)
                {
                    String status = "ABERTA";

                    if (!quantidadeMes.ContainsKey(status))
                    {
                        Dictionary<string, int> asgn = new Dictionary<string, int>();
                        for (; i <= today; i = i.AddMonths(1))
                            asgn.Add(i.ToString("MMMM/yyyy").ToUpperInvariant(), 0);
                        quantidadeMes.Add(status, asgn);
                    }
                    var mesas = Convert.ToDateTime(demanda.data_atribuido).ToString("MMMM/yyyy").ToUpperInvariant();
                    if (quantidadeMes[status].ContainsKey(mesas))
                        quantidadeMes[status][mesas]++;
                }
            }
            i = fsti;
            if (demanda.data_fechamento != null)
            {
                if (demanda.data_fechamento.Value.Month >= i.Month)
                {
                    String status = "FINALIZADA";

                    if (!quantidadeMes.ContainsKey(status))
                    {
                        Dictionary<string, int> asgn = new Dictionary<string, int>();
                        for (; i <= today; i = i.AddMonths(1))
                            asgn.Add(i.ToString("MMMM/yyyy").ToUpperInvariant(), 0);
                        quantidadeMes.Add(status, asgn);
                    }
                    var mesfin = Convert.ToDateTime(demanda.data_fechamento).ToString("MMMM/yyyy").ToUpperInvariant();
                    if (quantidadeMes[status].ContainsKey(mesfin))
                        quantidadeMes[status][mesfin]++;
                }
            }

            // Every apontamento of the demand is counted separately, so one demand can add several
            // points across different statuses and months.
            foreach (var apt in demanda.DemandasApontamentos)
            {
                // Reset per apontamento because creating a new status bucket in an earlier
                // iteration moves i forward.
                i = fsti;
                if (apt.data.Month >= i.Month)
                {
                    if (!quantidadeMes.ContainsKey(apt.status))
                    {
                        Dictionary<string, int> asgn = new Dictionary<string, int>();

                        for (; i <= today; i = i.AddMonths(1))
                            asgn.Add(i.ToString("MMMM/yyyy").ToUpperInvariant(), 0);

                        quantidadeMes.Add(apt.status, asgn);
                    }
                    var mesapt = apt.data.ToString("MMMM/yyyy").ToUpperInvariant();
                    if (quantidadeMes[apt.status].ContainsKey(mesapt))
                        quantidadeMes[apt.status][mesapt]++;
                }
            }

            return quantidadeMes;
        }

        /// <summary>
        /// Loads the same filtered demands as the chart and renders them as an HTML grid with one
        /// row per demand. The header list and each row's cells share the same 13-column order.
        /// </summary>
        public IViewModel GetDataDetalhamento()
        {
            var list_array = repositorio.Find(getEspecifications()).ToList();
            Grid.Grid grd = new Grid.Grid();
            grd.CssClass = "tablePersonalBorda";
            grd.addAttributes("width", "100%");
            // Text shown when the specification matches no demand.
            grd.emptyTableText = "Nenhuma demanda encontrada com as definições especificadas";

            grd.addHeader(new List<string>() { 
				"ID da Demanda", 
				"Mês", 
				"Origem", 
				"Responsável pela abertura", 
				"Tipo de demanda", 
				"Macro Setor",
                "Região",
				"Setor ", 
				"Bairro",  
				"Responsável",  
				"Prioridade",  
				"Status",  
				"Quantidade de Fotos"
			});

            // Alternates row styling: the first row gets only " trPersonalBorda1", the second
            // "trPersonalCinza trPersonalBorda1", the third the plain style again, and so on.
            var class_name = "";
            foreach (var demanda in list_array.ToList())
            {
                // Responsavel and Fiscal fall back to an empty cell when null. TipoServico,
                // MacroSetor, Regiao, Setor and Bairro are dereferenced directly, so each demand
                // needs them loaded.
                grd.addRow(
                    new GridRow(new List<ICell> { 
						new GridTd{ InnerHtml = demanda.codigo.ToString() },
						new GridTd{ InnerHtml = Convert.ToDateTime(demanda.data_abertura).ToString("MMMM").ToUpperInvariant() },	    					
						new GridTd{ InnerHtml = demanda.origem },	    					
                        new GridTd{ InnerHtml = (demanda.Responsavel != null) ? demanda.Responsavel.NOME : String.Empty },
						new GridTd{ InnerHtml = demanda.TipoServico.descricao },
						new GridTd{ InnerHtml = demanda.MacroSetor.descricao },
						new GridTd{ InnerHtml = demanda.Regiao.descricao },
						new GridTd{ InnerHtml = demanda.Setor.descricao },
						new GridTd{ InnerHtml = demanda.Bairro.descricao },
						new GridTd{ InnerHtml = (demanda.Fiscal != null) ? demanda.Fiscal.nome : String.Empty },
						new GridTd{ InnerHtml = demanda.prioridade },
						new GridTd{ InnerHtml = demanda.status },
						new GridTd{ InnerHtml = demanda.qtd_fotos.ToString() }
					}) { CssClass = class_name + " trPersonalBorda1" }
                );
                // Toggles between empty and "trPersonalCinza" after each row.
                class_name = string.IsNullOrEmpty(class_name) ? "trPersonalCinza" : String.Empty;
            }
            IBaseViewModel viewmodel = new BaseViewModel(grd);
            viewmodel.dados.Add("Titulo", "Detalhamento de Demandas Mensais");
            return viewmodel;
        }

        /// <summary>
        /// Starts from demands whose codigo is not null and ANDs one condition per filter field
        /// that has a value and the expected operator. A field with any other operator adds
        /// nothing.
        /// </summary>
        private IEspecificacao<Demandas> getEspecifications()
        {
            IEspecificacao<Demandas> spec = Dashboard.Dominio.Specifications.Relatorios.EspecificacaoDemandas.CodigoNotNull();

            if (_filtro.CampoContemValor("mes"))
            {
                var tipo = _filtro.PegarTipoFiltro("mes");
                var valor = _filtro.PegarValorCampo("mes");
                // The "mes" condition also takes the "nomeStatus" value and passes both to
                // MesStatus; neither field is offered by GetFilter.
                var stat = _filtro.PegarValorCampo("nomeStatus");

                if (tipo.Equals("igual")) spec = spec.And(EspecificacaoDemandas.MesStatus(valor, stat));
            }

            if (_filtro.CampoContemValor("data_abertura"))
            {
                var tipo = _filtro.PegarTipoFiltro("data_abertura");
                var valor = _filtro.PegarValorCampo("data_abertura");
                var valor2 = _filtro.PegarValor2Campo("data_abertura");

                // valor and valor2 are converted with Convert.ToDateTime, so they must be
                // parseable dates in the current culture.
                if (tipo.Equals("entre")) spec = spec.And(EspecificacaoDemandas.DataEntre(Convert.ToDateTime(valor), Convert.ToDateTime(valor2)));
            }
            else
            {
                // With no abertura filter, the AlteradasSemestre specification takes the place of
                // a date range. If the field has a value but its operator is not "entre", neither
                // condition is applied.
                spec = spec.And(EspecificacaoDemandas.AlteradasSemestre());
            }

            if (_filtro.CampoContemValor("status"))
            {
                var tipo = _filtro.PegarTipoFiltro("status");
                var valor = _filtro.PegarValorCampo("status");

                if (tipo.Equals("selecionar"))
                {
                    // Values are split on commas without trimming, so "A, B" yields "A" and " B";
                    // the same holds for each list filter below.
                    var lista = valor.Split(',').ToList();
                    spec = spec.And(EspecificacaoDemandas.ListaStatus(lista));
                }
            }

            if (_filtro.CampoContemValor("macro_setor"))
            {
                var tipo = _filtro.PegarTipoFiltro("macro_setor");
                var valor = _filtro.PegarValorCampo("macro_setor");

                if (tipo.Equals("selecionar"))
                {
                    var lista = valor.Split(',').ToList();
                    spec = spec.And(EspecificacaoDemandas.ListaMacroSetores(lista));
                }
            }

            if (_filtro.CampoContemValor("regiao"))
            {
                var tipo = _filtro.PegarTipoFiltro("regiao");
                var valor = _filtro.PegarValorCampo("regiao");

                if (tipo.Equals("selecionar"))
                {
                    var lista = valor.Split(',').ToList();
                    spec = spec.And(EspecificacaoDemandas.ListaRegioes(lista));
                }
            }

            if (_filtro.CampoContemValor("setor"))
            {
                var tipo = _filtro.PegarTipoFiltro("setor");
                var valor = _filtro.PegarValorCampo("setor");

                if (tipo.Equals("selecionar"))
                {
                    var lista = valor.Split(',').ToList();
                    spec = spec.And(EspecificacaoDemandas.ListaSetores(lista));
                }
            }

            if (_filtro.CampoContemValor("bairro"))
            {
                var tipo = _filtro.PegarTipoFiltro("bairro");
                var valor = _filtro.PegarValorCampo("bairro");

                if (tipo.Equals("selecionar"))
                {
                    var lista = valor.Split(',').ToList();
                    spec = spec.And(EspecificacaoDemandas.ListaBairros(lista));
                }
            }

            if (_filtro.CampoContemValor("responsavel"))
            {
                var tipo = _filtro.PegarTipoFiltro("responsavel");
                var valor = _filtro.PegarValorCampo("responsavel");

                if (tipo.Equals("selecionar"))
                {
                    var lista = valor.Split(',').ToList();
                    spec = spec.And(EspecificacaoDemandas.ListaResponsaveis(lista));
                }
            }

            if (_filtro.CampoContemValor("fiscal"))
            {
                var tipo = _filtro.PegarTipoFiltro("fiscal");
                var valor = _filtro.PegarValorCampo("fiscal");

                if (tipo.Equals("selecionar"))
                {
                    var lista = valor.Split(',').ToList();
                    spec = spec.And(EspecificacaoDemandas.ListaFiscais(lista));
                }
            }

            if (_filtro.CampoContemValor("prioridade"))
            {
                var tipo = _filtro.PegarTipoFiltro("prioridade");
                var valor = _filtro.PegarValorCampo("prioridade");

                if (tipo.Equals("selecionar"))
                {
                    var lista = valor.Split(',').ToList();
                    spec = spec.And(EspecificacaoDemandas.ListaPrioridade(lista));
                }
            }

            if (_filtro.CampoContemValor("tipo_servico"))
            {
                var tipo = _filtro.PegarTipoFiltro("tipo_servico");
                var valor = _filtro.PegarValorCampo("tipo_servico");

                if (tipo.Equals("selecionar"))
                {
                    var lista = valor.Split(',').ToList();
                    spec = spec.And(EspecificacaoDemandas.ListaTipoServico(lista));
                }
            }

            return spec;
        }

        /// <summary>
        /// Lists the filters the client may offer for this report. Each CAMPO matches a key read in
        /// getEspecifications, and each OPERADORES value matches the operator string tested there.
        /// TIPO describes the input kind, and FILTRAR carries the SQL text from which the option
        /// list is drawn.
        /// </summary>
        public System.Web.Mvc.JsonResult GetFilter()
        {
            IFiltroJson filtroJson = new FiltroJson();

            filtroJson.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "data_abertura",
                NOMEAMIGAVEL = "Data de Abertura",
                TIPO = "data",
                OPERADORES = "entre"
            });

            // Status options come from the distinct statuses stored on demands; GetData also
            // matches series names against this selection.
            filtroJson.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "status",
                NOMEAMIGAVEL = "Status",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT STATUS FROM demandas",
                OPERADORES = "selecionar"
            });

            filtroJson.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "macro_setor",
                NOMEAMIGAVEL = "Macro Setor",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_macro_setores",
                OPERADORES = "selecionar"
            });

            filtroJson.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "regiao",
                NOMEAMIGAVEL = "Região",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_regioes",
                OPERADORES = "selecionar"
            });

            filtroJson.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "setor",
                NOMEAMIGAVEL = "Setor",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_setores",
                OPERADORES = "selecionar"
            });

            filtroJson.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "bairro",
                NOMEAMIGAVEL = "Bairro",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_bairros",
                OPERADORES = "selecionar"
            });

            filtroJson.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "responsavel",
                NOMEAMIGAVEL = "Responsável pela abertura",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, NOME FROM usuarios",
                OPERADORES = "selecionar"
            });

			// "fiscal" is labelled "Responsável", while "responsavel" is labelled "Responsável
			// pela abertura", matching the detail table's columns.
			filtroJson.AddFiltro(new FiltroDisponivel()
			{
				CAMPO = "fiscal",
				NOMEAMIGAVEL = "Responsável",
				TIPO = "texto",
				FILTRAR = "SELECT DISTINCT CODIGO, NOME FROM fiscais",
				OPERADORES = "selecionar"
			});

			filtroJson.AddFiltro(new FiltroDisponivel()
			{
				CAMPO = "prioridade",
				NOMEAMIGAVEL = "Prioridade",
				TIPO = "texto",
				FILTRAR = "SELECT DISTINCT PRIORIDADE FROM demandas",
				OPERADORES = "selecionar"
			});

			filtroJson.AddFiltro(new FiltroDisponivel()
			{
				CAMPO = "tipo_servico",
				NOMEAMIGAVEL = "Tipo de Serviço",
				TIPO = "texto",
				FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_tipo_servico",
				OPERADORES = "selecionar"
			});

            return filtroJson.GetJson();
        }

		/// <summary>
		/// This report has no PDF export; callers get NotSupportedException.
		/// </summary>
		public string GeneratePDF()
		{
		    throw new NotSupportedException();
		}

		/// <summary>
		/// This report has no Excel export; callers get NotSupportedException.
		/// </summary>
		public string GenerateExcel()
		{
		    throw new NotSupportedException();
		}

		/// <summary>
		/// Stores the width reduced by 25 pixels, for example 800 becomes 775, and GetData applies
		/// it to the chart.
		/// </summary>
		public void setTotalWidth(int width)
		{
			totalWidth = width - 25;
		}

        /// <summary>
        /// Appended to "graphDemandasMensais" to form the chart's element ID, for example "2" gives
        /// "graphDemandasMensais2".
        /// </summary>
        public void setGraphID(string id)
        {
            graphID = id;
        }
    }
}
