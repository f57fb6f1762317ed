/*
 * Maps apc_eventos_inf_din: per-door qtdeentrada and qtdesaida counts belonging to one ApcEventos
 * row.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    /// <summary>
    /// Controle de passagem - entradas e saídas por porta
    /// </summary>
    [Table("apc_eventos_inf_din")]
    public class ApcEventosInfDin
    {
        [Key]
        public Int32 codigo { get; set; }

        public Int32 codigo_apc_eventos { get; set; }

        public String porta { get; set; }

        public Int32 qtdeentrada { get; set; }

        public Int32 qtdesaida { get; set; }

        /// <summary>
        /// codigo_apc_eventos is non-nullable, so every row needs a parent event and shows up in
        /// that event's ApcEventosInfDins.
        /// </summary>
        [ForeignKey("codigo_apc_eventos")]
        public virtual ApcEventos ApcEventos { get; set; }
    }
}
