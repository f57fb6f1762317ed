/*
 * Maps tfs_projetos to an entity keyed by codigo whose collections hold the TfsNiveisTarefa and
 * TfsSprint rows with a matching codigoprojeto. deletado is an int column, so queries compare it
 * against a number rather than a bool.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    [Table("tfs_projetos")]
    public class TfsProjetos
    {
        [Key]
        public int codigo { get; set; }
        public string nome { get; set; }
        public int deletado { get; set; }

        public virtual ICollection<TfsNiveisTarefa> TfsNiveisTarefas { get; set; }
        public virtual ICollection<TfsSprint> TfsSprints { get; set; }
    }
}
