/*
 * Maps setores_active rows from the setores_ativos table, linking a sector, vehicle and status on
 * an execution date to the SetoresRealizados row named by codigosetor_realizado.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace Dashboard.Contexto.Models
{
    [Table("setores_ativos")]
    public partial class SetoresAtivos
    {
        [Key]
        public int codigo { get; set; }
        /// <summary>
        /// codigosetor and codigoveiculo are plain ints with no navigation here. Only
        /// codigosetor_realizado is tied to an entity.
        /// </summary>
        public int codigosetor { get; set; }
        public int codigoveiculo { get; set; }
        public int codigostatus { get; set; }
        public DateTime data_execucao { get; set; }
        public int codigosetor_realizado { get; set; }

        [ForeignKey("codigosetor_realizado")]
        public virtual SetoresRealizados SetoresRealizados { get; set; }
    }
}
