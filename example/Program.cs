/*
 * Runs the library's main calls once against the default database. It recreates Person, inserts
 * one row by hand and two through the Person provider, and reads them back as a scalar, a reader
 * and a DataSet. It then renames one row in a batch, updates another in a DatabaseSession and
 * lists all rows through the provider.
 */
using System;
using System.Collections.Generic;
using System.Data;
using FENTATRO.FrameworkV2.DataLayer;

namespace DataLayerExample
{
    /// <summary>
    /// Stores a few people in the database App.config names, then reads them back through the
    /// library's main calls.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            DataAccess db = DataAccess.DefaultInstance;
            // Dropping the table first lets the program run again without Ids 1 to 3 colliding
            // with an earlier run.
            db.ExecuteNonQuery("DROP TABLE IF EXISTS Person");
            db.ExecuteNonQuery("CREATE TABLE Person ([Id] INTEGER PRIMARY KEY, [Name] TEXT NOT NULL, [City] TEXT)");

            // The three parameters follow the ? markers in order, as positional binding needs.
            db.ExecuteNonQuery("INSERT INTO Person ([Id], [Name], [City]) VALUES (?, ?, ?)",
                db.CreateDataParameter("Id", DbType.Int32, 1),
                db.CreateDataParameter("Name", DbType.String, "Ada"),
                db.CreateDataParameter("City", DbType.String, "London"));
            DataProvider<Person> people = DataProvider<Person>.GetInstance();
            // Grace has no City, so her row stores NULL there.
            people.Insert(new List<Person>
            {
                new Person { Id = 2, Name = "Linus", City = "Helsinki" },
                new Person { Id = 3, Name = "Grace" }
            });

            Console.WriteLine("People: " + db.ExecuteScalar("SELECT COUNT(*) FROM Person"));

            using (IDataReader reader = db.ExecuteReader("SELECT [Name], [City] FROM Person WHERE [Id] > ?",
                db.CreateDataParameter("Id", DbType.Int32, 1)))
            {
                // Id > 1 selects Linus and Grace. Grace's City is NULL, and IsReaderContains is
                // false for a NULL value, so she prints with no known city.
                while (reader.Read())
                    Console.WriteLine("Reader: " + reader["Name"] + " lives in "
                        + (DataAccess.IsReaderContains(reader, "City") ? reader["City"] : "no known city"));
            }

            DataSet ds = db.ExecuteDataSet("SELECT [Name] FROM Person ORDER BY [Name]");
            foreach (DataRow row in ds.Tables[0].Rows)
                Console.WriteLine("DataSet: " + row["Name"]);

            ExecuteBatchItem rename = new ExecuteBatchItem("UPDATE Person SET [Name] = ? WHERE [Id] = ?",
                new IDataParameter[] { db.CreateDataParameter("Name", DbType.String, "Ada Lovelace"),
                    db.CreateDataParameter("Id", DbType.Int32, 1) }, ExecuteTypes.ExecuteNonQuery);
            ExecuteBatchItem name = new ExecuteBatchItem("SELECT [Name] FROM Person WHERE [Id] = 1", ExecuteTypes.ExecuteScalar);
            db.ExecuteBatch(new List<ExecuteBatchItem> { rename, name }, true);
            Console.WriteLine("Batch: " + rename.Result + " row renamed to " + name.Result);

            using (DatabaseSession session = new DatabaseSession())
            {
                // The update runs on the session's connection and transaction, so whether it is
                // kept depends on how the session ends, not on ExecuteNonQuery.
                db.ExecuteNonQuery("UPDATE Person SET [City] = ? WHERE [Id] = ?", session.DbConnection, session.DbTransaction,
                    db.CreateDataParameter("City", DbType.String, "Arlington"),
                    db.CreateDataParameter("Id", DbType.Int32, 3));
            }

            foreach (Person person in people.Select("SELECT * FROM Person ORDER BY [Id]"))
                Console.WriteLine("Provider: " + person.Id + " " + person.Name + " " + person.City);
        }
    }
}
