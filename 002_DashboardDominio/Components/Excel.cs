/*
 * Builds an .xls workbook from dashboard view-model grids, or from rows added by hand, and saves
 * it under ~/Files/Temp unless another path is given. The view-model constructor converts at once:
 * it collects grids from nested pages and gives each tab a block of applied filters, the grid rows
 * as cell text, and a footer with the generation time and login. Rows and tabs stay in ExcelTab
 * and ExcelRow lists until GenerateExcel writes them to disk. GetUrlPath reads the path that
 * GenerateExcel sets, so it must be called after it.
 */
using System;

using System.Collections.Generic;
using System.Linq;
using Trirand.Web.Mvc;
using ExcelLibrary.SpreadSheet;
using System.IO;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using Dashboard.Dominio.ViewModel;
using Grid.Interfaces;
using Dashboard.Dominio.Components.Grid.Interfaces;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Interfaces;

namespace Dashboard.Dominio.Components
{
    class Excel
    {
        /// <summary>
        /// worksheet is reassigned for each sheet while GenerateExcel runs. The workbook collects
        /// all of them.
        /// </summary>
        Workbook workbook = null;
        Worksheet worksheet = null;
        private string _fileName;
        /// <summary>
        /// Holds tabs built from a view model or added with AddTab. When it is empty, GenerateExcel
        /// writes _rows to a single sheet instead.
        /// </summary>
        private List<ExcelTab> tabs { get; set; }
        private string _path { get; set; }
        private string _filePath { get; set; }
        private string _filePathServer { get; set; }
        private List<global::Dashboard.Dominio.Components.ExcelRow> _rows { get; set; }

        /// <summary>
        /// When true, every grid becomes its own tab. When false, each top-level page becomes one
        /// tab holding all its grids. Only the view-model constructor sets this, so it stays false
        /// otherwise.
        /// </summary>
        private bool eachTableInTab { get; set; }

        private IFiltro filtros { get; set; }

        /// <summary>
        /// Maps filter field keys (CAMPO) to display names (NOMEAMIGAVEL). addFiltros writes the
        /// filter block only when this list is not empty.
        /// </summary>
        List<FiltroDisponivel> filtrosDisponiveis { get; set; }

        /// <summary>
        /// Every constructor calls this, so the lists and the workbook are never null and filtros
        /// starts as a new Filtro.
        /// </summary>
        void init()
        {
            _rows = new List<ExcelRow>();
            tabs = new List<ExcelTab>();
            workbook = new Workbook();
            filtros = new Filtro();
            filtrosDisponiveis = new List<FiltroDisponivel>();
        }

        /// <summary>
        /// Builds an empty exporter that callers fill through AddRow or AddTab before
        /// GenerateExcel.
        /// </summary>
        public Excel(string fileName = "", string path = "")
        {
            if (!string.IsNullOrEmpty(fileName))
                _fileName = fileName;
            if (!string.IsNullOrEmpty(path))
                _path = path;

            init();
        }

        /// <summary>
        /// init runs before the filter arguments are applied, since it would otherwise overwrite
        /// them.
        /// </summary>
        public Excel(IBaseViewModel viewModel, string fileName = "", string path = "", bool eachTableInTab = true, IFiltro filtros = null, JsonResult filtrosDisponiveis = null, bool listarFiltros = false)
        {
            this.eachTableInTab = eachTableInTab;

            if (!string.IsNullOrEmpty(fileName))
                _fileName = fileName;
            if (!string.IsNullOrEmpty(path))
                _path = path;
            init();

            if (filtros != null)
                this.filtros = filtros;

            if (filtrosDisponiveis != null)
            {
                // JsonResult.Data is an object. It is first cast to a list of FiltroDisponivel. If
                // that cast fails, it is cast to a list of dictionaries whose CAMPO and
                // NOMEAMIGAVEL entries are copied, with the name HTML-decoded. If the second cast
                // also fails, the exception leaves the constructor.
                try
                {
                    this.filtrosDisponiveis = (List<FiltroDisponivel>)filtrosDisponiveis.Data;
                }
                catch
                {
                    var lista = (List<Dictionary<string, object>>)filtrosDisponiveis.Data;

                    foreach (var item in lista)
                    {
                        this.filtrosDisponiveis.Add(new FiltroDisponivel
                        {
                            CAMPO = item["CAMPO"].ToString(),
                            NOMEAMIGAVEL = System.Web.HttpUtility.HtmlDecode(item["NOMEAMIGAVEL"].ToString())
                        });
                    }
                }
            }

            else if (listarFiltros && this.filtros != null)
            {
                // Runs only when no list was passed and listarFiltros is set. For each of the
                // filter object's fields, it asks that object for the display name.
                foreach (var item in this.filtros.PegarTodosFiltros())
                {
                    this.filtrosDisponiveis.Add(new FiltroDisponivel
                    {
                        CAMPO = item,
                        NOMEAMIGAVEL = HttpUtility.HtmlDecode(this.filtros.PegarNomeFiltro(item))
                    });
                }
            }

            // Conversion runs only after the filter data is ready, because every tab receives the
            // filter block.
            convertViewPageToExcel(viewModel);
        }

