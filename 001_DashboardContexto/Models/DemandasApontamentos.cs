/*
 * Maps the demandas_apontamentos table. Each row is one apontamento recorded against a demanda,
 * with its date, position, service codes, photo count and int flags. codigo_demanda links it to
 * its parent Demandas, whose DemandasApontamentos collection is the inverse. Its
 * DemandasApontamentosFotos collection holds the photos that name it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace Dashboard.Contexto.Models
{
    [Table("demandas_apontamentos")]
    public partial class DemandasApontamentos
    {
        /// <summary>
        /// These are the 1/0 values for demanda_fechada. The flag is repeated on this row, so it
        /// can be filtered without joining Demandas.
        /// </summary>
        public const int DEMANDA_FECHADA_SIM = 1;
        public const int DEMANDA_FECHADA_NAO = 0;

        /// <summary>
        /// These are the 1/0 values for servico_igual_fotos and sub_servico_igual_fotos, both plain
        /// int columns.
        /// </summary>
        public const int SERVICO_IGUAL_FOTOS_SIM = 1;
        public const int SERVICO_IGUAL_FOTOS_NAO = 0;

        public const int SUB_SERVICO_IGUAL_FOTOS_SIM = 1;
        public const int SUB_SERVICO_IGUAL_FOTOS_NAO = 0;

        [Key]
        public int codigo { get; set; }

        public int codigo_demanda { get; set; }
        public int codigo_fiscal { get; set; }
        /// <summary>
        /// Unlike the dates on Demandas, data is non-nullable, so every apontamento carries a
        /// timestamp. qtd_fotos stays nullable.
        /// </summary>
        public DateTime data { get; set; }
        public int? latitude { get; set; }
        public int? longitude { get; set; }
        public string endereco { get; set; }
        public string status { get; set; }
        public string observacao { get; set; }
        public int codigo_tipo_servico { get; set; }
        public int codigo_sub_tipo_servico { get; set; }
        public int? qtd_fotos { get; set; }
        public int servico_igual_fotos { get; set; }
        public int sub_servico_igual_fotos { get; set; }
        public int demanda_fechada { get; set; }

        [ForeignKey("codigo_demanda")]
        public virtual Demandas Demandas { get; set; }

        [ForeignKey("codigo_fiscal")]
        public virtual Fiscais Fiscal { get; set; }

        [ForeignKey("codigo_tipo_servico")]
        public virtual SelverenTipoServico TipoServico { get; set; }

        [ForeignKey("codigo_sub_tipo_servico")]
        public virtual SelverenSubTipoServico SubTipoServico { get; set; }

        public virtual ICollection<DemandasApontamentosFotos> DemandasApontamentosFotos { get; set; }
    }
}
