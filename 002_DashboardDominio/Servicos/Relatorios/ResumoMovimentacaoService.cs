/*
 * Builds a yearly movement summary from finished records in setores_realizados and supplies the
 * option lists for the report's cascading filters. GetData reads the report type, year, company
 * ids and up to three group selections from the filter, builds a WHERE clause and runs one raw SQL
 * query. It then folds the rows into totals per group, sector and month, folds those into yearly
 * figures per group and sector, and renders one grid per group. GenerateExcel exports that same
 * data, and GetParams, GetGrupos and GetGrupos1 fill the dropdowns whose choices GetData reads as
 * grupo, grupo1 and grupo2.
 */
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Grid;
using Dashboard.Dominio.Interfaces;
using Newtonsoft.Json;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    /// <summary>
    /// One accumulator per distinct group, sector and month. The float fields sum raw row values,
    /// and DiasMes holds the month's calendar length so later steps can turn monthly totals into
    /// per-day averages.
    /// </summary>
    public class DadosResumoMovimentacao
    {
        public string NomeGrupo { get; set; }
        public string Setor { get; set; }
        public string NomeMes { get; set; }
        /// <summary>
        /// Set from DateTime.DaysInMonth, so it is always 28 to 31 and is used as a divisor.
        /// </summary>
        public float DiasMes { get; set; }
        public float TempoProdutivo { get; set; }
        public float TempoImprodutivo { get; set; }
        public float Peso { get; set; }
        public float KMProdutivo { get; set; }
    }

    public class ResumoMovimentacaoService: Interfaces.Services
    {
        System.Data.Entity.DbContext context;
        Interfaces.IFiltro filtro;
        /// <summary>
        /// The tiporelatorio filter field is compared against these values. GetData treats anything
        /// other than "macrosetor" as a report by operation, while GetGrupos has a third branch for
        /// other values.
        /// </summary>
        public const string TIPO_RELATORIO_MACROSETOR = "macrosetor", TIPO_RELATORIO_OPERACAO = "operacao";

        int totalWidth { get; set; }

        public ResumoMovimentacaoService(System.Data.Entity.DbContext context, ViewModel.Filtro filtro)
        {
            this.context = context;
            this.filtro = filtro;
        }
        public string GenerateExcel()
        {
            // The cast relies on GetData returning a PagesBaseViewModel that also implements
            // IBaseViewModel. Passing true makes GetData leave out the on-screen title row.
            Interfaces.IBaseViewModel data = (Interfaces.IBaseViewModel)this.GetData(true);
            Components.Excel excel = new Components.Excel(data, "ResumoMovimentacao", "", true, this.filtro, null, true);
            excel.GenerateExcel();
            return excel.GetUrlPath();
        }
        public string GeneratePDF()
        {
            throw new NotImplementedException();
        }
        public Interfaces.IViewModel GetData(bool export = false)
        {
            List<Interfaces.IBaseViewModel> dados = new List<Interfaces.IBaseViewModel>();
            var tiporelatorio = this.filtro.PegarValorCampo("tiporelatorio");
            // The date is split on '/', and only the third segment, the year, is used. The clause
            // spans that whole calendar year, up to the last second of its last day. A value with
            // fewer than three segments throws here.
            var data = this.filtro.PegarValorCampo("datarelatorio").Split('/');
            string sWhere = "sr.DATA_EXECUCAO >= '" + data[2].Trim().Replace("'", "''") + "-01-01' AND sr.DATA_EXECUCAO <= '" + data[2].Trim().Replace("'", "''") + "-12-31 23:59:59'";
            //Filtra empresa
            string empresas = this.filtro.PegarValorCampo("empresas");
            // The empresas field holds a JSON array of ints. For example, "[3,7]" appends " AND
            // s.CODIGOEMPRESA IN (3,7)", and an empty array adds no company filter.
            List<int> empresasIds = JsonConvert.DeserializeObject<List<int>>(empresas);
            if (empresasIds.Count > 0)
            {
                sWhere += " AND s.CODIGOEMPRESA IN (";
                // i only marks the first item, so a comma goes before every value except the
                // first.
                int i = 0;
                foreach (var empresa in empresasIds)
                {
                    sWhere += (i == 0 ? "" : ",") + empresa.ToString();
                    i++;
                }
                sWhere += ")";
            }
            //Filtra grupo
            var grupos = this.filtro.PegarValorCampo("grupo").Split(',');
            if (grupos.Length > 0)
            {
                // The first selection filters by macro sector in a macro sector report and by
                // operation otherwise, and grupo1 below swaps the two. Each value is quoted with
                // single quotes doubled, so grupo "A,O'K" yields IN ('A','O''K').
                if (tiporelatorio.Equals(TIPO_RELATORIO_MACROSETOR))
                {
                    sWhere += " AND s.MACRO_SETOR IN (";
                }
                else
                {
                    sWhere += " AND o.DESCRICAO IN (";
                }
                int i = 0;
                foreach (var sGrupo in grupos)
                {
                    sWhere += (i == 0 ? "'" : ",'") + sGrupo.Replace("'", "''") + "'";
                    i++;
                }
                sWhere += ")";
            }

            grupos = this.filtro.PegarValorCampo("grupo1").Split(',');
            // An empty grupo1 adds no clause here because of the IsNullOrEmpty check.
            if (grupos.Length > 0 && !string.IsNullOrEmpty(this.filtro.PegarValorCampo("grupo1"))) 
            {
                if (tiporelatorio.Equals(TIPO_RELATORIO_MACROSETOR))
                {
                    sWhere += " AND o.DESCRICAO IN (";
                }
                else
                {
                    sWhere += " AND s.MACRO_SETOR IN (";
                }
                int i = 0;
                foreach (var sGrupo in grupos)
                {
                    sWhere += (i == 0 ? "'" : ",'") + sGrupo.Replace("'", "''") + "'";
                    i++;
                }
                sWhere += ")";
            }

            grupos = this.filtro.PegarValorCampo("grupo2").Split(',');
            if (grupos.Length > 0 && !string.IsNullOrEmpty(this.filtro.PegarValorCampo("grupo2"))) 
            {
                // grupo2 always narrows by sector description, whatever the report type.
                sWhere += " AND s.DESCRICAO IN (";
                int i = 0;
                foreach (var sGrupo in grupos)
                {
                    sWhere += (i == 0 ? "'" : ",'") + sGrupo.Replace("'", "''") + "'";
                    i++;
                }
                sWhere += ")";
            }

            List<setoresRealizadosResumo> ListsetoresRealizados;
            string queryTitulo = "Resumo Movimentação Anual";
            // The two queries differ only in which column becomes NOMEGRUPO and in sort order.
            // Both read only finished records (DATAHORA_FIM set) that have a sector. Rows come
            // ordered by group and then execution date, which later fixes the month order inside
            // each sector.
            if (tiporelatorio.Equals(TIPO_RELATORIO_MACROSETOR))
            {
                queryTitulo = "Resumo Movimentação Anual por Macro Setor";
                ListsetoresRealizados = this.context.Database.SqlQuery<setoresRealizadosResumo>(
                    @"SELECT s.APELIDO NOMESETOR, s.DIS_COLETA, s.MACRO_SETOR NOMEGRUPO, sr.* FROM setores_realizados sr
                                                                                                JOIN operacoes o ON o.CODIGO = sr.CODIGOOPERACAO
                                                                                                JOIN setores s ON s.CODIGO = sr.CODIGOSETOR
                                                                                                WHERE " + sWhere + " AND sr.DATAHORA_FIM IS NOT NULL AND sr.CODIGOSETOR IS NOT NULL ORDER BY s.MACRO_SETOR, DATA_EXECUCAO").ToList();
            }
            else
            {
                queryTitulo = "Resumo Movimentação Anual por Operação";
                ListsetoresRealizados = this.context.Database.SqlQuery<setoresRealizadosResumo>(
                    @"SELECT s.APELIDO NOMESETOR, s.DIS_COLETA, o.DESCRICAO NOMEGRUPO, sr.* FROM setores_realizados sr
                                                                                                JOIN operacoes o ON o.CODIGO = sr.CODIGOOPERACAO
                                                                                                JOIN setores s ON s.CODIGO = sr.CODIGOSETOR
                                                                                                WHERE " + sWhere + " AND sr.DATAHORA_FIM IS NOT NULL AND sr.CODIGOSETOR IS NOT NULL ORDER BY o.DESCRICAO, DATA_EXECUCAO").ToList();
            }


            var ListFilter = new List<DadosResumoMovimentacao>();
            DadosResumoMovimentacao UnSetorFilter = null;
            //Filtra por Setor e Mês
            foreach (var item in ListsetoresRealizados)
            {
                string SetorBusca = string.IsNullOrEmpty(item.NomeSetor) ? "Sem Setor" : item.NomeSetor.Trim();
                if (!ListFilter.Any(x => x.NomeGrupo.Equals(item.NomeGrupo.Trim()) && x.Setor.Equals(SetorBusca) && x.NomeMes.Equals(this.MonthName(item.Data_Execucao))))
                {
                    UnSetorFilter = new DadosResumoMovimentacao();
                    UnSetorFilter.NomeGrupo = item.NomeGrupo.Trim();
                    UnSetorFilter.Setor = SetorBusca;
                    UnSetorFilter.NomeMes = this.MonthName(item.Data_Execucao);
                    UnSetorFilter.DiasMes = DateTime.DaysInMonth(item.Data_Execucao.Year, item.Data_Execucao.Month);
                    ListFilter.Add(UnSetorFilter);
                }

                UnSetorFilter = ListFilter.Where(x => x.NomeGrupo.Equals(item.NomeGrupo.Trim()) && x.Setor.Equals(SetorBusca) && x.NomeMes.Equals(this.MonthName(item.Data_Execucao))).FirstOrDefault();
                //Soma os valores unitários do mês +  setor 
                int TempoProdutivoUNID = (item.Tempo_Produtivo_Total == null) ? 0 : item.Tempo_Produtivo_Total.Value;
                int TempoTotalUNID = (item.Tempo_Total == null) ? 0 : item.Tempo_Total.Value;
                UnSetorFilter.TempoProdutivo += TempoProdutivoUNID;
                UnSetorFilter.TempoImprodutivo += (TempoTotalUNID - TempoProdutivoUNID);
                UnSetorFilter.Peso += (item.Producao_Total == null) ? 0 : item.Producao_Total.Value;
                // Each row's km is cast to int before it is added, so fractions drop per row: 12.7
                // and 3.9 add 15.
                UnSetorFilter.KMProdutivo += (item.Km_Produtivo_Total == null) ? 0 : (int)item.Km_Produtivo_Total.Value;
            }
            // OrderBy and ThenBy are stable, so months inside a sector keep the query's date
            // order. Grid building below depends on this group order.
            ListFilter = ListFilter.OrderBy(x => x.NomeGrupo).ThenBy(x => x.Setor).ToList();
            var ListFilterGeral = new List<DadosResumoMovimentacaoGeral>();
            DadosResumoMovimentacaoGeral UnSetorFilterGeral = null;
            // Second pass: months fold into one record per group and sector, keeping the heaviest
            // and lightest month and summing per-day averages.
            foreach (var item in ListFilter)
            {
                if (!ListFilterGeral.Any(x => x.NomeGrupo.Equals(item.NomeGrupo) && x.Setor.Equals(item.Setor)))
                {
                    UnSetorFilterGeral = new DadosResumoMovimentacaoGeral();
                    UnSetorFilterGeral.NomeGrupo = item.NomeGrupo;
                    UnSetorFilterGeral.Setor = item.Setor;
                    ListFilterGeral.Add(UnSetorFilterGeral);
                }
                UnSetorFilterGeral = ListFilterGeral.Where(x => x.NomeGrupo.Equals(item.NomeGrupo) && x.Setor.Equals(item.Setor)).FirstOrDefault();
                // A zero MaiorPeso or MenorPeso counts as not yet set, so the first month fills
                // both. On equal weights the strict comparison keeps the earlier month. The stored
                // productive time is that month's daily average, so 93000 over 31 days gives 3000.
                if (item.Peso > UnSetorFilterGeral.MaiorPeso || UnSetorFilterGeral.MaiorPeso == 0)
                {
                    UnSetorFilterGeral.MaiorPeso = item.Peso;
                    UnSetorFilterGeral.MesMaiorPeso = item.NomeMes;
                    UnSetorFilterGeral.TempoProdutivoMaiorPeso = item.TempoProdutivo/item.DiasMes;
                }
                if (item.Peso < UnSetorFilterGeral.MenorPeso || UnSetorFilterGeral.MenorPeso == 0)
                {
                    UnSetorFilterGeral.MenorPeso = item.Peso;
                    UnSetorFilterGeral.MesMenorPeso = item.NomeMes;
                    UnSetorFilterGeral.TempoProdutivoMenorPeso = item.TempoProdutivo / item.DiasMes;
                }
                // Each month's per-day averages are summed here and divided by 12 when rendered,
                // even if fewer months have data. Three months at 1000 per day give 3000/12 = 250,
                // shown as 00:04:10.
                UnSetorFilterGeral.TempoImprodutivo += (item.TempoImprodutivo / item.DiasMes);
                UnSetorFilterGeral.KMProdutivo += (item.KMProdutivo / item.DiasMes);
            }

            // Third pass: one grid per group. oldGroup starts at a sentinel value, so the first
            // item opens a grid without flushing an earlier one.
            List<Grid.Grid> grids = new List<Grid.Grid>();
            string oldGroup = "@@semGrupo@@";
            string cssClass = "";
            var gridTest = new Grid.Grid();
            IBaseViewModel baseTest = new BaseViewModel();
            foreach (var item in ListFilterGeral)
            {
                // A new group name wraps the current grid in a BaseViewModel and starts another.
                // Because ListFilterGeral is ordered by group, each group's rows land in a single
                // grid.
                if (!oldGroup.Equals(item.NomeGrupo))
                {
                    if(!oldGroup.Equals("@@semGrupo@@"))
                    {
                        baseTest = new BaseViewModel(gridTest);
                        dados.Add(baseTest);
                    }

                    gridTest = new Grid.Grid();
                    gridTest.CssClass = "tablePersonalBorda";
                    gridTest.addAttributes("width", "100%");
                    gridTest.gridName = queryTitulo;

                    // Only on-screen output gets the title row; export mode skips it.
                    if (!export)
                    {
                        gridTest.addRow(new GridRow(new List<Components.Grid.Interfaces.ICell>() { new GridTd() { InnerHtml = queryTitulo, ColSpan = 9, Align = "center",  CssClass="TdTitle1" } }));
                    }

                    gridTest.addRow(new Dashboard.Dominio.Components.Grid.GridRow(new List<Components.Grid.Interfaces.ICell>() { new Dashboard.Dominio.Components.Grid.GridTd() { InnerHtml = item.NomeGrupo, ColSpan = 9, Align = "center" } }){
                        CssClass = "trPersonalCinza trPersonalBorda1"});

                    // The nine header cells match the ColSpan of 9 on the title and group rows,
                    // and each data row fills them in the same order.
                    gridTest.addRow(new Dashboard.Dominio.Components.Grid.GridRow(new List<Components.Grid.Interfaces.ICell>() { 
                        new Dashboard.Dominio.Components.Grid.GridTd() { InnerHtml = "Setor", Align = "center" },
                        new Dashboard.Dominio.Components.Grid.GridTd() { InnerHtml = "Mês maior peso", Align = "center" },
                        new Dashboard.Dominio.Components.Grid.GridTd() { InnerHtml = "Maior Peso", Align = "center" },
                        new Dashboard.Dominio.Components.Grid.GridTd() { InnerHtml = "Tempo Produtivo Médio Maior Peso", Align = "center" },
                        new Dashboard.Dominio.Components.Grid.GridTd() { InnerHtml = "Mês Menor Peso", Align = "center" },
                        new Dashboard.Dominio.Components.Grid.GridTd() { InnerHtml = "Menor Peso", Align = "center" },
                        new Dashboard.Dominio.Components.Grid.GridTd() { InnerHtml = "Tempo Produtivo Médio Menor Peso", Align = "center" },
                        new Dashboard.Dominio.Components.Grid.GridTd() { InnerHtml = "Tempo Improdutivo Médio Anual", Align = "center" },
                        new Dashboard.Dominio.Components.Grid.GridTd() { InnerHtml = "KM Produtivo Médio Anual", Align = "center" }
                    }){
                        CssClass = "trPersonalCinza trPersonalBorda1"});
                    // Row shading restarts for each group, so the first data row under a header is
                    // plain.
                    cssClass = "";
                    oldGroup = item.NomeGrupo;
                }
                gridTest.addRow(new Dashboard.Dominio.Components.Grid.GridRow(new List<Components.Grid.Interfaces.ICell>() { 
                    new Dashboard.Dominio.Components.Grid.GridTd() { InnerHtml = item.Setor, Align = "center" },
                    new Dashboard.Dominio.Components.Grid.GridTd() { InnerHtml = item.MesMaiorPeso, Align = "center" },
                    new Dashboard.Dominio.Components.Grid.GridTd() { InnerHtml = item.MaiorPeso.ToString("#,##0.00"), Align = "center" },
                    new Dashboard.Dominio.Components.Grid.GridTd() { InnerHtml = hmsTempo(Convert.ToInt32(item.TempoProdutivoMaiorPeso)), Align = "center" },
                    new Dashboard.Dominio.Components.Grid.GridTd() { InnerHtml = item.MesMenorPeso, Align = "center" },
                    new Dashboard.Dominio.Components.Grid.GridTd() { InnerHtml = item.MenorPeso.ToString("#,##0.00"), Align = "center" },
                    new Dashboard.Dominio.Components.Grid.GridTd() { InnerHtml = hmsTempo(Convert.ToInt32(item.TempoProdutivoMenorPeso)), Align = "center" },
                    new Dashboard.Dominio.Components.Grid.GridTd() { InnerHtml = hmsTempo(Convert.ToInt32(item.TempoImprodutivo/12)), Align = "center" },
                    new Dashboard.Dominio.Components.Grid.GridTd() { InnerHtml = (item.KMProdutivo/12).ToString("#,##0.00"), Align = "center" }
                }){
                    CssClass = cssClass + " trPersonalBorda1"
                });
                // Alternates the shading so data rows switch between plain and trPersonalCinza.
                cssClass = String.IsNullOrEmpty(cssClass) ? "trPersonalCinza" : string.Empty;
            }

            // Flushes the last open grid. With no rows at all, this adds the empty grid created
            // before the loop.
            baseTest = new BaseViewModel(gridTest);
            dados.Add(baseTest);

            var result = new PagesBaseViewModel(dados);
            // The title is also exposed under the "Titulo" key.
            result.dados["Titulo"] = queryTitulo;

            return result;
        }
        /// <summary>
        /// Month is always 1 to 12, so slot 0 of the 13-slot array is never chosen. The returned
        /// name is both the display text and part of GetData's grouping key.
        /// </summary>
        private string MonthName(DateTime data_Execucao)
        {
            string MonthName = "Desconhecido";
            string[] Meses = new string[13] { "Sem Nome", "Janeiro", "Fevereiro", "Marco", "Abril", "Maio", "Junho", "Julho", "Agosto", "Setembro", "Outubro", "Novembro", "Dezembro" };
            MonthName = Meses[data_Execucao.Month];
            return MonthName;
        }

        /// <summary>
        /// Loads options for the dependent dropdowns, returned under "grupo" plus the grupocarregar
        /// value, for example "grupo1". Level "1" lists the dimension the first selection doesn't
        /// cover: operations in a macro sector report, macro sectors otherwise. Any other level
        /// lists sector descriptions. A failed query returns an empty dictionary without that key.
        /// </summary>
        public Dictionary<string, List<SelectListItem>> GetGrupos1()
        {
            Dictionary<string, List<SelectListItem>> grupoLista = new Dictionary<string, List<SelectListItem>>();
            var tiporelatorio = filtro.PegarValorCampo("tiporelatorio");
            var grupocarregar = filtro.PegarValorCampo("grupocarregar");
            var strGrupo1 = filtro.PegarValorCampo("grupo");
            var strGrupo2 = filtro.PegarValorCampo("grupo1");
            List<SelectListItem> grupo = new List<SelectListItem>();
            string empresas = this.filtro.PegarValorCampo("empresas");
            List<int> empresasIds = JsonConvert.DeserializeObject<List<int>>(empresas);
            string sWhere = "";
            var grupos = new string[]{};
            if (empresasIds.Count > 0)
            {
                // The clause begins with AND because the queries below append it directly after
                // "WHERE APAGADO = 'F' ".
                sWhere += "AND s.CODIGOEMPRESA IN (";
                int i = 0;
                foreach (var empresa in empresasIds)
                {
                    sWhere += (i == 0 ? "" : ",") + empresa.ToString();
                    i++;
                }
                sWhere += ")";
            }

            // For level "2", sectors are narrowed to the macro sectors already chosen. These come
            // from grupo in a macro sector report and from grupo1 otherwise, matching where
            // GetData applies macro sector in each report type.
            if (grupocarregar.Trim().Equals("2"))
            {
                if (tiporelatorio.Equals(TIPO_RELATORIO_MACROSETOR))
                {
                    grupos = strGrupo1.Split(',');
                }
                else
                {
                    grupos = strGrupo2.Split(',');
                }
                if (grupos.Length > 0)
                {
                    sWhere += " AND s.MACRO_SETOR IN (";
                    int i = 0;
                    foreach (var sGrupo in grupos)
                    {
                        sWhere += (i == 0 ? "'" : ",'") + sGrupo.Replace("'", "''") + "'";
                        i++;
                    }
                    sWhere += ")";
                }
            }
            try
            {
                if (tiporelatorio.Equals(TIPO_RELATORIO_MACROSETOR))
                {
                    if (grupocarregar.Trim().Equals("1"))
                    {
                        // The operacoes query also aliases its table as s, so the shared company
                        // clause keeps the same column prefix.
                        grupo = this.context.Database.SqlQuery<SelectListItem>("SELECT DISTINCT s.DESCRICAO Value, s.DESCRICAO Text FROM operacoes s WHERE APAGADO = 'F' " + sWhere).ToList();
                    }
                    else
                    {
                        grupo = this.context.Database.SqlQuery<SelectListItem>("SELECT DISTINCT s.DESCRICAO Value, s.DESCRICAO Text FROM setores s WHERE APAGADO = 'F' " + sWhere).ToList();
                    }
                }
                else
                {
                    if (grupocarregar.Trim().Equals("1"))
                    {
                        grupo = this.context.Database.SqlQuery<SelectListItem>("SELECT DISTINCT s.MACRO_SETOR Value, s.MACRO_SETOR Text FROM setores s WHERE APAGADO = 'F' " + sWhere).ToList();
                    }
                    else
                    {
                        grupo = this.context.Database.SqlQuery<SelectListItem>("SELECT DISTINCT s.DESCRICAO Value, s.DESCRICAO Text FROM setores s WHERE APAGADO = 'F' " + sWhere).ToList();
                    }
                }
                grupoLista.Add("grupo" + grupocarregar, grupo);
                return grupoLista;
            }
            catch (Exception)
            {
                return grupoLista;
            }
        }

        /// <summary>
        /// Splits a count of seconds into hours, minutes and seconds. For 3725: minutes 62, hours
        /// 1, minutes after the modulo 2, giving "01:02:05". Hours don't wrap at 24 and print more
        /// than two digits past 99.
        /// </summary>
        private string hmsTempo(long tempo)
        {
            string sTempo = "00:00:00";
            long segundos = tempo % 60;
            long minutos = tempo / 60;
            long horas = minutos / 60;
            minutos %= 60;
            sTempo = horas.ToString("00") + ":" + minutos.ToString("00") + ":" + segundos.ToString("00");
            return sTempo;
        }


        public Interfaces.IViewModel GetDataDetalhamento()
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
            // Stores the given width less 25, so 800 becomes 775.
            this.totalWidth = width - 25;
        }

        /// <summary>
        /// Supplies the first macro sector list under "grupo", filtered by the chosen companies. A
        /// failed query is written to the console, and the key still gets an empty list.
        /// </summary>
        public Interfaces.IViewModel GetParams()
        {
            Interfaces.IBaseViewModel result = new BaseViewModel();
            List<SelectListItem> grupos = new List<SelectListItem>();
            string empresas = this.filtro.PegarValorCampo("empresas");
            List<int> empresasIds = JsonConvert.DeserializeObject<List<int>>(empresas);
            string sWhere = "";
            if (empresasIds.Count > 0)
            {
                sWhere += "AND s.CODIGOEMPRESA IN (";
                int i = 0;
                foreach (var empresa in empresasIds)
                {
                    sWhere += (i == 0 ? "" : ",") + empresa.ToString();
                    i++;
                }
                sWhere += ")";
            }
            try
            {
                grupos = this.context.Database.SqlQuery<SelectListItem>("SELECT DISTINCT s.MACRO_SETOR Value, s.MACRO_SETOR Text FROM setores s WHERE APAGADO = 'F' " + sWhere).ToList();
            }
            catch (Exception e)
            {
                Console.Write(e);
            }
            result.dados.Add("grupo", grupos);
            return result;
        }

        /// <summary>
        /// Loads the first-level options for the report type: macro sectors, operation
        /// descriptions, or sector descriptions for any other type. A failed query returns an empty
        /// dictionary.
        /// </summary>
        public Dictionary<string, List<SelectListItem>> GetGrupos()
        {
            Dictionary<string, List<SelectListItem>> grupoLista = new Dictionary<string, List<SelectListItem>>();
            var tiporelatorio = filtro.PegarValorCampo("tiporelatorio");
            List<SelectListItem> grupo = new List<SelectListItem>();
            string empresas = this.filtro.PegarValorCampo("empresas");
            List<int> empresasIds = JsonConvert.DeserializeObject<List<int>>(empresas);
            string sWhere = "";
            if (empresasIds.Count > 0)
            {
                sWhere += "AND s.CODIGOEMPRESA IN (";
                int i = 0;
                foreach (var empresa in empresasIds)
                {
                    sWhere += (i == 0 ? "" : ",") + empresa.ToString();
                    i++;
                }
                sWhere += ")";
            }
            try
            {
                if (tiporelatorio.Equals(TIPO_RELATORIO_MACROSETOR))
                {
                    grupo = this.context.Database.SqlQuery<SelectListItem>("SELECT DISTINCT s.MACRO_SETOR Value, s.MACRO_SETOR Text FROM setores s WHERE APAGADO = 'F' " + sWhere).ToList();
                }
                else if (tiporelatorio.Equals(TIPO_RELATORIO_OPERACAO))
                {
                    grupo = this.context.Database.SqlQuery<SelectListItem>("SELECT DISTINCT s.DESCRICAO Value, s.DESCRICAO Text FROM operacoes s WHERE APAGADO = 'F' " + sWhere).ToList();
                }
                else 
                {
                    grupo = this.context.Database.SqlQuery<SelectListItem>("SELECT DISTINCT s.DESCRICAO Value, s.DESCRICAO Text FROM setores s WHERE APAGADO = 'F' " + sWhere).ToList();
                }
                grupoLista.Add("grupo", grupo);
                return grupoLista;
            }
            catch (Exception)
            {
                return grupoLista;
            }
        }
    }

    class tabelaRepositorio
    {
        public DateTime DataHora { get; set; }
        public string Tipo_Flag_Campo { get; set; }
        public string Tipo_Flag_ValorValido { get; set; }
        public string Valor { get; set; }
        public float Hodometro { get; set; }
    }

    class setoresRealizados
    {
        public int Codigo { get; set; }
        public string Controle { get; set; }
        public string ApelidoSetor { get; set; }
        public string IdentificadorVeiculo { get; set; }
        public string ModeloVeiculo { get; set; }
        public DateTime Data_Execucao { get; set; }
        public string Agenda { get; set; }
        public string Tempo_Total { get; set; }
        public string Improdutivo { get; set; }
        public string Tempo_Produtivo_Total { get; set; }
        public int km_Total { get; set; }
        public int km_Produtivo_Total { get; set; }
        public int km_Improdutivo_Total { get; set; }
        public string Chave_Estrangeira { get; set; }
    }
}
