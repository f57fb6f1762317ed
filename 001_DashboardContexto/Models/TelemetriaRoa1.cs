/*
 * Maps the telemetria_roa1 table to an Entity Framework entity with the TelemetriaRo measurement
 * columns plus a text column agrupamento1. The key has four parts, so one instant, vehicle and
 * operation may appear once for each agrupamento1 value. agrupamento1 is both the last key part
 * and the foreign key to Agrupamento, so every row links to one Agrupamento as well as to its
 * Veiculos and Operacoes rows.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    [Table("telemetria_roa1")]
    public class TelemetriaRoa1
    {
        [Key]
        [Column(Order = 0)]
        public DateTime datahora { get; set; }
        [Key]
        [Column(Order = 1)]
        public int codigo_veiculo { get; set; }
        [Key]
        [Column(Order = 2)]
        public int codigo_operacao { get; set; }
        /// <summary>
        /// codigoempresa has no Key attribute, so it is not part of the identity even though it
        /// sits among the key properties.
        /// </summary>
        public int codigoempresa { get; set; }
        /// <summary>
        /// As the fourth key part, agrupamento1 must be non-null and comes last in a key lookup.
        /// </summary>
        [Key]
        [Column(Order = 3)]
        public string agrupamento1 { get; set; }
        public int qtde_freio_pe { get; set; }
        public int qtde_freio_estacionamento { get; set; }
        public decimal hodometro { get; set; }
        public int vel_maxima { get; set; }
        public int tempo_movimento { get; set; }
        public int tempo_movimento1 { get; set; }
        public int tempo_movimento2 { get; set; }
        public int tempo_movimento3 { get; set; }
        public int tempo_movimento4 { get; set; }
        public int tempo_total { get; set; }
        public int tempo_faixaverde { get; set; }
        public int tempo_dentro_faixaverde { get; set; }
        public int faixa_velocidade1 { get; set; }
        public int faixa_velocidade2 { get; set; }
        public int faixa_velocidade3 { get; set; }
        public int faixa_velocidade4 { get; set; }
        public int faixa_velocidade5 { get; set; }
        public int faixa_velocidade6 { get; set; }
        public int faixa_giro1 { get; set; }
        public int faixa_giro2 { get; set; }
        public int faixa_giro3 { get; set; }
        public int faixa_giro4 { get; set; }
        public int faixa_giro5 { get; set; }
        public int? consumo_parcial { get; set; }
        public int tempopedalacel1 { get; set; }
        public int tempopedalacel2 { get; set; }
        public int tempopedalacel3 { get; set; }
        public int tempopedalacel4 { get; set; }
        public int tempopedalacel5 { get; set; }


        [ForeignKey("codigo_veiculo")]
        public virtual Veiculos Veiculo { get; set; }
        [ForeignKey("codigo_operacao")]
        public virtual Operacoes Operacao { get; set; }
        [ForeignKey("agrupamento1")]
        public virtual Agrupamento Agrupamento { get; set; }

    }
}
