/*
 * Builds an Entity Framework context for either MySQL or Firebird from a comma-separated
 * description of the form server,database,user,password. Each Config method turns that description
 * into a provider connection string and compares it with the copy recorded in appSettings. When
 * the two differ, it rewrites both the named connectionStrings entry and that appSettings copy in
 * the site's Web.Config. It then creates a ContextEntity from the entry's name, stores it in
 * _context and returns it. Because every call replaces _context, the most recent Config call
 * decides which database the shared field points to.
 */
using FirebirdSql.Data.FirebirdClient;
using System.Data.Entity;
using System.Web.Configuration;
using System.Xml;
using MySql.Data.MySqlClient;
using System.Web;
using System.Linq;
using Dashboard.Contexto.Data;

namespace Dashboard.Dominio.Servicos
{
    public class ContextConfig
    {
        /// <summary>
        /// Holds the context from the most recent ConfigMySql or ConfigFirebird call and stays null
        /// until one of them runs.
        /// </summary>
        public DbContext _context;

        public DbContext ConfigMySql(string strConnection)
        {
            // Needs at least four comma-separated parts in the order server, database, user,
            // password, for example "host,db,user,pw"; fewer parts throw IndexOutOfRangeException
            // and any extra parts are ignored.
            string[] valores = strConnection.Split(',');

            MySqlConnectionStringBuilder mysqlConnectionString = new MySqlConnectionStringBuilder();
            mysqlConnectionString.Server = valores[0];
            mysqlConnectionString.Database = valores[1];
            mysqlConnectionString.UserID = valores[2];
            mysqlConnectionString.Password = valores[3];

            // Comparing against the stored copy means Web.Config is only loaded and saved when the
            // built string has changed since it was last written.
            if (WebConfigurationManager.AppSettings["CONNECTION_STRING_MYSQL_ATUAL"] != mysqlConnectionString.ConnectionString)
            {
                try
                {
                    string rootWebConfig = HttpContext.Current.Server.MapPath("~/Web.Config");

                    XmlDocument xDoc = new XmlDocument();
                    // With no resolver, loading the file does not fetch external DTDs or entities.
                    xDoc.XmlResolver = null;
                    xDoc.Load(rootWebConfig);

                    // SelectNodes returns an empty list when the entry is missing, so [0] is null
                    // and the attribute access throws; the catch below then swallows it and
                    // nothing is saved.
                    xDoc.DocumentElement.SelectNodes(string.Format("connectionStrings/add[@name='{0}']", "ConnectionEntity"))[0].Attributes["connectionString"].Value = mysqlConnectionString.ConnectionString;
                    xDoc.DocumentElement.SelectNodes(string.Format("appSettings/add[@key='{0}']", "CONNECTION_STRING_MYSQL_ATUAL"))[0].Attributes["value"].Value = mysqlConnectionString.ConnectionString;

                    xDoc.Save(rootWebConfig);
                }
                catch
                {
                    
                }
            }
            

            // Passes the entry name, not the built string, so the new context depends on the
            // ConnectionEntity entry written above or already present.
            this.GenerateConnection("ConnectionEntity");

            return this._context;
        }
        
        public DbContext ConfigFirebird(string strConnection)
        {
            string[] valores = strConnection.Split(',');

            FbConnectionStringBuilder fbConnectionString = new FbConnectionStringBuilder();

            string[] ipport = valores[0].Split('/');

            fbConnectionString.DataSource = ipport[0];
            fbConnectionString.Database = valores[1];
            fbConnectionString.UserID = valores[2];
            fbConnectionString.Password = valores[3];

            if (ipport.Count() > 1)
            {
                // A non-numeric port makes int.Parse throw FormatException here, outside the try
                // block.
                fbConnectionString.Port = int.Parse(ipport[1]);
            }

            if (WebConfigurationManager.AppSettings["CONNECTION_STRING_FIREBIRD_ATUAL"] != fbConnectionString.ConnectionString)
            {
                try
                {
                    string rootWebConfig = HttpContext.Current.Server.MapPath("~/Web.Config");

                    XmlDocument xDoc = new XmlDocument();
                    xDoc.XmlResolver = null;
                    xDoc.Load(rootWebConfig);

                    xDoc.DocumentElement.SelectNodes(string.Format("connectionStrings/add[@name='{0}']", "ConnectionEntityFirebird"))[0].Attributes["connectionString"].Value = fbConnectionString.ConnectionString;
                    xDoc.DocumentElement.SelectNodes(string.Format("appSettings/add[@key='{0}']", "CONNECTION_STRING_FIREBIRD_ATUAL"))[0].Attributes["value"].Value = fbConnectionString.ConnectionString;

                    xDoc.Save(rootWebConfig);
                }
                catch
                {

                }
            }

            this.GenerateConnection("ConnectionEntityFirebird");

            return this._context;
        }

        /// <summary>
        /// Replaces any context created by an earlier call.
        /// </summary>
        private void GenerateConnection(string csBuilder)
        {
            this._context = new ContextEntity(csBuilder);
        }
    }
}
