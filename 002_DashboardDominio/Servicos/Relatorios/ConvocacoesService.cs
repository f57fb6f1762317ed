/*
 * Builds the driver-summons report and the option lists for its filter screen. Every input is read
 * through the injected IFiltro, and every query runs as raw SQL through the Entity Framework
 * DbContext against convocacoes_motoristas. GetData turns the filter into a WHERE clause with
 * positional parameters and fetches alarm rows sorted by driver and summons. It then folds those
 * rows into grids for one of three layouts: analytic, synthetic or ranking. GeneratePDF and
 * GenerateExcel both call GetData, pass its pages to the PDF and Excel components, and return the
 * generated file's URL path. LoadMotoristas, LoadVeiculos and GetParams rebuild the same date
 * clause to fill select lists keyed by name.
 */
using Dapper;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Components.Grid.Interfaces;
using Dashboard.Dominio.Interfaces;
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
    /// Holds no state besides the filter and the context given to a constructor, so each call
    /// re-reads the filter and runs its queries again.
    /// </summary>
    public class ConvocacoesService : Interfaces.Services
    {
        /// <summary>
        /// Every method reads its inputs from this filter at call time, so a change to the filter
        /// between calls changes the SQL that is built.
        /// </summary>
        private IFiltro _filtro;

        /// <summary>
        /// Every query method reads context.Database. Only the two-argument constructor assigns
        /// this field; an instance built with the filter alone leaves it null.
        /// </summary>
        private DbContext context;
        public ConvocacoesService(DbContext context, IFiltro filtro)
        {
            _filtro = filtro;
            this.context = context;
        }
        public ConvocacoesService(IFiltro filtro)
        {
            _filtro = filtro;
        }

        /// <summary>
        /// Builds the report pages. tiporelatorio '1' gives one grid per driver with every alarm
        /// row and a totals footer. '2' gives one grid with a totals row per driver. '3' gives one
        /// grid of per-driver counts sorted by alarm count. Any other value adds no pages, but a
        /// PagesBaseViewModel is still returned, titled with the Analítico layout because
        /// nomeRelatorio keeps its default.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            var page = new BaseViewModel();
            var pages = new List<IBaseViewModel>();
            bool runFilter = true;

            string nomeRelatorio = "Analítico";

            // The value is compared with Equals below, so the filter must hold a value for
            // tiporelatorio when a query runs.
            var tiporelatorio = _filtro.PegarValorCampo("tiporelatorio");
            var parametros = new List<object>();
            // Default clause when no 'entre' range is given: only alarms dated after 2999-01-01
            // match. Later filters append with AND, so this string always holds a complete
            // condition.
            string whereDate = "DATA_ALARME > '2999-01-01'";
            if (_filtro.CampoContemValor("data"))
            {
                // Only the 'entre' filter type replaces the default clause; any other type leaves
                // it as it is.
                var filterType = _filtro.PegarTipoFiltro("data");
                if (filterType.Equals("entre"))
                {
                    // Each bound is expected as 'dd/MM/yyyy' followed by a space and a time. The
                    // space split separates date from time, and the date then splits on '/'. A
                    // bound with no time part makes valorstring[1] out of range.
                    var valorstring = _filtro.PegarValorCampo("data").Split(' ');
                    var valor = valorstring[0].Split('/');

                    var valorstring2 = _filtro.PegarValor2Campo("data").Split(' ');
                    var valor2 = valorstring2[0].Split('/');

                    // The two bounds become parameters {0} and {1}, so they must be the first two
                    // entries of parametros. The driver placeholders below number themselves from
                    // parametros.Count so that they follow these two.
                    whereDate = "DATA_ALARME >= {0} AND DATA_ALARME <= {1}";
                    // Reorders the parts into year-month-day and keeps the time, so parts dd, MM,
                    // yyyy with time HH:mm become 'yyyy-MM-dd HH:mm'.
                    parametros.Add(valor[2] + "-" + valor[1] + "-" + valor[0] + " " + valorstring[1]);
                    parametros.Add(valor2[2] + "-" + valor2[1] + "-" + valor2[0] + " " + valorstring2[1]);
                }
            }
            // Vehicle codes are written into the SQL text, and only entries that parse as long are
            // kept. The leading 0 keeps the IN list from being empty. For example, '5,x,7' gives '
            // AND CODIGO_VEICULO IN (0, 5, 7)', and 'x' alone gives 'IN (0)'.
            if (_filtro.CampoContemValor("veiculos"))
            {
                whereDate += " AND CODIGO_VEICULO IN (0";
                var veiculos = _filtro.PegarValorCampo("veiculos").Split(',');
                foreach (var item in veiculos)
                {
                    long codigoVeiculo;
                    if (long.TryParse(item, out codigoVeiculo))
                    {
                        whereDate += ", " + codigoVeiculo;
                    }
                }
                whereDate += ")";
            }
            // Driver registrations go in as query parameters. The list starts with the '==+=='
            // literal so it is never empty. Each item gets placeholder {n}, where n is its index
            // in parametros: after a date range, 'A,B' yields IN ('==+==', {2}, {3}). Items are
            // used exactly as split, so a space after a comma stays part of the value.
            if (_filtro.CampoContemValor("motoristas"))
            {
                whereDate += " AND MATRICULA_MOTORISTA IN ('==+=='";
                var motoristas = _filtro.PegarValorCampo("motoristas").Split(',');
                foreach (var item in motoristas)
                {
                    whereDate += ", {" + parametros.Count + "}";
                    parametros.Add(item);
                }
                whereDate += ")";
            }
            if (runFilter)
            {
                // Returns one row per alarm, joined to vehicles for plate and identifier. The LEFT
                // JOIN keeps alarms whose vehicle code has no match, leaving PLACA and
                // IDENTIFICADOR null. All three layouts depend on the ORDER BY: a driver's rows
                // arrive together, and within a driver the rows of one summons arrive together.
                var list = context.Database.SqlQuery<Convocacoes>(
                    "SELECT c.*, v.PLACA, v.IDENTIFICADOR FROM convocacoes_motoristas c" +
                                                                      " LEFT JOIN veiculos v ON v.CODIGO = c.CODIGO_VEICULO" +
                                                                      " WHERE " +
                                                                      whereDate + " ORDER BY MATRICULA_MOTORISTA, CODIGO_CONVOCACAO, DATA_ALARME", parametros.ToArray()).ToList();
                if (tiporelatorio.Equals("1"))//"Analítico"
                {
                    nomeRelatorio = "Analítico";
                    // Marker for 'no driver yet'. The first row differs from it unless a
                    // registration equals the marker itself, so no footer is written before the
                    // first header.
                    string MatriculaAtual = "==+==";
                    // CSS class for the next body row. It toggles between empty and
                    // 'trPersonalCinza' to stripe alarm rows, and restarts empty for each driver.
                    string tr = "";
                    Grid.Grid GridAtual = new Grid.Grid();

                    IRow trt = null;
                    // Per-driver counters, reset when a new registration starts. Convoca holds the
                    // previous row's summons code, so repeated rows of one summons add once to
                    // totalConvocacoes while totalAlarmes counts every row.
                    int Convoca = 0;
                    int totalConvocacoes = 0;
                    int totalAlarmes = 0;
                    int Abertas = 0;
                    int AtrazadasT = 0;
                    int NoPrazoT = 0;
                    foreach (Convocacoes convoca in list)
                    {
                        // A change of registration closes the current driver's grid and opens a
                        // new one. This relies on the sort above to keep each driver's rows
                        // contiguous.
                        if (!MatriculaAtual.Equals(convoca.MATRICULA_MOTORISTA))
                        {
                            if (!MatriculaAtual.Equals("==+=="))
                            {
                                #region footer
                                // The footer cells span 1+1+2+2+2+3 = 11 columns, matching the
                                // 11-column header rows.
                                trt = new GridRow() { CssClass = "trPersonalBorda1 trHeader" };
                                trt.AddCell(new GridTd() { InnerHtml = "Total Motorista", Align = "right" });
                                trt.AddCell(new GridTd() { InnerHtml = "Alarmes: " + totalAlarmes.ToString("0"), Align = "right" });
                                trt.AddCell(new GridTd() { InnerHtml = "Convocações: " + totalConvocacoes.ToString("0"), Align = "right", ColSpan = 2 });
                                trt.AddCell(new GridTd() { InnerHtml = "Abertas: " + Abertas.ToString("0"), Align = "right", ColSpan = 2 });
                                trt.AddCell(new GridTd() { InnerHtml = "No Prazo: " + NoPrazoT.ToString("0"), Align = "right", ColSpan = 2 });
                                trt.AddCell(new GridTd() { InnerHtml = "Atrazadas: " + AtrazadasT.ToString("0"), Align = "right", ColSpan = 3 });
                                GridAtual.addFooter(trt);
                                #endregion

                                // The finished grid becomes its own page, titled with the previous
                                // registration. A fresh Grid replaces it before the new header
                                // rows are added, so they never land in the closed grid.
                                page = new BaseViewModel(GridAtual);
                                page.Title = "Convocações " + MatriculaAtual;
                                GridAtual = new Grid.Grid();
                                pages.Add(page);
                            }

                            #region header
                            // Three header rows follow. The first is the driver line spanning all
                            // 11 columns, the second holds group captions spanning 2+2+3+4 = 11,
                            // and the third has one caption per body column.
                            GridAtual.CssClass = "tablePersonalBorda";
                            GridAtual.addAttributes("width", "100%");
                            GridAtual.gridName = "Convocações " + convoca.MATRICULA_MOTORISTA;
                            var row = new GridRow();
                            row.AddCell(new GridTd() { InnerHtml = "Motorista: " + convoca.MATRICULA_MOTORISTA + " " + convoca.NOME_MOTORISTA, Align = "Left", ColSpan = 11 });
                            GridAtual.addHeader(row);

                            row = new GridRow();
                            row.AddCell(new GridTd() { InnerHtml = "Alarme", Align = "center", ColSpan = 2 });
                            row.AddCell(new GridTd() { InnerHtml = "Veiculo", Align = "center", ColSpan = 2 });
                            row.AddCell(new GridTd() { InnerHtml = "Convocação", Align = "center", ColSpan = 3 });
                            row.AddCell(new GridTd() { InnerHtml = "Chamada", Align = "center", ColSpan = 4 });
                            GridAtual.addHeader(row);

                            row = new GridRow();
                            row.AddCell(new GridTd() { InnerHtml = "Data", Align = "center" });
                            row.AddCell(new GridTd() { InnerHtml = "Descrição", Align = "center" });
                            row.AddCell(new GridTd() { InnerHtml = "Placa", Align = "center" });
                            row.AddCell(new GridTd() { InnerHtml = "Identificador", Align = "center" });
                            row.AddCell(new GridTd() { InnerHtml = "Abertura", Align = "center" });
                            row.AddCell(new GridTd() { InnerHtml = "Reincidente", Align = "center" });
                            row.AddCell(new GridTd() { InnerHtml = "Observação", Align = "center" });
                            row.AddCell(new GridTd() { InnerHtml = "Comparecimento", Align = "center" });
                            row.AddCell(new GridTd() { InnerHtml = "1a", Align = "center" });
                            row.AddCell(new GridTd() { InnerHtml = "2a", Align = "center" });
                            row.AddCell(new GridTd() { InnerHtml = "3a", Align = "center" });
                            GridAtual.addHeader(row);
                            #endregion

                            MatriculaAtual = convoca.MATRICULA_MOTORISTA;
                            // -1 makes the first row of this driver count as a new summons, even
                            // if its code equals the last code of the previous driver.
                            Convoca = -1;
                            tr = "";
                            totalConvocacoes = 0;
                            Abertas = 0;
                            totalAlarmes = 0;
                            AtrazadasT = 0;
                            NoPrazoT = 0;
                        }

                        var trBody = new GridRow() { CssClass = tr + " trPersonalBorda1" };

                        #region Row Body

                        // Body cells follow the order of the third header row. Alarm and opening
                        // dates keep the time; the attendance and call dates show the day only,
                        // and a null date becomes an empty cell.
                        trBody.AddCell(new GridTd() { InnerHtml = convoca.DATA_ALARME.ToString("dd/MM/yyyy HH:mm:ss"), Align = "center" });
                        trBody.AddCell(new GridTd() { InnerHtml = convoca.DESCRICAO_ALARME, Align = "center" });
                        trBody.AddCell(new GridTd() { InnerHtml = convoca.PLACA, Align = "center" });
                        trBody.AddCell(new GridTd() { InnerHtml = convoca.IDENTIFICADOR, Align = "center" });
                        trBody.AddCell(new GridTd() { InnerHtml = convoca.DATA_ABERTURA != null ? convoca.DATA_ABERTURA.Value.ToString("dd/MM/yyyy HH:mm:ss") : "", Align = "center" });
                        // Only REINCIDENTE equal to 1 shows 'Sim'; any other value shows 'Não'.
                        trBody.AddCell(new GridTd() { InnerHtml = (convoca.REINCIDENTE == 1) ? "Sim" : "Não", Align = "center" });
                        trBody.AddCell(new GridTd() { InnerHtml = convoca.OBSERVACAO == null ? "" : convoca.OBSERVACAO, Align = "center" });
                        trBody.AddCell(new GridTd() { InnerHtml = convoca.DATA_COMPARECIMENTO != null ? convoca.DATA_COMPARECIMENTO.Value.ToString("dd/MM/yyyy") : "", Align = "center" });
                        trBody.AddCell(new GridTd() { InnerHtml = convoca.DATA_PRIMEIRA_CHAMADA != null ? convoca.DATA_PRIMEIRA_CHAMADA.Value.ToString("dd/MM/yyyy") : "", Align = "center" });
                        trBody.AddCell(new GridTd() { InnerHtml = convoca.DATA_SEGUNDA_CHAMADA != null ? convoca.DATA_SEGUNDA_CHAMADA.Value.ToString("dd/MM/yyyy") : "", Align = "center" });
                        trBody.AddCell(new GridTd() { InnerHtml = convoca.DATA_TERCEIRA_CHAMADA != null ? convoca.DATA_TERCEIRA_CHAMADA.Value.ToString("dd/MM/yyyy") : "", Align = "center" });
                        GridAtual.addRow(trBody);
                        #endregion

                        // Status counters change only on the first row of each summons, so they
                        // count summons, not alarms. Only the latest call present is judged: the
                        // third, else the second, else the first. A summons is late when there is
                        // no attendance date and more than 2 days have passed since that call. For
                        // example, a second call 3.5 days ago with no attendance counts in
                        // AtrazadasT; with an attendance date it counts in NoPrazoT. A summons
                        // with no call at all counts as on time.
                        if (Convoca != convoca.CODIGO_CONVOCACAO)
                        {
                            totalConvocacoes++;
                            if (convoca.DATA_ABERTURA != null)
                            {
                                Abertas++;
                            }
                            if (convoca.DATA_TERCEIRA_CHAMADA != null)
                            {
                                if (convoca.DATA_COMPARECIMENTO == null && (DateTime.Now - convoca.DATA_TERCEIRA_CHAMADA.Value).TotalDays > 2)
                                {
                                    AtrazadasT++;
                                }
                                else
                                {
                                    NoPrazoT++;
                                }
                            }
                            else if (convoca.DATA_SEGUNDA_CHAMADA != null)
                            {
                                if (convoca.DATA_COMPARECIMENTO == null && (DateTime.Now - convoca.DATA_SEGUNDA_CHAMADA.Value).TotalDays > 2)
                                {
                                    AtrazadasT++;
                                }
                                else
                                {
                                    NoPrazoT++;
                                }
                            }
                            else if (convoca.DATA_PRIMEIRA_CHAMADA != null)
                            {
                                if (convoca.DATA_COMPARECIMENTO == null && (DateTime.Now - convoca.DATA_PRIMEIRA_CHAMADA.Value).TotalDays > 2)
                                {
                                    AtrazadasT++;
                                }
                                else
                                {
                                    NoPrazoT++;
                                }
                            }
                            else
                            {
                                NoPrazoT++;
                            }
                            
                        }
                        // Added on every row, so for each driver totalAlarmes is at least
                        // totalConvocacoes.
                        totalAlarmes++;
                        Convoca = convoca.CODIGO_CONVOCACAO;
                        tr = string.IsNullOrEmpty(tr) ? "trPersonalCinza" : string.Empty;
                    }

                    // Closes the last driver, since no further registration change occurs inside
                    // the loop. On an empty result this still runs, producing one page with zero
                    // totals and the '==+==' marker in its title.
                    trt = new GridRow() { CssClass = "trPersonalBorda1 trHeader" };
                    trt.AddCell(new GridTd() { InnerHtml = "Total Motorista", Align = "right" });
                    trt.AddCell(new GridTd() { InnerHtml = "Alarmes: " + totalAlarmes.ToString("0"), Align = "right" });
                    trt.AddCell(new GridTd() { InnerHtml = "Convocações: " + totalConvocacoes.ToString("0"), Align = "right", ColSpan = 2 });
                    trt.AddCell(new GridTd() { InnerHtml = "Abertas: " + Abertas.ToString("0"), Align = "right", ColSpan = 2 });
                    trt.AddCell(new GridTd() { InnerHtml = "No Prazo: " + NoPrazoT.ToString("0"), Align = "right", ColSpan = 2 });
                    trt.AddCell(new GridTd() { InnerHtml = "Atrazadas: " + AtrazadasT.ToString("0"), Align = "right", ColSpan = 3 });
                    GridAtual.addFooter(trt);

                    page = new BaseViewModel(GridAtual);
                    page.Title = "Convocações " + MatriculaAtual;
                    pages.Add(page);
                }
                else if (tiporelatorio.Equals("2"))//"Sintético"
                {
                    nomeRelatorio = "Sintético";
                    string MatriculaAtual = "==+==";
                    string MotoristaAtual = "";
                    string tr = "";
                    Grid.Grid GridAtual = new Grid.Grid();

                    IRow trt = null;
                    int Convoca = 0;
                    int totalConvocacoes = 0;
                    int Abertas = 0;
                    int totalAlarmes = 0;
                    int AtrazadasT = 0;
                    int NoPrazoT = 0;
                    // A single grid holds every driver, and its six-column header is added once,
                    // before the loop.
                    GridAtual.CssClass = "tablePersonalBorda";
                    GridAtual.addAttributes("width", "100%");
                    GridAtual.gridName = "Convocações " + nomeRelatorio;
                    trt = new GridRow();
                    trt.AddCell(new GridTd() { InnerHtml = "Motorista", Align = "Left" });
                    trt.AddCell(new GridTd() { InnerHtml = "Total Alarmes", Align = "center" });
                    trt.AddCell(new GridTd() { InnerHtml = "Total Convocações", Align = "center" });
                    trt.AddCell(new GridTd() { InnerHtml = "Total Abertas", Align = "center" });
                    trt.AddCell(new GridTd() { InnerHtml = "Total No Prazo", Align = "center" });
                    trt.AddCell(new GridTd() { InnerHtml = "Total Atrazadas", Align = "center" });
                    GridAtual.addHeader(trt);
                    foreach (Convocacoes convoca in list)
                    {
                        // On a registration change, the previous driver's totals become one body
                        // row. The name shown is the one taken from that driver's first row.
                        if (!MatriculaAtual.Equals(convoca.MATRICULA_MOTORISTA))
                        {
                            if (!MatriculaAtual.Equals("==+=="))
                            {
                                #region body

                                var trBody = new GridRow() { CssClass = tr + " trPersonalBorda1" };

                                trBody.AddCell(new GridTd() { InnerHtml = MatriculaAtual + " " + MotoristaAtual, Align = "left" });
                                trBody.AddCell(new GridTd() { InnerHtml = totalAlarmes.ToString("0"), Align = "center" });
                                trBody.AddCell(new GridTd() { InnerHtml = totalConvocacoes.ToString("0"), Align = "center" });
                                trBody.AddCell(new GridTd() { InnerHtml = Abertas.ToString("0"), Align = "center" });
                                trBody.AddCell(new GridTd() { InnerHtml = NoPrazoT.ToString("0"), Align = "center" });
                                trBody.AddCell(new GridTd() { InnerHtml = AtrazadasT.ToString("0"), Align = "center" });
                                GridAtual.addRow(trBody);
                                #endregion

                                // Striping here alternates per driver row, not per alarm.
                                tr = string.IsNullOrEmpty(tr) ? "trPersonalCinza" : string.Empty;
                            }
                            MatriculaAtual = convoca.MATRICULA_MOTORISTA;
                            MotoristaAtual = convoca.NOME_MOTORISTA;
                            Convoca = -1;
                            totalConvocacoes = 0;
                            Abertas = 0;
                            totalAlarmes = 0;
                            AtrazadasT = 0;
                            NoPrazoT = 0;
                        }
                        // Counts summons and judges lateness by the same rules as the analytic
                        // layout.
                        if (Convoca != convoca.CODIGO_CONVOCACAO)
                        {
                            totalConvocacoes++;
                            if (convoca.DATA_ABERTURA != null)
                            {
                                Abertas++;
                            }
                            if (convoca.DATA_TERCEIRA_CHAMADA != null)
                            {
                                if (convoca.DATA_COMPARECIMENTO == null && (DateTime.Now - convoca.DATA_TERCEIRA_CHAMADA.Value).TotalDays > 2)
                                {
                                    AtrazadasT++;
                                }
                                else
                                {
                                    NoPrazoT++;
                                }
                            }
                            else if (convoca.DATA_SEGUNDA_CHAMADA != null)
                            {
                                if (convoca.DATA_COMPARECIMENTO == null && (DateTime.Now - convoca.DATA_SEGUNDA_CHAMADA.Value).TotalDays > 2)
                                {
                                    AtrazadasT++;
                                }
                                else
                                {
                                    NoPrazoT++;
                                }
                            }
                            else if (convoca.DATA_PRIMEIRA_CHAMADA != null)
                            {
                                if (convoca.DATA_COMPARECIMENTO == null && (DateTime.Now - convoca.DATA_PRIMEIRA_CHAMADA.Value).TotalDays > 2)
                                {
                                    AtrazadasT++;
                                }
                                else
                                {
                                    NoPrazoT++;
                                }
                            }
                            else
                            {
                                NoPrazoT++;
                            }  
                        }
                        totalAlarmes++;
                        Convoca = convoca.CODIGO_CONVOCACAO;
                    }

                    // Emits the row for the final driver. On an empty result this is a single row
                    // with the marker and zeros.
                    var trBody2 = new GridRow() { CssClass = tr + " trPersonalBorda1" };

                    trBody2.AddCell(new GridTd() { InnerHtml = MatriculaAtual + " " + MotoristaAtual, Align = "left" });
                    trBody2.AddCell(new GridTd() { InnerHtml = totalAlarmes.ToString("0"), Align = "center" });
                    trBody2.AddCell(new GridTd() { InnerHtml = totalConvocacoes.ToString("0"), Align = "center" });
                    trBody2.AddCell(new GridTd() { InnerHtml = Abertas.ToString("0"), Align = "center" });
                    trBody2.AddCell(new GridTd() { InnerHtml = NoPrazoT.ToString("0"), Align = "center" });
                    trBody2.AddCell(new GridTd() { InnerHtml = AtrazadasT.ToString("0"), Align = "center" });
                    GridAtual.addRow(trBody2);

                    page = new BaseViewModel(GridAtual);
                    // The title carries the last registration processed.
                    page.Title = "Convocações " + MatriculaAtual;
                    pages.Add(page);
                }
                else if (tiporelatorio.Equals("3"))//"Ranking"
                {
                    nomeRelatorio = "Ranking";
                    // Ranking keeps only alarm and summons counts. They are collected into
                    // ResumoConvocacao objects first so the list can be sorted before rendering.
                    ResumoConvocacao resumo = new ResumoConvocacao();
                    List<ResumoConvocacao> resumos = new List<ResumoConvocacao>();

                    string MatriculaAtual = "==+==";
                    string MotoristaAtual = "";
                    string tr = "";
                    Grid.Grid GridAtual = new Grid.Grid();

                    IRow trt = null;
                    int Convoca = 0;
                    int totalConvocacoes = 0;
                    int totalAlarmes = 0;
                    GridAtual.CssClass = "tablePersonalBorda";
                    GridAtual.addAttributes("width", "100%");
                    GridAtual.gridName = "Convocações " + nomeRelatorio;
                    trt = new GridRow();
                    trt.AddCell(new GridTd() { InnerHtml = "Motorista", Align = "Left" });
                    trt.AddCell(new GridTd() { InnerHtml = "Total Alarmes", Align = "center" });
                    trt.AddCell(new GridTd() { InnerHtml = "Total Convocações", Align = "center" });
                    GridAtual.addHeader(trt);
                    foreach (Convocacoes convoca in list)
                    {
                        if (!MatriculaAtual.Equals(convoca.MATRICULA_MOTORISTA))
                        {
                            if (!MatriculaAtual.Equals("==+=="))
                            {
                                // A new ResumoConvocacao is created after each Add, so entries
                                // already in the list are not overwritten by the next driver.
                                resumo.Motorista = MatriculaAtual;
                                resumo.NomeMotorista = MotoristaAtual;
                                resumo.totalAlarmes = totalAlarmes;
                                resumo.totalConvocacoes = totalConvocacoes;
                                resumos.Add(resumo);
                                resumo = new ResumoConvocacao();
                            }
                            MatriculaAtual = convoca.MATRICULA_MOTORISTA;
                            MotoristaAtual = convoca.NOME_MOTORISTA;
                            Convoca = -1;
                            totalConvocacoes = 0;
                            totalAlarmes = 0;
                        }
                        if (Convoca != convoca.CODIGO_CONVOCACAO)
                        {
                            totalConvocacoes++;
                        }
                        totalAlarmes++;
                        Convoca = convoca.CODIGO_CONVOCACAO;
                    }
                    // Stores the final driver. With no rows, this adds one entry carrying the
                    // marker and zero counts.
                    resumo.Motorista = MatriculaAtual;
                    resumo.NomeMotorista = MotoristaAtual;
                    resumo.totalAlarmes = totalAlarmes;
                    resumo.totalConvocacoes = totalConvocacoes;
                    resumos.Add(resumo);
                    resumo = new ResumoConvocacao();
                    // Sorts ascending by alarm count, so drivers with the fewest alarms come
                    // first. LINQ OrderBy is stable, so ties keep registration order.
                    resumos = resumos.OrderBy(x => x.totalAlarmes).ToList();
                    foreach (var resumoConvocacao in resumos)
                    {
                        #region body

                        var trBody = new GridRow() { CssClass = tr + " trPersonalBorda1" };

                        trBody.AddCell(new GridTd() { InnerHtml = resumoConvocacao.Motorista + " " + resumoConvocacao.NomeMotorista, Align = "left" });
                        trBody.AddCell(new GridTd() { InnerHtml = resumoConvocacao.totalAlarmes.ToString("0"), Align = "center" });
                        trBody.AddCell(new GridTd() { InnerHtml = resumoConvocacao.totalConvocacoes.ToString("0"), Align = "center" });
                        GridAtual.addRow(trBody);
                        #endregion

                        // Stripes alternate per ranked row.
                        tr = string.IsNullOrEmpty(tr) ? "trPersonalCinza" : string.Empty;
                    }
                    page = new BaseViewModel(GridAtual);
                    page.Title = "Convocações " + MatriculaAtual;
                    pages.Add(page);
                }  
            }

            // Wraps the pages in the order they were added and records the report title and layout
            // name under 'Titulo' and 'tipo_relatorio'.
            PagesBaseViewModel page2 = new PagesBaseViewModel(pages);
            page2.dados.Add("Titulo", "Relatório Convocações " + nomeRelatorio);
            page2.dados.Add("tipo_relatorio", nomeRelatorio);
            return page2;
        }

        /// <summary>
        /// Lists the drivers that have alarms matching the current date range and vehicle filter,
        /// for a select box. The clause is built as in GetData, without the driver condition.
        /// </summary>
        public object LoadMotoristas(int codigoUsuarioDashboard)
        {
            var resultados = new Dictionary<string, List<SelectListItem>>();
            var parametros = new List<object>();
            string whereDate = "DATA_ALARME > '2999-01-01'";
            if (_filtro.CampoContemValor("data"))
            {
                var filterType = _filtro.PegarTipoFiltro("data");
                if (filterType.Equals("entre"))
                {
                    var valorstring = _filtro.PegarValorCampo("data").Split(' ');
                    var valor = valorstring[0].Split('/');

                    var valorstring2 = _filtro.PegarValor2Campo("data").Split(' ');
                    var valor2 = valorstring2[0].Split('/');

                    whereDate = "DATA_ALARME >= {0} AND DATA_ALARME <= {1}";
                    parametros.Add(valor[2] + "-" + valor[1] + "-" + valor[0] + " " + valorstring[1]);
                    parametros.Add(valor2[2] + "-" + valor2[1] + "-" + valor2[0] + " " + valorstring2[1]);
                }
            }
            if (_filtro.CampoContemValor("veiculos"))
            {
                whereDate += " AND CODIGO_VEICULO IN (0";
                var veiculos = _filtro.PegarValorCampo("veiculos").Split(',');
                foreach (var item in veiculos)
                {
                    long codigoVeiculo;
                    if (long.TryParse(item, out codigoVeiculo))
                    {
                        whereDate += ", " + codigoVeiculo;
                    }
                }
                whereDate += ")";
            }
            var motoristasOption = new List<SelectListItem>();
            // GROUP BY 1 groups on the first select column, the registration, giving one option
            // per driver. MAX picks a single 'registration - name' label per group, and COALESCE
            // turns a null name into an empty string before CONCAT.
            var motoristas = context.Database.SqlQuery<TabelaSelectGenerico>("SELECT MATRICULA_MOTORISTA CODIGO, MAX(CONCAT(MATRICULA_MOTORISTA, ' - ', COALESCE(NOME_MOTORISTA, ''))) DESCRICAO" +
                                                                       " FROM convocacoes_motoristas WHERE " + whereDate + " GROUP BY 1", parametros.ToArray()).ToList();
            
            

            foreach (var item in motoristas)
            {
                // Option text is the label and the value is the driver registration.
                motoristasOption.Add(new SelectListItem() { Text = item.descricao, Value = item.codigo });
            }
            // The result is a dictionary with the single key 'motoristas'.
            resultados.Add("motoristas", motoristasOption);


            return resultados;
        }

        /// <summary>
        /// Lists vehicles that have alarms in the date range, limited to the companies and
        /// operations selected in the filter.
        /// </summary>
        public object LoadVeiculos(string tipo_veiculo, string operacoes)
        {
            var resultados = new Dictionary<string, List<SelectListItem>>();
            string filterEmpresas = "";
            string filtroempresaveiculo = "1 = 1";
            if (!String.IsNullOrEmpty(_filtro.PegarValorCampo("empresas")))
            {
                // 'empresas' is parsed as a JSON array of strings. Entries that do not parse as
                // long are dropped, and if none remain the condition stays '1 = 1'. For example,
                // ["3","x","9"] gives ' v.CODIGOEMPRESA IN (3, 9)'.
                var empresas = JsonConvert.DeserializeObject<List<string>>(_filtro.PegarValorCampo("empresas"));
                foreach (var item in empresas)
                {
                    long codigoEmpresa;
                    if (long.TryParse(item, out codigoEmpresa))
                    {
                        filterEmpresas += (string.IsNullOrEmpty(filterEmpresas) ? "" : ", ") + codigoEmpresa;
                    }
                }
                if (!string.IsNullOrEmpty(filterEmpresas))
                {
                    filtroempresaveiculo = " v.CODIGOEMPRESA IN (" + filterEmpresas + ")";
                }
            }
            var filtroveiculooperacao = " 1=1 ";
            // Uses the same leading-0 list as the vehicle filter in GetData: '2,4' gives '
            // vo.CODIGOOPERACOES IN(0, 2, 4)'.
            if (_filtro.CampoContemValor("operacoes"))
            {
                var operacao = _filtro.PegarValorCampo("operacoes").Split(',');
                filtroveiculooperacao = " vo.CODIGOOPERACOES IN(0";
                foreach (var item in operacao)
                {
                    long codigoOperacao;
                    if (long.TryParse(item, out codigoOperacao))
                    {
                        filtroveiculooperacao += ", " + codigoOperacao;
                    }
                }
                filtroveiculooperacao += ")";
            }

            var parametros = new List<object>();
            // The date clause is built the same way as in GetData and LoadMotoristas, with the
            // same format expectations for the two bounds.
            string whereDate = "DATA_ALARME > '2999-01-01'";
            if (_filtro.CampoContemValor("data"))
            {
                var filterType = _filtro.PegarTipoFiltro("data");
                if (filterType.Equals("entre"))
                {
                    var valorstring = _filtro.PegarValorCampo("data").Split(' ');
                    var valor = valorstring[0].Split('/');

                    var valorstring2 = _filtro.PegarValor2Campo("data").Split(' ');
                    var valor2 = valorstring2[0].Split('/');

                    whereDate = "DATA_ALARME >= {0} AND DATA_ALARME <= {1}";
                    parametros.Add(valor[2] + "-" + valor[1] + "-" + valor[0] + " " + valorstring[1]);
                    parametros.Add(valor2[2] + "-" + valor2[1] + "-" + valor2[0] + " " + valorstring2[1]);
                }
            }
            var veiculoss = new List<SelectListItem>();
            // Joining veiculos_operacoes repeats a vehicle once per operation; GROUP BY 1 on
            // v.CODIGO folds those repeats back into one option. The inner joins leave out alarms
            // whose vehicle has no row in veiculos or no row in veiculos_operacoes.
            var veiculos = context.Database.SqlQuery<TabelaSelectGenerico>("SELECT v.CODIGO, MAX(CONCAT(IDENTIFICADOR, ' - ', DESCRICAO)) DESCRICAO" +
                                                                           " FROM convocacoes_motoristas c" +
                                                                           " JOIN veiculos v ON v.CODIGO = c.CODIGO_VEICULO" +
                                                                           " JOIN veiculos_operacoes vo ON vo.CODIGOVEICULO = v.CODIGO" +
                                                                           " WHERE " + whereDate + " AND " + filtroempresaveiculo + " AND " + filtroveiculooperacao + " GROUP BY 1",
                                                                           parametros.ToArray()
                ).ToList();
            
            foreach (var item in veiculos)
            {
                veiculoss.Add(new SelectListItem() { Text = item.descricao, Value = item.codigo });
            }
            // The result is a dictionary with the single key 'veiculos'.
            resultados.Add("veiculos", veiculoss);


            return resultados;
        }

        /// <summary>
        /// Fills the filter screen with the operations of the selected companies, then the drivers
        /// and vehicles found in the date range, all placed under one BaseViewModel's dados.
        /// </summary>
        public IBaseViewModel GetParams()
        {
            var resultados = new BaseViewModel();

            string filterEmpresas = "";
            string filtroempresaveiculo = "1 = 1";
            if (!String.IsNullOrEmpty(_filtro.PegarValorCampo("empresas")))
            {
                // Builds the company list the same way as LoadVeiculos, falling back to '1 = 1'
                // when no code parses.
                var empresas = JsonConvert.DeserializeObject<List<string>>(_filtro.PegarValorCampo("empresas"));
                foreach (var item in empresas)
                {
                    long codigoEmpresa;
                    if (long.TryParse(item, out codigoEmpresa))
                    {
                        filterEmpresas += (string.IsNullOrEmpty(filterEmpresas) ? "" : ", ") + codigoEmpresa;
                    }
                }
                if (!string.IsNullOrEmpty(filterEmpresas))
                {
                    filtroempresaveiculo = " v.CODIGOEMPRESA IN (" + filterEmpresas + ")";
                }
            }

            #region Operacoes
            var operacoesAll = new List<SelectListItem>();
            // Here the alias v names the operacoes table, so the company clause built above
            // filters operations by their own CODIGOEMPRESA. Only rows with APAGADO = 'F' are
            // listed.
            var operacoes = context.Database.SqlQuery<TabelaSelectGenerico>("SELECT CODIGO, DESCRICAO FROM operacoes v WHERE v.APAGADO = 'F' AND " + filtroempresaveiculo).ToList();
            foreach (var item in operacoes)
            {
                operacoesAll.Add(new SelectListItem() { Text = item.descricao, Value = item.codigo });
            }
            resultados.dados.Add("operacoes", operacoesAll);
            #endregion

            #region Motorista
            
            var parametros = new List<object>();
            string whereDate = "DATA_ALARME > '2999-01-01'";
            if (_filtro.CampoContemValor("data"))
            {
                var filterType = _filtro.PegarTipoFiltro("data");
                if (filterType.Equals("entre"))
                {
                    // Unlike the other methods, this one expects plain 'dd/MM/yyyy' dates. The
                    // start keeps no time, and the end gets ' 23:59:59' appended so alarms
                    // throughout the final day fall inside the range.
                    var dataEntrada = _filtro.PegarValorCampo("data").Split('/');
                    var dataSaida = _filtro.PegarValor2Campo("data").Split('/');
                    whereDate = "DATA_ALARME >= {0} AND DATA_ALARME <= {1}";
                    parametros.Add(dataEntrada[2] + "-" + dataEntrada[1] + "-" + dataEntrada[0]);
                    parametros.Add(dataSaida[2] + "-" + dataSaida[1] + "-" + dataSaida[0] + " 23:59:59");
                }
            }
            var motoristasOption = new List<SelectListItem>();
            // Same driver query as LoadMotoristas, but without any vehicle restriction.
            var motoristas = context.Database.SqlQuery<TabelaSelectGenerico>("SELECT MATRICULA_MOTORISTA CODIGO, MAX(CONCAT(MATRICULA_MOTORISTA, ' - ', COALESCE(NOME_MOTORISTA, ''))) DESCRICAO" +
                                                                       " FROM convocacoes_motoristas WHERE " + whereDate + " GROUP BY 1", parametros.ToArray()).ToList();
            foreach (var item in motoristas)
            {
                motoristasOption.Add(new SelectListItem() { Text = item.descricao, Value = item.codigo });
            }
            resultados.dados.Add("motoristas", motoristasOption);
            #endregion
            
            #region Veiculo
            
            var veiculosOption = new List<SelectListItem>();
            // Reuses the date clause and parameters built in the driver section, so that section
            // must run first. It applies the company filter but not the operation filter.
            var veiculos = context.Database.SqlQuery<TabelaSelectGenerico>("SELECT v.CODIGO, MAX(CONCAT(IDENTIFICADOR, ' - ', DESCRICAO)) DESCRICAO" +
                                                                           " FROM convocacoes_motoristas c" +
                                                                           " JOIN veiculos v ON v.CODIGO = c.CODIGO_VEICULO" +
                                                                           " WHERE " + whereDate + " AND " + filtroempresaveiculo + " GROUP BY 1", parametros.ToArray()).ToList();
            foreach (var item in veiculos)
            {
                veiculosOption.Add(new SelectListItem() { Text = item.descricao, Value = item.codigo });
            }
            resultados.dados.Add("veiculos", veiculosOption);
            #endregion
            return resultados;
        }

        /// <summary>
        /// Renders the current report through the Excel component and returns the generated file's
        /// URL path. GetFilter returns null here, so that argument reaches Excel as null.
        /// </summary>
        public string GenerateExcel()
        {
            IBaseViewModel page = (IBaseViewModel)GetData(true);
            Components.Excel ex = new Excel(page, "Relatório Convocações", "", true, _filtro, GetFilter(), false);
            ex.GenerateExcel();

            return ex.GetUrlPath();
        }

        /// <summary>
        /// Builds one HTML fragment per page, with the page title in an h1 followed by the grid
        /// markup, and hands the list to the PDF component.
        /// </summary>
        public string GeneratePDF()
        {

            string url = string.Empty;
            // Read here only to choose the orientation: the analytic layout ('1') has 11 columns
            // and is printed landscape, and every other value gives portrait.
            string tipoori = _filtro.PegarValorCampo("tiporelatorio");

            IBaseViewModel viewModel;
            viewModel = (IBaseViewModel)GetData(true);

            var PagesHTML = new List<IHtmlString>();

            foreach (var item in viewModel.getPages())
            {
                IHtmlString htmlstring;

                // The ?. lets a page whose grid HTML is null still contribute its heading.
                htmlstring = new HtmlString("<h1>" + item.Title + "</h1>" + item.getGridHtml()?.ToString());
                PagesHTML.Add(htmlstring);
            }

            var pdf = new PDF(PagesHTML);

            pdf.setFileName("Relatório Convocações" + viewModel.Title);
            pdf.setHeader("Relatório Convocações" + viewModel.Title);

            if (tipoori.Equals("1"))
            {
                pdf.setOrientation("landscape");
            }
            else
            {
                pdf.setOrientation("portrait");
            }

            // Styles the classes the grids use: trPersonalCinza for striping, tablePersonalBorda
            // for collapsed borders and row height, and trHeader for the analytic totals footers
            // so they match the thead colour.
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

            // Generation runs after the CSS, orientation, header and file name are applied, and
            // the URL path is read afterwards.
            pdf.GeneratePdf();
            return pdf.GetUrlPath();
        }

        public JsonResult GetFilter()
        {
            return null;
        }

        public void setTotalWidth(int width)
        {
           
        }

        public IViewModel GetDataDetalhamento()
        {
            return null;
        }

        public void setGraphID(string id)
        {
        }
    }
}
