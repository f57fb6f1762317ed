/*
 * Maps veiculos_fatorcalibragem: one calibration factor per row, tied to a vehicle by
 * codigoveiculo and stamped by datahora; factor and time may both be null.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    [Table("veiculos_fatorcalibragem")]
    public  class VeiculosFatorCalibragem
    {
        [Key]
        public int codigo { get; set; }
        public int codigoveiculo { get; set; }
        public double? fatorcalibragem { get; set; }
        public DateTime? datahora { get; set; }
        
        /// <summary>
        /// Required relation, since codigoveiculo is a non-nullable int.
        /// </summary>
        [ForeignKey("codigoveiculo")]
        public virtual Veiculos Veiculos { get; set; }
        
    }
}