        public void AddTab(ExcelTab tab)
        {
            tabs.Add(tab);
        }

        public void AddRow(ExcelRow row)
        {
            _rows.Add(row);
        }

        /// <summary>
        /// tabOut is the same object as tabIn, so rows are appended in place. Writes a blank row.
        /// When display names are known, it then writes either a header plus one row per applied
        /// filter, or a single "none applied" line. Finally it adds the optional grid name. The
        /// same empty-row instance is added several times.
        /// </summary>
        private void addFiltros(ExcelTab tabIn, out ExcelTab tabOut, bool showName = true, string name = "")
        {
            tabOut = tabIn;

            var emptyRow = new ExcelRow();
            tabOut.AddRow(emptyRow);

            if (filtrosDisponiveis != null && filtrosDisponiveis.Count > 0)
            {                
                if (filtros.ContemValores())
                {
                    var linhaTitulo = new ExcelRow();
                    linhaTitulo.AddCell(new ExcelCell("Filtros aplicados:"));
                    tabOut.AddRow(linhaTitulo);


                    var linha1 = new ExcelRow();
                    linha1.AddCell(new ExcelCell("Nome do filtro"));
                    linha1.AddCell(new ExcelCell("Operador"));
                    linha1.AddCell(new ExcelCell("Valor 1"));
                    linha1.AddCell(new ExcelCell("Valor 2"));

                    tabOut.AddRow(linha1);

                    foreach (var filtro in filtros.PegarTodosFiltros())
                    {
                        // The login and empresas fields get no row here; the login appears in the
                        // footer instead. Filters of type "lista" are skipped just below.
                        if (filtro.Equals("login") || filtro.Equals("empresas"))
                            continue;
                        
                        // identifica se for lista
                        if (filtros.PegarTipoFiltro(filtro).Equals("lista"))
                            continue;

                        //identifica se é periodo
                        else if (filtros.PegarTipoFiltro(filtro).Equals("hoje") || filtros.PegarTipoFiltro(filtro).Equals("ontem") || filtros.PegarTipoFiltro(filtro).Equals("semana") || filtros.PegarTipoFiltro(filtro).Equals("mes") || filtros.PegarTipoFiltro(filtro).Equals("ano"))
                        {                            
                            // Period filters (hoje, ontem, semana, mes, ano) get only the display
                            // name and operator name, with no values. A filter missing from
                            // filtrosDisponiveis yields a null name.
                            var nomePeriodo = filtrosDisponiveis.Where(x => x.CAMPO.Equals(filtro)).Select(x => x.NOMEAMIGAVEL).FirstOrDefault();
                            var linha1Data = new ExcelRow();
                            linha1Data.AddCell(new ExcelCell(HttpUtility.HtmlDecode(nomePeriodo)));
                            linha1Data.AddCell(new ExcelCell(filtros.PegarNomeOperador(filtro)));
                            tabOut.AddRow(linha1Data);
                        }

                        else
                        {
                            var nomeCampo = filtrosDisponiveis.Where(x => x.CAMPO.Equals(filtro)).Select(x => x.NOMEAMIGAVEL).FirstOrDefault();
                            var linha = new ExcelRow();
                            linha.AddCell(new ExcelCell(HttpUtility.HtmlDecode(nomeCampo)));
                            linha.AddCell(new ExcelCell(filtros.PegarNomeOperador(filtro)));

                            var valor1 = filtros.PegarValorCampo(filtro);
                            var valor2 = filtros.PegarValor2Campo(filtro);

                            // Values longer than 1500 characters are cut to their first 1500, so a
                            // 2000-character value keeps characters 0–1499.
                            if (valor1 != null && valor1.Length > 1500)
                                valor1 = valor1.Substring(0, 1500);

                            if (valor2 != null && valor2.Length > 1500)
                                valor2 = valor2.Substring(0, 1500);


                            linha.AddCell(new ExcelCell(valor1));
                            linha.AddCell(new ExcelCell(valor2));

                            tabOut.AddRow(linha);
                        }
                    }
                }
                else
                {
                    var linhatTitulo = new ExcelRow();
                    linhatTitulo.AddCell(new ExcelCell("Nenhnum filtro aplicado"));

                    tabOut.AddRow(linhatTitulo);
                }


                // This closing blank row appears only when the filter block was written.
                tabOut.AddRow(emptyRow);
            }

            if (showName)
            {
                var linhaNome = new ExcelRow();
                linhaNome.AddCell(new ExcelCell(name));

                tabOut.AddRow(linhaNome);

                tabOut.AddRow(emptyRow);
            }
        }

