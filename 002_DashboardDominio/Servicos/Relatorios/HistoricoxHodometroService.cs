/*
 * Builds a per-vehicle report that compares, day by day, the distance taken from odometer readings
 * with the recorded travelled distance, and supplies the filter options and exports for it.
 * GetData reads the shared IFiltro to build a SQL WHERE clause and a parameter list, runs one raw
 * query through the Entity Framework DbContext, and walks the rows ordered by vehicle and date.
 * Each time the vehicle code changes it closes the current Grid with a Total footer. GetParams and
 * LoadVeiculos fill select lists for operations, control groups, macro sectors and vehicles, and
 * GetFilter describes the available filters. GenerateExcel and GeneratePDF both call GetData and
 * pass its pages to the Excel and PDF helpers, which return the file URL.
 */
using Dapper;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Components.Grid.Interfaces;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using ExcelLibrary.SpreadSheet;
using Infraestrutura;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    /// <summary>
    /// Report service whose methods all read the same IFiltro; the methods that query the database
    /// need the constructor that also receives the DbContext.
    /// </summary>
    public class HistoricoxHodometroService : Services
    {
        /* Variaveis que devem estar e serem iniciadas em todas as classes de relatorio */
        private IFiltro _filtro;
        /// <summary>
        /// Set only by the two-argument constructor, so GetData, LoadVeiculos and GetParams throw
        /// NullReferenceException on an instance built with the filter-only constructor.
        /// </summary>
        private System.Data.Entity.DbContext context;

        public HistoricoxHodometroService(System.Data.Entity.DbContext context, IFiltro filtro)
        {
            _filtro = filtro;
            this.context = context;
        }
        public HistoricoxHodometroService(IFiltro filtro)
        {
            _filtro = filtro;
        }
        /* Variaveis que devem estar e serem iniciadas em todas as classes de relatorio */

        public IViewModel GetData(bool export = false)
        {
            IBaseViewModel gridTable;
            List<IBaseViewModel> gridRows = new List<IBaseViewModel>();
            bool legenda = true;
            List<object> parametros = new List<object>();
            
            // Default clause matches only rows dated after the year 2999, so without a date filter
            // the query returns nothing and the report holds a single table with only a zero Total
            // row.
            string where = "vh.DATA > '2999-01-01'";
            if (_filtro.CampoContemValor("data"))
            {
                // "igual" selects a single day; any other operator (GetFilter also offers "entre")
                // reads the second value as the end of the range.
                string tipo = _filtro.PegarTipoFiltro("data");
                if (tipo.Equals("igual"))
                {
                    // The value is day/month/year and is reordered into year-month-day through
                    // indexes [2], [1], [0]; a value with fewer than three parts throws
                    // IndexOutOfRangeException. The end bound gets 23:59:59 so the whole day is
                    // included, and @p0 and @p1 refer to the positions in parametros.
                    string[] valorInicial = _filtro.PegarValorCampo("data").Split('/');
                    parametros.Add(valorInicial[2] + "-" + valorInicial[1] + "-" + valorInicial[0]);
                    parametros.Add(valorInicial[2] + "-" + valorInicial[1] + "-" + valorInicial[0] + " 23:59:59");
                    where = "vh.DATA >= @p0 AND vh.DATA <= @p1";
                }
                else
                {
                    // Same reordering as above, with the start taken from the first value and the
                    // end from the second value at 23:59:59, so both end days are fully covered.
                    string[] valorInicial = _filtro.PegarValorCampo("data").Split('/');
                    string[] valorFinal = _filtro.PegarValor2Campo("data").Split('/');
                    parametros.Add(valorInicial[2] + "-" + valorInicial[1] + "-" + valorInicial[0]);
                    parametros.Add(valorFinal[2] + "-" + valorFinal[1] + "-" + valorFinal[0] + " 23:59:59");
                    where = "vh.DATA >= @p0 AND vh.DATA <= @p1";
                }
            }
            // Expected to hold a JSON array of integers; for example "[3,7]" appends "
            // v.CODIGOEMPRESA IN (3,7)".
            string empresasSelecionadas = _filtro.PegarValorCampo("empresas");

            if (!String.IsNullOrEmpty(empresasSelecionadas))
            {
                List<Int32> empresas = JsonConvert.DeserializeObject<List<Int32>>(empresasSelecionadas);

                if (empresas.Count > 0)
                {
                    // where is never empty at this point, so the AND is always added.
                    if (!where.Trim().Equals("")) where += " AND ";
                    where += " v.CODIGOEMPRESA IN (";
                    // cont2 counts the codes already written, so only the first code has no
                    // leading comma.
                    int cont2 = 0;
                    foreach (Int32 cod in empresas)
                    {
                        where += (cont2 == 0 ? "" : ",") + cod.ToString();
                        cont2++;
                    }
                    where += ")";
                }
            }
            if (_filtro.CampoContemValor("veiculos"))
            {
                // Same IN-list building as for companies, with vehicle codes matched against
                // v.CODIGO.
                List<Int32> veiculos = JsonConvert.DeserializeObject<List<Int32>>(_filtro.PegarValorCampo("veiculos"));

                if (veiculos.Count > 0)
                {
                    if (!where.Trim().Equals("")) where += " AND ";
                    where += " v.CODIGO IN (";
                    int cont2 = 0;
                    foreach (Int32 cod in veiculos)
                    {
                        where += (cont2 == 0 ? "" : ",") + cod.ToString();
                        cont2++;
                    }
                    where += ")";
                }
            }

            #region logica do relatorio
            // legenda is set to true above and never changed, so this block always runs.
            if (legenda)
            {
                // The LEFT JOINs keep odometer rows that have no distance record, and COALESCE
                // turns missing values into 0. ORDER BY v.CODIGO keeps each vehicle's days
                // together, which the change-of-vehicle check below depends on.
                List<HistoricoxHodometro> Registros = context.Database.SqlQuery<HistoricoxHodometro>(@"SELECT v.CODIGO, v.IDENTIFICADOR, v.DESCRICAO, v.PLACA, vh.DATA, COALESCE(vh.HODOMETROFINAL,0) HODOMETROFINAL, COALESCE(vh.HODOMETROINICIAL, 0) HODOMETROINICIAL, COALESCE(dpv.DISTANCIA, 0) DISTANCIA
                                                                                      FROM veiculos_horimetro vh
                                                                                      LEFT JOIN distancia_percorrida_dia_veiculo dpv ON dpv.CODIGOVEICULO = vh.CODIGOVEICULO AND dpv.DATA = vh.DATA
                                                                                      LEFT JOIN veiculos v ON v.CODIGO = vh.CODIGOVEICULO
                                                                                      WHERE " + where + " ORDER BY v.CODIGO, vh.DATA", parametros.ToArray()).ToList();

                // For the current vehicle, mediaV sums the odometer differences and mediaP sums
                // the km values; both are running totals, not averages.
                decimal mediaV = 0, mediaP = 0;
                // This first grid is filled only when there are no rows; it then receives the
                // final Total footer and is returned with an empty title.
                Grid.Grid grid = new Grid.Grid();

                // Holds the code of the vehicle being built; -1 before the first row, so the first
                // row opens a grid without closing one.
                int CODIGOSETOR = -1;
                string titleNomeSetor = "";
                decimal total;
                IRow grow1 = null;
                string classCss = "";
                foreach (HistoricoxHodometro item in Registros)
                {
                    /*Mudou de Veículo*/
                    if (CODIGOSETOR != item.CODIGO)
                    {
                        // Before starting the next vehicle, the finished vehicle's grid gets its
                        // footer and is added to the pages.
                        if (CODIGOSETOR != -1)
                        {
                            /*Exibe o Total*/
                            total = (mediaP.Equals(decimal.Zero) ? decimal.Zero : Convert.ToDecimal(mediaV) / Convert.ToDecimal(mediaP) - 1) * 100;
                            grow1 = new GridRow() { CssClass = "trPersonalBorda1 trHeader" };
                            grow1.AddCell(new GridTd() { InnerHtml = "Total", Align = "right" });
                            grow1.AddCell(new GridTd() { InnerHtml = mediaV.ToString("#0.000"), Align = "right" });
                            grow1.AddCell(new GridTd() { InnerHtml = mediaP.ToString("#0.000"), Align = "right" });
                            grow1.AddCell(new GridTd() { InnerHtml = total.ToString("N") + "%", Align = "right" });
                            grid.addFooter(grow1);

                            gridTable = new BaseViewModel(grid);
                            gridTable.Title = titleNomeSetor;
                            gridRows.Add(gridTable);
                        }

                        /* Cria o title */
                        grid = new Grid.Grid();
                        grid.CssClass = "tablePersonalBorda";
                        grid.addAttributes("width", "100%");
                        titleNomeSetor = "Veículo: " + item.IDENTIFICADOR + " " + item.DESCRICAO + " (" + item.PLACA + ")";
                        grid.gridName = titleNomeSetor;

                        /* Insere um cabeçalho com a identificação do veículo */
                        IRow gHeader1 = new GridRow();
                        gHeader1.AddCell(new GridTd() { InnerHtml = "Veículo: " + item.IDENTIFICADOR + " " + item.DESCRICAO + " (" + item.PLACA + ")", Align = "center", ColSpan = 4 });
                        grid.addHeader(gHeader1);

                        /* Insere um cabeçalho referente a legenda das colunas */
                        gHeader1 = new GridRow();
                        gHeader1.AddCell(new GridTd() { InnerHtml = "Data", Align = "center" });
                        gHeader1.AddCell(new GridTd() { InnerHtml = "Hodômetro", Align = "center" });
                        gHeader1.AddCell(new GridTd() { InnerHtml = "Histórico(km)", Align = "center" });
                        gHeader1.AddCell(new GridTd() { InnerHtml = "Diferença", Align = "center" });

                        grid.addHeader(gHeader1);
                        // Sums and row striping restart for every vehicle.
                        mediaV = 0; mediaP = 0;

                        /*Inicia somatorio do veículo*/
                        CODIGOSETOR = item.CODIGO;
                        classCss = "";
                    }

                    // The day's distance from the odometer, end reading minus start reading.
                    decimal vDistanciaPercorrida = (item.HODOMETROFINAL - item.HODOMETROINICIAL);
                    // DISTANCIA divided by 1000, the value shown under the "Histórico(km)" header;
                    // for example 50000 gives 50.
                    decimal km = (item.DISTANCIA / 1000);

                    decimal diferencaPercentual = 0;
                    // For example an odometer difference of 52 against 50 km gives (52/50 - 1) *
                    // 100 = 4, shown as "4.00%". A zero km value gives 0 instead of dividing.
                    diferencaPercentual = km.Equals(decimal.Zero) ? decimal.Zero : (vDistanciaPercorrida / km - 1) * 100;

                    // classCss alternates between empty and "trPersonalCinza" after each row, so
                    // every second row of a vehicle is shaded.
                    IRow grow3 = new GridRow() { CssClass = classCss + " trPersonalBorda1" };
                    grow3.AddCell(new GridTd() { InnerHtml = item.DATA.ToShortDateString(), Align = "center" });
                    grow3.AddCell(new GridTd() { InnerHtml = vDistanciaPercorrida.ToString("#0.000"), Align = "right" });
                    grow3.AddCell(new GridTd() { InnerHtml = km.ToString("#0.000"), Align = "right" });
                    grow3.AddCell(new GridTd() { InnerHtml = diferencaPercentual.ToString("N") + "%", Align = "right" });
                    grid.addRow(grow3);

                    mediaV += vDistanciaPercorrida;
                    mediaP += km;
                    classCss = string.IsNullOrEmpty(classCss) ? "trPersonalCinza" : string.Empty;
                }

                /*Exibe o Total do último veículo*/
                total = 0;
                // Closes the last vehicle after the loop. It also runs when there were no rows,
                // which produces the totals-only table described above.
                total = (mediaP.Equals(decimal.Zero) ? decimal.Zero : Convert.ToDecimal(mediaV) / Convert.ToDecimal(mediaP) - 1) * 100;
                grow1 = new GridRow() { CssClass = "trPersonalBorda1 trHeader" };
                grow1.AddCell(new GridTd() { InnerHtml = "Total", Align = "right" });
                grow1.AddCell(new GridTd() { InnerHtml = mediaV.ToString("#0.000"), Align = "right" });
                grow1.AddCell(new GridTd() { InnerHtml = mediaP.ToString("#0.000"), Align = "right" });
                grow1.AddCell(new GridTd() { InnerHtml = total.ToString("N") + "%", Align = "right" });
                grid.addFooter(grow1);

                gridTable = new BaseViewModel(grid);
                gridTable.Title = titleNomeSetor;
                gridRows.Add(gridTable);
            }
            #endregion

            // Every vehicle table becomes one page, and the report title is stored under "Titulo".
            PagesBaseViewModel ret = new PagesBaseViewModel(gridRows);
            ret.dados.Add("Titulo", "Relatório Histórico X Hodômetro");

            return ret;
        }

        /// <summary>
        /// Returns the vehicles for the vehicle select list under the key "veiculos", narrowed by
        /// operations, control groups and macro sectors from the filter. tipo_veiculo must not be
        /// null because ToLower is called on it.
        /// </summary>
        public object LoadVeiculos(string tipo_veiculo)
        {
            Dictionary<string, List<SelectListItem>> lstRetorno = new Dictionary<string, List<SelectListItem>>();
            List<SelectListItem> lstVeiculos = new List<SelectListItem>();
            List<object> parametros = new List<object>();

            string condicao = " WHERE v.APAGADO = 'F'";
            if (tipo_veiculo.ToLower().Equals("todos"))
            {
                condicao = "";
            }
            else if (tipo_veiculo.ToLower().Equals("apagados"))
            {
                condicao = " WHERE v.APAGADO = 'T'";
            }

            if (_filtro.CampoContemValor("operacoes"))
            {
                List<Int32> operacoes = JsonConvert.DeserializeObject<List<Int32>>(_filtro.PegarValorCampo("operacoes"));
                if (!String.IsNullOrEmpty(condicao))
                {
                    // The list starts with 0, so the IN list stays valid when the JSON array is
                    // empty; the integer codes from the filter are appended after it.
                    condicao += " AND vo.CODIGOOPERACOES IN (0";
                }
                else
                {
                    condicao += " WHERE vo.CODIGOOPERACOES IN (0";
                }

                foreach (Int32 item in operacoes)
                {
                    condicao += "," + item.ToString(); ;
                }
                condicao += ")";
            }

            if (_filtro.CampoContemValor("grupodecontrole"))
            {
                // A comma-separated string in which pieces that do not parse as integers are
                // skipped; for example "5,x,8" gives IN (0,5,8).
                string[] grupodecontrole = _filtro.PegarValorCampo("grupodecontrole").Split(',');
                if (!String.IsNullOrEmpty(condicao))
                {
                    condicao += " AND gcv.CODIGOGRUPOCONTROLE IN (0";
                }
                else
                {
                    condicao += " WHERE gcv.CODIGOGRUPOCONTROLE IN (0";
                }
                foreach (string item in grupodecontrole)
                {
                    int codigoGrupo;
                    if (int.TryParse(item, out codigoGrupo))
                        condicao += "," + codigoGrupo.ToString();
                }
                condicao += ")";
            }

            List<TabelaSelectGenerico> Veiculo;

            // With macro sectors the query starts from setores_realizados, so only vehicles with
            // executed sectors in the date range are returned.
            if (_filtro.CampoContemValor("macrosetor"))
            {
                string[] macrosetor = _filtro.PegarValorCampo("macrosetor").Split(',');
                if (!String.IsNullOrEmpty(condicao))
                {
                    condicao += " AND ";
                }
                else
                {
                    condicao += " WHERE ";
                }

                // Any exception while reading or reordering the date range falls back to a fixed
                // condition that adds no parameters.
                try
                {
                    string[] valorInicial = _filtro.PegarValorCampo("data").Split('/');
                    string[] valorFinal = _filtro.PegarValor2Campo("data").Split('/');
                    string dataInicial = valorInicial[2] + "-" + valorInicial[1] + "-" + valorInicial[0];
                    string dataFinal = valorFinal[2] + "-" + valorFinal[1] + "-" + valorFinal[0] + " 23:59:59";
                    // Placeholder numbers come from parametros.Count before the values are added,
                    // so names and positions stay aligned; with an empty list the dates become @p0
                    // and @p1 and the macro sectors start at @p2.
                    condicao += " sr.DATA_EXECUCAO >= @p" + parametros.Count + " AND sr.DATA_EXECUCAO <= @p" + (parametros.Count + 1) + " ";
                    parametros.Add(dataInicial);
                    parametros.Add(dataFinal);
                }
                catch
                {
                    condicao += " sr.DATA_EXECUCAO >= '' AND sr.DATA_EXECUCAO <= '' ";
                }

                // Each macro sector name is passed as its own parameter, numbered from the current
                // count.
                condicao += " AND s.MACRO_SETOR IN (''";
                foreach (string item in macrosetor)
                {
                    condicao += ",@p" + parametros.Count;
                    parametros.Add(item);
                }
                condicao += ")";

                Veiculo = context.Database.SqlQuery<TabelaSelectGenerico>(@"SELECT DISTINCT v.CODIGO, CONCAT(v.IDENTIFICADOR, ' - ', v.DESCRICAO) DESCRICAO
                                                                                            FROM setores_realizados sr
                                                                                            LEFT JOIN setores s ON s.CODIGO = sr.CODIGOSETOR
                                                                                            LEFT JOIN veiculos v ON v.CODIGO = sr.CODIGOVEICULO
                                                                                            LEFT JOIN veiculos_operacoes vo ON vo.CODIGOVEICULO = v.CODIGO
                                                                                            LEFT JOIN grupos_controle_veiculos gcv ON gcv.CODIGOVEICULO = v.CODIGO " + condicao, parametros.ToArray()).ToList();
            }
            else
            {
                // Without macro sectors no parameters are passed, because condicao then contains
                // only integer literals.
                Veiculo = context.Database.SqlQuery<TabelaSelectGenerico>(@"SELECT DISTINCT v.CODIGO, CONCAT(v.IDENTIFICADOR, ' - ', v.DESCRICAO) DESCRICAO
                                                                                               FROM veiculos v
                                                                                               LEFT JOIN veiculos_operacoes vo ON vo.CODIGOVEICULO = v.CODIGO
                                                                                               LEFT JOIN grupos_controle_veiculos gcv ON gcv.CODIGOVEICULO = v.CODIGO " + condicao).ToList();
            }

            foreach (TabelaSelectGenerico item in Veiculo)
            {
                lstVeiculos.Add(new SelectListItem() { Text = item.descricao, Value = item.codigo });
            }
            lstRetorno.Add("veiculos", lstVeiculos);

            return lstRetorno;
        }

        /// <summary>
        /// Loads the select lists for operations, control groups and macro sectors, limited to the
        /// chosen companies, plus an empty vehicle list.
        /// </summary>
        public IBaseViewModel GetParams()
        {
            IBaseViewModel gridTable = new BaseViewModel();

            /* Variaveis da clausula WHERE */
            string empresas = "";
            // "1 = 1" keeps the trailing "AND " + condicao valid when no company is chosen. It is
            // replaced by an IN list only when at least one entry parses as an integer.
            string condicao = "1 = 1";
            /* Variaveis da clausula WHERE */


            /*Sempre verificar se não esta vindo vazio, pois todos os campos karai e filtro retornaram vazio nos parametros*/
            if (!String.IsNullOrEmpty(_filtro.PegarValorCampo("empresas")))
            {
                // Companies arrive as a JSON array of strings and non-integer entries are skipped;
                // for example ["4","x","9"] gives " CODIGOEMPRESA IN (4, 9)".
                List<string> lstEmpresas = JsonConvert.DeserializeObject<List<string>>(_filtro.PegarValorCampo("empresas"));
                foreach (string item in lstEmpresas)
                {
                    int codigoEmpresa;
                    if (int.TryParse(item, out codigoEmpresa))
                        empresas += (string.IsNullOrEmpty(empresas) ? "" : ", ") + codigoEmpresa.ToString();
                }
                if (!String.IsNullOrEmpty(empresas))
                {
                    condicao = " CODIGOEMPRESA IN (" + empresas + ")";
                }
            }

            List<SelectListItem> lstTurnos = new List<SelectListItem>();
            List<TabelaSelectGenerico> Turnos = context.Database.SqlQuery<TabelaSelectGenerico>(@"SELECT CODIGO, DESCRICAO
                                                                                       FROM operacoes WHERE APAGADO = 'F' AND " + condicao).ToList();
            foreach (TabelaSelectGenerico item in Turnos)
            {
                lstTurnos.Add(new SelectListItem() { Text = item.descricao, Value = item.codigo });
            }
            gridTable.dados.Add("Operacoes", lstTurnos);

            List<SelectListItem> lstGrupos = new List<SelectListItem>();
            List<TabelaSelectGenerico> Grupos = context.Database.SqlQuery<TabelaSelectGenerico>(@"SELECT gc.CODIGO, CONCAT(e.APELIDO, ' - ', gc.DESCRICAO) DESCRICAO
                                                                                       FROM grupos_controle gc
                                                                                       JOIN empresas e ON e.CODIGO = gc.CODIGOEMPRESA
                                                                                       WHERE gc.APAGADO = 'F' AND " + condicao).ToList();
            foreach (TabelaSelectGenerico item in Grupos)
            {
                lstGrupos.Add(new SelectListItem() { Text = item.descricao, Value = item.codigo });
            }
            gridTable.dados.Add("GrupoDeControle", lstGrupos);

            List<SelectListItem> lstMacroSetor = new List<SelectListItem>();
            // DISTINCT over a constant 0 and MACRO_SETOR yields one entry per distinct name. The
            // name is used as the item's Value because the code is constant, and LoadVeiculos
            // compares those names with s.MACRO_SETOR.
            List<TabelaSelectGenerico> MacroSetores = context.Database.SqlQuery<TabelaSelectGenerico>(@"SELECT DISTINCT 0 CODIGO, MACRO_SETOR DESCRICAO 
                                                                                                     FROM setores WHERE APAGADO = 'F' AND " + condicao).ToList();
            foreach (TabelaSelectGenerico item in MacroSetores)
            {
                lstMacroSetor.Add(new SelectListItem() { Text = item.descricao, Value = item.descricao });
            }
            gridTable.dados.Add("MacroSetor", lstMacroSetor);

            List<SelectListItem> lstVeiculos = new List<SelectListItem>();
            // WHERE 1=2 returns no rows, so "veiculos" starts empty; LoadVeiculos returns the
            // vehicles under the same key.
            List<TabelaSelectGenerico> Veiculo = context.Database.SqlQuery<TabelaSelectGenerico>(@"SELECT CODIGO, CONCAT(IDENTIFICADOR, ' - ', DESCRICAO) DESCRICAO
                                                                                       FROM veiculos WHERE 1=2").ToList();
            foreach (TabelaSelectGenerico item in Veiculo)
            {
                lstVeiculos.Add(new SelectListItem() { Text = item.descricao, Value = item.codigo });
            }
            gridTable.dados.Add("veiculos", lstVeiculos);

            return gridTable;
        }

        /// <summary>
        /// Metodo responsavel por gerar e exportar em Excel o relatorio programado
        /// </summary>
        /// <returns>Retorna a url em que o arquivo com os dados exportados esta localizado</returns>
        public string GenerateExcel()
        {
            // Casts the PagesBaseViewModel returned by GetData to IBaseViewModel, so the Excel
            // helper receives all vehicle pages.
            IBaseViewModel tabelas = (IBaseViewModel)GetData(true);

            // Besides the report pages, the helper receives the current filter and the filter
            // description from GetFilter.
            Excel excel = new Excel(tabelas, "HistoricoXHodometro", "", true, _filtro, GetFilter(), false);
            excel.GenerateExcel();
            return excel.GetUrlPath();
        }

        /// <summary>
        /// Metodo responsavel por gerar e exportar em PDF o relatorio programado
        /// </summary>
        /// <returns>Retorna a url em que o arquivo com os dados exportados esta localizado</returns>
        public string GeneratePDF()
        {
            string stringPdf = string.Empty;
            IBaseViewModel tabelas = (IBaseViewModel)GetData(true);

            List<IHtmlString> lstHtmlStrings = new List<IHtmlString>();
            // Each page, one per vehicle, becomes an h1 with its title followed by its grid HTML.
            // Because of ?., a page whose grid HTML is null yields only the heading.
            foreach (IBaseViewModel item in tabelas.getPages())
            {
                IHtmlString curHtml = new HtmlString("<h1>" + item.Title + "</h1>" + item.getGridHtml()?.ToString());
                lstHtmlStrings.Add(curHtml);
            }

            PDF pdf = new PDF(lstHtmlStrings);
            pdf.setFileName("Relatório Histórico X Hodômetro");
            pdf.setHeader("Relatório Histórico X Hodômetro");
            pdf.setOrientation("portrait");
            // These styles match the class names GetData assigns to rows and tables. The braces
            // are doubled because the string is interpolated ($@).
            pdf.AddCss($@"td {{
                            padding-right: 5px;
                            padding-left: 5px;
                        }}

                        .GridTable{{
                            font-family:arial;
                            font-size:11px;
                            border-bottom: 1px solid black;
                        }}
                        
                        .TdTitle2{{
                            font-size: 17px;
                            border-bottom: 1px solid black;
                            height:40px;
                            text-align:center;
                            font-weight: bold;
                        }}

                        .trPersonalCinza {{
                            background-color: #D8D8D8;
                        }}

                        .tablePersonalBorda {{
                            border-collapse: collapse;
                        }}
                        
                        .rowTotal{{
                            border-top: 1px solid black;
                            font-weight: bold;
                            font-size: 13px;
                        }}

                        h1 {{
                            margin-bottom: 10px;
                        }}

                        thead tr {{
                            background-color: #464949;
                            color: #ffffff;
                        }}

                        .trHeader {{
                            background-color: #464949;
                            color: #ffffff;
                        }}

                        .tablePersonalBorda tr {{
                            height:25px;
                        }}");

            pdf.GeneratePdf();
            return pdf.GetUrlPath();
        }

        public JsonResult GetFilter()
        {
            IFiltroJson gridFiltro = new FiltroJson();
            string whereSit = string.Empty;
            if (_filtro.CampoContemValor("empresas"))
            {
                // Only entries that parse as integers are kept and are joined as they were given;
                // for example ["2","a"] gives " and CODIGOEMPRESA in (2)".
                List<string> empresas = JsonConvert.DeserializeObject<List<string>>(_filtro.PegarValorCampo("empresas"))
                    .Where(e => { int codigo; return int.TryParse(e, out codigo); }).ToList();
                if (empresas.Count > 0)
                    whereSit = " and CODIGOEMPRESA in (" + string.Join(",", empresas) + ")";
            }
            // "igual" and "entre" correspond to the single-day branch and the range branch of
            // GetData's date handling.
            gridFiltro.AddFiltro(new FiltroDisponivel() { CAMPO = "data", NOMEAMIGAVEL = "Data", TIPO = "data", OPERADORES = "igual,entre" });
            // The vehicle options are loaded from non-deleted vehicles, limited to the chosen
            // companies when there are any.
            gridFiltro.AddFiltro(new FiltroDisponivel() { CAMPO = "veiculo", NOMEAMIGAVEL = "Veículo", TIPO = "numero", FILTRAR = "SELECT CODIGO, CONCAT(IDENTIFICADOR, ' - ', DESCRICAO) AS DESCRICAO FROM veiculos WHERE APAGADO = 'F' " + whereSit + " ORDER BY CODIGO", OPERADORES = "selecionar" });
            return gridFiltro.GetJson();
        }

        /// <summary>
        /// Intentionally does nothing; the width is not used by this report.
        /// </summary>
        public void setTotalWidth(int width)
        {
            /*Não tem necessidade*/
        }

        /// <summary>
        /// Always throws NotSupportedException; the report has no detail view.
        /// </summary>
        public IViewModel GetDataDetalhamento()
        {
            /*Não tem necessidade*/
            throw new NotSupportedException();
        }

        /// <summary>
        /// Always throws NotSupportedException; the report has no chart.
        /// </summary>
        public void setGraphID(string id)
        {
            /*Não tem necessidade*/
            throw new NotSupportedException();
        }
    }
}
