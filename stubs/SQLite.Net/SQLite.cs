// Replacement for SQLite.Net-PCL, which the data layer is written against and which no registry
// serves here. Only the members the app calls: its own attribute types, column mapping and LINQ
// translation; the SQL itself is handed on to Microsoft.Data.Sqlite with SQLite3 Multiple Ciphers,
// so the SQLCipher platform's password really encrypts the database file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using Microsoft.Data.Sqlite;
using SQLite.Net.Attributes;
using SQLite.Net.Interop;

namespace SQLite.Net.Attributes
{
	[AttributeUsage(AttributeTargets.Class)]
	public class TableAttribute : Attribute
	{
		public TableAttribute(string name) { Name = name; }
		public string Name { get; set; }
	}

	[AttributeUsage(AttributeTargets.Property)]
	public class PrimaryKeyAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Property)]
	public class AutoIncrementAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Property)]
	public class IgnoreAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
	public class IndexedAttribute : Attribute
	{
		public string Name { get; set; }
		public int Order { get; set; }
		public bool Unique { get; set; }
	}
}

namespace SQLite.Net.Interop
{
	/// <summary>The platform a connection runs on; the SQLCipher one carries the database password.</summary>
	public interface ISQLitePlatform
	{
		string Password { get; }
	}

	[Flags]
	public enum CreateFlags { None = 0 }
}

namespace SQLite.Net.Platform.XamarinAndroid
{
	public class SQLitePlatformAndroid : ISQLitePlatform
	{
		public string Password => null;
	}
}

namespace SQLite.Net.Platform.SQLCipher.XamarinAndroid
{
	public class SQLitePlatformAndroid : ISQLitePlatform
	{
		public SQLitePlatformAndroid(string password) { Password = password; }
		public string Password { get; }
	}
}

namespace SQLite.Net
{
	public class SQLiteException : Exception
	{
		public SQLiteException(string message, Exception inner) : base(message, inner) { }
	}

	public class TableMapping
	{
		public class Column
		{
			internal PropertyInfo Property;
			public string Name => Property.Name;
			internal bool IsPK, IsAutoInc;
			internal string SqlType;
		}

		public string TableName { get; }
		public Column[] Columns { get; }
		internal Column PK => Columns.FirstOrDefault(c => c.IsPK);

		internal TableMapping(Type type)
		{
			var table = type.GetCustomAttribute<TableAttribute>(true);
			TableName = table != null ? table.Name : type.Name;
			Columns = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
				.Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && p.GetCustomAttribute<IgnoreAttribute>(true) == null)
				.Select(p => new Column
				{
					Property = p,
					IsPK = p.GetCustomAttribute<PrimaryKeyAttribute>(true) != null,
					IsAutoInc = p.GetCustomAttribute<AutoIncrementAttribute>(true) != null,
					SqlType = SqlTypeOf(p.PropertyType)
				})
				.Where(c => c.SqlType != null)
				.ToArray();
		}

