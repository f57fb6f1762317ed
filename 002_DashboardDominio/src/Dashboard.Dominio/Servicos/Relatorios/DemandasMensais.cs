/*
 * Builds the monthly demands report. GetData turns the filtered demands into a column chart with
 * one series per status and one category per month of the current half-year. GetDataDetalhamento
 * lists the same filtered demands as an HTML grid. Both fetch their rows through
 * getEspecifications, which turns the values held by the injected IFiltro into an AND-combined
 * specification for the repository. getMesStatus adds each demand's counts to a shared
 * status→month→count dictionary that GetData then converts into series. GetFilter describes the
 * filters a client may set, and setTotalWidth and setGraphID only affect the chart if they are
 * called before GetData.
 */
using System;
using System.Collections.Generic;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Components.Grid.Interfaces;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Specifications.Relatorios;
using Dashboard.Dominio.ViewModel;
using Trirand.Web.Mvc;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Configuration;


namespace Dashboard.Dominio.Servicos.Relatorios
{
    /// <summary>
    /// Report service for demands; every report method uses the repository and filter passed to the
    /// two-argument constructor.
    /// </summary>
    public class DemandasMensais : Services
    {

        /// <summary>
        /// Source of Demandas rows; GetData and GetDataDetalhamento both query it with the
        /// specification built from _filtro.
        /// </summary>
        private IRepository<Demandas> repositorio;
        /// <summary>
        /// Holds the user's filter values; getEspecifications reads it, and GetData reads it again
        /// to hide status series that were not selected.
        /// </summary>
        private IFiltro _filtro;

        /// <summary>
        /// Chart width in pixels, set through setTotalWidth; stays 0 if that is never called.
        /// </summary>
        int totalWidth { get; set; }

        /// <summary>
        /// Suffix appended to the chart ID; set by setGraphID, and while null the ID is just the
        /// prefix.
        /// </summary>
        string graphID { get; set; }

        /// <summary>
        /// Leaves repositorio and _filtro null, so the report methods need an instance built with
        /// the other constructor.
        /// </summary>
        public DemandasMensais()
        {

        }

        /// <summary>
        /// Both dependencies are kept for the object's lifetime and shared by every report method.
        /// </summary>
        public DemandasMensais(IRepository<Demandas> repo, IFiltro filtro)
        {
            repositorio = repo;
            _filtro = filtro;
        }


        /// <summary>
        /// Builds a column chart whose categories are the months from the start of the current
        /// half-year (January or July) through the current month, with one series per status
        /// holding one count per month. Example: in September the categories are July, August and
        /// September of this year, and a demand opened in August adds 1 to the 'NAO ATRIBUIDA'
        /// series at August.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            // Loads the filtered demands once; getMesStatus then walks each one and its
            // DemandasApontamentos in memory.
            var list = repositorio.Find(getEspecifications()).ToList();

            var graph = new JQChart();
            // For example, setGraphID("2") gives the ID 'graphDemandasMensais2'.
            graph.ID = "graphDemandasMensais" + graphID;

            var categoriesString = new List<string>();
            var series = new List<ChartSeriesSettings>();
            var mesStatus = new Dictionary<string, Dictionary<string, int>>();
            
            DateTime date = DateTime.Now;
            // Starts at the 1st of January when the current month is 1–6, otherwise at the 1st of
            // July, and steps one month at a time up to the current month.
            for (DateTime datea = (date.Month <= 6 ? new DateTime(date.Year, 1, 1) : new DateTime(date.Year, 7, 1)); datea.Year == date.Year && datea.Month <= date.Month; datea = datea.AddMonths(1))
            {
                // Labels use the current culture's month name and the year, upper-cased; they must
                // match the keys getMesStatus builds with the same format.
                categoriesString.Add(datea.ToString("MMMM/yyyy").ToUpperInvariant());

            }

            // Every call adds to the same dictionary, so counts from all demands accumulate, and
            // series follow the order in which each status is first added.
            foreach (var item in list)
            {
                mesStatus = getMesStatus(item, mesStatus);
            }

