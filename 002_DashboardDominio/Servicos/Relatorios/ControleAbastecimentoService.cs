/*
 * Builds a fuel-control report from raw SQL over fueling sectors and their repository fields.
 * GetData turns the date, vehicle and operation filters from the injected IFiltro into a WHERE
 * clause and queries the rows ordered by sector and time. Each sector that holds a liters field
 * becomes one record carrying the previous odometer, the consumption average and the last driver
 * seen in that sector. The records are sorted by vehicle and date and drawn as one HTML grid with
 * a heading row per vehicle. GenerateExcel and GeneratePDF both rebuild the data through
 * GetData(true), and GetFilter describes the filters the screen can offer.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Components.Grid.Interfaces;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Specifications.Relatorios;
using Dashboard.Dominio.ViewModel;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    /// <summary>
    /// Implements Interfaces.Services for this report. GetDataDetalhamento and setGraphID are not
    /// supported here.
    /// </summary>
    public class ControleAbastecimentoService : Interfaces.Services
    {
        /// <summary>
        /// Filter source read by GetData, GetFilter and getEspecifications. Both constructors set
        /// it.
        /// </summary>
        private IFiltro _filtro;

        /// <summary>
        /// Runs every raw SQL query in GetData. Only the two-argument constructor sets it, so
        /// GetData needs that constructor whenever a date filter makes it query.
        /// </summary>
        private System.Data.Entity.DbContext context;
        public ControleAbastecimentoService(System.Data.Entity.DbContext context, IFiltro filtro)
        {
            _filtro = filtro;
            this.context = context;
        }

        /// <summary>
        /// Leaves context null. GetFilter works with this constructor, but GetData reaches context
        /// as soon as a date filter is present.
        /// </summary>
        public ControleAbastecimentoService(IFiltro filtro)
        {
            _filtro = filtro;
        }

        /// <summary>
        /// Keeps only the entries that parse as int after trimming and writes them back in int
        /// form, joined with commas. For example, ["0", " 12", "abc", null, "007"] gives "0,12,7",
        /// and an input with no numeric entries gives "". The result is pasted into SQL IN lists,
        /// so GetData puts a leading "0," before its lists to keep them from ever being empty.
        /// </summary>
        private static string ApenasCodigos(IEnumerable<string> valores)
        {
            List<string> codigos = new List<string>();
            foreach (string valor in valores)
            {
                int codigo;
                if (valor != null && int.TryParse(valor.Trim(), out codigo))
                    codigos.Add(codigo.ToString());
            }
            return string.Join(",", codigos);
        }

        /// <summary>
        /// Returns a PagesBaseViewModel. It holds one grid page when a date filter exists and no
        /// pages otherwise. Its dados always has the "Titulo" entry.
        /// </summary>
        public IViewModel GetData(bool export = false)
        {
            IBaseViewModel pag;

            List<IBaseViewModel> Paginas = new List<IBaseViewModel>();
            // Only the date filter sets this flag, so the query and the grid are produced only
            // when a date is given.
            bool filtrar = false;

            // Holds the SQL WHERE clause being built. The date branch replaces the starting text
            // entirely, and the vehicle and operation clauses are then appended with AND.
            string PeriodoFiltro = "vh.DATA > '2999-01-01'";
            // =================== PERIODO DA CONSULTA ===================
            if (_filtro.CampoContemValor("data"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("data");
                string valorFiltro = _filtro.PegarValorCampo("data");
                // If a date fails to parse, DateTime.TryParse overwrites these with
                // DateTime.MinValue, so the range falls back to that date rather than to today.
                DateTime d1 = DateTime.Now;
                DateTime d2 = DateTime.Now;
                // "igual" covers one whole day: a value parsed to day D gives DATAHORA_INICIO from
                // D 00:00:00 to D 23:59:59. Any other type is read as a range and uses the second
                // value as the end day.
                if (tipoFiltro.Equals("igual"))
                {
                    DateTime.TryParse(valorFiltro, out d1);

                    PeriodoFiltro = "sr.DATAHORA_INICIO >= '" + d1.Date.ToString("yyyy-MM-dd 00:00:00") + "' AND " +
                                   "sr.DATAHORA_INICIO <= '" + d1.Date.ToString("yyyy-MM-dd 23:59:59") + "'";
                }
                else
                {
                    string valorFiltro2 = _filtro.PegarValor2Campo("data");
                    DateTime.TryParse(valorFiltro, out d1);
                    DateTime.TryParse(valorFiltro2, out d2);

                    // The literal times in the format pin the range to whole days, even though d1
                    // and d2 are not truncated with .Date here.
                    PeriodoFiltro = "sr.DATAHORA_INICIO >= '" + d1.ToString("yyyy-MM-dd 00:00:00") + "' AND " +
                                   "sr.DATAHORA_INICIO <= '" + d2.ToString("yyyy-MM-dd 23:59:59") + "'";
                }

                filtrar = true;
            }

            // >>>>>>>>>>>>>>>>>>> VEICULOS <<<<<<<<<<<<<<<<<<<<<
            if (_filtro.CampoContemValor("veiculo"))
            {
                // The "0," prefix keeps the IN list valid when no selected item is numeric, and
                // ApenasCodigos drops the non-numeric items. For example, "5,x,9" gives v.CODIGO
                // IN (0,5,9).
                string veiculos = ApenasCodigos(("0," + _filtro.PegarValorCampo("veiculo")).Split(','));

                if (!PeriodoFiltro.Trim().Equals(""))
                {
                    PeriodoFiltro += " AND ";
                }

                PeriodoFiltro += @"v.CODIGO IN (" + veiculos + ")";
            }

            // >>>>>>>>> FILTRO OPERACOES - OPERAÇÕES PREDEFINIDAS <<<<<<<<<<<<<<<<<<<
            if (_filtro.CampoContemValor("operacoes"))
            {
                // Applies the same cleaning and "0," prefix to the selected operation codes, which
                // are matched against sr.CODIGOOPERACAO.
                string operacoes = ApenasCodigos(("0," + _filtro.PegarValorCampo("operacoes")).Split(','));

                if (!PeriodoFiltro.Trim().Equals(""))
                {
                    PeriodoFiltro += " AND ";
                }

                PeriodoFiltro += @"sr.CODIGOOPERACAO IN (" + operacoes + ")";
            }


            if (filtrar)
            {
                // Keeps only rows that have a timestamp and a vehicle and that are either a liters
                // field or a driver field. These are the only two kinds the loop below handles.
                PeriodoFiltro += " AND tr.DATAHORA IS NOT NULL AND v.CODIGO IS NOT NULL AND (tr.DESCRICAO_CAMPO LIKE '%LITROS%' OR tr.TIPO_FLAG_CAMPO = 'MOT' OR tr.DESCRICAO_CAMPO LIKE '%MOTORISTA%')";

                List<ControleAbastecimento> listControleAbastecimento = new List<ControleAbastecimento>();

                // ORDER BY sr.CODIGO, tr.DATAHORA keeps each sector's rows together and in time
                // order. The loop depends on this order so that a driver row that comes before a
                // liters row in the same sector names the driver on that record.
                List<ControleAbastecimentoDetalhado> listControleAbastecimentoDetalhado = context.Database.SqlQuery<ControleAbastecimentoDetalhado>(@"SELECT sr.CODIGO, tr.CODIGO CODIGOTR, sr.CODIGOVEICULO, v.CODIGOEMPRESA, v.IDENTIFICADOR, v.PLACA, tr.DATAHORA, tr.HODOMETRO, tr.DESCRICAO_CAMPO, tr.VALOR FROM setores_realizados sr 
                                                                                                                        LEFT JOIN veiculos v ON v.CODIGO = sr.CODIGOVEICULO
                                                                                                                        LEFT JOIN tabelas_repositorio tr ON tr.CHAVE_ESTRANGEIRA = sr.CHAVE_ESTRANGEIRA
                                                                                                                        WHERE " + PeriodoFiltro + @"
                                                                                                                        ORDER BY sr.CODIGO, tr.DATAHORA").ToList();

                int codigoSetor = 0;
                decimal hodometroProcessado = 0;
                // Marks the vehicles whose starting odometer has already been looked up. Only the
                // key's presence is checked later; the value itself travels in
                // hodometroProcessado.
                Dictionary<int, decimal> hodometroInicialVeiculo = new Dictionary<int, decimal>();
                // Holds the last driver name found. It is attached to each liters record built
                // after it within the same sector.
                string motoristas = "";

                // Processes one sector per pass: it takes the CODIGO of the first remaining row,
                // handles every row with that CODIGO, then removes them. Each pass removes at
                // least the first row, so the loop ends.
                while (listControleAbastecimentoDetalhado.Count > 0)
                {
                    codigoSetor = listControleAbastecimentoDetalhado[0].CODIGO;

                    List<ControleAbastecimentoDetalhado> listControleAbastecimentoProcessar = listControleAbastecimentoDetalhado.Where(x => x.CODIGO == codigoSetor).ToList();

                    // A sector with no field containing LITROS (the check ignores case) produces
                    // no record, so sectors with drivers only are skipped.
                    bool abastecimento = false;
                    for (int i = 0; i < listControleAbastecimentoProcessar.Count; i++)
                    {
                        if (listControleAbastecimentoProcessar[i].DESCRICAO_CAMPO.Trim().ToUpper().Contains("LITROS"))
                        {
                            abastecimento = true;
                            break;
                        }
                    }

                    if (abastecimento)
                    {
                        // Cleared for each fueling sector so that a driver name never carries over
                        // from an earlier sector.
                        motoristas = "";
                        for (int i = 0; i < listControleAbastecimentoProcessar.Count; i++)
                        {
                            // The first time a vehicle appears, the code looks for its latest
                            // earlier liters entry, meaning a smaller repository CODIGO. That
                            // entry's odometer is the baseline. If none exists, the current row's
                            // odometer is used, so the vehicle's first average comes out as zero
                            // distance over its liters.
                            if (!hodometroInicialVeiculo.ContainsKey(listControleAbastecimentoProcessar[i].CODIGOVEICULO))
                            {
                                hodometroProcessado = 0;
                                List<ControleAbastecimentoDetalhado> ultimoHodometro = context.Database.SqlQuery<ControleAbastecimentoDetalhado>(@"SELECT CODIGO, CODIGOVEICULO, '' IDENTIFICADOR, '' PLACA, DATAHORA, HODOMETRO, DESCRICAO_CAMPO, VALOR FROM tabelas_repositorio tr
                                                                                                                WHERE tr.CODIGO < " + listControleAbastecimentoProcessar[i].CODIGOTR + @" AND tr.CODIGOVEICULO = " + listControleAbastecimentoProcessar[i].CODIGOVEICULO + @" AND tr.DESCRICAO_CAMPO LIKE '%LITROS%'
                                                                                                                ORDER BY tr.CODIGO DESC
                                                                                                                LIMIT 1").ToList();

                                if (ultimoHodometro.Count > 0)
                                {
                                    hodometroProcessado = ultimoHodometro[0].HODOMETRO;
                                }
                                else
                                {
                                    hodometroProcessado = listControleAbastecimentoProcessar[i].HODOMETRO;
                                }

                                hodometroInicialVeiculo.Add(listControleAbastecimentoProcessar[i].CODIGOVEICULO, hodometroProcessado);
                            }

                            ControleAbastecimento controleAbastecimento = null;
                            // Lists the records already built for this vehicle in this report.
                            // There are none the first time the vehicle appears, so the baseline
                            // from the lookup above stays in force.
                            List<ControleAbastecimento> ControleAbastecimentosPercorridos = listControleAbastecimento.FindAll(x => x.CodigoVeiculo == listControleAbastecimentoProcessar[i].CODIGOVEICULO);
                            if (listControleAbastecimentoProcessar[i].DESCRICAO_CAMPO.Trim().ToUpper().Contains("LITROS"))
                            {
                                // Leaves hodometroProcessado at the odometer of the last record
                                // added for this vehicle. Sectors are processed in CODIGO order,
                                // so that is the previous fueling in the report.
                                foreach (var controleAbasteciomentoPercorridos in ControleAbastecimentosPercorridos)
                                {
                                    hodometroProcessado = controleAbasteciomentoPercorridos.Hodometro;
                                }

                                decimal litros = 0;

                                // Parsed with the current culture. A value that fails to parse
                                // counts as 0 liters.
                                decimal.TryParse(listControleAbastecimentoProcessar[i].VALOR, out litros);

                                controleAbastecimento = new ControleAbastecimento();
                                controleAbastecimento.CodigoVeiculo = listControleAbastecimentoProcessar[i].CODIGOVEICULO;
                                controleAbastecimento.IdentificadorVeiculo = listControleAbastecimentoProcessar[i].IDENTIFICADOR + " - " + listControleAbastecimentoProcessar[i].PLACA;
                                controleAbastecimento.Data = listControleAbastecimentoProcessar[i].DATAHORA;
                                controleAbastecimento.Hodometro = listControleAbastecimentoProcessar[i].HODOMETRO;
                                controleAbastecimento.HodometroAnterior = hodometroProcessado;
                                controleAbastecimento.Litros = litros;
                                // Average is distance divided by liters, with 0 liters treated as
                                // 1 to avoid division by zero. For example, previous odometer
                                // 10000, current 10450 and 50 liters give 9. The same distance
                                // with 0 liters gives 450.
                                controleAbastecimento.MediaConsumo = (controleAbastecimento.Hodometro - controleAbastecimento.HodometroAnterior) / (controleAbastecimento.Litros == 0 ? 1 : controleAbastecimento.Litros);
                                controleAbastecimento.Motoristas = motoristas;

                                listControleAbastecimento.Add(controleAbastecimento);
                            }
                            else // MOTORISTA
                            {
                                // VALOR is passed as the {0} query parameter, while the company
                                // code is concatenated into the text. If no driver matches, the
                                // name found earlier in the sector is kept.
                                List<MotoristaControleAbastecimento> motoristaQuery = context.Database.SqlQuery<MotoristaControleAbastecimento>("SELECT CODIGO, NOME FROM motoristas where CODIGO = {0} AND CODIGOEMPRESA = " + listControleAbastecimentoProcessar[i].CODIGOEMPRESA.ToString(), listControleAbastecimentoProcessar[i].VALOR.Trim()).ToList();

                                if (motoristaQuery.Count > 0)
                                {
                                    motoristas = motoristaQuery[0].NOME.Trim();
                                }
                            }
                        }
                    }

                    // Removes the sector just handled so that the next pass starts with the next
                    // sector's first row.
                    listControleAbastecimentoDetalhado.RemoveAll(x => x.CODIGO == codigoSetor);
                }

                // Sorting by vehicle, then by date, is what lets the grid loop below group the
                // rows under one heading per vehicle.
                listControleAbastecimento = listControleAbastecimento.OrderBy(x => x.CodigoVeiculo).ThenBy(x => x.Data).ToList();

                Grid.Grid grid = new Grid.Grid();
                GridRow row = new GridRow();
                GridRow row1 = new GridRow();
                string gridName = "";
                // The value -1 marks that no vehicle has been seen yet. The first record creates
                // the grid and its column header, and every change of vehicle adds a heading row
                // spanning all six columns.
                int CodigoVeiculoAux = -1;
                string cssClass = "";

                foreach (var controleAbastecimento in listControleAbastecimento)
                {
                    if (controleAbastecimento.CodigoVeiculo != CodigoVeiculoAux)
                    {
                        if (CodigoVeiculoAux == -1)
                        {
                            grid = new Grid.Grid();
                            grid.CssClass = "tablePersonalBorda";
                            grid.addAttributes("width", "100%");
                            gridName = "Controle de Abastecimento";
                            grid.gridName = gridName;

                            row = new GridRow();
                            row.AddCell(new GridTd { InnerHtml = "Data", Align = "Center" });
                            row.AddCell(new GridTd { InnerHtml = "Hodometro Anterior", Align = "Center" });
                            row.AddCell(new GridTd { InnerHtml = "Hodometro Atual", Align = "Center" });
                            row.AddCell(new GridTd { InnerHtml = "Abastecimento", Align = "Center" });
                            row.AddCell(new GridTd { InnerHtml = "Media Consumo", Align = "Center" });
                            row.AddCell(new GridTd { InnerHtml = "Motoristas", Align = "Left" });
                            grid.addHeader(row);
                        }

                        row1 = new GridRow();
                        row1.CssClass = cssClass + " trPersonalBorda1, trPersonalBlue";
                        row1.AddCell(new GridTd
                        {
                            InnerHtml = "Veiculo: " + controleAbastecimento.CodigoVeiculo + " " + controleAbastecimento.IdentificadorVeiculo,
                            ColSpan = 6,
                            Align = "Left"
                        });

                        grid.addRow(row1);

                        CodigoVeiculoAux = controleAbastecimento.CodigoVeiculo;
                        // Resets the shading so that each vehicle's first data row starts
                        // unshaded.
                        cssClass = "";
                    }

                    row1 = new GridRow();
                    row1.CssClass = cssClass + " trPersonalBorda1";

                    DateTime dataPercurso = DateTime.Now;
                    // Data is turned into text and parsed back. A failed parse leaves
                    // DateTime.MinValue, not the current time.
                    DateTime.TryParse(controleAbastecimento.Data.ToString(), out dataPercurso);
                    row1.AddCell(new GridTd { InnerHtml = dataPercurso.ToShortDateString() + " " + dataPercurso.ToShortTimeString(), Align = "center" });
                    // "#,#00.000" groups thousands and shows at least two integer digits and three
                    // decimals, using the current culture's separators. For example, 5 becomes
                    // "05.000", and 10450 becomes "10,450.000" under an English culture.
                    row1.AddCell(new GridTd { InnerHtml = controleAbastecimento.HodometroAnterior.ToString("#,#00.000"), Align = "center" });
                    row1.AddCell(new GridTd { InnerHtml = controleAbastecimento.Hodometro.ToString("#,#00.000"), Align = "center" });
                    row1.AddCell(new GridTd { InnerHtml = controleAbastecimento.Litros.ToString("#,#00.000"), Align = "center" });
                    row1.AddCell(new GridTd { InnerHtml = controleAbastecimento.MediaConsumo.ToString("#,#00.000"), Align = "center" });
                    row1.AddCell(new GridTd { InnerHtml = controleAbastecimento.Motoristas, Align = "center" });

                    grid.addRow(row1);

                    // Switches the shading on and off so that the data rows of a vehicle
                    // alternate.
                    cssClass = string.IsNullOrEmpty(cssClass) ? "trPersonalCinza" : string.Empty;
                }

                // When the filter matches no fueling, this page holds the empty grid created
                // above, and its title is "".
                pag = new BaseViewModel(grid);
                pag.Title = gridName;
                Paginas.Add(pag);
            }

            PagesBaseViewModel pages = new PagesBaseViewModel(Paginas);
            pages.dados.Add("Titulo", "Controle de Abastecimento");

            return pages;
        }

        public string GenerateExcel()
        {
            // Rebuilds the report through GetData(true), then gives the pages, the filter and the
            // GetFilter description to Excel. Returns the URL path of the generated file.
            PagesBaseViewModel fake = (PagesBaseViewModel)GetData(true);
            Excel export = new Excel(fake, "ControleAbastecimento", "", true, this._filtro, this.GetFilter());

            export.GenerateExcel();

            return export.GetUrlPath();
        }

        public string GeneratePDF()
        {
            string path = string.Empty;
            PagesBaseViewModel fake = (PagesBaseViewModel)GetData(true);
            List<IHtmlString> grids = new List<IHtmlString>();

            // Each page becomes an h1 holding its title, followed by its grid HTML. A page whose
            // getGridHtml returns null contributes only the heading.
            foreach (var item in fake.getPages())
            {
                var grid = new HtmlString("<h1>" + item.Title + "</h1>" + item.getGridHtml()?.ToString());
                grids.Add(grid);
            }

            PDF pdf = new PDF(grids);

            pdf.setFileName("ControleAbastecimento");
            pdf.setHeader("Controle de Abastecimento");
            pdf.setOrientation("landscape");

            // These styles match the CSS classes the grid uses, such as tablePersonalBorda and
            // trPersonalCinza, so the PDF shows the same borders and shading.
            pdf.AddCss("td {\r\n                            padding-right: 5px;\r\n                            padding-left: 5px;\r\n                        }\r\n\r\n                        .GridTable{\r\n                            font-family:arial;\r\n                            font-size:11px;\r\n                            border-bottom: 1px solid black;\r\n                        }\r\n                        \r\n                        .TdTitle2{\r\n                            font-size: 17px;\r\n                            border-bottom: 1px solid black;\r\n                            height:40px;\r\n                            text-align:center;\r\n                            font-weight: bold;\r\n                        }\r\n\r\n                        .trPersonalCinza {\r\n                            background-color: #D8D8D8;\r\n                        }\r\n\r\n                        .tablePersonalBorda {\r\n                            border-collapse: collapse;\r\n                        }\r\n                        \r\n                        .rowTotal{\r\n                            border-top: 1px solid black;\r\n                            font-weight: bold;\r\n                            font-size: 13px;\r\n                        }\r\n\r\n                        h1 {\r\n                            margin-bottom: 10px;\r\n                        }\r\n\r\n                        thead tr {\r\n                            background-color: #464949;\r\n                            color: #ffffff;\r\n                        }\r\n\r\n                        .trHeader {\r\n                            background-color: #464949;\r\n                            color: #ffffff;\r\n                        }\r\n\r\n                        .tablePersonalBorda tr {\r\n                            height:25px;\r\n                        }");

            pdf.GeneratePdf();

            return pdf.GetUrlPath();
        }

        /// <summary>
        /// Describes three filters: data with "igual" or "entre", and veiculo and operacoes as
        /// selection lists. The SQL that fills the two selection lists is limited to the companies
        /// chosen in the "empresas" filter.
        /// </summary>
        public JsonResult GetFilter()
        {
            IFiltroJson jsonRetorno = new FiltroJson();
            string filtroEmpresa = string.Empty;

            if (_filtro.CampoContemValor("empresas"))
            {
                // The companies arrive as a JSON list of strings and are cleaned with
                // ApenasCodigos. For example, ["3","x"] gives " and CODIGOEMPRESA in (3)".
                List<string> empresasFiltro = JsonConvert.DeserializeObject<List<string>>(_filtro.PegarValorCampo("empresas"));

                if (empresasFiltro.Count > 0)
                    filtroEmpresa = " and CODIGOEMPRESA in (" + ApenasCodigos(empresasFiltro) + ")";
            }

            jsonRetorno.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "data",
                NOMEAMIGAVEL = "Data",
                TIPO = "data",
                OPERADORES = "igual,entre"
            });

            jsonRetorno.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "veiculo",
                NOMEAMIGAVEL = "Veículo",
                TIPO = "numero",
                FILTRAR = "SELECT CODIGO, CONCAT(IDENTIFICADOR, ' - ', DESCRICAO) AS DESCRICAO FROM veiculos WHERE APAGADO = 'F' " + filtroEmpresa + " ORDER BY CODIGO",
                OPERADORES = "selecionar"
            });

            jsonRetorno.AddFiltro(new FiltroDisponivel()
            {
                CAMPO = "operacoes",
                NOMEAMIGAVEL = "Operações",
                TIPO = "numero",
                FILTRAR = "SELECT CODIGO, DESCRICAO FROM operacoes WHERE APAGADO = 'F' " + filtroEmpresa + " ORDER BY CODIGO",
                OPERADORES = "selecionar"
            });

            return jsonRetorno.GetJson();
        }

        /// <summary>
        /// Builds a specification for VeiculosHorimetro. It starts with the not-null vehicle
        /// condition and adds an AND for each company, vehicle, control-group and date filter that
        /// is present.
        /// </summary>
        private IEspecificacao<Contexto.Models.VeiculosHorimetro> getEspecifications()
        {
            IEspecificacao<VeiculosHorimetro> spec = EspecificacaoVeiculosHorimetro.VeiculoNotNUll();

            if (_filtro.CampoContemValor("empresas"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("empresas");
                string valorFiltro = _filtro.PegarValorCampo("empresas");

                // Companies apply only when the filter type is "lista". Here the JSON is read as a
                // list of int, where GetFilter reads it as strings.
                if (tipoFiltro.Equals("lista"))
                {
                    List<int> empresasFiltro = JsonConvert.DeserializeObject<List<int>>(valorFiltro);

                    if (empresasFiltro.Count > 0)
                        spec = spec.And(EspecificacaoVeiculosHorimetro.ListaEmpresas(empresasFiltro));
                }
            }

            if (_filtro.CampoContemValor("veiculo"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("veiculo");
                string valorFiltro = _filtro.PegarValorCampo("veiculo");

                if (tipoFiltro.Equals("selecionar"))
                {
                    List<string> veiculosFiltro = valorFiltro.Split(',').ToList();

                    spec = spec.And(EspecificacaoVeiculosHorimetro.ListaVeiculos(veiculosFiltro));
                }
            }

            if (_filtro.CampoContemValor("grupocontrole"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("grupocontrole");
                string valorFiltro = _filtro.PegarValorCampo("grupocontrole");

                if (tipoFiltro.Equals("selecionar"))
                {
                    List<string> grupocontroleFiltro = valorFiltro.Split(',').ToList();

                    spec = spec.And(EspecificacaoVeiculosHorimetro.ListaGrupoControle(grupocontroleFiltro));
                }
            }

            // Unlike GetData, this method accepts relative periods as well. It parses dates with
            // Convert.ToDateTime, which throws on text it cannot read instead of falling back to a
            // default.
            if (_filtro.CampoContemValor("data"))
            {
                string tipoFiltro = _filtro.PegarTipoFiltro("data");
                string valorFiltro = _filtro.PegarValorCampo("data");

                if (tipoFiltro.Equals("igual"))
                {
                    spec = spec.And(EspecificacaoVeiculosHorimetro.DataIgual(Convert.ToDateTime(valorFiltro)));
                }
                else if (tipoFiltro.Equals("entre"))
                {
                    string valorFiltro2 = _filtro.PegarValor2Campo("data");

                    spec = spec.And(EspecificacaoVeiculosHorimetro.DataEntre(Convert.ToDateTime(valorFiltro), Convert.ToDateTime(valorFiltro2)));
                }
                else if (tipoFiltro.Equals("hoje"))
                {
                    spec = spec.And(EspecificacaoVeiculosHorimetro.DataHoje());
                }
                else if (tipoFiltro.Equals("ontem"))
                {
                    spec = spec.And(EspecificacaoVeiculosHorimetro.DataOntem());
                }
                else if (tipoFiltro.Equals("semana"))
                {
                    spec = spec.And(EspecificacaoVeiculosHorimetro.DataSemana());
                }
                else if (tipoFiltro.Equals("mes"))
                {
                    spec = spec.And(EspecificacaoVeiculosHorimetro.DataMes());
                }
                else if (tipoFiltro.Equals("ano"))
                {
                    spec = spec.And(EspecificacaoVeiculosHorimetro.DataAno());
                }
                else if (tipoFiltro.Equals("ultimos"))
                {
                    // For "ultimos", the value is a count and goes to DataUltimos as an int.
                    spec = spec.And(EspecificacaoVeiculosHorimetro.DataUltimos(Convert.ToInt32(valorFiltro)));
                }
            }

            return spec;
        }

        /// <summary>
        /// Does nothing; the grid sets its own width with the "100%" attribute.
        /// </summary>
        public void setTotalWidth(int width)
        {
        }

        /// <summary>
        /// This report has no detail view, so any call throws NotSupportedException.
        /// </summary>
        public IViewModel GetDataDetalhamento()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This report has no chart, so any call throws NotSupportedException.
        /// </summary>
        public void setGraphID(string id)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Plain data holder pairing a date and a vehicle with distance and consumption totals stored
    /// as float.
    /// </summary>
    class DadosControleConsumo
    {
        public DateTime Data { get; set; }
        public int Veiculo { get; set; }
        public string IdentificadorVeiculo { get; set; }
        public float TotalPercorrido { get; set; }
        public float TotalComConsumo { get; set; }
    }
}
