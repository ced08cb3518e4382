/*
 * Runs the database Engine against a SQLite file reached through ODBC, covering insert, select,
 * count, exists, update, delete, bulk update, readers and rollback. xUnit creates a new instance
 * for every test, so each test starts with an empty People table made by the constructor. Dispose
 * closes the engine and then deletes the file. Conditions refer to @names whose values are added
 * with AddParameters, and the tests call ClearParameters before switching to a different set.
 */
using System;
using System.Data;
using System.IO;
using Resources.DataBase;
using Xunit;

namespace Resources.Tests
{
    public class EngineTests : IDisposable
    {
        /// <summary>
        /// A fresh GUID path for each instance, so no two tests share a database.
        /// </summary>
        readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
        readonly Engine db;

        public EngineTests()
        {
            // This needs an ODBC driver registered under the name SQLite3. On failure, LastError
            // becomes the assertion message.
            db = new Engine(DataProviders.Odbc, "Driver=SQLite3;Database=" + file);
            Assert.True(db.ExecuteQuery("Create Table People (Id Integer Primary Key, Name Text, Age Integer)"), db.LastError);
        }

        public void Dispose()
        {
            db.Dispose();
            File.Delete(file);
        }

        [Fact]
        public void InsertsAndSelectsRowsNumberedFromOne()
        {
            Assert.True(db.InsertData("People", "Id,Name,Age", 1, "Ali", 30), db.LastError);
            Assert.True(db.InsertData("People", "Id,Name,Age", 2, "Sara", 25), db.LastError);

            db.ClearParameters();
            db.AddParameters("Age", 20);
            // SelectData takes the table, columns, condition and order. The result starts with a
            // decimal row number counted from 1, so Sara (25) comes first as {1, "Sara"} and Ali
            // (30) second.
            DataTable table = db.SelectData("People", "Name", "Age > @Age", "Age");
            Assert.NotNull(table);
            Assert.Equal(new object[] { 1m, "Sara" }, table.Rows[0].ItemArray);
            Assert.Equal(new object[] { 2m, "Ali" }, table.Rows[1].ItemArray);

            db.AddParameters("Age", 26);
            // With @Age given as 26, only Ali's 30 passes, so the count is 1.
            Assert.Equal(1, db.CountOf("People", "Age > @Age"));
        }

        [Fact]
        public void ExistsTellsWhetherARowMeetsTheCondition()
        {
            Assert.True(db.InsertData("People", "Id,Name,Age", 1, "Ali", 30), db.LastError);
            db.AddParameters("Name", "Ali");
            // Exists returns an int, 1 for a match and 0 for none, not a bool.
            Assert.Equal(1, db.Exists("People", "Name = @Name"));
            db.ClearParameters();
            db.AddParameters("Name", "Sara");
            Assert.Equal(0, db.Exists("People", "Name = @Name"));
        }

        [Fact]
        public void UpdatesAndDeletesMatchingRows()
        {
            decimal identity = 0;
            Assert.True(db.InsertData(ref identity, "People", "Id,Name,Age", 1, "Ali", 30), db.LastError);
            // With this provider the identity returned through ref is expected to be -1, not the
            // inserted Id.
            Assert.Equal(-1, identity);
            Assert.True(db.InsertData("People", "Id,Name,Age", 2, null, 25), db.LastError);

            db.ClearParameters();
            db.AddParameters("Id", 2);
            Assert.True(db.ExecuteQuery("Update People Set Age = 26 Where Id = @Id"), db.LastError);
            // UpdateData takes the table, condition, column and value. Its condition uses the @Id
            // parameter added above.
            Assert.True(db.UpdateData("People", "Id = @Id", "Name", "Sara"), db.LastError);
            db.ClearParameters();
            Assert.Equal("Sara", db.ExecuteScalar(CommandType.Text, "Select Name From People Where Id = 2"));

            int deleted;
            Assert.True(db.DeleteData("People", "Age > 26", out deleted));
            // Ali (30) is the only row with Age over 26, since Sara was set to 26, so one row is
            // deleted.
            Assert.Equal(1, deleted);
            Assert.False(db.ExecuteNonQuery(CommandType.Text, "Delete From Nowhere", out deleted));
            // A failing statement returns false and leaves the database's message, which names the
            // table, in LastError.
            Assert.Contains("Nowhere", db.LastError);
        }

        [Fact]
        public void BulkUpdateWritesChangedRowsByKey()
        {
            db.InsertData("People", "Id,Name,Age", 1, "Ali", 30);
            db.InsertData("People", "Id,Name,Age", 2, "Sara", 25);
            // Turned off before the select whose table goes back into BulkUpdate. BulkUpdate
            // matches rows on the Id key column and writes the changed Name.
            db.ApplyOrderOnSelect = false;
            DataTable people = db.SelectData("People", "Id,Name", "", "Id");
            people.TableName = "People";
            people.Rows[1]["Name"] = "Zahra";

            Assert.True(db.BulkUpdate("People", people, "Id"), db.LastError);
            DataSet stored = db.ExecuteDataSet(CommandType.Text, "Select Name From People Order By Id");
            Assert.Equal("Ali", stored.Tables[0].Rows[0][0]);
            Assert.Equal("Zahra", stored.Tables[0].Rows[1][0]);
        }

        [Fact]
        public void UnpagedSelectReadsEveryRow()
        {
            db.InsertData("People", "Id,Name,Age", 1, "Ali", 30);
            db.InsertData("People", "Id,Name,Age", 2, "Sara", 25);
            // The paging asks for page 1 of size 1, but its last flag is false, and the test
            // expects both rows back.
            DataTable table = db.SelectData("People", "Name", "", "Id", new PagingSetting(1, 1, "Id", false));
            Assert.Equal(2, table.Rows.Count);

            IDataReader reader = db.ExecuteReader(CommandType.Text, "Select Name From People Order By Id");
            Assert.True(reader.Read());
            Assert.Equal("Ali", reader.GetString(0));
            // CloseReader ends the reader opened by ExecuteReader.
            db.CloseReader();
        }

        [Fact]
        public void RolledBackTransactionLeavesNoRow()
        {
            Assert.True(db.BeginTransaction());
            Assert.True(db.InsertData("People", "Id,Name,Age", 1, "Ali", 30), db.LastError);
            db.RollBackTransaction();
            // The insert was made inside the transaction, so the rollback leaves the count at 0.
            Assert.Equal(0, db.CountOf("People"));
        }
    }
}
