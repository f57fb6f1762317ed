/*
 * Declares an internal data holder with settable properties for vehicle, line and driver
 * identifiers plus consumption and distance values; it has no logic or validation, so each value
 * is exactly what was assigned.
 */
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Interfaces;
using System.Web.Mvc;
using Dashboard.Dominio.ViewModel;
using Dashboard.Dominio.Components;
using System.Web;
using System.Web.Helpers;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Components.Grid.Interfaces;
using Dashboard.Dominio.Components.Grid.Options;
using Trirand.Web.Mvc;
using System.Data.SqlClient;
using System.Web.Configuration;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    internal class consumoDistancia
    {
        public string TipoVeiculo { get; set; }
        public int  CodigoLinha { get; set; }
        public int  CodigoVeiculo { get; set; }
        public string  Identificador { get; set; }
        public string  IdentificadorVeiculo { get; set; }
        /// <summary>
        /// Consumo and Distancia are float, unlike the int codes, so they keep only single
        /// precision (about seven significant digits).
        /// </summary>
        public float  Consumo { get; set; }
        public float  Distancia { get; set; }
        public string  CodigoMotorista { get; set; }
        public string  Motorista { get; set; }
    }
}
