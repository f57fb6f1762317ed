/*
 * Holds a per-vehicle record: an integer vehicle code plus five integer counters, GIRO1 through
 * GIRO5; the TelemetriaPorHoraService part declared alongside it adds no members here.
 */
using System.Security.Cryptography;
using System.Web.Mvc;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Components;
using Dashboard.Dominio.Components.Grid;
using Dashboard.Dominio.Components.Grid.Interfaces;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.Specifications.Relatorios;
using Dashboard.Dominio.Servicos;
using Dashboard.Dominio.ViewModel;
using Dashboard.Contexto;
using Newtonsoft.Json;
using Grid;
using System.Data.Entity;
using System.Data.Entity.Validation;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public partial class TelemetriaPorHoraService : Services
    {
    }

    /// <summary>
    /// A plain settable data holder with no logic, so every field defaults to zero until assigned.
    /// </summary>
    public class VeiculoFaixa
    {
        public int CODIGOVEICULO { get; set; }
        public int GIRO1 { get; set; }
        public int GIRO2 { get; set; }
        public int GIRO3 { get; set; }
        public int GIRO4 { get; set; }
        public int GIRO5 { get; set; }
    }
}
