/*
 * Maps tipo_agrupamento: key codigo, descricao, identificador, an ativo text flag and a link to
 * Operacoes.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    [Table("tipo_agrupamento")]
    public class TipoAgrupamento
    {
        [Key]
        public int codigo { get; set; }
        public string descricao { get; set; }
        public string identificador { get; set; }
        public int? codigo_operacao { get; set; }
        public string ativo { get; set; }

        /// <summary>
        /// codigo_operacao is nullable, so the relation is optional and a null leaves Operacoes
        /// unset.
        /// </summary>
        [ForeignKey("codigo_operacao")]
        public virtual Operacoes Operacoes { get; set; }
    }
}
