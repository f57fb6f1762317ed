/*
 * Maps the pontos_parada table. Each row is a vehicle stop with an arrival and an optional
 * departure, plus copied vehicle, driver and operation text, a position and an address. It links
 * to Veiculos through codigo_veiculo. It offers two Referencias navigations, one for the matched
 * reference client and one for the nearest one.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace Dashboard.Contexto.Models
{
    [Table("pontos_parada")]
    public partial class PontosParada
    {
        [Key]
        public int codigo { get; set; }
        /// <summary>
        /// codigo_veiculo drives the Veiculos navigation below. descricao_veiculo, placa and chassi
        /// keep the vehicle text on the stop row itself.
        /// </summary>
        public int codigo_veiculo { get; set; }
        public int? codigoempresa { get; set; }
        public string descricao_veiculo { get; set; }
        public string placa { get; set; }
        public string chassi { get; set; }
        public string motorista { get; set; }
        public DateTime chegada { get; set; }
        /// <summary>
        /// saida is nullable, so a stop can be stored before it has a departure time.
        /// </summary>
        public DateTime? saida { get; set; }
        public string operacao { get; set; }
        public string grupo_controle { get; set; }
        public int latitude { get; set; }
        public int longitude { get; set; }
        public int? codigo_cliente_referencia { get; set; }
        public string nome_cliente_referencia { get; set; }
        /// <summary>
        /// The _perto fields form a second reference set with its own distance. Both client codes
        /// are nullable, so either reference may be absent.
        /// </summary>
        public int? codigo_cliente_referencia_perto { get; set; }
        public string nome_cliente_referencia_perto { get; set; }
        public decimal? distancia_cliente_referencia_perto { get; set; }
        public string endereco { get; set; }
        public int? numero { get; set; }
        public string bairro { get; set; }
        public string cidade { get; set; }
        public string uf { get; set; }

        [ForeignKey("codigo_veiculo")]
        public virtual Veiculos Veiculos { get; set; }

        /// <summary>
        /// Both navigations share the type Referencias. This class gives neither of them a
        /// ForeignKey attribute.
        /// </summary>
        public virtual Referencias Referencia { get; set; }

        public virtual Referencias ReferenciaProxima { get; set; }
    }
}
