/*
 * Maps visitas: a visit of an optional vehicle to a Referencias entry, with entry and exit times,
 * coordinates and address.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    [Table("visitas")]
    public class Visitas
    {
        [Key]
        public int codigo { get; set; }
        public string tipo { get; set; }
        /// <summary>
        /// codigocliref is a non-nullable int, so every visit points at a Referencias row, while
        /// codigoveiculo may be null.
        /// </summary>
        public int codigocliref { get; set; }
        public int? codigoveiculo { get; set; }
        public int? latitude { get; set; }
        public int? longitude { get; set; }
        /// <summary>
        /// Entry and exit times are both nullable, so either may be absent.
        /// </summary>
        public DateTime? data_entrada { get; set; }
        public DateTime? data_saida { get; set; }
        public string descricao { get; set; }
        public string endereco { get; set; }
        public int? numero { get; set; }
        public string complemento { get; set; }
        public string cidade { get; set; }
        public string uf { get; set; }
        public string bairro { get; set; }
        
        [ForeignKey("codigoveiculo")]
        public virtual Veiculos Veiculos { get; set; }

        [ForeignKey("codigocliref")]
        public virtual Referencias Referencias { get; set; }
    }
}
