/*
 * Builds a per-vehicle production summary from executed-sector records and delivers it as an
 * on-screen grid, an Excel file or a PDF. GetData reads the records for the filtered date range,
 * sectors and vehicles, ordered by vehicle identifier. It walks them while accumulating distance,
 * seconds, distinct days, weighing entries, tonnage and litres, and writes a summary row whenever
 * the vehicle code changes and once more after the loop. WhereDataExecucao and GetData share one
 * positional parameter list, so each placeholder number is taken from the list's count at the
 * moment it is appended. GenerateExcel and GeneratePDF both start from GetData(true), while
 * LoadSetores, LoadVeiculos and GetParams fill the filter form's dropdowns.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using System;
using System.Data.Entity;
using System.Web;
using System.Web.Mvc;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Globalization;
using Grid;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    /// <summary>
    /// Report service for the production map. GetDataDetalhamento, GetFilter and setGraphID throw
    /// NotSupportedException, so callers must use only GetData, the export methods and the dropdown
    /// loaders.
    /// </summary>
    public class MapaDeProducaoService : Services
    {
        private DbContext context;
        /// <summary>
        /// Filter values read by every query builder and by both exports; it is received as
        /// ViewModel.Filtro but stored through the IFiltro interface.
        /// </summary>
        private IFiltro filtro;
        /// <summary>
        /// Holds the width passed to setTotalWidth, minus 25.
        /// </summary>
        private int totalWidth { get; set; }

        public MapaDeProducaoService(DbContext context, ViewModel.Filtro filtro)
        {
            this.context = context;
            this.filtro = filtro;
        }

        /// <summary>
        /// Hands the export-mode view model to the Excel component under the file name
        /// "MapaDeProducao", generates the file and returns its URL path.
        /// </summary>
        public string GenerateExcel()
        {
            var viewmodel = (IBaseViewModel)GetData(true);
            var teste = new Dashboard.Dominio.Components.Excel(viewmodel, "MapaDeProducao", "", true, filtro, null, true);
            teste.GenerateExcel();
            return teste.GetUrlPath();
        }

        /// <summary>
        /// Renders one HTML block per page that has data: a parameters table showing the filtered
        /// period, then one row per vehicle summary taken from the page's "listSetores" entry. The
        /// blocks are then passed to the PDF component.
        /// </summary>
        public string GeneratePDF()
        {
            IBaseViewModel zzz = (IBaseViewModel)GetData(true);
            var list = new List<IHtmlString>();
            // Style rules injected into the PDF; the class names must match the ones written into
            // the HTML below.
            string classCss = @"
.tableAllBorders {
    border-collapse: collapse;
    border-spacing: 0;
    border-top-color: black;
    border-top-width: 1px;
    border-top-style: solid;
    border-left-color: black;
    border-left-width: 1px;
    border-left-style: solid;
    width: 100%;
}

.tableAllBorders td {
    border-collapse: collapse;
    border-spacing: 0;
    border-right-color: black;
    border-right-width: 1px;
    border-right-style: solid;
    border-bottom-color: black;
    border-bottom-width: 1px;
    border-bottom-style: solid;
    padding: 4px;
    font-size: 8px;
}

.divData {
    margin-top: 2px;
    margin-bottom: 10px;
    font-size: 10px;
}
.trDestaque {
    font-family: Verdana, Arial, Helvetica, sans-serif;
    font-weight: bold;
    font-size: 14px;
    height: 32px;
    background-color: #AECEE5;
}
.trDestaque1 {
    font-family: Verdana, Arial, Helvetica, sans-serif;
    font-weight: bold;
    font-size: 12px;
}
";

            // Ends up holding the title of the last page with data, because each page overwrites
            // it; if no page has data the PDF header is an empty string.
            string tituloRelatorio = "";

            foreach (IBaseViewModel content in zzz.getPages())
            {
                // Pages with an empty dados dictionary produce no HTML block at all.
                if (content.dados.Count > 0)
                {
                    string body = string.Empty;
                    tituloRelatorio = (string)content.dados["Titulo"];

                    // The cast depends on GetData having stored a List of setoresRealizadosDados
                    // under the "listSetores" key.
                    List<setoresRealizadosDados> lstSetoresRealizados = (List<setoresRealizadosDados>)content.dados["listSetores"];

                    // The start and end dates are printed exactly as typed in the filter, after
                    // HTML encoding, not in the reformatted form used by the SQL clause.
                    string data1 = this.filtro.PegarValorCampo("data");
                    string data2 = this.filtro.PegarValor2Campo("data");

                    body = @"<div class='divData'>
                            <table class='tableAllBorders' width='100%'>
	                            <tbody>
                                    <tr class='trDestaque'>
                                        <td ColSpan=10 Align='Center'>Parametros:</td>
                                    </tr>
                                    <tr>
                                        <td ColSpan=2 Align='left'>Período:</td>
                                        <td ColSpan=8 Align='left'>De: " + HttpUtility.HtmlEncode(data1) + " Ate: " + HttpUtility.HtmlEncode(data2) + @"</td>
                                    </tr>

                                    <tr class='trDestaque'>
                                        <td Align='Center'>VT</td>
                                        <td Align='Center'>No de Viagens</td>
                                        <td Align='Center'>Toneladas Coletadas</td>
                                        <td Align='Center'>KM Percorrido</td>
                                        <td Align='Center'>KM Total</td>
                                        <td Align='Center'>Horas Trabalhadas</td>
                                        <td Align='Center'>Total de Horas</td>
                                        <td Align='Center'>Dias Trabalhados</td>
                                        <td Align='Center'>Combustível(Qtde)</td>
                                        <td Align='Center'>Grupo de Controle</td>
                                    </tr>";

                    string classe = "";

                    foreach (setoresRealizadosDados itemSR in lstSetoresRealizados)
                    {
                        // GetData sets every total on the summary rows it builds, so these
                        // nullable values are present here.
                        TimeSpan time = TimeSpan.FromSeconds((double)itemSR.Tempo_Produtivo_Total.Value);
                        TimeSpan time2 = TimeSpan.FromSeconds((double)itemSR.Tempo_Total.Value);

                        // Whole hours are printed without wrapping at 24, followed by the minute
                        // and second components. For example, 90061 seconds gives TotalHours
                        // 25.0169, so the output is "25" plus ":01:01", giving "25:01:01".
                        string horaProdutiva = ((long)time.TotalHours).ToString("00") + time.ToString(@"\:mm\:ss");
                        string horaTotal = ((long)time2.TotalHours).ToString("00") + time2.ToString(@"\:mm\:ss");

                        // Text fields are HTML-encoded, while numeric totals are formatted with
                        // the current culture's decimal separator.
                        body += @" <tr class='" + classe + @"'>
                                        <td Align = 'Center'>" + HttpUtility.HtmlEncode(itemSR.Identificador) + @"</td>
                                        <td Align = 'Center'>" + itemSR.TotalPessagens.Value.ToString("0") + @"</td>
                                        <td Align = 'Center'>" + itemSR.TotalPeso.Value.ToString("0.00") + @"</td>
                                        <td Align = 'Center'>" + itemSR.Km_Produtivo_Total.Value.ToString("0.00") + @"</td>
                                        <td Align = 'Center'>" + itemSR.Km_Total.Value.ToString("0.00") + @"</td>
                                        <td Align = 'Center'>" + horaProdutiva + @"</td>
                                        <td Align = 'Center'>" + horaTotal + @"</td>
                                        <td Align = 'Center'>" + itemSR.Dias.Value.ToString("0") + @"</td>
                                        <td Align = 'Center'>" + itemSR.TotalLitros.Value.ToString("0.00") + @"</td>
                                        <td Align = 'Center'>" + HttpUtility.HtmlEncode(itemSR.GrupoControle) + @"</td>";
                        body += @" </tr>";

                        // Alternates the row class: the first row has none, the second gets
                        // "trPersonalCinza", the third none again, and so on.
                        classe = string.IsNullOrEmpty(classe) ? "trPersonalCinza" : string.Empty;
                    }
                    body +=
                        @" </tbody>
                            </table>
                        </div>";
                    list.Add(new HtmlString(body));
                }
            }


            // Landscape page, embedded CSS, fixed file name, the report title as header, and the
            // filter's login value as author; GeneratePdf must run before GetUrlPath returns a
            // usable path.
            PDF pdf = new PDF(list);

            pdf.setOrientation("landscape");

            pdf.AddCss(classCss);

            pdf.setFileName("MapaDeProducao");

            pdf.setHeader(tituloRelatorio);

            pdf.setAuthor(filtro.PegarValorCampo("login"));

            pdf.GeneratePdf();
            return pdf.GetUrlPath();
        }

        /// <summary>
        /// Returns a dictionary with one key, "setores", listing distinct sector codes and
        /// descriptions. The list is limited to the comma-separated macro sectors in the filter
        /// when that field has a value; otherwise the clause stays " 1=1 " and every sector is
        /// returned.
        /// </summary>
        public object LoadSetores(string v1, string v2)
        {
            var dict = new Dictionary<string, List<System.Web.Mvc.SelectListItem>>();

            string where = " 1=1 ";
            var parametros = new List<object>();

            if (filtro.CampoContemValor("macroSetores"))
            {
                // Each macro sector value is bound as a parameter exactly as split, with no
                // trimming.
                string[] aux = filtro.PegarValorCampo("macroSetores").Split(',');

                where = " MACRO_SETOR IN ('## ##'";

                // The list opens with a fixed literal, so every appended placeholder can be
                // prefixed with a comma. For "A,B" the clause gains ", @p0, @p1", and the values
                // are "A" and "B".
                foreach (var item in aux)
                {
                    where += ", @p" + parametros.Count;
                    parametros.Add(item);
                }

                where += ")";
            }

            var setores = new List<SelectListItem>();
            // Parameters are passed positionally, so their order in the array must match the @p
            // numbering built above.
            foreach (TabelaSelectGenerico i in context.Database.SqlQuery<TabelaSelectGenerico>(
                @"SELECT DISTINCT CODIGO, DESCRICAO FROM setores 
                                                                                            WHERE " + where, parametros.ToArray()).ToList())
            {
                setores.Add(new SelectListItem { Text = i.descricao, Value = i.codigo });
            }

            dict.Add("setores", setores);

            return dict;
        }

        /// <summary>
        /// Returns a dictionary with one key, "veiculos", whose items are labelled with the
        /// identifier and plate. It lists vehicles not marked deleted that have a control-group
        /// link, optionally limited to the groups in the filter. DISTINCT collapses the extra rows
        /// the join gives a vehicle linked to several groups.
        /// </summary>
        public object LoadVeiculos(string v1, string v2)
        {
            var dict = new Dictionary<string, List<System.Web.Mvc.SelectListItem>>();

            string where = " 1=1 ";
            var parametros = new List<object>();

            if (filtro.CampoContemValor("grupoControle"))
            {
                // Group codes are trimmed before binding. For "3, 7" the clause becomes IN (0,
                // @p0, @p1) with the values "3" and "7"; the leading 0 lets each placeholder start
                // with a comma.
                string[] aux = filtro.PegarValorCampo("grupoControle").Split(',');

                where = " gcv.CODIGOGRUPOCONTROLE IN (0";

                foreach (var item in aux)
                {
                    where += ", @p" + parametros.Count;
                    parametros.Add(item.Trim());
                }

                where += ")";
            }

            var veiculos = new List<SelectListItem>();
            foreach (TabelaSelectGenerico i in context.Database.SqlQuery<TabelaSelectGenerico>(
                @"SELECT DISTINCT v.CODIGO, CONCAT(v.IDENTIFICADOR, ' ', v.PLACA) DESCRICAO FROM veiculos v
                                                                                             JOIN grupos_controle_veiculos gcv ON gcv.CODIGOVEICULO = v.CODIGO
                                                                                             WHERE v.APAGADO = 'F' AND " + where, parametros.ToArray()).ToList())
            {
                veiculos.Add(new SelectListItem { Text = i.descricao, Value = i.codigo });
            }

            dict.Add("veiculos", veiculos);

            return dict;
        }

        /// <summary>
        /// Builds a single-page view model. It holds a grid with one row per vehicle and, in dados,
        /// the title and the summary list that GeneratePDF reads back.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            var vm = new List<IBaseViewModel>();

            string aux = "Mapa de Produção";
            var parametros = new List<object>();
            // Must run before the query because it appends the date, sector and vehicle values to
            // parametros, and the placeholders in the returned clause refer to those positions.
            string where = WhereDataExecucao(parametros);

            // The grouping loop below only compares each row's vehicle code with the previous
            // row's, so a vehicle's rows must arrive together; the ORDER BY on the identifier
            // provides that grouping.
            var lstSetoresRealizados = context.Database.SqlQuery<setoresRealizadosDados>(
                @"SELECT sr.CODIGO, sr.CHAVE_ESTRANGEIRA, sr.CODIGOVEICULO, v.IDENTIFICADOR, 
                                                                                        s.DESCRICAO DESCRICAOSETOR, sr.KM_PRODUTIVO_TOTAL, sr.TEMPO_PRODUTIVO_TOTAL, 
                                                                                        sr.DATA_EXECUCAO, sr.KM_TOTAL, sr.TEMPO_TOTAL
                                                                                         FROM setores_realizados sr
                                                                                         JOIN veiculos v ON v.CODIGO = sr.CODIGOVEICULO 
                                                                                         JOIN setores s ON s.CODIGO = sr.CODIGOSETOR 
                                                                                         WHERE " + where +
                    @"
                                                                                         ORDER BY v.IDENTIFICADOR", parametros.ToArray()
            ).ToList();


            var lstSetoresRealizadosAux = new List<setoresRealizadosDados>();

            // -110 marks that no row has been processed yet; the flush checks compare against it
            // to skip the first row and an empty result.
            int codigoVeiculo = -110;
            string identificador = "###";
            decimal kmTotal = 0, kmProdutivo = 0;
            long tempoProdutivo = 0, tempoTotal = 0;
            long totalPessagens = 0;
            decimal totalPeso = 0;
            decimal totalLitros = 0;
            // Holds the distinct execution dates for the current vehicle; its count becomes the
            // days-worked figure.
            List<DateTime> listDias = new List<DateTime>();

            foreach (var itemSR in lstSetoresRealizados)
            {
                // Flushes the previous vehicle's totals when the code changes. For rows with
                // vehicles 5, 5 and 9, vehicle 5 is written while the first row of vehicle 9 is
                // processed, and vehicle 9 is written after the loop.
                if (itemSR.CodigoVeiculo != codigoVeiculo && codigoVeiculo != -110)
                {
                    string grupoControleVeiculo = "";
                    // Takes the description of one control group linked to the vehicle being
                    // flushed; if the vehicle has no link, the group stays an empty string.
                    foreach (grupoControleDados i in context.Database.SqlQuery<grupoControleDados>(string.Format(@"SELECT DESCRICAO FROM grupos_controle 
                                                                                   WHERE CODIGO = (SELECT codigogrupocontrole FROM grupos_controle_veiculos 
                                                                                   WHERE CODIGOVEICULO = {0} LIMIT 1) LIMIT 1", codigoVeiculo)))
                    {
                        grupoControleVeiculo = i.Descricao;
                    }

                    // Codigo and CodigoVeiculo both receive the vehicle code, and Dias is the
                    // number of distinct dates collected.
                    lstSetoresRealizadosAux.Add(new setoresRealizadosDados()
                    {
                        Codigo = codigoVeiculo,
                        CodigoVeiculo = codigoVeiculo,
                        Identificador = identificador,
                        Tempo_Produtivo_Total = tempoProdutivo,
                        Tempo_Total = tempoTotal,
                        Km_Produtivo_Total = kmProdutivo,
                        Km_Total = kmTotal,
                        TotalPessagens = totalPessagens,
                        TotalPeso = totalPeso,
                        TotalLitros = totalLitros,
                        Dias = listDias.Count,
                        GrupoControle = grupoControleVeiculo
                    });

                    // The reset happens before the current row is added below, so the current row
                    // is counted toward the new vehicle rather than the one just written.
                    kmTotal = 0;
                    kmProdutivo = 0;
                    tempoProdutivo = 0;
                    tempoTotal = 0;
                    totalPessagens = 0;
                    totalPeso = 0;
                    totalLitros = 0;
                    listDias = new List<DateTime>();
                }

                // Updated on every row, so at flush time these hold the last row of the vehicle
                // being summarised.
                codigoVeiculo = itemSR.CodigoVeiculo;
                identificador = itemSR.Identificador;

                // Sectors whose description contains ABASTECIMENTO, DESLOCAMENTO or MANUTENCAO, in
                // any letter case, add nothing to distance, time or days. Their repository entries
                // below are still counted.
                if (!(itemSR.DescricaoSetor.ToUpper().Contains("ABASTECIMENTO") || itemSR.DescricaoSetor.ToUpper().Contains("DESLOCAMENTO") || itemSR.DescricaoSetor.ToUpper().Contains("MANUTENCAO")))
                {
                    // Null distances and times count as zero.
                    kmProdutivo += itemSR.Km_Produtivo_Total == null ? 0 : itemSR.Km_Produtivo_Total.Value;
                    kmTotal += itemSR.Km_Total == null ? 0 : itemSR.Km_Total.Value;
                    tempoProdutivo += itemSR.Tempo_Produtivo_Total == null ? 0 : itemSR.Tempo_Produtivo_Total.Value;
                    tempoTotal += itemSR.Tempo_Total == null ? 0 : itemSR.Tempo_Total.Value;
                    // Only the date part is compared, so two executions on the same day at
                    // different times count as one day.
                    if (!listDias.Any(x => x.Equals(itemSR.Data_Execucao.Date)))
                    {
                        listDias.Add(itemSR.Data_Execucao.Date);
                    }
                }

                // Runs a separate query for each record, matching on its trimmed foreign key; the
                // query executes when enumerated in the loop below.
                var lstTabelaRepositorio = context.Database.SqlQuery<tabelaRepositorioDados>(
                   "SELECT VALOR, TIPO_FLAG_CAMPO, DESCRICAO_CAMPO " +
                   "FROM tabelas_repositorio " +
                   "WHERE CHAVE_ESTRANGEIRA = @p0", itemSR.Chave_Estrangeira.Trim());

                if (lstTabelaRepositorio != null)
                {
                    foreach (var itemTabRep in lstTabelaRepositorio)
                    {
                        CultureInfo provider = new CultureInfo("pt-BR");
                        string tipoFlag = itemTabRep.Tipo_Flag_Campo == null ? "" : itemTabRep.Tipo_Flag_Campo;
                        decimal valor = 0;
                        // Dots are turned into commas before parsing with the pt-BR culture, so
                        // "1234.5" becomes "1234,5" and parses as 1234.5. A null or unparseable
                        // value leaves valor at 0.
                        decimal.TryParse(itemTabRep.Valor == null ? "" : itemTabRep.Valor.Replace(".", ","), NumberStyles.Number, provider, out valor);
                        string tipoCampo = itemTabRep.Descricao_Campo == null ? "" : itemTabRep.Descricao_Campo;

                        // Each entry flagged "PES" adds one to the trip count and value divided by
                        // 1000 to the tonnage column; a value of 12500 adds 12.5.
                        if (tipoFlag.Trim().ToUpper().Equals("PES"))
                        {
                            ++totalPessagens;
                            totalPeso += (valor / 1000);
                        }
                        // Entries whose field description is "LITROS" add to the fuel total. This
                        // test is separate from the "PES" check, so one entry can count toward
                        // both.
                        if (tipoCampo.Trim().ToUpper().Equals("LITROS"))
                        {
                            totalLitros += valor;
                        }
                    }
                }
            }
            // Writes the last vehicle's totals, which the change check inside the loop never
            // reaches; it is skipped when the query returned no rows.
            if (codigoVeiculo != -110)
            {

                string grupoControleVeiculo = "";
                foreach (grupoControleDados i in context.Database.SqlQuery<grupoControleDados>(string.Format(@"SELECT DESCRICAO FROM grupos_controle 
                                                                                   WHERE CODIGO = (SELECT codigogrupocontrole FROM grupos_controle_veiculos 
                                                                                   WHERE CODIGOVEICULO = {0} LIMIT 1) LIMIT 1", codigoVeiculo)))
                {
                    grupoControleVeiculo = i.Descricao;
                }

                lstSetoresRealizadosAux.Add(new setoresRealizadosDados()
                {
                    Codigo = codigoVeiculo,
                    CodigoVeiculo = codigoVeiculo,
                    Identificador = identificador,
                    Tempo_Produtivo_Total = tempoProdutivo,
                    Tempo_Total = tempoTotal,
                    Km_Produtivo_Total = kmProdutivo,
                    Km_Total = kmTotal,
                    TotalPessagens = totalPessagens,
                    TotalPeso = totalPeso,
                    TotalLitros = totalLitros,
                    Dias = listDias.Count,
                    GrupoControle = grupoControleVeiculo
                });
            }

            #region Table


            // Screen grid with the same ten columns and formatting as the PDF table in
            // GeneratePDF.
            Grid.Grid gridAux = new Grid.Grid() { gridName = "Mapa de Produção", CssClass = "tablePersonalBorda" };
            gridAux.addAttributes("width", "100%");

            var header = new GridRow();
            header.CssClass = "trDestaque trPersonalBorda1";
            header.AddCell(new GridTd() { InnerHtml = "VT", Align = "Center" });
            header.AddCell(new GridTd() { InnerHtml = "No de Viagens", Align = "Center" });
            header.AddCell(new GridTd() { InnerHtml = "Toneladas Coletadas", Align = "Center" });
            header.AddCell(new GridTd() { InnerHtml = "KM Percorrido", Align = "Center" });
            header.AddCell(new GridTd() { InnerHtml = "KM Total", Align = "Center" });
            header.AddCell(new GridTd() { InnerHtml = "Horas Trabalhadas", Align = "Center" });
            header.AddCell(new GridTd() { InnerHtml = "Total de Horas", Align = "Center" });
            header.AddCell(new GridTd() { InnerHtml = "Dias Trabalhados", Align = "Center" });
            header.AddCell(new GridTd() { InnerHtml = "Combustível(Qtde)", Align = "Center" });
            header.AddCell(new GridTd() { InnerHtml = "Grupo de Controle", Align = "Center" });
            gridAux.addRow(header);

            string classe = "";

            foreach (var itemSR in lstSetoresRealizadosAux)
            {
                var tr = new GridRow();
                // Row classes are combined with a leading space, so the unshaded rows read "
                // trPersonalBorda1".
                tr.CssClass = classe + " trPersonalBorda1";

                TimeSpan time = TimeSpan.FromSeconds((double)itemSR.Tempo_Produtivo_Total.Value);
                TimeSpan time2 = TimeSpan.FromSeconds((double)itemSR.Tempo_Total.Value);

                string horaProdutiva = ((long)time.TotalHours).ToString("00") + time.ToString(@"\:mm\:ss");
                string horaTotal = ((long)time2.TotalHours).ToString("00") + time2.ToString(@"\:mm\:ss");

                tr.AddCell(new GridTd() { InnerHtml = itemSR.Identificador, Align = "Center" });
                tr.AddCell(new GridTd() { InnerHtml = itemSR.TotalPessagens.Value.ToString("0"), Align = "Center" });
                tr.AddCell(new GridTd() { InnerHtml = itemSR.TotalPeso.Value.ToString("0.00"), Align = "Center" });
                tr.AddCell(new GridTd() { InnerHtml = itemSR.Km_Produtivo_Total.Value.ToString("0.00"), Align = "Center" });
                tr.AddCell(new GridTd() { InnerHtml = itemSR.Km_Total.Value.ToString("0.00"), Align = "Center" });
                tr.AddCell(new GridTd() { InnerHtml = horaProdutiva, Align = "Center" });
                tr.AddCell(new GridTd() { InnerHtml = horaTotal, Align = "Center" });
                tr.AddCell(new GridTd() { InnerHtml = itemSR.Dias.Value.ToString("0"), Align = "Center" });
                tr.AddCell(new GridTd() { InnerHtml = itemSR.TotalLitros.Value.ToString("0.00"), Align = "Center" });
                tr.AddCell(new GridTd() { InnerHtml = itemSR.GrupoControle, Align = "Center" });
                gridAux.addRow(tr);

                classe = string.IsNullOrEmpty(classe) ? "trPersonalCinza" : string.Empty;
            }
            #endregion

            // GeneratePDF reads the "Titulo" and "listSetores" entries stored here by those exact
            // keys.
            BaseViewModel obj = new BaseViewModel(gridAux);
            obj.dados.Add("Titulo", aux);
            obj.dados.Add("listSetores", lstSetoresRealizadosAux);
            vm.Add(obj);

            // There is only one page, so it is both index 0 and the last page.
            obj.indexPagina = 0;
            obj.ultimaPagina = true;

            // The wrapper is flagged as the last page and carries the title again in its own
            // dados.
            PagesBaseViewModel retorno = new PagesBaseViewModel(vm);
            retorno.ultimaPagina = true;
            retorno.dados.Add("Titulo", aux);

            return retorno;
        }

        /// <summary>
        /// Builds the WHERE clause for GetData and appends each value it binds to parametros. Dates
        /// typed as day/month/year are reordered to year-month-day text, and the end date gets
        /// 23:59:59 appended so the whole final day is included.
        /// </summary>
        private string WhereDataExecucao(List<object> parametros)
        {
            string where = "";
            try
            {
                var data = filtro.PegarValorCampo("data").Split('/');
                var data2 = filtro.PegarValor2Campo("data").Split('/');

                string inicio = data[2] + "-" + data[1] + "-" + data[0];
                string fim = data2[2] + "-" + data2[1] + "-" + data2[0] + " 23:59:59";

                where = "sr.DATA_EXECUCAO >= @p" + parametros.Count + " AND sr.DATA_EXECUCAO <= @p" + (parametros.Count + 1);
                parametros.Add(inicio);
                parametros.Add(fim);
            }
            catch (Exception)
            {
                where = "sr.DATA_EXECUCAO >= '' AND sr.DATA_EXECUCAO <= ''";
            }

            string filtroCodigoSetor = "";
            // The sector filter is a JSON array of strings; empty entries are skipped. Numbering
            // continues from the current count, so after two date parameters ["4","","9"] becomes
            // @p2,@p3.
            var setores = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("setores"));
            foreach (var setor in setores)
            {
                if (string.IsNullOrEmpty(setor))
                    continue;
                filtroCodigoSetor += (string.IsNullOrEmpty(filtroCodigoSetor) ? "" : ",") + "@p" + parametros.Count;
                parametros.Add(setor);
            }

            // With no non-empty sector, no sector condition is added and all sectors pass.
            if (!string.IsNullOrEmpty(filtroCodigoSetor))
            {
                where += " AND sr.CODIGOSETOR IN (" + filtroCodigoSetor + ")";
            }

            string filtroCodigoVeiculo = "";
            // Same pattern as the sectors: a JSON array, empty entries skipped, and placeholders
            // numbered after everything already in parametros.
            var veiculos = JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("veiculos"));
            foreach (var veiculo in veiculos)
            {
                if (string.IsNullOrEmpty(veiculo))
                    continue;
                filtroCodigoVeiculo += (string.IsNullOrEmpty(filtroCodigoVeiculo) ? "" : ",") + "@p" + parametros.Count;
                parametros.Add(veiculo);
            }

            if (!string.IsNullOrEmpty(filtroCodigoVeiculo))
            {
                where += " AND sr.CODIGOVEICULO IN (" + filtroCodigoVeiculo + ")";
            }

            return where;
        }

        /// <summary>
        /// Not supported by this report.
        /// </summary>
        public IViewModel GetDataDetalhamento()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Not supported by this report; the filter options come from GetParams instead.
        /// </summary>
        public JsonResult GetFilter()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Not supported by this report.
        /// </summary>
        public void setGraphID(string id)
        {
            throw new NotSupportedException();
        }

        public void setTotalWidth(int width)
        {
            totalWidth = width - 25;
        }

        /// <summary>
        /// Builds the initial filter options. "setores" and "veiculos" start as one shared empty
        /// list instance, to be filled later by LoadSetores and LoadVeiculos. Control groups and
        /// macro sectors are loaded now from records not marked deleted.
        /// </summary>
        public IBaseViewModel GetParams()
        {
            IBaseViewModel vm = new BaseViewModel();

            var dictAux = new List<SelectListItem>();
            vm.dados.Add("setores", dictAux);
            vm.dados.Add("veiculos", dictAux);

            var grupoControle = new List<SelectListItem>();
            foreach (TabelaSelectGenerico i in context.Database.SqlQuery<TabelaSelectGenerico>(@"SELECT CODIGO, DESCRICAO
                                                                                       FROM grupos_controle WHERE APAGADO = 'F'").ToList())
            {
                grupoControle.Add(new SelectListItem { Text = i.descricao, Value = i.codigo });
            }
            vm.dados.Add("grupoControle", grupoControle);

            var macroSetor = new List<SelectListItem>();
            // The macro sector text serves as both value and label, and DISTINCT keeps one item
            // per macro sector.
            foreach (TabelaSelectGenerico i in context.Database.SqlQuery<TabelaSelectGenerico>(@"SELECT DISTINCT MACRO_SETOR CODIGO, MACRO_SETOR DESCRICAO
                                                                                               FROM setores WHERE APAGADO = 'F'").ToList())
            {
                macroSetor.Add(new SelectListItem { Text = i.descricao, Value = i.codigo });
            }
            vm.dados.Add("macroSetores", macroSetor);

            return vm;
        }
    }

    /// <summary>
    /// Row shape for the repository lookup in GetData; null columns are replaced by empty strings
    /// before use.
    /// </summary>
    class tabelaRepositorioDados
    {
        public string Valor { get; set; }
        public string Tipo_Flag_Campo { get; set; }
        public string Descricao_Campo { get; set; }
    }

    /// <summary>
    /// Single-column row shape for the control-group description lookup.
    /// </summary>
    class grupoControleDados
    {
        public string Descricao { get; set; }
    }

    /// <summary>
    /// Serves both as the query row shape and as the per-vehicle summary. The query fills the code,
    /// key, vehicle, identifier, sector description, distance, time and date fields. Dias,
    /// GrupoControle, TotalPessagens, TotalPeso and TotalLitros are set only on the summary rows
    /// GetData builds.
    /// </summary>
    class setoresRealizadosDados
    {
        public int Codigo { get; set; }
        public string Chave_Estrangeira { get; set; }
        public int CodigoVeiculo { get; set; }
        public string Identificador { get; set; }
        public decimal? Km_Produtivo_Total { get; set; }
        public decimal? Km_Total { get; set; }
        public long? Tempo_Produtivo_Total { get; set; }
        public DateTime Data_Execucao { get; set; }
        public string DescricaoSetor { get; set; }
        public int? Dias { get; set; }
        public string GrupoControle { get; set; }
        public long? TotalPessagens { get; set; }
        public decimal? TotalPeso { get; set; }
        public decimal? TotalLitros { get; set; }
        public long? Tempo_Total { get; set; }
    }

    /// <summary>
    /// Row shape whose fields are all nullable or strings, so a SQL null in any column can be held.
    /// </summary>
    public class ContestacaoDados
    {
        public int? Codigo { get; set; }
        public DateTime? Data_Coleta { get; set; }
        public int? Codigo_Setor { get; set; }
        public int? CodigoEmpresa { get; set; }
        public string DescricaoSetor { get; set; }
        public string ApelidoSetor { get; set; }
        public int? Status_Contestacao { get; set; }
        public string Agenda { get; set; }
        public string Motorista { get; set; }
        public string NomeMotorista { get; set; }
        public int? CodigoVeiculo { get; set; }
        public string IdentificadorVeiculo { get; set; }
        public int? Qtde { get; set; }
        public DateTime? Data_Cadastro { get; set; }
        public int? Codigo_Usuario { get; set; }
        public string NomeUsuario { get; set; }
    }


}
