/*
 * Maps tfs_niveis_tarefa to an entity keyed by codigo that holds a points range and a loss
 * percentage. A level may belong to one TfsProjetos row and lists the TfsWorkitem rows whose
 * codigonivel points to it.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    [Table("tfs_niveis_tarefa")]
    public class TfsNiveisTarefa
    {
        [Key]
        public int codigo { get; set; }
        public string nome { get; set; }
        public decimal pontosminimo { get; set; }
        /// <summary>
        /// Only the upper bound is nullable, so a level always has a minimum.
        /// </summary>
        public decimal? pontosmaximo { get; set; }
        public decimal porcentagemperda { get; set; }
        public int? codigoprojeto { get; set; }

        [ForeignKey("codigoprojeto")]
        public virtual TfsProjetos Projetos { get; set; }

        public virtual ICollection<TfsWorkitem> TfsWorkitems { get; set; }
    }
}
