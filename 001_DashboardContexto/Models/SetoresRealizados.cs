/*
 * Maps setores_realizados, where each row is one run of a sector by a vehicle. It holds a start
 * time, an optional end time, the execution date and the driver. It also holds odometer and
 * hour-meter readings at start and end, and pacman counts. Its navigations reach the Setores,
 * Veiculos and Operacoes rows. SetoresAtivos and the Setores and Operacoes collections point back
 * here.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.Spatial;

namespace Dashboard.Contexto.Models
{
    [Table("setores_realizados")]
    public partial class SetoresRealizados
    {
        [Key]
        public int codigo { get; set; }
        /// <summary>
        /// codigosetor, codigooperacao and codigoempresa are nullable, so a run may lack a sector
        /// or an operation. codigoveiculo is required.
        /// </summary>
        public int? codigosetor { get; set; }
        public int? codigooperacao { get; set; }
        public int? codigoempresa { get; set; }
        public string agenda { get; set; }
        public int codigoveiculo { get; set; }
        public string controle { get; set; }
        public DateTime datahora_inicio { get; set; }
        /// <summary>
        /// datahora_fim is nullable, so a run can be stored before it has an end time.
        /// </summary>
        public DateTime? datahora_fim { get; set; }
        public DateTime data_execucao { get; set; }
        public int? status_abertura { get; set; }
        public int? codigo_setores_cumprimento { get; set; }
        public int? pacman_cumpridos { get; set; }
        public int? pacman_total { get; set; }
        public string motorista { get; set; }
        /// <summary>
        /// The readings come in start/end pairs: hodometro with hodometro_fim, and horimetro with
        /// horimetro_fim. All are nullable, so a difference needs both ends present.
        /// </summary>
        public int? hodometro { get; set; }
        public int? hodometro_fim { get; set; }
        public int? horimetro { get; set; }
        public int? horimetro_fim { get; set; }
        public int? vei_hod_hodometro { get; set; }
        public int? vei_hod_pulsos_acumulados { get; set; }
        public string chave_estrangeira { get; set; }
        public string status_homologacao { get; set; }
        public string tipo_apontamento { get; set; }
        public int? percurso_pacman_total { get; set; }
        public int? percurso_pacman_queimado { get; set; }

        [ForeignKey("codigosetor")]
        public virtual Setores Setores { get; set; }

        [ForeignKey("codigoveiculo")]
        public virtual Veiculos Veiculos { get; set; }

        [ForeignKey("codigooperacao")]
        public virtual Operacoes Operacoes { get; set; }
    }
}
