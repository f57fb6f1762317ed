using System;
using System.Collections.Generic;
using Trirand.Web.Mvc;
using System.Web.UI.DataVisualization.Charting;
using ExcelLibrary.SpreadSheet;
using Dashboard.Dominio.ViewModel;
using Grid.Interfaces;
using System.Web;
using System.Web.Mvc;
using System.Web.Configuration;
using Grid;
using Dashboard.Dominio;
using Dashboard.Dominio.Infrastructure;
using Dashboard.Dominio.Components.Grid.Interfaces;


namespace Dashboard.Dominio.Interfaces
{
    /// <summary>
    /// Abstract base for report view models. It holds the request settings every report shares and
    /// leaves chart, grid and page access to each subclass.
    /// </summary>
    public abstract class IBaseViewModel : IViewModel
    {
        /// <summary>
        /// Id da página
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// Largura da página
        /// </summary>
        public int? width { get; set; }

        /// <summary>
        /// Altura da página
        /// </summary>
        public int? height { get; set; }

        /// <summary>
        /// Ip do firebird principal
        /// </summary>
        public string firebird { get; set; }

        /// <summary>
        /// Ip do mysql master
        /// </summary>
        public string mysql { get; set; }

        /// <summary>
        /// Filtros do request (POST)
        /// </summary>
        public string filtros { get; set; }

        /// <summary>
        /// Endereço DO DASHBOARD snapshot
        /// </summary>
        public string ViewAddress { get; set; }

        /// <summary>
        /// Endereço da API/SQLConnector
        /// </summary>
        public string ServerAddress { get; set; }

        /// <summary>
        /// Nome dos grids
        /// </summary>
        public string Title { get; set; }


        /// <summary>
        /// Texto da linha de baixo dos grids (só aparecerá caso o setTitle for apenas 1)
        /// </summary>
        public string SubTitle { get; set; }

        /// <summary>
        /// Nome da aba da ExcelTab
        /// </summary>
        public string ExcelTabName { get; set; }
        /// <summary>
        /// Nome do dashboard, não obrigátorio, se for apenas página, não coloca este param
        /// </summary>
        public string DashboardTitle { get; set; }

        /// <summary>
        /// Empresas selecionadas do dashboards
        /// </summary>
        public string Empresas { get; set; }

        /// <summary>
        /// Variável que guarda posição do label ao lado do gráfico de pizza
        /// </summary>
        public string Position { get; set; }

        /// <summary>
        /// Variável que guarda a requisição que efetuou o Hit
        /// </summary>
        public string Requisicao { get; set; }

        /// <summary>
        /// Holds the colour as given. The FontColor getter appends " !important" so the snapshot
        /// colour wins over other CSS rules. For example, "red" reads back as "red !important", and
        /// null or empty reads back as an empty string.
        /// </summary>
        private string _FontColor { get; set; }
        /// <summary>
        /// Variável que guarda a cor da letra para snapshot
        /// </summary>
        public string FontColor { get { return string.IsNullOrEmpty(_FontColor) ? string.Empty : _FontColor + " !important"; } set { _FontColor = value; } }

        /// <summary>
        /// Follows the same rule as _FontColor. A set colour reads back from BackgroundColor with "
        /// !important" appended, and null or empty reads back as an empty string.
        /// </summary>
        private string _BackgroundColor { get; set; }
        /// <summary>
        /// Variável que guarda a cor de fundo para snapshot
        /// </summary>
        public string BackgroundColor { get { return string.IsNullOrEmpty(_BackgroundColor) ? string.Empty : _BackgroundColor + " !important"; } set { _BackgroundColor = value; } }

        /// <summary>
        /// Se o refresh está no dashboard, é true, caso refresh em página é false
        /// </summary>
        public bool IsDashboard { get { return !string.IsNullOrEmpty(DashboardTitle); } }

        /// <summary>
        /// Variável usada quando se precisa de  outros dados
        /// </summary>
        public Dictionary<string, object> dados { get; set; }

        /// <summary>
        /// Position of this page among the pages of a report. ConsumoService sets 0 on its single
        /// page.
        /// </summary>
        public int indexPagina { get; set; }
        /// <summary>
        /// True on the final page. ConsumoService sets it on its only page and on the wrapper it
        /// returns.
        /// </summary>
        public bool ultimaPagina { get; set; }
        /// <summary>
        /// Subclasses supply the content: one chart, one grid, named grids or charts, or child
        /// pages through getPages.
        /// </summary>
        public abstract JQChart getGraph();
        public abstract IHtmlString getGridHtml();
        public abstract List<Grid.Grid> getGrids();
        public abstract Grid.Grid getGrid();
        public abstract Dictionary<string, Grid.Grid> getGridsDictionary();
        /// <summary>
        /// ConsumoService.GeneratePDF walks these pages and reads the dados entries of each one.
        /// </summary>
        public abstract List<IBaseViewModel> getPages();
        public abstract void setGrids(List<Grid.Grid> grids);
        public abstract void setGrids(Dictionary<string, Grid.Grid> grids);
        public abstract void setGraphs(Dictionary<string, JQChart> graphs);
        public abstract Dictionary<string, JQChart> getGraphs();

        /// <summary>
        /// Este parametro define se o ranking vai ser com pontos repetidos ou não no exemplo a seguir
        /// Temos o indicador Conferido por apenas 1 usuário
        /// 
        /// Execuções             Campanha                        Com corte de pontos         Com repetidos de ponto
        ///                                                       (RelPontos = "duasCasas")   (RelPontos = "normal")
        /// 3                     Faça mais pedido                    1º - 100%                   1º - 100%
        ///
        /// 1                     Conferido todo pedido               3º - 30%                    1º - 100%
        ///
        /// 5                     Concentre mais                      2º - 50%                    1º - 50%
        /// </summary>
        public string RelPontos { get; set; }

        /// <summary>
        /// Este parametro define se o ranking vai ser com pontos repetidos ou não no exemplo a seguir
        /// 
        /// 
        /// Campanha                        Com ressequenciamento            Sem ressequenciamento
        ///                                 (RelRanking = "sequencia")      (RelRanking = "normal")
        /// Faça mais pedido                    1º - 100%                   1º - 100%
        ///                      
        /// Conferido todo pedido               3º - 30%                    2º - 30%
        ///                            
        /// Concentre mais                      2º - 50%                    3º - 50%
        /// </summary>
        public string RelRanking { get; set; }
        /// <summary>
        /// Este parametro serve para juntar os relatórios do tipo campanha em um unico grid ou não
        /// </summary>
        public bool RelAgrupado { get; set; }

    }
}



namespace Dashboard.Dominio.Infrastructure.Attributes
{
    /// <summary>
    /// Names a property to sort by and the sort direction. Ascending false means descending.
    /// </summary>
    public class ReflectionOrderByAttribute : Attribute
    {
        public string PropertyName { get; set; }
        public bool Ascending { get; set; }

        public ReflectionOrderByAttribute(string propertyName, bool ascending)
        {
            PropertyName = propertyName;
            Ascending = ascending;
        }
    }
}
