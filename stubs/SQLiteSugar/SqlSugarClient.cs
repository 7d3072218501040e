// Stand-in for the SQLiteSugar ORM (not served by any registry here): the small part of it that
// src/Dao and src/Manager call, over System.Data.SQLite; values always go in as parameters.
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace SQLiteSugar
{
    /// <summary>One open SQLite connection; Dispose closes it.</summary>
    public sealed class SqlSugarClient : IDisposable
    {
        private readonly SQLiteConnection connection;

        public SqlSugarClient(string connectionString)
        {
            connection = new SQLiteConnection(connectionString);
            connection.Open();
        }

        /// <summary>When true, <see cref="LogEventStarting"/> gets each command's SQL and parameters before it runs.</summary>
        public bool IsEnableLogEvent { get; set; }

        public Action<string, SQLiteParameter[]> LogEventStarting { get; set; }

        public SugarQueryable<T> Queryable<T>() where T : new()
        {
            return new SugarQueryable<T>(this, new List<LambdaExpression>());
        }

        /// <summary>Inserts the mapped columns (without the key when isIdentity) and returns the new row id.</summary>
        public object Insert<T>(T obj, bool isIdentity) where T : class
        {
            EntityMap map = Map(obj);
            List<ColumnMap> columns = map.Columns.Where(c => !isIdentity || c != map.Key).ToList();
            SqlArgs args = new SqlArgs();
            string values = string.Join(", ", columns.Select(c => args.Add(c.Property.GetValue(obj))));
            string sql = "INSERT INTO " + map.Table + " (" + string.Join(", ", columns.Select(c => c.Quoted)) + ") VALUES (" + values + ")";
            Run(sql, args.List.ToArray(), command => command.ExecuteNonQuery());
            return connection.LastInsertRowId;
        }

        /// <summary>Updates every mapped non-key column of the row whose key equals obj's key.</summary>
        public int Update<T>(T obj) where T : class
        {
            EntityMap map = Map(obj);
            SqlArgs args = new SqlArgs();
            string set = string.Join(", ", map.Columns.Where(c => c != map.Key).Select(c => c.Quoted + " = " + args.Add(c.Property.GetValue(obj))));
            string sql = "UPDATE " + map.Table + " SET " + set + " WHERE " + map.Key.Quoted + " = " + args.Add(map.Key.Property.GetValue(obj));
            return Run(sql, args.List.ToArray(), command => command.ExecuteNonQuery());
        }

        /// <summary>Sets one column (a property or column name) to the same-named property of values, on the rows matching where.</summary>
        public int Update<T>(string column, Expression<Func<T, bool>> where, object values) where T : class
        {
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }
            EntityMap map = EntityMap.Of(typeof(T));
            ColumnMap target = map.Find(column);
            if (target == null)
            {
                throw new ArgumentException("SQLiteSugar: " + typeof(T).Name + " has no mapped column " + column + ".", "column");
            }
            PropertyInfo source = values.GetType().GetProperty(column) ?? values.GetType().GetProperty(target.Property.Name);
            if (source == null)
            {
                throw new ArgumentException("SQLiteSugar: values has no property named " + column + ".", "values");
            }
            SqlArgs args = new SqlArgs();
            string sql = "UPDATE " + map.Table + " SET " + target.Quoted + " = " + args.Add(source.GetValue(values))
                + WhereTranslator.Clause(new LambdaExpression[] { where }, map, args);
            return Run(sql, args.List.ToArray(), command => command.ExecuteNonQuery());
        }

        /// <summary>Updates when obj's key is set and its row exists, else inserts and writes the new id back into the key.</summary>
        public object InsertOrUpdate<T>(T obj) where T : class
        {
            EntityMap map = Map(obj);
            object key = map.Key.Property.GetValue(obj);
            bool keySet = key != null && !(key.GetType().IsValueType && key.Equals(Activator.CreateInstance(key.GetType())));
            if (keySet)
            {
                SqlArgs args = new SqlArgs();
                string sql = "SELECT COUNT(*) FROM " + map.Table + " WHERE " + map.Key.Quoted + " = " + args.Add(key);
                if (Convert.ToInt64(Run(sql, args.List.ToArray(), command => command.ExecuteScalar())) > 0)
                {
                    Update(obj);
                    return key;
                }
            }
            object id = Insert(obj, !keySet);
            map.Key.Set(obj, id);
            return id;
        }

        public int Delete<T>(T obj) where T : class
        {
            EntityMap map = Map(obj);
            SqlArgs args = new SqlArgs();
            string sql = "DELETE FROM " + map.Table + " WHERE " + map.Key.Quoted + " = " + args.Add(map.Key.Property.GetValue(obj));
            return Run(sql, args.List.ToArray(), command => command.ExecuteNonQuery());
        }

        public int Delete<T>(Expression<Func<T, bool>> where) where T : class
        {
            EntityMap map = EntityMap.Of(typeof(T));
            SqlArgs args = new SqlArgs();
            string sql = "DELETE FROM " + map.Table + WhereTranslator.Clause(new LambdaExpression[] { where }, map, args);
            return Run(sql, args.List.ToArray(), command => command.ExecuteNonQuery());
        }

        /// <summary>Runs sql as given (it may hold several statements) and returns the rows changed.</summary>
        public int ExecuteCommand(string sql, SQLiteParameter[] parameters)
        {
            return Run(sql, parameters ?? Array.Empty<SQLiteParameter>(), command => command.ExecuteNonQuery());
        }

        public void Dispose()
        {
            connection.Close();
            connection.Dispose();
        }

        internal TResult Run<TResult>(string sql, SQLiteParameter[] parameters, Func<SQLiteCommand, TResult> run)
        {
            if (IsEnableLogEvent && LogEventStarting != null)
            {
                LogEventStarting(sql, parameters);
            }
            using (SQLiteCommand command = new SQLiteCommand(sql, connection))
            {
                command.Parameters.AddRange(parameters);
                return run(command);
            }
        }

        private static EntityMap Map(object obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            return EntityMap.Of(obj.GetType());
        }
    }

    /// <summary>A query on T's table; each Where adds a condition (ANDed) and returns a new query.</summary>
    public sealed class SugarQueryable<T> where T : new()
    {
        private readonly SqlSugarClient client;
        private readonly List<LambdaExpression> wheres;

        internal SugarQueryable(SqlSugarClient client, List<LambdaExpression> wheres)
        {
            this.client = client;
            this.wheres = wheres;
        }

        public SugarQueryable<T> Where(Expression<Func<T, bool>> predicate)
        {
            if (predicate == null)
            {
                throw new ArgumentNullException("predicate");
            }
            return new SugarQueryable<T>(client, new List<LambdaExpression>(wheres) { predicate });
        }

        public List<T> ToList()
        {
            return Select(string.Empty);
        }

        public T FirstOrDefault()
        {
            return Select(" LIMIT 1").FirstOrDefault();
        }

        public int Count()
        {
            EntityMap map = EntityMap.Of(typeof(T));
            SqlArgs args = new SqlArgs();
            string sql = "SELECT COUNT(*) FROM " + map.Table + WhereTranslator.Clause(wheres, map, args);
            return Convert.ToInt32(client.Run(sql, args.List.ToArray(), command => command.ExecuteScalar()));
        }

        private List<T> Select(string suffix)
        {
            EntityMap map = EntityMap.Of(typeof(T));
            SqlArgs args = new SqlArgs();
            string sql = "SELECT " + string.Join(", ", map.Columns.Select(c => c.Quoted)) + " FROM " + map.Table + WhereTranslator.Clause(wheres, map, args) + suffix;
            return client.Run(sql, args.List.ToArray(), command =>
            {
                List<T> rows = new List<T>();
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        T row = new T();
                        for (int i = 0; i < map.Columns.Count; i++)
                        {
                            map.Columns[i].Set(row, reader.GetValue(i));
                        }
                        rows.Add(row);
                    }
                }
                return rows;
            });
        }
    }
}
