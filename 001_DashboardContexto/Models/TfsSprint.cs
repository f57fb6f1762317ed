/*
 * Maps tfs_sprint to one sprint of a required project, with its dates, duration, release text and
 * total capacity. Its collections list the per-person capacities and work items that refer to it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    [Table("tfs_sprint")]
    public class TfsSprint
    {
        [Key]
        public int codigo { get; set; }
        public int codigoprojeto { get; set; }
        public string nome { get; set; }
        public DateTime datainicio { get; set; }
        public DateTime datafim { get; set; }
        /// <summary>
        /// duracao and capacidadetotal are stored as columns, and this class does not derive them
        /// from the dates or from per-person capacidade.
        /// </summary>
        public int duracao { get; set; }
        public string sprint_release { get; set; }
        public decimal capacidadetotal { get; set; }

        [ForeignKey("codigoprojeto")]
        public virtual TfsProjetos TfsProjetos { get; set; }

        public virtual ICollection<TfsPessoaSprint> TfsPessoaSprint { get; set; }
        public virtual ICollection<TfsWorkitem> TfsWorkitem { get; set; }
    }
}
