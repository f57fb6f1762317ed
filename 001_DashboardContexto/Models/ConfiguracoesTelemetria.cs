/*
 * Maps configuracao_telemetria, keyed by codigo rather than company, so one codigoempresa can own
 * several descricao rows, each with a text ativo flag.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    [Table("configuracao_telemetria")]
    public class ConfiguracoesTelemetria
    {
        [Key]
        public Int32 codigo { get; set; }

        public Int32 codigoempresa { get; set; }

        public String descricao { get; set; }

        public String ativo { get; set; }
    }
}
