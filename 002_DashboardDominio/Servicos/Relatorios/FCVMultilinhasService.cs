/*
 * Builds the "FCV Resumida Multilinhas" report. GetData turns the values in _filtro into a SQL
 * WHERE clause with positional parameters and reads one row per terminal of each FCV through the
 * DbContext. It then folds those rows into one summary per FCV and origin line, counting
 * programmed and executed links, and renders the summaries as a single Grid inside a
 * PagesBaseViewModel. GenerateExcel and GeneratePDF both call GetData and pass its pages to the
 * Excel and PDF components. GetFilter publishes the filter fields and operators, and
 * getEspecifications builds a vehicle-odometer specification from another set of filter fields.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Components.Grid.Interfaces;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Specifications.Relatorios;
using Dashboard.Dominio.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    /// <summary>
    /// One row of the SQL query in GetData, one per terminal of an FCV; only the columns named in
    /// that SELECT are read from the database.
    /// </summary>
    class FCVMultilinhasDetalhado
    {
        public int CODIGO { get; set; }
        public DateTime DATA_EXECUCAO { get; set; }
        public string IDENTIFICADOR_LINHA { get; set; }
        public string DESCRICAO_LINHA { get; set; }
        public int? CODIGO_VEICULO_SAIDA { get; set; }
        public int? CODIGO_VEICULO_CHEGADA { get; set; }
        public string IDENTIFICADOR { get; set; }
        public string IDENTIFICADOR_SAIDA { get; set; }
        public Nullable<DateTime> HORA_PREVISTA_CHEGADA { get; set; }
        public Nullable<DateTime> HORA_REALIZADA_CHEGADA { get; set; }
        public Nullable<DateTime> HORA_PREVISTA_SAIDA { get; set; }
        public Nullable<DateTime> HORA_REALIZADA_SAIDA { get; set; }
        public string CHEGADA_ANULADA { get; set; }
        public int? CODIGOPROXIMO { get; set; }
        public string SAIDA_ANULADA { get; set; }
    }

    /// <summary>
    /// Aggregated grid line, one per distinct pair of FCV code and origin line; vehicle identifiers
    /// are kept as a comma-separated text.
    /// </summary>
    class FCVMultilinhas
    {
        public DateTime Data { get; set; }
        public string LinhaOrigem { get; set; }
        public string Descricao { get; set; }
        public int FCV { get; set; }
        public string IdentificadorVeiculo { get; set; }
        public int NumeroEnlacesProgramados { get; set; }
        public int NumeroEnlacesExecutados { get; set; }
    }

    public class FCVMultilinhasService : Services
    {
        private IFiltro _filtro;
        /// <summary>
        /// Set only by the two-argument constructor; GetData queries through it, so the report
        /// needs that constructor.
        /// </summary>
        private System.Data.Entity.DbContext context;

        public FCVMultilinhasService(System.Data.Entity.DbContext context, IFiltro filtro)
		{
            this._filtro = filtro;
            this.context = context;
        }

        public FCVMultilinhasService(IFiltro filtro)
        {
            this._filtro = filtro;
        }

        private static string AdicionarParametro(List<object> parametros, object valor)
        {
            parametros.Add(valor);
            return "@p" + (parametros.Count - 1);
        }

        public IViewModel GetData(bool export = false)
        {
            List<IBaseViewModel> allRelatorios = new List<IBaseViewModel>();

            IBaseViewModel BVM;

            bool GridMultilinhasCheck = true;

            // Default condition used when neither a date nor an FCV filter is given; it selects
            // only rows executed after the start of 2999.
            string strFiltroFCVMultilinha = "lt.DATA_EXECUCAO > '2999-01-01'";
            List<object> parametros = new List<object>();
            if (_filtro.CampoContemValor("data"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("data");
                string valorFiltro = _filtro.PegarValorCampo("data");

                DateTime dataInicial = DateTime.Now;
                DateTime dataFinal = DateTime.Now;

                // "igual" covers one whole day, from 00:00:00 to 23:59:59. If TryParse fails,
                // dataInicial becomes DateTime.MinValue and the range falls on that date.
                if (tipoFiltro.Equals("igual"))
                {
                    DateTime.TryParse(valorFiltro, out dataInicial);
                    strFiltroFCVMultilinha = "lt.DATA_EXECUCAO >= '" + dataInicial.Date.ToString("yyyy-MM-dd 00:00:00") + "' AND lt.DATA_EXECUCAO <= '" + dataInicial.Date.ToString("yyyy-MM-dd 23:59:59") + "'";
                }
                else
                {
                    string valorFiltroFinal = _filtro.PegarValor2Campo("data");
                    DateTime.TryParse(valorFiltro, out dataInicial);
                    DateTime.TryParse(valorFiltroFinal, out dataFinal);
                    strFiltroFCVMultilinha = "lt.DATA_EXECUCAO >= '" + dataInicial.ToString("yyyy-MM-dd 00:00:00") + "' AND lt.DATA_EXECUCAO <= '" + dataFinal.ToString("yyyy-MM-dd 23:59:59") + "'";
                }
            }

            // An FCV filter assigns the clause instead of appending to it, so it replaces the date
            // condition built above.
            if (_filtro.CampoContemValor("fcv"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("fcv");
                string valorFiltro1 = _filtro.PegarValorCampo("fcv");
                string valorFiltro2 = _filtro.PegarValorCampo("fcv");

                if (tipoFiltro.Equals("igual"))
                {
                    strFiltroFCVMultilinha = "lt.CODIGO = " + AdicionarParametro(parametros, valorFiltro1);
                }
                else if (tipoFiltro.Equals("entre"))
                {
                    // The second value is only read for "entre"; the earlier assignment to
                    // valorFiltro2 just mirrors the first value.
                    valorFiltro2 = _filtro.PegarValor2Campo("fcv");
                    strFiltroFCVMultilinha = "lt.CODIGO >= " + AdicionarParametro(parametros, valorFiltro1) + " AND lt.CODIGO <= " + AdicionarParametro(parametros, valorFiltro2);
                }
                else
                {
                    // Any other operator is treated as a list. The leading 0 keeps the IN list
                    // non-empty and lets every real code be prefixed with ", ". For "3, 5", the
                    // clause becomes "lt.CODIGO IN (0, @p0, @p1)".
                    strFiltroFCVMultilinha = "lt.CODIGO IN (0";
                    foreach (string codigo in (valorFiltro1 ?? string.Empty).Split(','))
                    { strFiltroFCVMultilinha += ", " + AdicionarParametro(parametros, codigo.Trim()); }
                    strFiltroFCVMultilinha += ")";
                }
            }

            // Origin-line conditions are appended with AND, so they narrow whatever date or FCV
            // condition is already in the clause.
            if (_filtro.CampoContemValor("linhaorigem"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("linhaorigem");
                string valorFiltro1 = _filtro.PegarValorCampo("linhaorigem");
                string valorFiltro2 = _filtro.PegarValorCampo("linhaorigem");

                if (tipoFiltro.Equals("igual"))
                {
                    strFiltroFCVMultilinha += " AND ltt.IDENTIFICADOR_LINHA = " + AdicionarParametro(parametros, valorFiltro1.Trim());
                }
                else if (tipoFiltro.Equals("entre"))
                {
                    valorFiltro2 = _filtro.PegarValor2Campo("linhaorigem");
                    strFiltroFCVMultilinha += " AND ltt.IDENTIFICADOR_LINHA >= " + AdicionarParametro(parametros, valorFiltro1.Trim()) + " AND ltt.IDENTIFICADOR_LINHA <= " + AdicionarParametro(parametros, valorFiltro2.Trim());
                }
                else if (tipoFiltro.Equals("contem"))
                {
                    strFiltroFCVMultilinha += " AND ltt.IDENTIFICADOR_LINHA LIKE " + AdicionarParametro(parametros, "%" + valorFiltro1.Trim() + "%");
                }
                else
                {
                    List<string> listFiltroLinhaOrigem = valorFiltro1.Split(',').ToList<string>();

                    // The literal first element plays the same role as the 0 in the FCV list: it
                    // keeps the IN list non-empty so each trimmed item can be added after ", ".
                    strFiltroFCVMultilinha += " AND ltt.IDENTIFICADOR_LINHA IN ('<=>'";
                    foreach (string lf in listFiltroLinhaOrigem)
                    { strFiltroFCVMultilinha += ", " + AdicionarParametro(parametros, lf.Trim()); }
                    strFiltroFCVMultilinha += ")";
                }
            }

            if (GridMultilinhasCheck)
            {
                List<FCVMultilinhas> listFCVMultilinhas = new List<FCVMultilinhas>();
                // Left joins keep an FCV even when it has no terminals or no arrival vehicle. The
                // order by FCV code and planned departure time makes consecutive rows of one FCV
                // follow each other in time, which the link test below relies on.
                List<FCVMultilinhasDetalhado> listFCVMultilinhasDetalhado = context.Database.SqlQuery<FCVMultilinhasDetalhado>(@"SELECT lt.CODIGO, lt.DATA_EXECUCAO, ltt.IDENTIFICADOR_LINHA, ltt.DESCRICAO_LINHA, ltt.CODIGO_VEICULO_SAIDA, ltt.CODIGO_VEICULO_CHEGADA, v.IDENTIFICADOR
                                                                                                FROM linhas_tabelas lt 
                                                                                                LEFT JOIN linhas_terminais ltt ON ltt.CODIGO_PAI = lt.CODIGO
                                                                                                LEFT JOIN veiculos v ON v.CODIGO = ltt.CODIGO_VEICULO_CHEGADA
                                                                                                WHERE " + strFiltroFCVMultilinha + @" 
                                                                                                ORDER BY lt.CODIGO, ltt.HORA_PREVISTA_SAIDA", parametros.ToArray()).ToList();

                // Each pass handles every row of the FCV at the head of the list and then removes
                // those rows, so the loop ends once all FCVs are consumed.
                while (listFCVMultilinhasDetalhado.Count > 0)
                {
                    int FCVProcessar = listFCVMultilinhasDetalhado[0].CODIGO;
                    List<FCVMultilinhasDetalhado> listFCVProcessar = listFCVMultilinhasDetalhado.Where(x => x.CODIGO == FCVProcessar).ToList();


                    for (int i = 0; i < listFCVProcessar.Count; i++)
                    {
                        FCVMultilinhas myFCVMultilinha;


                        // Summaries are keyed by origin line and FCV code, so one FCV whose
                        // terminals span several lines produces several grid lines.
                        myFCVMultilinha = listFCVMultilinhas.Find(x => x.LinhaOrigem == listFCVProcessar[i].IDENTIFICADOR_LINHA && x.FCV == listFCVProcessar[i].CODIGO);

                        if (myFCVMultilinha == null)
                        {
                            myFCVMultilinha = new FCVMultilinhas();
                            myFCVMultilinha.LinhaOrigem = listFCVProcessar[i].IDENTIFICADOR_LINHA;
                            myFCVMultilinha.Descricao = listFCVProcessar[i].DESCRICAO_LINHA;
                            myFCVMultilinha.Data = listFCVProcessar[i].DATA_EXECUCAO;
                            myFCVMultilinha.FCV = listFCVProcessar[i].CODIGO;
                            myFCVMultilinha.IdentificadorVeiculo = "";
                            myFCVMultilinha.NumeroEnlacesProgramados = 0;
                            myFCVMultilinha.NumeroEnlacesExecutados = 0;

                            listFCVMultilinhas.Add(myFCVMultilinha);
                        }


                        // Every terminal row counts as one programmed link.
                        myFCVMultilinha.NumeroEnlacesProgramados++;

                        // A link counts as executed when the vehicle leaving this terminal is the
                        // one arriving at the next terminal of the same FCV. Example: rows A
                        // (departure 5), B (arrival 5, departure null) and C (arrival 7). A
                        // matches B, B has no departure vehicle, and the last row C counts because
                        // it has an arrival, giving 3 programmed and 2 executed.
                        if (i + 1 < listFCVProcessar.Count)
                        {
                            if (listFCVProcessar[i].CODIGO_VEICULO_SAIDA == listFCVProcessar[i + 1].CODIGO_VEICULO_CHEGADA && listFCVProcessar[i].CODIGO_VEICULO_SAIDA != null)
                            {
                                // Identifiers are matched as substrings of the joined text so that
                                // a vehicle repeated across links is listed once; the first one is
                                // added without a leading separator.
                                if (!myFCVMultilinha.IdentificadorVeiculo.Contains(listFCVProcessar[i + 1].IDENTIFICADOR))
                                {
                                    myFCVMultilinha.IdentificadorVeiculo += (myFCVMultilinha.IdentificadorVeiculo.Trim().Equals("") ? listFCVProcessar[i + 1].IDENTIFICADOR : ", " + listFCVProcessar[i + 1].IDENTIFICADOR);
                                }
                                myFCVMultilinha.NumeroEnlacesExecutados++;
                            }
                        }
                        else {
                            if (listFCVProcessar[i].CODIGO_VEICULO_CHEGADA != null)
                            {
                                if (!myFCVMultilinha.IdentificadorVeiculo.Contains(listFCVProcessar[i].IDENTIFICADOR))
                                {
                                    myFCVMultilinha.IdentificadorVeiculo += (myFCVMultilinha.IdentificadorVeiculo.Trim().Equals("") ? listFCVProcessar[i].IDENTIFICADOR : ", " + listFCVProcessar[i].IDENTIFICADOR);
                                }
                                myFCVMultilinha.NumeroEnlacesExecutados++;
                            }
                        }
                    }
                    // Removes the processed FCV by code, and also any of its rows that were not
                    // adjacent in the list.
                    listFCVMultilinhasDetalhado.RemoveAll(x => x.CODIGO == FCVProcessar);
                }

                Grid.Grid myGridFCVMultilinhas = new Grid.Grid();

                string gridName = "";
                // The grid and its header are built on the first summary only. With no summaries,
                // the grid stays empty and the page title is "".
                bool isFirstTimeGrid = true;
                string classTrGrid = "";
                foreach (FCVMultilinhas myFCVMultilinhaForeach in listFCVMultilinhas)
                {

                    if (isFirstTimeGrid)
                    {
                        myGridFCVMultilinhas = new Grid.Grid();
                        myGridFCVMultilinhas.CssClass = "tablePersonalBorda";
                        myGridFCVMultilinhas.addAttributes("width", "100%");

                        gridName = "FCV Multilinha";

                        myGridFCVMultilinhas.gridName = gridName;

                        IRow mygridRowMultilinhaHeader = new GridRow();
                        mygridRowMultilinhaHeader.AddCell(new GridTd() { InnerHtml = "Data", Align = "Center" });
                        mygridRowMultilinhaHeader.AddCell(new GridTd() { InnerHtml = "Linha Origem", Align = "Left" });
                        mygridRowMultilinhaHeader.AddCell(new GridTd() { InnerHtml = "Descrição", Align = "Left" });
                        mygridRowMultilinhaHeader.AddCell(new GridTd() { InnerHtml = "FCV", Align = "Center" });
                        mygridRowMultilinhaHeader.AddCell(new GridTd() { InnerHtml = "Veículo", Align = "Left" });
                        mygridRowMultilinhaHeader.AddCell(new GridTd() { InnerHtml = "Enlaces Programados", Align = "Center" });
                        mygridRowMultilinhaHeader.AddCell(new GridTd() { InnerHtml = "Enlaces Executador", Align = "Center" });
                        myGridFCVMultilinhas.addHeader(mygridRowMultilinhaHeader);
                        isFirstTimeGrid = false;

                        classTrGrid = "";
                    }

                    // Rows alternate between no extra class and "trPersonalCinza", starting plain;
                    // the PDF stylesheet gives that class a grey background.
                    IRow mygridRowMultilinha = new GridRow() { CssClass = classTrGrid + " trPersonalBorda1" };
                    mygridRowMultilinha.AddCell(new GridTd() { InnerHtml = myFCVMultilinhaForeach.Data.ToShortDateString(), Align = "center" });
                    mygridRowMultilinha.AddCell(new GridTd() { InnerHtml = myFCVMultilinhaForeach.LinhaOrigem, Align = "left" });
                    mygridRowMultilinha.AddCell(new GridTd() { InnerHtml = myFCVMultilinhaForeach.Descricao, Align = "left" });
                    mygridRowMultilinha.AddCell(new GridTd() { InnerHtml = myFCVMultilinhaForeach.FCV.ToString(), Align = "center" });
                    mygridRowMultilinha.AddCell(new GridTd() { InnerHtml = myFCVMultilinhaForeach.IdentificadorVeiculo, Align = "left" });
                    mygridRowMultilinha.AddCell(new GridTd() { InnerHtml = myFCVMultilinhaForeach.NumeroEnlacesProgramados.ToString("0"), Align = "center" });
                    mygridRowMultilinha.AddCell(new GridTd() { InnerHtml = myFCVMultilinhaForeach.NumeroEnlacesExecutados.ToString("0"), Align = "center" });

                    myGridFCVMultilinhas.addRow(mygridRowMultilinha);

                    classTrGrid = string.IsNullOrEmpty(classTrGrid) ? "trPersonalCinza" : string.Empty;

                }

                BVM = new BaseViewModel(myGridFCVMultilinhas);
                BVM.Title = gridName;
                allRelatorios.Add(BVM);
            }



            // Wraps the single page and adds a "Titulo" entry for the page heading.
            PagesBaseViewModel PVM = new PagesBaseViewModel(allRelatorios);
            PVM.dados.Add("Titulo", "FCV Resumida Multilinhas");

            return PVM;
        }

        public string GenerateExcel()
        {
            // GetData returns a PagesBaseViewModel, which is cast to IBaseViewModel here so it can
            // be passed to Excel together with the current filter and the filter definitions from
            // GetFilter.
            IBaseViewModel BaseViewModel = (IBaseViewModel)this.GetData(true);
            Excel excel = new Excel(BaseViewModel, "FCVResumidaMultilinhas", "", true, _filtro, GetFilter(), false);
            excel.GenerateExcel();
            return excel.GetUrlPath();
        }

        public string GeneratePDF()
        {
            string content = string.Empty;
            IBaseViewModel BaseViewModel = (IBaseViewModel)this.GetData(true);

            List<IHtmlString> harray = new List<IHtmlString>();

            // Each page becomes a heading with its title followed by its grid HTML; a null grid
            // HTML adds nothing after the heading.
            foreach (IBaseViewModel bvm in BaseViewModel.getPages())
            {
                IHtmlString myRedUwu = new HtmlString("<h1>" + bvm.Title + "</h1>" + bvm.getGridHtml()?.ToString());
                harray.Add(myRedUwu);
            }

            PDF pdf = new PDF(harray);

            pdf.setFileName("FCVResumidaMultilinhas");
            pdf.setHeader("FCV Resumida Multilinhas");
            pdf.setOrientation("landscape");
            // The stylesheet covers the classes set by GetData, including the table border
            // collapse, the striped row colour and the header row colours.
            pdf.AddCss(@"td {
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

                        thead tr {
                            background-color: #464949;
                            color: #ffffff;
                        }

                        .trHeader {
                            background-color: #464949;
                            color: #ffffff;
                        }

                        .tablePersonalBorda tr {
                            height:25px;
                        }");

            pdf.GeneratePdf();

            return pdf.GetUrlPath();
        }

        /// <summary>
        /// The operators listed here must match the strings GetData branches on. For "data",
        /// anything other than "igual" is handled as a range, and for "fcv", anything other than
        /// "igual" or "entre" is handled as a list.
        /// </summary>
        public JsonResult GetFilter()
        {
            IFiltroJson json = new FiltroJson();



            json.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "data",
                NOMEAMIGAVEL = "Data",
                TIPO = "data",
                OPERADORES = "igual,entre"
            });

            json.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "linhaorigem",
                NOMEAMIGAVEL = "Linha Origem",
                TIPO = "texto",
                OPERADORES = "contem,igual,lista"
            });

            json.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "fcv",
                NOMEAMIGAVEL = "FCV",
                TIPO = "numero",
                OPERADORES = "igual,entre,lista"
            });

            return json.GetJson();
        }
        /// <summary>
        /// Starts from a not-null vehicle condition and ANDs one condition for each filled filter
        /// among "empresas", "veiculo", "grupocontrole" and "data". An operator that is not
        /// recognised adds nothing for that field.
        /// </summary>
        private IEspecificacao<VeiculosHorimetro> getEspecifications()
        {

            IEspecificacao<VeiculosHorimetro> vh = EspecificacaoVeiculosHorimetro.VeiculoNotNUll();

            if (_filtro.CampoContemValor("empresas"))
            {
                String tipoFiltro = _filtro.PegarTipoFiltro("empresas");
                String valorFiltro = _filtro.PegarValorCampo("empresas");

                if (tipoFiltro.Equals("lista"))
                {
                    // Company ids arrive as a JSON array of integers; an empty array adds no
                    // condition.
                    List<int> idEmpresasLancaveis = JsonConvert.DeserializeObject<List<int>>(valorFiltro);
                    if (idEmpresasLancaveis.Count > 0)
                        vh = vh.And(EspecificacaoVeiculosHorimetro.ListaEmpresas(idEmpresasLancaveis));
                }
            }

            if (_filtro.CampoContemValor("veiculo"))
            {
                String tipoFiltro = _filtro.PegarTipoFiltro("veiculo");
                String valorFiltro = _filtro.PegarValorCampo("veiculo");

                if (tipoFiltro.Equals("selecionar"))
                {
                    List<String> listaVeiculos = valorFiltro.Split(',').ToList();
                    vh = vh.And(EspecificacaoVeiculosHorimetro.ListaVeiculos(listaVeiculos));

                }
            }

            if (_filtro.CampoContemValor("grupocontrole"))
            {
                String tipoFiltro = _filtro.PegarTipoFiltro("grupocontrole");
                String valorFiltro = _filtro.PegarValorCampo("grupocontrole");

                if (tipoFiltro.Equals("selecionar"))
                {
                    List<String> grupoControle = valorFiltro.Split(',').ToList();
                    vh = vh.And(EspecificacaoVeiculosHorimetro.ListaGrupoControle(grupoControle));

                }
            }

            if (_filtro.CampoContemValor("data"))
            {

                String tipoFiltro = _filtro.PegarTipoFiltro("data");
                String valorFiltro = _filtro.PegarValorCampo("data");

                // Convert.ToDateTime throws on text that is not a date, unlike the TryParse calls
                // in GetData.
                if (tipoFiltro.Equals("igual"))
                    vh = vh.And(EspecificacaoVeiculosHorimetro.DataIgual(Convert.ToDateTime(valorFiltro)));

                else if (tipoFiltro.Equals("entre"))
                {
                    String valorFiltro2 = _filtro.PegarValor2Campo("data");
                    vh = vh.And(EspecificacaoVeiculosHorimetro.DataEntre(Convert.ToDateTime(valorFiltro), Convert.ToDateTime(valorFiltro2)));
                }
                else if (tipoFiltro.Equals("hoje"))
                    vh = vh.And(EspecificacaoVeiculosHorimetro.DataHoje());

                else if (tipoFiltro.Equals("ontem"))
                    vh = vh.And(EspecificacaoVeiculosHorimetro.DataOntem());

                else if (tipoFiltro.Equals("semana"))
                    vh = vh.And(EspecificacaoVeiculosHorimetro.DataSemana());

                else if (tipoFiltro.Equals("mes"))
                    vh = vh.And(EspecificacaoVeiculosHorimetro.DataMes());

                else if (tipoFiltro.Equals("ano"))
                    vh = vh.And(EspecificacaoVeiculosHorimetro.DataAno());

                else if (tipoFiltro.Equals("ultimos"))
                    vh = vh.And(EspecificacaoVeiculosHorimetro.DataUltimos((Int32)Convert.ToInt32(valorFiltro)));
            }

            return vh;
        }
        /// <summary>
        /// Accepts a width and ignores it; the grid width is fixed at 100% in GetData.
        /// </summary>
        public void setTotalWidth(int width) { }
        /// <summary>
        /// This report has no detail view or chart id, so these calls throw NotSupportedException.
        /// </summary>
        public IViewModel GetDataDetalhamento() { throw new NotSupportedException(); }
        public void setGraphID(string id)
        {
            throw new NotSupportedException();
        }
    }
}
