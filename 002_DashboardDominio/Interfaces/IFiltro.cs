/*
 * Contract for a set of named filter fields, each holding up to two values, an operator and a
 * display name. It covers value checks, lookup, removal, listing and serialization to a string.
 */
using System;
using System.Collections.Generic;
using System.Web;

namespace Dashboard.Dominio.Interfaces
{
    public interface IFiltro
    {
        bool ContemValores();
        bool CampoContemValor(String campo);
        String PegarValorCampo(String campo);
        String PegarValor2Campo(String campo);
        String PegarTipoFiltro(String campo);
        String PegarNomeOperador(String filtro);
        String PegarNomeFiltro(String campo);
        void RemoveCampo(String campo);
        /// <summary>
        /// Only campo is required: both values default to null, and operador and nome default to
        /// empty text.
        /// </summary>
        void AddFiltro(String campo, String valor1 = null, String valor2 = null, String operador = "", String nome = "");
        String SerializarFiltro();
        List<String> PegarTodosFiltros();
    }
}
