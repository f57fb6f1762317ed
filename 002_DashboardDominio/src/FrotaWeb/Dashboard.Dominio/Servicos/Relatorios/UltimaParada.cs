/*
 * Builds the "last stop" report for vehicles. GetData loads VeiculosUltimaParada records from the
 * repository, narrowed by getEspecifications when the shared IFiltro holds values. It then groups
 * the records by client reference into one HTML grid per reference, each wrapped as a titled page.
 * GenerateExcel and GeneratePDF both call GetData, pass its pages to the Excel and PDF components,
 * and return the path those components report. GetFilter describes the filter fields offered to
 * the user, and their keys ("empresas", "referencia", "veiculo", "horasParado") are the same ones
 * getEspecifications reads back.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Specifications.Relatorios;
using Dashboard.Dominio.ViewModel;
using Grid;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Dashboard.Dominio.Components.Grid;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class UltimaParada : Services
    {
        /// <summary>
        /// Source of the stop records; only the two-argument constructor sets it, and GetData
        /// queries it.
        /// </summary>
        private IRepository<VeiculosUltimaParada> repositorio;
        /// <summary>
        /// Filter values shared by GetData, getEspecifications and GetFilter.
        /// </summary>
        private IFiltro _filtro;

        public UltimaParada()
        {
        }

        public UltimaParada(IRepository<VeiculosUltimaParada> repo, IFiltro filtro)
        {
            repositorio = repo;
            _filtro = filtro;
        }

        public UltimaParada(IFiltro filtro)
        {
            _filtro = filtro;
        }

        public IViewModel GetData(bool export = false)
        {
            List<VeiculosUltimaParada> veiculos;
            // Read once so every row's stopped time is measured against the same instant.
            var dataNow = DateTime.Now;

            // Even with no filter values, the reference-not-null rule still applies, which is why
            // the later .Value on the reference code is read for every record.
            if (_filtro.ContemValores())
            {
                veiculos = repositorio.Find(getEspecifications()).ToList();
            }
            else
            {
                veiculos = repositorio.Find(EspecificacaoVeiculoUltimaParada.RefNotNull()).ToList();
            }

            // One page is produced per distinct reference code, in the order the codes first
            // appear in the query result.
            var referencias = veiculos.Select(x => x.codigoclientereferencia.Value).Distinct();
            List<IBaseViewModel> paginas = new List<IBaseViewModel>();
            foreach (var codigoRef in referencias)
            {
                // Taken from the first record in the group that has a loaded Referencias; if none
                // has one, it stays empty, so the grid name is empty and the title is just
                // "Referência: ".
                string referencia = string.Empty;
                var builderGrid = new Grid.Grid();
                builderGrid.CssClass = "tablePersonalBorda";
                builderGrid.addAttributes("width", "100%");

                
                var headerGrid = new GridRow();
                headerGrid.AddCell(new GridTd() { InnerHtml = ("Identificador"), Align = "center" });
                headerGrid.AddCell(new GridTd() { InnerHtml = ("Descrição"), Align = "center" });
                headerGrid.AddCell(new GridTd() { InnerHtml = ("Placa"), Align = "center" });
                headerGrid.AddCell(new GridTd() { InnerHtml = ("Data Parada"), Align = "center" });
                headerGrid.AddCell(new GridTd() { InnerHtml = ("Tempo Parado"), Align = "center" });
                builderGrid.addHeader(headerGrid);

                // Alternating row shading: empty for the first row and toggled after each row, so
                // rows 1 and 3 get " trPersonalBorda1" and row 2 gets "trPersonalCinza
                // trPersonalBorda1".
                var cor = string.Empty;
                foreach (var item in veiculos.Where(x => x.codigoclientereferencia.Equals(codigoRef)).ToList())
                {
                    if (string.IsNullOrEmpty(referencia) && item.Referencias != null)
                        referencia = item.Referencias.descricao;

                    // Example: a stop at 08:00 with dataNow at 10:30:15 two days later gives a
                    // TimeSpan of 2.02:30:15, shown as "2 dias 2 horas 30 minutos 15 segundos".
                    TimeSpan tempoParado = dataNow - item.datahora;

                    var rowGrid = new Dashboard.Dominio.Components.Grid.GridRow();
                    rowGrid.CssClass = cor + " trPersonalBorda1";
                    rowGrid.AddCell(new GridTd() { InnerHtml = item.Veiculos.identificador });
                    rowGrid.AddCell(new GridTd() { InnerHtml = item.Veiculos.descricao });
                    rowGrid.AddCell(new GridTd() { InnerHtml = item.Veiculos.placa });
                    rowGrid.AddCell(new GridTd() { InnerHtml = item.datahora.ToString() });
                    rowGrid.AddCell(new GridTd() { InnerHtml = tempoParado.Days.ToString() + " dias " + tempoParado.Hours.ToString() + " horas " + tempoParado.Minutes.ToString() + " minutos " + tempoParado.Seconds.ToString() + " segundos" });
                    

                    builderGrid.addRow(rowGrid);

                    cor = string.IsNullOrEmpty(cor) ? "trPersonalCinza" : string.Empty;
                }

                // The grid is named after the reference description found above, and the same text
                // is used in the page title.
                builderGrid.gridName = referencia;
                IBaseViewModel view = new BaseViewModel(builderGrid);
                view.Title = ("Referência: " + referencia);
                paginas.Add(view);
            }

            return new PagesBaseViewModel(paginas);
        }

        public string GenerateExcel()
        {
            // The whole paged result from GetData is handed to the Excel component, which writes
            // the file and reports the URL path that is returned.
            var excel = new Components.Excel((IBaseViewModel)GetData(export: true), "VeiculosUltimaParada");
            excel.GenerateExcel();
            return excel.GetUrlPath();
        }

        public string GeneratePDF()
        {
            var arquivo = string.Empty;

            var viewModel = (IBaseViewModel)GetData(export: true);
            var paginas = new List<IHtmlString>();

            // Each page of the report becomes one PDF section, with its title as an h1 followed by
            // the grid HTML.
            foreach (IBaseViewModel item in viewModel.getPages())
            {
                IHtmlString paginaPdf = new HtmlString("<h1>" + item.Title + "</h1>" + item.getGridHtml());
                paginas.Add(paginaPdf);
            }
            var pdf = new Components.PDF(paginas);
            pdf.setFileName("Acumulado de Passageiros");
            pdf.setHeader("Acumulado de Passageiros");
            // The CSS uses the same class names that GetData assigns (tablePersonalBorda,
            // trPersonalCinza), so the table font and the alternating row shading carry over into
            // the PDF.
            pdf.AddCss(@"td {
                            padding-right: 5px;
                            padding-left: 5px;
                        }

                        .trPersonalCinza {
                            background-color: #D8D8D8;
                        }

                        .tablePersonalBorda {
                            border-collapse: collapse;
                            width:100%;
                            font-family:arial;
                            font-size:11px;
                        }

                        .tdData {
                            width: 79px;
                        }

                        .tablePersonalBorda tr {
                            height:20px;
                        }");


            // Orientation and CSS are set before GeneratePdf, and the path is read only after
            // generation.
            pdf.setOrientation("landscape");
            pdf.GeneratePdf();
            arquivo = pdf.GetUrlPath();
            return arquivo;
        }

        public JsonResult GetFilter()
        {
            FiltroJson filtro = new FiltroJson();
            // Stays empty unless at least one valid company code is found; in that case the option
            // queries below have no company restriction.
            string inEmpresas = string.Empty;
            if (_filtro.CampoContemValor("empresas"))
            {
                List<string> empresas = JsonConvert.DeserializeObject<List<string>>(_filtro.PegarValorCampo("empresas"));
                int codigoEmpresa;
                // NumberStyles.None with the invariant culture accepts only plain digit strings,
                // so "-1", " 5" or "12a" are dropped before the codes are joined into the SQL
                // text; ["3","x","7"] gives " and CODIGOEMPRESA in (3,7)".
                List<string> codigosEmpresas = empresas.Where(e => int.TryParse(e, NumberStyles.None, CultureInfo.InvariantCulture, out codigoEmpresa)).ToList();

                if (codigosEmpresas.Count > 0)
                {
                    inEmpresas = " and CODIGOEMPRESA in (" + string.Join(",", codigosEmpresas) + ")";
                }
            }

            // Each field's CAMPO and OPERADORES match the key and type checked in
            // getEspecifications, here "horasParado" with "maior".
            filtro.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "horasParado",
                NOMEAMIGAVEL = "Horas parado",
                TIPO = "numero",
                OPERADORES = "maior"
            });

            // "WHERE 1" lets the optional company clause be appended directly, since that clause
            // begins with "and".
            filtro.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "referencia",
                NOMEAMIGAVEL = "Cliente/Referência",
                TIPO = "numero",
                FILTRAR = "SELECT DISTINCT CODIGO, DESCRICAO FROM referencias WHERE 1" + inEmpresas,
                OPERADORES = "selecionar"
            });

            filtro.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "veiculo",
                NOMEAMIGAVEL = "Veículo",
                TIPO = "numero",
                FILTRAR = "SELECT DISTINCT CODIGO, CONCAT(IDENTIFICADOR, ' - ', DESCRICAO) FROM veiculos WHERE APAGADO = 'F'" + inEmpresas,
                OPERADORES = "selecionar"
            });




            return filtro.GetJson();
        }

        /// <summary>
        /// Starts from the reference-not-null rule and ANDs one extra condition for each filled
        /// field; a field whose filter type is not the expected one adds nothing.
        /// </summary>
        private IEspecificacao<VeiculosUltimaParada> getEspecifications()
        {
            IEspecificacao<VeiculosUltimaParada> spec = EspecificacaoVeiculoUltimaParada.RefNotNull();

            if (_filtro.CampoContemValor("empresas"))
            {
                var tipo = _filtro.PegarTipoFiltro("empresas");
                var valor = _filtro.PegarValorCampo("empresas");
                if (tipo.Equals("lista"))
                {
                    // Here the company value is deserialized directly as a JSON list of integers;
                    // an empty list adds no condition.
                    List<int> lista = JsonConvert.DeserializeObject<List<int>>(valor);
                    if (lista.Count > 0)
                    {
                        spec = spec.And(EspecificacaoVeiculoUltimaParada.ListaEmpresas(lista));
                    }
                }
            }

            if (_filtro.CampoContemValor("referencia"))
            {
                var tipo = _filtro.PegarTipoFiltro("referencia");
                var valor = _filtro.PegarValorCampo("referencia");

                if (tipo.Equals("selecionar"))
                {
                    // The selection arrives as comma-separated text, so "4,9" becomes the strings
                    // "4" and "9" passed to the specification.
                    var lista = valor.Split(',').ToList();
                    spec = spec.And(EspecificacaoVeiculoUltimaParada.ListaReferencias(lista));
                }
            }
            if (_filtro.CampoContemValor("veiculo"))
            {
                var tipo = _filtro.PegarTipoFiltro("veiculo");
                var valor = _filtro.PegarValorCampo("veiculo");

                if (tipo.Equals("selecionar"))
                {
                    var lista = valor.Split(',').ToList();
                    spec = spec.And(EspecificacaoVeiculoUltimaParada.ListaVeiculos(lista));
                }
            }
            if (_filtro.CampoContemValor("horasParado"))
            {
                var tipo = _filtro.PegarTipoFiltro("horasParado");
                var valor = _filtro.PegarValorCampo("horasParado");

                if (tipo.Equals("maior"))
                {
                    // Convert.ToInt32 throws a FormatException if the value is not numeric text.
                    spec = spec.And(EspecificacaoVeiculoUltimaParada.HorasMaior(Convert.ToInt32(valor)));
                }
            }
            return spec;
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
