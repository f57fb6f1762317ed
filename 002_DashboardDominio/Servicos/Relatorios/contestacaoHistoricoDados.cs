/*
 * Plain data holder with no logic: one history entry linked by Codigo_Contestacao, with its date,
 * observation text, user and operator details.
 */
using System;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class contestacaoHistoricoDados
    {
        public int Codigo { get; set; }

        public DateTime Data_Cadastro { get; set; }

        public int Codigo_Contestacao { get; set; }

        public string Observacao { get; set; }

        public string Responsavel { get; set; }

        public string Operador { get; set; }

        public int Codigo_Usuario { get; set; }

        /// <summary>
        /// Nullable, so an entry may carry no justification code at all.
        /// </summary>
        public int? Justificativa { get; set; }

        public string DescricaoJustificativa { get; set; }

        public string NomeUsuario { get; set; }
    }
}
