/*
 * xUnit tests of the DataAccess factory and its execute methods, run against the database that
 * configuration names by default, which these tests expect to reach through ODBC. Each test uses
 * Db, InsertSql, Row and Count inherited from PersonTable, writes Person rows with explicit Ids
 * and checks the outcome through Count. They cover which subclass Create returns for each name,
 * each execute kind and NULL handling. They also cover how failures and commits behave, both under
 * the library's own transaction and under one the caller passes in.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Odbc;
using FENTATRO.FrameworkV2.DataLayer;
using FENTATRO.FrameworkV2.DataLayer.Odbc;
using FENTATRO.FrameworkV2.DataLayer.OleDb;
using FENTATRO.FrameworkV2.DataLayer.SqlClient;
using Xunit;

namespace DataLayer.Tests
{
    public class DataAccessTests : PersonTable
    {
        [Fact]
        public void CreateWithoutName_UsesTheDefaultDatabaseSetting()
        {
            // The first entry is SqlServer; DefaultDatabase names the ODBC one.
            Assert.IsType<OdbcDataAccess>(DataAccess.Create());
            Assert.IsType<OdbcDataAccess>(DataAccess.DefaultInstance);
        }

        [Fact]
        public void CreateWithoutTheSetting_UsesTheFirstEntryOfTheProgramsFile()
        {
            // The machine-level LocalSqlServer entry stands before the entries of App.config.
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // Edits and saves the test program's own config file, so the setting must be put back
            // in finally or later tests would see no DefaultDatabase. xUnit runs the tests of one
            // class one after another, so no other test here runs meanwhile.
            config.AppSettings.Settings.Remove("DefaultDatabase");
            config.Save();
            // Without RefreshSection, ConfigurationManager would keep serving the cached
            // appSettings and Create would still see DefaultDatabase.
            ConfigurationManager.RefreshSection("appSettings");
            try
            {
                Assert.Contains("14330", DataAccess.Create().CreateConnection().ConnectionString);
            }
            finally
            {
                // Restored as Sqlite, the name the first test relies on, since Create("Sqlite")
                // gives an OdbcDataAccess.
                config.AppSettings.Settings.Add("DefaultDatabase", "Sqlite");
                config.Save();
                ConfigurationManager.RefreshSection("appSettings");
            }
        }

        [Fact]
        public void Create_PicksTheProviderByProviderName()
        {
            Assert.IsType<SqlClientDataAccess>(DataAccess.Create("SqlServer"));
            Assert.IsType<OdbcDataAccess>(DataAccess.Create("Sqlite"));
            Assert.Throws<NotImplementedException>(() => DataAccess.Create("Oracle"));
            Assert.IsType<OleDbDataAccess>(DataAccess.Create("OleDb"));
        }

        [Fact]
        public void ExecuteNonQuery_StoresTheRowAndANullAsDBNull()
        {
            // A null City is stored as NULL, and ExecuteScalar hands it back as DBNull.Value, not
            // as null.
            Assert.Equal(1, Db.ExecuteNonQuery(InsertSql, Row(1, "Ada", null)));
            Assert.Equal(DBNull.Value, Db.ExecuteScalar("SELECT [City] FROM Person WHERE [Id] = 1"));
        }

        [Fact]
        public void ExecuteNonQuery_Failing_ThrowsAndStoresNothing()
        {
            // This overload takes CommandType.Text before the parameters. The row with a null Name
            // is expected to fail with OdbcException and leave nothing stored.
            Assert.Throws<OdbcException>(() => Db.ExecuteNonQuery(InsertSql, CommandType.Text, Row(1, null, "Oslo")));
            Assert.Equal(0, Count());
        }

        [Fact]
        public void ExecuteNonQuery_InTheCallersTransaction_LeavesTheCommitToTheCaller()
        {
            using (IDbConnection conn = Db.CreateConnection())
            {
                conn.Open();
                IDbTransaction tran = conn.BeginTransaction();
                Assert.Equal(1, Db.ExecuteNonQuery(InsertSql, conn, tran, Row(1, "Ada", "London")));
                // Count reads 0 before the commit, so the insert stays invisible outside tran
                // until the caller commits it.
                Assert.Equal(0, Count());
                tran.Commit();
            }
            Assert.Equal(1, Count());
        }

        [Fact]
        public void ExecuteNonQuery_FailingInTheCallersTransaction_RollsItBack()
        {
            using (IDbConnection conn = Db.CreateConnection())
            {
                conn.Open();
                IDbTransaction tran = conn.BeginTransaction();
                Db.ExecuteNonQuery(InsertSql, conn, tran, Row(1, "Ada", "London"));
                // Reusing Id 1 makes the second insert fail; afterwards not even the first,
                // successful insert is left.
                Assert.Throws<OdbcException>(() => Db.ExecuteNonQuery(InsertSql, conn, tran, Row(1, "Ada", "London")));
            }
            Assert.Equal(0, Count());
        }

        [Fact]
        public void ExecuteScalar_ReturnsTheFirstValue()
        {
            Db.ExecuteNonQuery(InsertSql, Row(1, "Ada", "London"));
            Assert.Equal("Ada", Db.ExecuteScalar("SELECT [Name] FROM Person WHERE [Id] = ?", CommandType.Text,
                Db.CreateDataParameter("Id", DbType.Int32, 1)));
        }

        [Fact]
        public void ExecuteReader_ReadsTheRows()
        {
            Db.ExecuteNonQuery(InsertSql, Row(1, "Ada", "London"));
            Db.ExecuteNonQuery(InsertSql, Row(2, "Linus", "Helsinki"));
            List<string> names = new List<string>();
            using (IDataReader reader = Db.ExecuteReader("SELECT [Name] FROM Person WHERE [Id] > ?",
                Db.CreateDataParameter("Id", DbType.Int32, 1)))
            {
                while (reader.Read()) names.Add((string)reader["Name"]);
            }
            Assert.Equal(new[] { "Linus" }, names);
        }

        [Fact]
        public void ExecuteReader_OnTheCallersConnection_LeavesItOpen()
        {
            Db.ExecuteNonQuery(InsertSql, Row(1, "Ada", "London"));
            using (IDbConnection conn = Db.CreateConnection())
            {
                // conn is not opened here, yet afterwards it is Open: ExecuteReader opens it, and
                // disposing the reader does not close it.
                using (IDataReader reader = Db.ExecuteReader("SELECT [Name] FROM Person", conn))
                {
                    Assert.True(reader.Read());
                    Assert.Equal("Ada", reader["Name"]);
                }
                Assert.Equal(ConnectionState.Open, conn.State);
            }
        }

        [Fact]
        public void IsReaderContains_IsFalseForAMissingColumnAndANullValue()
        {
            Db.ExecuteNonQuery(InsertSql, Row(1, "Ada", null));
            using (IDataReader reader = Db.ExecuteReader("SELECT [Name], [City] FROM Person"))
            {
                reader.Read();
                Assert.True(DataAccess.IsReaderContains(reader, "Name"));
                Assert.False(DataAccess.IsReaderContains(reader, "Missing"));
                // City holds NULL in this row, and IsReaderContains treats that like a missing
                // column. That is what lets PersonProvider.CreateEntities skip NULLs.
                Assert.False(DataAccess.IsReaderContains(reader, "City"));
            }
        }

        [Fact]
        public void ExecuteDataSet_FillsATable()
        {
            Db.ExecuteNonQuery(InsertSql, Row(1, "Ada", "London"));
            Db.ExecuteNonQuery(InsertSql, Row(2, "Linus", "Helsinki"));
            DataSet ds = Db.ExecuteDataSet("SELECT [Name] FROM Person WHERE [Id] < ?", CommandType.Text,
                Db.CreateDataParameter("Id", DbType.Int32, 3));
            Assert.Single(ds.Tables);
            Assert.Equal(2, ds.Tables[0].Rows.Count);
        }

        [Fact]
        public void ExecuteBatch_InATransaction_RunsAllFourTypesAndRaisesTheirEvents()
        {
            ExecuteBatchItem insert = new ExecuteBatchItem(InsertSql, Row(1, "Ada", "London"), ExecuteTypes.ExecuteNonQuery);
            ExecuteBatchItem scalar = new ExecuteBatchItem("SELECT COUNT(*) FROM Person", ExecuteTypes.ExecuteScalar);
            ExecuteBatchItem reader = new ExecuteBatchItem("SELECT [Name] FROM Person", ExecuteTypes.ExecuteReader);
            // null is accepted as the parameter array.
            ExecuteBatchItem dataSet = new ExecuteBatchItem("SELECT [City] FROM Person", null, ExecuteTypes.ExecuteDataSet);
            List<string> events = new List<string>();
            insert.OnExecuting += (sender, e) => events.Add("executing");
            // The handler reads Result from the sender, so "executed 1" shows Result is already
            // set when OnExecuted fires. Only insert has handlers, so no other item adds events.
            insert.OnExecuted += (sender, e) => events.Add("executed " + ((ExecuteBatchItem)sender).Result);

            Db.ExecuteBatch(new List<ExecuteBatchItem> { insert, reader, scalar, dataSet }, true);

            Assert.Equal(new[] { "executing", "executed 1" }, events);
            Assert.Equal(1, Convert.ToInt32(scalar.Result));
            // A reader result stays open after ExecuteBatch returns, and disposing it is up to the
            // caller.
            using (IDataReader r = (IDataReader)reader.Result)
            {
                Assert.True(r.Read());
                Assert.Equal("Ada", r["Name"]);
            }
            Assert.Equal("London", ((DataSet)dataSet.Result).Tables[0].Rows[0]["City"]);
            Assert.Equal(1, Count());
        }

        [Fact]
        public void ExecuteBatch_FailingItem_RollsBackTheItemsBeforeIt()
        {
            List<ExecuteBatchItem> items = new List<ExecuteBatchItem>
            {
                new ExecuteBatchItem(InsertSql, Row(1, "Ada", "London"), ExecuteTypes.ExecuteNonQuery),
                new ExecuteBatchItem(InsertSql, Row(1, "Ada", "London"), ExecuteTypes.ExecuteNonQuery)
            };
            // Both items insert Id 1, so the second fails; a Count of 0 shows the first was rolled
            // back with it.
            Assert.Throws<OdbcException>(() => Db.ExecuteBatch(items, true));
            Assert.Equal(0, Count());
        }

        [Fact]
        public void ExecuteBatch_OnTheCallersConnection_RunsInTheCallersTransaction()
        {
            ExecuteBatchItem insert = new ExecuteBatchItem(InsertSql, Row(1, "Ada", "London"), ExecuteTypes.ExecuteNonQuery);
            ExecuteBatchItem scalar = new ExecuteBatchItem("SELECT COUNT(*) FROM Person", ExecuteTypes.ExecuteScalar);
            using (IDbConnection conn = Db.CreateConnection())
            {
                conn.Open();
                IDbTransaction tran = conn.BeginTransaction();
                // This overload takes no transaction flag and runs inside tran. The scalar inside
                // sees the row, while Count outside sees none until the caller commits.
                Db.ExecuteBatch(new List<ExecuteBatchItem> { insert, scalar }, conn, tran);
                Assert.Equal(1, Convert.ToInt32(scalar.Result));
                Assert.Equal(0, Count());
                tran.Commit();
            }
            Assert.Equal(1, Count());
        }
    }
}
