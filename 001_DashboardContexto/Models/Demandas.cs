/*
 * Maps one row of the demandas table to an Entity Framework entity. Each row is a service request
 * with location codes, dates, counters and int flags. Each codigo_* int is paired with a virtual
 * navigation through a ForeignKey attribute that names it. The two collections hold the
 * apontamentos and photos that point back here through codigo_demanda. Because the navigations are
 * virtual, Entity Framework can load them lazily the first time they are read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace Dashboard.Contexto.Models
{
    [Table("demandas")]
    public partial class Demandas
    {
        /// <summary>
        /// The int column demanda_fechada holds these values: SIM is 1 and NAO is 0. Compare
        /// against these names rather than bare numbers.
        /// </summary>
        public const int DEMANDA_FECHADA_SIM = 1;
        public const int DEMANDA_FECHADA_NAO = 0;

        /// <summary>
        /// The same 1/0 convention applies to servico_igual_apontamentos and, below, to
        /// sub_servico_igual_apontamentos. Both are plain int columns, so any other stored number
        /// matches neither constant.
        /// </summary>
        public const int SERVICO_IGUAL_APONTAMENTOS_SIM = 1;
        public const int SERVICO_IGUAL_APONTAMENTOS_NAO = 0;

        public const int SUB_SERVICO_IGUAL_APONTAMENTOS_SIM = 1;
        public const int SUB_SERVICO_IGUAL_APONTAMENTOS_NAO = 0;

        [Key]
        public int codigo { get; set; }

        /// <summary>
        /// These codes are non-nullable ints, so Entity Framework treats each matching navigation
        /// below as required. A value of 0 is still a value, not an absent link.
        /// </summary>
        public int codigo_macro_setor { get; set; }
        public int codigo_setor { get; set; }
        public int codigo_regiao { get; set; }
        public int codigo_bairro { get; set; }
        public int codigo_fiscal { get; set; }
        public int codigo_tipo_servico { get; set; }
        public int codigo_sub_tipo_servico { get; set; }
        public int codigo_responsavel { get; set; }
        public string nome_solicitante { get; set; }
        public string observacao { get; set; }
        /// <summary>
        /// All three dates are nullable, so a request can exist before it is assigned or closed.
        /// tempo_total and the counts are nullable too, so readers must handle null rather than
        /// assume 0.
        /// </summary>
        public DateTime? data_abertura { get; set; }
        public DateTime? data_atribuido { get; set; }
        public DateTime? data_fechamento { get; set; }
        public string mes { get; set; }
        public string prioridade { get; set; }
        public int? latitude { get; set; }
        public int? longitude { get; set; }
        public string endereco { get; set; }
        public string status { get; set; }
        public int? tempo_total { get; set; }
        public int? qtd_apontamentos { get; set; }
        public int? qtd_fotos { get; set; }
        public int servico_igual_apontamentos { get; set; }
        public int sub_servico_igual_apontamentos { get; set; }
        public string servico_regiao { get; set; }
        public string origem { get; set; }
        public int demanda_fechada { get; set; }
        public string dia_semana { get; set; }

        /// <summary>
        /// ForeignKey ties this navigation to the codigo_macro_setor property above. The same
        /// pattern repeats for each navigation below.
        /// </summary>
        [ForeignKey("codigo_macro_setor")]
        public virtual SelverenMacroSetores MacroSetor { get; set; }

        [ForeignKey("codigo_setor")]
        public virtual SelverenSetores Setor { get; set; }

        [ForeignKey("codigo_regiao")]
        public virtual SelverenRegioes Regiao { get; set; }

        [ForeignKey("codigo_bairro")]
        public virtual SelverenBairros Bairro { get; set; }

        [ForeignKey("codigo_fiscal")]
        public virtual Fiscais Fiscal { get; set; }

        [ForeignKey("codigo_tipo_servico")]
        public virtual SelverenTipoServico TipoServico { get; set; }

        [ForeignKey("codigo_sub_tipo_servico")]
        public virtual SelverenSubTipoServico SubTipoServico { get; set; }

        [ForeignKey("codigo_responsavel")]
        public virtual Usuarios Responsavel { get; set; }

        /// <summary>
        /// This is the inverse side of DemandasApontamentos.Demandas and is filled with the rows
        /// whose codigo_demanda equals this codigo.
        /// </summary>
        public virtual ICollection<DemandasApontamentos> DemandasApontamentos { get; set; }

        /// <summary>
        /// A photo row carries both codigo_demanda and codigo_apontamento_demanda. So photos reach
        /// a demanda both directly here and through each apontamento's own photo collection.
        /// </summary>
        public virtual ICollection<DemandasApontamentosFotos> DemandasApontamentosFotos { get; set; }
    }
}