        /// <summary>
        /// Five blank rows separate the data from the footer. The time uses the server clock and
        /// the current culture's short formats, and the author is the value of the "login" filter.
        /// </summary>
        private void addFootInfo(ExcelTab tabIn, out ExcelTab tabOut)
        {
            tabOut = tabIn;

            var emptyRow = new ExcelRow();
            tabOut.AddRow(emptyRow);
            tabOut.AddRow(emptyRow);
            tabOut.AddRow(emptyRow);
            tabOut.AddRow(emptyRow);
            tabOut.AddRow(emptyRow);

            var linhaGerado = new ExcelRow();
            linhaGerado.AddCell(new ExcelCell("Gerado em: " + DateTime.Now.ToShortDateString() + " às " + DateTime.Now.ToShortTimeString()));

            tabOut.AddRow(linhaGerado);

            var linhaGeradoPor = new ExcelRow();
            linhaGeradoPor.AddCell(new ExcelCell("Gerado Por: " + filtros.PegarValorCampo("login")));

            tabOut.AddRow(linhaGeradoPor);
        }

        private void convertViewPageToExcel(IBaseViewModel viewModel)
        {
            if (eachTableInTab)
            {
                var count = 1;
                foreach (var grid in GetGridsFromPage(viewModel))
                {
                    //se ler cada grid para uma tab, então como não tem outro jeito, é só instanciar aqui pra cima
                    var tab = new ExcelTab();
                    // Tab names run Plan1, Plan2, … in the order GetGridsFromPage returns the
                    // grids.
                    tab.tabName = "Plan" + count;

                    addFiltros(tab, out tab, true, grid.getGridName());
                    
                    foreach (var row in grid.getRows())
                    {
                        var excelRow = new ExcelRow();

                        // Each cell becomes its inner HTML exactly as returned, without decoding.
                        foreach (var cell in row.getCells())
                            excelRow.AddCell(new ExcelCell(cell.getInnerHtml()));

                        tab.AddRow(excelRow);
                    }
                    addFootInfo(tab, out tab);

                    tabs.Add(tab);

                    count++;
                }
            }
            else
            {
                // Only top-level pages become tabs. A view model with no pages produces no tabs,
                // and GenerateExcel then falls back to the sheet of loose rows.
                foreach (var page in viewModel.getPages())
                {
                    var tab = new ExcelTab();
                    tab.tabName = page.ExcelTabName;

                    var excelRow1 = new ExcelRow();
                    excelRow1.AddCell(new ExcelCell(page.Title));
                    tab.AddRow(excelRow1);


                    // The filter block is written without a grid name, because each grid below may
                    // carry its own title and subtitle.
                    addFiltros(tab, out tab, false, "");

                    foreach (var grid in GetGridsFromPage(page))
                    {
                        var emptyRow = new ExcelRow();
                        tab.AddRow(emptyRow);


                        if (!string.IsNullOrEmpty(grid.getGridStrTitle()))
                        {
                            var excelRowTitle = new ExcelRow();
                            excelRowTitle.AddCell(new ExcelCell(grid.getGridStrTitle()));
                            tab.AddRow(excelRowTitle);
                        }

                        if (!string.IsNullOrEmpty(grid.getGridStrSubTitle()))
                        {
                            var excelRowSubTitle = new ExcelRow();
                            excelRowSubTitle.AddCell(new ExcelCell(grid.getGridStrSubTitle()));

                            tab.AddRow(excelRowSubTitle);
                        }

                        foreach (var row in grid.getRows())
                        {
                            var excelRow = new ExcelRow();

                            foreach (var cell in row.getCells())
                                excelRow.AddCell(new ExcelCell(cell.getInnerHtml()));

                            tab.AddRow(excelRow);
                        }
                    }

                    addFootInfo(tab, out tab);

                    tabs.Add(tab);
                }
            }
        }