		static string SqlTypeOf(Type type)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			if (type == typeof(string) || type == typeof(Guid)) return "varchar";
			if (type.IsEnum || type == typeof(bool) || type == typeof(int) || type == typeof(long) || type == typeof(short)
				|| type == typeof(byte) || type == typeof(uint) || type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(TimeSpan)) return "integer";
			if (type == typeof(double) || type == typeof(float) || type == typeof(decimal)) return "float";
			if (type == typeof(byte[])) return "blob";
			return null;
		}

		internal static object ToDb(object value)
		{
			switch (value)
			{
				case null: return DBNull.Value;
				case Enum e: return Convert.ToInt64(e);
				case bool b: return b ? 1 : 0;
				case DateTime d: return d.Ticks;
				case DateTimeOffset o: return o.UtcTicks;
				case TimeSpan t: return t.Ticks;
				case Guid g: return g.ToString();
				case decimal m: return (double)m;
				default: return value;
			}
		}

		internal static object FromDb(object value, Type type)
		{
			if (value == null || value is DBNull) return null;
			type = Nullable.GetUnderlyingType(type) ?? type;
			if (type == typeof(string)) return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
			if (type.IsEnum) return Enum.ToObject(type, Convert.ToInt64(value));
			if (type == typeof(bool)) return Convert.ToInt64(value) != 0;
			if (type == typeof(DateTime)) return new DateTime(Convert.ToInt64(value));
			if (type == typeof(DateTimeOffset)) return new DateTimeOffset(Convert.ToInt64(value), TimeSpan.Zero);
			if (type == typeof(TimeSpan)) return new TimeSpan(Convert.ToInt64(value));
			if (type == typeof(Guid)) return Guid.Parse((string)value);
			if (type == typeof(byte[])) return value;
			return Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
		}
	}

	public class SQLiteConnection : IDisposable
	{
		readonly SqliteConnection _connection;
		readonly Dictionary<Type, TableMapping> _mappings = new Dictionary<Type, TableMapping>();

		public SQLiteConnection(ISQLitePlatform platform, string databasePath)
		{
			SQLitePCL.Batteries_V2.Init();
			var builder = new SqliteConnectionStringBuilder { DataSource = databasePath, Pooling = false };
			if (!string.IsNullOrEmpty(platform?.Password))
			{
				builder.Password = platform.Password;
			}
			_connection = new SqliteConnection(builder.ToString());
			try
			{
				_connection.Open();
				// A wrong key only shows when the file is first read.
				ExecuteScalar<int>("select count(*) from sqlite_master");
			}
			catch (SqliteException ex)
			{
				_connection.Dispose();
				throw new SQLiteException(ex.Message, ex);
			}
		}

		public TableMapping GetMapping<T>() => GetMapping(typeof(T));

		internal TableMapping GetMapping(Type type)
		{
			lock (_mappings)
			{
				if (!_mappings.TryGetValue(type, out var mapping))
				{
					_mappings[type] = mapping = new TableMapping(type);
				}
				return mapping;
			}
		}

		internal SqliteCommand Command(string sql, IEnumerable<object> args)
		{
			var command = _connection.CreateCommand();
			int index = 0;
			var text = new StringBuilder();
			// Positional '?' parameters, as SQLite.Net-PCL takes them, become numbered ones.
			bool quoted = false;
			foreach (var ch in sql)
			{
				if (ch == '\'') quoted = !quoted;
				if (ch == '?' && !quoted) text.Append("?" + (++index)); else text.Append(ch);
			}
			command.CommandText = text.ToString();
			int i = 0;
			foreach (var arg in args ?? Enumerable.Empty<object>())
			{
				command.Parameters.AddWithValue("?" + (++i), TableMapping.ToDb(arg));
			}
			return command;
		}

		T Run<T>(Func<T> action)
		{
			try { return action(); }
			catch (SqliteException ex) { throw new SQLiteException(ex.Message, ex); }
		}

		public int Execute(string query, params object[] args) => Run(() => { using (var c = Command(query, args)) return c.ExecuteNonQuery(); });

		public T ExecuteScalar<T>(string query, params object[] args) => Run(() =>
		{
			using (var c = Command(query, args))
			{
				var value = c.ExecuteScalar();
				return value == null || value is DBNull ? default(T) : (T)TableMapping.FromDb(value, typeof(T));
			}
		});

		public List<T> Query<T>(string query, params object[] args) where T : new() => Query<T>(GetMapping<T>(), query, args);

		internal List<T> Query<T>(TableMapping mapping, string query, IEnumerable<object> args) where T : new() => Run(() =>
		{
			var result = new List<T>();
			using (var command = Command(query, args))
			using (var reader = command.ExecuteReader())
			{
				var columns = new TableMapping.Column[reader.FieldCount];
				for (int i = 0; i < reader.FieldCount; i++)
				{
					columns[i] = mapping.Columns.FirstOrDefault(c => string.Equals(c.Name, reader.GetName(i), StringComparison.OrdinalIgnoreCase));
				}
				while (reader.Read())
				{
					var item = new T();
					for (int i = 0; i < columns.Length; i++)
					{
						if (columns[i] != null)
						{
							columns[i].Property.SetValue(item, TableMapping.FromDb(reader.GetValue(i), columns[i].Property.PropertyType));
						}
					}
					result.Add(item);
				}
			}
			return result;
		});

		public TableQuery<T> Table<T>() where T : new() => new TableQuery<T>(this, GetMapping<T>());

		/// <summary>
		/// The createFlags argument is ignored here, while SQLite.Net-PCL applies flags such as an
		/// implicit primary key. This stub always returns 0, whereas the library returns the count
		/// from its create-table statement.
		/// </summary>
		public int CreateTable<T>(CreateFlags createFlags = CreateFlags.None)
		{
			var map = GetMapping<T>();
			var columns = map.Columns.Select(c => "\"" + c.Name + "\" " + c.SqlType
				+ (c.IsPK ? " primary key" + (c.IsAutoInc ? " autoincrement" : "") + " not null" : ""));
			Execute("create table if not exists \"" + map.TableName + "\" (" + string.Join(", ", columns) + ")");
			MigrateTable<T>();
			var indexes = map.Columns.SelectMany(c => c.Property.GetCustomAttributes<IndexedAttribute>(true).Select(a => new { Column = c, Attribute = a }))
				.GroupBy(i => i.Attribute.Name ?? map.TableName + "_" + i.Column.Name);
			foreach (var index in indexes)
			{
				var unique = index.Any(i => i.Attribute.Unique) ? "unique " : "";
				var names = index.OrderBy(i => i.Attribute.Order).Select(i => "\"" + i.Column.Name + "\"");
				Execute("create " + unique + "index if not exists \"" + index.Key + "\" on \"" + map.TableName + "\"(" + string.Join(", ", names) + ")");
			}
			return 0;
		}

		public void MigrateTable<T>()
		{
			var map = GetMapping<T>();
			var existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			using (var command = Command("pragma table_info(\"" + map.TableName + "\")", null))
			using (var reader = command.ExecuteReader())
			{
				while (reader.Read()) existing.Add(reader.GetString(1));
			}
			foreach (var column in map.Columns.Where(c => !existing.Contains(c.Name)))
			{
				Execute("alter table \"" + map.TableName + "\" add column \"" + column.Name + "\" " + column.SqlType);
			}
		}

		public int DropTable<T>() => Execute("drop table if exists \"" + GetMapping<T>().TableName + "\"");

		public int DeleteAll<T>() => Execute("delete from \"" + GetMapping<T>().TableName + "\"");

		public int Insert(object obj)
		{
			if (obj == null) return 0;
			var map = GetMapping(obj.GetType());
			var columns = map.Columns.Where(c => !c.IsAutoInc).ToArray();
			int count = Execute("insert into \"" + map.TableName + "\"(" + string.Join(", ", columns.Select(c => "\"" + c.Name + "\""))
				+ ") values (" + string.Join(", ", columns.Select(c => "?")) + ")", columns.Select(c => c.Property.GetValue(obj)).ToArray());
			var autoInc = map.Columns.FirstOrDefault(c => c.IsAutoInc);
			if (autoInc != null)
			{
				autoInc.Property.SetValue(obj, TableMapping.FromDb(ExecuteScalar<long>("select last_insert_rowid()"), autoInc.Property.PropertyType));
			}
			return count;
		}

		public int InsertAll(IEnumerable objects, bool runInTransaction = true)
		{
			if (!runInTransaction) return objects.Cast<object>().Sum(Insert);
			Execute("savepoint insert_all");
			try
			{
				int count = objects.Cast<object>().Sum(Insert);
				Execute("release insert_all");
				return count;
			}
			catch
			{
				Execute("rollback to insert_all");
				Execute("release insert_all");
				throw;
			}
		}

		public int Update(object obj)
		{
			if (obj == null) return 0;
			var map = GetMapping(obj.GetType());
			var pk = map.PK ?? throw new NotSupportedException("Cannot update " + map.TableName + ": it has no PK");
			var columns = map.Columns.Where(c => !c.IsPK).ToArray();
			var args = columns.Select(c => c.Property.GetValue(obj)).Concat(new[] { pk.Property.GetValue(obj) }).ToArray();
			return Execute("update \"" + map.TableName + "\" set " + string.Join(", ", columns.Select(c => "\"" + c.Name + "\" = ?"))
				+ " where \"" + pk.Name + "\" = ?", args);
		}

		public int Delete(object obj)
		{
			var map = GetMapping(obj.GetType());
			var pk = map.PK ?? throw new NotSupportedException("Cannot delete " + map.TableName + ": it has no PK");
			return Execute("delete from \"" + map.TableName + "\" where \"" + pk.Name + "\" = ?", pk.Property.GetValue(obj));
		}

		public void Close() => _connection.Close();

		public void Dispose() => _connection.Dispose();
	}

	/// <summary>A query on one table: Where, OrderBy, Skip and Take become SQL; the rest is LINQ to objects.</summary>
	public class TableQuery<T> : IEnumerable<T> where T : new()
	{
		readonly SQLiteConnection _connection;
		readonly TableMapping _mapping;
		readonly List<Expression> _where = new List<Expression>();
		readonly List<Expression> _order = new List<Expression>();
		int? _skip, _take;

		internal TableQuery(SQLiteConnection connection, TableMapping mapping)
		{
			_connection = connection;
			_mapping = mapping;
		}

		TableQuery<T> Clone()
		{
			var query = new TableQuery<T>(_connection, _mapping) { _skip = _skip, _take = _take };
			query._where.AddRange(_where);
			query._order.AddRange(_order);
			return query;
		}

		public TableQuery<T> Where(Expression<Func<T, bool>> predicate)
		{
			var query = Clone();
			query._where.Add(predicate.Body);
			return query;
		}

		public TableQuery<T> OrderBy<U>(Expression<Func<T, U>> key) { var q = Clone(); q._order.Add(key.Body); return q; }
		public TableQuery<T> Skip(int count) { var q = Clone(); q._skip = count; return q; }
		public TableQuery<T> Take(int count) { var q = Clone(); q._take = count; return q; }

		public int Count() => Convert.ToInt32(_connection.ExecuteScalar<long>("select count(*) from (" + Sql("*", out var args) + ")", args.ToArray()));
		public T First() => Take(1).ToList().First();
		public T FirstOrDefault() => Take(1).ToList().FirstOrDefault();

		public int Delete(Expression<Func<T, bool>> predicate)
		{
			var args = new List<object>();
			var where = Translate(predicate.Body, args);
			return _connection.Execute("delete from \"" + _mapping.TableName + "\" where " + where, args.ToArray());
		}

		string Sql(string what, out List<object> args)
		{
			args = new List<object>();
			var sql = new StringBuilder("select " + what + " from \"" + _mapping.TableName + "\"");
			if (_where.Count > 0)
			{
				var list = args;
				sql.Append(" where " + string.Join(" and ", _where.Select(w => Translate(w, list))));
			}
			if (_order.Count > 0)
			{
				var list = args;
				sql.Append(" order by " + string.Join(", ", _order.Select(o => Translate(o, list))));
			}
			if (_take.HasValue || _skip.HasValue) { sql.Append(" limit ?"); args.Add(_take ?? -1); }
			if (_skip.HasValue) { sql.Append(" offset ?"); args.Add(_skip.Value); }
			return sql.ToString();
		}

		public IEnumerator<T> GetEnumerator()
		{
			var sql = Sql("*", out var args);
			return _connection.Query<T>(_mapping, sql, args).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		static bool UsesRow(Expression expression)
		{
			var finder = new RowFinder();
			finder.Visit(expression);
			return finder.Found;
		}

		class RowFinder : ExpressionVisitor
		{
			public bool Found;
			protected override Expression VisitParameter(ParameterExpression node) { Found = true; return node; }
		}

		string Translate(Expression e, List<object> args)
		{
			if (!UsesRow(e))
			{
				var value = Expression.Lambda(e).Compile().DynamicInvoke();
				if (value == null) return "null";
				if (value is IEnumerable list && !(value is string))
				{
					var items = list.Cast<object>().ToList();
					args.AddRange(items);
					return "(" + string.Join(", ", items.Select(i => "?")) + ")";
				}
				args.Add(value);
				return "?";
			}
			switch (e)
			{
				case MemberExpression member when member.Expression is ParameterExpression:
					var column = _mapping.Columns.FirstOrDefault(c => c.Property.Name == member.Member.Name);
					if (column == null) throw new NotSupportedException("Member " + member.Member.Name + " has no column in " + _mapping.TableName);
					return "\"" + column.Name + "\"";
				case UnaryExpression unary when unary.NodeType == ExpressionType.Convert || unary.NodeType == ExpressionType.ConvertChecked:
					return Translate(unary.Operand, args);
				case UnaryExpression unary when unary.NodeType == ExpressionType.Not:
					return "not (" + Translate(unary.Operand, args) + ")";
				case BinaryExpression binary:
					return TranslateBinary(binary, args);
				case MethodCallExpression call:
					return TranslateCall(call, args);
			}
			throw new NotSupportedException("Cannot compile: " + e);
		}

		string TranslateBinary(BinaryExpression binary, List<object> args)
		{
			bool IsNull(Expression x) => !UsesRow(x) && Expression.Lambda(x).Compile().DynamicInvoke() == null;
			if (binary.NodeType == ExpressionType.Equal || binary.NodeType == ExpressionType.NotEqual)
			{
				var not = binary.NodeType == ExpressionType.NotEqual ? " not" : "";
				if (IsNull(binary.Right)) return "(" + Translate(binary.Left, args) + " is" + not + " null)";
				if (IsNull(binary.Left)) return "(" + Translate(binary.Right, args) + " is" + not + " null)";
			}
			string op;
			switch (binary.NodeType)
			{
				case ExpressionType.Equal: op = "="; break;
				case ExpressionType.NotEqual: op = "!="; break;
				case ExpressionType.LessThan: op = "<"; break;
				case ExpressionType.LessThanOrEqual: op = "<="; break;
				case ExpressionType.GreaterThan: op = ">"; break;
				case ExpressionType.GreaterThanOrEqual: op = ">="; break;
				case ExpressionType.AndAlso: case ExpressionType.And: op = "and"; break;
				case ExpressionType.OrElse: case ExpressionType.Or: op = "or"; break;
				case ExpressionType.Add: op = binary.Type == typeof(string) ? "||" : "+"; break;
				default: throw new NotSupportedException("Cannot compile: " + binary.NodeType);
			}
			var left = Translate(binary.Left, args);
			return "(" + left + " " + op + " " + Translate(binary.Right, args) + ")";
		}

		string TranslateCall(MethodCallExpression call, List<object> args)
		{
			var arguments = call.Object != null ? new[] { call.Object }.Concat(call.Arguments).ToList() : call.Arguments.ToList();
			switch (call.Method.Name)
			{
				case "Equals" when arguments.Count >= 2:
					var left = Translate(arguments[0], args);
					return "(" + left + " = " + Translate(arguments[1], args) + ")";
				case "Contains" when arguments.Count == 2 && arguments[0].Type == typeof(string):
					var text = Translate(arguments[0], args);
					return "(" + text + " like ('%' || " + Translate(arguments[1], args) + " || '%'))";
				case "Contains" when arguments.Count == 2:
					var item = Translate(arguments[1], args);
					return "(" + item + " in " + Translate(arguments[0], args) + ")";
				case "StartsWith" when arguments.Count >= 2:
					var start = Translate(arguments[0], args);
					return "(" + start + " like (" + Translate(arguments[1], args) + " || '%'))";
				case "EndsWith" when arguments.Count >= 2:
					var end = Translate(arguments[0], args);
					return "(" + end + " like ('%' || " + Translate(arguments[1], args) + "))";
				case "ToLower": return "lower(" + Translate(arguments[0], args) + ")";
				case "ToUpper": return "upper(" + Translate(arguments[0], args) + ")";
				case "Trim": return "trim(" + Translate(arguments[0], args) + ")";
				case "IsNullOrEmpty":
					var value = Translate(arguments[0], args);
					return "(" + value + " is null or " + value + " = '')";
			}
			throw new NotSupportedException("Cannot compile: " + call);
		}
	}
}
