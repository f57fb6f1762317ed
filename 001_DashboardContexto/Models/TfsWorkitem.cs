/*
 * Maps tfs_workitem to one work item that must belong to a sprint and a task level and may be
 * assigned to a person. It carries its estimate, status and points gained or lost.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    [Table("tfs_workitem")]
    public class TfsWorkitem
    {
        [Key]
        public int codigo { get; set; }
        public int codigosprint { get; set; }
        /// <summary>
        /// Because codigopessoa is nullable, an item can be saved with no person, and TfsPessoas
        /// then stays null.
        /// </summary>
        public int? codigopessoa { get; set; }
        public string titulo { get; set; }
        public string descricao { get; set; }
        public decimal estimado { get; set; }
        public int codigonivel { get; set; }
        public int devolvido { get; set; }
        /// <summary>
        /// This is a separate column from TfsNiveisTarefa.porcentagemperda, so changing a level's
        /// value leaves items that are already stored unchanged.
        /// </summary>
        public decimal porcentagemperda { get; set; }
        public decimal? pontosperdidos { get; set; }
        public decimal? pontosganhos { get; set; }
        public string status { get; set; }
       

        [ForeignKey("codigosprint")]
        public virtual TfsSprint TfsSprint { get; set; }
        [ForeignKey("codigopessoa")]
        public virtual TfsPessoas TfsPessoas { get; set; }
        [ForeignKey("codigonivel")]
        public virtual TfsNiveisTarefa TfsNiveisTarefa { get; set; }

    }
}
