/*
 * Maps veiculos_horimetro: one row per vehicle per date with start and end hour meter and odometer
 * readings.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    [Table("veiculos_horimetro")]
    public class VeiculosHorimetro
    {
        /// <summary>
        /// Composite key, codigoveiculo first and data second; a second row for the same vehicle
        /// and date breaks it.
        /// </summary>
        [Key, Column(Order = 0)]
        public int codigoveiculo { get; set; }
        [Key, Column(Order = 1)]
        public DateTime data { get; set; }
        public int horimetroinicial { get; set; }
        public int horimetrofinal { get; set; }
        public decimal hodometroinicial { get; set; }
        public decimal hodometrofinal { get; set; }
        public virtual Veiculos Veiculos { get; set; }

    }
}
