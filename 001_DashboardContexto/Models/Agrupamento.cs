/*
 * Maps the agrupamento table to an entity linked to four telemetry collections.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    [Table("agrupamento")]
    public class Agrupamento
    {
        public Int32 codigo { get; set; }

        public Int32? codigo_tipo_telemtria { get; set; }

        public String descricao { get; set; }

        public DateTime? datahora { get; set; }

        /// <summary>
        /// The string identificador is the primary key, not the numeric codigo, so lookups and
        /// links by grouping go through this text value.
        /// </summary>
        [Key]
        public String identificador { get; set; }

        public virtual ICollection<TelemetriaHroa1> TelemetriaHroa1s { get; set; }

        public virtual ICollection<TelemetriaRoa1> TelemetriaRoa1s { get; set; }

        public virtual ICollection<TelemetriaHroa2> TelemetriaHroa2s { get; set; }

        public virtual ICollection<TelemetriaRoa2> TelemetriaRoa2s { get; set; }
    }
}
