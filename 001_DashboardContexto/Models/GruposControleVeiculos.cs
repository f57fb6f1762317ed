/*
 * Maps grupos_controle_veiculos, where each row ties vehicle, operation, company, device or alarm
 * codes to a codigogrupocontrole. Every code is nullable, so a row may fill only some of them.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    [Table("grupos_controle_veiculos")]
    public class GruposControleVeiculos
    {
        [Key]
        public Int32 codigo { get; set; }

        public Int32? codigogrupocontrole { get; set; }

        public Int32? codigoveiculo { get; set; }

        public Int32? codigooperacao { get; set; }

        public Int32? codigoempresa { get; set; }

        public Int32? codigodispositivo { get; set; }

        /// <summary>
        /// codigooperacoes is a separate column from codigooperacao; only codigooperacao drives the
        /// Operacoes navigation.
        /// </summary>
        public Int32? codigooperacoes { get; set; }

        public Int32? codigoalarmes { get; set; }

        /// <summary>
        /// Both links use nullable codes, so either navigation stays null when its code is missing.
        /// </summary>
        [ForeignKey("codigoveiculo")]
        public virtual Veiculos Veiculos { get; set; }

        [ForeignKey("codigooperacao")]
        public virtual Operacoes Operacoes { get; set; }
    }
}
