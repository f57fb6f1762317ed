/*
 * Maps viagem_coleta_ocupacao: each row records a vehicle's trip in a sector, with occupancy and
 * completion readings at its start and end and an execution date.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Contexto.Models
{
    [Table("viagem_coleta_ocupacao")]
    public class ViagemColetaOcupacao
    {
        [Key]
       public int CODIGO { get; set; }
       public int CODIGO_SETOR { get; set; }
       public int CODIGO_VEICULO { get; set; }
       /// <summary>
       /// Start and end times are nullable, while DATA_EXECUCAO always holds a value.
       /// </summary>
       public DateTime? DATA_INICIO { get; set; }
       public DateTime? DATA_FIM { get; set; }
       public int OCUPACAO_INICIO { get; set; }
       public int OCUPACAO_FIM { get; set; }
       public int CUMPRIMENTO_INICIO { get; set; }
       public int CUMPRIMENTO_FIM { get; set; }
        
       public Setores SETOR { get; set; }
       public DateTime DATA_EXECUCAO { get; set; }
    }
}
