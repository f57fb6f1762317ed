/*
 * Maps operacoes_vinculacoes_tabelas, a link row joining one Operacoes to one VinculacoesTabelas,
 * with an optional telemetry field and type.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    [Table("operacoes_vinculacoes_tabelas")]
    public class OperacoesVinculacoesTabelas
    {
        #region ATRIBUTOS

        [Key]
        public int codigo { get; set; }
        /// <summary>
        /// Both link codes are non-nullable ints, so every row needs an existing Operacoes and an
        /// existing VinculacoesTabelas.
        /// </summary>
        public int codigo_operacoes { get; set; }
        public int codigo_vinculacoes_tabelas { get; set; }
        public Nullable<int> campo_telemetria { get; set; }
        public Nullable<int> tipo { get; set; }

        #endregion

        #region RELACIONAMENTOS

        [ForeignKey("codigo_operacoes")]
        public virtual Operacoes Operacao { get; set; }

        [ForeignKey("codigo_vinculacoes_tabelas")]
        public virtual VinculacoesTabelas VinculacoesTabelas { get; set; }

        #endregion
    }
}