            foreach (KeyValuePair<string, Dictionary<string, int>> keyValue in mesStatus)
            {
                // When a 'selecionar' status filter is set, series whose status is not in the
                // comma-separated list are dropped. The comparison is exact, so 'NAO ATRIBUIDA',
                // 'ABERTA' and 'FINALIZADA' appear only if the list holds those exact strings.
                if (_filtro.CampoContemValor("status"))
                {
                    string operador = _filtro.PegarTipoFiltro("status");
                    string valor = _filtro.PegarValorCampo("status");

                    if (operador.Equals("selecionar"))
                    {
                        List<string> listaValores = valor.Split(',').ToList();
                        if (!listaValores.Contains(keyValue.Key))
                        {
                            continue;
                        }
                    }
                }
                // Each month map was filled in the same month sequence that built
                // categoriesString, and its values are read in enumeration order to give one point
                // per category.
                var intList = new List<int>();
                foreach (KeyValuePair<string, int> monthQuantity in keyValue.Value)
                {
                    intList.Add(monthQuantity.Value);
                }
                // The series name is the status key, and its points are that status's month
                // counts.
                series.Add(new ChartSeriesSettings
                {
                    Name = keyValue.Key,
                    Data = new List<ChartPoint>().FromCollection(intList)
                });
            }

            graph.XAxis = new List<ChartXAxisSettings>() 
            { 
                new ChartXAxisSettings
                { 
                    Categories = categoriesString
                } 
            };

            // The Y axis starts at 0 because counts only start at zero and are incremented.
            graph.YAxis = new List<ChartYAxisSettings>()
            {
                new ChartYAxisSettings
                {
                    Title = new ChartTitleSettings
                    {
                        Text = "Quantidade"
                    },
                    Min = 0
                }
            };
           
            graph.Title = new ChartTitleSettings { Text = "Demandas Mensais" };

            graph.Series = series;

            // Highcharts tooltip showing the series (status) name, the category label and the
            // count with no decimals.
            graph.ToolTip = new ChartToolTipSettings
            {
                Formatter = "function() {"
                            + "return this.series.name + '<br/>' + this.x + ': <b>'"
                            + "+ Highcharts.numberFormat(this.y, 0) +'</b>' ;" + "}"
            };
            // Equals the width passed to setTotalWidth minus 25.
            graph.Width = totalWidth;
            graph.Type = ChartType.Column;
            graph.ClassName = "graphDemandasMensais";

            // Clicking a column calls the page's openNewReportFromGraph with the event and a
            // detail URL, built from the app setting named by Util.GetRequisicaoInterna followed
            // by 'DemandasMensais/Detalhamento'.
            graph.PlotOptions = new ChartPlotOptionsSettings
            {
                Series = new ChartSeriesPlotSettings
                {
                    cursor = "pointer",
                    events = new ChartPlotOptionsClientSideEvents
                    {
                        Click = "function (event) { "
                            + "\r\n    openNewReportFromGraph(event, '" + WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + "DemandasMensais/Detalhamento'); " + "\r\n}",
                    }
                }
            };

            // Titulo travels with the chart in the view model's dados.
            return new BaseViewModel(graph) { dados = { { "Titulo", "Demandas Mensais" } } };
        }

