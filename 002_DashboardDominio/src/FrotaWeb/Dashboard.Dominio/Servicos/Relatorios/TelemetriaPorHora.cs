using Dashboard.Dominio.Interfaces;
using Dashboard.Contexto.Models;
using System.Web.UI.DataVisualization.Charting;
using System.Web.UI;
using System.Web.Mvc;
using System.Web;
using Dashboard.Dominio.ViewModel;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public partial class TelemetriaPorHora : Services
    {
    }
}
