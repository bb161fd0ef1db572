using System;
using System.Collections.Generic;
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
}
