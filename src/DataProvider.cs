using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;

namespace FENTATRO.FrameworkV2.DataLayer
{
    /// <summary>
    /// 数据存取基类
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class DataProvider<T>
    {
        /// <summary>
        /// Maps an entity type to its provider type; the dictionary is static per closed generic
        /// type, so each T gets its own.
        /// </summary>
        protected static Dictionary<Type, Type> _typeMapping = new Dictionary<Type, Type>();

        /// <summary>
        /// The database the provider works on; a provider made for a named database sets it.
        /// </summary>
        protected DataAccess _dataAccess = DataAccess.DefaultInstance;
       
        #region DataAccess sugar methods

        /// <summary>
        /// 按key查询一组entity对象
        /// </summary>
        /// <param name="top"></param>
        /// <param name="keyValues"></param>
        /// <returns></returns>
        public abstract List<T> SelectByKeys(int top,params object[] keyValues);

        /// <summary>
        /// 按条件查询
        /// </summary>
        /// <param name="top">The maximum number of records to fetch, or zero not to limit the results. See OptimizeFirstQuery.</param>
        /// <param name="filter">The filter criteria describing what rows to fetch (aka the WHERE clause, without the 'WHERE' part)</param>
        /// <param name="sort">The sort order as expected by Database.Sort</param>
        /// <returns></returns>
        public abstract List<T> Select(int top, string filter, string sort, params string[] columns);

        /// <summary>
        /// 插入
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public abstract int Insert(T obj, params string[] columns);

        /// <summary>
        /// 批量插入
        /// </summary>
        /// <param name="objs"></param>
        /// <returns></returns>
        public abstract int Insert(List<T> objs, params string[] columns);

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public abstract int Update(T obj, params string[] columns);

        /// <summary>
        /// 批量更新
        /// </summary>
        /// <param name="objs"></param>
        /// <returns></returns>
        public abstract int Update(List<T> objs, params string[] columns);

        /// <summary>
        /// 按key删除数据
        /// </summary>
        /// <param name="keyValues"></param>
        /// <returns></returns>
        public abstract int Delete(params object[] keyValues);

        /// <summary>
        /// 按条件删除数据
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public virtual int DeleteByFilter(string filter,params IDataParameter[] parameters)
        {
            // Deletes nothing and returns 0 unless a subclass overrides it.
            return 0;
        }

       
        /// <summary>
        /// 执行sql查询获取一组entity对象
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public virtual List<T> Select(string sql, params IDataParameter[] parameters)
        {            
            IDataReader reader = this._dataAccess.ExecuteReader(sql, parameters);
            // The reader closes its connection when disposed, so CreateEntities must dispose it.
            return this.CreateEntities(reader);
        }


        #endregion

        public abstract List<T> CreateEntities(IDataReader reader);

        public virtual string CreateSelectColumns(string[] columns)
        {
            StringBuilder columnsBuilder = new StringBuilder();
            // Each name is wrapped in square brackets, for example {"Id","Name"} gives
            // [Id],[Name].
            foreach (string column in columns)
            {
                columnsBuilder.Append(string.Format(",[{0}]", column));
            }
            // Drops the leading comma; an empty columns array makes this throw
            // ArgumentOutOfRangeException.
            columnsBuilder.Remove(0, 1);
            return columnsBuilder.ToString();
        }

        public abstract string CreateUpdateColumns(T obj, string[] columns,
            ref List<IDataParameter> parameters);

        public abstract string CreateInsertColumns(T obj, string[] columns,
            ref List<IDataParameter> parameters); 
            
        #region Factory
        
        /// <summary>
        /// 获取实例
        /// </summary>
        public static DataProvider<T> GetInstance()
        {
            InitTypeMapping();

            // Throws KeyNotFoundException when no class in T's assembly is marked with a
            // DataProviderAttribute naming T.
            return (DataProvider<T>)Activator.CreateInstance(_typeMapping[typeof(T)]);

        }

        public static DataProvider<T> GetInstance(string dbName)
        {
            InitTypeMapping();

            // The provider type needs a public constructor taking the one dbName string.
            return (DataProvider<T>)Activator.CreateInstance(_typeMapping[typeof(T)],dbName);
        }

        private static void InitTypeMapping()
        {
            // Filled only when empty, under a lock, so two threads on first use fill it once.
            lock (_typeMapping)
            if (_typeMapping.Keys.Count == 0)
            {
                // Only the assembly that declares T is searched, so a provider must live alongside
                // its entity.
                Type[] types = typeof(T).Assembly.GetTypes();

                for (int i = 0; i < types.Length; i++)
                {
                    object[] attributes = types[i].GetCustomAttributes(typeof(DataProviderAttribute), false);
                    if (attributes.Length != 0)
                    {
                        // Two providers naming one entity type make Add throw ArgumentException.
                        _typeMapping.Add(((DataProviderAttribute)attributes[0]).EntityType, types[i]);
                    }
                }
            }
        }
         
        #endregion
    }
}
