/*
 * Wraps one ADO.NET connection, made for the chosen provider by DBEngineFactory, and runs text and
 * stored-procedure commands on it, building the SQL for select, paging, count, exists, insert,
 * update and delete. Commands come fresh from the factory and pass through PrepareCommand, which
 * reopens a closed connection, enlists the active transaction and attaches the shared Parameters
 * list. That list persists until ClearParameters, so its values reach every later command. Many
 * methods catch failures into LastError and return false, null or -1 instead of throwing.
 * Transactions nest by a counter, and only the outermost commit or rollback reaches the database.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Data.Odbc;

namespace Resources.DataBase
{
    /// <summary>
    /// One instance owns its connection from construction to Dispose; the constructor already opens
    /// it, and Dispose closes and releases it together with the current command.
    /// </summary>
    public class Engine : IDbEngine, IDisposable
    {
        #region variables
        IDbConnection _idbConnection;
        IDataReader _idbdataReader;
        IDbDataAdapter _idbdataAdapter;
        IDbCommand _idbCommand;
        DataProviders _provider;
        string _connectionString;
        string _lasterror;
        /// <summary>
        /// Prefix written before the generated __P parameter names in insert and update SQL: "@" by
        /// default and for SqlServer, "?" for MySql, as set in the constructor.
        /// </summary>
        string ParamPreDefiner = "@";
        /// <summary>
        /// Depth of nested BeginTransaction calls; 0 while no transaction is open, 1 for the
        /// outermost one.
        /// </summary>
        int _idbTransactionCount = 0;
        IDbTransaction _idbTransaction = null;
        /// <summary>
        /// Shared parameter list attached to every prepared command; it is created in the
        /// constructor and only emptied by ClearParameters.
        /// </summary>
        List<IDataParameter> _idbParameters = null;
        /// <summary>
        /// When true, SelectData puts an auto-numbered "order" column in front of each result.
        /// </summary>
        bool _applyorderonselect = true;
        #endregion

        #region Constructor(s)
        public Engine() : this(DataProviders.SqlServer) { }
        public Engine(DataProviders provider) : this(provider, "") { }
        /// <summary>
        /// Provider and ConnectionString are stored first because the factory calls below read them
        /// through the properties; the connection is opened last, and a failure to open is recorded
        /// in LastError rather than thrown.
        /// </summary>
        public Engine(DataProviders provider, string connectionString)
        {
            ConnectionString = connectionString;
            Provider=provider;
            // Providers other than SqlServer and MySql keep the "@" prefix from the field
            // initializer.
            switch (provider)
            {
                case DataProviders.SqlServer: ParamPreDefiner = "@"; break;
                case DataProviders.MySql: ParamPreDefiner = "?"; break;
            }
            Connection = DBEngineFactory.GetConnection(this.Provider, ConnectionString);
            Command = DBEngineFactory.GetCommand(provider);
            Parameters = new List<IDataParameter>();
            Open();
        }
        public Engine(string connectionString) : this(DataProviders.SqlServer, connectionString) { }

        #endregion

        #region Properties
        public IDbConnection Connection
        {
            get { return _idbConnection; }
            internal set { _idbConnection = value; }
        }
        public IDataReader DataReader
        {
            get { return _idbdataReader; }
            set { _idbdataReader = value; }
        }
        public IDbDataAdapter DataAdapter
        {
            get
            {
                return _idbdataAdapter;
            }
            set { _idbdataAdapter = value; }
        }
        public DataProviders Provider
        {
            get { return _provider; }
            set { _provider = value; }
        }
        public string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value; }
        }
        public IDbCommand Command
        {
            get { return _idbCommand; }
            // Every assignment, including the one in each execute call, disposes the previous
            // command after clearing its parameters, which frees the shared parameter objects for
            // the next command; SqlClient, for one, rejects a parameter still held by another
            // command's collection.
            set
            {
                if (_idbCommand != null)
                {
                    _idbCommand.Parameters.Clear();
                    _idbCommand.Dispose();
                    _idbCommand = null;
                }
                _idbCommand = value;
            }
        }
        /// <summary>
        /// Read-only; it is set and cleared only by the transaction methods and Dispose.
        /// </summary>
        public IDbTransaction Transaction
        {
            get { return _idbTransaction; }
        }
        public List<IDataParameter> Parameters
        {
            get { return _idbParameters; }
            internal set { _idbParameters = value; }
        }
        #endregion

        #region Helper Methods
        public void Open()
        {
            // Acts only on a Closed connection; other states are left as they are.
            if (Connection.State == ConnectionState.Closed)
            {
                // An open failure is swallowed into LastError, so the error only shows when a
                // later command runs.
                try
                { Connection.Open(); }
                catch (Exception ee) { LastError = ee.Message; }
                // A freshly opened VfpOleDb connection runs "Set Null Off"; that ExecuteQuery
                // reaches Open again through PrepareCommand, but the state is no longer Closed, so
                // it does not recurse.
                if(Provider == DataProviders.VfpOleDb && Connection.State == ConnectionState.Open)
                    this.ExecuteQuery("Set Null Off");
            }
        }
        public void Close()
        {
            // Does nothing when there is no connection or it is already closed.
            if (Connection != null && Connection.State != System.Data.ConnectionState.Closed)
            {
                Connection.Close();
            }
        }
        /// <summary>
        /// Closes the connection before disposing it, then drops the command, adapter and
        /// transaction references, leaving the instance without a connection.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Close();
            if (Command != null)
            {
                Command.Dispose();
                Command = null;
            }
            DataAdapter = null;
            _idbTransaction = null;
            if (Connection != null)
            {
                Connection.Dispose();
                Connection = null;
            }
        }
        /// <summary>
        /// Empties both the shared list and the current command's collection, so the next prepared
        /// command starts with no parameters.
        /// </summary>
        public void ClearParameters()
        {
            Parameters.Clear();
            Command.Parameters.Clear();
        }
        /// <summary>
        /// A parameter with the same name (exact, case-sensitive match) is updated in place instead
        /// of added again; a DbType argument sets its type, anything else its value. Example:
        /// AddParameters("id", DbType.Int32) then AddParameters("id", 5) leave one parameter of
        /// type Int32 with value 5.
        /// </summary>
        public void AddParameters(string paramName, object objValueOrDBType)
        {
            foreach (IDataParameter p in Parameters)
            {
                if (p.ParameterName == paramName)
                {
                    // The argument must not be null, since GetType is called on it; DBNull.Value
                    // stands for SQL NULL, as PrepareFieldsAndValues passes it.
                    if (objValueOrDBType.GetType() == typeof(DbType))
                        p.DbType = (DbType)objValueOrDBType;
                    else
                        p.Value = objValueOrDBType;
                    return;
                }
            }
            // Names are stored as given, without ParamPreDefiner; the positional rewrite in
            // PrepareCommand looks for them behind an "@".
            IDataParameter idp = DBEngineFactory.GetParameter(this.Provider);
            idp.ParameterName = paramName;
            if (objValueOrDBType.GetType() == typeof(DbType))
                idp.DbType = (DbType)objValueOrDBType;
            else
                idp.Value = objValueOrDBType;
            Parameters.Add(idp);
        }
        /// <summary>
        /// Only the first call opens the connection and starts a database transaction; nested calls
        /// just raise the counter. Example: Begin, Begin, Commit, Commit leaves the first commit at
        /// count 1 and the second one commits. Returns false with LastError set if starting fails.
        /// </summary>
        public bool BeginTransaction()
        {
            try
            {
                if (this.Transaction == null)
                {
                    this.Open();
                    _idbTransaction = Connection.BeginTransaction();
                    _idbTransactionCount = 1;
                }
                else
                    _idbTransactionCount++;
            }
            catch (Exception e)
            {
                LastError = e.Message;
                return false;
            }
            return true;
        }
        public bool CommitTransaction()
        {
            // Inner commits only lower the counter; the outermost one commits and resets the
            // state. Without an open transaction nothing happens.
            if (Transaction != null)
            {
                if (_idbTransactionCount > 1)
                    _idbTransactionCount--;
                else
                {
                    Transaction.Commit();
                    _idbTransaction = null;
                    _idbTransactionCount = 0;
                }
            }
            return true;
        }
        public void RollBackTransaction()
        {
            // Inner rollbacks only lower the counter and undo nothing; the outermost call rolls
            // back all work since the first BeginTransaction. Because only the count matters,
            // Begin, Begin, Rollback, Commit commits everything.
            if (Transaction != null)
            {
                if (_idbTransactionCount > 1)
                    _idbTransactionCount--;
                else
                {
                    Transaction.Rollback();
                    _idbTransaction = null;
                    _idbTransactionCount = 0;
                }
            }
        }
        // ExecuteReader
        public IDataReader ExecuteReader(CommandType commandType, string commandText)
        {
            // The reader stays open on the connection until CloseReader; with providers that allow
            // one open reader per connection, such as SqlClient without multiple active result
            // sets, other commands fail until then. Exceptions are not caught here.
            Command = DBEngineFactory.GetCommand(Provider);
            Command.Connection = Connection;
            PrepareCommand(Command, Connection, Transaction, commandType, commandText, Parameters);
            DataReader = Command.ExecuteReader();
            // Parameters leave the command straight after execution so the shared objects can be
            // attached to the next command.
            Command.Parameters.Clear();
            return DataReader;
        }
        public void CloseReader()
        {
            if (DataReader != null)
                DataReader.Close();
        }
        // Helper
        void AttachParameters(IDbCommand command, List<IDataParameter> commandParameters)
        {
            // Copies the shared list into the command, replacing a same-named entry rather than
            // adding a duplicate.
            foreach (IDataParameter p in commandParameters)
            {
                // An InputOutput parameter with a null Value gets DBNull.Value so it is sent as
                // SQL NULL instead of being treated as not supplied.
                if (p.Direction == ParameterDirection.InputOutput && p.Value == null)
                    p.Value = DBNull.Value;

                string ParamName = p.ParameterName;
                if (command.Parameters.Contains(ParamName))
                    command.Parameters[ParamName] = p;
                else
                    command.Parameters.Add(p);
            }
            
        }
        void PrepareCommand(IDbCommand command, IDbConnection connection, IDbTransaction transaction, CommandType commandType, string commandText, List<IDataParameter> commandParameters)
        {
            // Runs before every command: reopens a closed connection, sets text and type, enlists
            // the active transaction (SqlClient refuses commands on a connection with a pending
            // transaction unless it is set) and attaches parameters.
            Open();
            command.Connection = connection;
            command.CommandText = commandText;
            command.CommandType = commandType;
            if (transaction != null)
            {
                command.Transaction = transaction;
            }
            if (commandParameters != null)
            {
                AttachParameters(command, commandParameters);
            }
            if (Provider == DataProviders.VfpOleDb || Provider == DataProviders.Odbc)
            {
                // Positional markers take the parameters in the order that their names stand in the text;
                // those that it doesn't name go last.
                string cmdText = command.CommandText;
                // Example: text "where a=@b and c=@a" with parameters [a, b] sorts to [b, a] and
                // becomes "where a=? and c=?". The \b keeps @id from matching inside @idx;
                // unmatched parameters get int.MaxValue and, as OrderBy is stable, keep their
                // relative order at the end.
                List<IDataParameter> ordered = command.Parameters.Cast<IDataParameter>().OrderBy(p =>
                {
                    Match place = Regex.Match(cmdText, "@" + p.ParameterName + @"\b");
                    return place.Success ? place.Index : int.MaxValue;
                }).ToList();
                // The collection is rebuilt so its order matches the ? markers.
                command.Parameters.Clear();
                foreach (IDataParameter p in ordered)
                {
                    command.Parameters.Add(p);
                    cmdText = Regex.Replace(cmdText, "@" + p.ParameterName + @"\b", "?");
                }
                command.CommandText = cmdText;
            }
        }
        /// <summary>
        /// ReturnValue is the provider's affected-row count, or 0 when execution fails; failures
        /// return false with LastError set, and the command's parameters are cleared in both cases.
        /// </summary>
        public bool ExecuteNonQuery(CommandType commandType, string commandText, out int ReturnValue)
        {
            Command = DBEngineFactory.GetCommand(Provider);
            PrepareCommand(Command, Connection, Transaction, commandType, commandText, Parameters);
            bool result = true;
            try
            {
                ReturnValue = Command.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                ReturnValue = 0;
                LastError = e.Message;
                result = false;
            }
            Command.Parameters.Clear(); // Remove parameters for reusing purpose
            return result;
            
            
        }
        /// <summary>
        /// Returns the first column of the first row; exceptions reach the caller.
        /// </summary>
        public object ExecuteScalar(CommandType commandType, string commandText)
        {
            object retVal;
            Command = DBEngineFactory.GetCommand(Provider);
            PrepareCommand(Command, Connection, Transaction, commandType, commandText, Parameters);
            retVal = Command.ExecuteScalar();
            Command.Parameters.Clear();
            return retVal;
        }
        /// <summary>
        /// The provider's adapter fills a new DataSet with one table per result set; exceptions
        /// reach the caller.
        /// </summary>
        public DataSet ExecuteDataSet(CommandType commandType, string commandText)
        {
            Command = DBEngineFactory.GetCommand(Provider);
            PrepareCommand(Command, Connection, Transaction, commandType, commandText, Parameters);
            IDbDataAdapter da = DBEngineFactory.GetDataAdapter(Provider);
            da.SelectCommand = Command;
            DataSet ds = new DataSet();
            da.Fill(ds);
            Command.Parameters.Clear();
            return ds;
        }
        public string LastError
        {
            get { return _lasterror; }
            // The SqlClient message for an unreachable server is replaced by a fixed localized
            // message; every other message is stored unchanged.
            set
            {
                _lasterror = value.StartsWith("A network-related or instance-specific error occurred while establishing a connection") ? "ارتباط با بانک اطلاعاتی نرم افزار قطع می باشد، لطفا دقایقی دیگر دوباره امتحان نمایید" : value;
            }
        }
        public bool ApplyOrderOnSelect
        {
            get { return _applyorderonselect; }
            set { _applyorderonselect = value; }
        }
        /// <summary>
        /// Returns 1 if a matching row exists, 0 if none, -1 on failure with LastError set.
        /// Non-SqlServer providers go through CountOf and map its count to these values.
        /// </summary>
        public int Exists(string TableName, string WhereCondition)
        {
            if (this.Provider != DataProviders.SqlServer)
            {
                int res = CountOf(TableName, WhereCondition);
                if (res < 0)
                    return -1;
                else if (res > 0)
                    return 1;
                else
                    return 0;
            }
            else
            {
                DataTable StackTable = null;
                try
                {
                    // A non-null table makes ExecuteStatement fill it instead of running a
                    // non-query; no order column is added, so cell [0][0] holds the 1 or 0 from
                    // the batch.
                    StackTable = new DataTable("xml");
                    // An empty WhereCondition tests the whole table.
                    string cmdText = "if Exists (Select * From " + TableName +
                                        (string.IsNullOrEmpty(WhereCondition) ? "" : " Where " + WhereCondition) + ") Select 1 else Select 0";
                    Command = DBEngineFactory.GetCommand(Provider);
                    PrepareCommand(Command, Connection, Transaction, CommandType.Text, cmdText, Parameters);
                    bool result = ExecuteStatement(Command, ref StackTable);
                    if (!result) StackTable = null;
                }
                catch (Exception ee)
                {
                    LastError = ee.Message;
                    StackTable = null;
                }
                if (StackTable == null)
                    return -1;
                else
                    return System.Convert.ToInt32(StackTable.Rows[0][0]);
            }
        }
        /// <summary>
        /// Copies All DataTable Rows Into Table in Database. By Default, table schema will be retrieved from Database.
        /// </summary>
        /// <param name="TableName"> Name of Table in DataBase that all DataRow(s) of DataTable will be copied into.</param>
        /// <param name="dataTable"> DataTable that will be Copied to Database. </param>
        /// <returns></returns>
        public bool BulkCopy(string TableName, DataTable dataTable)
        {
            return BulkCopy(TableName, dataTable, SqlBulkCopyOptions.Default);
        }
        /// <summary>
        /// Copies All DataTable Rows Into Table in Database. By Providing SqlBulkCopyOptions, Destination table schema can be Checked or Not.
        /// </summary>
        /// <param name="TableName">Name of Table in DataBase that all DataRow(s) of DataTable will be copied into.</param>
        /// <param name="dataTable"> DataTable that will be Copied to Database. </param>
        /// <param name="sqlBulkCopyOption"> SqlBulkCopyOptions. </param>
        /// <returns></returns>
        public bool BulkCopy(string TableName, DataTable dataTable, SqlBulkCopyOptions sqlBulkCopyOption)
        {
            // Only SqlServer is handled; other providers throw instead of returning false.
            if (Provider == DataProviders.SqlServer)
            {
                // The bulk copy joins the active transaction when there is one; the casts need the
                // SqlClient connection and transaction types.
                SqlBulkCopy bulkCopy = new SqlBulkCopy((SqlConnection)this.Connection, sqlBulkCopyOption, (SqlTransaction)Transaction);
                bulkCopy.ColumnMappings.Clear();
                // Each source column maps to the destination column of the same name, so column
                // order in the DataTable does not matter, but each name has to exist in the
                // destination table.
                foreach (DataColumn dataCol in dataTable.Columns)
                    bulkCopy.ColumnMappings.Add(dataCol.ColumnName, dataCol.ColumnName);
                // Rows go to the server in batches of 50, and the timeout is int.MaxValue seconds.
                bulkCopy.BulkCopyTimeout = int.MaxValue;
                bulkCopy.DestinationTableName = TableName;
                try
                {
                    bulkCopy.BatchSize = 50;
                    bulkCopy.WriteToServer(dataTable);
                    return true;
                }
                catch (Exception ee) { LastError = ee.Message; return false; }
                finally { bulkCopy.Close(); }
            }
            else
                throw new Exception("BulkCopy For " + Provider.ToString() + "  is not implemented.");
        }
        /// <summary>
        /// This method updates the rows of the provided DataTable in the specified Table in DataBase, matched by KeyField, using a single IDbCommand.
        /// </summary>
        /// <param name="TableName"></param>
        /// <param name="dataTable"></param>
        /// <param name="KeyFieldName"></param>
        /// <returns></returns>
        public bool BulkUpdate(string TableName, DataTable dataTable, string KeyFieldName)
        {
            try
            {

                Command = DBEngineFactory.GetCommand(Provider);
                string Flds = "";
                foreach (DataColumn dc in dataTable.Columns)
                {
                    if (dc.ColumnName.ToLower() != KeyFieldName.ToLower())
                    {
                        Flds += (Flds == "" ? "" : ",") + dc.ColumnName + " = @" + dc.ColumnName;
                        Command.Parameters.Add(SourceColumnParameter(dc.ColumnName));
                    }
                }
                Command.Parameters.Add(SourceColumnParameter(KeyFieldName));
                string strCommand = "Update " + TableName + " Set " + Flds +" Where " + KeyFieldName + " = @" + KeyFieldName;
                // PrepareCommand also attaches the shared Parameters list, replacing any
                // source-column parameter of the same name.
                PrepareCommand(Command, Connection, Transaction, CommandType.Text, strCommand, Parameters);

                IDbDataAdapter da = DBEngineFactory.GetDataAdapter(this.Provider);
                da.UpdateCommand = Command;
                DataSet ds=new DataSet();
                // A DataTable that already belongs to another DataSet makes this Add throw; the
                // catch turns that into LastError and false.
                ds.Tables.Add(dataTable);
                // Update(DataSet) looks for the DataSet table that the default source name "Table"
                // maps to, so dataTable.TableName has to equal TableName; only rows in the
                // Modified state run the UpdateCommand.
                da.TableMappings.Add("Table", TableName);
                da.Update(ds);

                return true;
            }
            catch (Exception ee) { LastError = ee.Message; return false; }
        }                
        // The adapter fills each row's value into the parameter of its column.
        IDataParameter SourceColumnParameter(string ColumnName)
        {
            IDataParameter p = DBEngineFactory.GetParameter(Provider);
            p.ParameterName = ColumnName;
            p.SourceColumn = ColumnName;
            return p;
        }
        /// <summary>
        /// Core select: runs CommandText into a new table and returns null with LastError set on
        /// failure. StartRow seeds the order column, so a page starting at row 21 numbers its rows
        /// 21, 22 and onward.
        /// </summary>
        DataTable SelectData(string CommandText, int StartRow)
        {
            DataTable StackTable = null;
            try
            {
                StackTable = new DataTable("xml");
                if (this.ApplyOrderOnSelect)
                {
                    // Added before the fill, so the column comes first and each row the adapter
                    // appends gets the next number.
                    DataColumn orderCol = new DataColumn("order", typeof(decimal));
                    orderCol.AutoIncrement = true;
                    orderCol.AutoIncrementSeed = StartRow;
                    StackTable.Columns.Add(orderCol);
                }

                Command = DBEngineFactory.GetCommand(Provider);
                PrepareCommand(Command, Connection, Transaction, CommandType.Text, CommandText, Parameters);
                bool result = ExecuteStatement(Command, ref StackTable);
                if (!result) StackTable = null;
            }
            catch (Exception ee)
            {
                LastError = ee.Message;
                StackTable = null;
            }
            return StackTable;
        }
        /// <summary>
        /// Without AllowPaging this is a plain select. Otherwise it can store the total count in
        /// Paging.BaseRowsCount, reads page 0 with a top clause, and reads later pages with a
        /// cursor script that collects one page of primary keys and joins the rows back.
        /// </summary>
        public DataTable SelectData(string TablesName, string Fields, string WhereConditions, string SortStr, PagingSetting Paging)
        {
            bool success = true;
            DataTable StackTable = null;
            if (!Paging.AllowPaging)
            {
                StackTable = SelectData(TablesName, Fields, WhereConditions, SortStr);
                if (StackTable == null) success = false;
            }
            else
            {
                if (success)
                {
                    if (Paging.ReturnBaseRowsCount)
                    {
                        // Read by column name, so the order column added by SelectData does not
                        // shift it.
                        DataTable BaseRowCountTable = SelectData(TablesName, "Count(*) As RecCount", WhereConditions);
                        if (BaseRowCountTable == null) success = false;
                        else Paging.BaseRowsCount = System.Convert.ToDecimal(BaseRowCountTable.Rows[0]["RecCount"]);
                    }
                }
                if (success && Paging.PageIndex == 0)
                {
                    StackTable = SelectData(TablesName, "top " + Paging.PageSize + " " + Fields, WhereConditions, SortStr);
                    if (StackTable == null) success = false;
                }
                if (success && Paging.PageIndex > 0)
                {
                    // Without SortStr the primary key orders both the cursor and the final select,
                    // so both see rows in the same order.
                    string theSortStr = string.IsNullOrEmpty(SortStr) ? Paging.PrimaryKeyFieldName : SortStr;
                    string whrCond = (string.IsNullOrEmpty(WhereConditions) ? "" : " Where " + WhereConditions);
                    string strCondSort = " " + whrCond + " Order By " + theSortStr;
                    string enter = "\r\n";
                    // Example: PageIndex 2 and PageSize 10 give row 21. Past the end, as with 31
                    // against BaseRowsCount 25, it becomes 25 - 10 = 15, the start of the last
                    // full page; zero or less, when BaseRowsCount is below PageSize, becomes 1.
                    int startRow = Paging.PageIndex * Paging.PageSize + 1;
                    if (startRow > Paging.BaseRowsCount) { startRow = System.Convert.ToInt32(Paging.BaseRowsCount - Paging.PageSize); }
                    if (startRow <= 0) startRow = 1;
                    // The cursor holds at most startRow + PageSize keys; fetching relative
                    // @__StartRow from before the first row lands on row startRow, and the loop
                    // stores up to PageSize keys in a table variable. The key column has to hold
                    // int values, since @__Pk and __pk are declared Int.
                    string strCommand =
            enter + "----------------------" 					+enter+
            "declare @__StartRow int"  		                +enter+
            "Declare @__ReadedRecords int" 	                +enter+
            "Set @__ReadedRecords = 0" 		                +enter+
            "Set @__StartRow = " + startRow.ToString() 		+enter+
            "Declare @__Pk Int" 							+enter+
            "Declare @__SelectStr Varchar(8000)" 			+enter+
            "Declare @__PkSelectStr Varchar(8000)" 			+enter+
            "------------------------------" 			    +enter+
            "Declare @__PkTable TABLE(__pk int)" 			+enter+
            "declare PagingCursor Cursor local DYNAMIC Read_Only For Select Top " + (startRow + Paging.PageSize) + " " + Paging.PrimaryKeyFieldName + " From " + TablesName + " " + strCondSort +enter+
            "  Open PagingCursor"+ enter + 
            "Fetch relative @__StartRow From PagingCursor Into @__Pk" + enter +
            "While @@FETCH_STATUS = 0 And " + Paging.PageSize + " > @__ReadedRecords"+ enter +
            "Begin"+ enter +
            "\tSet @__ReadedRecords = @__ReadedRecords + 1"+ enter +
            "\tInsert @__PkTable(__pk) Values (@__Pk)"+ enter +
            "\tFetch Next From PagingCursor Into @__Pk"+ enter +
            "End"+ enter +
            "Close PagingCursor"+ enter +
            "Deallocate PagingCursor"+ enter +
            "Select " + Fields +
            "  From " + TablesName +
            " Join @__PkTable As tblPK On " + Paging.PrimaryKeyFieldName + " = tblPK.__PK " + strCondSort + enter +
            "Delete @__pkTable";
                    // Seeding the order column with startRow keeps row numbers continuous across
                    // pages.
                    StackTable = SelectData(strCommand, startRow);
                    if (StackTable == null) success = false;
                }
            }
            if (success) return StackTable;
            else return null;
            
        }
        public DataTable SelectData(string TableName, string Fields, string WhereCondition, string SortStr)
        {
            // Where and Order By are added only for non-empty arguments; numbering starts at 1.
            string CommandText = "Select " + Fields + " From " + TableName +
                                        (string.IsNullOrEmpty(WhereCondition) ? "" : " Where " + WhereCondition) +
                                        (string.IsNullOrEmpty(SortStr) ? "" : " Order By " + SortStr);
            return SelectData(CommandText, 1);
        }
        public DataTable SelectData(string TableName, string Fields, string WhereCondition)
        {
            return SelectData(TableName, Fields, WhereCondition, null);
        }
        public DataTable SelectData(string TableName, string Fields)
        {
            return SelectData(TableName, Fields, null);
        }
        public DataTable SelectData(string TableName)
        {
            // Selects all columns with no filter or sort.
            return SelectData(TableName, "*");
        }
        /// <summary>
        /// Counts Rows of a specified Table in a Database.
        /// </summary>
        /// <param name="TableName"></param>
        /// <returns></returns>
        public int CountOf(string TableName)
        {
            return CountOf(TableName, "");
        }
        /// <summary>
        /// Counts Rows of a table in a Database, that Matches a specified condition.
        /// </summary>
        /// <param name="TableName"></param>
        /// <param name="Condition"></param>
        /// <returns></returns>
        public int CountOf(string TableName, string Condition)
        {
            // Returns the count, or -1 when the select fails or does not yield exactly one row;
            // the count is read by name, so the order column does not interfere.
            int rCount = -1;
            DataTable stackTable = SelectData(TableName, "Count(*) As myCount", Condition);
            if (stackTable != null)
                if (stackTable.Rows.Count == 1)
                    rCount = System.Convert.ToInt32(stackTable.Rows[0]["myCount"]);
            stackTable = null;
            return rCount;
        }
        /// <summary>
        /// Identity receives the new identity value on SqlServer and -1 on the other listed
        /// providers.
        /// </summary>
        public bool InsertData(ref decimal Identity, string TableName, string Fields, params object[] Values)
        {
            return InsertData(true, ref Identity, TableName, Fields, Values);
        }
        public bool InsertData(string TableName, string Fields, params object[] Values)
        {
            decimal Identity = -1; // Not Gonna set
            return InsertData(false, ref Identity, TableName, Fields, Values);
        }
        bool InsertData(bool ReturnIdentity, ref decimal Identity, string TableName, string Fields, params object[] Values)
        {
            string myFields, myValues;
            // The __P parameters stay in Parameters afterwards; the next insert or update
            // overwrites them by name.
            bool success = PrepareFieldsAndValues(Fields, Values, out myFields, out myValues, false);
            if(success)
            {
                string strCommand = "Insert Into " + TableName + " (" + myFields + ") Values (" + myValues + ")";
                Command = DBEngineFactory.GetCommand(Provider);
                PrepareCommand(Command, Connection, Transaction, CommandType.Text, strCommand, Parameters);
                return ExecuteStatement(TableName, Command, ReturnIdentity, ref Identity);
            }
            else return false;
        }
        public bool UpdateData(string TableName, string WhereCondition, string Fields, params object[] Values)
        {
            string myFields, myValues;
            bool success = PrepareFieldsAndValues(Fields, Values, out myFields, out myValues, true);
            if (success)
            {
                string strCommand = "Update " + TableName +
                    (Values.Length == 0 ? "" : " Set " + myValues) + (string.IsNullOrEmpty(WhereCondition) ? "" : " Where " + WhereCondition);
                Command = DBEngineFactory.GetCommand(Provider);
                PrepareCommand(Command, Connection, Transaction, CommandType.Text, strCommand, Parameters);
                return ExecuteStatement(Command);
            }
            else return false;
        }
        public bool DeleteData(string TableName, string WhereCondition)
        {
            int ef;
            return DeleteData(TableName, WhereCondition, out ef);
        }
		/// <summary>
		/// An empty WhereCondition deletes every row; AffectedRows comes from ExecuteNonQuery and
		/// is 0 on failure.
		/// </summary>
		public bool DeleteData(string TableName, string WhereCondition, out int AffectedRows)
		{
			string strCommand = "Delete From " + TableName + (string.IsNullOrEmpty(WhereCondition)?"":" Where " + WhereCondition);
			return ExecuteNonQuery(CommandType.Text, strCommand, out AffectedRows);
		}
        public bool ExecuteQuery(string commandText)
        {
            // Uses its own command and disposes it, so the Command property is left untouched,
            // also when Open runs the VfpOleDb setup statement.
            IDbCommand cmd = DBEngineFactory.GetCommand(Provider);
            PrepareCommand(cmd, Connection, Transaction, CommandType.Text, commandText, Parameters);

            bool result = ExecuteStatement(cmd);
            cmd.Parameters.Clear(); // Remove parameters for reusing purpose
            cmd.Dispose();
            return result;
        }
        // Helper methods
        bool ExecuteStatement(IDbCommand cmd, ref DataTable StackTable)
        {
            try
            {
                if (StackTable == null)
                    cmd.ExecuteNonQuery();
                else
                    switch (this.Provider)
                    {
                        case DataProviders.SqlServer:
                            SqlDataAdapter adp = new SqlDataAdapter();
                            adp.SelectCommand = (SqlCommand)Command;
                            adp.Fill(StackTable);
                            adp.Dispose();
                            adp = null;
                            break;
                        case DataProviders.VfpOleDb:
                            OleDbDataAdapter adp2 = new OleDbDataAdapter();
                            adp2.SelectCommand = (OleDbCommand)Command;
                            adp2.Fill(StackTable);
                            adp2.Dispose();
                            adp2 = null;
                            break;
                        case DataProviders.OleDB:
                            OleDbDataAdapter adp3 = new OleDbDataAdapter();
                            adp3.SelectCommand = (OleDbCommand)Command;
                            adp3.Fill(StackTable);
                            adp3.Dispose();
                            adp3 = null;
                            break;
                        case DataProviders.Odbc:
                            OdbcDataAdapter adp4 = new OdbcDataAdapter();
                            adp4.SelectCommand = (OdbcCommand)Command;
                            adp4.Fill(StackTable);
                            adp4.Dispose();
                            adp4 = null;
                            break;
                        default:
                            // Providers without a case use the factory adapter, which has to
                            // derive from DbDataAdapter for the cast to succeed.
                            DbDataAdapter adp5 = (DbDataAdapter)DBEngineFactory.GetDataAdapter(Provider);
                            adp5.SelectCommand = (DbCommand)Command;
                            adp5.Fill(StackTable);
                            adp5.Dispose();
                            adp5 = null;
                            break;
                    }
                return true;
            }
            catch (Exception ee)
            {
                LastError = ee.Message+"\r\n"+cmd.CommandText;
                return false;
            }
        }
        bool ExecuteStatement(IDbCommand cmd)
        {
            decimal Identity = -1; // Not Gonna set
            return ExecuteStatement("", cmd, false, ref Identity);
        }
        /// <summary>
        /// With returnIdentity false the command just runs as a non-query. With it true, SqlServer
        /// appends "select SCOPE_IDENTITY()" to a text command and reads the new identity with
        /// ExecuteScalar, while Oracle, MySql, Odbc, VfpOleDb and OleDB run the command and set
        /// Identity to -1.
        /// </summary>
        bool ExecuteStatement(string TableName, IDbCommand cmd, bool returnIdentity, ref decimal Identity)
        {
            try
            {
                if (returnIdentity)
                {
                    switch (this.Provider)
                    {
                        case DataProviders.Oracle:
                        case DataProviders.MySql:
                        case DataProviders.Odbc:
                           cmd.ExecuteNonQuery();
                           Identity = -1;
                           break;

                        case DataProviders.SqlServer:
                            if (cmd.CommandType == CommandType.Text)
                                cmd.CommandText += ";select SCOPE_IDENTITY()";
                            Identity = System.Convert.ToDecimal(cmd.ExecuteScalar());
                            break;
                        case DataProviders.VfpOleDb:
                            cmd.ExecuteNonQuery();
                            Identity = -1;
                            break;
                        case DataProviders.OleDB:
                            cmd.ExecuteNonQuery();
                            Identity = -1;
                            break;

                    }
                }
                else
                    cmd.ExecuteNonQuery();
                return true;
            }
			catch (Exception ee)
			{
                LastError = ee.Message + "\r\n" + cmd.CommandText;
                return false;
			}
        }
        /// <summary>
        /// Builds the field list and, per value, a parameter marker or a fixed literal; myValues
        /// holds "field = marker" pairs when mixFieldAndValueForUpdate is true. The loop runs over
        /// Values, so Fields has to name at least as many columns; extra names are ignored. The
        /// result is true in every case.
        /// </summary>
        bool PrepareFieldsAndValues(string Fields, object[] Values, out string myFields, out string myValues, bool mixFieldAndValueForUpdate)
        {
            myFields = myValues = "";
            // Empty entries from doubled commas are dropped; names are not trimmed.
            string[] FieldsSplitted = Fields.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            int colCount = Values.Length;

            for (int j = 0; j < colCount; j++)
            {
                bool useTSQLExpresion = false;
                myFields += (j > 0 ? ", " : "") + FieldsSplitted[j];
                // DateTime.MinValue and 1 January 1900 at any time are written as a literal
                // instead of a parameter, {} for VfpOleDb and '' otherwise, and no __P parameter
                // is added there. Example: Values ("abc", DateTime.MinValue) give "@__P0, ''".
                if (Values[j] != null && Values[j].GetType() == typeof(DateTime))
                {
                    DateTime d = System.Convert.ToDateTime(Values[j]);
                    if (d == DateTime.MinValue)
                        useTSQLExpresion = true;
                    else if (d.Year == 1900 && d.Month == 1 && d.Day == 1)
                        useTSQLExpresion = true;
                }
                if (useTSQLExpresion)
                {
                    if (Provider == DataProviders.VfpOleDb)
                        myValues += (j > 0 ? ", " : "") + (mixFieldAndValueForUpdate ? FieldsSplitted[j] + " = " : "") + "{}";
                    else
                        myValues += (j > 0 ? ", " : "") + (mixFieldAndValueForUpdate ? FieldsSplitted[j] + " = " : "") + "''";
                }
                else
                {
                    // Null and DBNull both become DBNull.Value, since AddParameters calls GetType
                    // on its argument.
                    if (Values[j] == null || Values[j] == DBNull.Value)
                        this.AddParameters("__P" + j, DBNull.Value);
                    else
                        this.AddParameters("__P" + j, Values[j]);
                    // VfpOleDb gets "?" directly; Odbc gets ParamPreDefiner names that
                    // PrepareCommand later turns into "?".
                    if(Provider== DataProviders.VfpOleDb)
                        myValues += (j > 0 ? ", " : "") + (mixFieldAndValueForUpdate ? FieldsSplitted[j] + " = " : "") + "?";
                    else
                    myValues += (j > 0 ? ", " : "") + (mixFieldAndValueForUpdate ? FieldsSplitted[j] + " = " : "") +  ParamPreDefiner + "__P" + j;
                }
            }
            return true;
        }
        /// <summary>
        /// Runs procedureName as a stored procedure with the shared Parameters list, as filled
        /// through AddParameters, and returns false with LastError set on failure.
        /// </summary>
        public bool RunProcedure(string procedureName, params object[] parameters)
        {
            Command = DBEngineFactory.GetCommand(Provider);
            PrepareCommand(Command, Connection, Transaction, CommandType.StoredProcedure, procedureName, Parameters);

            return ExecuteStatement(Command);
        }
        public DbInfo GetDbInfo(params DbInfo.DbInfoOptions[] dbInfoOption)
        {
            return default(DbInfo);
        }
        #endregion
    }
}
