/*
 * Runs the PersonTable tests through the SqlClient provider against a server in SQL Server's
 * dialect that this class starts itself. A static field starts the server and creates the
 * DataAccess once. This happens before the first test constructor, whose base constructor rebuilds
 * Person on that server. The tests cover parameterised non-queries with nulls, a failure inside a
 * multi-statement command, scalar, reader and DataSet reads, and committing through ExecuteBatch
 * and through a DatabaseSession.
 */
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using FENTATRO.FrameworkV2.DataLayer;
using Xunit;

namespace DataLayer.Tests
{
    /// <summary>
    /// The SqlClient provider against the SQL Server stand-in (stubs/SqlServer), started here on
    /// the port of the SqlServer entry in App.config, in SQL Server's dialect.
    /// </summary>
    public class SqlClientTests : PersonTable
    {
        /// <summary>
        /// Static initialisation runs before the first instance constructor, so the server is
        /// listening before the base constructor drops and creates the table.
        /// </summary>
        private static readonly DataAccess SqlServer = StartStandIn();

        public SqlClientTests() : base(SqlServer, "INSERT INTO Person ([Id], [Name], [City]) VALUES (@Id, @Name, @City)")
        {
        }

        private static DataAccess StartStandIn()
        {
            string dataSource = new SqlConnectionStringBuilder(
                ConfigurationManager.ConnectionStrings["SqlServer"].ConnectionString).DataSource;
            // DataSource has the form host,port, so for "host,1433" the split yields port 1433.
            // Without a comma the index throws and the class cannot initialise.
            SqlServerStandIn.Program.Start(int.Parse(dataSource.Split(',')[1]), "sqlserver.db");
            return DataAccess.Create("SqlServer");
        }

        [Fact]
        public void ExecuteNonQuery_WithParametersAndANull_ReturnsTheCount()
        {
            Assert.Equal(1, Db.ExecuteNonQuery(InsertSql, Row(1, "Ada", null)));
            // A null City reads back as DBNull.Value, not as null.
            Assert.Equal(System.DBNull.Value, Db.ExecuteScalar("SELECT [City] FROM Person WHERE [Id] = @Id",
                Db.CreateDataParameter("@Id", DbType.Int32, 1)));
        }

        [Fact]
        public void ExecuteNonQuery_SecondStatementFailing_StoresNeither()
        {
            // The second insert repeats primary key 1. The count of zero that follows shows that
            // the first insert was not kept either.
            Assert.Throws<SqlException>(() => Db.ExecuteNonQuery(
                "INSERT INTO Person ([Id], [Name]) VALUES (1, 'Ada'); INSERT INTO Person ([Id], [Name]) VALUES (1, 'Ada')"));
            Assert.Equal(0, Count());
        }

        [Fact]
        public void ScalarReaderAndDataSet_ReadBackWhatWasStored()
        {
            Db.ExecuteNonQuery(InsertSql, Row(1, "Ada", "London"));
            Db.ExecuteNonQuery(InsertSql, Row(2, "Linus", "Helsinki"));

            Assert.Equal("Linus", Db.ExecuteScalar("SELECT [Name] FROM Person WHERE [Id] = @Id",
                Db.CreateDataParameter("@Id", DbType.Int32, 2)));
            List<string> rows = new List<string>();
            using (IDataReader reader = Db.ExecuteReader("SELECT [Id], [Name] FROM Person ORDER BY [Id]"))
            {
                while (reader.Read()) rows.Add(reader.GetInt32(0) + " " + reader.GetString(1));
            }
            Assert.Equal(new[] { "1 Ada", "2 Linus" }, rows);
            // Two result sets become two tables: all names first, then the city of Id 1.
            DataSet ds = Db.ExecuteDataSet("SELECT [Name] FROM Person; SELECT [City] FROM Person WHERE [Id] = @Id",
                Db.CreateDataParameter("@Id", DbType.Int32, 1));
            Assert.Equal(2, ds.Tables.Count);
            Assert.Equal(2, ds.Tables[0].Rows.Count);
            Assert.Equal("London", ds.Tables[1].Rows[0]["City"]);
        }

        [Fact]
        public void BatchAndSession_CommitTheirWork()
        {
            ExecuteBatchItem scalar = new ExecuteBatchItem("SELECT COUNT(*) FROM Person", ExecuteTypes.ExecuteScalar);
            Db.ExecuteBatch(new List<ExecuteBatchItem>
            {
                new ExecuteBatchItem(InsertSql, Row(1, "Ada", "London"), ExecuteTypes.ExecuteNonQuery), scalar
            }, true);
            // The scalar item ran after the insert in list order, so its Result holds the count
            // including that row.
            Assert.Equal(1, scalar.Result);

            using (DatabaseSession session = new DatabaseSession("SqlServer"))
            {
                Db.ExecuteNonQuery(InsertSql, session.DbConnection, session.DbTransaction, Row(2, "Linus", "Helsinki"));
            }
            // The session was disposed without an explicit commit, yet both rows are counted, so
            // disposal committed the second insert.
            Assert.Equal(2, Count());
        }
    }
}