        /// <summary>
        /// Adds one demand's contributions to quantidadeMes and returns that same dictionary. The
        /// opening, assignment and closing dates count under the fixed statuses 'NAO ATRIBUIDA',
        /// 'ABERTA' and 'FINALIZADA', and each apontamento counts under its own status. The first
        /// time a status passes the month test, its month map is created with a zero for each month
        /// of the current half-year.
        /// </summary>
        private Dictionary<string, Dictionary<string, int>> getMesStatus(Demandas demanda, Dictionary<string, Dictionary<string, int>> quantidadeMes)
        {
            DateTime date = DateTime.Now;
            // The loops that seed a new status advance dateSemestre, so it is copied here and
            // restored before each later month test. Without the reset, the next test would
            // compare against the month after the current one.
            DateTime dateSemestre = (date.Month <= 6 ? new DateTime(date.Year, 1, 1) : new DateTime(date.Year, 7, 1));
            DateTime dateSemestreBackup = dateSemestre;

            // Only the month is compared, not the year. With a July start, an opening in August of
            // a past year passes this test and may seed the 'NAO ATRIBUIDA' map with zeros, but it
            // is not counted because its month/year key is absent.
            if (demanda.data_abertura != null && System.Convert.ToDateTime(demanda.data_abertura).Month >= dateSemestre.Month)
            {
                string status = "NAO ATRIBUIDA";
                if (!quantidadeMes.ContainsKey(status))
                {
                    Dictionary<string, int> monthQuantity = new Dictionary<string, int>();
                    for (; dateSemestre.Year == date.Year && dateSemestre.Month <= date.Month; dateSemestre = dateSemestre.AddMonths(1))
                    {
                        monthQuantity.Add(dateSemestre.ToString("MMMM/yyyy").ToUpperInvariant(), 0);
                    }
                    quantidadeMes.Add(status, monthQuantity);
                }
                string monthDemanda = System.Convert.ToDateTime(demanda.data_abertura).ToString("MMMM/yyyy").ToUpperInvariant();
                // Keys carry the year and only cover months up to now, so any date outside this
                // year's current half-year is skipped here.
                if (quantidadeMes[status].ContainsKey(monthDemanda))
                {
                    quantidadeMes[status][monthDemanda] += 1;
                }

            }
            // Restores the semester start that the seeding loop may have moved.
            dateSemestre = dateSemestreBackup;

            // Same steps as above for the assignment date, counted as 'ABERTA'.
            if (demanda.data_atribuido != null && System.Convert.ToDateTime(demanda.data_atribuido).Month >= dateSemestre.Month)
            {
                string status = "ABERTA";
                if (!quantidadeMes.ContainsKey(status))
                {
                    Dictionary<string, int> monthQuantity = new Dictionary<string, int>();
                    for (; dateSemestre.Year == date.Year && dateSemestre.Month <= date.Month; dateSemestre = dateSemestre.AddMonths(1))
                    {
                        monthQuantity.Add(dateSemestre.ToString("MMMM/yyyy").ToUpperInvariant(), 0);
                    }
                    quantidadeMes.Add(status, monthQuantity);
                }
                string monthDemanda = System.Convert.ToDateTime(demanda.data_atribuido).ToString("MMMM/yyyy").ToUpperInvariant();
                if (quantidadeMes[status].ContainsKey(monthDemanda))
                {
                    quantidadeMes[status][monthDemanda] += 1;
                }

            }
            dateSemestre = dateSemestreBackup;

            // Same steps for the closing date, counted as 'FINALIZADA'.
            if (demanda.data_fechamento != null && System.Convert.ToDateTime(demanda.data_fechamento).Month >= dateSemestre.Month)
            {
                string status = "FINALIZADA";
                if (!quantidadeMes.ContainsKey(status))
                {
                    Dictionary<string, int> monthQuantity = new Dictionary<string, int>();
                    for (; dateSemestre.Year == date.Year && dateSemestre.Month <= date.Month; dateSemestre = dateSemestre.AddMonths(1))
                    {
                        monthQuantity.Add(dateSemestre.ToString("MMMM/yyyy").ToUpperInvariant(), 0);
                    }
                    quantidadeMes.Add(status, monthQuantity);
                }
                string monthDemanda = System.Convert.ToDateTime(demanda.data_fechamento).ToString("MMMM/yyyy").ToUpperInvariant();
                if (quantidadeMes[status].ContainsKey(monthDemanda))
                {
                    quantidadeMes[status][monthDemanda] += 1;
                }

            }

            // Each apontamento counts once under its own status, so one demand can add to several
            // series, and to the same series more than once.
            foreach (DemandasApontamentos apontamento in demanda.DemandasApontamentos)
            {
                // Reset inside the loop because seeding a new status in an earlier pass moved
                // dateSemestre forward.
                dateSemestre = dateSemestreBackup;

                // apontamento.data is used directly, without the null check applied to the three
                // demand dates.
                if (apontamento.data.Month >= dateSemestre.Month)
                {
                    if (!quantidadeMes.ContainsKey(apontamento.status))
                    {
                        Dictionary<string, int> monthQuantity = new Dictionary<string, int>();
                        for (; dateSemestre.Year == date.Year && dateSemestre.Month <= date.Month; dateSemestre = dateSemestre.AddMonths(1))
                        {
                            monthQuantity.Add(dateSemestre.ToString("MMMM/yyyy").ToUpperInvariant(), 0);
                        }
                        quantidadeMes.Add(apontamento.status, monthQuantity);
                    }
                    string monthDemanda = apontamento.data.ToString("MMMM/yyyy").ToUpperInvariant();
                    if (quantidadeMes[apontamento.status].ContainsKey(monthDemanda))
                    {
                        quantidadeMes[apontamento.status][monthDemanda] += 1;
                    }
                }
            }
            return quantidadeMes;
        }

