/*
 * Maps vinculacoes_registros: each row links one parent record to one child record under a
 * VinculacoesTabelas definition.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    [Table("vinculacoes_registros")]
    public class VinculacoesRegistros
    {
        [Key]
        public int codigo { get; set; }
        public int codigo_vinculacao { get; set; }
        /// <summary>
        /// Parent and child codes are stored together with copies of their descriptions.
        /// </summary>
        public int codigo_pai { get; set; }
        public string descricao_pai { get; set; }
        public int codigo_filho { get; set; }
        public string descricao_filho { get; set; }

        [ForeignKey("codigo_vinculacao")]
        public virtual VinculacoesTabelas VinculacoesTabelas { get; set; }
    }
}
