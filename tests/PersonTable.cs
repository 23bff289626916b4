using System;
using System.Data;
using FENTATRO.FrameworkV2.DataLayer;
using Xunit;

// All tests share one SQLite file and the per-thread session cache.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DataLayer.Tests
{
    /// <summary>
    /// Gives each test an empty Person table, by default in the DefaultDatabase of App.config
    /// (SQLite through ODBC, so parameters bind by position).
    /// </summary>
    public abstract class PersonTable
    {
        protected readonly DataAccess Db;
        protected readonly string InsertSql;

        protected PersonTable() : this(DataAccess.DefaultInstance, "INSERT INTO Person ([Id], [Name], [City]) VALUES (?, ?, ?)")
        {
        }

        protected PersonTable(DataAccess db, string insertSql)
        {
            Db = db;
            InsertSql = insertSql;
            Db.ExecuteNonQuery("DROP TABLE IF EXISTS Person");
            Db.ExecuteNonQuery("CREATE TABLE Person ([Id] INTEGER PRIMARY KEY, [Name] TEXT NOT NULL, [City] TEXT)");
        }

        protected IDataParameter[] Row(int id, string name, string city)
        {
            return new IDataParameter[] { Db.CreateDataParameter("Id", DbType.Int32, id),
                Db.CreateDataParameter("Name", DbType.String, name), Db.CreateDataParameter("City", DbType.String, city) };
        }

        protected int Count()
        {
            return Convert.ToInt32(Db.ExecuteScalar("SELECT COUNT(*) FROM Person"));
        }
    }
}
