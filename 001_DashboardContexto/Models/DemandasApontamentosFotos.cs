/*
 * Maps the demandas_apontamentos_fotos table, with one row per photo holding its date, position,
 * service codes and url. Each photo points to its apontamento through codigo_apontamento_demanda
 * and to its demanda through codigo_demanda. It therefore appears in the photo collections of both
 * parents.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace Dashboard.Contexto.Models
{
    [Table("demandas_apontamentos_fotos")]
    public partial class DemandasApontamentosFotos
    {
        public const int DEMANDA_FECHADA_SIM = 1;
        public const int DEMANDA_FECHADA_NAO = 0;

        [Key]
        public int codigo { get; set; }

        public DateTime data { get; set; }
        public int? latitude { get; set; }
        public int? longitude { get; set; }
        public string endereco { get; set; }
        public int codigo_tipo_servico { get; set; }
        public int codigo_sub_tipo_servico { get; set; }
        /// <summary>
        /// Both keys are non-nullable ints, so Entity Framework treats both relations as required.
        /// A photo row always names an apontamento and a demanda.
        /// </summary>
        public int codigo_apontamento_demanda { get; set; }
        public int codigo_demanda { get; set; }
        public string url { get; set; }
        public int demanda_fechada { get; set; }

        [ForeignKey("codigo_demanda")]
        public virtual Demandas Demandas { get; set; }

        [ForeignKey("codigo_apontamento_demanda")]
        public virtual DemandasApontamentos DemandasApontamentos { get; set; }

        [ForeignKey("codigo_tipo_servico")]
        public virtual SelverenTipoServico TipoServico { get; set; }

        [ForeignKey("codigo_sub_tipo_servico")]
        public virtual SelverenSubTipoServico SubTipoServico { get; set; }
    }
}
