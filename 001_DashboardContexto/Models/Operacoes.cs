/*
 * Maps the operacoes table: a described operation that can optionally be tied to a company. It
 * mainly serves as the principal end of many relationships. Its virtual collections list realized
 * sectors, grouping types, link tables, original line tables, and the telemetry and alarm rows of
 * several families. SetoresRealizados, for one, is filled from rows whose codigooperacao equals
 * this codigo.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace Dashboard.Contexto.Models
{
    [Table("operacoes")]
    public partial class Operacoes
    {
        [Key]
        public int codigo { get; set; }
        public string descricao { get; set; }
        /// <summary>
        /// codigoempresa is nullable, so an operation need not belong to a company.
        /// </summary>
        public int? codigoempresa { get; set; }
        /// <summary>
        /// apagado and visivel are strings, not booleans. Setores treats an apagado of exactly "T"
        /// as deleted, but this class applies no such rule.
        /// </summary>
        public string apagado { get; set; }
        public string visivel { get; set; }

        /// <summary>
        /// This is the inverse of SetoresRealizados.Operacoes, matched through its nullable
        /// codigooperacao. A realized sector with no operation appears in no collection here.
        /// </summary>
        public virtual ICollection<SetoresRealizados> SetoresRealizados { get; set; }

        public virtual ICollection<TipoAgrupamento> TipoAgrupamentos { get; set; }

        public virtual ICollection<AlarmesHroa1Telemetria> AlarmesHroa1Telemetrias { get; set; }

        public virtual ICollection<AlarmesHroa2Telemetria> AlarmesHroa2Telemetrias { get; set; }

        public virtual ICollection<AlarmesHromTelemetria> AlarmesHromTelemetrias { get; set; }

        public virtual ICollection<AlarmesHroTelemetria> AlarmesHroTelemetrias { get; set; }

        public virtual ICollection<AlarmesRoa1Telemetria> AlarmesRoa1Telemetrias { get; set; }

        public virtual ICollection<AlarmesRoa2Telemetria> AlarmesRoa2Telemetrias { get; set; }

        public virtual ICollection<AlarmesRomTelemetria> AlarmesRomTelemetrias { get; set; }

        public virtual ICollection<AlarmesRoTelemetria> AlarmesRoTelemetrias { get; set; }

        public virtual ICollection<TelemetriaHro> TelemetriaHros { get; set; }

        public virtual ICollection<TelemetriaHroa1> TelemetriaHroa1s { get; set; }

        public virtual ICollection<TelemetriaHroa2> TelemetriaHroa2s { get; set; }

        public virtual ICollection<TelemetriaHrom> TelemetriaHroms { get; set; }

        public virtual ICollection<TelemetriaRo> TelemetriaRos { get; set; }

        public virtual ICollection<TelemetriaRoa1> TelemetriaRoa1s { get; set; }

        public virtual ICollection<TelemetriaRoa2> TelemetriaRoa2s { get; set; }

        public virtual ICollection<TelemetriaRom> TelemetriaRoms { get; set; }

        public virtual ICollection<OperacoesVinculacoesTabelas> OperacoesVinculacoesTabelas { get; set; }

        public virtual ICollection<LinhasTerminaisOriginais> LinhasTerminaisOriginais { get; set; }

        public virtual ICollection<LinhasTabelasOriginais> LinhasTabelasOriginais { get; set; }
    }
}
