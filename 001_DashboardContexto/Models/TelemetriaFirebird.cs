/*
 * Holds one telemetry summary per vehicle and period. It carries timestamps, vehicle, operation
 * and company, brake counts, odometer and peak speed. It also carries time totals, six speed
 * bands, five rev bands and partial consumption.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace Dashboard.Contexto.Models
{
    /// <summary>
    /// Unlike the other models, this class has no Table or Key attribute, so nothing here maps it
    /// to a table or gives it a primary key.
    /// </summary>
    public class TelemetriaFirebird
    {
        /// <summary>
        /// datahora, codigoveiculo and codigoempresa are required. The period bounds and every
        /// measure are nullable, so a missing reading stays null instead of 0.
        /// </summary>
        public DateTime datahora { get; set; }
        public DateTime? datahora_Inicio { get; set; }
        public DateTime? datahora_Fim { get; set; }
        public int codigoveiculo { get; set; }
        public string veiculo { get; set; }
        public int? codigooperacao { get; set; }
        public string operacao { get; set; }
        public int codigoempresa { get; set; }
        public int? qtde_acionamentosfreio_pe { get; set; }
        public int? qtde_freio_estacionamento { get; set; }
        public double? hodometro { get; set; }
        public int? velocidade_maxima { get; set; }
        public int? tempo_movimento { get; set; }
        public int? tempo_total { get; set; }
        public int? tempo_faixaverde { get; set; }
        public int? tempo_dentro_faixaverde { get; set; }
        /// <summary>
        /// There are six faixa_velocidade values and five faixa_giro values, each a nullable int.
        /// Nothing here gives their bounds or units.
        /// </summary>
        public int? faixa_velocidade1 { get; set; }
        public int? faixa_velocidade2 { get; set; }
        public int? faixa_velocidade3 { get; set; }
        public int? faixa_velocidade4 { get; set; }
        public int? faixa_velocidade5 { get; set; }
        public int? faixa_velocidade6 { get; set; }
        public int? faixa_giro1 { get; set; }
        public int? faixa_giro2 { get; set; }
        public int? faixa_giro3 { get; set; }
        public int? faixa_giro4 { get; set; }
        public int? faixa_giro5 { get; set; }
        public int? consumo_parcial { get; set; }
    }
}
