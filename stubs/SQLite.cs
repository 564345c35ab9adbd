// Stand-in for the maker's SQLite persistence library, over Microsoft.Data.Sqlite: one table per
// registered type holding its keys and listed properties; the file is set by SQLite:ConnectionString.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Braroro.Elvovia.Libs.DependencyInjection;
using Braroro.Elvovia.TC.Libs.Abstractions.DataPersistence;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;

namespace Braroro.Elvovia.TC.Libs.Abstractions.DataPersistence
{
    public interface IRepository<T> where T : class, new()
    {
        T[] GetAll();

        T[] GetAll(Func<T, bool> predicate);

        /// <summary>Adds the items; an item whose key is stored already replaces the stored one.</summary>
        void AddRange(IEnumerable<T> items);

        void Update(IEnumerable<T> items);

        /// <summary>Deletes the rows that match and returns them.</summary>
        T[] Delete(Func<T, bool> predicate);
    }
}

namespace Braroro.Elvovia.Libs.DataPersistence.SQLite
{
    public static class DataPersistenceSQLiteExtensions
    {
        public static void UseDataPersistenceSQLite(this DependencyFactoryBase factory, Action<SQLiteContext> configure)
            => configure(new SQLiteContext(factory.Services, factory.Configuration["SQLite:ConnectionString"]));
    }

    public class SQLiteContext
    {
        private readonly IServiceCollection services;
        private readonly string connectionString;

        internal SQLiteContext(IServiceCollection services, string connectionString)
        {
            this.services = services;
            this.connectionString = connectionString;
        }

        public SQLiteRepository<T> RegisterRepository<T>() where T : class, new()
        {
            var repository = new SQLiteRepository<T>(connectionString);
            services.AddSingleton<IRepository<T>>(repository);
            return repository;
        }
    }

    public class SQLiteRepository<T> : IRepository<T> where T : class, new()
    {
        private readonly string connectionString;
        private readonly object locker = new object();
        private readonly List<PropertyInfo> keys = new List<PropertyInfo>();
        private readonly List<PropertyInfo> properties = new List<PropertyInfo>();
        private bool created;

        internal SQLiteRepository(string connectionString) => this.connectionString = connectionString;

        private string Table => typeof(T).Name;

        private IEnumerable<PropertyInfo> Columns => keys.Concat(properties);

        /// <summary>A single int key left at 0 gets the next free value when added.</summary>
        private bool AutoKey => keys.Count == 1 && keys[0].PropertyType == typeof(int);

        public SQLiteRepository<T> AddKeys(Expression<Func<T, object>> keys)
        {
            this.keys.AddRange(Members(keys));
            return this;
        }

        public SQLiteRepository<T> AddProperties(params Expression<Func<T, object>>[] properties)
        {
            this.properties.AddRange(properties.SelectMany(Members));
            return this;
        }

        public T[] GetAll() => GetAll(_ => true);

        public T[] GetAll(Func<T, bool> predicate)
        {
            lock (locker)
            {
                using var connection = Open();
                using var command = connection.CreateCommand();
                command.CommandText = $"SELECT {string.Join(", ", Columns.Select(c => c.Name))} FROM {Table}";
                using var reader = command.ExecuteReader();
                var items = new List<T>();
                while (reader.Read())
                {
                    var item = new T();
                    var i = 0;
                    foreach (var column in Columns) column.SetValue(item, FromDb(reader.GetValue(i++), column.PropertyType));
                    items.Add(item);
                }
                return items.Where(predicate).ToArray();
            }
        }

        public void AddRange(IEnumerable<T> items)
        {
            var all = items.ToList();
            var generated = all.Where(i => AutoKey && (int)keys[0].GetValue(i) == 0).ToList();
            Execute(Insert(properties) + "; SELECT last_insert_rowid()", generated, properties, (item, id) => keys[0].SetValue(item, (int)(long)id));
            Execute(Insert(Columns), all.Except(generated), Columns);
        }

        public void Update(IEnumerable<T> items)
            => Execute($"UPDATE {Table} SET {string.Join(", ", properties.Select(c => $"{c.Name} = ${c.Name}"))} WHERE {KeyFilter}", items, Columns);

        public T[] Delete(Func<T, bool> predicate)
        {
            lock (locker)
            {
                var deleted = GetAll(predicate);
                Execute($"DELETE FROM {Table} WHERE {KeyFilter}", deleted, keys);
                return deleted;
            }
        }

        private string KeyFilter => string.Join(" AND ", keys.Select(k => $"{k.Name} IS ${k.Name}"));

        private string Insert(IEnumerable<PropertyInfo> columns)
            => $"INSERT OR REPLACE INTO {Table} ({string.Join(", ", columns.Select(c => c.Name))}) VALUES ({string.Join(", ", columns.Select(c => "$" + c.Name))})";

        /// <summary>Runs the statement once per item in one transaction; result, when given, gets each item's scalar.</summary>
        private void Execute(string sql, IEnumerable<T> items, IEnumerable<PropertyInfo> parameters, Action<T, object> result = null)
        {
            lock (locker)
            {
                using var connection = Open();
                using var transaction = connection.BeginTransaction();
                foreach (var item in items)
                {
                    using var command = connection.CreateCommand();
                    command.Transaction = transaction;
                    command.CommandText = sql;
                    foreach (var p in parameters) command.Parameters.AddWithValue("$" + p.Name, ToDb(p.GetValue(item)));
                    var value = command.ExecuteScalar();
                    result?.Invoke(item, value);
                }
                transaction.Commit();
            }
        }

        private SqliteConnection Open()
        {
            var connection = new SqliteConnection(connectionString);
            connection.Open();
            if (!created)
            {
                var columns = Columns.Select(c => AutoKey && c == keys[0] ? $"{c.Name} INTEGER PRIMARY KEY AUTOINCREMENT" : c.Name);
                var primaryKey = AutoKey ? "" : $", PRIMARY KEY ({string.Join(", ", keys.Select(k => k.Name))})";
                using var command = connection.CreateCommand();
                command.CommandText = $"CREATE TABLE IF NOT EXISTS {Table} ({string.Join(", ", columns)}{primaryKey})";
                command.ExecuteNonQuery();
                created = true;
            }
            return connection;
        }

        private static object ToDb(object value) => value switch
        {
            null => DBNull.Value,
            DateTime time => time.ToString("O", CultureInfo.InvariantCulture),
            Guid guid => guid.ToString(),
            Enum e => Convert.ToInt32(e),
            bool b => b ? 1 : 0,
            _ => value
        };

        private static object FromDb(object value, Type type)
        {
            if (value is DBNull) return null;
            if (type == typeof(DateTime)) return DateTime.Parse((string)value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            if (type == typeof(Guid)) return Guid.Parse((string)value);
            if (type.IsEnum) return Enum.ToObject(type, Convert.ToInt32(value));
            if (type == typeof(bool)) return Convert.ToInt64(value) != 0;
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>The properties named by e => e.A or e => new { e.A, e.B }.</summary>
        private static IEnumerable<PropertyInfo> Members(Expression<Func<T, object>> expression)
        {
            var body = expression.Body is UnaryExpression unary ? unary.Operand : expression.Body;
            IEnumerable<Expression> members = body is NewExpression created ? created.Arguments : new[] { body };
            return members.Select(m => (PropertyInfo)((MemberExpression)m).Member);
        }
    }
}
