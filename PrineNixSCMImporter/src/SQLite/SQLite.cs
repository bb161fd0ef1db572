/*
 * A small object-to-table layer over the native sqlite3 library. TableMapping reads the attributes
 * and the readable, writable public properties of a model class, and SQLiteConnection builds
 * CREATE, INSERT, UPDATE and SELECT text from that mapping while passing every value through
 * Prepare and Bind as a numbered parameter. Each statement is prepared, stepped and finalized
 * inside the one call that uses it, so no statement handle outlives its method. TableQuery gathers
 * equality conditions from lambdas and turns them into a WHERE clause only when it is enumerated,
 * deleted or aggregated. The DateTimeStorage given to the connection decides how dates are both
 * written and read, so a database must always be opened with the same setting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace SQLite {
	public class CreateTablesResult {
		
		public Dictionary<Type, bool> Results { get; private set; }

		internal CreateTablesResult () {
			Results = new Dictionary<Type, bool>();
		}
	}

	/// <summary>
	/// A pseudo lock event object for faking lock statements
	/// </summary>
	class SQLiteConnectionWithLock : SQLiteConnection
	{
		/// <summary>
		/// A private object, so only Lock() can contend for this monitor.
		/// </summary>
		readonly object _lockPoint = new object();

		/// <summary>
		/// The base constructor opens the file with ReadWrite and Create, so a missing database is
		/// created and a failed open throws SQLiteException before any lock exists.
		/// </summary>
		public SQLiteConnectionWithLock(SQLiteConnectionString connectionString)
			: base(connectionString.DatabasePath, connectionString.DateTimeStorage)
		{
		
		}
		/// <summary>
		/// Disposing the returned object releases the monitor, so wrap each call in a using block;
		/// the release must run on the thread that took the lock.
		/// </summary>
		public IDisposable Lock()
		{
			// The LockWrapper constructor enters the monitor at once, so this call blocks until no
			// other thread holds it; Monitor is reentrant, so one thread may nest calls as long as
			// each wrapper is disposed.
			return new LockWrapper(_lockPoint);
		}

		private class LockWrapper : IDisposable
		{
			private object _lockPoint;

			public LockWrapper(object lockPoint)
			{
				_lockPoint = lockPoint;
				Monitor.Enter(_lockPoint);
			}

			public void Dispose()
			{
				Monitor.Exit(_lockPoint);
			}
		}
	}

	/// <summary>
	/// How date values are written to the database columns.
	/// </summary>
	public enum DateTimeStorage
	{
		/// <summary>
		/// Bind and ReadColumn test only for Unix, so String is written and read as ticks, the same
		/// as Ticks.
		/// </summary>
		String = 0,
		Ticks = 1,
		Unix = 2
	}

	/// <summary>
	/// Bit values combined with OR when opening a SQLite connection.
	/// </summary>
	[Flags]
	public enum SQLiteOpenFlags
	{
		/// <summary>
		/// The connection constructor passes ReadWrite | Create, which is 2 | 4 = 6.
		/// </summary>
		ReadOnly = 1,
		ReadWrite = 2,
		Create = 4,
		NoMutex = 0x8000,
		FullMutex = 0x10000,
		SharedCache = 0x20000,
		PrivateCache = 0x40000,
		/// <summary>
		/// The protection values share bits, so they are whole values to choose one of, not
		/// separate flags.
		/// </summary>
		ProtectionComplete = 0x00100000,
		ProtectionCompleteUnlessOpen = 0x00200000,
		ProtectionCompleteUntilFirstUserAuthentication = 0x00300000,
		ProtectionNone = 0x00400000
	}

	/// <summary>
	/// Where a connection's database lives and how it stores dates.
	/// </summary>
	public class SQLiteConnectionString
	{
		public string DatabasePath { get; private set; }
		public DateTimeStorage DateTimeStorage { get; private set; }

		public SQLiteConnectionString(string databasePath, DateTimeStorage dateTimeStorage)
		{
			DatabasePath = databasePath;
			DateTimeStorage = dateTimeStorage;
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class TableAttribute : Attribute
	{
		/// <summary>
		/// TableMapping uses this as the table name; a class without the attribute gets its class
		/// name instead.
		/// </summary>
		public string Name { get; set; }

		public TableAttribute(string name)
		{
			Name = name;
		}
	}

	/// <summary>
	/// TableMapping takes the first property carrying this as the key that Find, Update and
	/// InsertOrUpdate match on.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class PrimaryKeyAttribute : Attribute { }

	/// <summary>
	/// Honored only on the primary-key property; there, a key of 0 on Insert is left out so SQLite
	/// picks the ID.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class AutoIncrementAttribute : Attribute { }

	/// <summary>
	/// Adds UNIQUE to the column and makes InsertOrUpdate look for an existing row by this column's
	/// value.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class UniqueAttribute : Attribute { }

	/// <summary>
	/// CreateTable adds an index named Table_Column for each such column, and only when it creates
	/// the table.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class IndexedAttribute : Attribute { }

	/// <summary>
	/// The column holds text of any length.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class TextAttribute : Attribute { }

	/// <summary>
	/// The column references the primary key of the table mapped by Type.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public class ForeignKeyAttribute : Attribute
	{
		public Type Type { get; private set; }
		/// <summary>
		/// Appended as written after ON DELETE, e.g. "cascade"; null adds no clause. SQLite
		/// enforces it only while EnableForeignKeys is in effect on the connection.
		/// </summary>
		public string OnDelete { get; set; }

		public ForeignKeyAttribute(Type type)
		{
			Type = type;
		}
	}

	/// <summary>
	/// Carries sqlite3's error text for a failed prepare or step, or the path for a failed open.
	/// </summary>
	public class SQLiteException : Exception
	{
		public SQLiteException(string message) : base(message) { }
	}

	/// <summary>
	/// How a class maps to its table: every public property with a getter and a setter is a column.
	/// </summary>
	public class TableMapping
	{
		public Type MappedType { get; private set; }
		public string TableName { get; private set; }
		public PropertyInfo[] Columns { get; private set; }
		public PropertyInfo PK { get; private set; }
		public bool AutoIncrement { get; private set; }

		public TableMapping(Type type)
		{
			MappedType = type;
			var table = type.GetCustomAttribute<TableAttribute>();
			TableName = table != null ? table.Name : type.Name;
			// Column order is the order GetProperties returns, and it becomes the order in CREATE
			// TABLE and INSERT; read-only and write-only properties are left out.
			Columns = type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite).ToArray();
			// Only the first PrimaryKey property counts; a class without one gets a null PK.
			PK = Columns.FirstOrDefault(p => p.IsDefined(typeof(PrimaryKeyAttribute)));
			AutoIncrement = PK != null && PK.IsDefined(typeof(AutoIncrementAttribute));
		}

		public string Declaration(PropertyInfo column)
		{
			// A Nullable<int> property maps like int, so nullability never changes the SQL type.
			var type = Nullable.GetUnderlyingType(column.PropertyType) ?? column.PropertyType;
			// string gives TEXT, float and double give REAL, everything else (int, long, bool,
			// enums, DateTime) gives INTEGER, matching how Bind writes values; e.g. a float
			// Cohesion gives "Cohesion" REAL.
			var sql = "\"" + column.Name + "\" " + (type == typeof(string) ? "TEXT" : type == typeof(float) || type == typeof(double) ? "REAL" : "INTEGER");
			if (column == PK) sql += " PRIMARY KEY" + (AutoIncrement ? " AUTOINCREMENT" : "");
			if (column.IsDefined(typeof(UniqueAttribute))) sql += " UNIQUE";
			var foreignKey = column.GetCustomAttribute<ForeignKeyAttribute>();
			if (foreignKey != null)
			{
				// The referenced type is mapped afresh for its table name and key, so it needs a
				// PrimaryKey property; e.g. ForeignKey(typeof(Version)) gives REFERENCES followed
				// by Version's table and key column.
				var target = new TableMapping(foreignKey.Type);
				sql += string.Format(" REFERENCES \"{0}\"(\"{1}\")", target.TableName, target.PK.Name);
				if (foreignKey.OnDelete != null) sql += " ON DELETE " + foreignKey.OnDelete;
			}
			return sql;
		}
	}

	/// <summary>
	/// A connection to a SQLite database through the system's sqlite3 library. Values always go to
	/// the database as parameters.
	/// </summary>
	public class SQLiteConnection : IDisposable
	{
		/// <summary>
		/// Native database pointer, zero after Dispose.
		/// </summary>
		private IntPtr handle;
		/// <summary>
		/// Lets BeginTransaction run BEGIN once even when called again before Commit; the first
		/// Commit ends the transaction and later Commits do nothing.
		/// </summary>
		private bool inTransaction;

		public string DatabasePath { get; private set; }
		public DateTimeStorage DateTimeStorage { get; private set; }

		public SQLiteConnection(string databasePath, DateTimeStorage dateTimeStorage)
		{
			DatabasePath = databasePath;
			DateTimeStorage = dateTimeStorage;
			if (SQLite3.Open(SQLite3.Utf8(databasePath), out handle, (int)(SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create), IntPtr.Zero) != SQLite3.OK)
			{
				throw new SQLiteException("Could not open database " + databasePath);
			}
		}

		public void Dispose()
		{
			SQLite3.Close(handle);
			handle = IntPtr.Zero;
		}

		public void BeginTransaction()
		{
			if (!inTransaction) Execute("BEGIN TRANSACTION");
			inTransaction = true;
		}

		public void Commit()
		{
			if (inTransaction) Execute("COMMIT");
			inTransaction = false;
		}

		public void EnableForeignKeys()
		{
			Execute("PRAGMA foreign_keys = ON");
		}

		public void DisableForeignKeys()
		{
			Execute("PRAGMA foreign_keys = OFF");
		}

		/// <summary>
		/// Returns true only when the table did not exist and was created.
		/// </summary>
		public bool CreateTable<T>()
		{
			var map = new TableMapping(typeof(T));
			// The table is looked up by name in sqlite_master, so when the table already exists
			// nothing is altered, even if the class has gained or lost columns.
			if (Scalar("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = ?", map.TableName) > 0)
			{
				return false;
			}

			// E.g. for ClassMetric this gives CREATE TABLE "D_TFS_Deps_ClassMetrics" with columns
			// such as "Version" INTEGER, "Class" TEXT and "Cohesion" REAL.
			Execute(string.Format("CREATE TABLE \"{0}\" ({1})", map.TableName, string.Join(", ", map.Columns.Select(map.Declaration))));
			foreach (var column in map.Columns.Where(c => c.IsDefined(typeof(IndexedAttribute))))
			{
				// E.g. the Indexed Version of ClassMetric gives the index
				// "D_TFS_Deps_ClassMetrics_Version".
				Execute(string.Format("CREATE INDEX \"{0}_{1}\" ON \"{0}\" (\"{1}\")", map.TableName, column.Name));
			}
			return true;
		}

		/// <summary>
		/// Inserts the object; an AutoIncrement key left at 0 is filled with the new row's ID.
		/// </summary>
		public int Insert(object obj)
		{
			var map = new TableMapping(obj.GetType());
			// Convert.ToInt64 lets an int or long key be tested against 0 alike; a nonzero key is
			// inserted as given.
			var generated = map.AutoIncrement && Convert.ToInt64(map.PK.GetValue(obj)) == 0;
			// Leaving the key out of the column list is what lets SQLite assign it.
			var columns = map.Columns.Where(c => !(generated && c == map.PK)).ToArray();
			var count = Execute(string.Format("INSERT INTO \"{0}\" ({1}) VALUES ({2})", map.TableName,
				string.Join(", ", columns.Select(c => "\"" + c.Name + "\"")),
				string.Join(", ", columns.Select(c => "?"))), columns.Select(c => c.GetValue(obj)).ToArray());
			if (generated)
			{
				// The new rowid comes back as a long and is converted to the key's type, e.g. long
				// 42 to int 42.
				map.PK.SetValue(obj, Convert.ChangeType(SQLite3.LastInsertRowid(handle), map.PK.PropertyType));
			}
			return count;
		}

		/// <summary>
		/// Updates the row with the same primary key or the same value in a unique column, keeping
		/// that row's key; inserts the object when there is none.
		/// </summary>
		public int InsertOrUpdate(object obj)
		{
			var map = new TableMapping(obj.GetType());
			// The candidates are each Unique column plus the key, unless that key is AutoIncrement
			// and still 0, tried in Columns order; the first candidate that finds a row decides.
			var keys = map.Columns.Where(c => c.IsDefined(typeof(UniqueAttribute)) || (c == map.PK && !(map.AutoIncrement && Convert.ToInt64(c.GetValue(obj)) == 0)));
			foreach (var key in keys)
			{
				// The whole matching row is read only to take its primary key.
				var existing = Query(map, string.Format("SELECT * FROM \"{0}\" WHERE \"{1}\" = ?", map.TableName, key.Name), key.GetValue(obj)).FirstOrDefault();
				if (existing != null)
				{
					// Copying the stored key onto obj makes Update hit that row; e.g. a Unique
					// value found in row 7 turns obj's key 0 into 7 before the update.
					map.PK.SetValue(obj, map.PK.GetValue(existing));
					return Update(obj);
				}
			}
			return Insert(obj);
		}

		public int Update(object obj)
		{
			var map = new TableMapping(obj.GetType());
			// Every non-key column is set from obj, so properties left at their defaults overwrite
			// stored values; the parameters are these columns in order, then the key for the
			// WHERE.
			var columns = map.Columns.Where(c => c != map.PK).ToArray();
			return Execute(string.Format("UPDATE \"{0}\" SET {1} WHERE \"{2}\" = ?", map.TableName,
				string.Join(", ", columns.Select(c => "\"" + c.Name + "\" = ?")), map.PK.Name),
				columns.Select(c => c.GetValue(obj)).Concat(new[] { map.PK.GetValue(obj) }).ToArray());
		}

		/// <summary>
		/// The row with the given primary key, or null.
		/// </summary>
		public T Find<T>(object pk) where T : class
		{
			var map = new TableMapping(typeof(T));
			// Needs a PrimaryKey on T; the key is bound as a parameter.
			return Query<T>(string.Format("SELECT * FROM \"{0}\" WHERE \"{1}\" = ?", map.TableName, map.PK.Name), pk).FirstOrDefault();
		}

		public TableQuery<T> Table<T>()
		{
			// No SQL runs here; the query runs when enumerated or when Delete or Max is called.
			return new TableQuery<T>(this);
		}

		/// <summary>
		/// Runs the query and fills one object per row, result columns to properties by name.
		/// </summary>
		public List<T> Query<T>(string query, params object[] args)
		{
			return Query(new TableMapping(typeof(T)), query, args).Cast<T>().ToList();
		}

		public int Execute(string query, params object[] args)
		{
			var statement = Prepare(query, args);
			try
			{
				// One step runs an INSERT, UPDATE, DELETE or DDL to completion; a SELECT passed
				// here has only its first row stepped.
				Step(statement);
				return SQLite3.Changes(handle);
			}
			finally
			{
				// finally frees the statement even when Step throws.
				SQLite3.Finalize(statement);
			}
		}

		/// <summary>
		/// The first column of the first row; null when there is no row or the value is NULL.
		/// </summary>
		public long? Scalar(string query, params object[] args)
		{
			var statement = Prepare(query, args);
			try
			{
				// ColumnType is checked first because a NULL would read as 0 through ColumnInt64;
				// e.g. MAX over no rows yields one NULL row, so the result is null, not 0.
				return Step(statement) && SQLite3.ColumnType(statement, 0) != SQLite3.Null ? SQLite3.ColumnInt64(statement, 0) : (long?)null;
			}
			finally
			{
				SQLite3.Finalize(statement);
			}
		}

		private List<object> Query(TableMapping map, string query, params object[] args)
		{
			var result = new List<object>();
			var statement = Prepare(query, args);
			try
			{
				while (Step(statement))
				{
					// The mapped type needs a public parameterless constructor.
					var obj = Activator.CreateInstance(map.MappedType);
					for (int i = 0; i < SQLite3.ColumnCount(statement); i++)
					{
						var name = SQLite3.ColumnName(statement, i);
						// Names match ignoring case; result columns without a property are
						// skipped, and properties without a result column keep their defaults.
						var column = map.Columns.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase));
						if (column != null)
						{
							column.SetValue(obj, ReadColumn(statement, i, column.PropertyType));
						}
					}
					result.Add(obj);
				}
			}
			finally
			{
				SQLite3.Finalize(statement);
			}
			return result;
		}

		private IntPtr Prepare(string query, object[] args)
		{
			IntPtr statement;
			// A length of -1 makes SQLite read the SQL up to the zero byte Utf8 appends; with the
			// tail ignored, only the first statement in the text runs.
			if (SQLite3.Prepare(handle, SQLite3.Utf8(query), -1, out statement, IntPtr.Zero) != SQLite3.OK)
			{
				throw new SQLiteException(SQLite3.ErrorMessage(handle));
			}
			for (int i = 0; i < args.Length; i++)
			{
				// SQLite numbers parameters from 1, so args[0] binds the first ?.
				Bind(statement, i + 1, args[i]);
			}
			return statement;
		}

		private bool Step(IntPtr statement)
		{
			var result = SQLite3.Step(statement);
			// Any code other than a row or done, e.g. a constraint failure, becomes a
			// SQLiteException with the connection's current error text.
			if (result != SQLite3.Row && result != SQLite3.Done)
			{
				throw new SQLiteException(SQLite3.ErrorMessage(handle));
			}
			return result == SQLite3.Row;
		}

		/// <summary>
		/// Dates go in as Unix seconds (UTC) or ticks, by DateTimeStorage; enums and booleans as
		/// integers.
		/// </summary>
		private void Bind(IntPtr statement, int index, object value)
		{
			if (value == null)
			{
				SQLite3.BindNull(statement, index);
			}
			else if (value is string)
			{
				var bytes = Encoding.UTF8.GetBytes((string)value);
				// The length excludes any terminating zero, and a free value of -1
				// (SQLITE_TRANSIENT) makes SQLite copy the bytes at once, since the managed array
				// may move or be collected.
				SQLite3.BindText(statement, index, bytes, bytes.Length, new IntPtr(-1));
			}
			else if (value is float || value is double)
			{
				// float is widened to double and stored as REAL.
				SQLite3.BindDouble(statement, index, Convert.ToDouble(value));
			}
			else if (value is DateTime)
			{
				var date = (DateTime)value;
				// With Unix, a UTC value one day after the epoch binds 86400; a Local value is
				// first converted to UTC, and an Unspecified one is taken as UTC. Any other
				// setting binds the raw Ticks.
				SQLite3.BindInt64(statement, index, DateTimeStorage == DateTimeStorage.Unix
					? (long)((date.Kind == DateTimeKind.Local ? date.ToUniversalTime() : date) - Epoch).TotalSeconds
					: date.Ticks);
			}
			else
			{
				// Covers int, long, bool (true gives 1) and enums (their underlying number);
				// Convert.ToInt64 throws for a type it cannot convert.
				SQLite3.BindInt64(statement, index, Convert.ToInt64(value));
			}
		}

		private object ReadColumn(IntPtr statement, int index, Type type)
		{
			// A NULL gives null whatever the property type.
			if (SQLite3.ColumnType(statement, index) == SQLite3.Null)
			{
				return null;
			}
			// Unwrapping Nullable lets an int? property read like an int.
			type = Nullable.GetUnderlyingType(type) ?? type;
			if (type == typeof(string))
			{
				var bytes = new byte[SQLite3.ColumnBytes(statement, index)];
				// The UTF-8 bytes are copied out of SQLite's buffer before the next step can
				// replace it.
				Marshal.Copy(SQLite3.ColumnText(statement, index), bytes, 0, bytes.Length);
				return Encoding.UTF8.GetString(bytes);
			}
			if (type == typeof(float) || type == typeof(double))
			{
				// ChangeType narrows the double for a float property, e.g. Cohesion.
				return Convert.ChangeType(SQLite3.ColumnDouble(statement, index), type);
			}
			var value = SQLite3.ColumnInt64(statement, index);
			if (type == typeof(DateTime))
			{
				// This mirrors Bind: Unix seconds become a UTC value, any other setting is read as
				// ticks with Kind Unspecified.
				return DateTimeStorage == DateTimeStorage.Unix ? Epoch.AddSeconds(value) : new DateTime(value);
			}
			// Enums are rebuilt from their number; other types go through ChangeType, e.g. 1 to
			// bool true or a long to int.
			return type.IsEnum ? Enum.ToObject(type, value) : Convert.ChangeType(value, type);
		}

		private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
	}

	/// <summary>
	/// The rows of one table, narrowed by chained Where(x => x.Column == value) calls.
	/// </summary>
	public class TableQuery<T> : IEnumerable<T>
	{
		private readonly SQLiteConnection connection;
		private readonly TableMapping map = new TableMapping(typeof(T));
		/// <summary>
		/// conditions and args stay in step: the nth ? in the joined conditions binds args[n].
		/// </summary>
		private readonly List<string> conditions = new List<string>();
		private readonly List<object> args = new List<object>();

		public TableQuery(SQLiteConnection connection)
		{
			this.connection = connection;
		}

		public TableQuery<T> Where(Expression<Func<T, bool>> predicate)
		{
			// Each Where returns a copy, so the query it was called on stays unchanged and can
			// serve as a base for other filters.
			var query = new TableQuery<T>(connection);
			query.conditions.AddRange(conditions);
			query.args.AddRange(args);
			query.AddCondition(predicate.Body);
			return query;
		}

		private void AddCondition(Expression expression)
		{
			var binary = expression as BinaryExpression;
			// An && is split into separate conditions, which WhereClause joins with AND.
			if (binary != null && binary.NodeType == ExpressionType.AndAlso)
			{
				AddCondition(binary.Left);
				AddCondition(binary.Right);
				return;
			}
			// C# wraps some compared members, e.g. an enum property, in a Convert node;
			// StripConvert removes it so the member is still found.
			var member = binary != null && binary.NodeType == ExpressionType.Equal ? StripConvert(binary.Left) as MemberExpression : null;
			// The member must belong to the lambda's own parameter and sit on the left; e.g. 5 ==
			// x.ID is rejected.
			if (member == null || !(member.Expression is ParameterExpression))
			{
				throw new NotSupportedException("Only x => x.Column == value is supported: " + expression);
			}
			conditions.Add("\"" + member.Member.Name + "\" = ?");
			// The right side is compiled and run now, so a captured variable is read at the time
			// of Where; e.g. x => x.Version == v binds v's value as of this call.
			args.Add(Expression.Lambda(binary.Right).Compile().DynamicInvoke());
		}

		private static Expression StripConvert(Expression expression)
		{
			return expression.NodeType == ExpressionType.Convert ? ((UnaryExpression)expression).Operand : expression;
		}

		private string WhereClause
		{
			// E.g. two Where calls give WHERE "Version" = ? AND "Class" = ?; no calls give an
			// empty clause.
			get { return conditions.Count > 0 ? " WHERE " + string.Join(" AND ", conditions) : ""; }
		}

		public int Delete()
		{
			// Without any Where this deletes every row of the table.
			return connection.Execute(string.Format("DELETE FROM \"{0}\"{1}", map.TableName, WhereClause), args.ToArray());
		}

		/// <summary>
		/// The largest value of the column cast to castType, e.g. Max("Name", "integer"); null when
		/// there is no row.
		/// </summary>
		public int? Max(string column, string castType)
		{
			// column and castType go into the SQL text as given; only the Where values are bound.
			// E.g. Max("Version", "integer") with no rows returns null.
			var max = connection.Scalar(string.Format("SELECT MAX(CAST(\"{0}\" AS {1})) FROM \"{2}\"{3}", column, castType, map.TableName, WhereClause), args.ToArray());
			return max.HasValue ? (int)max.Value : (int?)null;
		}

		public IEnumerator<T> GetEnumerator()
		{
			// Each enumeration runs the query again and loads every row into a list before
			// yielding the first.
			return connection.Query<T>(string.Format("SELECT * FROM \"{0}\"{1}", map.TableName, WhereClause), args.ToArray()).GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	/// <summary>
	/// The system's sqlite3 library; Mono maps it to libsqlite3.so.0.
	/// </summary>
	internal static class SQLite3
	{
		public const int OK = 0;
		public const int Row = 100;
		public const int Done = 101;
		/// <summary>
		/// A column type code compared with ColumnType, not a result code like the three above.
		/// </summary>
		public const int Null = 5;

		public static byte[] Utf8(string text)
		{
			// The zero byte ends the string for the C API, which reads it as UTF-8.
			return Encoding.UTF8.GetBytes(text + "\0");
		}

		public static string ErrorMessage(IntPtr db)
		{
			return Marshal.PtrToStringAnsi(ErrMsg(db));
		}

		public static string ColumnName(IntPtr statement, int index)
		{
			return Marshal.PtrToStringAnsi(ColumnNamePtr(statement, index));
		}

		[DllImport("sqlite3", EntryPoint = "sqlite3_open_v2")]
		public static extern int Open(byte[] filename, out IntPtr db, int flags, IntPtr zvfs);

		[DllImport("sqlite3", EntryPoint = "sqlite3_close")]
		public static extern int Close(IntPtr db);

		[DllImport("sqlite3", EntryPoint = "sqlite3_errmsg")]
		private static extern IntPtr ErrMsg(IntPtr db);

		[DllImport("sqlite3", EntryPoint = "sqlite3_prepare_v2")]
		public static extern int Prepare(IntPtr db, byte[] sql, int numBytes, out IntPtr statement, IntPtr tail);

		[DllImport("sqlite3", EntryPoint = "sqlite3_step")]
		public static extern int Step(IntPtr statement);

		[DllImport("sqlite3", EntryPoint = "sqlite3_finalize")]
		public static extern int Finalize(IntPtr statement);

		[DllImport("sqlite3", EntryPoint = "sqlite3_changes")]
		public static extern int Changes(IntPtr db);

		[DllImport("sqlite3", EntryPoint = "sqlite3_last_insert_rowid")]
		public static extern long LastInsertRowid(IntPtr db);

		[DllImport("sqlite3", EntryPoint = "sqlite3_bind_null")]
		public static extern int BindNull(IntPtr statement, int index);

		[DllImport("sqlite3", EntryPoint = "sqlite3_bind_int64")]
		public static extern int BindInt64(IntPtr statement, int index, long value);

		[DllImport("sqlite3", EntryPoint = "sqlite3_bind_double")]
		public static extern int BindDouble(IntPtr statement, int index, double value);

		[DllImport("sqlite3", EntryPoint = "sqlite3_bind_text")]
		public static extern int BindText(IntPtr statement, int index, byte[] value, int length, IntPtr free);

		[DllImport("sqlite3", EntryPoint = "sqlite3_column_count")]
		public static extern int ColumnCount(IntPtr statement);

		[DllImport("sqlite3", EntryPoint = "sqlite3_column_name")]
		private static extern IntPtr ColumnNamePtr(IntPtr statement, int index);

		[DllImport("sqlite3", EntryPoint = "sqlite3_column_type")]
		public static extern int ColumnType(IntPtr statement, int index);

		[DllImport("sqlite3", EntryPoint = "sqlite3_column_int64")]
		public static extern long ColumnInt64(IntPtr statement, int index);

		[DllImport("sqlite3", EntryPoint = "sqlite3_column_double")]
		public static extern double ColumnDouble(IntPtr statement, int index);

		[DllImport("sqlite3", EntryPoint = "sqlite3_column_text")]
		public static extern IntPtr ColumnText(IntPtr statement, int index);

		[DllImport("sqlite3", EntryPoint = "sqlite3_column_bytes")]
		public static extern int ColumnBytes(IntPtr statement, int index);
	}
}
