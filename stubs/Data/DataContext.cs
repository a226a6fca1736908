// Stand-in for LINQ to SQL (System.Data.Linq) stored in SQLite: the context owning the tables.
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Reflection;
using Microsoft.Data.Sqlite;
using PhoneStubs;

namespace System.Data.Linq
{
    // What the context needs from each Table<T>, whatever T is.
    internal interface ITable
    {
        string CreateSql();
        void Submit(SqliteConnection connection, int phase);
    }

    public class DataContext : IDisposable
    {
        private readonly string _path;
        private readonly List<ITable> _tables = new List<ITable>();

        public DataContext(string connectionString)
        {
            string path = (string)new DbConnectionStringBuilder { ConnectionString = connectionString }["Data Source"];
            // isostore:/ is the phone's isolated storage folder.
            if (path.StartsWith("isostore:", StringComparison.OrdinalIgnoreCase))
            {
                path = Path.Combine(PhoneStorage.IsolatedStore, path.Substring(9).TrimStart('/', '\\'));
            }
            _path = Path.GetFullPath(path);

            // Fill every public Table<T> field and settable property of the derived class.
            foreach (MemberInfo member in GetType().GetMembers())
            {
                var field = member as FieldInfo;
                var property = member as PropertyInfo;
                Type type = field != null ? field.FieldType : property != null && property.CanWrite ? property.PropertyType : null;
                if (type != null && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Table<>))
                {
                    object table = Activator.CreateInstance(type, BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { this }, null);
                    _tables.Add((ITable)table);
                    field?.SetValue(this, table);
                    property?.SetValue(this, table);
                }
            }
        }

        public bool DatabaseExists()
        {
            return File.Exists(_path);
        }

        public void CreateDatabase()
        {
            using (SqliteConnection connection = Open(true))
            {
                _tables.ForEach(t => new SqliteCommand(t.CreateSql(), connection).ExecuteNonQuery());
            }
        }

        public void SubmitChanges()
        {
            using (SqliteConnection connection = Open(false))
            {
                // Phase 0 inserts, 1 deletes, 2 updates.
                for (int phase = 0; phase < 3; phase++)
                {
                    _tables.ForEach(t => t.Submit(connection, phase));
                }
            }
        }

        public void Dispose()
        {
            // Each operation closes its own connection, so nothing is held open.
        }

        // Pooling is off, so closing the connection (which also disposes its commands) releases the file.
        internal SqliteConnection Open(bool create)
        {
            var connection = new SqliteConnection(new SqliteConnectionStringBuilder
            {
                DataSource = _path,
                Pooling = false,
                Mode = create ? SqliteOpenMode.ReadWriteCreate : SqliteOpenMode.ReadWrite
            }.ToString());
            connection.Open();
            return connection;
        }
    }
}
