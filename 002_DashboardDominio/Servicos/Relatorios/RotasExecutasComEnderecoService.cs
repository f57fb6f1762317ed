/*
 * Builds an executed-route report: it reads a date and sector codes from the filter, queries the
 * Firebird context for completed route points, and lays them out in a grid grouped by sector and
 * route. Each point's coordinates are turned into a street address along the way. GetData builds
 * its SQL from WhereDataExecucao and SomenteCodigos. GenerateExcel passes the same data to the
 * Excel component and returns the file's URL, and GetParams supplies the sector choices for the
 * filter screen.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using Grid;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web.Mvc;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class RotasExecutasComEnderecoService : Interfaces.Services
    {
        private Filtro filtro;
        private string firebird;
        private string mysql;
        private DbContext contextFirebird;
        private DbContext contextMysql;

        /// <summary>
        /// Both database contexts are built here from the given connection values, and every query
        /// later reads its criteria from filtro.
        /// </summary>
        public RotasExecutasComEnderecoService(Filtro filtro, string firebird, string mysql)
        {
            var configContext = new ContextConfigService();
            this.filtro = filtro;
            this.firebird = firebird;
            this.mysql = mysql;
            contextFirebird = configContext.ConfigFirebird(firebird);
            contextMysql = configContext.ConfigMySql(mysql);
        }

        public string
 GenerateExcel()
        {
            // GetData is called with export set to true, and its result is cast to the
            // single-view-model interface that the Excel component takes.
            var excel = new Components.Excel((Interfaces.IBaseViewModel)GetData(true), "RotasExecutadasComEndereco", "", true, filtro, null, false);
            excel.GenerateExcel();
            return excel.GetUrlPath();
        }

        public string GeneratePDF()
        {
            throw new NotImplementedException();
        }

        public Interfaces.IViewModel GetData(bool export = false)
        {
            List<Interfaces.IBaseViewModel> pages = new List<Interfaces.IBaseViewModel>();
            var title = "Relatorio de Rota Executada";

            PagesBaseViewModel returnValues = new PagesBaseViewModel(pages);
            returnValues.ultimaPagina = true;
            returnValues.dados.Add("Titulo", title);

            string where = WhereDataExecucao();

            // Only digits and commas are kept and edge commas trimmed, so a value like "[1, 2]"
            // becomes "1,2". An empty selection becomes IN (NULL), which matches no row and leaves
            // the grid with no rows.
            var codigosSetores = SomenteCodigos(filtro.PegarValorCampo("setores")).Trim(',');
            where = where + " AND SC.CODIGOSETOR IN (" + (string.IsNullOrEmpty(codigosSetores) ? "NULL" : codigosSetores) + ")";
            // The ORDER BY groups rows by sector and then route, in completion order, which the
            // header logic in the loop depends on. Points with no DATAHORA are left out.
            var sql = @"SELECT SC.CODIGOSETOR, S.DESCRICAO, S.APELIDO, SC.CODIGOROTA, SR.DESCRICAO DESCRICAOROTA, SCP.* FROM SETORES_CUMPRIMENTO SC
                            JOIN SETORES S ON S.CODIGO = SC.CODIGOSETOR
                            JOIN SETORES_CUMPRIMENTO_PACMAN SCP ON SCP.CODIGOCUMPRIMENTO = SC.CODIGO
                            JOIN SETORES_ROTAS SR ON SR.CODIGO = SC.CODIGOROTA
                            WHERE " + where + @"
                            AND SCP.DATAHORA IS NOT NULL
                            ORDER BY SC.CODIGOSETOR, SC.CODIGOROTA, SCP.ORDEM_CUMPRIDO";


            var setores = contextFirebird.Database.SqlQuery<RotasExecutadaComEnderecoDados>(sql).ToList();

            Grid.Grid grid = new Grid.Grid() { gridName = title, CssClass = "tablePersonalBorda" };
            grid.addAttributes("width", "100%");
            String cssClass = string.Empty;

            // These starting values make the first row open a header block, as long as no real
            // sector or route code is -1000.
            int codigoSetor = -1000, codigoRota = - 1000;
            foreach (var item in setores)
            {                
                GridRow row;
                // A header block is written whenever the sector/route pair changes: a label row, a
                // sector/route line and the column headings. Because rows arrive sorted, each pair
                // appears as one contiguous block.
                if(item.CodigoSetor != codigoSetor || item.CodigoRota != codigoRota)  
                {
                    row = new GridRow();
                    row.CssClass = "trDestaque trPersonalBorda1";
                    row.AddCell(new GridTd() { InnerHtml = "Setor / Rota", Align = "Left", ColSpan = 4 });
                    grid.addRow(row);

                    row = new GridRow();
                    row.CssClass = "trPersonalBorda1";
                    row.AddCell(new GridTd() { InnerHtml = item.CodigoSetor + " - " + item.Apelido + " / " + item.CodigoRota + " - " + item.DescricaoRota, Align = "Left", ColSpan = 4 });
                    grid.addRow(row);

                    row = new GridRow();
                    row.CssClass = "trDestaque trPersonalBorda1";
                    row.AddCell(new GridTd() { InnerHtml = "Sequência", Align = "Center" });
                    row.AddCell(new GridTd() { InnerHtml = "Endereço", Align = "Center" });
                    row.AddCell(new GridTd() { InnerHtml = "Data", Align = "Center" });
                    row.AddCell(new GridTd() { InnerHtml = "Hora", Align = "Center" });
                    grid.addRow(row);

                    codigoSetor = item.CodigoSetor;
                    codigoRota = item.CodigoRota;
                }

                // Coordinates are stored as integers scaled by one million; for example -23550520
                // becomes -23.550520.
                decimal latitude = ((decimal)item.Latitude / 1000000);
                decimal longitude = ((decimal)item.Longitude / 1000000);

                // One geocoding lookup is made per point, so the report's run time grows with the
                // number of rows.
                var endereco = GeocodeService.Instance.GetAddress(latitude, longitude);

                row = new GridRow();
                row.CssClass = cssClass + " trPersonalBorda1";
                
                row.AddCell(new GridTd() { InnerHtml = item.Ordem_Cumprido.ToString(), Align = "Center" });
                // The null-conditional access means that when no address comes back, the cell
                // shows only the comma.
                row.AddCell(new GridTd() { InnerHtml = endereco?.Rua + "," + endereco?.Numero, Align = "Left" });
                row.AddCell(new GridTd() { InnerHtml = item.DataHora.Date.ToString("dd/MM/yyyy"), Align = "Center" });                
                row.AddCell(new GridTd() { InnerHtml = item.DataHora.ToString("HH:mm:ss"), Align = "Center" });
                grid.addRow(row);
                // Toggles between the grey class and none, so consecutive point rows alternate
                // shading; header rows are not counted.
                cssClass = (string.IsNullOrEmpty(cssClass) ? "trPersonalCinza" : string.Empty);               
            }

            // The whole grid is one page, marked index 0 and last, and listSetores carries the raw
            // query rows alongside it.
            var model = new BaseViewModel(grid);
            model.dados.Add("Titulo", title);
            model.dados.Add("listSetores", setores);
            pages.Add(model);
            model.indexPagina = 0;
            model.ultimaPagina = true;

            // The caller gets a new wrapper over the same pages list, also marked as the last page
            // and carrying the title.
            return new PagesBaseViewModel(pages) { ultimaPagina = true, dados = { { "Titulo", title } } };
        }

        private string SomenteCodigos(string valor)
        {
            // Null input is treated as an empty string, so the result is empty rather than an
            // exception.
            return new string((valor ?? "").Where(c => char.IsDigit(c) || c == ',').ToArray());
        }

        private string WhereDataExecucao()
        {
            string where = "";
            try
            {
                // The filter date is expected as day/month/year. The parts are parsed, zero-padded
                // and reordered into the year-month-day text used in the SQL. A missing part or a
                // non-numeric value falls into the catch, which uses a fixed date instead.
                string[] data = filtro.PegarValorCampo("data").Split('/');
                where = "SC.DATA_CUMPRIMENTO = '" + int.Parse(data[2]).ToString("0000") + "-" + int.Parse(data[1]).ToString("00") + "-" + int.Parse(data[0]).ToString("00") + "'";
            }
            catch
            {
                where = "SC.DATA_CUMPRIMENTO = '2000-01-01'";
            }
            return where;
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
            throw new NotImplementedException();
        }

        public Interfaces.IBaseViewModel GetParams(string empresas)
        {
            Interfaces.IBaseViewModel returnViewModel = new BaseViewModel();
            
            string data = filtro.PegarValorCampo("empresas");
            string empresasWhere = "";
            var empresasArray = JsonConvert.DeserializeObject<List<string>>(data);
            // Joins the codes with ", ", so ["1","2"] becomes "1, 2".
            foreach (string codigo in empresasArray)
            {
                empresasWhere += (String.IsNullOrEmpty(empresasWhere) ? "" : ", ") + codigo;
            }

            var setores = new List<SelectListItem>();
            // Lists every sector, with display text in the form APELIDO - DESCRICAO, for the
            // filter's sector choices.
            List<Dashboard.Contexto.Models.TabelaSelectGenerico> selectSetores = contextFirebird.Database.SqlQuery<Dashboard.Contexto.Models.TabelaSelectGenerico>(
                     @"SELECT CODIGO, APELIDO || ' - ' || DESCRICAO DESCRICAO
                                                    FROM setores").ToList();

            foreach (var item in selectSetores)
            {
                setores.Add(new SelectListItem() { Text = item.descricao, Value = item.codigo });
            }

            returnViewModel.dados.Add("setores", setores);

            return returnViewModel;
        }
    }

    /// <summary>
    /// Row type filled by SqlQuery from result columns matched by name, such as the DESCRICAOROTA
    /// alias for DescricaoRota.
    /// </summary>
    public class RotasExecutadaComEnderecoDados
    {
        public int CodigoSetor { get; set; }
        public string Descricao { get; set; }
        public string Apelido { get; set; }
        public int Ordem_Cumprido { get; set; }
        public DateTime DataHora { get; set; }
        /// <summary>
        /// Latitude and longitude arrive as scaled integers and are divided by one million before
        /// geocoding.
        /// </summary>
        public Int64 Latitude { get; set; }
        public Int64 Longitude { get; set; }
        public int CodigoRota { get; set; }
        public string DescricaoRota { get; set; }
        #region Construtores
        public RotasExecutadaComEnderecoDados()
        {

        }
        #endregion
    }
}
