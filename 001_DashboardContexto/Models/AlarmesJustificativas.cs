/*
 * Maps alarmes_justificativas as a plain lookup of descricao texts keyed by the integer codigo,
 * with no navigation links.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    [Table("alarmes_justificativas")]
    public class AlarmesJustificativas
    {
        [Key]
        public Int32 codigo { get; set; }

        public String descricao { get; set; }
    }
}
