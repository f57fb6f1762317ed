/*
 * Static helpers for a dashboard domain: they remember which application URL key applies, run
 * Firebird stored procedures or SQL text into typed lists, Base64-encode text and format
 * durations. The URL key is stored by the bool setter and read back through the getter, so it is
 * null until the setter has been assigned. ExecutarProcedure fills each result object by
 * reflection, matching public property names to column names. ExecutarQuery leaves that mapping to
 * Dapper. Each call opens its own connection from the given connection string and closes it before
 * returning.
 */
using Dashboard.Dominio.ViewModel;
using FirebirdSql.Data.FirebirdClient;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.Configuration;
using System.Web.UI.WebControls;
using Trirand.Web.Mvc;
using Dapper;
using System.Data;

namespace Dashboard.Dominio.Components
{
    public static class Util
    {
        /// <summary>
        /// Holds one of the two URL keys, chosen by SetRequisicaoInterna; shared by every caller
        /// because the class is static.
        /// </summary>
        private static string RequisicaoInterna { get; set; }

        /// <summary>
        /// Write-only: true selects the internal key and false the external one.
        /// </summary>
        public static bool SetRequisicaoInterna { set { RequisicaoInterna = value ? "URL_APLICACAO" : "URL_APLICACAO_EXTERNO"; } }
        public static string GetRequisicaoInterna { get { return RequisicaoInterna; } }
        /// <summary>
        /// Passes a value through only when it equals one of the two known keys, so any other text,
        /// null included, comes back as an empty string.
        /// </summary>
        public static string RequisicaoValida(string requisicao) { return requisicao == "URL_APLICACAO" || requisicao == "URL_APLICACAO_EXTERNO" ? requisicao : string.Empty; }

        public static List<T> ExecutarProcedure<T>(string connectionString, string SPName, Dictionary<string, object> parametros)
        {
            // Each dictionary key becomes the parameter name; the lazy Select is only run when
            // ToArray is called below.
            var sqlParameters = parametros.Select(x => new FbParameter(x.Key, x.Value));// Criando parametros
            // Property names and types are read once and reused for every row.
            var properties = typeof(T).GetProperties().Select(m => new { Name = m.Name, Type = m.PropertyType }).ToList();// Classe usada sempre deve conter os campos retornados pela stored procedure
            var result = new List<T>();// Inicializando lista de resoluado

            using (var conn = new FbConnection(connectionString))
            {
                conn.Open();

                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = SPName;
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.AddRange(sqlParameters.ToArray());
                    
                    using (var reader = cmd.ExecuteReader())// Executando procedure
                    {
                        Type typAtual = typeof(T);
                        while (reader.Read())
                        {
                            // T needs a public parameterless constructor, and one new object is
                            // built per row.
                            T instancia = (T)Activator.CreateInstance(typeof(T));// Criando instancia que sera inserida na lista

                            foreach (var item in properties)// O loop vai passar em todas as propiedades que devem ser preenchidas
                            {
                                // Every listed property must have a column of the same name in the
                                // result, otherwise the lookup fails.
                                int ordinal = reader.GetOrdinal(item.Name);
                                // A NULL column is skipped, so the property keeps the value the
                                // constructor gave it.
                                if (!reader.IsDBNull(ordinal)// Verificando se coluna é vazia
                                    )
                                {
                                    // A property type not in the branches below keeps valor as
                                    // null, which is then passed to SetValue.
                                    object valor = null;// Criando objeto que será inserido no campo

                                    // Verificando tipo do campo para escolher o método correto a ser chamado pelo reader
                                    if (item.Type == typeof(int) || item.Type == typeof(int?))
                                    {
                                        valor = reader.GetInt32(ordinal);
                                    }
                                    else if (item.Type == typeof(float) || item.Type == typeof(float?))
                                    {
                                        valor = reader.GetFloat(ordinal);
                                    }
                                    else if (item.Type == typeof(string))
                                    {
                                        valor = reader.GetString(ordinal);
                                    }
                                    else if (item.Type == typeof(DateTime) || item.Type == typeof(DateTime?))
                                    {
                                        valor = reader.GetDateTime(ordinal);
                                    }
                                    else if (item.Type == typeof(Double) || item.Type == typeof(Double?))
                                    {
                                        valor = reader.GetDouble(ordinal);
                                    }
                                    else if (item.Type == typeof(decimal) || item.Type == typeof(decimal?))
                                    {
                                        valor = reader.GetDecimal(ordinal);
                                    }
                                    else if (item.Type == typeof(long) || item.Type == typeof(long?))
                                    {
                                        valor = reader.GetInt64(ordinal);
                                    }
                                    else if (item.Type == typeof(bool) || item.Type == typeof(bool?))
                                    {
                                        valor = reader.GetBoolean(ordinal);
                                    }
                                    // The property is looked up by name again on each row,
                                    // separately from the cached list.
                                    typAtual.GetProperty(item.Name).SetValue(instancia, valor, null);
                                }
                            }
                            result.Add(instancia);// Inserindo na lista
                        }
                    }
                }
                conn.Close();
                conn.Dispose();
            }
            return result;
        }

        /// <summary>
        /// The query text is run as given, with no parameters, and Dapper maps columns to members
        /// of T by name.
        /// </summary>
        public static List<T> ExecutarQuery<T>(string connectionString, string query)
        {
            List<T> result;

            using (var conn = new FbConnection(connectionString))
            {
                conn.Open();
                result = conn.Query<T>(query).ToList();
                conn.Close();
            }
            return result;
        }

        /// <summary>
        /// The caller picks the encoding, so the same text can give different output; "abc" in
        /// UTF-8 becomes "YWJj".
        /// </summary>
        public static string GerarBase64(string text, Encoding encoding)
        {
            byte[] textAsBytes = encoding.GetBytes(text);
            return System.Convert.ToBase64String(textAsBytes);
        }

        // whole hours: a time of more than a day shows as 27:00:00 (hh would drop the days)
        public static string Horas(TimeSpan tempo)
        {
            // TotalHours is truncated, so 1 day, 3 h, 5 min, 9 s gives 27.08… hours, shown as
            // 27:05:09.
            return string.Format("{0:00}:{1:00}:{2:00}", (int)tempo.TotalHours, tempo.Minutes, tempo.Seconds);
        }
    }
}
