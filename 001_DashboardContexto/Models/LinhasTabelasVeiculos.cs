/*
 * Maps linhas_tabelas_veiculos, linking one LinhasTabelas row to a vehicle for an optional start
 * and end time.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    [Table("linhas_tabelas_veiculos")]
    public class LinhasTabelasVeiculos
    {
        #region ATRIBUTOS

        [Key]
        public int codigo { get; set; }
        /// <summary>
        /// codigo_veiculo is nullable, so Veiculo may be absent while identificador_veiculo still
        /// carries text for the vehicle.
        /// </summary>
        public Nullable<int> codigo_veiculo { get; set; }
        public string identificador_veiculo { get; set; }
        /// <summary>
        /// A non-nullable int, so every row needs an existing LinhasTabelas. It pairs with
        /// LinhasTabelas.LinhasTabelasVeiculos.
        /// </summary>
        public int codigo_linha_tabela { get; set; }
        public Nullable<DateTime> data_hora_inicio { get; set; }
        public Nullable<DateTime> data_hora_fim { get; set; }

        #endregion

        #region RELACIONAMENTOS

        [ForeignKey("codigo_veiculo")]
        public virtual Veiculos Veiculo { get; set; }

        [ForeignKey("codigo_linha_tabela")]
        public virtual LinhasTabelas LinhaTabela { get; set; }

        #endregion
    }
}
