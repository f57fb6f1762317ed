/*
 * Builds a report that compares, for each vehicle and each day, the distance from the odometer
 * readings with the recorded travelled distance, and renders it as HTML grids that can also be
 * exported to Excel or PDF. GetData reads date, company and vehicle criteria from the injected
 * IFiltro and turns them into one SQL WHERE clause with date parameters. It then walks rows
 * ordered by vehicle and date, writing one row per day and a total row per vehicle. GetParams,
 * LoadVeiculos and GetFilter supply the options and filter definitions that feed those criteria,
 * and GenerateExcel and GeneratePDF both start from GetData's result.
 */
using Dapper;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.Entity;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.ViewModel;
using Dashboard.Dominio.Interfaces;
using System.Web.Helpers;
using Newtonsoft.Json;
using System.Web.Mvc;
using Dashboard;
using Trirand.Web.Mvc;
using Dashboard.Dominio.Components.Grid;
using System.Web;
using Dashboard.Contexto;
using Dashboard.Dominio.Components.Grid.Interfaces;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class HistoricoxHodometroAgrupadoService : Dashboard.Dominio.Interfaces.Services
    {
        /// <summary>
        /// Filter state read by GetData, GetParams and GetFilter, and passed on to the Excel
        /// export, so all outputs use the same criteria.
        /// </summary>
        private IFiltro _filtro;
        /// <summary>
        /// Set only by the two-argument constructor; with the one-argument constructor it stays
        /// null, so every method that queries the database needs the first one.
        /// </summary>
        private DbContext context;

        public HistoricoxHodometroAgrupadoService(DbContext context, IFiltro filtro)
        {
            this._filtro = filtro;
            this.context = context;
        }

        public HistoricoxHodometroAgrupadoService(IFiltro filtro)
        {
            this._filtro = filtro;
        }

        /// <summary>
        /// Builds the where clause in stages: date condition first, then company and vehicle lists
        /// appended with AND. The result is a page list holding a single grid, with the report
        /// title added under "Titulo".
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            IBaseViewModel relatorio = new BaseViewModel();
            List<IBaseViewModel> pages = new List<IBaseViewModel>();
            bool nenhumResultado = true;
            // Default condition used when no date filter is set; either date branch below replaces
            // it completely rather than adding to it.
            string sqlWhere = "vh.DATA > '2999-01-01'";
            List<object> parametros = new List<object>();

            if (_filtro.CampoContemValor("data"))
            {
                string tipo = _filtro.PegarTipoFiltro("data");

                // "igual" covers one day: the same date is used for both bounds, with the upper
                // bound pushed to 23:59:59 so the whole day is included.
                if (tipo.Equals("igual"))
                {
                    // Expects the value as dd/MM/yyyy; splitting on '/' and joining parts 2, 1, 0
                    // with '-' gives yyyy-MM-dd for MySQL.
                    var ultimoRelatorio = _filtro.PegarValorCampo("data").Split('/');
                    sqlWhere = "vh.DATA >= @dataInicial AND vh.DATA <= @dataFinal";
                    parametros.Add(new MySqlParameter("@dataInicial", ultimoRelatorio[2] + "-" + ultimoRelatorio[1] + "-" + ultimoRelatorio[0]));
                    parametros.Add(new MySqlParameter("@dataFinal", ultimoRelatorio[2] + "-" + ultimoRelatorio[1] + "-" + ultimoRelatorio[0] + " 23:59:59"));
                }
                else
                {
                    // Any other operator is treated as a range: the first value is the start day
                    // and the second value is the end day, which is included up to 23:59:59.
                    var ultimoRelatorio = _filtro.PegarValorCampo("data").Split('/');
                    var ultimoRelatorio2 = _filtro.PegarValor2Campo("data").Split('/');
                    sqlWhere = "vh.DATA >= @dataInicial AND vh.DATA <= @dataFinal";
                    parametros.Add(new MySqlParameter("@dataInicial", ultimoRelatorio[2] + "-" + ultimoRelatorio[1] + "-" + ultimoRelatorio[0]));
                    parametros.Add(new MySqlParameter("@dataFinal", ultimoRelatorio2[2] + "-" + ultimoRelatorio2[1] + "-" + ultimoRelatorio2[0] + " 23:59:59"));
                }
            }

            string empresas = _filtro.PegarValorCampo("empresas");
            if (!string.IsNullOrEmpty(empresas))
            {
                // The company value is a JSON array of integers. An empty array adds no condition,
                // so all companies stay in.
                List<int> empresasCod = JsonConvert.DeserializeObject<List<int>>(empresas);
                if (empresasCod.Count > 0)
                {
                    if (!sqlWhere.Trim().Equals(""))
                        sqlWhere += " AND ";
                    // Codes are written as integers joined by commas, for example [3,7] gives "
                    // v.CODIGOEMPRESA IN (3,7)".
                    sqlWhere += " v.CODIGOEMPRESA IN (";
                    int cont = 0;
                    foreach (var operacao in empresasCod)
                    {
                        sqlWhere += (cont == 0 ? "" : ",") + operacao;
                        cont++;
                    }
                    sqlWhere += ")";
                }
            }

            if (_filtro.CampoContemValor("veiculos"))
            {
                // Same pattern as the company filter, but limited to vehicle codes; it runs only
                // when the filter reports a value for "veiculos".
                List<int> veiculosCodigo = JsonConvert.DeserializeObject<List<int>>(_filtro.PegarValorCampo("veiculos"));
                if (veiculosCodigo.Count > 0)
                {
                    if (!sqlWhere.Trim().Equals(""))
                        sqlWhere += " AND ";
                    sqlWhere += " v.CODIGO IN (";
                    int cont = 0;
                    foreach (var operacao in veiculosCodigo)
                    {
                        sqlWhere += (cont == 0 ? "" : ",") + operacao;
                        cont++;
                    }
                    sqlWhere += ")";
                }
            }

            if (nenhumResultado)
            {
                // The ORDER BY on vehicle code then date is what the grouping loop below depends
                // on, because a new group starts each time the code changes. COALESCE turns
                // missing readings and distances into 0, and GRUPOCONTROLE lists the vehicle's
                // control group codes separated by commas.
                List<HistoricoxHodometro> historicos = context.Database.SqlQuery<HistoricoxHodometro>(
                    @"SELECT v.CODIGO, v.IDENTIFICADOR, v.DESCRICAO, v.PLACA, vh.DATA, COALESCE(vh.HODOMETROFINAL,0) HODOMETROFINAL, COALESCE(vh.HODOMETROINICIAL, 0) HODOMETROINICIAL, COALESCE(dpv.DISTANCIA, 0) DISTANCIA,
                                                                                                        (SELECT GROUP_CONCAT(CODIGOGRUPOCONTROLE) FROM grupos_controle_veiculos gcv WHERE gcv.CODIGOVEICULO = v.CODIGO) GRUPOCONTROLE
                                                                                                  FROM veiculos_horimetro vh
                                                                                                  LEFT JOIN distancia_percorrida_dia_veiculo dpv ON dpv.CODIGOVEICULO = vh.CODIGOVEICULO AND dpv.DATA = vh.DATA
                                                                                                  LEFT JOIN veiculos v ON v.CODIGO = vh.CODIGOVEICULO
                                                                                                  WHERE " + sqlWhere + " ORDER BY v.CODIGO, vh.DATA", parametros.ToArray()).ToList();

                decimal totalHodometro = 0, totalIgnicao = 0;
                Grid.Grid grid = new Grid.Grid();
                grid.width = "100%";
                // -1 marks that no vehicle has been seen yet, so the first row writes the header
                // and no total row.
                int codVeiculoAtual = -1;
                string title = "";
                string cssLinha = "";

                foreach (var historico in historicos)
                {
                    // A change of vehicle code closes the previous vehicle's group with its total
                    // row, then resets the running totals for the new one.
                    if (historico.CODIGO != codVeiculoAtual)
                    {
                        if (codVeiculoAtual != -1)
                        {
                            // Percentage by which the odometer distance exceeds the recorded
                            // distance, for example 105 against 100 gives (105/100 - 1) * 100 = 5.
                            // A zero recorded total gives 0 instead of dividing by zero.
                            decimal diferenca = totalIgnicao.Equals(0) ? 0 : (((totalHodometro) / (totalIgnicao)) - 1) * 100;
                            IRow rowTotal = new GridRow() { CssClass = "trPersonalBorda1 trHeader" };
                            // ColSpan 4 covers the Data, Grupo Controle, Placa and Identificador
                            // columns, so the three totals line up under Hodômetro, Histórico(km)
                            // and Diferença.
                            rowTotal.AddCell(new GridTd() { InnerHtml = "Total", Align = "right", ColSpan = 4 });
                            rowTotal.AddCell(new GridTd() { InnerHtml = totalHodometro.ToString("#0.000"), Align = "right" });
                            rowTotal.AddCell(new GridTd() { InnerHtml = totalIgnicao.ToString("#0.000"), Align = "right" });
                            rowTotal.AddCell(new GridTd() { InnerHtml = diferenca.ToString("N") + "%", Align = "right" });
                            grid.addRow(rowTotal);
                        }

                        if (codVeiculoAtual == -1)
                        {

                            IRow rowTitle = new GridRow();
                            rowTitle.AddCell(new GridTd() { InnerHtml = "Data", Align = "center" });
                            rowTitle.AddCell(new GridTd() { InnerHtml = "Grupo Controle", Align = "center" });
                            rowTitle.AddCell(new GridTd() { InnerHtml = "Placa", Align = "center" });
                            rowTitle.AddCell(new GridTd() { InnerHtml = "Identificador", Align = "center" });
                            rowTitle.AddCell(new GridTd() { InnerHtml = "Hodômetro", Align = "center" });
                            rowTitle.AddCell(new GridTd() { InnerHtml = "Histórico(km)", Align = "center" });
                            rowTitle.AddCell(new GridTd() { InnerHtml = "Diferença", Align = "center" });
                            grid.addHeader(rowTitle);
                        }
                        
                        totalHodometro = 0;
                        totalIgnicao = 0;
                        codVeiculoAtual = historico.CODIGO;
                        // Clearing the style here makes each vehicle's first row unshaded,
                        // whatever the previous group ended with.
                        cssLinha = "";
                    }

                      // The odometer distance for the day is the final reading minus the initial
                      // one. A missing reading was already turned into 0 by the query.
                      decimal hodometro = historico.HODOMETROFINAL - historico.HODOMETROINICIAL;
                    // Divides the stored distance by 1000 to match the km column, for example
                    // 12500 becomes 12.5.
                    decimal ignicao = historico.DISTANCIA / 1000;
                    decimal diferencaLinha = 0;
                    diferencaLinha = ignicao.Equals(0) ? 0 : (((hodometro) / (ignicao)) - 1) * 100;


                    IRow row = new GridRow() { CssClass = cssLinha + " trPersonalBorda1" };
                    row.AddCell(new GridTd() { InnerHtml = historico.DATA.ToShortDateString(), Align = "center" });
                    row.AddCell(new GridTd() { InnerHtml = historico.GRUPOCONTROLE, Align = "center" });
                    row.AddCell(new GridTd() { InnerHtml = historico.PLACA, Align = "center" });
                    row.AddCell(new GridTd() { InnerHtml = historico.IDENTIFICADOR, Align = "center" });
                    // "#0.000" always shows three decimals; "N" below uses the current culture's
                    // number format.
                    row.AddCell(new GridTd() { InnerHtml = hodometro.ToString("#0.000"), Align = "right" });
                    row.AddCell(new GridTd() { InnerHtml = ignicao.ToString("#0.000"), Align = "right" });
                    row.AddCell(new GridTd() { InnerHtml = diferencaLinha.ToString("N") + "%", Align = "right" });
                    grid.addRow(row);

                    totalHodometro += hodometro;
                    totalIgnicao += ignicao;
                    // Switches between the grey class and no class after each row, giving
                    // alternating shading inside a vehicle's group.
                    cssLinha = string.IsNullOrEmpty(cssLinha) ? "trPersonalCinza" : string.Empty;
                }

                // Closes the last vehicle's group, which the loop never closes itself. With no
                // rows this still adds a total row with zeros and 0 percent, and no header row.
                decimal diferencaTotal = 0;
                diferencaTotal = totalIgnicao.Equals(0) ? 0 : (((totalHodometro) / (totalIgnicao)) - 1) * 100;
                IRow rowTotalFinal = new GridRow() { CssClass = "trPersonalBorda1 trHeader" };
                rowTotalFinal.AddCell(new GridTd() { InnerHtml = "Total", Align = "right", ColSpan = 4 });
                rowTotalFinal.AddCell(new GridTd() { InnerHtml = totalHodometro.ToString("#0.000"), Align = "right" });
                rowTotalFinal.AddCell(new GridTd() { InnerHtml = totalIgnicao.ToString("#0.000"), Align = "right" });
                rowTotalFinal.AddCell(new GridTd() { InnerHtml = diferencaTotal.ToString("N") + "%", Align = "right" });
                grid.addRow(rowTotalFinal);
                relatorio = new BaseViewModel(grid);
                ((BaseViewModel)relatorio).Title = title;
                pages.Add(relatorio);
            }

            PagesBaseViewModel ret = new PagesBaseViewModel(pages);
            ret.dados.Add("Titulo", "Relatório Histórico X Hodômetro");
            return ret;
        }

        /// <summary>
        /// Returns vehicle options under the key "veiculos", limited by deleted state and by the
        /// chosen operations. Text is "IDENTIFICADOR - DESCRICAO" and Value is the vehicle code.
        /// </summary>
        public object LoadVeiculos(string tipo_veiculo, string operacoes)
        {
            Dictionary<string, List<SelectListItem>> retorno = new Dictionary<string, List<SelectListItem>>();

            List<SelectListItem> veiculos = new List<SelectListItem>();

            string sqlWere = " WHERE v.APAGADO = 'F'";

            if (tipo_veiculo.ToLower().Equals("todos"))
            {
                sqlWere = "";
            }
            else if (tipo_veiculo.ToLower().Equals("apagados"))
            {
                sqlWere = " WHERE v.APAGADO = 'T'";
            }

            // The operations argument is a JSON array of integer codes, joined into an IN list
            // with AND or WHERE depending on whether a condition already exists.
            List<int> operacoesCod = JsonConvert.DeserializeObject<List<int>>(operacoes);
            if (operacoesCod.Count > 0)
            {
                if (!sqlWere.Trim().Equals(""))
                {
                    sqlWere += " AND vo.CODIGOOPERACOES IN (";
                }
                else
                {
                    sqlWere += " WHERE vo.CODIGOOPERACOES IN (";
                }
                int cont = 0;
                foreach (var operacao in operacoesCod)
                {
                    sqlWere += (cont == 0 ? "" : ",") + operacao;
                    cont++;
                }
                sqlWere += ")";
            }
            else
            {
                // An empty operations list replaces the whole clause with a condition that is
                // never true, so no vehicles are returned, whatever the deleted-state choice.
                sqlWere = " WHERE 1 = 2";
            }
            
            List<Dashboard.Contexto.Models.TabelaSelectGenerico> veiculosQ = context.Database.SqlQuery<Dashboard.Contexto.Models.TabelaSelectGenerico>(
                @"SELECT v.CODIGO, CONCAT(v.IDENTIFICADOR, ' - ', v.DESCRICAO) DESCRICAO
                                                                                               FROM veiculos v
                                                                                               LEFT JOIN veiculos_operacoes vo ON vo.CODIGOVEICULO = v.CODIGO" + sqlWere).ToList();

            foreach (var veiculoQ in veiculosQ)
            {
                veiculos.Add(new SelectListItem(){ Text = veiculoQ.descricao, Value = veiculoQ.codigo });
            }

            retorno.Add("veiculos", veiculos);

            return retorno;
        }       

        /// <summary>
        /// Supplies the initial form options: operations under "Operacoes", limited to the selected
        /// companies, and a vehicle list under "veiculos".
        /// </summary>
        public IBaseViewModel GetParams()
        {
            IBaseViewModel retorno = new BaseViewModel();

            string empresasWhere = "";
            string where = "1 = 1";

            if (!String.IsNullOrEmpty(_filtro.PegarValorCampo("empresas")))
            {
                // Company codes are read as strings, and entries that do not parse as integers are
                // skipped. If none parse, the condition stays "1 = 1" and every operation is
                // listed.
                List<string> listEmpresas = JsonConvert.DeserializeObject<List<string>>(_filtro.PegarValorCampo("empresas"));
                int codigoEmpresa;
                foreach (string empresaCod in listEmpresas)
                {
                    if (!int.TryParse(empresaCod, out codigoEmpresa))
                        continue;
                    empresasWhere += (string.IsNullOrEmpty(empresasWhere) ? "" : ", ") + codigoEmpresa;
                }

                if (!string.IsNullOrEmpty(empresasWhere))
                {
                    where = " CODIGOEMPRESA IN (" + empresasWhere + ")";
                }
            }
            List<SelectListItem> operacoes = new List<SelectListItem>();

            var operacoesQuery = context.Database.SqlQuery<Dashboard.Contexto.Models.TabelaSelectGenerico>(
                @"SELECT CODIGO, DESCRICAO
                                                                                       FROM operacoes WHERE " + where).ToList();

            foreach (var ope in operacoesQuery)
            {
                operacoes.Add(new SelectListItem() { Text = ope.descricao, Value = ope.codigo });
            }

            retorno.dados.Add("Operacoes", operacoes);

            List<SelectListItem> veiculos = new List<SelectListItem>();

			// The condition is never true, so the vehicle list here is always empty. LoadVeiculos
			// returns items of the same shape once operations are chosen.
			List<Dashboard.Contexto.Models.TabelaSelectGenerico> veiculosQ = context.Database.SqlQuery<Dashboard.Contexto.Models.TabelaSelectGenerico>(
                @"SELECT CODIGO, CONCAT(IDENTIFICADOR, ' - ', DESCRICAO) DESCRICAO
                                                                                       FROM veiculos WHERE 1=2").ToList();


			foreach (var veiculoQ in veiculosQ)
            {
                veiculos.Add(new SelectListItem() { Text = veiculoQ.descricao, Value = veiculoQ.codigo });
            }

            retorno.dados.Add("veiculos", veiculos);

            return retorno;
        }

        /// <summary>
        /// Renders GetData's result to an Excel file, passing the current filter and GetFilter's
        /// definitions along, and returns the generated file's URL path.
        /// </summary>
        public string GenerateExcel()
        {
            IBaseViewModel data = (IBaseViewModel)GetData(true);

            Dashboard.Dominio.Components.Excel excelRelatorio = new Excel(data, "HistoricoXHodometroAgrupado", "", true, _filtro, GetFilter(), false);
            excelRelatorio.GenerateExcel();

            return excelRelatorio.GetUrlPath();
        }

        /// <summary>
        /// Turns each page into an h1 title followed by its grid HTML. The ?. yields null for a
        /// missing grid, which adds nothing to the string, so that page still gets its heading.
        /// </summary>
        public string GeneratePDF()
        {
            string retorno = string.Empty;

            IBaseViewModel data = (IBaseViewModel)GetData(true);

            List<IHtmlString> htmlStr = new List<IHtmlString>();   
            foreach (IBaseViewModel p in data.getPages())
            {
                IHtmlString titleHtml = new HtmlString("<h1>" + (p.Title) + "</h1>" + (p.getGridHtml()?.ToString()));
                htmlStr.Add(titleHtml);
             }

            Dashboard.Dominio.Components.PDF pdfRelatorio = new Dashboard.Dominio.Components.PDF(htmlStr);
            pdfRelatorio.setFileName("Relatório Histórico X Hodômetro Agrupado");

            pdfRelatorio.setHeader("Relatório Histórico X Hodômetro Agrupado");
            pdfRelatorio.setOrientation("portrait");
            // The trPersonalCinza and trHeader rules style the alternating day rows and the total
            // rows that GetData assigns.
            pdfRelatorio.AddCss(@"td {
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

            pdfRelatorio.GeneratePdf();
            retorno = pdfRelatorio.GetUrlPath();

            return retorno;
        }

        /// <summary>
        /// Describes the filters offered to the user. The date filter's "igual" and "entre"
        /// operators match the two date branches in GetData.
        /// </summary>
        public JsonResult GetFilter()
        {
            IFiltroJson json = new FiltroJson();

            string sqlEmpresas = string.Empty;

            if (_filtro.CampoContemValor("empresas"))
            {
                List<string> empresasStr = JsonConvert.DeserializeObject<List<string>>(_filtro.PegarValorCampo("empresas"));
                int codigoEmpresa;
                // Keeps only entries that parse as integers before they are joined into the
                // vehicle option query. If none remain, no company condition is added.
                empresasStr = empresasStr.Where(e => int.TryParse(e, out codigoEmpresa)).ToList();
                if (empresasStr.Count > 0)
                    sqlEmpresas = " and CODIGOEMPRESA in (" + string.Join(",", empresasStr) + ")";
            }

            json.AddFiltro(new FiltroDisponivel() { CAMPO = "data", NOMEAMIGAVEL = "Data", TIPO = "data", OPERADORES = "igual,entre" });
            // The FILTRAR query lists vehicles not deleted, limited to the selected companies when
            // any are valid, ordered by code.
            json.AddFiltro(new FiltroDisponivel() { CAMPO = "veiculo", NOMEAMIGAVEL = "Veículo", TIPO = "numero", FILTRAR = "SELECT CODIGO, CONCAT(IDENTIFICADOR, ' - ', DESCRICAO) AS DESCRICAO FROM veiculos WHERE APAGADO = 'F' "+ sqlEmpresas +" ORDER BY CODIGO", OPERADORES = "selecionar" });

            return json.GetJson();
        }

        /// <summary>
        /// Does nothing; the width passed in has no effect on this report.
        /// </summary>
        public void setTotalWidth(int width)
        {
        }

        /// <summary>
        /// Throws NotSupportedException on every call, so this report offers no detail view.
        /// </summary>
        public IViewModel GetDataDetalhamento()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Throws NotSupportedException on every call, so no graph id can be set for this report.
        /// </summary>
        public void setGraphID(string id)
        {
            throw new NotSupportedException();
        }
    }
}
