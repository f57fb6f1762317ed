/*
 * Maps linhas_motoristas: each row is a driver entry with planned entry and exit times, tied to
 * one LinhasTabelas row.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    [Table("linhas_motoristas")]
    public class LinhasMotoristas
    {
        #region ATRIBUTOS

        [Key]
        public int codigo { get; set; }
        public int codigo_linhas_tabelas { get; set; }
        public string identificador_motorista { get; set; }
        public DateTime entrada_prevista { get; set; }
        public string descricao_motorista { get; set; }
        public DateTime saida_prevista { get; set; }

        #endregion

        #region RELACIONAMENTOS

        /// <summary>
        /// codigo_linhas_tabelas is a non-nullable int, so every row must point at an existing
        /// LinhasTabelas. This navigation pairs with the LinhasTabelas.LinhasMotoristas collection.
        /// </summary>
        [ForeignKey("codigo_linhas_tabelas")]
        public virtual LinhasTabelas LinhaTabela { get; set; }

        #endregion
    }
}
