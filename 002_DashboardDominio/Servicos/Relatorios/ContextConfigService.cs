/*
 * Creates an Entity Framework DbContext for MySQL or Firebird from a comma-separated parameter
 * string. When the connection string built from those parameters differs from the one recorded in
 * appSettings, it rewrites both the named connection string and that app setting in Web.config. It
 * then constructs a ContextEntity by connection name, stores it in _context and returns it.
 */
using Dashboard.Contexto.Data;
using Dashboard.Contexto.Models;
using Dashboard.Dominio.Specifications;
using Dapper;
using FirebirdSql.Data.FirebirdClient;
using System;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using MySql.Data.MySqlClient;
using System.Web.Mvc;
using Newtonsoft.Json;
using System.Web;
using System.Xml;
using System.Web.Configuration;

namespace Dashboard.Dominio.Servicos.Relatorios
{
    public class ContextConfigService
    {
        public DbContext _context;

        /// <summary>
        /// Expects "server,database,user,password"; with fewer than four parts the indexing throws
        /// IndexOutOfRangeException before anything is written.
        /// </summary>
        public DbContext ConfigMySql(string strConnection)
        {
            var parametros = strConnection.Split(',');
            var dbConnectionMySqlConfig = new MySqlConnectionStringBuilder();
            dbConnectionMySqlConfig.Server = parametros[0];
            dbConnectionMySqlConfig.Database = parametros[1];
            dbConnectionMySqlConfig.UserID = parametros[2];
            dbConnectionMySqlConfig.Password = parametros[3];

            // Compares against the builder's normalized output, so calling again with the same
            // parameters skips rewriting the file.
            if (WebConfigurationManager.AppSettings["CONNECTION_STRING_MYSQL_ATUAL"] != dbConnectionMySqlConfig.ConnectionString)
            {
                try
                {
                    var filename = HttpContext.Current.Server.MapPath(@"~/Web.config");
                    var doc = new XmlDocument();
                    // Loads without resolving external DTDs or entities.
                    doc.XmlResolver = null;
                    doc.Load(filename);

                    // Any exception, such as a missing add element or a file that cannot be saved,
                    // is swallowed by the empty catch, and the context is still created from the
                    // named connection.
                    XmlNodeList connectionStringList = doc.DocumentElement.SelectNodes(String.Format("connectionStrings/add[@name='{0}']", "ConnectionEntity"));
                    XmlNode connectionStr = connectionStringList[0];
                    connectionStr.Attributes["connectionString"].Value = dbConnectionMySqlConfig.ConnectionString;

                    XmlNodeList appSettingsList = doc.DocumentElement.SelectNodes(String.Format("appSettings/add[@key='{0}']", "CONNECTION_STRING_MYSQL_ATUAL"));
                    XmlNode appSetting = appSettingsList[0];
                    appSetting.Attributes["value"].Value = dbConnectionMySqlConfig.ConnectionString;
                    doc.Save(filename);
                }
                catch { }
            }

            GenerateConnection("ConnectionEntity");
            return _context;
        }

        /// <summary>
        /// Expects "host[/port],database,user,password[,password2]"; a non-empty fifth part
        /// replaces the fourth as the password. For example, "srv/3050,db,usr,a,b" gives DataSource
        /// srv, Port 3050 and Password b.
        /// </summary>
        public DbContext ConfigFirebird(string strConnection)
        {
            var parametros = strConnection.Split(',');
            var dbConnectionFirebirdConfig = new FbConnectionStringBuilder();
            var parametros_ip = parametros[0].Split('/');
            dbConnectionFirebirdConfig.DataSource = parametros_ip[0];
            dbConnectionFirebirdConfig.Database = parametros[1];
            dbConnectionFirebirdConfig.UserID = parametros[2];
            if (parametros.Length > 4 && !String.IsNullOrEmpty(parametros[4]))
                dbConnectionFirebirdConfig.Password = parametros[4];
            else
                dbConnectionFirebirdConfig.Password = parametros[3];
            // Port is set only when a "/port" suffix is present, and int.Parse throws on a suffix
            // that is not numeric.
            if (parametros_ip.Count() > 1)
                dbConnectionFirebirdConfig.Port = int.Parse(parametros_ip[1]);

            if (WebConfigurationManager.AppSettings["CONNECTION_STRING_FIREBIRD_ATUAL"] != dbConnectionFirebirdConfig.ConnectionString)
            {
                try
                {
                    var filename = HttpContext.Current.Server.MapPath(@"~/Web.config");
                    var doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(filename);

                    XmlNodeList connectionStringList = doc.DocumentElement.SelectNodes(String.Format("connectionStrings/add[@name='{0}']", "ConnectionEntityFirebird"));
                    XmlNode connectionStr = connectionStringList[0];
                    connectionStr.Attributes["connectionString"].Value = dbConnectionFirebirdConfig.ConnectionString;

                    XmlNodeList appSettingsList = doc.DocumentElement.SelectNodes(String.Format("appSettings/add[@key='{0}']", "CONNECTION_STRING_FIREBIRD_ATUAL"));
                    XmlNode appSetting = appSettingsList[0];
                    appSetting.Attributes["value"].Value = dbConnectionFirebirdConfig.ConnectionString;
                    doc.Save(filename);
                }
                catch { }
            }

            GenerateConnection("ConnectionEntityFirebird");
            return _context;
        }

        /// <summary>
        /// Replaces _context on every call with a new ContextEntity built from the given connection
        /// name.
        /// </summary>
        private void GenerateConnection(String csBuilder)
        {
            _context = new ContextEntity(csBuilder);
        }
    }
}
