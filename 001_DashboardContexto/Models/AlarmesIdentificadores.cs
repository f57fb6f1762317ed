/*
 * Maps alarmes_identificadores, keyed by codigo, with descricao, sensor and device type, plus the
 * alarm descriptions that point to it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    [Table("alarmes_identificadores")]
    public class AlarmesIdentificadores
    {
        [Key]
        public Int32 codigo { get; set; }

        public String identificador { get; set; }

        public String descricao { get; set; }

        public Int32? codigotipodispositivo { get; set; }

        public String sensor { get; set; }

        /// <summary>
        /// Inverse of DescricaoAlarmesOperacao.AlarmesIdentificadores: it holds the descriptions
        /// whose codigoevento equals this codigo.
        /// </summary>
        public virtual ICollection<DescricaoAlarmesOperacao> DescricaoAlarmesOperacoes { get; set; }
    }
}
