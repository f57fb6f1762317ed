/*
 * Builds a yearly productivity summary from completed rows of setores_realizados, grouped by macro
 * sector, operation or sector, and supplies the option lists for the report's group selectors.
 * Every method reads its inputs from the filter given to the constructor and runs SQL through the
 * DbContext's Database. GetData turns the year, company list and up to three group selections into
 * a WHERE clause, adds each returned row into twelve monthly DadosResumoIndicadores per group,
 * then renders one grid per group with 16 indicator rows by 12 months. GenerateExcel calls GetData
 * in export mode and hands the result to Excel. GetParams, GetGrupos and GetGrupos1 fill the
 * cascading selectors whose values GetData later filters on.
 */
using Dapper;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using Grid;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web.Mvc;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    /// <summary>
    /// Keeps the context and filter passed at construction, and every query method reads its
    /// parameters from that filter.
    /// </summary>
    public class ResumoIndicadoresProdutividadeService : Services
    {
        private DbContext context;
        private IFiltro filtro;
        /// <summary>
        /// Set only by setTotalWidth, as the given width less 25.
        /// </summary>
        private int totalWidth { get; set; }

        /// <summary>
        /// The tiporelatorio value is compared to these with case-sensitive Equals, and any value
        /// that matches neither macrosetor nor operacao takes the sector branches in GetData,
        /// GetGrupos and GetGrupos1.
        /// </summary>
        public const string TIPO_RELATORIO_MACROSETOR = "macrosetor";
        public const string TIPO_RELATORIO_OPERACAO = "operacao";
        public const string TIPO_RELATORIO_SETOR = "setor";

        public ResumoIndicadoresProdutividadeService(DbContext context, Dominio.ViewModel.Filtro filtro)
        {
            this.context = context;
            this.filtro = filtro;
        }

        /// <summary>
        /// Passing true to GetData leaves the title row out of each grid. The result is cast to
        /// IBaseViewModel for Excel, which writes the file, and the URL path it reports is
        /// returned.
        /// </summary>
        public string GenerateExcel()
        {
            Dominio.Interfaces.IBaseViewModel model = (Dominio.Interfaces.IBaseViewModel)GetData(true);

            Excel excel = new Excel(model, "ResumoProdutividade", "", true, this.filtro, (JsonResult)null, true);

            excel.GenerateExcel();

            return excel.GetUrlPath();
        }

        public string GeneratePDF()
        {
            throw new NotImplementedException();
        }

        public IViewModel GetData(bool export = false)
        {
            List<IBaseViewModel> lModels = new List<IBaseViewModel>();
            // datarelatorio is split on '/', and only its third segment is used, as the year.
            string tipo = filtro.PegarValorCampo("tiporelatorio");
            string[] datas = filtro.PegarValorCampo("datarelatorio").Split('/');

            // The year goes through int.Parse, so only digits reach the SQL text, and it throws if
            // the segment is not numeric or there are fewer than three segments. For year Y the
            // range is Y-01-01 through Y-12-31 23:59:59, so every row falls in one calendar year
            // and its month alone picks a slot below.
            string filterdata = "sr.DATA_EXECUCAO >= '" + int.Parse(datas[2].Trim()) + "-01-01' AND sr.DATA_EXECUCAO <= '" + int.Parse(datas[2].Trim()) + "-12-31 23:59:59'";
            string empresa = filtro.PegarValorCampo("empresas");
            // empresas is a JSON array of integers. For example [3,7] appends " AND
            // s.CODIGOEMPRESA IN (3,7)", and an empty array adds no company condition.
            List<int> deserializedEmpresa = JsonConvert.DeserializeObject<List<int>>(empresa);

            if (deserializedEmpresa.Count > 0)
            {
                filterdata += " AND s.CODIGOEMPRESA IN (";

                int index = 0;
                foreach (var val in deserializedEmpresa)
                {
                    filterdata = filterdata + ((index == 0) ? "" : ",") + val;
                    index++;
                }
                filterdata += ")";
            }

            // datas is reused for the first group selection. String.Split always returns at least
            // one element, so this block always runs, and an empty grupo produces IN ('').
            datas = filtro.PegarValorCampo("grupo").Split(',');
            if (datas.Length > 0)
            {
                // The column picked here matches campoGrupo below, so the first selection filters
                // on the same column the rows are grouped by.
                if (tipo.Equals(TIPO_RELATORIO_MACROSETOR))
                    filterdata += " AND s.MACRO_SETOR IN (";
                else if (tipo.Equals(TIPO_RELATORIO_OPERACAO))
                    filterdata += " AND o.DESCRICAO IN (";
                else
                    filterdata += " AND s.DESCRICAO IN (";
                int index = 0;
                foreach (var val in datas)
                {
                    // Each value is wrapped in single quotes with embedded quotes doubled. For
                    // example the values A and B'C give IN ('A','B''C').
                    filterdata = filterdata + ((index == 0) ? "'" : ",'") + val.Replace("'", "''") + "'";
                    index++;
                }
                filterdata += ")";
            }

            datas = filtro.PegarValorCampo("grupo1").Split(',');
            // The IsNullOrEmpty check is what skips an empty grupo1, because Split on an empty
            // string still yields one empty element and Length > 0 alone is always true.
            if (datas.Length > 0 && !string.IsNullOrEmpty(filtro.PegarValorCampo("grupo1")))
            {
                // In a macrosetor report the second selection holds operation names. For the other
                // types it holds macro sector names, matching what GetGrupos1 loads for level 1.
                if (tipo.Equals(TIPO_RELATORIO_MACROSETOR))
                    filterdata += " AND o.DESCRICAO IN (";
                else
                    filterdata += " AND s.MACRO_SETOR IN (";
                int index = 0;
                foreach (var val in datas)
                {
                    filterdata = filterdata + ((index == 0) ? "'" : ",'") + val.Replace("'", "''") + "'";
                    index++;
                }
                filterdata += ")";
            }


            datas = filtro.PegarValorCampo("grupo2").Split(',');
            if (datas.Length > 0 && !string.IsNullOrEmpty(filtro.PegarValorCampo("grupo2")))
            {
                // The third selection always holds sector descriptions and applies only when
                // grupo2 is non-empty.
                filterdata += " AND s.DESCRICAO IN (";
                int index = 0;
                foreach (var val in datas)
                {
                    filterdata = filterdata + ((index == 0) ? "'" : ",'") + val.Replace("'", "''") + "'";
                    index++;
                }
                filterdata += ")";
            }

            // horatrabalho is read as HH:MM. For example "08:30" gives 8*3600 + 30*60 = 30600
            // seconds. A part that fails TryParse counts as 0, and a value with no colon makes
            // hm[1] throw.
            string[] hm = filtro.PegarValorCampo("horatrabalho").Trim().Split(':');
            int horas, minutos;
            int.TryParse(hm[0], out horas);
            int.TryParse(hm[1], out minutos);

            int horasMinutosParametro = (minutos * 60) + (horas * 60 * 60);

            // This column is both selected as NOMEGRUPO and used in ORDER BY, so rows arrive
            // grouped and in execution order.
            string campoGrupo = tipo.Equals(TIPO_RELATORIO_MACROSETOR) ? "s.MACRO_SETOR" : (tipo.Equals(TIPO_RELATORIO_OPERACAO) ? "o.DESCRICAO" : "s.DESCRICAO");

            // Only rows with DATAHORA_FIM and CODIGOSETOR set are read. The columns map by name
            // onto setoresRealizadosResumo.
            var resultConsulta = context.Database.SqlQuery<setoresRealizadosResumo>(@"SELECT s.DIS_COLETA, " + campoGrupo + @" NOMEGRUPO, sr.* FROM setores_realizados sr
                LEFT JOIN operacoes o ON o.CODIGO = sr.CODIGOOPERACAO
                LEFT JOIN setores s ON s.CODIGO = sr.CODIGOSETOR
                WHERE " + filterdata + " AND sr.DATAHORA_FIM IS NOT NULL AND sr.CODIGOSETOR IS NOT NULL ORDER BY " + campoGrupo + ", DATA_EXECUCAO").ToList();

            // Keyed by group name. Each group gets 12 slots, and slot month-1 holds that month's
            // running totals.
            Dictionary<string, List<DadosResumoIndicadores>> resultados = new Dictionary<string, List<DadosResumoIndicadores>>();
            foreach (var val in resultConsulta)
            {
                if (!resultados.ContainsKey(val.NomeGrupo))
                {
                    List<DadosResumoIndicadores> auxDadosResumoIndicadores = new List<DadosResumoIndicadores>();
                    for (int i = 0; i < 12; i++)
                        auxDadosResumoIndicadores.Add(new DadosResumoIndicadores());

                    resultados.Add(val.NomeGrupo, auxDadosResumoIndicadores);
                }

                List<DadosResumoIndicadores> dadosResumo = resultados[val.NomeGrupo];

                int mesAtual = val.Data_Execucao.Month;
                // Times are in seconds, as the later division by 3600 and hmsTempo show. This
                // row's total is kept apart because overtime is judged per row.
                int tempo = (!val.Tempo_Total.HasValue) ? 0 : val.Tempo_Total.Value;
                dadosResumo[mesAtual - 1].ProducaoTotal += (!val.Producao_Total.HasValue) ? 0 : val.Producao_Total.Value;
                dadosResumo[mesAtual - 1].TempoTotal += tempo;
                dadosResumo[mesAtual - 1].TempoProdutivo += (!val.Tempo_Produtivo_Total.HasValue) ? 0 : val.Tempo_Produtivo_Total.Value;
                // Each derived field is recomputed from the running totals after every row, so
                // after the last row it reflects the month's totals rather than an average of
                // per-row values.
                dadosResumo[mesAtual - 1].TempoImprodutivo = dadosResumo[mesAtual - 1].TempoTotal - dadosResumo[mesAtual - 1].TempoProdutivo;
                dadosResumo[mesAtual - 1].KmTotal += (!val.Km_Total.HasValue) ? 0 : (float)val.Km_Total.Value;
                dadosResumo[mesAtual - 1].KmProdutiva += (!val.Km_Produtivo_Total.HasValue) ? 0 : (float)val.Km_Produtivo_Total.Value;
                dadosResumo[mesAtual - 1].KmImprodutiva = dadosResumo[mesAtual - 1].KmTotal - dadosResumo[mesAtual - 1].KmProdutiva;
                dadosResumo[mesAtual - 1].QuantidadeDeViagens += (!val.Quantidade_Total_Viagens.HasValue) ? 0 : val.Quantidade_Total_Viagens.Value;
                // A zero divisor is replaced by 1, so a month with no trips shows 0 instead of
                // infinity or NaN. For example rows with 30 t on 2 trips and 20 t on 3 trips end
                // at 50/5 = 10 t per trip.
                dadosResumo[mesAtual - 1].CargaMedia = dadosResumo[mesAtual - 1].ProducaoTotal / ((dadosResumo[mesAtual - 1].QuantidadeDeViagens == 0) ? 1F : dadosResumo[mesAtual - 1].QuantidadeDeViagens);
                // Seconds are divided by 3600 to get hours. For example 45 km over 5400 productive
                // seconds gives 45/1.5 = 30 km/h.
                dadosResumo[mesAtual - 1].VelocidadeMediaProdutiva = dadosResumo[mesAtual - 1].KmProdutiva / ((dadosResumo[mesAtual - 1].TempoProdutivo == 0) ? 1 : dadosResumo[mesAtual - 1].TempoProdutivo / 3600F);
                dadosResumo[mesAtual - 1].VelocidadeMediaImprodutiva = dadosResumo[mesAtual - 1].KmImprodutiva / ((dadosResumo[mesAtual - 1].TempoImprodutivo == 0) ? 1 : dadosResumo[mesAtual - 1].TempoImprodutivo / 3600F);
                // Tonnes per productive kilometre, with 1 as the divisor while no productive km
                // has been recorded.
                dadosResumo[mesAtual - 1].TomKM = dadosResumo[mesAtual - 1].ProducaoTotal / ((dadosResumo[mesAtual - 1].KmProdutiva == 0) ? 1F : dadosResumo[mesAtual - 1].KmProdutiva);
                dadosResumo[mesAtual - 1].TomHora = dadosResumo[mesAtual - 1].ProducaoTotal / ((dadosResumo[mesAtual - 1].TempoProdutivo == 0) ? 1 : dadosResumo[mesAtual - 1].TempoProdutivo / (float)3600);
                // Overtime is added per row, not per day. For example, with a parameter of 30600
                // s, a row of 32400 s adds 1800 s and a row of 28000 s adds nothing.
                dadosResumo[mesAtual - 1].TotalHorasExtras += (tempo > horasMinutosParametro) ? tempo - horasMinutosParametro : 0;
                // Both shares are fractions of the month's totals. They are multiplied by 100 only
                // when rendered.
                dadosResumo[mesAtual - 1].TempoProdutivoTempoTotal = dadosResumo[mesAtual - 1].TempoProdutivo / ((dadosResumo[mesAtual - 1].TempoTotal == 0) ? 1F : dadosResumo[mesAtual - 1].TempoTotal);
                dadosResumo[mesAtual - 1].KmProdutivaKmTotal = dadosResumo[mesAtual - 1].KmProdutiva / ((dadosResumo[mesAtual - 1].KmTotal == 0) ? 1F : dadosResumo[mesAtual - 1].KmTotal);
            }

            string DescricaoGrafico = "Resumo Indicadores de Produtividade por " + ((tipo.Equals(TIPO_RELATORIO_MACROSETOR)) ?
                "Macro Setor" : ((tipo.Equals(TIPO_RELATORIO_OPERACAO)) ? "Operação" : "Setor"));

            // Each group becomes one grid wrapped in its own BaseViewModel, in the order the
            // dictionary enumerates.
            foreach (var val in resultados)
            {
                Grid.Grid grid = new Grid.Grid();
                Dominio.Interfaces.IBaseViewModel model = new BaseViewModel();

                grid.CssClass = "tablePersonalBorda";

                grid.addAttributes("width", "100%");
                grid.gridName = DescricaoGrafico;

                // The title row is shown only on screen, and the export omits it. A ColSpan of 13
                // covers the label column plus the twelve months.
                if (!export)
                    grid.addRow(new Dominio.Components.Grid.GridRow(new List<Dominio.Components.Grid.Interfaces.ICell>
                    { new Dominio.Components.Grid.GridTd{ InnerHtml=DescricaoGrafico, ColSpan=13, Align="center", CssClass="TdTitle1"} } ));

                grid.addRow(new Dominio.Components.Grid.GridRow(new List<Dominio.Components.Grid.Interfaces.ICell>
                { new Dominio.Components.Grid.GridTd{ InnerHtml=val.Key, ColSpan=13, Align="center"} }){ CssClass="trPersonalCinza trPersonalBorda1"});

                grid.addRow(new Dominio.Components.Grid.GridRow(new List<Dominio.Components.Grid.Interfaces.ICell>
                {
                    new Dominio.Components.Grid.GridTd{ InnerHtml="Indicadores", Align="center"},
                    new Dominio.Components.Grid.GridTd{ InnerHtml="Janeiro", Align="center"},
                    new Dominio.Components.Grid.GridTd{ InnerHtml="Fevereiro", Align="center"},
                    new Dominio.Components.Grid.GridTd{ InnerHtml="Março", Align="center"},
                    new Dominio.Components.Grid.GridTd{ InnerHtml="Abril", Align="center"},
                    new Dominio.Components.Grid.GridTd{ InnerHtml="Maio", Align="center"},
                    new Dominio.Components.Grid.GridTd{ InnerHtml="Junho", Align="center"},
                    new Dominio.Components.Grid.GridTd{ InnerHtml="Julho", Align="center"},
                    new Dominio.Components.Grid.GridTd{ InnerHtml="Agosto", Align="center"},
                    new Dominio.Components.Grid.GridTd{ InnerHtml="Setembro", Align="center"},
                    new Dominio.Components.Grid.GridTd{ InnerHtml="Outubro", Align="center"},
                    new Dominio.Components.Grid.GridTd{ InnerHtml="Novembro", Align="center"},
                    new Dominio.Components.Grid.GridTd{ InnerHtml="Dezembro", Align="center"}
                }){ CssClass="trPersonalCinza trPersonalBorda1"});

                string cor = "";

                // i selects one of 16 indicator rows. The first switch writes the label, and the
                // second writes the twelve monthly values, so the case numbers in both switches
                // must stay paired.
                for (int i = 1; i < 17; i++)
                {
                    Dominio.Components.Grid.GridRow gr = new Dominio.Components.Grid.GridRow();
                    // cor starts empty, so the first indicator row gets only the border class and
                    // the following rows alternate with the grey class.
                    gr.CssClass = cor + " trPersonalBorda1";
                    switch (i)
                    {
                        case 1:
                            gr.AddCell(new Dominio.Components.Grid.GridTd { InnerHtml = "Produção Total (ton)", Align = "center" });
                            break;
                        case 2:
                            gr.AddCell(new Dominio.Components.Grid.GridTd { InnerHtml = "Tempo Total (horas)", Align = "center" });
                            break;
                        case 3:
                            gr.AddCell(new Dominio.Components.Grid.GridTd { InnerHtml = "Tempo Produtivo (horas)", Align = "center" });
                            break;
                        case 4:
                            gr.AddCell(new Dominio.Components.Grid.GridTd { InnerHtml = "Tempo Improdutivo (horas)", Align = "center" });
                            break;
                        case 5:
                            gr.AddCell(new Dominio.Components.Grid.GridTd { InnerHtml = "Km Total", Align = "center" });
                            break;
                        case 6:
                            gr.AddCell(new Dominio.Components.Grid.GridTd { InnerHtml = "Km Produtiva", Align = "center" });
                            break;
                        case 7:
                            gr.AddCell(new Dominio.Components.Grid.GridTd { InnerHtml = "Km Improdutiva ", Align = "center" });
                            break;
                        case 8:
                            gr.AddCell(new Dominio.Components.Grid.GridTd { InnerHtml = "Quantidade de Viagens", Align = "center" });
                            break;
                        case 9:
                            gr.AddCell(new Dominio.Components.Grid.GridTd { InnerHtml = "Carga Média (ton/viagem)", Align = "center" });
                            break;
                        case 10:
                            gr.AddCell(new Dominio.Components.Grid.GridTd { InnerHtml = "Velocidade Média Produtiva (km/h)", Align = "center" });
                            break;
                        case 11:
                            gr.AddCell(new Dominio.Components.Grid.GridTd { InnerHtml = "Velocidade Média Improdutiva (km/h)", Align = "center" });
                            break;
                        case 12:
                            gr.AddCell(new Dominio.Components.Grid.GridTd { InnerHtml = "Ton/km", Align = "center" });
                            break;
                        case 13:
                            gr.AddCell(new Dominio.Components.Grid.GridTd { InnerHtml = "Ton/h", Align = "center" });
                            break;
                        case 14:
                            // The label repeats the raw horatrabalho text that set the overtime
                            // threshold.
                            gr.AddCell(new Dominio.Components.Grid.GridTd { InnerHtml = "Total Horas Extras (Acima de " + filtro.PegarValorCampo("horatrabalho").Trim() + "H)", Align = "center" });
                            break;
                        case 15:
                            gr.AddCell(new Dominio.Components.Grid.GridTd { InnerHtml = "Tempo Produtivo/Tempo Total", Align = "center" });
                            break;
                        case 16:
                            gr.AddCell(new Dominio.Components.Grid.GridTd { InnerHtml = "Km Produtiva/Km Total", Align = "center" });
                            break;
                    }

                    // This is the same twelve-month list as val.Value.
                    var ctx = resultados[val.Key];

                    for (int j = 0; j < 12; j++)
                    {
                        switch (i)
                        {
                            case 1:
                                gr.AddCell(new Dominio.Components.Grid.GridTd { InnerHtml = ctx[j].ProducaoTotal.ToString(), Align = "center" });
                                break;
                            case 2:
                                // Second counts are shown as H:MM:SS through hmsTempo.
                                gr.AddCell(new Dominio.Components.Grid.GridTd { InnerHtml = hmsTempo(ctx[j].TempoTotal), Align = "center" });
                                break;
                            case 3:
                                gr.AddCell(new Dominio.Components.Grid.GridTd { InnerHtml = hmsTempo(ctx[j].TempoProdutivo), Align = "center" });
                                break;
                            case 4:
                                gr.AddCell(new Dominio.Components.Grid.GridTd { InnerHtml = hmsTempo(ctx[j].TempoImprodutivo), Align = "center" });
                                break;
                            case 5:
                                // The "#,##0.00" format uses the current culture's group and
                                // decimal separators.
                                gr.AddCell(new Dominio.Components.Grid.GridTd { InnerHtml = ctx[j].KmTotal.ToString("#,##0.00"), Align = "center" });
                                break;
                            case 6:
                                gr.AddCell(new Dominio.Components.Grid.GridTd { InnerHtml = ctx[j].KmProdutiva.ToString("#,##0.00"), Align = "center" });
                                break;
                            case 7:
                                gr.AddCell(new Dominio.Components.Grid.GridTd { InnerHtml = ctx[j].KmImprodutiva.ToString("#,##0.00"), Align = "center" });
                                break;
                            case 8:
                                gr.AddCell(new Dominio.Components.Grid.GridTd { InnerHtml = ctx[j].QuantidadeDeViagens.ToString(), Align = "center" });
                                break;
                            case 9:
                                gr.AddCell(new Dominio.Components.Grid.GridTd { InnerHtml = ctx[j].CargaMedia.ToString("#,##0.00"), Align = "center" });
                                break;
                            case 10:
                                gr.AddCell(new Dominio.Components.Grid.GridTd { InnerHtml = ctx[j].VelocidadeMediaProdutiva.ToString("0.00"), Align = "center" });
                                break;
                            case 11:
                                gr.AddCell(new Dominio.Components.Grid.GridTd { InnerHtml = ctx[j].VelocidadeMediaImprodutiva.ToString("0.00"), Align = "center" });
                                break;
                            case 12:
                                gr.AddCell(new Dominio.Components.Grid.GridTd { InnerHtml = ctx[j].TomKM.ToString("#,##0.00"), Align = "center" });
                                break;
                            case 13:
                                gr.AddCell(new Dominio.Components.Grid.GridTd { InnerHtml = ctx[j].TomHora.ToString("#,##0.00"), Align = "center" });
                                break;
                            case 14:
                                gr.AddCell(new Dominio.Components.Grid.GridTd { InnerHtml = hmsTempo(ctx[j].TotalHorasExtras), Align = "center" });
                                break;
                            case 15:
                                // The fraction is scaled to a percentage. For example 0.756
                                // renders as 75.60%.
                                gr.AddCell(new Dominio.Components.Grid.GridTd { InnerHtml = (ctx[j].TempoProdutivoTempoTotal * 100).ToString("0.00") + "%", Align = "center" });
                                break;
                            case 16:
                                gr.AddCell(new Dominio.Components.Grid.GridTd { InnerHtml = (ctx[j].KmProdutivaKmTotal * 100).ToString("0.00") + "%", Align = "center" });
                                break;
                        }
                    }
                    grid.addRow(gr);
                    // This flips between the grey class and none, producing the striped rows.
                    cor = (string.IsNullOrEmpty(cor)) ? "trPersonalCinza" : string.Empty;
                }

                model = new BaseViewModel(grid);
                lModels.Add(model);
            }
            var viewModel = new PagesBaseViewModel(lModels);
            // The report title is also stored under Titulo for the page that hosts the grids.
            viewModel.dados["Titulo"] = DescricaoGrafico;
            return viewModel;
        }

        /// <summary>
        /// Loads the options for the second or third selector. grupocarregar "1" or "2" chooses the
        /// level, and the list is returned under "grupo" plus that value, for example "grupo2". Any
        /// other value takes the sector branch with no macro sector restriction.
        /// </summary>
        public Dictionary<string, List<SelectListItem>> GetGrupos1()
        {
            Dictionary<string, List<SelectListItem>> dicionario = new Dictionary<string, List<SelectListItem>>();
            string tipo = filtro.PegarValorCampo("tiporelatorio");
            string grupocarregar = filtro.PegarValorCampo("grupocarregar");
            string grupo = filtro.PegarValorCampo("grupo");
            string grupo1 = filtro.PegarValorCampo("grupo1");
            List<SelectListItem> grupoLista = new List<SelectListItem>();
            string empresa = filtro.PegarValorCampo("empresas");
            List<int> deserializedEmpresa = JsonConvert.DeserializeObject<List<int>>(empresa);
            string filters = "";
            List<object> parametros = new List<object>();

            string[] grupos = null;

            if (deserializedEmpresa.Count > 0)
            {
                // The condition starts with AND because it is appended after WHERE APAGADO = 'F'.
                filters += "AND s.CODIGOEMPRESA IN (";

                int index = 0;
                foreach (var val in deserializedEmpresa)
                {
                    filters = filters + ((index == 0) ? "" : ",") + val;
                    index++;
                }
                filters += ")";
            }

            // For level 2 the sector list is narrowed to the chosen macro sectors. Those come from
            // grupo in a macrosetor report and from grupo1 otherwise, mirroring where GetData
            // looks for macro sector names.
            if (grupocarregar.Trim().Equals("2"))
            {
                if (tipo.Equals(TIPO_RELATORIO_MACROSETOR))
                    grupos = grupo.Split(',');
                else
                    grupos = grupo1.Split(',');

                if (grupos.Length > 0)
                {
                    filters += " AND s.MACRO_SETOR IN (";

                    int index = 0;
                    foreach (var val in grupos)
                    {
                        // Values are bound as numbered parameters, and parametros.Count is read
                        // before Add so each name matches its position. For example "A,B" gives IN
                        // (@p0,@p1) with A and B bound. An empty selection still binds one empty
                        // string.
                        filters = filters + ((index == 0) ? "" : ",") + "@p" + parametros.Count;
                        parametros.Add(val);
                        index++;
                    }
                    filters += ")";
                }
            }

            try
            {
                if (tipo.Equals(TIPO_RELATORIO_MACROSETOR))
                {
                    // In a macrosetor report level 1 lists operations. operacoes is aliased s, so
                    // the company condition applies to its own CODIGOEMPRESA column.
                    if (grupocarregar.Trim().Equals("1"))
                        grupoLista = context.Database.SqlQuery<SelectListItem>("SELECT DISTINCT s.DESCRICAO Value, s.DESCRICAO Text FROM operacoes s WHERE APAGADO = 'F' " + filters, parametros.ToArray()).ToList();
                    else
                        grupoLista = context.Database.SqlQuery<SelectListItem>("SELECT DISTINCT s.DESCRICAO Value, s.DESCRICAO Text FROM setores s WHERE APAGADO = 'F' " + filters, parametros.ToArray()).ToList();
                }
                else
                {
                    // For the other report types level 1 lists macro sectors and level 2 lists
                    // sector descriptions.
                    if (grupocarregar.Trim().Equals("1"))
                        grupoLista = context.Database.SqlQuery<SelectListItem>("SELECT DISTINCT s.MACRO_SETOR Value, s.MACRO_SETOR Text FROM setores s WHERE APAGADO = 'F' " + filters, parametros.ToArray()).ToList();
                    else
                        grupoLista = context.Database.SqlQuery<SelectListItem>("SELECT DISTINCT s.DESCRICAO Value, s.DESCRICAO Text FROM setores s WHERE APAGADO = 'F' " + filters, parametros.ToArray()).ToList();
                }
                dicionario.Add("grupo" + grupocarregar, grupoLista);
                return dicionario;
            }
            catch (Exception ex)
            {
                // On any exception the dictionary is returned without the key, so the caller gets
                // no option list at all rather than an empty one.
                return dicionario;
            }
        }

        /// <summary>
        /// Formats a count of seconds as H:MM:SS without capping hours at 24. For example 93784
        /// gives 26:03:04.
        /// </summary>
        private string hmsTempo(long tempo)
        {
            string tempoCompleto = "00:00:00";

            long s = tempo % 60;
            long m = tempo / 60;
            long h = m / 60;
            m = m % 60;

            tempoCompleto = h.ToString("00") + ":" + m.ToString("00") + ":" + s.ToString("00");

            return tempoCompleto;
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

        /// <summary>
        /// Stores the given width less 25. For example 1000 becomes 975.
        /// </summary>
        public void setTotalWidth(int width)
        {
            totalWidth = (width - 25);
        }

        /// <summary>
        /// Supplies the first selector's initial options, which are distinct macro sectors of
        /// non-deleted sectors limited to the chosen companies, under key "grupo". If the query
        /// fails, the exception is written to the console and an empty list is still returned.
        /// </summary>
        public IViewModel GetParams()
        {
            Dominio.Interfaces.IBaseViewModel model = new BaseViewModel();
            List<SelectListItem> grupoLista = new List<SelectListItem>();
            string empresa = filtro.PegarValorCampo("empresas");
            List<int> deserializedEmpresa = JsonConvert.DeserializeObject<List<int>>(empresa);

            string filters = "";

            if (deserializedEmpresa.Count > 0)
            {
                filters += "AND s.CODIGOEMPRESA IN (";

                int index = 0;
                foreach (var val in deserializedEmpresa)
                {
                    filters = filters + ((index == 0) ? "" : ",") + val;
                    index++;
                }
                filters += ")";
            }
            try
            {
                grupoLista = context.Database.SqlQuery<SelectListItem>("SELECT DISTINCT s.MACRO_SETOR Value, s.MACRO_SETOR Text FROM setores s WHERE APAGADO = 'F' " + filters).ToList();
            }
            catch (Exception ex)
            {
                Console.Write(ex);
            }
            model.dados.Add("grupo",grupoLista);
            return model;
        }

        /// <summary>
        /// Loads first-selector options per report type, using the same column GetData filters the
        /// first selection on. Any exception returns an empty dictionary.
        /// </summary>
        public Dictionary<string, List<SelectListItem>> GetGrupos()
        {
            Dictionary<string, List<SelectListItem>> dicionario = new Dictionary<string, List<SelectListItem>>();
            string tipo = filtro.PegarValorCampo("tiporelatorio");
            List<SelectListItem> grupoLista = new List<SelectListItem>();
            string empresa = filtro.PegarValorCampo("empresas");
            List<int> deserializedEmpresa = JsonConvert.DeserializeObject<List<int>>(empresa);
            string filters = "";

            if (deserializedEmpresa.Count > 0)
            {
                filters += "AND s.CODIGOEMPRESA IN (";

                int index = 0;
                foreach (var val in deserializedEmpresa)
                {
                    filters = filters + ((index == 0) ? "" : ",") + val;
                    index++;
                }
                filters += ")";
            }

            try
            {
                if (tipo.Equals(TIPO_RELATORIO_MACROSETOR))
                    grupoLista = context.Database.SqlQuery<SelectListItem>("SELECT DISTINCT s.MACRO_SETOR Value, s.MACRO_SETOR Text FROM setores s WHERE APAGADO = 'F' " + filters).ToList();
                else if (tipo.Equals(TIPO_RELATORIO_OPERACAO))
                    grupoLista = context.Database.SqlQuery<SelectListItem>("SELECT DISTINCT s.DESCRICAO Value, s.DESCRICAO Text FROM operacoes s WHERE APAGADO = 'F' " + filters).ToList();
                else
                    grupoLista = context.Database.SqlQuery<SelectListItem>("SELECT DISTINCT s.DESCRICAO Value, s.DESCRICAO Text FROM setores s WHERE APAGADO = 'F' " + filters).ToList();
                dicionario.Add("grupo", grupoLista);
                return dicionario;
            }
            catch (Exception ex)
            {
                return dicionario;
            }
        }
    }

    /// <summary>
    /// Holds one month of one group. Time fields are seconds and distance fields are km. GetData
    /// accumulates the counters and recomputes the ratio fields after each row.
    /// </summary>
    public class DadosResumoIndicadores
    {
        public int ProducaoTotal { get; set; }

        public int TempoTotal { get; set; }
        public int TempoProdutivo { get; set; }
        public int TempoImprodutivo { get; set; }

        public float KmTotal { get; set; }
        public float KmProdutiva { get; set; }
        public float KmImprodutiva { get; set; }

        public int QuantidadeDeViagens { get; set; }
        public float CargaMedia { get; set; }

        public float VelocidadeMediaProdutiva { get; set; }
        public float VelocidadeMediaImprodutiva { get; set; }

        public float TomKM { get; set; }
        public float TomHora { get; set; }

        public int TotalHorasExtras { get; set; }

        public float TempoProdutivoTempoTotal { get; set; }
        public float KmProdutivaKmTotal { get; set; }
    }

    public class DadosResumoMovimentacaoGeral
    {
        public string NomeGrupo { get; set; }
        public string Setor { get; set; }
        public string MesMaiorPeso { get; set; }
        public float MaiorPeso { get; set; }
        public string MesMenorPeso { get; set; }
        public float MenorPeso { get; set; }
        public float TempoProdutivoMaiorPeso { get; set; }
        public float TempoProdutivoMenorPeso { get; set; }
        public float TempoImprodutivo { get; set; }
        public float KMProdutivo { get; set; }
    }
}
