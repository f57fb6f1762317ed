/*
 * Builds a monthly task report for the current half-year: a line chart with one series per status,
 * a detail grid of the matching tasks, and the list of filters the user may apply. GetData and
 * GetDataDetalhamento both load tasks through getEspecifications, which turns the values held by
 * the shared IFiltro into one combined specification, so the same filters drive both views.
 * GetData passes each task to getMesStatus, which adds to a dictionary keyed by status and then by
 * month label; each status key then becomes one chart series. setTotalWidth and setGraphID are
 * only read while GetData builds the chart, so they must be called before it.
 */
using Dashboard.Contexto;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Components.Grid.Interfaces;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Specifications.Relatorios;
using Dashboard.Dominio.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using Trirand.Web.Mvc;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class TarefasMensais:Services
    {
        private IRepository<Tarefas> repositorio;
        private IFiltro _filtro;
        /// <summary>
        /// Chart width in pixels, set by setTotalWidth; stays 0 if that method is never called.
        /// </summary>
        private int totalWidth { get; set; }
        /// <summary>
        /// Appended to the chart ID so several charts on one page get distinct IDs; when null,
        /// concatenation yields just the base ID.
        /// </summary>
        private string graphID { get; set; }

        /// <summary>
        /// Leaves repositorio and _filtro unassigned, so GetData, GetDataDetalhamento and
        /// getEspecifications need the two-argument constructor.
        /// </summary>
        public TarefasMensais() { }

        public TarefasMensais(IRepository<Tarefas> repo, IFiltro filtro)
        {
            repositorio = repo;
            _filtro = filtro;
        }

        /// <summary>
        /// Retorna dados da consulta
        /// </summary>
        /// <param name="export">Se é uma exportação</param>
        /// <returns></returns>
        public IViewModel GetData(bool export = false)
        {   
            // Tasks already narrowed by every active filter plus the code-not-null rule from
            // getEspecifications.
            List<Tarefas> listTarefas = repositorio.Find(getEspecifications()).ToList();
            JQChart graphTarefasMensais = new JQChart();
            graphTarefasMensais.ID = "graphTarefasMensais" + this.graphID;
            // X-axis categories, which must use the same start month, format and order as the keys
            // getMesStatus creates, so that each series value lines up with its month.
            List<string> listMeses = new List<string>();
            //Lista de meses
            List<ChartSeriesSettings> listSeriesSetting = new List<ChartSeriesSettings>();
            //Cria lista de Séries, para cada status  existirá uma serie com uma lista de meses

            Dictionary<string, Dictionary<string, int>> dicTarefaStatusMes = new Dictionary<string, Dictionary<string, int>>();

            DateTime dtManutencao = DateTime.Now;
            // Starts on the first day of month 1 or 7, whichever begins the current half-year, and
            // stops after the current month because that first day at midnight is never later than
            // now; when the current month is 9, this gives three labels for months 7, 8 and 9.
            for (DateTime dtAux = (dtManutencao.Month <= 6 ? new DateTime(dtManutencao.Year, 1, 1) : new DateTime(dtManutencao.Year, 7, 1)); dtAux <= dtManutencao; dtAux = dtAux.AddMonths(1)) {
                listMeses.Add(dtAux.ToString("MMMM/yyyy").ToUpperInvariant());
            }
            //capturar meses, no qual varia do primeiro mês do semestre até o mês atual, com suas quantidades referentes
            foreach (Tarefas tarefa in listTarefas) {
                // getMesStatus changes the dictionary it receives and returns the same instance,
                // so counts accumulate across all tasks.
                dicTarefaStatusMes = getMesStatus(tarefa, dicTarefaStatusMes);
            }
            foreach (KeyValuePair<string, Dictionary<string, int>> pair in dicTarefaStatusMes)
            {
                // The status filter is checked again here because the dictionary also holds
                // AGENDADA, FINALIZADA and appointment statuses that the query filter does not
                // limit; with "selecionar" and value "A,B", only series A and B are kept, and
                // AGENDADA or FINALIZADA are dropped unless they are listed.
                if (_filtro.CampoContemValor("status"))
                {
                    string tipoFiltroStatus = _filtro.PegarTipoFiltro("status");
                    string valorStatus = this._filtro.PegarValorCampo("status");

                    if (tipoFiltroStatus.Equals("selecionar"))
                    {
                        if (!valorStatus.Split(',').ToList().Contains(pair.Key))
                            continue;
                    }
                }
                // Each inner dictionary was filled in month order by the same loop that built
                // listMeses, so its values are read in that order to form the series points.
                List<int> listIntAux = new List<int>();
                foreach (KeyValuePair<string, int> pair2 in pair.Value)
                {
                    listIntAux.Add(pair2.Value);
                }
                // lista que contém quantidades por mês do status específico
                listSeriesSetting.Add(new ChartSeriesSettings()
                {
                    Name = pair.Key,
                    Data = new List<ChartPoint>().FromCollection(listIntAux)
                    //Lista que é atualizada para criar cada série, com a ordem das quantidades que contém a lista de mês.
                });
            }
            graphTarefasMensais.XAxis = new List<ChartXAxisSettings>() { new ChartXAxisSettings() { Categories = listMeses } };
            // Y axis starts at 0 because the values are counts.
            graphTarefasMensais.YAxis = new List<ChartYAxisSettings>() { new ChartYAxisSettings() { Title = new ChartTitleSettings() { Text = "Quantidade" }, Min = 0 } };
            graphTarefasMensais.Title = new ChartTitleSettings() { Text = "Tarefas Mensais" };
            graphTarefasMensais.Series = listSeriesSetting;
            // Client-side formatter for the tooltip, showing the series name, the month category
            // and the count with no decimals.
            graphTarefasMensais.ToolTip = new ChartToolTipSettings() { Formatter = "function() {return this.series.name + '<br/>' + this.x + ': <b>'+ Highcharts.numberFormat(this.y, 0) +'</b>' ;}" };
            // Already reduced by 25 in setTotalWidth.
            graphTarefasMensais.Width = this.totalWidth;
            graphTarefasMensais.Type = ChartType.Line;
            graphTarefasMensais.ClassName = "graphTarefasMensais";
            // A click on a point opens the detail report, with the URL built from the
            // URL_APLICACAO application setting followed by "TarefasMensais/Detalhamento".
            graphTarefasMensais.PlotOptions = new ChartPlotOptionsSettings { Series = new ChartSeriesPlotSettings() { cursor = "pointer", events = new ChartPlotOptionsClientSideEvents() { Click = @"function (event) { 
    openNewReportFromGraph(event, '" + WebConfigurationManager.AppSettings["URL_APLICACAO"] + @"TarefasMensais/Detalhamento'); 
}" } } };

            // Wraps the chart with a title entry for the view.
            return new BaseViewModel(graphTarefasMensais) { dados = { { "Titulo", "Tarefas Mensais" } } };
        }

        /// <summary>
        /// Preenche dictionary com as quantidades por status (agendada, finalizada e status dos apontamentos) de acordo com a tarefa que está passando, e o mês em que cada evento ocorreu.
        /// </summary>
        /// <param name="tarefa">A tarefa a ser contabilizada</param>
        /// <param name="quantidatares">Quantidades por status e mês do semestre</param>
        /// <returns></returns>
        private Dictionary<string, Dictionary<string, int>> getMesStatus(Tarefas tarefa, Dictionary<string, Dictionary<string, int>> quantidatares)
        {
            // Computes the same half-year window as GetData, so the month keys here match the
            // chart categories, as long as both calls fall in the same month.
            DateTime dtManutencao = DateTime.Now;
            DateTime dtAux = (dtManutencao.Month <= 6 ? new DateTime(dtManutencao.Year, 1, 1) : new DateTime(dtManutencao.Year, 7, 1));
            // Each zero-filling loop below moves dtAux forward to the current month, so the start
            // is restored before every later block.
            DateTime dtAuxBackup = dtAux; //Data que guarda a referência a partir do 1º dia do semestre atual

            // Only the month number is compared, not the year, so a date from an earlier year can
            // pass this test; it is then discarded by the label check below, because the label
            // includes the year.
            if (tarefa.data_hora_inicio != null && tarefa.data_hora_inicio.Value.Month >= dtAux.Month)
            {
                // Adds the status the first time it is needed, pre-filled with 0 for every month
                // of the window, so months with no events still plot as 0.
                if (!quantidatares.ContainsKey("AGENDADA"))
                {
                    Dictionary<string, int> dicAux = new Dictionary<string, int>();
                    for (; dtAux <= dtManutencao; dtAux = dtAux.AddMonths(1))
                    {
                        dicAux.Add(dtAux.ToString("MMMM/yyyy").ToUpperInvariant(), 0);
                    }
                    quantidatares.Add("AGENDADA", dicAux);
                }

                // Convert.ToDateTime unwraps the nullable date, which the check above has already
                // shown to be non-null.
                string nomeMesInicio = Convert.ToDateTime(tarefa.data_hora_inicio).ToString("MMMM/yyyy").ToUpperInvariant();

                // Labels outside the window, such as a later month or a different year, have no
                // key and are not counted.
                if(quantidatares["AGENDADA"].ContainsKey(nomeMesInicio)){                 
                    quantidatares["AGENDADA"][nomeMesInicio] += 1;
                }
            }

            // Restores the start of the half-year after the AGENDADA loop may have advanced it.
            dtAux = dtAuxBackup;

            // Same counting as AGENDADA, but by the end date and under the key FINALIZADA.
            if (tarefa.data_hora_fim != null && tarefa.data_hora_fim.Value.Month >= dtAux.Month)
            {
                if (!quantidatares.ContainsKey("FINALIZADA"))
                {

                    Dictionary<string, int> dicAux = new Dictionary<string, int>();
                    for (; dtAux <= dtManutencao; dtAux = dtAux.AddMonths(1))
                    {

                        dicAux.Add(dtAux.ToString("MMMM/yyyy").ToUpperInvariant(), 0);
                    }
                    quantidatares.Add("FINALIZADA", dicAux);
                }

                string nomeMesFim = Convert.ToDateTime(tarefa.data_hora_fim).ToString("MMMM/yyyy").ToUpperInvariant();
                
                if(quantidatares["FINALIZADA"].ContainsKey(nomeMesFim)){                  
                    quantidatares["FINALIZADA"][nomeMesFim] += 1;
                }
            }

            // Each appointment is counted in the month of its own date, under its own status text,
            // so the number of series depends on which statuses occur in the data.
            foreach (TarefasApontamentos objAponts in tarefa.TarefasApontamentos)
            {
                // Reset for every appointment, because creating a new status key advances dtAux.
                dtAux = dtAuxBackup;

                if (objAponts.data.Month >= dtAux.Month)
                {
                    if (!quantidatares.ContainsKey(objAponts.status))
                    {

                        Dictionary<string, int> dicAux = new Dictionary<string, int>();
                        for (; dtAux <= dtManutencao; dtAux = dtAux.AddMonths(1))
                        {

                            dicAux.Add(dtAux.ToString("MMMM/yyyy").ToUpperInvariant(), 0);
                        }
                        quantidatares.Add(objAponts.status, dicAux);
                    }

                    string nomeMes = objAponts.data.ToString("MMMM/yyyy").ToUpperInvariant();
                    if (quantidatares[objAponts.status].ContainsKey(nomeMes))
                        quantidatares[objAponts.status][nomeMes] += 1;
                }
            }

            // Returns the same dictionary instance it was given, now updated.
            return quantidatares;
        }

        /// <summary>
        /// Retorna a tabela de detalhamento das tarefas
        /// </summary>
        /// <returns>Detalhamento em report</returns>
        public IViewModel GetDataDetalhamento()
        {
            // Uses the same specification as GetData, so the detail rows match the tasks behind
            // the chart.
            List<Tarefas> tarefas = repositorio.Find(getEspecifications()).ToList();
            
            Grid.Grid grid = new Grid.Grid();
            grid.CssClass = "tablePersonalBorda";
            grid.addAttributes("width", "100%");
            grid.emptyTableText = "Nenhuma tarefa encontrada com as definições especificadas";
            // Ten headers, one for each cell added to every row below.
            grid.addHeader(new List<string>() { "ID da tarefa", "Mês", "Macro Setor", "Região", "Setor ", "Bairro", "Equipe", "Responsável", "Status", "Quantidade de Fotos" });

            // Alternates row shading: the first row gets only the base class, the second also gets
            // trPersonalCinza, and so on.
            string cor = "";

            foreach (Tarefas tarefa in tarefas)
            {
                // Convert.ToDateTime with a null start date returns DateTime.MinValue, so the
                // month column then shows the first month's name. Fiscal is null-checked, but the
                // other related entities are read directly.
                grid.addRow(
                    new GridRow(new List<ICell>() { 
                        new GridTd(){ InnerHtml = tarefa.codigo.ToString() },
                        new GridTd(){ InnerHtml = Convert.ToDateTime(tarefa.data_hora_inicio).ToString("MMMM").ToUpperInvariant() },
                        new GridTd(){ InnerHtml = tarefa.MacroSetor.descricao },                        
                        new GridTd(){ InnerHtml = tarefa.Regiao.descricao },
                        new GridTd(){ InnerHtml = tarefa.Setor.descricao },
                        new GridTd(){ InnerHtml = tarefa.Bairro.descricao },
                        new GridTd(){ InnerHtml = tarefa.Equipe.descricao },
                        new GridTd(){ InnerHtml = tarefa.Fiscal != null ? tarefa.Fiscal.nome : string.Empty },
                        new GridTd(){ InnerHtml = tarefa.status },
                        new GridTd(){ InnerHtml = tarefa.qtd_fotos.ToString() }
                    })
                    { CssClass = cor + " trPersonalBorda1" }
                );
                // Toggles between the empty string and the grey class after each row.
                cor = string.IsNullOrEmpty(cor) ? "trPersonalCinza" : string.Empty;
            }           

            return new BaseViewModel(grid) { dados = { { "Titulo", "Detalhamento de Tarefas Mensais" } } };
        }

        /// <summary>
        /// Preenche especificações 
        /// </summary>
        /// <returns></returns>
        private IEspecificacao<Tarefas> getEspecifications()
        {
            // Every active filter below is combined with this base rule by And, so each filter can
            // only narrow the result.
            IEspecificacao<Tarefas> espec = EspecificacaoTarefas.CodigoNotNull();

            // Only the "igual" operator applies a month filter; it is paired with nomeStatus,
            // which is read even when that field has no value.
            if (_filtro.CampoContemValor("mes"))
            {
                string tipoFiltroMes = _filtro.PegarTipoFiltro("mes");
                string valorMes = this._filtro.PegarValorCampo("mes");
                string valorNomeStatus = this._filtro.PegarValorCampo("nomeStatus");
                 

                if (tipoFiltroMes.Equals("igual"))
                {                   
                    espec = espec.And(EspecificacaoTarefas.MesStatus(valorMes, valorNomeStatus));         
                }
            }

            // With "entre", tasks are limited to the two given dates; when the field is empty, the
            // default is tasks changed in the current half-year; with any other operator, no date
            // rule is added at all.
            if (_filtro.CampoContemValor("data_abertura"))
            {
                string tipoFiltroDataAbertura = _filtro.PegarTipoFiltro("data_abertura");
                string valorDataAbertura = this._filtro.PegarValorCampo("data_abertura");
                string ValorDataAberturaF = this._filtro.PegarValor2Campo("data_abertura");

                if (tipoFiltroDataAbertura.Equals("entre"))
                {
                    // Both values are parsed with the current culture, and text that cannot be
                    // parsed throws a FormatException.
                    espec = espec.And(EspecificacaoTarefas.DataEntre(Convert.ToDateTime(valorDataAbertura), Convert.ToDateTime(ValorDataAberturaF)));
                }
            }
            else
            {
                espec = espec.And(EspecificacaoTarefas.AlteradasSemestre());  
            }

            // Values are split on commas without trimming, so "A, B" yields "A" and " B".
            if (_filtro.CampoContemValor("status"))
            {
                string tipoFiltroTarefasCodigos = _filtro.PegarTipoFiltro("status");
                string valorTarefasCodigos = this._filtro.PegarValorCampo("status");

                if (tipoFiltroTarefasCodigos.Equals("selecionar"))
                {
                    List<string> listaTarefas = valorTarefasCodigos.Split(',').ToList();
                    espec = espec.And(EspecificacaoTarefas.ListaStatus(listaTarefas));
                }
            }

            // The macro sector, region, sector, neighbourhood, team and inspector filters follow
            // the same pattern: they act only with "selecionar", and they pass the comma-separated
            // codes to the matching list specification.
            if (_filtro.CampoContemValor("macro_setor"))
            {
                string tipoFiltroMacroSetor = _filtro.PegarTipoFiltro("macro_setor");
                string valorMacroSetor = this._filtro.PegarValorCampo("macro_setor");

                if (tipoFiltroMacroSetor.Equals("selecionar"))
                {
                    List<string> listaMacroSetor = valorMacroSetor.Split(',').ToList();
                    espec = espec.And(EspecificacaoTarefas.ListaMacroSetores(listaMacroSetor));
                }
            }

            if (_filtro.CampoContemValor("regiao"))
            {
                string tipoFiltroRegiao = _filtro.PegarTipoFiltro("regiao");
                string valorRegiao = this._filtro.PegarValorCampo("regiao");

                if (tipoFiltroRegiao.Equals("selecionar"))
                {
                    List<string> listaRegiao = valorRegiao.Split(',').ToList();
                    espec = espec.And(EspecificacaoTarefas.ListaRegioes(listaRegiao));
                }
            }

            if (_filtro.CampoContemValor("setor"))
            {
                string tipoFiltroSetor = _filtro.PegarTipoFiltro("setor");
                string valorSetor = this._filtro.PegarValorCampo("setor");

                if (tipoFiltroSetor.Equals("selecionar"))
                {
                    List<string> listaSetor = valorSetor.Split(',').ToList();
                    espec = espec.And(EspecificacaoTarefas.ListaSetores(listaSetor));
                }
            }

            if (_filtro.CampoContemValor("bairro"))
            {
                string tipoFiltroBairroCodigos = _filtro.PegarTipoFiltro("bairro");
                string valorBairroCodigos = this._filtro.PegarValorCampo("bairro");

                if (tipoFiltroBairroCodigos.Equals("selecionar"))
                {
                    List<string> listaBairros = valorBairroCodigos.Split(',').ToList();
                    espec = espec.And(EspecificacaoTarefas.ListaBairros(listaBairros));
                }
            }

            if (_filtro.CampoContemValor("equipe"))
            {
                string tipoFiltroEquipeCodigos = _filtro.PegarTipoFiltro("equipe");
                string valorEquipeCodigos = this._filtro.PegarValorCampo("equipe");

                if (tipoFiltroEquipeCodigos.Equals("selecionar"))
                {
                    List<string> listaEquipes = valorEquipeCodigos.Split(',').ToList();
                    espec = espec.And(EspecificacaoTarefas.ListaEquipes(listaEquipes));
                }
            }

            if (_filtro.CampoContemValor("fiscal"))
            {
                string tipoFiltroFiscaisCodigos = _filtro.PegarTipoFiltro("fiscal");
                string valorFiscaisCodigos = this._filtro.PegarValorCampo("fiscal");

                if (tipoFiltroFiscaisCodigos.Equals("selecionar"))
                {
                    List<string> listaFiscais = valorFiscaisCodigos.Split(',').ToList();
                    espec = espec.And(EspecificacaoTarefas.ListaFiscais(listaFiscais));
                }
            }

            return espec;
        }

        /// <summary>
        /// Preenche o filtro com os dados disponíveis
        /// </summary>
        /// <returns>Json de filtro</returns>
        public JsonResult GetFilter()
        {
            // Each entry describes one filter, and its CAMPO and OPERADORES values must match the
            // field names and operator strings that getEspecifications checks, or the chosen
            // filter has no effect.
            IFiltroJson Json = new FiltroJson();
            
            Json.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "data_abertura",
                NOMEAMIGAVEL = "Data de Abertura",
                TIPO = "data",
                OPERADORES = "entre"
            });

            // FILTRAR holds a SQL query that returns the options offered for this field.
            Json.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "status",
                NOMEAMIGAVEL = "Status",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT STATUS FROM Tarefas",
                OPERADORES = "selecionar"
            });

            Json.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "macro_setor",
                NOMEAMIGAVEL = "Macro Setor",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_macro_setores",
                OPERADORES = "selecionar"
            });

            Json.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "regiao",
                NOMEAMIGAVEL = "Região",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_regioes",
                OPERADORES = "selecionar"
            });

            Json.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "setor",
                NOMEAMIGAVEL = "Setor",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_setores",
                OPERADORES = "selecionar"
            });

            Json.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "bairro",
                NOMEAMIGAVEL = "Bairro",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_bairros",
                OPERADORES = "selecionar"
            });

            Json.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "equipe",
                NOMEAMIGAVEL = "Equipe",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM selveren_equipes",
                OPERADORES = "selecionar"
            });

            Json.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "fiscal",
                NOMEAMIGAVEL = "Responsável",
                TIPO = "texto",
                FILTRAR = "SELECT DISTINCT CODIGO, NOME FROM fiscais",
                OPERADORES = "selecionar"
            });

            // Serializes every registered filter description into one JSON result.
            return Json.GetJson();
        }

        /// <summary>
        /// Seta a largura total do gráfico
        /// </summary>
        /// <param name="width">Largura total</param>
        public void setTotalWidth(int width)
        {
            // Keeps the chart 25 pixels narrower than the given width: for example, 800 becomes
            // 775.
            totalWidth = width - 25;
        }

        /// <summary>
        /// Seta um id para que os gráficos sejam diferenciados
        /// </summary>
        /// <param name="id">Id do gráfico</param>
        public void setGraphID(string id)
        {
            // Stored and appended to the chart ID the next time GetData runs.
            this.graphID = id;
        }
    }
}
