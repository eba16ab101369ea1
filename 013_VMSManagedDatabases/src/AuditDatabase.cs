/*
 * Keeps audit records in a SQL database whose type and connection come from configuration:
 * PostgreSQL, MySQL, SQL Server or SQLite. A background connection thread owns the one long-lived
 * session. It opens the session when a configuration is set, retries with a growing delay when
 * opening fails, and drops the session whenever it is signalled. Other threads read the session
 * through a volatile field. Inserts and sync-info reads share the session's connection under one
 * lock, while record queries, cleanup and test commands open their own connections. A second
 * thread runs retention cleanup each time its event is set, which happens after every insert and
 * hourly while connected.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using VMSManagedDatabases.Data;
using VMSManagedDatabases.Serialization;
using VMSManagedDatabases.MySql;
using VMSManagedDatabases.Postgres;
using VMSManagedDatabases.SqlClient;
using VMSManagedDatabases.Sqlite;
using Extensions = VMSManagedDatabases.Data.Extensions;

namespace VMSManagedDatabases
{
	public class AuditDatabase : IAuditDatabase
	{
		/// <summary>
		/// Cancelled by Terminate; both worker threads wait on its wait handle and leave their
		/// loops when it fires.
		/// </summary>
		private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
		/// <summary>
		/// Auto-reset, so several Sets that arrive before the cleanup thread wakes lead to a single
		/// cleanup run.
		/// </summary>
		private readonly AutoResetEvent _cleanupEvent = new AutoResetEvent(false);
		/// <summary>
		/// Guards _configSource and _isDisposed together, so a configuration cannot be installed
		/// after Terminate.
		/// </summary>
		private readonly object _configLock = new object();
		/// <summary>
		/// Each wake-up of the connection thread drops a live session, or tries to connect when
		/// there is none.
		/// </summary>
		private readonly AutoResetEvent _connectionEvent = new AutoResetEvent(false);
		/// <summary>
		/// Serializes inserts, sync-info reads and the connection thread's disposal of the session,
		/// all of which touch the shared connection.
		/// </summary>
		private readonly object _insertSyncLock = new object();

		private static readonly Logger Logger;
		private readonly IDatabaseEventHandler _databaseEventHandler;
		private ConfigSource _configSource;
		private bool _isDisposed;
		/// <summary>
		/// Written only by the connection thread and read without a lock through GetSession.
		/// </summary>
		private volatile Session _session;
		/// <summary>
		/// Set by TestConfiguration while a schema is created or reset, which keeps the connection
		/// thread from reconnecting.
		/// </summary>
		private volatile bool _paused;
		/// <summary>
		/// True while the connection thread is working instead of waiting, so callers that find no
		/// open connection do not signal it again.
		/// </summary>
		private volatile bool _isConnecting;

		static AuditDatabase()
		{
			Logger = LogManager.GetCurrentClassLogger();
		}

		/// <summary>
		/// Both threads are foreground threads, so they keep the process alive until Terminate
		/// cancels them.
		/// </summary>
		public AuditDatabase(IDatabaseEventHandler databaseEventHandler)
		{
			Logger.Trace("");

			_databaseEventHandler = databaseEventHandler;


			new Thread(ConnectionThreadWorker).Start();
			new Thread(CleanupThreadWorker).Start();
		}

		/// <summary>
		/// Only the first call does anything. Cancelling the current configuration's token aborts a
		/// connection open that is in progress, and later SetConfiguration calls throw
		/// ObjectDisposedException.
		/// </summary>
		public void Terminate()
		{
			Logger.Trace("");
			ConfigSource configSource;

			lock (_configLock)
			{
				if (_isDisposed)
					return;

				_isDisposed = true;
				configSource = _configSource;
				_configSource = null;
			}

			using (configSource?.CancellationTokenSource)
				configSource?.CancellationTokenSource.Cancel();

			// The threads stop on this cancel and still wait on the token and the events as they do,
			// so those are not disposed here.
			_cancellationTokenSource.Cancel();
		}

		/// <summary>
		/// A disabled configuration stores null, so the connection thread drops its session and
		/// then waits for the next signal instead of reconnecting.
		/// </summary>
		public void SetConfiguration(AuditDatabaseConfiguration config)
		{
			Logger.Trace("");
			ConfigSource prevSource;

			var configuration = Configuration.From(config);
			var configSource = configuration != null && configuration.IsEnabled ? new ConfigSource(configuration) : null;

			lock (_configLock)
			{
				CheckDisposed();

				prevSource = _configSource;
				_configSource = configSource;
			}

			// Cancelling the replaced source aborts an OpenAsync still linked to its token, so the
			// thread can pick up the new configuration.
			using (prevSource?.CancellationTokenSource)
				prevSource?.CancellationTokenSource.Cancel();

			// The wake-up drops any current session; the zero delay that follows makes the thread
			// reconnect at once with the new source.
			_connectionEvent.Set();
		}

		public AuditSyncInfo GetLastSyncInfo()
		{
			// Taken so the read does not interleave with an insert's transaction on the shared
			// connection.
			lock (_insertSyncLock)
			{
				var session = GetSession();
				Logger.Trace(session?.Factory?.Name ?? "");

				if (session?.Connection?.State != ConnectionState.Open)
				{
					// The caller still gets an exception, but the connection thread is nudged to
					// connect so a later call can succeed.
					if(!_isConnecting)
						_connectionEvent.Set();

					throw new InvalidOperationException("Not connected");
				}

				return session.Factory?.GetRepository()
					.GetDbSyncInfo(session.Configuration.SystemId, session.Connection, null)
					?.ToAuditSyncInfo();
			}
		}

		public void InsertRecords(List<AuditRecord> records)
		{
			lock (_insertSyncLock)
			{
				var session = GetSession();
				Logger.Trace($"{session?.Factory?.Name} records.Count={records.Count}");

				if (session?.Connection?.State != ConnectionState.Open)
				{
					if (!_isConnecting)
						_connectionEvent.Set();

					throw new InvalidOperationException("Not connected");
				}

				// An empty batch leaves the stored sync position as it is.
				if (records.Count == 0)
					return;

				var externalRecords = new List<ExternalAuditRecord>();
				// Sync info records the newest time and highest id over the batch.
				double lastTime = -1;
				// The newest time and the highest id can come from different records; for example,
				// times 5 and 3 with ids 7 and 9 give Time 5 and RefId 9.
				long lastId = 0;

				// Records go to the inserter in time order, whatever order the caller used.
				foreach (var auditRecord in records.OrderBy(x => x.Time))
				{
					externalRecords.Add(auditRecord.ToExternalAuditRecord());
					if (auditRecord.Time > lastTime)
						lastTime = auditRecord.Time;
					if (auditRecord.Id > lastId)
						lastId = auditRecord.Id;
				}

				// The records and the sync position commit together; if either step throws, the
				// transaction is disposed without Commit.
				using (var tran = session.Connection.BeginTransaction())
				{
					session.Inserter?.Insert(externalRecords, session.Connection, tran);
					
					session.Factory?.GetRepository().UpdateDbSyncInfo(new DbSyncInfo
					{
						SystemId = session.Configuration.SystemId,
						RefId = lastId,
						Time = lastTime
					}, session.Connection, tran);

					tran.Commit();
				}
				// StartCleanup only sets the cleanup event, so the cleanup itself runs on the
				// cleanup thread and not here.
				Task.Run(StartCleanup);
			}
		}

		/// <summary>
		/// Takes no lock and opens its own connection from the session's factory, so it only needs
		/// a session to exist, not an open shared connection.
		/// </summary>
		public List<AuditRecord> GetRecords(AuditRecordFilter auditRecordFilter, out bool isLimitExceeded)
		{
			var session = GetSession();
			Logger.Trace($"{session?.Factory?.Name} filter.Limit={auditRecordFilter.Limit}");

			if (session == null)
				throw new InvalidOperationException("Not connected");

			var filter = auditRecordFilter.ToAuditRecordFilter();
			// One extra row is read so a result longer than the caller's limit can be detected;
			// e.g. limit 100 reads up to 101 and 101 rows sets isLimitExceeded. Limit 0 is no limit.
			if (filter.Limit > 0)
				filter.Limit++;

			IList<ExternalAuditRecord> records;
			using (var dbConnection = session.Factory?.GetDbConnection())
			{
				dbConnection?.Open();
				records = session.Factory?.GetRepository().GetAuditRecords(filter, dbConnection, null);
			}

			Logger.Debug($" {session?.Factory?.Name} read {records?.Count} recods");

			// The extra row only tells that the limit was exceeded; the caller gets Limit rows.
			isLimitExceeded = auditRecordFilter.Limit > 0 && records?.Count > auditRecordFilter.Limit;
			// For example, with limit 100 and 101 rows read, 100 are returned and isLimitExceeded
			// is true; with limit 0 every row read is returned.
			return records?.Take(isLimitExceeded ? auditRecordFilter.Limit : records.Count).Select(x => x.ToAuditRecord()).ToList();
		}

		/// <summary>
		/// Every failure, including a bad request, comes back as a serialized response carrying the
		/// exception's message and HResult and the log collected so far.
		/// </summary>
		public string TestConfiguration(string data)
		{
			AuditCommandRequest request = null;
			var sb = new StringBuilder(65535);

			try
			{
				request = Serializer.Deserialize<AuditCommandRequest>(data);
				if (request == null)
					throw new InvalidOperationException("Invalid request");

				var paused = false;

				// Setting _paused and then signalling makes the connection thread drop its
				// session, so the schema work does not run alongside the live session.
				if (request.RequestType == AuditCommanRequestType.CreateSchema || request.RequestType == AuditCommanRequestType.ResetSchema)
				{
					_paused = paused = true;
					_connectionEvent.Set();
				}

				try
				{
					// Log lines are appended under a lock on the builder, so lines that the
					// factory's Test may report stay whole.
					var result = ProcessAuditCommandRequest(request, x => { lock (sb) sb.AppendLine(x); });
					result.RequestGuid = request.RequestGuid;
					result.Log = sb.ToString();
					return Serializer.Serialize(result);
				}
				finally
				{
					// Clearing the flag and signalling lets the connection thread reconnect, even
					// if the command threw.
					if (paused)
					{
						_paused = false;
						_connectionEvent.Set();
					}
				}
			}
			catch (Exception ex)
			{
				return Serializer.Serialize
				(
					new AuditCommandResponse
					{
						Message = ex.Message,
						RequestGuid = request?.RequestGuid ?? default(Guid),
						Result = ex.HResult,
						Log = sb.ToString()
					}
				);
			}
		}

		/// <summary>
		/// Uses the configuration sent with the request, not the active one. Each case opens its
		/// own connection and disposes it before returning. A result of 0 means the tested database
		/// is valid and -999 means it is not.
		/// </summary>
		private AuditCommandResponse ProcessAuditCommandRequest(AuditCommandRequest request, Action<string> log)
		{
			var dbFactory = GetDbFactory(Configuration.From(request.Configuration));

			switch (request.RequestType)
			{
				case AuditCommanRequestType.TestConnection:
				{
					using (var connection = dbFactory.GetDbConnection())
					{
						try
						{
							connection.Open();
							log("Connection - Passed");
						}
						catch (Exception e)
						{
							log($"Connection - Failed: {e.HResult} {e.Message}");
							throw;
						}
					}

					return new AuditCommandResponse
					{
						RequestGuid = request.RequestGuid,
					};
				}

				case AuditCommanRequestType.TestDatabase:
				{
					using (var connection = dbFactory.GetDbConnection())
					{
						try
						{
							connection.Open();
							log($"Connection -  Connected");
							// A connection that opens without naming a database counts as a failed
							// test.
							if (string.IsNullOrEmpty(connection.Database))
								throw new InvalidOperationException("Database name is not specified.");
							log("Connection - Passed");
						}
						catch (Exception e)
						{
							log($"Connection - Failed: {e.HResult} {e.Message}");
							throw;
						}

						var databaseInfo = dbFactory.Test(connection, log);

						return new AuditCommandResponse
						{
							RequestGuid = request.RequestGuid,
							Result = databaseInfo.IsValid ? 0 : -999,
							Data = new Dictionary<string, object> { { nameof(DatabaseInfo), databaseInfo } }
						};
					}
				}

				case AuditCommanRequestType.CreateSchema:
				{
					using (var connection = dbFactory.GetDbConnection())
					{
						try
						{
							connection.Open();
							log("Connection - Passed");
						}
						catch (Exception e)
						{
							log($"Connection - Failed: {e.HResult} {e.Message}");
							throw;
						}

						// Create runs before Initialize; ResetSchema runs Clear before both, so it
						// rebuilds the schema from scratch.
						dbFactory.Create(connection);
						dbFactory.Initialize(connection);
						log("CreateSchema - Completed");

						var databaseInfo = dbFactory.Test(connection, log);

						return new AuditCommandResponse
						{
							RequestGuid = request.RequestGuid,
							Result = databaseInfo.IsValid ? 0 : -999,
							Data = new Dictionary<string, object> { { nameof(DatabaseInfo), databaseInfo } }
						};
					}
				}

				case AuditCommanRequestType.ResetSchema:
				{
					using (var connection = dbFactory.GetDbConnection())
					{
						try
						{
							connection.Open();
							log("Connection - Passed");
						}
						catch (Exception e)
						{
							log($"Connection - Failed: {e.HResult} {e.Message}");
							throw;
						}

						dbFactory.Clear(connection);
						dbFactory.Create(connection);
						dbFactory.Initialize(connection);
						log("ResetSchema - Completed");

						var databaseInfo = dbFactory.Test(connection, log);

						return new AuditCommandResponse
						{
							RequestGuid = request.RequestGuid,
							Result = databaseInfo.IsValid ? 0 : -999,
							Data = new Dictionary<string, object> { { nameof(DatabaseInfo), databaseInfo } }
						};
					}
				}
			}

			throw new InvalidOperationException("Invalid request type");
		}

		private void CheckDisposed()
		{
			if (_isDisposed)
				throw new ObjectDisposedException(nameof(AuditDatabase));
		}

		/// <summary>
		/// Applies the session configuration's day and record limits on a fresh connection. With no
		/// session it returns without doing anything.
		/// </summary>
		private void Cleanup()
		{
			var session = GetSession();
			Logger.Trace(session?.Factory?.Name ?? "");

			if (session == null)
				return;

			using (var connection = session.Factory.GetDbConnection())
			{
				connection.Open();
				session.Factory.GetRepository().Cleanup(session.Configuration.MaxDaysToHold, session.Configuration.MaxRecordsToHold, connection);
			}
		}

		private void CleanupThreadWorker()
		{
			while (true)
			{
				var index = WaitHandle.WaitAny(new WaitHandle[] {_cleanupEvent, _cancellationTokenSource.Token.WaitHandle});
				// Index 1 is the cancellation token's handle, which means Terminate was called.
				if (index == 1)
					break;

				try
				{
					Cleanup();
				}
				catch (Exception exception)
				{
					// Errors are only logged, so one failed cleanup does not stop the thread.
					Logger.Error(exception);
				}
			}
		}

		/// <summary>
		/// State machine that owns the session. Each wake-up either drops the current session,
		/// waits while paused, exits on cancellation, or opens a new session from the current
		/// configuration. Disposal happens only here, under the insert lock.
		/// </summary>
		private void ConnectionThreadWorker()
		{
			Session session = null;
			// The retry wait starts at zero, grows by 500 ms after each failed open and stops
			// growing at 30 s.
			var delay = new Delay(TimeSpan.Zero, TimeSpan.FromMilliseconds(500), TimeSpan.FromSeconds(30));
			// True means the thread waits with no timeout for a signal; false with no session
			// means it times out into a connect attempt.
			var onDisconnect = true;

			// Once a session exists, the timer triggers cleanup at once and then every hour.
			using(var timer = new Timer(x => { StartCleanup(); }))
			{
				while (true)
				{
					if (session == null)
						timer.Change(Timeout.Infinite, Timeout.Infinite);

					// After a disconnect the delay has been reset to zero, so the wait returns at
					// once and the thread tries to reconnect without a signal.
					var timeout = session == null && !onDisconnect ? delay.Value : Timeout.InfiniteTimeSpan;
					_isConnecting = false;
					var index = WaitHandle.WaitAny(new WaitHandle[] {_connectionEvent, _cancellationTokenSource.Token.WaitHandle}, timeout);
					var cancel = index == 1;
					_isConnecting = true;
					// Cleared on every pass; the branches below set it again when the thread
					// should wait for a signal.
					onDisconnect = false;

					try
					{
						// Any wake-up, including cancellation, first tears down a live session;
						// the next pass then handles a pause, cancellation or a reconnect.
						if (session != null)
						{
							_session = null;
							_databaseEventHandler?.OnDisconnected(1, null);
							// An insert still running on the connection finishes first.
							lock (_insertSyncLock)
								session.Dispose();
							session = null;
							delay.Reset();
							continue;
						}

						if (_paused)
						{
							onDisconnect = true;
							continue;
						}

						if (cancel)
							break;

						// With no configuration the thread waits for the signal that brings one.
						var configSource = GetConfigSource();
						onDisconnect = configSource == null;
						if (configSource == null)
							continue;

						DbConnection dbConnection = null;
						try
						{
							var dbFactory = GetDbFactory(configSource.Configuration);
							dbConnection = dbFactory.GetDbConnection();

							// The linked token lets either Terminate or a replaced configuration
							// abort the open. Wait throws OperationCanceledException on
							// cancellation and AggregateException if the open itself faults.
							using (var cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(_cancellationTokenSource.Token, configSource.CancellationToken))
								dbConnection.OpenAsync(cancellationTokenSource.Token).Wait(cancellationTokenSource.Token);

							delay.Reset();

							// The schema is initialized before the session is published, so
							// callers never see a session that has not been initialized.
							dbFactory.Initialize(dbConnection);
							
							session = new Session(configSource.Configuration, dbFactory, dbConnection);
							_session = session;
							_databaseEventHandler?.OnConnected();
							timer.Change(TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(3600));
						}
						catch (OperationCanceledException)
						{
							dbConnection?.Dispose();
							// A cancelled open raises no disconnect event; the next pass sees the
							// new configuration or the termination.
							delay.Reset();
						}
						catch (Exception ex)
						{
							Logger.Error(ex);
							// Only a connection that failed to open is retried on a timer, for
							// example with waits of 0.5 s, then 1 s, and so on. A failure after
							// the open, or before a connection existed, waits for a new signal
							// instead.
							onDisconnect = dbConnection == null || dbConnection.State == ConnectionState.Open;
							if (!onDisconnect)
								delay.Increment();
							dbConnection?.Dispose();
							// Unwraps the AggregateException from Wait so the handler gets the
							// real error code and message.
							var innerException = (ex as AggregateException)?.Flatten()?.InnerException ?? ex;
							_databaseEventHandler?.OnDisconnected(innerException.HResult, innerException.Message);
						}
					}
					catch (Exception exception)
					{
						Logger.Error(exception);
					}
				}
			}
		}

		private ConfigSource GetConfigSource()
		{
			lock (_configLock)
				return _configSource;
		}

		/// <summary>
		/// Builds a new factory on each call; any database type not listed throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		private static IDbFactory GetDbFactory(Configuration configuration)
		{
			switch (configuration.DatabaseType)
			{
				case DatabaseType.PostgreSql:
					return new NpgsqlDbFactory(configuration.ConnectionString);

				case DatabaseType.MySql:
					return new MySqlDbFactory(configuration.ConnectionString);

				case DatabaseType.SqlServer:
					return new SqlClientDbFactory(configuration.ConnectionString);

				case DatabaseType.Sqlite:
					return new SqliteDbFactory(configuration.ConnectionString);

				default:
					throw new ArgumentOutOfRangeException(nameof(configuration.DatabaseType), configuration.DatabaseType, null);
			}
		}

		private Session GetSession() => _session;

		private void StartCleanup()
		{
			Logger.Trace("");
			_cleanupEvent.Set();
		}

		/// <summary>
		/// Calls to it are compiled only in DEBUG builds; it waits up to five seconds, one second
		/// at a time, for a debugger to attach.
		/// </summary>
		[Conditional("DEBUG")]
		private static void WaitDebugger()
		{
			for (var i = 0; i < 5; i++)
			{
				if (Debugger.IsAttached)
					break;
				Thread.Sleep(1000);
			}
		}

		/// <summary>
		/// Pairs a configuration with its own token, so replacing or clearing the configuration
		/// cancels a connection open started for it.
		/// </summary>
		private sealed class ConfigSource : IDisposable
		{
			public readonly CancellationTokenSource CancellationTokenSource;
			public readonly Configuration Configuration;

			public ConfigSource(Configuration configuration)
			{
				Configuration = configuration;
				CancellationTokenSource = new CancellationTokenSource();
				CancellationToken = CancellationTokenSource.Token;
			}

			public CancellationToken CancellationToken { get; }

			public void Dispose()
			{
				CancellationTokenSource.Dispose();
			}
		}

		/// <summary>
		/// Owns the open connection and the inserter taken from the factory; Dispose can be called
		/// more than once.
		/// </summary>
		private sealed class Session : IDisposable
		{
			private bool _disposed;

			public Session(Configuration configuration, IDbFactory dbFactory, DbConnection connection)
			{
				Configuration = configuration;
				CancellationTokenSource = new CancellationTokenSource();
				CancellationToken = CancellationTokenSource.Token;
				Factory = dbFactory;
				Connection = connection;
				Inserter = dbFactory.GetAuditInserter();
			}

			public CancellationToken CancellationToken { get; }
			public CancellationTokenSource CancellationTokenSource { get; }
			public Configuration Configuration { get; }
			public DbConnection Connection { get; }
			public IDbFactory Factory { get; }
			public IInserter<ExternalAuditRecord> Inserter { get; }

			public void Dispose()
			{
				if (_disposed)
					return ;

				Connection?.Dispose();
				CancellationTokenSource?.Dispose();
				_disposed = true;
			}
		}

		private sealed class Configuration
		{
			public Configuration(string systemId, bool isEnabled, DatabaseType databaseType, string connectionString, int maxDaysToHold, long maxRecordsToHold)
			{
				SystemId = systemId;
				IsEnabled = isEnabled;
				DatabaseType = databaseType;
				ConnectionString = connectionString;
				MaxDaysToHold = maxDaysToHold;
				MaxRecordsToHold = maxRecordsToHold;
			}

			public string ConnectionString { get; }
			public DatabaseType DatabaseType { get; }
			public bool IsEnabled { get; }
			public int MaxDaysToHold { get; }
			public long MaxRecordsToHold { get; }
			public string SystemId { get; }

			/// <summary>
			/// Deserializes the connection settings from ConfigurationData, and a null SystemId
			/// becomes an empty string.
			/// </summary>
			public static Configuration From(AuditDatabaseConfiguration databaseConfiguration)
			{
				var isEnabled = databaseConfiguration.IsEnabled;
				var systemId = databaseConfiguration.SystemId ?? "";
				var config = Serializer.Deserialize<AuditConfiguration>(databaseConfiguration.ConfigurationData);
				var connectionString = config.ConnectionString;
				var databaseType = config.DatabaseType;
				var maxDaysToHold = config.MaxDaysToKeep;
				var maxRecordsToHold = config.MaxRecordsToKeep;

				return new Configuration(systemId, isEnabled, databaseType, connectionString, maxDaysToHold, maxRecordsToHold);
			}


			/// <summary>
			/// Used for test commands, so only the connection settings and limits matter; the
			/// result is always disabled and has an empty SystemId.
			/// </summary>
			public static Configuration From(AuditConfiguration auditConfiguration)
			{
				var isEnabled = false;
				var systemId = "";
				var connectionString = auditConfiguration.ConnectionString;
				var databaseType = auditConfiguration.DatabaseType;
				var maxDaysToHold = auditConfiguration.MaxDaysToKeep;
				var maxRecordsToHold = auditConfiguration.MaxRecordsToKeep;

				return new Configuration(systemId, isEnabled, databaseType, connectionString, maxDaysToHold, maxRecordsToHold);
			}
		}

		/// <summary>
		/// Holds the retry wait of the connection thread, which Reset returns to its starting
		/// value.
		/// </summary>
		private sealed class Delay
		{
			public Delay(TimeSpan value, TimeSpan step, TimeSpan maximum)
			{
				InitialValue = value;
				Value = value;
				Step = step;
				Maximum = maximum;
			}

			public TimeSpan Maximum { get; }
			public TimeSpan Step { get; }
			public TimeSpan Value { get; private set; }

			private TimeSpan InitialValue { get; }

			public void Increment()
			{
				Value = Calculate(Value, Step, Maximum);
			}

			public void Reset() => Value = InitialValue;

			/// <summary>
			/// Adds one step and clamps the result to the maximum; for example, 29.8 s plus 0.5 s
			/// gives 30 s, and a value already at the maximum stays there.
			/// </summary>
			private static TimeSpan Calculate(TimeSpan value, TimeSpan step, TimeSpan maximum)
			{
				if (value < maximum)
					value += step;
				if (value > maximum)
					value = maximum;

				return value;
			}
		}

	}

}
