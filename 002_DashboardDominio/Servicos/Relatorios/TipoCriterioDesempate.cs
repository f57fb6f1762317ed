/*
 * Report tie-break criteria, each tagged with ReflectionOrderBy, which names a property and a
 * boolean flag.
 */
using Dashboard.Dominio.Infrastructure.Attributes;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public enum TipoCriterioDesempate
    {
        /// <summary>
        /// Values start at 1, so the default value of zero matches no member.
        /// </summary>
        [ReflectionOrderBy("HorasTrabalho", false)]
        HorasTrabalho = 1,
        [ReflectionOrderBy("QuantidadeConvocacoes", true)]
        QuantidadeConvocacoes = 2,
        [ReflectionOrderBy("QuantidadeAlarmes", true)]
        QuantidadeAlarmes = 3,
    }
}
