// Stand-in for MySQL's Entity Framework 6 provider (MySql.Data.Entity / MySql.Data.EntityFramework), which no package
// registry here serves. Registered for the invariant name "MySql.Data.MySqlClient" over the real MySql.Data 8.0.31.
// How it works: EF6's own SQL Server provider (SqlProviderServices, EntityFramework.SqlServer.dll) supplies the provider
// manifest (token "2008") and generates T-SQL from each command tree; MariaDbSql.Translate rewrites that T-SQL into
// MariaDB's dialect and it runs as a MySqlCommand with the same parameter names (@p__linq__0, @0, ...).
// String concatenation (Edm.Concat) is printed by the SQL Server generator as "a + b", which MariaDB reads as a numeric
// sum (silently 0), so it is first replaced in the command tree by a call to MDB_CONCAT, printed as CONCAT(...).
// The same provider is registered for "FirebirdSql.Data.FirebirdClient" (FirebirdClient 10.3.4), for the reports that reach
// Firebird through ContextEntity("ConnectionEntityFirebird"): it gives EF the same manifest, and their raw SQL
// (Database.SqlQuery) runs as it is on the FbConnection. No job runs LINQ on Firebird: its command trees are not translated.
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Common.CommandTrees.ExpressionBuilder;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.SqlServer;
using System.Linq;
using MySql.Data.MySqlClient;

namespace MySql.Data.Entity
{
    public sealed class MySqlProviderServices : DbProviderServices
    {
        public static readonly MySqlProviderServices Instance = new MySqlProviderServices();

        static readonly SqlProviderServices Sql = SqlProviderServices.Instance;

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return "2008";
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return Sql.GetProviderManifest("2008");
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest manifest, DbCommandTree tree)
        {
            var query = tree as DbQueryCommandTree;
            if (query != null)
            {
                var rewritten = query.Query.Accept(new ConcatToFunction());
                if (rewritten != query.Query)
                    tree = new DbQueryCommandTree(query.MetadataWorkspace, query.DataSpace, rewritten, false,
                        query.UseDatabaseNullSemantics, query.DisableFilterOverProjectionSimplificationForCustomFunctions);
            }
            var sqlCommand = Sql.CreateCommandDefinition(manifest, tree).CreateCommand();
            var command = new MySqlCommand(MariaDbSql.Translate(sqlCommand.CommandText));
            foreach (DbParameter p in sqlCommand.Parameters)
                command.Parameters.Add(new MySqlParameter { ParameterName = p.ParameterName, Direction = p.Direction, Value = p.Value });
            return CreateCommandDefinition(command);
        }

        sealed class ConcatToFunction : DefaultExpressionVisitor
        {
            public override DbExpression Visit(DbFunctionExpression e)
            {
                if (e.Function.NamespaceName != "Edm" || e.Function.Name != "Concat")
                    return base.Visit(e);
                var args = VisitExpressionList(e.Arguments);
                var payload = new EdmFunctionPayload
                {
                    IsBuiltIn = true,
                    IsComposable = true,
                    Parameters = args.Select((a, i) => FunctionParameter.Create("p" + i, a.ResultType.EdmType, ParameterMode.In)).ToList(),
                    ReturnParameters = new[] { FunctionParameter.Create("r", e.ResultType.EdmType, ParameterMode.ReturnValue) },
                };
                return EdmFunction.Create(MariaDbSql.ConcatFunction, "MariaDb", DataSpace.SSpace, payload, null).Invoke(args);
            }
        }
    }
}
