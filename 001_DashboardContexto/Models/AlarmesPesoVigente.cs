/*
 * Maps alarmes_pesovigente: a peso and permitido for one alarm description, bounded by
 * data_vigencia and data_fim, with ativo as text.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    [Table("alarmes_pesovigente")]
    public class AlarmesPesoVigente
    {
        [Key]
        public Int32 codigo { get; set; }

        public Int32? codigoalarmeoperacao { get; set; }

        public DateTime? data_cadastro { get; set; }

        public DateTime? data_vigencia { get; set; }

        public DateTime? data_fim { get; set; }

        public Int32? peso { get; set; }

        public Decimal? permitido { get; set; }

        public String ativo { get; set; }

        /// <summary>
        /// Joined through codigoalarmeoperacao and forms the other side of
        /// DescricaoAlarmesOperacao.AlarmesPesoVigentes. A null code leaves this link empty.
        /// </summary>
        [ForeignKey("codigoalarmeoperacao")]
        public virtual DescricaoAlarmesOperacao DescricaoAlarmesOperacao { get; set; }
    }
}
