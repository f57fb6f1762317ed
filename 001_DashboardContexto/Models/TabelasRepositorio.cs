/*
 * Maps tabelas_repositorio. Each row records a value reported for a macro field by a device on a
 * vehicle. It also holds session, field and valid-value descriptors, a function, timestamps and
 * meter readings. Its only navigation is Veiculos, through codigoveiculo.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace Dashboard.Contexto.Models
{
    [Table("tabelas_repositorio")]
    public partial class TabelasRepositorio
    {
        [Key]
        public int codigo { get; set; }
        public int codigoveiculo { get; set; }
        public int codigodispositivo { get; set; }
        public int codigomacro { get; set; }
        public string descricao_macro { get; set; }
        public string versao { get; set; }
        public string crc { get; set; }
        public string sessao { get; set; }
        public string descricao_campo { get; set; }
        /// <summary>
        /// Position and flag values are kept as strings, while status_campo and status_valorvalido
        /// are nullable ints.
        /// </summary>
        public string posicao_campo { get; set; }
        public string tipo_flag_campo { get; set; }
        public int? status_campo { get; set; }
        public string descricao_valorvalido { get; set; }
        public string posicao_valorvalido { get; set; }
        public string tipo_flag_valorvalido { get; set; }
        public int? status_valorvalido { get; set; }
        public string valor { get; set; }
        public string id_funcao { get; set; }
        public string descricao_funcao { get; set; }
        public DateTime datahora { get; set; }
        public DateTime data_execucao { get; set; }
        public int? horimetro { get; set; }
        /// <summary>
        /// hodometro here is a double, unlike the int readings in SetoresRealizados; horimetro
        /// stays an int.
        /// </summary>
        public double? hodometro { get; set; }
        public int? vei_hod_hodometro { get; set; }
        public int? vei_hod_pulsos_acumulados { get; set; }
        public string chave_estrangeira { get; set; }
        public string tipo_apontamento { get; set; }
        /// <summary>
        /// origem is a non-nullable int here, whereas Demandas.origem is a string.
        /// </summary>
        public int origem { get; set; }

        [ForeignKey("codigoveiculo")]
        public virtual Veiculos Veiculos { get; set; }
    }
}
