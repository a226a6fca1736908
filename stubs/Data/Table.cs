// Stand-in for LINQ to SQL (System.Data.Linq) stored in SQLite: one mapped table with change tracking.
using System.Collections;
using System.Collections.Generic;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Reflection;
using Microsoft.Data.Sqlite;

namespace System.Data.Linq
{
    public sealed class Table<T> : IEnumerable<T>, ITable where T : class
    {
        private readonly DataContext _context;
        private readonly string _name;
        private readonly PropertyInfo[] _columns;
        private readonly ColumnAttribute[] _mapping;
        private readonly int _key;
        // Identity map by key, and each tracked entity's column values as last loaded or submitted.
        private readonly Dictionary<object, T> _byKey = new Dictionary<object, T>();
        private readonly Dictionary<T, object[]> _original = new Dictionary<T, object[]>(ReferenceEqualityComparer.Instance);
        private readonly List<T> _inserts = new List<T>();
        private readonly List<T> _deletes = new List<T>();

        internal Table(DataContext context)
        {
            _context = context;
            TableAttribute table = typeof(T).GetCustomAttribute<TableAttribute>();
            _name = "\"" + (table != null && table.Name != null ? table.Name : typeof(T).Name) + "\"";
            _columns = typeof(T).GetProperties().Where(p => p.IsDefined(typeof(ColumnAttribute))).ToArray();
            _mapping = _columns.Select(p => p.GetCustomAttribute<ColumnAttribute>()).ToArray();
            _key = Array.FindIndex(_mapping, c => c.IsPrimaryKey);
        }

        public void InsertOnSubmit(T entity)
        {
            if (!_inserts.Contains(entity))
            {
                _inserts.Add(entity);
            }
        }

        public void DeleteOnSubmit(T entity)
        {
            // Deleting a pending insert just cancels it.
            if (!_inserts.Remove(entity) && !_deletes.Contains(entity))
            {
                _deletes.Add(entity);
            }
        }

        /// <summary>
        /// In LINQ to SQL, queries are translated to SQL. Here, every enumeration reads the whole
        /// table, and any LINQ filtering on the result runs in memory.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            var result = new List<T>();
            using (SqliteConnection connection = _context.Open(false))
            using (SqliteDataReader reader = Command(connection, "SELECT " + Join(_columns, "\"{0}\"") + " FROM " + _name).ExecuteReader())
            {
                while (reader.Read())
                {
                    object[] values = _columns.Select((p, i) => FromDb(reader.GetValue(i), p.PropertyType)).ToArray();
                    // A row already handed out keeps its instance and any unsaved edits.
                    if (!_byKey.ContainsKey(values[_key]))
                    {
                        T entity = Activator.CreateInstance<T>();
                        for (int i = 0; i < values.Length; i++)
                        {
                            _columns[i].SetValue(entity, values[i]);
                        }
                        Track(entity);
                    }
                    result.Add(_byKey[values[_key]]);
                }
            }
            return result.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        string ITable.CreateSql()
        {
            return "CREATE TABLE " + _name + " (" + string.Join(", ", _columns.Select((p, i) =>
            {
                Type type = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                // SQL types come from the CLR type alone: bool, int and double give INTEGER
                // columns, while string, decimal and DateTime give TEXT.
                string sql = "\"" + p.Name + "\"" + (type.IsPrimitive ? " INTEGER" : " TEXT");
                if (_mapping[i].IsPrimaryKey)
                {
                    sql += _mapping[i].IsDbGenerated ? " PRIMARY KEY AUTOINCREMENT" : " PRIMARY KEY";
                }
                return _mapping[i].CanBeNull ? sql : sql + " NOT NULL";
            })) + ")";
        }

        /// <summary>
        /// Each statement commits on its own. Unlike SubmitChanges in LINQ to SQL, which wraps the
        /// batch in a transaction, a failure partway through leaves the rows already written.
        /// </summary>
        void ITable.Submit(SqliteConnection connection, int phase)
        {
            PropertyInfo key = _columns[_key];
            string where = " WHERE \"" + key.Name + "\" = $k";
            if (phase == 0)
            {
                PropertyInfo[] set = _columns.Where((p, i) => !_mapping[i].IsDbGenerated).ToArray();
                foreach (T entity in _inserts.ToList())
                {
                    Command(connection, "INSERT INTO " + _name + " (" + Join(set, "\"{0}\"") + ") VALUES (" + Join(set, "${0}") + ")", null, set, entity).ExecuteNonQuery();
                    if (_mapping[_key].IsDbGenerated)
                    {
                        key.SetValue(entity, FromDb(Command(connection, "SELECT last_insert_rowid()").ExecuteScalar(), key.PropertyType));
                    }
                    _inserts.Remove(entity);
                    Track(entity);
                }
            }
            else if (phase == 1)
            {
                foreach (T entity in _deletes.ToList())
                {
                    Command(connection, "DELETE FROM " + _name + where, key.GetValue(entity)).ExecuteNonQuery();
                    _deletes.Remove(entity);
                    _byKey.Remove(key.GetValue(entity));
                    _original.Remove(entity);
                }
            }
            else
            {
                PropertyInfo[] set = _columns.Where(p => p != key).ToArray();
                foreach (T entity in _original.Keys.ToList())
                {
                    // Changed since load or last submit: write the other columns back.
                    if (!_columns.Select(p => p.GetValue(entity)).SequenceEqual(_original[entity]))
                    {
                        // The WHERE clause matches on the key only, and the affected-row count is
                        // ignored. LINQ to SQL also checks the original column values and throws
                        // ChangeConflictException when no row matches.
                        Command(connection, "UPDATE " + _name + " SET " + Join(set, "\"{0}\" = ${0}") + where,
                                _original[entity][_key], set, entity).ExecuteNonQuery();
                        Track(entity);
                    }
                }
            }
        }

        private void Track(T entity)
        {
            _original[entity] = _columns.Select(p => p.GetValue(entity)).ToArray();
            _byKey[_original[entity][_key]] = entity;
        }

        // Binds $k to key and $Name to each given column of entity.
        private static SqliteCommand Command(SqliteConnection connection, string sql, object key = null, PropertyInfo[] columns = null, T entity = null)
        {
            SqliteCommand command = connection.CreateCommand();
            command.CommandText = sql;
            command.Parameters.AddWithValue("$k", key ?? DBNull.Value);
            foreach (PropertyInfo p in columns ?? new PropertyInfo[0])
            {
                command.Parameters.AddWithValue("$" + p.Name, p.GetValue(entity) ?? DBNull.Value);
            }
            return command;
        }

        // Formats each column name with format ({0} is the name) and joins them with commas.
        private static string Join(IEnumerable<PropertyInfo> columns, string format)
        {
            return string.Join(", ", columns.Select(p => string.Format(format, p.Name)));
        }

        private static object FromDb(object value, Type type)
        {
            return value is DBNull ? null : Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type);
        }
    }
}
