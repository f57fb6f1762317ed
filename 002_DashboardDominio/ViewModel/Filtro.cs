/*
 * Keeps a user's filter state as a list of string dictionaries, one per field, which round-trips
 * through JSON. Each entry holds the keys CAMPO, OPERADOR, VALOR1, VALOR2 and NOME. AddFiltro
 * creates or overwrites entries, RemoveCampo deletes them, and the Pegar methods read values back.
 * The Pegar lookups match any value in an entry after trimming and ignoring case, while AddFiltro,
 * RemoveCampo and CampoContemValor match exactly. The constants give the operator, type and lock
 * codes stored in entries, and field names matching the FiltroDisponivel properties.
 */
using Dashboard.Dominio.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Dashboard.Dominio.ViewModel
{
    public class Filtro : IFiltro
    {

        #region Enums
        public const string OPERADOR_IGUAL = "igual";
        public const string OPERADOR_DIFERENTE = "diferente";
        public const string OPERADOR_CONTEM = "contem";
        public const string OPERADOR_LISTA = "lista";
        public const string OPERADOR_MAIOR = "maior";
        public const string OPERADOR_MENOR = "menor";
        public const string OPERADOR_ENTRE = "entre";
        public const string OPERADOR_HOJE = "hoje";//DATAS
        public const string OPERADOR_ONTEM = "ontem";
        public const string OPERADOR_SEMANA = "semana";
        public const string OPERADOR_MES = "mes";
        public const string OPERADOR_ANO = "ano";
        public const string OPERADOR_ULTIMOS = "ultimos";
        public const string OPERADOR_ULTIMAS_HORAS = "horas";
        public const string OPERADOR_ULTIMOS_MINUTOS = "minutos";
        //GENERICOS
        public const string OPERADOR_SELECIONAR = "selecionar";
        //TIPOS
        public const string TIPO_DATA = "data";
        public const string TIPO_DATAHORA = "datahora";
        public const string TIPO_STRING = "texto";
        public const string TIPO_INT = "numero";
        public const string TIPO_TIME = "tempo";
        //SEGURANÇA
        public const string BLOQUEADO = "1"; //O USUÁRIO NÃO PODE INTERFERIR NESSES TIPOS DE FILTROS
        public const string OBRIGATORIO = "2"; //DIFERENÇA DO BLOQUEADO É QUE NÃO PODE REMOVER O FILTRO 
        public const string DESBLOQUEADO = "0";
        //CAMPOS
        public const string CAMPO_CAMPO = "CAMPO";
        public const string CAMPO_NOMEAMIGAVEL = "NOMEAMIGAVEL";
        public const string CAMPO_TIPO = "TIPO";
        public const string CAMPO_FILTRAR = "FILTRAR";
        public const string CAMPO_OPERADORES = "OPERADORES";

        #endregion

        /// <summary>
        /// One dictionary per field; VALOR1 and VALOR2 may be null, since AddFiltro stores them as
        /// given.
        /// </summary>
        private List<Dictionary<string, string>> _filtro;
        /// <summary>
        /// Display labels per operator code; the hours and minutes labels keep a {0} placeholder,
        /// which PegarNomeOperador returns unfilled.
        /// </summary>
        private Dictionary<string, string> NOMES_OPERADORES = new Dictionary<string, string>()
        {
            {OPERADOR_IGUAL, "Igual"}, 
            {OPERADOR_DIFERENTE, "Diferente"}, 
            {OPERADOR_CONTEM, "Contém"}, 
            {OPERADOR_LISTA, "Lista"}, 
            {OPERADOR_MAIOR, "Maior que"}, 
            {OPERADOR_MENOR, "Menor que"}, 
            {OPERADOR_ENTRE, "Entre"}, 
            {OPERADOR_HOJE, "Hoje"}, 
            {OPERADOR_ONTEM, "Ontem"}, 
            {OPERADOR_SEMANA, "Esta semana"}, 
            {OPERADOR_MES, "Este mês"}, 
            {OPERADOR_ANO, "Este ano"}, 
            {OPERADOR_ULTIMOS, "Últimos dias"}, 
            {OPERADOR_ULTIMAS_HORAS, "Últimas {0} horas"}, 
            {OPERADOR_ULTIMOS_MINUTOS, "Últimos {0} minutos"}, 
            {OPERADOR_SELECIONAR,"Selecionar"}};

        public Filtro()
        {
            DeserializarFiltro(string.Empty);
        }

        public Filtro(string filtros)
        {
            DeserializarFiltro(filtros);
        }
        private void DeserializarFiltro(string filtros)
        {
           
            // Input of two characters or fewer, such as "" or "[]", yields an empty list without
            // parsing; anything longer is parsed as a JSON array of string-to-string objects.
            if(filtros.Length > 2) //JSON INVALIDO
                _filtro = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(filtros);
            else
                _filtro  = new List<Dictionary<string, string>>();
        }
        public string SerializarFiltro()
        {
            return JsonConvert.SerializeObject(_filtro);
        }

        public string PegarValorCampo(string campo)
        {
            string toRtn = string.Empty;
               // Takes the first entry in which any value, not only CAMPO, equals campo after
               // trimming and lowercasing, so " Status " finds "status". It returns that entry's
               // VALOR1, or null when nothing matches.
               toRtn = _filtro.Where(x => x.Any(d => d.Value != null && d.Value.Trim().ToLower().Equals(campo.Trim().ToLower())))
                .Select(x => x["VALOR1"]).FirstOrDefault();
               return toRtn;
        }

        public string PegarValor2Campo(string campo)
        {
            string toRtn = string.Empty;
            toRtn = _filtro.Where(x => x.Any(d => d.Value != null && d.Value.Trim().ToLower().Equals(campo.Trim().ToLower())))
             .Select(x => x["VALOR2"]).FirstOrDefault();
            return toRtn;
        }


        public bool CampoContemValor(string campo)
        {
            bool contemValor = false;
            foreach (var item in _filtro)
            {
                // A field counts as filled when its exact name is among the entry's values, an
                // operator is set, and either VALOR1 is filled or the operator is a date preset
                // (hoje, ontem, semana, mes, ano) that needs no value; ultimos, horas and minutos
                // still need VALOR1.
                if (item.ContainsValue(campo) && !string.IsNullOrEmpty(item["OPERADOR"]) && (!string.IsNullOrEmpty(item["VALOR1"]) || item["OPERADOR"] == OPERADOR_HOJE || item["OPERADOR"] == OPERADOR_ONTEM || item["OPERADOR"] == OPERADOR_SEMANA || item["OPERADOR"] == OPERADOR_MES || item["OPERADOR"] == OPERADOR_ANO))
                {
                    contemValor = true;
                    break;
                }
            }
            return contemValor;
        }

        public bool ContemValores()
        {
            bool contemValores = false;
            foreach (var item in _filtro)
            {
                // Only the operator is checked, so an entry with an operator but no values still
                // counts.
                if (!string.IsNullOrEmpty(item["OPERADOR"]))
                {
                    contemValores = true;
                    break;
                }
            }
            return contemValores;
        }
        public string PegarTipoFiltro(string campo)
        {
            string toRtn = string.Empty;
            toRtn = _filtro.Where(x => x.Any(d => d.Value != null && d.Value.Trim().ToLower().Equals(campo.Trim().ToLower())))
             .Select(x => x["OPERADOR"]).FirstOrDefault();
            return toRtn;
        }
        public string PegarNomeFiltro(string campo)
        {
            string toRtn = string.Empty;
            toRtn = _filtro.Where(x => x.Any(d => d.Value != null && d.Value.Trim().ToLower().Equals(campo.Trim().ToLower())))
                            .Select(x => x["NOME"]).FirstOrDefault();
            return toRtn;
        }
        public void AddFiltro(string campo, string valor1 = null, string valor2 = null, string operador = "",string nome="" )
        {
            // The replacement target is found by an exact, case-sensitive CAMPO match, unlike the
            // trimmed lookups in the Pegar methods.
            Dictionary<string, string> toreplace = _filtro.FirstOrDefault(f => f[CAMPO_CAMPO] == campo);
            if (toreplace == null)
            {
                toreplace = new Dictionary<string, string>();
                toreplace.Add(CAMPO_CAMPO, campo);
                toreplace.Add("OPERADOR", operador);
                toreplace.Add("VALOR1", valor1);
                toreplace.Add("VALOR2", valor2);
                toreplace.Add("NOME", nome);
                _filtro.Add(toreplace);
            }
            else
            {
                var index = _filtro.IndexOf(toreplace);
                toreplace[CAMPO_CAMPO] = campo;
                // OPERADOR, VALOR1 and VALOR2 are always overwritten, so omitted arguments clear
                // the old values; NOME is kept when the new name is empty.
                toreplace["OPERADOR"] = operador;
                toreplace["VALOR1"] = valor1;
                toreplace["VALOR2"] = valor2;
                if (!toreplace.ContainsKey("NOME"))
                    toreplace.Add("NOME", nome);
                else if(!string.IsNullOrEmpty(nome))
                    toreplace["NOME"] = nome;
                _filtro[index] = toreplace;
            }
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(_filtro);
        }


        public string PegarNomeOperador(string filtro)
        {
            string opSelected = PegarTipoFiltro(filtro);
            // opSelected is null when no entry matches, and an unknown code also gives an empty
            // string.
            if (opSelected != null && NOMES_OPERADORES.ContainsKey(opSelected))
                return NOMES_OPERADORES[opSelected];
            return string.Empty;
        }

        public List<string> PegarTodosFiltros()
        {
            // Field names, in the order the entries were added or deserialized.
            return _filtro.Select(x => x[CAMPO_CAMPO]).ToList();
        }

        public void RemoveCampo(string campo)
        {
            // Only the first exact match is removed; a field that is not present is ignored.
            Dictionary<string, string> toReplace = _filtro.FirstOrDefault(f => f[CAMPO_CAMPO] == campo);
            if (toReplace != null)
                _filtro.Remove(toReplace);
        }
    }
}
