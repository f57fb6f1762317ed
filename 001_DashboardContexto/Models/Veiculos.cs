/*
 * Maps the veiculos table, a hub for vehicle data: identifier, description, plate, chassis, type
 * and company columns plus inverse navigations to calibration, last stop, stop points, lines,
 * alarm, telemetry, hour meter, distance, group and visit rows. Each navigation is virtual so
 * Entity Framework can override it, and apart from the last stop the foreign keys sit on the
 * dependent types.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    [Table("veiculos")]
    public class Veiculos
    {
        [Key]
        public int codigo { get; set; }
        public string identificador { get; set; }
        public string descricao { get; set; }
        public string placa { get; set; }
        public string chassi { get; set; }
        /// <summary>
        /// apagado is a text flag rather than a bool, and codigoempresa below may be null.
        /// </summary>
        public string apagado { get; set; }
        public string tipo_veiculo { get; set; }
        public int? codigoempresa { get; set; }

        public virtual ICollection<ApcEventos> ApcEventos { get; set; }

        /// <summary>
        /// History of calibration factors; each VeiculosFatorCalibragem row carries codigoveiculo
        /// and an optional timestamp.
        /// </summary>
        public virtual ICollection<VeiculosFatorCalibragem> VeiculosFatorCalibragem { get; set; }

        /// <summary>
        /// A single reference, not a collection: VeiculosUltimaParada uses codigoveiculo as both
        /// key and foreign key, so each vehicle has at most one such row.
        /// </summary>
        public virtual VeiculosUltimaParada VeiculosUltimaParada { get; set; }
        public virtual ICollection<PontosParada> PontosParada { get; set; }
        public virtual ICollection<LinhasTerminais> LinhasTerminais { get; set; }
        /// <summary>
        /// Eight alarm collections, then eight telemetry collections, one per Hro and Ro variant;
        /// they differ only in element type.
        /// </summary>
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

        /// <summary>
        /// Per-day hour meter and odometer rows, keyed by vehicle and date.
        /// </summary>
        public virtual ICollection<VeiculosHorimetro> VeiculosHorimetro { get; set; }
        public virtual ICollection<DistanciaPercorridaDiaVeiculo> DistanciaPercorridaDiaVeiculo { get; set; }
        
        public virtual ICollection<GruposControleVeiculos> GruposControleVeiculos { get; set; }
        public virtual ICollection<Visitas> Visitas { get; set; }
        public virtual ICollection<LinhasTerminaisOriginais> LinhasTerminaisOriginais { get;  set; }
    }
}
