/*
 * Maps descricaoalarmesoperacao, the row that codigoalarme points to in all eight
 * alarmes_*_telemetria entities and that codigoalarmeoperacao points to in AlarmesPesoVigente. It
 * keeps back-collections for each of them and links forward to AlarmesIdentificadores through
 * codigoevento.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    /// <summary>
    /// Descrição dos alarmes de operação
    /// </summary>
    [Table("descricaoalarmesoperacao")]
    public class DescricaoAlarmesOperacao
    {
        [Key]
        public Int32 codigo { get; set; }

        public String descricao { get; set; }

        public String telemetria { get; set; }

        public String toleranciaquantidade { get; set; }

        public String identificador { get; set; }

        /// <summary>
        /// Nullable, so a description can exist with no AlarmesIdentificadores entry. In that case
        /// the navigation stays null.
        /// </summary>
        public Int32? codigoevento { get; set; }

        public String configuradopararelatorio { get; set; }

        [ForeignKey("codigoevento")]
        public virtual AlarmesIdentificadores AlarmesIdentificadores { get; set; }

        public virtual ICollection<AlarmesPesoVigente> AlarmesPesoVigentes { get; set; }

        /// <summary>
        /// Each of these virtual collections holds the rows of one telemetry table whose
        /// codigoalarme equals this codigo. They load lazily when proxies are enabled, so iterating
        /// many descriptions can issue one query per collection.
        /// </summary>
        public virtual ICollection<AlarmesHroa1Telemetria> AlarmesHroa1Telemetrias { get; set; }

        public virtual ICollection<AlarmesHroa2Telemetria> AlarmesHroa2Telemetrias { get; set; }

        public virtual ICollection<AlarmesHromTelemetria> AlarmesHromTelemetrias { get; set; }

        public virtual ICollection<AlarmesHroTelemetria> AlarmesHroTelemetrias { get; set; }

        public virtual ICollection<AlarmesRoa1Telemetria> AlarmesRoa1Telemetrias { get; set; }

        public virtual ICollection<AlarmesRoa2Telemetria> AlarmesRoa2Telemetrias { get; set; }

        public virtual ICollection<AlarmesRomTelemetria> AlarmesRomTelemetrias { get; set; }

        public virtual ICollection<AlarmesRoTelemetria> AlarmesRoTelemetrias { get; set; }
    }
}
