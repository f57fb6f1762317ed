/*
 * Maps veiculos_ultima_parada: one row per vehicle with a timestamp, integer latitude and
 * longitude, an address, and an optional reference client.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    [Table("veiculos_ultima_parada")]
    public class VeiculosUltimaParada
    {
        /// <summary>
        /// codigoveiculo is both primary key and foreign key to Veiculos, which makes this the
        /// dependent end of a one-to-one link.
        /// </summary>
        [Key]
        [ForeignKey("Veiculos")]
        public int codigoveiculo { get; set; }
        public int? codigoempresa { get; set; }
        public DateTime datahora { get; set; }
        public int latitude { get; set; }
        public int longitude { get; set; }
        public int? codigoclientereferencia { get; set; }
        public string clientereferencia { get; set; }
        public string endereco { get; set; }
        public int? numero { get; set; }
        public string bairro { get; set; }
        public string cidade { get; set; }
        public string uf { get; set; }

        public string tipo_cliente_refencia { get; set; }
        public virtual Veiculos Veiculos { get; set; }

        /// <summary>
        /// Optional link: codigoclientereferencia is nullable, and a null leaves Referencias unset
        /// while clientereferencia can still hold a name.
        /// </summary>
        [ForeignKey("codigoclientereferencia")]
        public virtual Referencias Referencias { get; set; }
    }
}