        /// <summary>
        /// Flattens depth-first. A page with sub-pages contributes the grids of each sub-page in
        /// order. A page without sub-pages contributes its grid list, or its single grid when that
        /// list is null.
        /// </summary>
        private List<IGrid> GetGridsFromPage(IBaseViewModel page)
        {
            var listGrid = new List<IGrid>();
            if (page.getPages().Count > 0)
            {
                foreach (var p in page.getPages())
                    listGrid.AddRange(GetGridsFromPage(p));
            }
            else
            {
                if (page.getGrids() == null)
                    listGrid.Add(page.getGrid());
                else
                    listGrid.AddRange(page.getGrids());
            }

            return listGrid;
        }

        public void GenerateExcel()
        {

            string nomeArquivo = _fileName;
            // With no name given on the first call, the sheet name becomes "Relatório" and the
            // file name gets a 32-hex-digit GUID suffix so the file is new. A given name is used
            // for both the sheet and the file, and any existing file of that name is deleted
            // first.
            if (string.IsNullOrEmpty(_fileName))
            {
                _fileName = "Relatório";
                nomeArquivo = _fileName + "_" + Guid.NewGuid().ToString("N");
            }

            if (string.IsNullOrEmpty(_path))
                _path = "~/Files/Temp";

            //caso não existir pasta, cria
            if (!System.IO.Directory.Exists(HttpContext.Current.Server.MapPath(_path)))
                System.IO.Directory.CreateDirectory(HttpContext.Current.Server.MapPath(_path));

            // _filePath stays virtual (~/…) for GetUrlPath. _filePathServer is the physical path
            // used for saving.
            _filePath = _path + "/" + nomeArquivo + ".xls";
            _filePathServer = HttpContext.Current.Server.MapPath(_filePath);

            //remove caso já exista
            if (System.IO.File.Exists(_filePathServer))
                System.IO.File.Delete(_filePathServer);


            int rowIndex = 0;
            // Without tabs, the loose rows go to one sheet named after _fileName, filled from row
            // 0 and column 0 in list order.
            if (tabs.Count.Equals(0))
            {
                //caso for somente 1 tab
                worksheet = new Worksheet(_fileName);
                rowIndex = 0;
                foreach (var row in _rows)
                {
                    int colIndex = 0;
                    foreach (var cellData in row.cells)
                    {
                        worksheet.Cells[rowIndex, colIndex] = new Cell(cellData.value);
                        colIndex++;
                    }

                    rowIndex++;
                }


                workbook.Worksheets.Add(worksheet);
            }
            else
            {
                foreach (var tab in tabs)
                {
                    worksheet = new Worksheet(tab.tabName);
                    rowIndex = 0;
                    int colIndex = 0;
                    foreach (var row in tab.rows)
                    {
                        colIndex = 0;
                        foreach (var cellData in row.cells)
                        {
                            worksheet.Cells[rowIndex, colIndex] = new Cell(cellData.value);
                            colIndex++;
                        }

                        rowIndex++;
                    }

                    //coloca a logo sempre
                    var img = new Picture();
                    // Every tab's sheet gets the logo loaded from the theme folder. A missing file
                    // makes the load throw before anything is saved.
                    var imgLoc = HttpContext.Current.Server.MapPath("~/Themes/images/logo-dalnolia.png");

                    img.Image = Image.FromFile(imgLoc);

                    worksheet.AddPicture(img);

                    workbook.Worksheets.Add(worksheet);

                }
            }

            // The file is written only here, after all sheets have been added.
            workbook.Save(_filePathServer);
        }

        /// <summary>
        /// Builds the URL from the app setting named by Util.GetRequisicaoInterna followed by the
        /// virtual path without "~". For example, "~/Files/Temp/Relatório_x.xls" gives the suffix
        /// "/Files/Temp/Relatório_x.xls". Only GenerateExcel sets _filePath, so calling this before
        /// it throws.
        /// </summary>
        public string GetUrlPath()
        {
            return WebConfigurationManager.AppSettings[Util.GetRequisicaoInterna] + _filePath.Replace("~", "");
        }


        /// <summary>
        /// Same as above, but the app setting key is supplied by the caller.
        /// </summary>
        public string GetUrlPath(string requisicao)
        {
            return WebConfigurationManager.AppSettings[requisicao] + _filePath.Replace("~", "");
        }
    }


    /// <summary>
    /// A named sheet with ordered rows, which GenerateExcel writes from top to bottom.
    /// </summary>
    class ExcelTab
    {
        public string tabName { get; set; }
        public List<ExcelRow> rows { get; private set; }


        public ExcelTab()
        {
            rows = new List<ExcelRow>();
        }

        /// <summary>
        /// The given list is stored, not copied, so later AddRow calls also change the caller's
        /// list.
        /// </summary>
        public ExcelTab(List<ExcelRow> rows)
        {
            this.rows = rows;
        }

        public void AddRow(ExcelRow row)
        {
            rows.Add(row);
        }
    }
}
