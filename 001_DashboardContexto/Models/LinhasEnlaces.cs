/*
 * Maps one row of linhas_enlaces as a flat record, keyed by codigo, with nullable integer,
 * date-time and text columns and no navigation properties.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    /// <summary>
    /// The Table attribute fixes the table name, so EF does not derive it from the class name.
    /// </summary>
    [Table("linhas_enlaces")]
    public class LinhasEnlaces
    {
        #region ATRIBUTOS

        /// <summary>
        /// Under EF convention a single integer key is treated as store-generated unless configured
        /// otherwise, so new rows normally leave codigo at zero.
        /// </summary>
        [Key]
        public int codigo { get; set; }
        /// <summary>
        /// codigolinha and the two group-entity codes below are plain nullable integers with no
        /// navigation property, so any join on them has to be written explicitly in queries.
        /// </summary>
        public Nullable<int> codigolinha { get; set; }
        public Nullable<int> codigogrupoentidadeini { get; set; }
        public Nullable<int> codigogrupoentidadefim { get; set; }
        public string identificador { get; set; }
        public string descricao { get; set; }
        public Nullable<int> distanciatotal { get; set; }
        public string apagado { get; set; }
        /// <summary>
        /// The four tolerances are nullable DateTime values rather than TimeSpan, so any arithmetic
        /// on them works with date-time values.
        /// </summary>
        public Nullable<System.DateTime> tolerancia_cheg_adiantada { get; set; }
        public Nullable<System.DateTime> tolerancia_cheg_atrasada { get; set; }
        public Nullable<System.DateTime> tolerancia_saida_adiantada { get; set; }
        public Nullable<System.DateTime> tolerancia_saida_atrasada { get; set; }
        public Nullable<int> distancia_afastamento { get; set; }
        public Nullable<int> compressao_entrada_ativa { get; set; }
        public Nullable<int> compressao_entrada_inativa { get; set; }
        public Nullable<int> compressao_saida { get; set; }
        public Nullable<int> terminal_saida { get; set; }
        /// <summary>
        /// vigencia_de and vigencia_ate are independent nullable values, and the class itself does
        /// not relate one to the other.
        /// </summary>
        public Nullable<System.DateTime> vigencia_de { get; set; }
        public Nullable<System.DateTime> vigencia_ate { get; set; }
        public string identificador_guid { get; set; }
        public string plataforma { get; set; }
        public string ativo { get; set; }
        public Nullable<System.DateTime> data_finalizado { get; set; }
        public Nullable<int> codigo_usuario { get; set; }
        public Nullable<int> compressao_entrada { get; set; }
        public Nullable<int> num_pacotes_acumular_tempo_r { get; set; }

        #endregion
    }
}