        /// <summary>
        /// Lists the same filtered demands as the chart, one row per demand, with 13 cells matching
        /// the 13 headers below.
        /// </summary>
        public IViewModel GetDataDetalhamento()
        {

            var list = repositorio.Find(getEspecifications()).ToList();

            var grid = new Grid.Grid
            {
                CssClass = "tablePersonalBorda",
            };

            grid.addAttributes("width", "100%");
            grid.emptyTableText = "Nenhuma demanda encontrada com as definições especificadas";
            grid.addHeader(new List<string>
            {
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
            // Alternates between empty and 'trPersonalCinza' after each row, so rows get '
            // trPersonalBorda1' and 'trPersonalCinza trPersonalBorda1' in turn.
            string color = "";


            foreach (Demandas demanda in list.ToList())
            {
                // Text fields are HTML-encoded because they go into InnerHtml. Responsavel and
                // Fiscal become empty when null, while TipoServico, MacroSetor, Regiao, Setor and
                // Bairro are read directly, so each demand must have them loaded. The Mês column
                // shows only the month name of data_abertura, without the year.
                grid.addRow(new GridRow(new List<ICell>() 
                    { 
                        new GridTd(){InnerHtml = demanda.codigo.ToString()},
                        new GridTd(){InnerHtml = System.Convert.ToDateTime(demanda.data_abertura ).ToString("MMMM").ToUpperInvariant()},
                        new GridTd(){InnerHtml = HttpUtility.HtmlEncode(demanda.origem)},
                        new GridTd(){InnerHtml = demanda.Responsavel != null? HttpUtility.HtmlEncode(demanda.Responsavel.NOME) : string.Empty},
                        new GridTd(){InnerHtml = HttpUtility.HtmlEncode(demanda.TipoServico.descricao)},
                        new GridTd(){InnerHtml = HttpUtility.HtmlEncode(demanda.MacroSetor.descricao)},
                        new GridTd(){InnerHtml = HttpUtility.HtmlEncode(demanda.Regiao.descricao)},
                        new GridTd(){InnerHtml = HttpUtility.HtmlEncode(demanda.Setor.descricao)},
                        new GridTd(){InnerHtml = HttpUtility.HtmlEncode(demanda.Bairro.descricao)},
                        new GridTd(){InnerHtml = demanda.Fiscal != null? HttpUtility.HtmlEncode(demanda.Fiscal.nome) : string.Empty},
                        new GridTd(){InnerHtml = HttpUtility.HtmlEncode(demanda.prioridade)},
                        new GridTd(){InnerHtml = HttpUtility.HtmlEncode(demanda.status)},
                        new GridTd(){InnerHtml = demanda.qtd_fotos.ToString()}
                    })
                    { 
                        CssClass = color + " trPersonalBorda1",
                    }
                );
                color = string.IsNullOrEmpty(color) ? "trPersonalCinza" : string.Empty;
            }
            return new BaseViewModel(grid) { dados = { { "Titulo", "Detalhamento de Demandas Mensais" } } };
        }

        /// <summary>
        /// Starts from CodigoNotNull and ANDs one specification per recognised filter; a filter
        /// whose operator is not the expected 'igual', 'entre' or 'selecionar' adds nothing.
        /// </summary>
        private IEspecificacao<Demandas> getEspecifications()
        {
            IEspecificacao<Demandas> specification = EspecificacaoDemandas.CodigoNotNull();

            // 'mes' with 'igual' narrows by month together with the 'nomeStatus' value through
            // MesStatus.
            if (_filtro.CampoContemValor("mes"))
            {
                string operador = _filtro.PegarTipoFiltro("mes");
                string valor = _filtro.PegarValorCampo("mes");
                string valorStatus = _filtro.PegarValorCampo("nomeStatus");
                if (operador.Equals("igual"))
                {
                    specification = specification.And(EspecificacaoDemandas.MesStatus(valor, valorStatus));
                }
            }

            // When a 'data_abertura' filter is present, only an 'entre' range is applied;
            // AlteradasSemestre is used only when no such filter exists, so a present filter with
            // another operator adds neither. Both bounds go through Convert.ToDateTime, which
            // throws on text it cannot parse.
            if (_filtro.CampoContemValor("data_abertura"))
            {
                string operador = _filtro.PegarTipoFiltro("data_abertura");
                string valor = _filtro.PegarValorCampo("data_abertura");
                string valor2 = _filtro.PegarValor2Campo("data_abertura");

                if (operador.Equals("entre"))
                {
                    specification = specification.And(EspecificacaoDemandas.DataEntre(Convert.ToDateTime(valor), Convert.ToDateTime(valor2)));
                }
            }
            else
            {
                specification = specification.And(EspecificacaoDemandas.AlteradasSemestre());
            }

            // The status list narrows the query here, and GetData also hides the series that were
            // not selected.
            if (_filtro.CampoContemValor("status"))
            {
                string operador = _filtro.PegarTipoFiltro("status");
                string valor = _filtro.PegarValorCampo("status");

                if (operador.Equals("selecionar"))
                {
                    // Values are split on commas as they are, without trimming; every list filter
                    // below uses the same split.
                    List<string> listaValores = valor.Split(',').ToList();
                    specification = specification.And(EspecificacaoDemandas.ListaStatus(listaValores));
                }
            }

            if (_filtro.CampoContemValor("macro_setor"))
            {
                string operador = _filtro.PegarTipoFiltro("macro_setor");
                string valor = _filtro.PegarValorCampo("macro_setor");

                if (operador.Equals("selecionar"))
                {
                    List<string> listaValores = valor.Split(',').ToList();
                    specification = specification.And(EspecificacaoDemandas.ListaMacroSetores(listaValores));
                }
            }

            if (_filtro.CampoContemValor("regiao"))
            {
                string operador = _filtro.PegarTipoFiltro("regiao");
                string valor = _filtro.PegarValorCampo("regiao");

                if (operador.Equals("selecionar"))
                {
                    List<string> listaValores = valor.Split(',').ToList();
                    specification = specification.And(EspecificacaoDemandas.ListaRegioes(listaValores));
                }
            }

            if (_filtro.CampoContemValor("setor"))
            {
                string operador = _filtro.PegarTipoFiltro("setor");
                string valor = _filtro.PegarValorCampo("setor");

                if (operador.Equals("selecionar"))
                {
                    List<string> listaValores = valor.Split(',').ToList();
                    specification = specification.And(EspecificacaoDemandas.ListaSetores(listaValores));
                }
            }

            if (_filtro.CampoContemValor("bairro"))
            {
                string operador = _filtro.PegarTipoFiltro("bairro");
                string valor = _filtro.PegarValorCampo("bairro");

                if (operador.Equals("selecionar"))
                {
                    List<string> listaValores = valor.Split(',').ToList();
                    specification = specification.And(EspecificacaoDemandas.ListaBairros(listaValores));
                }
            }

            if (_filtro.CampoContemValor("responsavel"))
            {
                string operador = _filtro.PegarTipoFiltro("responsavel");
                string valor = _filtro.PegarValorCampo("responsavel");

                if (operador.Equals("selecionar"))
                {
                    List<string> listaValores = valor.Split(',').ToList();
                    specification = specification.And(EspecificacaoDemandas.ListaResponsaveis(listaValores));
                }
            }

            if (_filtro.CampoContemValor("fiscal"))
            {
                string operador = _filtro.PegarTipoFiltro("fiscal");
                string valor = _filtro.PegarValorCampo("fiscal");

                if (operador.Equals("selecionar"))
                {
                    List<string> listaValores = valor.Split(',').ToList();
                    specification = specification.And(EspecificacaoDemandas.ListaFiscais(listaValores));
                }
            }

            if (_filtro.CampoContemValor("prioridade"))
            {
                string operador = _filtro.PegarTipoFiltro("prioridade");
                string valor = _filtro.PegarValorCampo("prioridade");

                if (operador.Equals("selecionar"))
                {
                    List<string> listaValores = valor.Split(',').ToList();
                    specification = specification.And(EspecificacaoDemandas.ListaPrioridade(listaValores));
                }
            }

            if (_filtro.CampoContemValor("tipo_servico"))
            {
                string operador = _filtro.PegarTipoFiltro("tipo_servico");
                string valor = _filtro.PegarValorCampo("tipo_servico");

                if (operador.Equals("selecionar"))
                {
                    List<string> listaValores = valor.Split(',').ToList();
                    specification = specification.And(EspecificacaoDemandas.ListaTipoServico(listaValores));
                }
            }

            return specification;
        }

        /// <summary>
        /// Describes the filters a client can set: field key, display name, type, allowed operators
        /// and, for list filters, the SQL whose rows supply the choices. The CAMPO keys are the
        /// ones getEspecifications reads; 'mes' and 'nomeStatus' are not offered here.
        /// </summary>
        public JsonResult GetFilter()
        {
            IFiltroJson jsonRetorno = new FiltroJson();
            jsonRetorno.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "data_abertura",
                NOMEAMIGAVEL = "Data de Abertura",
                TIPO = "data",
                OPERADORES = "entre"
            });
            jsonRetorno.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "status",
                NOMEAMIGAVEL = "Status",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT STATUS FROM demandas",
                OPERADORES = "selecionar"
            });
            jsonRetorno.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "macro_setor",
                NOMEAMIGAVEL = "Macro Setor",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_macro_setores",
                OPERADORES = "selecionar"
            });
            jsonRetorno.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "regiao",
                NOMEAMIGAVEL = "Região",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_regioes",
                OPERADORES = "selecionar"
            });
            jsonRetorno.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "setor",
                NOMEAMIGAVEL = "Setor",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_setores",
                OPERADORES = "selecionar"
            });
            jsonRetorno.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "bairro",
                NOMEAMIGAVEL = "Bairro",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_bairros",
                OPERADORES = "selecionar"
            });
            jsonRetorno.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "responsavel",
                NOMEAMIGAVEL = "Responsável pela abertura",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, NOME FROM usuarios",
                OPERADORES = "selecionar"
            });
            jsonRetorno.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "fiscal",
                NOMEAMIGAVEL = "Responsável",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, NOME FROM fiscais",
                OPERADORES = "selecionar"
            });
            jsonRetorno.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "prioridade",
                NOMEAMIGAVEL = "Prioridade",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT PRIORIDADE FROM demandas",
                OPERADORES = "selecionar"
            });
            jsonRetorno.AddFiltro(new FiltroDisponivel
            {
                CAMPO = "tipo_servico",
                NOMEAMIGAVEL = "Tipo de Serviço",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_tipo_servico",
                OPERADORES = "selecionar"
            });
            return jsonRetorno.GetJson();
        }

        /// <summary>
        /// Stores the given width minus 25 as the chart width; for example, 1000 gives 975.
        /// </summary>
        public void setTotalWidth(int width)
        {
            totalWidth = width - 25;
        }

        /// <summary>
        /// Must be set before GetData, which reads it when naming the chart.
        /// </summary>
        public void setGraphID(string id)
        {
            graphID = id;
        }
    }
}
