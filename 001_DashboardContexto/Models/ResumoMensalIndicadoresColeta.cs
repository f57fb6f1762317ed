/*
 * Maps resumo_mensal_indicadores_coleta, one monthly row of indicators per macro sector and
 * company. Most indicators come in a total, a first-period and a second-period column. Times,
 * hour-meter figures and counts are ints, kilometres and speeds are decimals, and every column is
 * non-nullable.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    [Table("resumo_mensal_indicadores_coleta")]
    public class ResumoMensalIndicadoresColeta
    {
        #region ATRIBUTOS

        /// <summary>
        /// Four Key attributes form a composite key in Column Order 0 to 3. Find must receive
        /// (macro_setor, mes, ano, codigoempresa) in that order, and one row exists per
        /// combination.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        public string macro_setor { get; set; }

        [Key]
        [Column(Order = 1)]
        public int mes { get; set; }

        [Key]
        [Column(Order = 2)]
        public int ano { get; set; }

        [Key]
        [Column(Order = 3)]
        public int codigoempresa { get; set; }
        /// <summary>
        /// nome_mes is stored separately from mes, and the class does not derive one from the
        /// other.
        /// </summary>
        public string nome_mes { get; set; }
        public int producao_total { get; set; }
        /// <summary>
        /// The total and period columns are separate values, and nothing here checks that the two
        /// periods add up to the total.
        /// </summary>
        public int producao_primeiro_periodo { get; set; }
        public int producao_segundo_periodo { get; set; }
        public int tempo_produtivo_total { get; set; }
        public int tempo_produtivo_primeiro_periodo { get; set; }
        public int tempo_produtivo_segundo_periodo { get; set; }
        public int tempo_improdutivo_total { get; set; }
        public int tempo_improdutivo_primeiro_periodo { get; set; }
        public int tempo_improdutivo_segundo_periodo { get; set; }
        public int tempo_total { get; set; }
        public int tempo_primeiro_periodo { get; set; }
        public int tempo_segundo_periodo { get; set; }
        public int horimetro_produtivo_total { get; set; }
        public int horimetro_produtivo_primeiro_periodo { get; set; }
        public int horimetro_produtivo_segundo_periodo { get; set; }
        public int horimetro_improdutivo_total { get; set; }
        public int horimetro_improdutivo_primeiro_periodo { get; set; }
        public int horimetro_improdutivo_segundo_periodo { get; set; }
        public int horimetro_total { get; set; }
        public int horimetro_primeiro_periodo { get; set; }
        public int horimetro_segundo_periodo { get; set; }
        /// <summary>
        /// The kilometre figures are decimal, unlike the int time and count columns, so mixing them
        /// in arithmetic yields decimal.
        /// </summary>
        public decimal km_produtivo_total { get; set; }
        public decimal km_produtivo_primeiro_periodo { get; set; }
        public decimal km_produtivo_segundo_periodo { get; set; }
        public decimal km_improdutivo_total { get; set; }
        public decimal km_improdutivo_primeiro_periodo { get; set; }
        public decimal km_improdutivo_segundo_periodo { get; set; }
        public decimal km_total { get; set; }
        public decimal km_primeiro_periodo { get; set; }
        public decimal km_segundo_periodo { get; set; }
        public int quantidade_total_viagens { get; set; }
        public int quantidade_total_viagens_primeiro_periodo { get; set; }
        public int quantidade_total_viagens_segundo_periodo { get; set; }
        public int quantidade_total_socorros { get; set; }
        public int quantidade_total_socorros_primeiro_periodo { get; set; }
        public int quantidade_total_socorros_segundo_periodo { get; set; }
        public int quantidade_total_paradas { get; set; }
        public int quantidade_total_paradas_primeiro_periodo { get; set; }
        public int quantidade_total_paradas_segundo_periodo { get; set; }
        public int tempo_total_paradas { get; set; }
        public int tempo_total_paradas_primeiro_periodo { get; set; }
        public int tempo_total_paradas_segundo_periodo { get; set; }
        /// <summary>
        /// If rows are merged, weighting each average by its sector count changes the result. For
        /// example, 30 over 2 sectors and 40 over 3 give (60+120)/5 = 36, not the plain mean of 35.
        /// </summary>
        public decimal velocidade_media_produtiva { get; set; }
        public decimal velocidade_media_improdutiva { get; set; }
        public int quantidade_setores_velocidade_media_produtiva { get; set; }
        public int quantidade_setores_velocidade_media_improdutiva { get; set; }

        #endregion
    }
}
