/*
 * Maps tfs_pessoa_sprint, which links one TfsPessoas row to one TfsSprint row and stores a
 * capacidade value for that pair. Both foreign keys are non-nullable, so every row must name a
 * person and a sprint.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    [Table("tfs_pessoa_sprint")]
    public class TfsPessoaSprint
    {
        [Key]
        public int codigo { get; set; }
        public int codigopessoa { get; set; }
        public int codigosprint { get; set; }
        public decimal capacidade { get; set; }

        [ForeignKey("codigopessoa")]
        public virtual TfsPessoas Pessoa { get; set; }
        [ForeignKey("codigosprint")]
        public virtual TfsSprint Sprint { get; set; }

    }
}
