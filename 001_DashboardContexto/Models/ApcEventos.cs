/*
 * Maps apc_eventos: one vehicle reading with datahora, position, hodometro, horimetro, motorista,
 * terminal and address. It is tied to Veiculos by codigoveiculo and to its per-door counts in
 * ApcEventosInfDin.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    /// <summary>
    /// Controle de passagem
    /// </summary>
    [Table("apc_eventos")]
    public class ApcEventos
    {
        [Key]
        public Int32 codigo { get; set; }

        public Int32 codigoveiculo { get; set; }

        public DateTime datahora { get; set; }

        public Int32 latitude { get; set; }

        public Int32 longitude { get; set; }

        public String motorista { get; set; }

        public Int32 hodometro { get; set; }

        public Int32 horimetro { get; set; }

        /// <summary>
        /// totalpessoas is stored on the event itself. It is not summed here from the
        /// ApcEventosInfDin rows, so it may differ from their totals.
        /// </summary>
        public Int32 totalpessoas { get; set; }

        public String identificador_terminal { get; set; }

        public String terminal { get; set; }

        public String endereco { get; set; }

        public Int32? numero { get; set; }

        public String bairro { get; set; }

        public String cidade { get; set; }

        public String uf { get; set; }

        [ForeignKey("codigoveiculo")]
        public virtual Veiculos Veiculos { get; set; }

        /// <summary>
        /// Holds the ApcEventosInfDin rows whose codigo_apc_eventos equals this codigo, loaded
        /// lazily because it is virtual.
        /// </summary>
        public virtual ICollection<ApcEventosInfDin> ApcEventosInfDins { get; set; }
    }
}
