/*
 * Maps the motoristas table: a driver with nome and matricula, keyed by codigo together with
 * codigoempresa. It exposes the telemetry and alarm rows that point to it.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace Dashboard.Contexto.Models
{
    [Table("motoristas")]
    public partial class Motoristas
    {
        /// <summary>
        /// This is a composite key, so codigo is unique only within codigoempresa. Column Order
        /// fixes the key sequence as codigo then codigoempresa, and any foreign key to this table
        /// must follow that order.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        public string codigo { get; set; }

        [Key]
        [Column(Order = 1)]
        public int codigoempresa { get; set; }

        public string nome { get; set; }
        public string matricula { get; set; }

        public virtual ICollection<AlarmesHromTelemetria> AlarmesHromTelemetrias { get; set; }

        public virtual ICollection<AlarmesRomTelemetria> AlarmesRomTelemetrias { get; set; }

        public virtual ICollection<TelemetriaHrom> TelemetriaHroms { get; set; }

        public virtual ICollection<TelemetriaRom> TelemetriaRoms { get; set; }
    }
}
