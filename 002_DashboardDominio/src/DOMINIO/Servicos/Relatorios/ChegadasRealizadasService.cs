/*
 * Builds the arrivals report from LinhasTerminaisOriginais rows. Each query goes through
 * getEspecificationsLinhasTerminaisOriginais, which starts from a vehicle condition and adds
 * company, date, terminal and line conditions according to the fields of the injected IFiltro.
 * GetData turns the matching rows into a six-column Grid with alternating row shading inside a
 * BaseViewModel; GenerateExcel and GeneratePDF both call it and return the URL path of the file
 * they produce. GetParams, LoadTerminais and LoadLinhas run the same specification with a
 * projection to build dropdown option lists, so those options follow the current filter values.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Specifications.Relatorios;
using Dashboard.Dominio.ViewModel;
using Dapper;
using Microsoft.SqlServer.Server;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class ChegadasRealizadasService : Services
    {
        private IRepository<LinhasTabelasOriginais> linhasTabelasOriginais;
        private IRepository<LinhasTerminaisOriginais> linhasTerminaisOriginais;
        /// <summary>
        /// Request filter read field by field each time the specification is built; both
        /// constructors require it.
        /// </summary>
        private IFiltro _filtro;
        public int? page { get; set; }

        public ChegadasRealizadasService(IRepository<LinhasTabelasOriginais> LinhasTabelasOriginais, IRepository<LinhasTerminaisOriginais> LinhasTerminaisOriginais, IFiltro filtro)
        {
            linhasTabelasOriginais = LinhasTabelasOriginais;
            linhasTerminaisOriginais = LinhasTerminaisOriginais;
            _filtro = filtro;
        }
        public ChegadasRealizadasService(IRepository<LinhasTerminaisOriginais> LinhasTerminaisOriginais, IFiltro filtro)
        {
            linhasTerminaisOriginais = LinhasTerminaisOriginais;
            _filtro = filtro;
        }
        /// <summary>
        /// Runs the filtered query once and materialises it with ToList, then adds one grid row per
        /// record under the six headers in the same order as the cells.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            var terminais = linhasTerminaisOriginais.Find(getEspecificationsLinhasTerminaisOriginais()).ToList();

            Grid.Grid grid = new Grid.Grid();
            grid.CssClass = "tablePersonalBorda";
            grid.addAttributes("width", "100%");
            grid.addHeader(new List<string>() { "Terminal", "Linha", "Veículo", "Chegada Prevista", "Chegada Realizada", "Saída Realizada" });
            // Holds the extra row class: empty for the first row, "trPersonalCinza" for the
            // second, and so on alternating, which gives the striped rows that the PDF CSS shades.
            string color = "";
            foreach (var item in terminais)
            {
                Components.Grid.Interfaces.IRow tr = new Components.Grid.GridRow();
                // The leading space keeps the two class names apart; the first row therefore ends
                // up with " trPersonalBorda1".
                tr.CssClass = color + " trPersonalBorda1";
                tr.AddCell(new GridTd() { Align = "center", InnerHtml = item.descricao_terminal });
                tr.AddCell(new GridTd() { Align = "center", InnerHtml = item.identificador_linha + " - " + item.descricao_linha });
                // Reads Veiculos directly; every query here starts from
                // EspecificacaoLinhasTerminaisOriginais.ContemVeiculo().
                tr.AddCell(new GridTd() { Align = "center", InnerHtml = item.Veiculos.identificador });
                // Missing times are shown as "-"; any other time is shown with its default
                // ToString text.
                tr.AddCell(new GridTd() { Align = "center", InnerHtml = item.hora_prevista_chegada == null ? "-" : item.hora_prevista_chegada.ToString() });
                tr.AddCell(new GridTd() { Align = "center", InnerHtml = item.hora_realizada_chegada == null ? "-" : item.hora_realizada_chegada.ToString() });
                tr.AddCell(new GridTd() { Align = "center", InnerHtml = item.hora_realizada_saida == null ? "-" : item.hora_realizada_saida.ToString() });
                grid.addRow(tr);
                color = string.IsNullOrEmpty(color) ? "trPersonalCinza" : string.Empty; ;
            }

            // Export code reads the grid from this view model; the "Titulo" entry carries the
            // report title.
            IBaseViewModel baseViewModel = new BaseViewModel(grid);
            baseViewModel.dados.Add("Titulo", "Chegadas Realizadas");
            return baseViewModel;


        }

        public IViewModel GetParams()
        {
            IBaseViewModel baseViewModel = new BaseViewModel();
            List<SelectListItem> terminais = seachTermianls();
            if (terminais.Count > 0)
                terminais.Insert(0, new SelectListItem() { Text = "TODOS", Value = "0" });
            else
                terminais.Insert(0, new SelectListItem() { Text = "Sem terminais cadastrados", Value = "nenhum" });
            baseViewModel.dados.Add("terminais", terminais);
            baseViewModel.dados.Add("linhas", seachLinhas());

            return baseViewModel;
        }

        private List<SelectListItem> seachTermianls()
        {
            // Kept as an expression so the repository can use the projection in the query; each
            // resulting option shows the terminal's description and carries its identificador.
            Expression<Func<LinhasTerminaisOriginais, SelectListItem>> terminais = x => new SelectListItem()
            {
                Text = x.descricao_terminal,
                Value = x.identificador_terminal
            };
            return linhasTerminaisOriginais.Find(getEspecificationsLinhasTerminaisOriginais(), terminais).ToList();
        }
        private List<SelectListItem> seachLinhas()
        {
            // Option text joins terminal, line code and line description, for example "Terminal A
            // => 101 - Centro", while the value is only the line code.
            Expression<Func<LinhasTerminaisOriginais, SelectListItem>> linhas = x => new SelectListItem()
            {
                Text = x.descricao_terminal + " => " + x.identificador_linha + " - " + x.descricao_linha,
                Value = x.identificador_linha
            };
            return linhasTerminaisOriginais.Find(getEspecificationsLinhasTerminaisOriginais(), linhas).ToList();
        }
        public JsonResult GetFilter()
        {
            throw new NotImplementedException();
        }

        public string GenerateExcel()
        {
            // Uses the same grid as the screen and hands it to the Excel component together with
            // the filter.
            IBaseViewModel baseViewModel = (IBaseViewModel)GetData(true);
            //Excel
            Excel excel = new Components.Excel(baseViewModel, "ChegadasRealizadas", "", true, _filtro, null, true);
            excel.GenerateExcel();
            return excel.GetUrlPath();
        }

        public void setTotalWidth(int width)
        {
            throw new NotImplementedException();
        }

        public string GeneratePDF()
        {
            string urlpath = string.Empty;
            // The PDF holds a single HTML block, the grid, rendered in landscape with the title as
            // header.
            IBaseViewModel baseViewModel = (IBaseViewModel)GetData(true);

            //Componente de PDF
            List<IHtmlString> htmlStrings = new List<IHtmlString>();
            IHtmlString grid = baseViewModel.getGridHtml();
            htmlStrings.Add(grid);

            PDF pdf = new PDF(htmlStrings);
            pdf.setFileName("Chegadas Realizadas");
            pdf.setHeader("Chegadas Realizadas");
            pdf.setOrientation("landscape");

            // Defines the classes GetData puts on the table and rows, tablePersonalBorda and
            // trPersonalCinza, so the collapsed borders and grey stripes appear in the PDF;
            // trPersonalBorda1 has no rule here.
            string css = @"td {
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
                            border: 1px solid black;
                            background-color: #464949;
                            color: #ffffff;
                            font-size: 13px;
                            font-weight: bold;
                            text-align: center;
                        }

                        .tablePersonalBorda tr {
                            height:25px;
                        }";
            pdf.AddCss(css);
            pdf.GeneratePdf();

            return pdf.GetUrlPath();

        }

        public IViewModel GetDataDetalhamento()
        {
            throw new NotImplementedException();
        }

        public void setGraphID(string id)
        {
            throw new NotImplementedException();
        }

        public Dictionary<string, List<SelectListItem>> LoadTerminais()
        {
            List<SelectListItem> terminais = seachTermianls();
            if (terminais.Count.Equals(0))
                terminais.Add(new SelectListItem() { Text = "Sem terminais cadastrados", Value = "nenhum"  });

            Dictionary<string, List<SelectListItem>> data = new Dictionary<string, List<SelectListItem>>();
            data.Add("terminais", terminais);
            return data;
        }
        /// <summary>
        /// Line options are returned as found, with no placeholder even when empty.
        /// </summary>
        public Dictionary<string, List<SelectListItem>> LoadLinhas()
        {
            Dictionary<string, List<SelectListItem>> data = new Dictionary<string, List<SelectListItem>>();
            data.Add("linhas", seachLinhas());
            return data;
        }

        /// <summary>
        /// Especificador
        /// </summary>
        /// <returns></returns>
        private IEspecificacao<LinhasTerminaisOriginais> getEspecificationsLinhasTerminaisOriginais()
        {
            #region OPERACOES OBRIGATORIAS
            // Every query starts from this condition, and each filter section below can only
            // narrow it further through And.
            IEspecificacao<LinhasTerminaisOriginais> especificacao = EspecificacaoLinhasTerminaisOriginais.ContemVeiculo();


            #endregion

            #region empresa
            // Only the "lista" filter type is handled. The value must be a JSON array of ints such
            // as "[1,3]"; malformed JSON makes JsonConvert throw, and an empty array adds no
            // condition, leaving every company in.
            if (_filtro.CampoContemValor("empresas"))
            {
                string filtro = _filtro.PegarTipoFiltro("empresas");
                string valor = _filtro.PegarValorCampo("empresas");


                //verifica se lista empresas foi selecionado
                if (filtro.Equals("lista"))
                {
                    List<int> empresas = JsonConvert.DeserializeObject<List<int>>(valor);
                    if (empresas.Count > 0)
                        especificacao = especificacao.And(EspecificacaoLinhasTerminaisOriginais.ListaEmpresas(empresas));
                }
            }
            #endregion
            #region data
            if (_filtro.CampoContemValor("data"))
            {
                string filtro = _filtro.PegarTipoFiltro("data");
                // The value is parsed before the type is checked, so even the "hoje" type needs a
                // parseable date, and an unparseable one throws FormatException. "hoje" then
                // ignores the value, "entre" also parses the second value, and any other type adds
                // nothing.
                DateTime data = Convert.ToDateTime(_filtro.PegarValorCampo("data"));
                if (filtro.Equals("hoje"))
                    especificacao = especificacao.And(EspecificacaoLinhasTerminaisOriginais.PrevistaChegadaHoje());
                else if (filtro.Equals("igual"))
                    especificacao = especificacao.And(EspecificacaoLinhasTerminaisOriginais.PrevistaChegadaIgual(data));
                else if (filtro.Equals("entre"))
                    especificacao = especificacao.And(EspecificacaoLinhasTerminaisOriginais.PrevistaChegadaEntre(data, Convert.ToDateTime(_filtro.PegarValor2Campo("data"))));
            }
            #endregion
            #region terminal
            if (_filtro.CampoContemValor("terminal"))
            {
                string filtro = _filtro.PegarTipoFiltro("terminal");
                string valor = _filtro.PegarValorCampo("terminal");
                // Only the "igual" type narrows by terminal; other types leave the query
                // unchanged.
                if (filtro.Equals("igual"))
                    especificacao = especificacao.And(EspecificacaoLinhasTerminaisOriginais.TerminalIgual(valor));

            }
            #endregion
            #region linhas
            if (_filtro.CampoContemValor("linhas"))
            {
                string filtro = _filtro.PegarTipoFiltro("linhas");
                string valor = _filtro.PegarValorCampo("linhas");
                if (filtro.Equals("lista"))
                    especificacao = especificacao.And(EspecificacaoLinhasTerminaisOriginais.ListaLinhas(valor.Split(',').ToList()));
            }
            #endregion
            return especificacao;

        }

    }
    /// <summary>
    /// Property holder with public setters; Meta is nullable, unlike Consumo and Distancia.
    /// </summary>
    internal class consumoDistancia
    {
        public string TipoVeiculo { get; set; }
        public string CodigoLinha { get; set; }
        public int CodigoVeiculo { get; set; }
        public string Identificador { get; set; }
        public string IdentificadorVeiculo { get; set; }
        public float? Meta { get; set; }
        public float Consumo { get; set; }
        public float Distancia { get; set; }
        public string CodigoMotorista { get; set; }
        public string Motorista { get; set; }
        public string Pico { get; set; }
    }
}
