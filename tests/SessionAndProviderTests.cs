/*
 * Exercises DatabaseSession and DataProvider<Person> against the Person table that PersonTable
 * rebuilds before each test. The session tests check that a session belongs to the thread that
 * created it, and that work on its connection and transaction shows up only once it is disposed.
 * The provider tests cover lookup by entity type and database name, parameterised select, filtered
 * delete and column-list building.
 */
using System.Collections.Generic;
using System.Data;
using System.Threading;
using DataLayerExample;
using FENTATRO.FrameworkV2.DataLayer;
using Xunit;

namespace DataLayer.Tests
{
    public class SessionAndProviderTests : PersonTable
    {
        [Fact]
        public void Session_IsTheThreadsCurrentSessionAndCommitsOnDispose()
        {
            using (DatabaseSession session = new DatabaseSession())
            {
                Assert.Same(session, DatabaseSession.GetCurrentSession());
                Db.ExecuteNonQuery(InsertSql, session.DbConnection, session.DbTransaction, Row(1, "Ada", "London"));
                // The insert ran in the session's transaction, so Count, which is given no
                // transaction, sees no row until disposal commits.
                Assert.Equal(0, Count());
            }
            Assert.Null(DatabaseSession.GetCurrentSession());
            Assert.Equal(1, Count());
        }

        [Fact]
        public void GetCurrentSession_OnAnotherThread_IsNull()
        {
            using (new DatabaseSession("Sqlite"))
            {
                DatabaseSession seen = DatabaseSession.GetCurrentSession();
                // seen starts as this thread's session and the other thread overwrites it; Join
                // makes that write finish before the assert, so null shows the lookup is per
                // thread.
                Thread other = new Thread(() => seen = DatabaseSession.GetCurrentSession());
                other.Start();
                other.Join();
                Assert.Null(seen);
            }
        }

        [Fact]
        public void DataProvider_SelectsAndDeletesThroughTheMarkedProvider()
        {
            DataProvider<Person> people = DataProvider<Person>.GetInstance();
            Assert.IsType<PersonProvider>(DataProvider<Person>.GetInstance("Sqlite"));
            people.Insert(new List<Person> { new Person { Id = 1, Name = "Ada", City = "London" }, new Person { Id = 2, Name = "Grace" } });

            // Grace is stored without a City, so she is the only match for Id > 1, and the
            // filtered delete below removes only her, leaving Ada.
            List<Person> found = people.Select("SELECT * FROM Person WHERE [Id] > ?", Db.CreateDataParameter("Id", DbType.Int32, 1));
            Assert.Equal("Grace", Assert.Single(found).Name);
            Assert.Equal(1, people.DeleteByFilter("[City] IS NULL"));
            Assert.Equal(1, Count());
        }

        [Fact]
        public void DataProvider_ForANamedDatabase_SelectsFromThatDatabase()
        {
            DataAccess other = DataAccess.Create("Other");
            // The base constructor only prepared the default database, so the named one needs its
            // own Person table.
            other.ExecuteNonQuery("DROP TABLE IF EXISTS Person");
            other.ExecuteNonQuery("CREATE TABLE Person ([Id] INTEGER PRIMARY KEY, [Name] TEXT NOT NULL, [City] TEXT)");
            other.ExecuteNonQuery(InsertSql, Row(1, "Ada", "London"));

            Assert.Equal("Ada", Assert.Single(DataProvider<Person>.GetInstance("Other").Select("SELECT * FROM Person")).Name);
        }

        [Fact]
        public void CreateSelectColumns_BracketsAndJoinsTheNames()
        {
            Assert.Equal("[Id],[Name]", DataProvider<Person>.GetInstance().CreateSelectColumns(new[] { "Id", "Name" }));
        }

        [Fact]
        public void GetInstance_ForAnEntityWithoutProvider_Throws()
        {
            // PersonTable has no provider, so the lookup by entity type fails.
            Assert.Throws<KeyNotFoundException>(() => DataProvider<PersonTable>.GetInstance());
        }
    }
}
