/*
 * Declares three data shapes with only auto-properties and no logic, for a report of productive
 * and unproductive kilometres. KMVivoMortoVisita pairs a vehicle code with an optional odometer
 * reading. KMVivoMortoTerminal holds a terminal's arrival and departure vehicles and odometer
 * values, all nullable. KMVivoMoto is the full per-terminal row, with FCV code, identifiers,
 * kilometres, neighbouring terminal keys and planned and actual times.
 */
using System;
using Dapper;
using Dashboard.Dominio.Interfaces;
using Dashboard.Dominio.ViewModel;
using Dashboard.Dominio.Components;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Specifications.Relatorios;
using Newtonsoft.Json;
using Dashboard.Dominio.Components.Grid;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    class KMVivoMortoVisita
    {
        public int CodigoVeiculo { get; set; }
        public double? HODOMETRO { get; set; }
    }

    class KMVivoMortoTerminal
    {
        public int Codigo { get; set; }
        public int? Codigo_Veiculo_Chegada { get; set; }
        public int? Codigo_Veiculo_Saida { get; set; }
        public int? Hodometro { get; set; }
        public int? Hodometro_Sobra { get; set; }
        public int? Hodometro_Saida { get; set; }
        public int? Hodometro_Sobra_Saida { get; set; }
    }
    /// <summary>
    /// Unlike KMVivoMortoTerminal, this type declares the departure vehicle, departure odometer
    /// values and planned times as non-nullable, so a missing value cannot be held there.
    /// </summary>
    class KMVivoMoto
    {
        public int CodigoFCV { get; set; }
        public int Codigo { get; set; }
        public string Identificador_Tabela { get; set; }
        public string Identificador_Jornada { get; set; }
        public DateTime Data_Execucao { get; set; }
        public string Identificador_Linha { get; set; }
        public double KMProdutivo { get; set; }
        public double KMImprodutivo { get; set; }
        public int? Codigo_Veiculo_Chegada { get; set; }
        public int Codigo_Veiculo_Saida { get; set; }
        public string Veiculo { get; set; }
        public int? Hodometro { get; set; }
        public int? Hodometro_Sobra { get; set; }
        public int Hodometro_Saida { get; set; }
        public int Hodometro_Sobra_Saida { get; set; }
        public int? Pk_Proximo { get; set; }
        public int? Pk_Anterior { get; set; }
        public DateTime? Hora_Realizada_Chegada { get; set; }
        public DateTime Hora_Prevista_Chegada { get; set; }
        public DateTime? Hora_Realizada_Saida { get; set; }
        public DateTime Hora_Prevista_Saida { get; set; }
    }
}
