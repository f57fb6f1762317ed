/*
 * Builds a report of productive and unproductive kilometres for each vehicle run on a line, and
 * also builds the option lists for its filter form. GetData reads the filter values and queries
 * linhas_tabelas joined with linhas_terminais and veiculos. It then walks the rows in order and
 * folds consecutive rows that share FCV code, line identifier and departure vehicle into one grid
 * row. For each group it adds odometer gaps, found through follow-up queries on linhas_terminais
 * and visitas, and it ends with a totals footer. GetParams, LoadVeiculos and LoadLinhas read the
 * same Filtro to build SelectListItem lists for operations, vehicles, lines, tables and journeys.
 */
using Grid;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using Dashboard.Contexto.Models;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    /// <summary>
    /// Implements Interfaces.Services. GetData supplies the report data, and GetParams,
    /// LoadVeiculos and LoadLinhas supply the filter options.
    /// </summary>
    public class FCVKMProdutidoImprodutivoService : Interfaces.Services
    {
        /// <summary>
        /// Every raw SQL query in this class runs through context.Database.SqlQuery on this
        /// context.
        /// </summary>
        private DbContext context;
        /// <summary>
        /// Holds the user's form values. Each method reads it again on every call, so a change
        /// between calls changes the next query.
        /// </summary>
        private Filtro filtro;

        /// <summary>
        /// Stores both dependencies as given. No query runs until a method is called.
        /// </summary>
        public FCVKMProdutidoImprodutivoService(DbContext context, Filtro filtro)
        {
            this.context = context;
            this.filtro = filtro;
        }

        public Interfaces.IViewModel GetData(bool export = false)
        {
            Interfaces.IBaseViewModel viewModelBase;

            List<Interfaces.IBaseViewModel> viewModelBaseList = new List<Interfaces.IBaseViewModel>();

            // These are the defaults when a filter field is empty. With no date chosen, the date
            // condition matches only execution dates later than 2999-01-01. The vehicle and line
            // defaults are conditions on single fixed values.
            string filterDate = " lt.DATA_EXECUCAO > '2999-01-01' ";
            string filterVeiculo = " ltt.CODIGO_VEICULO_SAIDA = -1 ";
            string filterID_Linha = " ltt.IDENTIFICADOR_LINHA = '#@00@#'";
            string filter;
            // Holds the positional values for the @pN markers. Each marker is named from
            // parametros.Count just before its value is added, so the marker index always equals
            // the array position.
            List<object> parametros = new List<object>();
            if (filtro.CampoContemValor("data"))
            {
                // The filter text is split on the space to drop the time part, then on '/' in
                // day/month/year order. The parts are reordered, so a dd/MM/yyyy value becomes
                // yyyy-MM-dd. A value with fewer than three '/' parts makes the indexing throw
                // IndexOutOfRangeException.
                string[] dataInicial = filtro.PegarValorCampo("data").Split(' ');
                string[] aux = dataInicial[0].Split('/');

                string[] dataFinal = filtro.PegarValor2Campo("data").Split(' ');
                string[] aux2 = dataFinal[0].Split('/');

                // The date is the first filter to add parameters, so when it is present it takes
                // @p0 and @p1.
                filterDate = "lt.DATA_EXECUCAO >= @p" + parametros.Count + " AND lt.DATA_EXECUCAO <= @p" + (parametros.Count + 1);
                parametros.Add(aux[2] + "-" + aux[1] + "-" + aux[0]);
                parametros.Add(aux2[2] + "-" + aux2[1] + "-" + aux2[0]);
            }

            if (filtro.CampoContemValor("veiculos"))
            {
                // Vehicle codes arrive as a JSON array of strings. Entries that do not parse as
                // long are dropped, and the rest are written into the SQL as numbers. The list
                // opens with -1, so the IN clause stays valid even when no entry parses.
                List<string> veiculos = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("veiculos"));
                filterVeiculo = " ltt.CODIGO_VEICULO_SAIDA IN (-1";
                foreach (string veiculoSelecionado in veiculos)
                {
                    long codigoVeiculo;
                    if (long.TryParse(veiculoSelecionado, out codigoVeiculo))
                    {
                        filterVeiculo = filterVeiculo + ", " + codigoVeiculo;
                    }
                }
                filterVeiculo += ") ";

            }

            if (filtro.CampoContemValor("linhas"))
            {
                List<string> linhas = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("linhas"));
                // Line identifiers are passed as parameters rather than literals, and a null entry
                // is sent as an empty string. The list opens with a fixed literal, so the IN
                // clause is never empty.
                filterID_Linha = " ltt.IDENTIFICADOR_LINHA IN ('#@00@#'";
                foreach (string linha in linhas)
                {
                    filterID_Linha = filterID_Linha + ", @p" + parametros.Count;
                    parametros.Add(linha ?? "");
                }
                filterID_Linha += ") ";

            }
            // Table and journey restrictions are appended to filterID_Linha with AND, so they come
            // after the line condition in the WHERE clause. An empty JSON array adds nothing.
            if (filtro.CampoContemValor("tabelas"))
            {
                List<string> tabelas = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("tabelas"));
                string filterTabelas = "";
                foreach (string tabela in tabelas)
                {
                    // The first element opens the IN clause and each later one adds a comma first.
                    // For example, two tables give ' AND lt.IDENTIFICADOR_TABELA IN (@p2, @p3)'
                    // when the dates hold @p0 and @p1 and no line was chosen.
                    filterTabelas = filterTabelas + (string.IsNullOrEmpty(filterTabelas) ? " AND lt.IDENTIFICADOR_TABELA IN (" : ", ") + "@p" + parametros.Count;
                    parametros.Add(tabela ?? "");
                }
                if (!string.IsNullOrEmpty(filterTabelas))
                {
                    filterTabelas += ")";
                    filterID_Linha += filterTabelas;
                }
            }
            if (filtro.CampoContemValor("jornadas"))
            {
                List<string> jornadas = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("jornadas"));
                string filterJornadas = "";
                foreach (string jornada in jornadas)
                {
                    filterJornadas = filterJornadas + (string.IsNullOrEmpty(filterJornadas) ? " AND lt.IDENTIFICADOR_JORNADA IN (" : ", ") + "@p" + parametros.Count;
                    parametros.Add(jornada ?? "");
                }
                if (!string.IsNullOrEmpty(filterJornadas))
                {
                    filterJornadas += ")";
                    filterID_Linha += filterJornadas;
                }
            }

            // The ORDER BY keeps each FCV code's terminal rows for a line together, in planned
            // departure order. The grouping loop below relies on this, because a group ends as
            // soon as a row differs in FCV code, line or vehicle. The WHERE conditions test ltt
            // columns, so rows without a matching terminal do not pass.
            filter = "SELECT lt.CODIGO CODIGOFCV, lt.IDENTIFICADOR_TABELA, lt.IDENTIFICADOR_JORNADA, lt.DATA_EXECUCAO, v.IDENTIFICADOR VEICULO, ltt.* FROM linhas_tabelas lt\r\n" +
                                "                                LEFT JOIN linhas_terminais ltt ON ltt.CODIGO_PAI = lt.CODIGO\r\n" +
                                "                                LEFT JOIN veiculos v ON v.CODIGO = ltt.CODIGO_VEICULO_SAIDA\r\n" +
                                "                               WHERE " + filterDate + " AND " + filterVeiculo + " AND " + filterID_Linha + "\r\n" +
                                "                               ORDER BY lt.DATA_EXECUCAO, lt.CODIGO, ltt.IDENTIFICADOR_LINHA, ltt.HORA_PREVISTA_SAIDA";

            // Runs the main query with the collected positional parameters. All rows are loaded
            // into memory before the loop starts.
            List<KMVivoMoto> listaKM = context.Database.SqlQuery<KMVivoMoto>(filter, parametros.ToArray()).ToList();

            // These variables carry the current group's state across iterations. lastFCV of -1
            // means no group has started yet, so the first row emits nothing. km collects the
            // group's productive distance and kmTotal its unproductive distance. kmGeral and
            // kmTotalGeral sum them over all groups for the footer.
            int lastFCV = -1;
            int lastCodigoVeiculoSaida = -1;
            string lastIdentLinha = "@#123#@";
            DateTime data_execucao = DateTime.Now;
            string identLinha = "", identTab = "", identJorn = "", veiculo = "";
            double km = 0;
            double kmTotal = 0;
            double kmTotalGeral = 0;
            double kmGeral = 0;
            // The grid has seven columns. Cells are built in four places (header, in-loop row,
            // final row and footer), so a new column must be added to all four.
            var grid = new Grid.Grid();
            grid.CssClass = "tablePersonalBorda";
            grid.addAttributes("width", "100%");
            grid.gridName = "KMProdutivoImprodutivo";

            GridRow gridHeader = new GridRow() { CssClass = "trPersonalBorda1 trHeader" };
            gridHeader.AddCell(
                new GridTd()
                {
                    InnerHtml = "Data Execucao",
                    Align = "center"
                });
            gridHeader.AddCell(
                new GridTd()
                {
                    InnerHtml = "Identificador Linha",
                    Align = "center"
                });
            gridHeader.AddCell(
                new GridTd()
                {
                    InnerHtml = "Identificador Tabela",
                    Align = "center"
                });
            gridHeader.AddCell(
                new GridTd()
                {
                    InnerHtml = "Identicador Jornada",
                    Align = "center"
                });
            gridHeader.AddCell(
                new GridTd()
                {
                    InnerHtml = "Veiculo",
                    Align = "center"
                });
            // The unproductive column shows kmTotal and the productive column shows km.
            gridHeader.AddCell(
                new GridTd()
                {
                    InnerHtml = "KM Improdutivo",
                    Align = "Right"
                });
            gridHeader.AddCell(
                new GridTd()
                {
                    InnerHtml = "KM Produtivo",
                    Align = "Right"
                });
            grid.addHeader(gridHeader);
            foreach (var km_diario in listaKM)
            {
                // A new group starts whenever FCV code, line identifier or departure vehicle
                // differs from the previous row. Vehicle is not part of the sort, so rows of one
                // FCV and line that alternate vehicles split into several groups.
                if (lastFCV != km_diario.CodigoFCV || !lastIdentLinha.Equals(km_diario.Identificador_Linha) || lastCodigoVeiculoSaida != km_diario.Codigo_Veiculo_Saida)
                {
                    // Emits the finished group before the new one overwrites its state. The same
                    // block is repeated after the loop for the last group.
                    if (lastFCV != -1)
                    {
                        kmTotalGeral += kmTotal;
                        kmGeral += km;
                        GridRow gridRow = new GridRow() { CssClass = "trPersonalBorda1" };
                        gridRow.AddCell(
                            new GridTd()
                            {
                                InnerHtml = data_execucao.ToString("dd/MM/yyyy HH:mm:ss"),
                                Align = "center"
                            });
                        gridRow.AddCell(
                            new GridTd()
                            {
                                InnerHtml = identLinha,
                                Align = "center"
                            });
                        gridRow.AddCell(
                            new GridTd()
                            {
                                InnerHtml = identTab,
                                Align = "center"
                            });
                        gridRow.AddCell(
                            new GridTd()
                            {
                                InnerHtml = identJorn,
                                Align = "center"
                            });
                        gridRow.AddCell(
                            new GridTd()
                            {
                                InnerHtml = veiculo,
                                Align = "center"
                            });
                        gridRow.AddCell(
                            new GridTd()
                            {
                                InnerHtml = kmTotal.ToString("#,##0.000"),
                                Align = "Right"
                            });
                        gridRow.AddCell(
                            new GridTd()
                            {
                                InnerHtml = km.ToString("#,##0.000"),
                                Align = "Right"
                            });
                        grid.addRow(gridRow);
                    }
                    // Resets the accumulators and takes the descriptive values from the group's
                    // first row. Later rows of the group only add distance.
                    lastFCV = km_diario.CodigoFCV;
                    lastIdentLinha = km_diario.Identificador_Linha;
                    lastCodigoVeiculoSaida = km_diario.Codigo_Veiculo_Saida;
                    km = 0;
                    kmTotal = 0;

                    identLinha = km_diario.Identificador_Linha;
                    identTab = km_diario.Identificador_Tabela;
                    identJorn = km_diario.Identificador_Jornada;
                    data_execucao = km_diario.Data_Execucao;
                    veiculo = km_diario.Veiculo;

                    // Works out the unproductive gap before the group starts. If the preceding
                    // terminal row (Pk_Anterior) left with the same vehicle, the gap is zero and
                    // no history lookup runs.
                    double? kmSaidaVeiculoAnterior = null;
                    if (km_diario.Pk_Anterior != null)
                    {
                        // Looks up the preceding terminal row by its code. An empty result leaves
                        // the gap to be computed from history.
                        filter = "SELECT * FROM linhas_terminais WHERE CODIGO = " + km_diario.Pk_Anterior;
                        List<KMVivoMortoTerminal> viagem = context.Database.SqlQuery<KMVivoMortoTerminal>(filter).ToList();
                        if (viagem.Count > 0)
                        {
                            if (viagem[0].Codigo_Veiculo_Saida == km_diario.Codigo_Veiculo_Saida)
                            {
                                kmSaidaVeiculoAnterior = 0;
                            }
                        }
                    }
                    // Looks back up to 30 days before this row's actual departure, or its planned
                    // departure when there is no actual time. It searches for the vehicle's latest
                    // earlier departure and latest visit, and the gap stays 0 when neither is
                    // found.
                    if (kmSaidaVeiculoAnterior == null)
                    {
                        kmSaidaVeiculoAnterior = 0;
                        DateTime DataTermino = (km_diario.Hora_Realizada_Saida != null ? km_diario.Hora_Realizada_Saida.Value : km_diario.Hora_Prevista_Saida);
                        DateTime DataInicio = DataTermino.AddDays(-30);

                        // Ordering descending with LIMIT 1 returns the single most recent
                        // departure strictly before this one.
                        filter = "SELECT * FROM linhas_terminais WHERE CODIGO_VEICULO_SAIDA = " + km_diario.Codigo_Veiculo_Saida +
                            " AND HORA_REALIZADA_SAIDA >= '" + DataInicio.ToString("yyyy-MM-dd HH:mm:ss") + "' AND HORA_REALIZADA_SAIDA < '" + DataTermino.ToString("yyyy-MM-dd HH:mm:ss") +
                            "' ORDER BY CODIGO_VEICULO_SAIDA, HORA_REALIZADA_SAIDA DESC LIMIT 1";

                        double? hodometro_saida_veiculo_anterior = null;
                        List<KMVivoMortoTerminal> viagem = context.Database.SqlQuery<KMVivoMortoTerminal>(filter).ToList();
                        if (viagem.Count > 0)
                        {
                            // An odometer reading combines the whole value with the leftover
                            // divided by 1000. For example, 1180 with a leftover of 500 gives
                            // 1180.5.
                            hodometro_saida_veiculo_anterior = viagem[0].Hodometro_Saida.Value + viagem[0].Hodometro_Sobra_Saida.Value / 1000d;
                        }

                        // Uses the same 30-day window and returns the latest visit entry.
                        filter = "SELECT * FROM visitas WHERE CODIGOVEICULO = " + km_diario.Codigo_Veiculo_Saida + 
                            " AND DATA_ENTRADA >= '" + DataInicio.ToString("yyyy-MM-dd HH:mm:ss") + "' AND DATA_ENTRADA < '" + DataTermino.ToString("yyyy-MM-dd HH:mm:ss") +
                            "' ORDER BY CODIGOVEICULO, DATA_ENTRADA DESC LIMIT 1";

                        double? hodometro_visita = null;
                        List<KMVivoMortoVisita> visita = context.Database.SqlQuery<KMVivoMortoVisita>(filter).ToList();
                        if (visita.Count > 0)
                        {
                            hodometro_visita = visita[0].HODOMETRO;
                        }

                        // Uses the larger reference reading (the earlier departure or the visit),
                        // or the only one found. Example: a departure here at 1200 with leftover
                        // 350 reads 1200.35. With a previous departure of 1180.0 and a visit at
                        // 1190.5, the visit is used, giving 1200.35 - 1190.5 = 9.85. On a tie both
                        // branches give the same value.
                        if (hodometro_visita == null)
                        {
                            if (hodometro_saida_veiculo_anterior != null)
                            {
                                kmSaidaVeiculoAnterior = km_diario.Hodometro_Saida + (km_diario.Hodometro_Sobra_Saida / 1000d) - (double)hodometro_saida_veiculo_anterior;
                            }
                        }
                        else
                        {
                            if (hodometro_saida_veiculo_anterior == null || hodometro_saida_veiculo_anterior < hodometro_visita)
                            {
                                kmSaidaVeiculoAnterior = km_diario.Hodometro_Saida + (km_diario.Hodometro_Sobra_Saida / 1000d) - (double)hodometro_visita;
                            }
                            else
                            {
                                kmSaidaVeiculoAnterior = km_diario.Hodometro_Saida + (km_diario.Hodometro_Sobra_Saida / 1000d) - (double)hodometro_saida_veiculo_anterior;
                            }
                        }
                    }

                    // The pre-group gap counts as unproductive distance.
                    kmTotal += (double)kmSaidaVeiculoAnterior;
                }

                // This part runs for every row, including a group's first, and measures what
                // follows this departure.
                double KM_Contido2 = 0;
                double KM_Nao_Contido2 = 0;
                // Pk_Proximo may point to a terminal row whose arrival vehicle is this row's
                // departure vehicle. If so, the distance from this departure to that arrival
                // reading is productive. If that row has another vehicle or is not found, this row
                // adds nothing to either total.
                if (km_diario.Pk_Proximo != null)
                {
                    filter = "SELECT * FROM linhas_terminais WHERE CODIGO = " + km_diario.Pk_Proximo;
                    List<KMVivoMortoTerminal> viagem = context.Database.SqlQuery<KMVivoMortoTerminal>(filter).ToList();
                    if (viagem.Count > 0)
                    {
                        if (viagem[0].Codigo_Veiculo_Chegada == km_diario.Codigo_Veiculo_Saida)
                        {
                            KM_Contido2 = viagem[0].Hodometro.Value + viagem[0].Hodometro_Sobra.Value / 1000d - (km_diario.Hodometro_Saida + (km_diario.Hodometro_Sobra_Saida / 1000d));
                        }
                    }
                }
                else
                {
                    // Without Pk_Proximo, searches forward up to 30 days from the actual or
                    // planned departure for the vehicle's first arrival and first visit. The
                    // window excludes its start and includes its end, the reverse of the backward
                    // search.
                    DateTime DataInicio = (km_diario.Hora_Realizada_Saida != null ? km_diario.Hora_Realizada_Saida.Value : km_diario.Hora_Prevista_Saida);
                    DateTime DataTermino = DataInicio.AddDays(30);

                    filter = "SELECT * FROM linhas_terminais WHERE CODIGO_VEICULO_CHEGADA = " + km_diario.Codigo_Veiculo_Saida +
                        " AND HORA_REALIZADA_CHEGADA > '" + DataInicio.ToString("yyyy-MM-dd HH:mm:ss") + "' AND HORA_REALIZADA_CHEGADA <= '" + DataTermino.ToString("yyyy-MM-dd HH:mm:ss") +
                        "' ORDER BY CODIGO_VEICULO_CHEGADA, HORA_REALIZADA_CHEGADA LIMIT 1";

                    double? hodometro_chegada_veiculo = null;
                    List<KMVivoMortoTerminal> viagem = context.Database.SqlQuery<KMVivoMortoTerminal>(filter).ToList();
                    if (viagem.Count > 0)
                    {
                        hodometro_chegada_veiculo = viagem[0].Hodometro.Value + viagem[0].Hodometro_Sobra.Value / 1000d;
                    }

                    filter = @"SELECT * FROM visitas WHERE CODIGOVEICULO = " + km_diario.Codigo_Veiculo_Saida + 
                        " AND DATA_ENTRADA > '" + DataInicio.ToString("yyyy-MM-dd HH:mm:ss") + "' AND DATA_ENTRADA <= '" + DataTermino.ToString("yyyy-MM-dd HH:mm:ss") +
                        "' ORDER BY CODIGOVEICULO, DATA_ENTRADA LIMIT 1";

                    double? hodometro_visita_chegada = null;
                    List<KMVivoMortoVisita> visita = context.Database.SqlQuery<KMVivoMortoVisita>(filter).ToList();
                    if (visita.Count > 0)
                    {
                        hodometro_visita_chegada = visita[0].HODOMETRO;
                    }

                    // Uses the smaller reading (the arrival or the visit), or the only one found,
                    // and counts the distance to it as unproductive. Example: a departure at
                    // 1200.35, an arrival at 1215.0 and a visit at 1210.0 give 1210.0 - 1200.35 =
                    // 9.65. When neither is found, the value stays 0.
                    if (hodometro_visita_chegada == null)
                    {
                        if (hodometro_chegada_veiculo != null)
                        {
                            KM_Nao_Contido2 = (double)hodometro_chegada_veiculo - (km_diario.Hodometro_Saida + (km_diario.Hodometro_Sobra_Saida / 1000d));
                        }
                    }
                    else
                    {
                        if (hodometro_chegada_veiculo == null || hodometro_chegada_veiculo > hodometro_visita_chegada)
                        {
                            KM_Nao_Contido2 = (double)hodometro_visita_chegada - (km_diario.Hodometro_Saida + (km_diario.Hodometro_Sobra_Saida / 1000d));
                        }
                        else
                        {
                            KM_Nao_Contido2 = (double)hodometro_chegada_veiculo - (km_diario.Hodometro_Saida + (km_diario.Hodometro_Sobra_Saida / 1000d));
                        }
                    }
                }

                // Each value is 0 unless its own branch found a reading, so each row adds to at
                // most one of the two totals.
                km += KM_Contido2;
                kmTotal += KM_Nao_Contido2;
            }
            // Flushes the last group and adds the footer only when at least one row was read. With
            // no rows, the grid holds just its header.
            if (lastFCV != -1)
            {
                kmTotalGeral += kmTotal;
                kmGeral += km;
                GridRow gridRow = new GridRow() { CssClass = "trPersonalBorda1" };
                gridRow.AddCell(
                    new GridTd()
                    {
                        InnerHtml = data_execucao.ToString("dd/MM/yyyy HH:mm:ss"),
                        Align = "center"
                    });
                gridRow.AddCell(
                    new GridTd()
                    {
                        InnerHtml = identLinha,
                        Align = "center"
                    });
                gridRow.AddCell(
                    new GridTd()
                    {
                        InnerHtml = identTab,
                        Align = "center"
                    });
                gridRow.AddCell(
                    new GridTd()
                    {
                        InnerHtml = identJorn,
                        Align = "center"
                    });
                gridRow.AddCell(
                    new GridTd()
                    {
                        InnerHtml = veiculo,
                        Align = "center"
                    });
                gridRow.AddCell(
                    new GridTd()
                    {
                        InnerHtml = kmTotal.ToString("#,##0.000"),
                        Align = "Right"
                    });
                gridRow.AddCell(
                    new GridTd()
                    {
                        InnerHtml = km.ToString("#,##0.000"),
                        Align = "Right"
                    });
                grid.addRow(gridRow);
                // The footer puts 'Total' under the date column, leaves the four descriptive
                // columns blank and shows the grand sums in the two distance columns.
                GridRow gridFooter = new GridRow() { CssClass = "trPersonalBorda1 trHeader" };
                gridFooter.AddCell(new GridTd()
                {
                    InnerHtml = "Total",
                    Align = "Right"
                });
                gridFooter.AddCell(new GridTd()
                {
                    InnerHtml = "",
                    Align = "right"
                });
                gridFooter.AddCell(new GridTd()
                {
                    InnerHtml = "",
                    Align = "right"
                });
                gridFooter.AddCell(new GridTd()
                {
                    InnerHtml = "",
                    Align = "right"
                });
                gridFooter.AddCell(new GridTd()
                {
                    InnerHtml = "",
                    Align = "right"
                });
                gridFooter.AddCell(new GridTd()
                {
                    InnerHtml = kmTotalGeral.ToString("#,##0.000"),
                    Align = "Right"
                });
                gridFooter.AddCell(new GridTd()
                {
                    InnerHtml = kmGeral.ToString("#,##0.000"),
                    Align = "Right"
                });
                grid.addFooter(gridFooter);
            }
            // Wraps the grid in a single-entry page list. The title is set on the grid model and
            // also in the page's dados dictionary under 'Titulo'.
            viewModelBase = new BaseViewModel(grid);

            viewModelBase.Title = "Relatório KM Produtivo / Improdutivo";
            viewModelBaseList.Add(viewModelBase);

            PagesBaseViewModel viewModel = new PagesBaseViewModel(viewModelBaseList);

            viewModel.dados.Add("Titulo", "Relatório KM Produtivo / Improdutivo");

            return viewModel;
        }

        public void setTotalWidth(int width)
        {
        }

        public JsonResult GetFilter()
        {
            throw new NotSupportedException();
        }

        public string GeneratePDF()
        {
            throw new NotSupportedException();
        }

        public string GenerateExcel()
        {
            throw new NotSupportedException();
        }

        public void setGraphID(string id)
        {
            throw new NotSupportedException();
        }

        public Interfaces.IViewModel GetDataDetalhamento()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Builds the initial filter-form lists under the dados keys 'operacoes' and 'veiculos'.
        /// When any company code parses, both lists are limited to the selected companies.
        /// </summary>
        public IBaseViewModel GetParams()
        {
            IBaseViewModel r = new BaseViewModel();
            string empCodigos = "";
            // users is a WHERE fragment on alias v, and both queries below alias their table as v
            // so the fragment fits either one. When no company code parses, it stays '1 = 1' and
            // nothing is restricted.
            string users = "1 = 1";
            if (!String.IsNullOrEmpty(filtro.PegarValorCampo("empresas")))
            {
                List<string> empresas = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("empresas"));
                foreach (string empresa in empresas)
                {
                    long codigoEmpresa;
                    if (long.TryParse(empresa, out codigoEmpresa))
                    {
                        // Codes are joined with ', ' after the first. For example, the inputs '3',
                        // 'x', '7' give '3, 7'.
                        empCodigos = empCodigos + (string.IsNullOrEmpty(empCodigos) ? "" : ", ") + codigoEmpresa;
                    }
                }
                if (!string.IsNullOrEmpty(empCodigos))
                {
                    users = " v.CODIGOEMPRESA IN (" + empCodigos + ")";
                }
            }
            var operacoes = new List<SelectListItem>();
            // Only operations whose APAGADO column is 'F' are listed.
            List<TabelaSelectGenerico> listaOperacoes = context.Database.SqlQuery<TabelaSelectGenerico>("SELECT CODIGO, DESCRICAO FROM operacoes v WHERE v.APAGADO = 'F' AND " + users).ToList();
            foreach (var oper in listaOperacoes)
            {
                operacoes.Add(new SelectListItem()
                {
                    Text = oper.descricao,
                    Value = oper.codigo
                });
            }
            r.dados.Add("operacoes", operacoes);
            var veiculos = new List<SelectListItem>();
            // Each vehicle option's text is the identifier and description joined by ' - ', and
            // its value is the vehicle code.
            List<TabelaSelectGenerico> listaVeiculos = context.Database.SqlQuery<TabelaSelectGenerico>("SELECT v.CODIGO, CONCAT(IDENTIFICADOR, ' - ', DESCRICAO) DESCRICAO" +
                                                                                                        " FROM veiculos v " +
                                                                                                        " WHERE " + users).ToList();
            foreach (var veiculo in listaVeiculos)
            {
                veiculos.Add(new SelectListItem()
                {
                    Text = veiculo.descricao,
                    Value = veiculo.codigo
                });
            }
            r.dados.Add("veiculos", veiculos);

            return r;
        }

        /// <summary>
        /// Returns a dictionary whose 'veiculos' key lists vehicles of the selected companies that
        /// belong to the selected operations.
        /// </summary>
        public object LoadVeiculos(string v1, string v2)
        {
            Dictionary<string, List<SelectListItem>> j = new Dictionary<string, List<SelectListItem>>();
            string empCodigos = "";
            string users = "1 = 1";
            if (!String.IsNullOrEmpty(filtro.PegarValorCampo("empresas")))
            {
                List<string> empresas = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("empresas"));
                foreach (string empresa in empresas)
                {
                    long codigoEmpresa;
                    if (long.TryParse(empresa, out codigoEmpresa))
                    {
                        empCodigos = empCodigos + (string.IsNullOrEmpty(empCodigos) ? "" : ", ") + codigoEmpresa;
                    }
                }
                if (!string.IsNullOrEmpty(empCodigos))
                {
                    users = " v.CODIGOEMPRESA IN (" + empCodigos + ")";
                }
            }

            // Operation codes that parse as long go into an IN list that opens with 0, so the list
            // stays valid when none parse. With no operations chosen, the condition is '1 = 1'.
            string operCodigos = " 1 = 1 ";
            if (filtro.CampoContemValor("operacoes"))
            {
                List<string> operacoes = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("operacoes"));
                operCodigos = " vo.CODIGOOPERACOES IN(0";
                foreach (string oper in operacoes)
                {
                    long codigoOperacao;
                    if (long.TryParse(oper, out codigoOperacao))
                    {
                        operCodigos = operCodigos + ", " + codigoOperacao;
                    }
                }
                operCodigos += ")";
            }

            var veiculos = new List<SelectListItem>();
            // The inner join with veiculos_operacoes drops vehicles with no operation link. The
            // query has no DISTINCT, so a vehicle linked to several matching operations appears
            // once per link.
            List<TabelaSelectGenerico> listaVeiculos = context.Database.SqlQuery<TabelaSelectGenerico>("SELECT v.CODIGO, CONCAT(IDENTIFICADOR, ' - ', DESCRICAO) DESCRICAO" +
                                                                                                        " FROM veiculos v " +
                                                                                                        " JOIN veiculos_operacoes vo ON vo.CODIGOVEICULO = v.CODIGO" +
                                                                                                        " WHERE " + users + " AND " + operCodigos).ToList();
            foreach (var veiculo in listaVeiculos)
            {
                veiculos.Add(new SelectListItem()
                {
                    Text = veiculo.descricao,
                    Value = veiculo.codigo
                });
            }
            j.Add("veiculos", veiculos);
            return j;
        }

        /// <summary>
        /// Returns option lists under 'linhas', 'tabelas' and 'jornadas', narrowed to the chosen
        /// dates and, for lines, the chosen vehicles.
        /// </summary>
        public object LoadLinhas()
        {
            Dictionary<string, List<SelectListItem>> j = new Dictionary<string, List<SelectListItem>>();

            string filterVeiculos = " 1 = 1 ";
            // Parses vehicle codes the same way as GetData, but with a different fixed first
            // element in the IN list.
            if (filtro.CampoContemValor("veiculos"))
            {
                List<string> veiculos = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("veiculos"));
                filterVeiculos = " ltt.CODIGO_VEICULO_SAIDA IN(-143";
                foreach (string veiculo in veiculos)
                {
                    long codigoVeiculo;
                    if (long.TryParse(veiculo, out codigoVeiculo))
                    {
                        filterVeiculos = filterVeiculos + ", " + codigoVeiculo;
                    }
                }
                filterVeiculos += ")";
            }

            // Unlike GetData, these dates go through DateTime.TryParse with the current culture
            // and are written as literals. The range runs from the start of the first day to
            // 23:59:59 of the last. A value that fails to parse becomes DateTime.MinValue, the
            // result TryParse gives on failure.
            string filterDate = "lt.DATA_EXECUCAO > '2999-01-01'";
            if (filtro.CampoContemValor("data"))
            {
                var dataInicio = filtro.PegarValorCampo("data");
                DateTime dtInicio = DateTime.Now;
                DateTime dtFinal = DateTime.Now;
                var dataFinal = filtro.PegarValor2Campo("data");
                DateTime.TryParse(dataInicio, out dtInicio);
                DateTime.TryParse(dataFinal, out dtFinal);
                filterDate = "lt.DATA_EXECUCAO >= '" + dtInicio.ToString("yyyy-MM-dd 00:00:00") + "' AND lt.DATA_EXECUCAO <= '" + dtFinal.ToString("yyyy-MM-dd 23:59:59") + "'";
            }

            var linhas = new List<SelectListItem>();
            // Lines come from terminal rows and honour the vehicle filter. Fixed conditions
            // exclude some line identifiers.
            List<TabelaSelectGenerico> listaLinhas = context.Database.SqlQuery<TabelaSelectGenerico>("SELECT DISTINCT ltt.IDENTIFICADOR_LINHA CODIGO, CONCAT(ltt.IDENTIFICADOR_LINHA, ' - ', ltt.DESCRICAO_LINHA) DESCRICAO" +
                                                                                                     " FROM linhas_tabelas lt " +
                                                                                                     " LEFT JOIN linhas_terminais ltt ON ltt.CODIGO_PAI = lt.CODIGO" +
                                                                                                     " WHERE " + filterDate + " AND " + filterVeiculos + " AND ltt.IDENTIFICADOR_LINHA <> '09997' and ltt.IDENTIFICADOR_LINHA not like '%ESP%'" +
                                                                                                     " ORDER BY ltt.IDENTIFICADOR_LINHA, ltt.DESCRICAO_LINHA").ToList();
            foreach (var linha in listaLinhas)
            {
                linhas.Add(new SelectListItem()
                {
                    Text = linha.descricao,
                    Value = linha.codigo
                });
            }
            j.Add("linhas", linhas);

            var tabelas = new List<SelectListItem>();
            // Tables and journeys are read from linhas_tabelas alone and filtered by date and
            // lt.IDENTIFICADOR_LINHA, so the vehicle choice does not narrow them. Each option's
            // value and text are the same identifier.
            listaLinhas = context.Database.SqlQuery<TabelaSelectGenerico>("SELECT DISTINCT lt.IDENTIFICADOR_TABELA CODIGO, lt.IDENTIFICADOR_TABELA DESCRICAO" +
                                                                                                     " FROM linhas_tabelas lt " +
                                                                                                     " WHERE " + filterDate + " AND lt.IDENTIFICADOR_LINHA <> '09997' and lt.IDENTIFICADOR_LINHA not like '%ESP%'" +
                                                                                                     " ORDER BY lt.IDENTIFICADOR_TABELA").ToList();
            foreach (var linha in listaLinhas)
            {
                tabelas.Add(new SelectListItem()
                {
                    Text = linha.descricao,
                    Value = linha.codigo
                });
            }
            j.Add("tabelas", tabelas);

            var jornadas = new List<SelectListItem>();
            listaLinhas = context.Database.SqlQuery<TabelaSelectGenerico>("SELECT DISTINCT lt.IDENTIFICADOR_JORNADA CODIGO, lt.IDENTIFICADOR_JORNADA DESCRICAO" +
                                                                                                     " FROM linhas_tabelas lt " +
                                                                                                     " WHERE " + filterDate + " AND lt.IDENTIFICADOR_LINHA <> '09997' and lt.IDENTIFICADOR_LINHA not like '%ESP%'" +
                                                                                                     " ORDER BY lt.IDENTIFICADOR_JORNADA").ToList();
            foreach (var linha in listaLinhas)
            {
                jornadas.Add(new SelectListItem()
                {
                    Text = linha.descricao,
                    Value = linha.codigo
                });
            }
            j.Add("jornadas", jornadas);

            return j;
        }
    }
}
