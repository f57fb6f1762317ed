/*
 * Builds a monthly odometer summary, one row per vehicle, from veiculos_horimetro records, and
 * renders it as a grid, a PDF or an Excel file. GetData reads the month and the selected vehicles
 * from the filter and queries that month's records. It then collapses each vehicle's rows into one
 * row that keeps the first initial reading and the last final reading, and stores the title and
 * the collapsed list in the page data alongside the grid. GeneratePDF and GenerateExcel both call
 * GetData; the PDF path rebuilds its own HTML table from the stored list. LoadVeiculos lists the
 * vehicles that have records in the chosen month, using the same filter passed to the constructor.
 */
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Interfaces;
using System;
using System.Collections.Generic;
using Dashboard.Dominio.ViewModel;
using Dashboard.Dominio.Servicos;
using System.Data.Entity;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Trirand.Web.Mvc;
using Dashboard.Contexto.Models;
using MySql.Data.MySqlClient;
using Dashboard.Dominio.Components;
using System.Data.SqlClient;
using ExcelLibrary.SpreadSheet;
using Dashboard.Dominio.Components.Grid;
using Newtonsoft.Json;

using Dapper;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class ResumoHodometroService : Dashboard.Dominio.Interfaces.Services
    {
        /// <summary>
        /// Both fields are set only by the constructor; GetData and LoadVeiculos run their SQL
        /// through this context and read the "data" field of this filter.
        /// </summary>
        private DbContext context = null;
        private Dashboard.Dominio.ViewModel.Filtro filtro = null;
        private int totalWidth { get; set; }

        public ResumoHodometroService(DbContext context, Dashboard.Dominio.ViewModel.Filtro filtro)
        {
            this.context = context;
            this.filtro = filtro;
        }

        /// <summary>
        /// Each page from GetData that carries data becomes one HTML table. The title of the last
        /// such page becomes the PDF header, and the method returns the URL path of the generated
        /// file.
        /// </summary>
        public string GeneratePDF()
        {
            var elements = (IBaseViewModel)GetData(true);
            List<IHtmlString> listaHtml = new List<IHtmlString>();
            string css = @"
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
}";
            string titulo = "";

            foreach (var page in elements.getPages())
            {
                string html = string.Empty;
                // Pages with an empty dados dictionary are skipped, so they add no HTML block.
                if (page.dados.Count > 0)
                {
                    titulo = (string)page.dados["Titulo"];
                    List<hodometroHistorico> listHodometroVeiculos = (List<hodometroHistorico>)page.dados["listHodometroVeiculos"];

                    #region TABELA
                    html = @"<div class='divData'>
                            <table class='tableAllBorders' width='100%'>
	                            <tbody>
                                <tr>
                                    <td>Veiculo</td>
                                    <td Align='Center'>Hodometro Inicial</td>
                                    <td Align='Center'>Hodometro Final(km/l)</td>
                                    <td Align='Right'>KM Percorrido</ td >
                                    <td Align='Right'>KM Acumulado</td>
                                </tr>";

                    foreach (hodometroHistorico hisoHodometro in listHodometroVeiculos)
                    {
                        // Same arithmetic as GetData. A missing initial reading counts as 0, a
                        // missing final falls back to the initial, and the accumulated value falls
                        // back to the final. For example, initial 100, final 260 and no current
                        // reading give 160 travelled and 260 accumulated.
                        float hodometroInicial = !hisoHodometro.HodometroInicial.HasValue ? 0 : hisoHodometro.HodometroInicial.Value;
                        float hodometroFinal = !hisoHodometro.HodometroFinal.HasValue ? hodometroInicial : hisoHodometro.HodometroFinal.Value;
                        float hodometroTrajeto = hodometroFinal - hodometroInicial;
                        float hodometroAcumulado = !hisoHodometro.HodometroAtual.HasValue ? hodometroFinal : hisoHodometro.HodometroAtual.Value;

                        html += " <tr>\r\n" +
                                "                                            <td> " + HttpUtility.HtmlEncode(hisoHodometro.Identificador + " " + hisoHodometro.Descricao) + "</td>\r\n" +
                                "                                            <td Align='Center'>" + hodometroInicial.ToString("#,##0.00") + "</td>\r\n" +
                                "                                            <td Align='Center'>" + hodometroFinal.ToString("#,##0.00") + "</td>\r\n" +
                                "                                            <td Align='Right'>" + hodometroTrajeto.ToString("#,##0.00") + "</td>\r\n" +
                                "                                            <td Align='Right'>" + hodometroAcumulado.ToString("#,##0.00") + "</td>\r\n" +
                                "                                        </tr>";
                    }
                    html += @" </tbody>
                            </table>
                          </div>";
                    #endregion

                    listaHtml.Add(new HtmlString(html));
                }
            }
            

            Components.PDF pdf = new Components.PDF(listaHtml);
            pdf.setOrientation("portrait");
            pdf.AddCss(css);
            pdf.setFileName("RelatorioHodometro");
            pdf.setHeader(titulo);
            pdf.GeneratePdf();
            return pdf.GetUrlPath();
        }

        /// <summary>
        /// Returns a PagesBaseViewModel holding a single page. That page carries the grid plus
        /// "Titulo" and "listHodometroVeiculos" in dados, which GeneratePDF reads back.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            List<IBaseViewModel> pages = new List<IBaseViewModel>();

            string Titulo = "Relatório de Hodometro";

            #region FILTROS

            // Only parts 1 (month) and 2 (year) of the slash-separated "data" value are used; the
            // day is ignored. The range runs from day 01 to the last day given by DaysInMonth, so
            // month 02 of a leap year ends on 29.
            string[] dadosData = filtro.PegarValorCampo("data").Split('/');
            string dataInicial = dadosData[2] + "-" + dadosData[1] + "-01";
            DateTime dtInicial = Convert.ToDateTime(dataInicial);
            string dataFinal = dadosData[2] + "-" + dadosData[1] + "-" + DateTime.DaysInMonth(dtInicial.Year, dtInicial.Month);
            // The list starts with "0", so string.IsNullOrEmpty is never true and every parsed
            // code gets a leading comma. For example, ["12","abc","15"] gives "0,12,15", and an
            // empty selection gives just "0". Entries that are not integers are dropped.
            string IdVeiculos = "0";

            foreach (string idVeiculo in JsonConvert.DeserializeObject<List<string>>(filtro.PegarValorCampo("veiculos")))
            {
                int codigoVeiculo;
                if (int.TryParse(idVeiculo, out codigoVeiculo))
                    IdVeiculos += (string.IsNullOrEmpty(IdVeiculos) ? "" : ",") + codigoVeiculo;
            }

            #endregion

            #region HISTORICO
            // HODOMETROATUAL is the HODOMETROFINAL of the vehicle's latest record on any date, not
            // just in this month. Rows come ordered by vehicle and then date, which the collapsing
            // loop below depends on. The end bound gets " 23:59:59" so records with a time on the
            // last day are included.
            List<hodometroHistorico> listHodometroVeiculos = context.Database.SqlQuery<hodometroHistorico>(@"SELECT v.IDENTIFICADOR, v.DESCRICAO, 
                                                                                            (SELECT HODOMETROFINAL FROM veiculos_horimetro WHERE CODIGOVEICULO = vh.CODIGOVEICULO ORDER BY DATA DESC LIMIT 1) HODOMETROATUAL, vh.* FROM veiculos_horimetro vh 
                                                                                            LEFT JOIN veiculos v ON v.CODIGO = vh.CODIGOVEICULO
                                                                                            WHERE vh.DATA >= @dataInicial AND vh.DATA <= @dataFinal
                                                                                            AND vh.CODIGOVEICULO IN (" + IdVeiculos + @")
                                                                                            ORDER BY vh.CODIGOVEICULO, vh.DATA",
                                                                                            new MySqlParameter("@dataInicial", dataInicial),
                                                                                            new MySqlParameter("@dataFinal", dataFinal + " 23:59:59")).ToList();

            int contator = 0;
            int  VeiculoAnterior = -1;
            float? ultimoHodometroRecebido = -1;
            float? ultimoHodometroFinalRecebido = -1;
            // Collapses each run of rows for the same vehicle into its first row. Later rows in
            // the run are removed without advancing contator, while their current and final
            // readings are remembered. When the vehicle changes, the remembered values are written
            // into the kept row at contator - 1.
            while (contator < listHodometroVeiculos.Count)
            {
                // The first row only seeds the trackers, so the -1 starting values are never
                // written anywhere.
                if(contator == 0)
                {
                    VeiculoAnterior = listHodometroVeiculos[contator].CodigoVeiculo;
                    ultimoHodometroRecebido = listHodometroVeiculos[contator].HodometroAtual;
                    ultimoHodometroFinalRecebido = listHodometroVeiculos[contator].HodometroFinal;
                    contator++;
                }
                else
                {
                    if (VeiculoAnterior != listHodometroVeiculos[contator].CodigoVeiculo)
                    {
                        // Because the run's later rows were removed, contator - 1 is the previous
                        // vehicle's kept first row. For example, vehicle 7 rows (100→150),
                        // (150→210) and (210→260) become one row with initial 100 and final 260. A
                        // vehicle with a single row is written back with its own values.
                        listHodometroVeiculos[contator - 1].HodometroAtual = ultimoHodometroRecebido;
                        listHodometroVeiculos[contator - 1].HodometroFinal = ultimoHodometroFinalRecebido;
                        VeiculoAnterior = listHodometroVeiculos[contator].CodigoVeiculo;
                        ultimoHodometroRecebido = listHodometroVeiculos[contator].HodometroAtual;
                        ultimoHodometroFinalRecebido = listHodometroVeiculos[contator].HodometroFinal;
                        contator++;
                    }
                    else
                    {
                        ultimoHodometroRecebido = listHodometroVeiculos[contator].HodometroAtual;
                        ultimoHodometroFinalRecebido = listHodometroVeiculos[contator].HodometroFinal;
                        // RemoveAt shifts the next row into this index, so the loop checks it on
                        // the next pass without incrementing.
                        listHodometroVeiculos.RemoveAt(contator);
                    }
                }
            }

            // The last vehicle's run never meets a vehicle change, so its remembered readings are
            // applied here. The guard skips this step when the query returned nothing.
            if (listHodometroVeiculos.Count > 0)
            {
                listHodometroVeiculos[listHodometroVeiculos.Count - 1].HodometroAtual = ultimoHodometroRecebido;
                listHodometroVeiculos[listHodometroVeiculos.Count - 1].HodometroFinal = ultimoHodometroFinalRecebido;
            }

            #endregion

            // The first row added is the header row, and each collapsed vehicle row follows it.
            Grid.Grid listaGrid = new Grid.Grid()
            {
                gridName = "Consumo por Tipo de Veiculo",
                CssClass = "tablePersonalBorda"
            };
            listaGrid.addAttributes("width", "100%");
            
            GridRow headerOfHeader = new GridRow();
            headerOfHeader.CssClass = "trDestaque";
            headerOfHeader.AddCell(new GridTd() { InnerHtml = "Veiculo", Align = "Left", CssClass = "tdTitulo1" });
            headerOfHeader.AddCell(new GridTd() { InnerHtml = "Hodometro Inicial", Align = "Center" });
            headerOfHeader.AddCell(new GridTd() { InnerHtml = "Hodometro Final", Align = "Center" });
            headerOfHeader.AddCell(new GridTd() { InnerHtml = "KM Percorrido", Align = "Right" });
            headerOfHeader.AddCell(new GridTd() { InnerHtml = "KM Acumulado", Align = "Right" });
            listaGrid.addRow(headerOfHeader);

            string css = "";

            foreach (var hisoHodometro in listHodometroVeiculos)
            {
                float hodometroInicial = !hisoHodometro.HodometroInicial.HasValue ? 0 : hisoHodometro.HodometroInicial.Value;
                // The two tracker variables are reused here as scratch values for the row being
                // built; their collapsing role has ended.
                ultimoHodometroFinalRecebido = !hisoHodometro.HodometroFinal.HasValue ? hodometroInicial : hisoHodometro.HodometroFinal;
                float hodometroTrajeto = ultimoHodometroFinalRecebido.Value - hodometroInicial;
                ultimoHodometroRecebido = !hisoHodometro.HodometroAtual.HasValue ? ultimoHodometroFinalRecebido : hisoHodometro.HodometroAtual;

                GridRow dado = new GridRow();
                dado.CssClass = css + " trPersonalBorda1";
                dado.AddCell(new GridTd() { InnerHtml = hisoHodometro.Identificador + " " + hisoHodometro.Descricao, Align = "Left" });
                dado.AddCell(new GridTd() { InnerHtml = hodometroInicial.ToString("#,##0.00") ?? "", Align = "Center" });
                dado.AddCell(new GridTd() { InnerHtml = ultimoHodometroFinalRecebido.Value.ToString("#,##0.00") ?? "", Align = "Center" });
                dado.AddCell(new GridTd() { InnerHtml = hodometroTrajeto.ToString("#,##0.00"), Align = "Right" });
                dado.AddCell(new GridTd() { InnerHtml = ultimoHodometroRecebido.Value.ToString("#,##0.00"), Align = "Right" });
                
                listaGrid.addRow(dado);
                // Toggles between empty and "trPersonalCinza", so the second, fourth and every
                // other even data row get the grey class.
                css = string.IsNullOrEmpty(css) ? "trPersonalCinza" : string.Empty;
            }

            IBaseViewModel EntidadeData = new Dashboard.Dominio.ViewModel.BaseViewModel(listaGrid);
            EntidadeData.dados.Add("Titulo", Titulo);
            EntidadeData.dados.Add("listHodometroVeiculos", listHodometroVeiculos);
            pages.Add(EntidadeData);
            EntidadeData.indexPagina = 0;
            EntidadeData.ultimaPagina = true;

            IBaseViewModel entidade;
            entidade = new Dashboard.Dominio.ViewModel.PagesBaseViewModel(pages);
            entidade.ultimaPagina = true;
            entidade.dados.Add("Titulo", Titulo);

            return entidade;
        }

        /// <summary>
        /// Stores the given width minus 25 (for example, 800 gives 775).
        /// </summary>
        public void setTotalWidth(int width)
        {
            totalWidth = width - 25;
        }

        /// <summary>
        /// The vehicle choices start as an empty list; LoadVeiculos produces the list for a given
        /// month.
        /// </summary>
        public IBaseViewModel GetParams()
        {
            IBaseViewModel entidade = new Dashboard.Dominio.ViewModel.BaseViewModel();
            entidade.dados.Add("veiculos", new List<SelectListItem>());
            return entidade;
        }

        /// <summary>
        /// Returns a dictionary whose "veiculos" entry lists every distinct vehicle with at least
        /// one record in the filter's month. Each item's text is "IDENTIFICADOR - DESCRICAO" and
        /// its value is the vehicle code, which GetData later parses from the "veiculos" filter.
        /// </summary>
        public object LoadVeiculos()
        {
            List<SelectListItem> veiculos = new List<SelectListItem>();
            Dictionary<string, object> entidade = new Dictionary<string, object>();

            #region FILTROS

            string[] dadosData = filtro.PegarValorCampo("data").Split('/');
            string dataInicial = dadosData[2] + "-" + dadosData[1] + "-01";
            DateTime dtInicial = Convert.ToDateTime(dataInicial);
            string dataFinal = dadosData[2] + "-" + dadosData[1] + "-" + DateTime.DaysInMonth(dtInicial.Year, dtInicial.Month);

            #endregion            
            // The inner JOIN keeps only records whose vehicle exists in veiculos, and DISTINCT
            // yields one entry per vehicle however many records it has.
            List<TabelaSelectGenerico> veiculosList = context.Database.SqlQuery<TabelaSelectGenerico>(@"SELECT DISTINCT v.CODIGO AS CODIGO, CONCAT(v.IDENTIFICADOR, ' - ', v.DESCRICAO) as DESCRICAO FROM veiculos_horimetro vh 
                                                                                            JOIN veiculos v ON v.CODIGO = vh.CODIGOVEICULO
                                                                                            WHERE vh.DATA >= @dataInicial AND vh.DATA <= @dataFinal",
                                                                                            new MySqlParameter("@dataInicial", dataInicial),
                                                                                            new MySqlParameter("@dataFinal", dataFinal + " 23:59:59")).ToList();

            foreach (var veiculo in veiculosList)
            {
                veiculos.Add(new SelectListItem() { Text = veiculo.descricao, Value = veiculo.codigo });
            }
            
            entidade.Add("veiculos", veiculos);
            return entidade;
        }

        /// <summary>
        /// Passes the full GetData result and the filter to the Excel component under the same file
        /// name as the PDF, and returns the URL path of the generated workbook.
        /// </summary>
        public string GenerateExcel()
        {
            var elements = (IBaseViewModel)GetData(true);
            Components.Excel excel = new Components.Excel(elements, "RelatorioHodometro", "", true, filtro);
            excel.GenerateExcel();
            return excel.GetUrlPath();
        }

        public JsonResult GetFilter()
        {
            throw new NotImplementedException();
        }

        public void setGraphID(string id)
        {
            throw new NotImplementedException();
        }

        public IViewModel GetDataDetalhamento()
        {
            throw new NotImplementedException();
        }
    }

}
