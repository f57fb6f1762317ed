/*
 * Maps alarmes_roa1_telemetria, holding quantidade and duracao per alarm for a vehicle, operation,
 * agrupamento1 and datahora, linked to Veiculos, Operacoes and DescricaoAlarmesOperacao.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    [Table("alarmes_roa1_telemetria")]
    public class AlarmesRoa1Telemetria
    {
        [Key]
        [Column(Order = 0)]
        public DateTime datahora { get; set; }

        [Key]
        [Column(Order = 1)]
        public Int32 codigo_veiculo { get; set; }

        [Key]
        [Column(Order = 2)]
        public Int32 codigo_operacao { get; set; }

        public Int32? codigoempresa { get; set; }

        /// <summary>
        /// agrupamento1 is the fourth of five key columns, so one alarm at one time yields a
        /// separate row per agrupamento1 value. Being a key part, it cannot be null.
        /// </summary>
        [Key]
        [Column(Order = 3)]
        public String agrupamento1 { get; set; }   

        [Key]
        [Column(Order = 4)]
        public Int32 codigoalarme { get; set; }

        public Int32 quantidade { get; set; }

        public Int32 duracao { get; set; }

        [ForeignKey("codigo_veiculo")]
        public virtual Veiculos Veiculo { get; set; }

        [ForeignKey("codigo_operacao")]
        public virtual Operacoes Operacao { get; set; }

        [ForeignKey("codigoalarme")]
        public virtual DescricaoAlarmesOperacao DescricaoAlarmesOperacao { get; set; }
    }
}
