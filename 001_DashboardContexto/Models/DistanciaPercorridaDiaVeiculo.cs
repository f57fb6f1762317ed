/*
 * Maps distancia_percorrida_dia_veiculo, a distance total per vehicle and date.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    /// <summary>
    /// Distância percorrida por dia e veículo
    /// </summary>
    [Table("distancia_percorrida_dia_veiculo")]
    public class DistanciaPercorridaDiaVeiculo
    {
        /// <summary>
        /// codigoveiculo and data form the key. Because data is a full DateTime, the same day with
        /// a different time part would be a separate row.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        public Int32 codigoveiculo { get; set; }

        [Key]
        [Column(Order = 1)]
        public DateTime data { get; set; }

        public Decimal distancia { get; set; }

        public virtual Veiculos Veiculos { get; set; }
    }
}
