/*
 * Maps the Person table to Person objects for the library's generic DataProvider base. Each
 * override builds SQL with positional ? markers, fills a parameter list in marker order and hands
 * both to _dataAccess. Reads end in CreateEntities, which turns a reader into a list. Inserts and
 * updates of many rows become one ExecuteBatchItem per row, run by one batch call whose per-item
 * results are summed. CreateParameter, _allColumns and CreateEntities each list the same three
 * columns, so a new column must be added to all three.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using FENTATRO.FrameworkV2.DataLayer;

namespace DataLayerExample
{
    /// <summary>
    /// A row of the Person table.
    /// </summary>
    public class Person
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string City { get; set; }
    }

    /// <summary>
    /// Reads and writes Person rows. ODBC binds parameters by position, so the SQL uses ? markers
    /// and the parameters follow them in order.
    /// </summary>
    [DataProvider(typeof(Person))]
    public class PersonProvider : DataProvider<Person>
    {
        /// <summary>
        /// Columns used when a caller names none. INSERT takes them in this order, so the
        /// parameters and ? markers follow Id, Name, City; UPDATE uses them too but skips Id.
        /// </summary>
        private static readonly string[] _allColumns = { "Id", "Name", "City" };

        public PersonProvider()
        {
        }

        public PersonProvider(string dbName)
        {
            _dataAccess = DataAccess.Create(dbName);
        }

        /// <summary>
        /// Example: SelectByKeys(5, 1, 2) runs SELECT * FROM Person WHERE [Id] IN (?,?) LIMIT ?
        /// with parameters 1, 2, 5. CreateLimit runs before parameters.ToArray() in the argument
        /// list, so the limit parameter is in the array, last, matching its marker.
        /// </summary>
        public override List<Person> SelectByKeys(int top, params object[] keyValues)
        {
            List<IDataParameter> parameters = this.CreateKeyParameters(keyValues);
            string sql = "SELECT * FROM Person WHERE [Id] IN (" + Markers(keyValues.Length) + ")";
            return this.CreateEntities(_dataAccess.ExecuteReader(sql + this.CreateLimit(top, parameters), parameters.ToArray()));
        }

        /// <summary>
        /// filter and sort go into the SQL as raw text and get no parameters; only the limit is
        /// bound. Example: Select(10, "[City] = 'Oslo'", "[Name]") runs SELECT * FROM Person WHERE
        /// [City] = 'Oslo' ORDER BY [Name] LIMIT ? with one parameter, 10.
        /// </summary>
        public override List<Person> Select(int top, string filter, string sort, params string[] columns)
        {
            List<IDataParameter> parameters = new List<IDataParameter>();
            string sql = "SELECT " + (columns.Length > 0 ? this.CreateSelectColumns(columns) : "*") + " FROM Person";
            if (!string.IsNullOrEmpty(filter)) sql += " WHERE " + filter;
            if (!string.IsNullOrEmpty(sort)) sql += " ORDER BY " + sort;
            return this.CreateEntities(_dataAccess.ExecuteReader(sql + this.CreateLimit(top, parameters), parameters.ToArray()));
        }

        public override int Insert(Person obj, params string[] columns)
        {
            List<IDataParameter> parameters = new List<IDataParameter>();
            string sql = "INSERT INTO Person " + this.CreateInsertColumns(obj, columns, ref parameters);
            return _dataAccess.ExecuteNonQuery(sql, parameters.ToArray());
        }

        public override int Insert(List<Person> objs, params string[] columns)
        {
            List<ExecuteBatchItem> items = new List<ExecuteBatchItem>();
            foreach (Person obj in objs)
            {
                // Each row needs its own list because each batch item keeps its own array. Reusing
                // one list would put earlier rows' values ahead of this row's values.
                List<IDataParameter> parameters = new List<IDataParameter>();
                string sql = "INSERT INTO Person " + this.CreateInsertColumns(obj, columns, ref parameters);
                items.Add(new ExecuteBatchItem(sql, parameters.ToArray(), ExecuteTypes.ExecuteNonQuery));
            }
            return this.ExecuteBatch(items);
        }

        public override int Update(Person obj, params string[] columns)
        {
            List<IDataParameter> parameters = new List<IDataParameter>();
            // Example: Update(p, "Name") runs UPDATE Person SET [Name] = ? WHERE [Id] = ? with
            // parameters p.Name, then p.Id.
            string sql = this.CreateUpdateSql(obj, columns, ref parameters);
            return _dataAccess.ExecuteNonQuery(sql, parameters.ToArray());
        }

        public override int Update(List<Person> objs, params string[] columns)
        {
            List<ExecuteBatchItem> items = new List<ExecuteBatchItem>();
            foreach (Person obj in objs)
            {
                List<IDataParameter> parameters = new List<IDataParameter>();
                string sql = this.CreateUpdateSql(obj, columns, ref parameters);
                items.Add(new ExecuteBatchItem(sql, parameters.ToArray(), ExecuteTypes.ExecuteNonQuery));
            }
            return this.ExecuteBatch(items);
        }

        public override int Delete(params object[] keyValues)
        {
            string sql = "DELETE FROM Person WHERE [Id] IN (" + Markers(keyValues.Length) + ")";
            return _dataAccess.ExecuteNonQuery(sql, this.CreateKeyParameters(keyValues).ToArray());
        }

        public override int DeleteByFilter(string filter, params IDataParameter[] parameters)
        {
            return _dataAccess.ExecuteNonQuery("DELETE FROM Person WHERE " + filter, parameters);
        }

        /// <summary>
        /// Disposes the reader once all rows are read, so the caller cannot use it afterwards. It
        /// works for any subset of columns, such as a select of Name alone.
        /// </summary>
        public override List<Person> CreateEntities(IDataReader reader)
        {
            List<Person> people = new List<Person>();
            using (reader)
            {
                while (reader.Read())
                {
                    Person person = new Person();
                    // IsReaderContains is false for a missing column and also for a NULL value. A
                    // NULL City is therefore never cast and stays null, instead of failing the
                    // (string) cast on DBNull.
                    if (DataAccess.IsReaderContains(reader, "Id")) person.Id = Convert.ToInt32(reader["Id"]);
                    if (DataAccess.IsReaderContains(reader, "Name")) person.Name = (string)reader["Name"];
                    if (DataAccess.IsReaderContains(reader, "City")) person.City = (string)reader["City"];
                    people.Add(person);
                }
            }
            return people;
        }

        public override string CreateUpdateColumns(Person obj, string[] columns, ref List<IDataParameter> parameters)
        {
            List<string> sets = new List<string>();
            foreach (string column in columns.Length > 0 ? columns : _allColumns)
            {
                // Id is the key used by the WHERE clause that CreateUpdateSql adds, so it is
                // skipped even when a caller names it.
                if (column == "Id") continue;
                sets.Add("[" + column + "] = ?");
                parameters.Add(this.CreateParameter(obj, column));
            }
            return string.Join(",", sets);
        }

        public override string CreateInsertColumns(Person obj, string[] columns, ref List<IDataParameter> parameters)
        {
            if (columns.Length == 0) columns = _allColumns;
            foreach (string column in columns)
                parameters.Add(this.CreateParameter(obj, column));
            return "(" + this.CreateSelectColumns(columns) + ") VALUES (" + Markers(columns.Length) + ")";
        }

        private string CreateUpdateSql(Person obj, string[] columns, ref List<IDataParameter> parameters)
        {
            string sql = "UPDATE Person SET " + this.CreateUpdateColumns(obj, columns, ref parameters) + " WHERE [Id] = ?";
            // Added after the SET parameters, because the WHERE marker is the last ? in the
            // statement.
            parameters.Add(this.CreateParameter(obj, "Id"));
            return sql;
        }

        private IDataParameter CreateParameter(Person obj, string column)
        {
            // Matching is exact and case-sensitive: "id" or an unknown name throws
            // ArgumentException, which is how a bad column list from a caller fails.
            switch (column)
            {
                case "Id":
                    return _dataAccess.CreateDataParameter(column, DbType.Int32, obj.Id);
                case "Name":
                    return _dataAccess.CreateDataParameter(column, DbType.String, obj.Name);
                case "City":
                    return _dataAccess.CreateDataParameter(column, DbType.String, obj.City);
                default:
                    throw new ArgumentException("Person has no column " + column);
            }
        }

        private List<IDataParameter> CreateKeyParameters(object[] keyValues)
        {
            List<IDataParameter> parameters = new List<IDataParameter>();
            foreach (object key in keyValues)
                parameters.Add(_dataAccess.CreateDataParameter("Id", DbType.Int32, key));
            return parameters;
        }

        private string CreateLimit(int top, List<IDataParameter> parameters)
        {
            // Zero means no limit.
            if (top <= 0) return string.Empty;
            // Negative values also give no limit. The parameter is appended to the caller's list,
            // so every caller calls this after all other parameters are in; that keeps it matched
            // to LIMIT ?, the last marker.
            parameters.Add(_dataAccess.CreateDataParameter("top", DbType.Int32, top));
            return " LIMIT ?";
        }

        private int ExecuteBatch(List<ExecuteBatchItem> items)
        {
            // All rows are written in one transaction: all of them or none.
            _dataAccess.ExecuteBatch(items, true);
            // Every item built here is an ExecuteNonQuery, so each Result is the row count the int
            // cast expects. Example: two one-row inserts return 2.
            int count = 0;
            foreach (ExecuteBatchItem item in items)
                count += (int)item.Result;
            return count;
        }

        private static string Markers(int count)
        {
            // Markers(3) gives ?,?,? and Markers(0) gives an empty string.
            return string.Join(",", Enumerable.Repeat("?", count));
        }
    }
}
