/*
 * Builds a per-trip analytic report of executed sectors and exports it to Excel or PDF. GetData
 * filters setores_realizados with a WHERE clause from MontarWhereDataExecucao, which combines a
 * date mode with the operation, sector and vehicle lists taken from the filter. For each sector
 * row it then reads that row's tabelas_repositorio records in time order and splits them into
 * trips, each ending at a "PES" record, adding one grid row per trip. GenerateExcel and
 * GeneratePDF call GetData(true) and return the generated file's URL path. GetParams and LoadDados
 * fill the filter combos, restricted by the filter's company list; every query goes through the
 * context and filter given to the constructor.
 */
using System.Collections.Generic;
using System;
using System.Linq;
using System.Web;
using System.Data.Entity;
using System.Web.Mvc;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using Dashboard.Dominio.Components;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    using Grid = Dashboard.Dominio.Components.Grid;

    /// <summary>
    /// Implements Interfaces.Services; GetDataDetalhamento, GetFilter and setGraphID throw
    /// NotImplementedException, so callers of those members through the interface get an exception.
    /// </summary>
    public class SetorAnaliticoPorRotaVeiculoService : Interfaces.Services
    {

        /// <summary>
        /// Used for every raw SQL query in this class through Database.SqlQuery.
        /// </summary>
        private DbContext context;
        /// <summary>
        /// Receives the concrete Filtro from the constructor and supplies the date mode and the
        /// JSON arrays of selected companies, operations, sectors and vehicles.
        /// </summary>
        private IFiltro filtro;


        /// <summary>
        /// Written only by setTotalWidth, as the given width minus 25.
        /// </summary>
        private int totalWidth { get; set; }
        public SetorAnaliticoPorRotaVeiculoService(DbContext context, Filtro filtro)
        {
            this.context = context;
            this.filtro = filtro;
        }

        public string GenerateExcel()
        {

            // The cast throws InvalidCastException if the page model returned by GetData does not
            // implement IBaseViewModel.
            var viewModel = (IBaseViewModel)this.GetData(true);

            // "SetorAnaliticoPorRotaVeiculo" is the same name that GeneratePDF passes to
            // setFileName.
            Excel excel = new Excel(viewModel, "SetorAnaliticoPorRotaVeiculo", "", true, filtro, null, true);
            excel.GenerateExcel();

            return excel.GetUrlPath();
        }

        public string GeneratePDF()
        {
            var viewModel = (IBaseViewModel)this.GetData(true);

            List<IHtmlString> assets = new List<IHtmlString>();

            string title = "Analítico de Setores por Viagem";

            // The tableAllBorders class matches grid.CssClass set in GetData. The table draws only
            // its top and left borders and each cell draws its right and bottom ones, so with
            // border-collapse every cell ends up fully boxed without doubled lines.
            string css = @"
.tableAllBorders {
    border-collapse: collapse;
    border-spacing: 0;
    border-top-color: #609ECD;
    border-top-width: 1px;
    border-top-style: solid;
    border-left-color: #609ECD;
    border-left-width: 1px;
    border-left-style: solid;
    width: 100%;
}

.tableAllBorders td {
    border-collapse: collapse;
    border-spacing: 0;
    border-right-color: #609ECD;
    border-right-width: 1px;
    border-right-style: solid;
    border-bottom-color: #609ECD;
    border-bottom-width: 1px;
    border-bottom-style: solid;
    padding: 4px;
    font-size: 8px;
}

.divData {
    margin-top: 2px;
    margin-bottom: 10px;
    font-size: 10px;
}";

            // The PDF component is built from the assets list, which stays empty here.
            PDF pdf = new PDF(assets);
            // Orientation, CSS, file name and header are all set before GeneratePdf runs;
            // GetUrlPath is read only after that call.
            pdf.setOrientation("portrait");
            pdf.AddCss(css);
            pdf.setFileName("SetorAnaliticoPorRotaVeiculo");
            pdf.setHeader(title);
            pdf.GeneratePdf();

            return pdf.GetUrlPath();


        }

        /// <summary>
        /// Returns a single page holding one grid, with the raw sector list and a title attached as
        /// extra data.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            List<IBaseViewModel> viewModels = new List<IBaseViewModel>();
            string titulo = "Relatorio Analítico de Setores por Viagem";

            List<object> parametros = new List<object>();
            // Each value the filter supplies is appended to parametros and referenced as @p0, @p1…
            // in the order added, so the array handed to SqlQuery lines up with the placeholders.
            // In the query below, TEMPO_TOTAL uses NOW() when DATAHORA_FIM is null. IMPRODUTIVO is
            // total seconds minus productive seconds: a total of 02:00:00 with 4500 productive
            // seconds gives 01:15:00 productive and 00:45:00 unproductive. KM_IMPRODUTIVO_TOTAL is
            // KM_TOTAL minus KM_PRODUTIVO_TOTAL, with nulls counted as 0.
            string wherePadrao = this.WhereDataExecucao(parametros);

            //Consulta inicial na tabela setores_realizados, onde temos todos os dados
            List<setoresRealizados> listSetoresRealizados = context.Database.SqlQuery<setoresRealizados>(@"SELECT sr.CODIGO, sr.CONTROLE, s.APELIDO APELIDOSETOR, v.IDENTIFICADOR IDENTIFICADORVEICULO, v.DESCRICAO MODELOVEICULO, sr.DATA_EXECUCAO, 
                                                                                                   sr.AGENDA, TIMEDIFF(COALESCE(sr.DATAHORA_FIM, NOW()), sr.DATAHORA_INICIO) TEMPO_TOTAL, SEC_TO_TIME(COALESCE(TEMPO_PRODUTIVO_TOTAL, 0)) TEMPO_PRODUTIVO_TOTAL, 
	                                                                                               SEC_TO_TIME(TIME_TO_SEC(TIMEDIFF(COALESCE(sr.DATAHORA_FIM, NOW()), sr.DATAHORA_INICIO)) - COALESCE(TEMPO_PRODUTIVO_TOTAL, 0)) IMPRODUTIVO, COALESCE(sr.KM_TOTAL, 0) KM_TOTAL, 
	                                                                                               COALESCE(sr.KM_PRODUTIVO_TOTAL, 0) KM_PRODUTIVO_TOTAL,  COALESCE(sr.KM_TOTAL, 0) - COALESCE(sr.KM_PRODUTIVO_TOTAL, 0) KM_IMPRODUTIVO_TOTAL, sr.CHAVE_ESTRANGEIRA FROM setores_realizados sr 
                                                                                            LEFT JOIN veiculos v ON v.CODIGO = sr.CODIGOVEICULO
                                                                                            LEFT JOIN setores s ON s.CODIGO = sr.CODIGOSETOR
                                                                                            WHERE " + wherePadrao, parametros.ToArray()).ToList();
            // global:: selects the top-level Grid namespace for the grid object, while GridRow and
            // GridTd below go through the Grid alias declared at the top of the namespace.
            global::Grid.Grid grid = new global::Grid.Grid();
            grid.gridName = "Analítico de Setores por Viagem";
            grid.CssClass = "tableAllBorders";
            grid.addAttributes("width", "100%");
            // The header row is added once, just before the first sector's rows, so a query with
            // no results leaves the grid without a header.
            bool primeiro = false;
            foreach (var setor in listSetoresRealizados)
            {
                if (!primeiro)
                {
                    var head = new Grid.GridRow();
                    head.CssClass = "trDestaque";
                    head.AddCell(new Grid.GridTd() { InnerHtml = "Controle", Align = "Left", CssClass="tdTitulo1" });
                    head.AddCell(new Grid.GridTd() { InnerHtml = "Apelido Setor", Align = "Left" });
                    head.AddCell(new Grid.GridTd() { InnerHtml = "Identificador", Align = "Left" });
                    head.AddCell(new Grid.GridTd() { InnerHtml = "Modelo Veiculo", Align = "Left" });
                    head.AddCell(new Grid.GridTd() { InnerHtml = "Data Execução", Align = "Center" });
                    head.AddCell(new Grid.GridTd() { InnerHtml = "Agenda", Align = "Left" });
                    head.AddCell(new Grid.GridTd() { InnerHtml = "Tempo Total", Align = "Center" });
                    head.AddCell(new Grid.GridTd() { InnerHtml = "Tempo Improdutivo", Align = "Center" });
                    head.AddCell(new Grid.GridTd() { InnerHtml = "Tempo Produtivo", Align = "Center" });
                    head.AddCell(new Grid.GridTd() { InnerHtml = "KM Total", Align = "Center" });
                    head.AddCell(new Grid.GridTd() { InnerHtml = "KM Improdutivo", Align = "Center" });
                    head.AddCell(new Grid.GridTd() { InnerHtml = "KM Produtivo", Align = "Center" });
                    head.AddCell(new Grid.GridTd() { InnerHtml = "Viagem", Align = "Center" });
                    head.AddCell(new Grid.GridTd() { InnerHtml = "Peso Liquido", Align = "Center" });
                    head.AddCell(new Grid.GridTd() { InnerHtml = "Tempo Viagem", Align = "Center" });
                    head.AddCell(new Grid.GridTd() { InnerHtml = "Tempo Improd.Viagem", Align = "Center" });
                    head.AddCell(new Grid.GridTd() { InnerHtml = "Tempo Prod.Viagem", Align = "Center" });
                    head.AddCell(new Grid.GridTd() { InnerHtml = "KM Viagem", Align = "Center" });
                    head.AddCell(new Grid.GridTd() { InnerHtml = "KM Imprd.Viagem", Align = "Center" });
                    head.AddCell(new Grid.GridTd() { InnerHtml = "KM Prod.Viagem", Align = "Center" });
                    grid.addRow(head);
                    primeiro = true;
                }

                // One extra query runs per sector row, ordered by DATAHORA so that trip boundaries
                // follow time. Concatenating with "" passes the key as a string and turns a null
                // key into "".
                List<tabelaRepositorio> listTabelaRepositorio = context.Database.SqlQuery<tabelaRepositorio>(@"SELECT * from  tabelas_repositorio WHERE CHAVE_ESTRANGEIRA = @p0 ORDER BY DATAHORA", setor.Chave_Estrangeira + "").ToList();

                // Per-sector trip state. setar marks that the next record opens a trip, marcouCol
                // that a "COL" interval is open, and lancaLinha that the current record closed a
                // trip. dataNumerica numbers trips from 1 within each sector.
                bool setar = true;
                bool marcouCol = false;
                bool lancaLinha = false;
                DateTime data_inicio = DateTime.Now;
                DateTime dataTeParaPeso = DateTime.Now;
                TimeSpan tTotalViagem = DateTime.Now - DateTime.Now;
                TimeSpan tTotalViagemImp = TimeSpan.FromSeconds(0);
                float kmInicio = 0;
                float kmTotal = 0;
                float kpInicioTeParaPeso = 0;
                float kmTotalPeso = 0;
                int dataNumerica = 1;
                int pesoLiquido = 0;

                foreach(var s in listTabelaRepositorio)
                {
                    // Runs on the sector's first record and on the first record after each emitted
                    // trip; it fixes the trip's start time and odometer.
                    if (setar) {
                        data_inicio = s.DataHora;
                        kmInicio = s.Hodometro;
                        setar = false;
                    }

                    // A "COL" record opens an interval, and the next non-"COL" record closes it,
                    // adding its distance to kmTotalPeso and its time to tTotalViagemImp. For
                    // example, COL at 10:00 with odometer 100, then the next record at 10:20 with
                    // 112, adds 12 km and 00:20:00. With consecutive "COL" records, the last one
                    // sets the start. Because this block runs before the "PES" check, a "PES"
                    // record that directly follows "COL" closes the interval and counts in that
                    // same trip.
                    if (s.Tipo_Flag_ValorValido != null && s.Tipo_Flag_ValorValido.Trim().ToUpper().Equals("COL"))
                    {
                        dataTeParaPeso = s.DataHora;
                        kpInicioTeParaPeso = s.Hodometro;
                        marcouCol = true;
                    }
                    else if (marcouCol)
                    {
                        kmTotalPeso += s.Hodometro - kpInicioTeParaPeso;
                        tTotalViagemImp = tTotalViagemImp.Add(s.DataHora - dataTeParaPeso);
                        marcouCol = false;
                    }


                    // A "PES" record ends the trip, measured from the trip's start. A start at
                    // 08:00 with odometer 1000 and a PES at 09:30 with 1045 gives 01:30:00 and
                    // 45.00.
                    if (s.Tipo_Flag_Campo != null && s.Tipo_Flag_Campo.Trim().ToUpper().Equals("PES"))
                    {
                        tTotalViagem = s.DataHora - data_inicio;
                        kmTotal = s.Hodometro - kmInicio;
                        lancaLinha = true;

                        // Dots are stripped before parsing, so "1.250" becomes 1250. A value that
                        // still fails to parse, such as one with a comma, leaves pesoLiquido at 0
                        // because TryParse writes 0 on failure.
                        int.TryParse(s.Valor.Replace(".", ""), out pesoLiquido);
                    }

                    // lancaLinha is only true in the iteration of a "PES" record, so each such
                    // record yields exactly one row. Records after a sector's last "PES" produce
                    // no row.
                    if (lancaLinha)
                    {
                        var row = new Grid.GridRow();
                        row.AddCell(new Grid.GridTd() { InnerHtml = setor.Controle, Align = "Left" });
                        row.AddCell(new Grid.GridTd() { InnerHtml = setor.ApelidoSetor, Align = "Left" });
                        row.AddCell(new Grid.GridTd() { InnerHtml = setor.IdentificadorVeiculo, Align = "Left" });
                        row.AddCell(new Grid.GridTd() { InnerHtml = setor.ModeloVeiculo, Align = "Left" });
                        row.AddCell(new Grid.GridTd() { InnerHtml = setor.Data_Execucao.ToString("dd/MM/yyyy HH:mm:ss"), Align = "Center" });
                        row.AddCell(new Grid.GridTd() { InnerHtml = setor.Agenda, Align = "Left" });
                        row.AddCell(new Grid.GridTd() { InnerHtml = setor.Tempo_Total, Align = "Center" });
                        row.AddCell(new Grid.GridTd() { InnerHtml = setor.Improdutivo, Align = "Center" });
                        row.AddCell(new Grid.GridTd() { InnerHtml = setor.Tempo_Produtivo_Total, Align = "Center" });
                        row.AddCell(new Grid.GridTd() { InnerHtml = setor.km_Total.ToString("0.00"), Align = "Center" });
                        row.AddCell(new Grid.GridTd() { InnerHtml = setor.km_Improdutivo_Total.ToString("0.00"), Align = "Center" });
                        row.AddCell(new Grid.GridTd() { InnerHtml = setor.km_Produtivo_Total.ToString("0.00"), Align = "Center"});
                        // The first twelve cells repeat the sector-level values on every trip row;
                        // from here on the cells are per trip.
                        row.AddCell(new Grid.GridTd() { InnerHtml = dataNumerica.ToString(), Align = "Center" });
                        row.AddCell(new Grid.GridTd() { InnerHtml = pesoLiquido.ToString(), Align = "Center" });
                        row.AddCell(new Grid.GridTd() { InnerHtml = tTotalViagem.ToString(), Align = "Center" });
                        // This cell shows trip time minus the accumulated "COL" time, and the next
                        // cell shows the "COL" time itself. The kilometre cells below follow the
                        // same pattern with kmTotal and kmTotalPeso.
                        row.AddCell(new Grid.GridTd() { InnerHtml = (tTotalViagem - tTotalViagemImp).ToString(), Align = "Center" });
                        row.AddCell(new Grid.GridTd() { InnerHtml = tTotalViagemImp.ToString(), Align = "Center" });
                        row.AddCell(new Grid.GridTd() { InnerHtml = kmTotal.ToString("0.00"), Align = "Center" });
                        row.AddCell(new Grid.GridTd() { InnerHtml = (kmTotal - kmTotalPeso).ToString("0.00"), Align = "Center" });
                        row.AddCell(new Grid.GridTd() { InnerHtml = kmTotalPeso.ToString("0.00"), Align = "Center" });
                        grid.addRow(row);
                        // Resets so that the following record starts a new trip with empty "COL"
                        // totals. tTotalViagem and kmTotal are not cleared but are overwritten at
                        // the next "PES" before they are shown again.
                        lancaLinha = false;
                        setar = true;
                        marcouCol = false;
                        kmTotalPeso = 0;
                        tTotalViagemImp = TimeSpan.FromSeconds(0);
                        dataNumerica++;
                    }
                }
            }

            // Index 0 flagged as the last page gives a single, unpaginated result.
            IBaseViewModel viewModel = new BaseViewModel(grid);
            viewModel.dados.Add("listSetoresRealizados", listSetoresRealizados);
            viewModel.indexPagina = 0;
            viewModel.ultimaPagina = true;
            viewModels.Add(viewModel);
            // The page wrapper is flagged as last too and carries the report title under "Titulo".
            IViewModel pageModel = new PagesBaseViewModel(viewModels);
            pageModel.ultimaPagina = true;
            pageModel.dados.Add("Titulo", titulo);
            return pageModel;
        }
        public IViewModel GetDataDetalhamento()
        {
            throw new NotImplementedException();
        }

        public JsonResult GetFilter()
        {
            throw new NotImplementedException();
        }

        public void setGraphID(string id)
        {
            throw new NotImplementedException();
        }

        public void setTotalWidth(int width)
        {
            // A width of 1000 stores 975.
            this.totalWidth = width - 25;
        }

        public IViewModel GetParams()
        {
            IBaseViewModel viewModel = new BaseViewModel();


            // The Value strings are the exact modes tested in MontarWhereDataExecucao, where any
            // unmatched mode falls into the current-year branch. "mes" is preselected.
            List<SelectListItem> tpdata = new List<SelectListItem>() {
                new SelectListItem() { Text = "Igual", Value = "igual"},
                new SelectListItem() { Text = "Entre", Value = "entre"},
                new SelectListItem() { Text = "Hoje", Value = "hoje"},
                new SelectListItem() { Text = "Ontem", Value = "ontem"},
                new SelectListItem() { Text = "Esta Semana", Value = "semana"},
                new SelectListItem() { Text = "Este Mês", Value = "mes", Selected = true},
                new SelectListItem() { Text = "Este Ano", Value = "ano"}
            };

            viewModel.dados.Add("tpfiltrodata", tpdata);
            // The numeric ids match the cases in LoadDados's switch.
            viewModel.dados.Add("operacoes", LoadDados(1));
            viewModel.dados.Add("setores", LoadDados(2));
            viewModel.dados.Add("veiculos", LoadDados(3));
            return viewModel;
        }

        /// <summary>
        /// Método utilizado para carregar os dados do combobox de acordo com o ID passado.
        /// ID 1 = Operação
        /// ID 2 = Setores
        /// ID 3 = Veículos
        /// </summary>
        /// <param name="tipoDado"></param>
        /// <returns></returns>
        public List<SelectListItem> LoadDados(int tipoDado)
        {

            List<SelectListItem> listDados = new List<SelectListItem>();
            string empresas = "";
            string where = "";

            List<object> parametros = new List<object>();

            // The filter holds a JSON array of company codes, and each code becomes a placeholder.
            // ["3","7"] gives "@p0, @p1" with parameters "3" and "7"; null entries are sent as "".
            var empresasArray = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("empresas"));
            foreach (var campo in empresasArray)
            {
                empresas += (String.IsNullOrEmpty(empresas) ? "" : ", ") + "@p" + parametros.Count;
                parametros.Add(campo ?? "");
            }


            // An id outside 1–3 returns an empty list without querying. Each case adds the company
            // restriction only when at least one company was selected.
            switch (tipoDado)
            {
                case 1: //Operação
                    if (!String.IsNullOrEmpty(empresas))
                    {
                        where = "CODIGOEMPRESA IN (" + empresas + ")";
                    }

                    List<Dashboard.Contexto.Models.TabelaSelectGenerico> listOperacoes = context.Database.SqlQuery<Dashboard.Contexto.Models.TabelaSelectGenerico>("SELECT * FROM operacoes WHERE "+ where, parametros.ToArray()).ToList();

                    foreach (var operacao in listOperacoes)
                    {
                        listDados.Add(new SelectListItem() { Text = operacao.descricao, Value = operacao.codigo });
                    }

                    break;

                case 2: //Setores

                    if (!String.IsNullOrEmpty(empresas))
                    {
                        where = "CODIGOEMPRESA IN (" + empresas + ")";
                    }
                    List<Dashboard.Contexto.Models.TabelaSelectGenerico> listSetores = context.Database.SqlQuery<Dashboard.Contexto.Models.TabelaSelectGenerico>("SELECT * FROM setores WHERE "+ where, parametros.ToArray()).ToList();

                    foreach (var setor in listSetores)
                    {
                        listDados.Add(new SelectListItem() { Text = setor.descricao, Value = setor.codigo });
                    }
                    break;

                case 3: //Veículo
                    if (!String.IsNullOrEmpty(empresas))
                    {
                        where = "CODIGOEMPRESA IN (" + empresas + ")";
                    }
                    // Vehicle labels join identifier and description with " - ", while the value
                    // is the vehicle code.
                    List<Dashboard.Contexto.Models.TabelaSelectGenerico> listVeiculos = context.Database.SqlQuery<Dashboard.Contexto.Models.TabelaSelectGenerico>("SELECT CODIGO, CONCAT(IDENTIFICADOR, ' - ', DESCRICAO) DESCRICAO FROM veiculos WHERE "+ where, parametros.ToArray()).ToList();

                    foreach (var veiculo in listVeiculos)
                    {
                        listDados.Add(new SelectListItem() { Text = veiculo.descricao, Value = veiculo.codigo });
                    }
                    break;
            }

            return listDados;
        }

        /// <summary>
        /// Same clause as the private overload, but each filter value is written inline as a quoted
        /// literal escaped by EscaparSql instead of as a placeholder.
        /// </summary>
        public string WhereDataExecucao()
        {
            return this.MontarWhereDataExecucao(valor => "'" + EscaparSql(valor) + "'");
        }

        /// <summary>
        /// The placeholder number is the value's position in parametros, so values already in the
        /// list shift the numbering of those added here.
        /// </summary>
        private string WhereDataExecucao(List<object> parametros)
        {
            return this.MontarWhereDataExecucao(valor =>
            {
                parametros.Add(valor ?? "");
                return "@p" + (parametros.Count - 1);
            });
        }

        /// <summary>
        /// valorSql decides how filter-supplied values are written into the SQL. Dates computed
        /// from the clock (hoje, ontem, semana, mes and the year fallback) are inserted as literals
        /// directly. "mes" has only a lower bound, the first day of the current month.
        /// </summary>
        private string MontarWhereDataExecucao(Func<string, string> valorSql)
        {
            string typeFilter = filtro.PegarTipoFiltro("data");
            string where = "";

            if (typeFilter == "igual")
            {
                try
                {
                    // Expects dd/MM/yyyy and rebuilds it as yyyy-MM-dd. Input with fewer than
                    // three parts throws IndexOutOfRangeException, and the catch below then writes
                    // a fixed literal clause instead.
                    var Data = filtro.PegarValorCampo("data").Split('/');
                    string dataExecucao = Data[2] + "-" + Data[1] + "-" + Data[0];
                    where += "sr.DATA_EXECUCAO = " + valorSql(dataExecucao);
                }
                catch
                {
                    where += "sr.DATA_EXECUCAO = '2999-12-31'";
                }
            }
            else if (typeFilter == "entre")
            {
                try
                {
                    var DataInicial = filtro.PegarValorCampo("data").Split('/');
                    var DataFinal = filtro.PegarValor2Campo("data").Split('/');

                    string dataInicio = DataInicial[2] + "-" + DataInicial[1] + "-" + DataInicial[0];
                    // Appending 23:59:59 makes the upper bound cover the whole final day.
                    string dataFinal = DataFinal[2] + "-" + DataFinal[1] + "-" + DataFinal[0] + " 23:59:59";
                    where += "sr.DATA_EXECUCAO >= " + valorSql(dataInicio) + " AND sr.DATA_EXECUCAO <= " + valorSql(dataFinal);
                }
                catch
                {
                    where += "sr.DATA_EXECUCAO >= '' AND sr.DATA_EXECUCAO <= ''";
                }
            }
            else if (typeFilter == "hoje")
            {
                where += "sr.DATA_EXECUCAO = '" + DateTime.Now.ToString("yyyy-MM-dd") + "'";
            }
            else if (typeFilter == "ontem")
            {
                where += "sr.DATA_EXECUCAO = '" + DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd") + "'";
            }
            else if (typeFilter == "semana")
            {
                // DayOfWeek counts Sunday as 0, so the first date is this week's Sunday and the
                // second is the following Sunday. With "<" the range spans Sunday through
                // Saturday; on a Wednesday (3) the dates are 3 days back and 4 days ahead.
                DateTime dataFim = DateTime.Now.AddDays(0 - (int)DateTime.Now.DayOfWeek);
                DateTime dataInicio = DateTime.Now.AddDays(7 - (int)DateTime.Now.DayOfWeek);
                where += "sr.DATA_EXECUCAO >= '" + dataFim.ToString("yyyy-MM-dd") + "' AND sr.DATA_EXECUCAO < '" + dataInicio.ToString("yyyy-MM-dd") + "'";
            }
            else if (typeFilter == "mes")
            {
                where += "sr.DATA_EXECUCAO >= '" + DateTime.Now.ToString("yyyy-MM-01") + "'";
            }
            else
            {
                where += "YEAR(sr.DATA_EXECUCAO) = " + DateTime.Now.Year.ToString();
            }

            // Values are registered after the date values, so their placeholders continue the
            // numbering. With an "igual" date at @p0, operations ["1","4"] become "@p1,@p2".
            // Sectors and vehicles follow in that order.
            string operacoes = "";
            var operacoesArray = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("operacoes"));
            foreach (var campo in operacoesArray)
            {
                operacoes += (String.IsNullOrEmpty(operacoes) ? "" : ",") + valorSql(campo);
            }

            where += " AND sr.CODIGOOPERACAO IN (" + operacoes + ")";
            string setores = "";
            var setoresArray = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("setores"));
            foreach (var campo in setoresArray)
            {
                setores += (String.IsNullOrEmpty(setores) ? "" : ",") + valorSql(campo);
            }
            where += " AND sr.CODIGOSETOR IN (" + setores + ")";
            
            string veiculos = "";
            var veiculosArray = Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("veiculos"));
            foreach (var campo in veiculosArray)
            {
                veiculos += (String.IsNullOrEmpty(veiculos) ? "" : ",") + valorSql(campo);
            }
            where += " AND sr.CODIGOVEICULO IN (" + veiculos + ")";

            // Every branch starts with a date condition, and the three IN lists are always
            // appended with AND.
            return where;
        }

        /// <summary>
        /// Backslashes are doubled and single quotes are doubled for MySQL-style string literals,
        /// so "a'b" becomes "a''b"; null becomes "".
        /// </summary>
        private static string EscaparSql(string valor)
        {
            if (valor == null)
            {
                return "";
            }
            return valor.Replace("\\", "\\\\").Replace("'", "''");
        }
    }
}
