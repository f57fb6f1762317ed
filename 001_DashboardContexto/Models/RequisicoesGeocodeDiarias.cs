/*
 * Maps requisicoes_geocode_diarias, one request count (quantidade) per dia, keyed by codigo.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    [Table("requisicoes_geocode_diarias")]
    public class RequisicoesGeocodeDiarias
    {
        #region ATRIBUTOS

        [Key]
        public int codigo { get; set; }
        /// <summary>
        /// dia is a DateTime, so lookups for a day must match its time part too.
        /// </summary>
        public DateTime dia { get; set; }
        public int quantidade { get; set; }

        #endregion
    }
}
