/*
 * Unit tests of Filtro, which parses the dashboard's JSON filter array (CAMPO, OPERADOR, VALOR1,
 * VALOR2, NOME per entry), lets fields be edited, and serializes the result again.
 */
using Dashboard.Dominio.ViewModel;
using Xunit;

namespace RelatorioIntegracao.Tests.Core
{
    public class FiltroTests
    {
        /// <summary>
        /// The four entries cover a range, a plain comparison, a date operator with empty values,
        /// and an entry with neither operator nor values.
        /// </summary>
        private const string Filtros =
            "[{\"CAMPO\":\"data\",\"OPERADOR\":\"entre\",\"VALOR1\":\"01/03/2026\",\"VALOR2\":\"31/03/2026\",\"NOME\":\"Data\"}," +
            "{\"CAMPO\":\"placa\",\"OPERADOR\":\"igual\",\"VALOR1\":\"ABC1234\",\"VALOR2\":null,\"NOME\":\"Placa\"}," +
            "{\"CAMPO\":\"periodo\",\"OPERADOR\":\"hoje\",\"VALOR1\":\"\",\"VALOR2\":\"\",\"NOME\":\"Periodo\"}," +
            "{\"CAMPO\":\"setor\",\"OPERADOR\":\"\",\"VALOR1\":\"\",\"VALOR2\":\"\",\"NOME\":\"Setor\"}]";

        [Fact]
        public void ReadsTheValuesAndOperatorsOfTheFiltrosJson()
        {
            var filtro = new Filtro(Filtros);

            // Field lookup ignores case: "DATA" finds the "data" entry.
            Assert.Equal("01/03/2026", filtro.PegarValorCampo("DATA"));
            Assert.Equal("31/03/2026", filtro.PegarValor2Campo("data"));
            Assert.Equal(Filtro.OPERADOR_ENTRE, filtro.PegarTipoFiltro("data"));
            Assert.Equal("Entre", filtro.PegarNomeOperador("data"));
            Assert.Equal("Placa", filtro.PegarNomeFiltro("placa"));
            // An absent field reads as null, not as an empty string.
            Assert.Null(filtro.PegarValorCampo("motorista"));
            // Fields are listed in the order of the JSON array.
            Assert.Equal(new[] { "data", "placa", "periodo", "setor" }, filtro.PegarTodosFiltros());
        }

        [Fact]
        public void DateOperatorsCountAsAValueWithoutValor1()
        {
            var filtro = new Filtro(Filtros);

            // "periodo" counts as filled even though VALOR1 is empty, because its operator is a
            // date operator. "setor" has no operator and no values, so it does not count.
            Assert.True(filtro.CampoContemValor("periodo"));
            Assert.True(filtro.CampoContemValor("placa"));
            Assert.False(filtro.CampoContemValor("setor"));
            Assert.True(filtro.ContemValores());
        }

        [Fact]
        public void AnEmptyOrBlankFiltrosHoldsNoFilter()
        {
            // An empty string and an empty array both parse to no filters, without throwing.
            Assert.Empty(new Filtro("").PegarTodosFiltros());
            Assert.Empty(new Filtro("[]").PegarTodosFiltros());
            Assert.False(new Filtro("[]").ContemValores());
        }

        [Fact]
        public void AddFiltroReplacesAFieldAndKeepsItsNameUnlessANewOneIsGiven()
        {
            var filtro = new Filtro(Filtros);

            // Replacing "placa" with a null name keeps "Placa" as its name, while the new
            // "motorista" field takes the name it is given.
            filtro.AddFiltro("placa", "XYZ9876", null, Filtro.OPERADOR_DIFERENTE);
            filtro.AddFiltro("motorista", "12", null, Filtro.OPERADOR_IGUAL, "Motorista");
            filtro.RemoveCampo("setor");

            Assert.Equal("XYZ9876", filtro.PegarValorCampo("placa"));
            Assert.Equal(Filtro.OPERADOR_DIFERENTE, filtro.PegarTipoFiltro("placa"));
            Assert.Equal("Placa", filtro.PegarNomeFiltro("placa"));
            // A round trip through SerializarFiltro keeps the added field.
            Assert.Equal("12", new Filtro(filtro.SerializarFiltro()).PegarValorCampo("motorista"));
            // The added field goes to the end, and the removed one disappears from the list.
            Assert.Equal(new[] { "data", "placa", "periodo", "motorista" }, filtro.PegarTodosFiltros());
        }
    }
}
