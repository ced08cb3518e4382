/*
 * Creates provider-neutral ADO.NET objects: each public method picks the DbProviderFactory
 * singleton for a DataProviders value and asks it for a connection, command, parameter or adapter.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.OracleClient;
using System.Data.SqlClient;
using MySqlConnector;

namespace Resources.DataBase
{
    /// <summary>
    /// ساخت اشیای دسترسی به داده هر نوع بانک اطلاعاتی
    /// </summary>
    public static class DBEngineFactory
    {
        private static DbProviderFactory GetFactory(DataProviders provider)
        {
            switch (provider)
            {
                case DataProviders.SqlServer: return SqlClientFactory.Instance;
                case DataProviders.Oracle: return OracleClientFactory.Instance;
                // VfpOleDb has no factory of its own and shares OLE DB's.
                case DataProviders.VfpOleDb:
                case DataProviders.OleDB: return OleDbFactory.Instance;
                case DataProviders.MySql: return MySqlConnectorFactory.Instance;
                case DataProviders.Odbc: return OdbcFactory.Instance;
                // Any other value throws, so an unsupported provider fails before any object is
                // created.
                default: throw new NotSupportedException("Data provider " + provider + " is not supported.");
            }
        }

        public static IDbConnection GetConnection(DataProviders provider, string connectionString)
        {
            // The connection is returned unopened; the caller opens and disposes it.
            DbConnection connection = GetFactory(provider).CreateConnection();
            connection.ConnectionString = connectionString;
            return connection;
        }

        public static IDbCommand GetCommand(DataProviders provider)
        {
            return GetFactory(provider).CreateCommand();
        }

        public static IDataParameter GetParameter(DataProviders provider)
        {
            return GetFactory(provider).CreateParameter();
        }

        public static IDbDataAdapter GetDataAdapter(DataProviders provider)
        {
            return GetFactory(provider).CreateDataAdapter();
        }
    }
}
