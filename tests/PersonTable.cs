using System;
using System.Data;
using FENTATRO.FrameworkV2.DataLayer;
using Xunit;

// All tests share one SQLite file and the per-thread session cache.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DataLayer.Tests
{
    /// <summary>
    /// Gives each test an empty Person table in the DefaultDatabase of App.config (SQLite through
    /// ODBC, so parameters bind by position).
    /// </summary>
    public abstract class PersonTable
    {
        protected readonly DataAccess Db = DataAccess.DefaultInstance;

        protected PersonTable()
        {
            Db.ExecuteNonQuery("DROP TABLE IF EXISTS Person");
            Db.ExecuteNonQuery("CREATE TABLE Person ([Id] INTEGER PRIMARY KEY, [Name] TEXT NOT NULL, [City] TEXT)");
        }

        protected IDataParameter[] Row(int id, string name, string city)
        {
            return new IDataParameter[] { Db.CreateDataParameter("Id", DbType.Int32, id),
                Db.CreateDataParameter("Name", DbType.String, name), Db.CreateDataParameter("City", DbType.String, city) };
        }

        protected const string InsertSql = "INSERT INTO Person ([Id], [Name], [City]) VALUES (?, ?, ?)";

        protected int Count()
        {
            return Convert.ToInt32(Db.ExecuteScalar("SELECT COUNT(*) FROM Person"));
        }
    }
}
