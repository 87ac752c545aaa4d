/*
 * Asynchronous state machines for four database operations: committing a transaction, rolling one
 * back, and beginning and committing a bulk operation. Each machine's MoveNext opens a scope from
 * the database's accessLock on its first entry. It keeps that scope through every suspended await
 * and disposes it only after the final await finishes or fails. State -1 means running,
 * non-negative values name the await being resumed, and -2 means finished. ConfigureAwait(false)
 * is used on every await, so continuations do not return to a captured context.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using KellermanSoftware.Caching;
using KellermanSoftware.NinjaWinRTDatabase.Storages;

namespace KellermanSoftware.NinjaWinRTDatabase
{
	public sealed partial class NinjaDbPro : IDisposable
	{
		private partial struct CommitTransactionStateMachine : IAsyncStateMachine
		{
			void IAsyncStateMachine.MoveNext()
			{
				bool disposeConnection = true;
				int state = State;
				try
				{
					// A resumed call (state 0) reuses the scope stored in Connection by the first
					// call instead of creating a second one.
					if (state != 0)
					{
						Connection = Database.accessLock.CreateScope();
					}
					try
					{
						ConfiguredTaskAwaitable.ConfiguredTaskAwaiter clearAwaiter;
						if (state != 0)
						{
							clearAwaiter = Database.ClearAsync().ConfigureAwait(false).GetAwaiter();
							if (!clearAwaiter.IsCompleted)
							{
								// State, the stored awaiter and disposeConnection = false must all
								// be set before returning, or the resumed call could not pick up
								// the awaiter and the finally block would release the scope while
								// ClearAsync is still pending.
								State = 0;
								awaiter = clearAwaiter;
								Builder.AwaitUnsafeOnCompleted(ref clearAwaiter, ref this);
								disposeConnection = false;
								return;
							}
						}
						else
						{
							// On resumption the saved awaiter is taken back and the field reset,
							// so the struct does not keep the completed task alive.
							clearAwaiter = awaiter;
							awaiter = default(ConfiguredTaskAwaitable.ConfiguredTaskAwaiter);
							State = -1;
						}
						// GetResult rethrows any failure from ClearAsync, which then reaches the
						// catch below and faults the returned task.
						clearAwaiter.GetResult();
					}
					finally
					{
						if (disposeConnection && Connection != null)
						{
							((IDisposable)Connection).Dispose();
						}
					}
				}
				catch (Exception e)
				{
					// -2 marks the machine as completed, whether it completed with an exception or
					// a result.
					State = -2;
					Builder.SetException(e);
					return;
				}
				State = -2;
				Builder.SetResult();
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine d)
			{
				Builder.SetStateMachine(d);
			}
		}

		[StructLayout(LayoutKind.Auto)]
		private struct RollbackTransactionStateMachine : IAsyncStateMachine
		{
			/// <summary>
			/// -1 while running, 0 while suspended on InsertRemainingRecordsAsync, and -2 once
			/// completed.
			/// </summary>
			public int State;

			public AsyncTaskMethodBuilder Builder;

			public NinjaDbPro Database;

			/// <summary>
			/// Held in a field rather than a local so the same scope survives from the first call
			/// into the resumed call.
			/// </summary>
			public ConnectionScope Connection;

			private ConfiguredTaskAwaitable.ConfiguredTaskAwaiter awaiter;

			void IAsyncStateMachine.MoveNext()
			{
				bool disposeConnection = true;
				int state = State;
				try
				{
					if (state != 0)
					{
						Connection = Database.accessLock.CreateScope();
					}
					try
					{
						ConfiguredTaskAwaitable.ConfiguredTaskAwaiter rollbackAwaiter;
						if (state != 0)
						{
							rollbackAwaiter = Database.InsertRemainingRecordsAsync().ConfigureAwait(false).GetAwaiter();
							if (!rollbackAwaiter.IsCompleted)
							{
								State = 0;
								awaiter = rollbackAwaiter;
								Builder.AwaitUnsafeOnCompleted(ref rollbackAwaiter, ref this);
								// The lock stays held across the pending rollback; it is released by
								// the resumed call.
								disposeConnection = false;
								return;
							}
						}
						else
						{
							rollbackAwaiter = awaiter;
							awaiter = default(ConfiguredTaskAwaitable.ConfiguredTaskAwaiter);
							State = -1;
						}
						rollbackAwaiter.GetResult();
					}
					finally
					{
						if (disposeConnection && Connection != null)
						{
							((IDisposable)Connection).Dispose();
						}
					}
				}
				catch (Exception e)
				{
					State = -2;
					Builder.SetException(e);
					return;
				}
				State = -2;
				Builder.SetResult();
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine d)
			{
				Builder.SetStateMachine(d);
			}
		}

		[StructLayout(LayoutKind.Auto)]
		private struct BeginBulkOperationStateMachine : IAsyncStateMachine
		{
			public int State;

			public AsyncTaskMethodBuilder Builder;

			public NinjaDbPro Database;

			public Task<IStorageStream> StreamTask;

			public IStorageStream Stream;

			public Task CopyTask;

			public ConnectionScope Connection;

			private ConfiguredTaskAwaitable.ConfiguredTaskAwaiter taskAwaiter;

			private ConfiguredTaskAwaitable<IStorageStream>.ConfiguredTaskAwaiter streamAwaiter;

			/// <summary>
			/// Refuses to start if a transaction is already open, then clears nestedOffsets and
			/// sets the context state. It awaits WriteStateAsync when the database is empty, or
			/// SetJournalingAsync(false) otherwise. It then recreates the log file and copies the
			/// context stream into it. IsTransactionOpen is set only after the copy succeeds.
			/// </summary>
			void IAsyncStateMachine.MoveNext()
			{
				bool disposeResources = true;
				int state = State;
				try
				{
					// States 0 to 3 are resume points, so only a first call (-1) creates the
					// scope; resuming at state 2, for example, skips straight to reading the
					// opened stream.
					if (state < 0 || state > 3)
					{
						Connection = Database.accessLock.CreateScope();
					}
					try
					{
						// State 3 means the stream is already open and the copy was pending, so
						// opening is skipped.
						if (state != 3)
						{
							ConfiguredTaskAwaitable<IStorageStream>.ConfiguredTaskAwaiter openAwaiter;
							if (state == 2)
							{
								openAwaiter = streamAwaiter;
								streamAwaiter = default(ConfiguredTaskAwaitable<IStorageStream>.ConfiguredTaskAwaiter);
								State = -1;
							}
							else
							{
								ConfiguredTaskAwaitable.ConfiguredTaskAwaiter prepareAwaiter;
								// States 0 and 1 both resume the same prepare awaiter; they differ
								// only in which call produced it.
								if (state == 0 || state == 1)
								{
									prepareAwaiter = taskAwaiter;
									taskAwaiter = default(ConfiguredTaskAwaitable.ConfiguredTaskAwaiter);
									State = -1;
								}
								else
								{
									Database.EnsureDatabaseOpen();
									if (Database.IsTransactionOpen)
									{
										// Thrown before any state is changed, so a rejected call
										// leaves the database untouched.
										throw new NinjaDbProException(BaseStorage.ResolveCachedLabel(6, 396249390, 4), new object[0]);
									}
									Database.nestedOffsets.Clear();
									Database.databaseContext.y = DatabaseState.InTransaction;
									if (Database.IsEmpty())
									{
										prepareAwaiter = Database.WriteStateAsync(Database.databaseContext.w).ConfigureAwait(false).GetAwaiter();
										if (!prepareAwaiter.IsCompleted)
										{
											State = 0;
											taskAwaiter = prepareAwaiter;
											Builder.AwaitUnsafeOnCompleted(ref prepareAwaiter, ref this);
											disposeResources = false;
											return;
										}
									}
									else
									{
										prepareAwaiter = Database.SetJournalingAsync(false).ConfigureAwait(false).GetAwaiter();
										if (!prepareAwaiter.IsCompleted)
										{
											State = 1;
											taskAwaiter = prepareAwaiter;
											Builder.AwaitUnsafeOnCompleted(ref prepareAwaiter, ref this);
											disposeResources = false;
											return;
										}
									}
								}
								prepareAwaiter.GetResult();
								// Rewinds to the start so the following copy begins at position 0.
								Database.databaseContext.w.Seek(0L);
								// FileMode.Create replaces any existing log file.
								StreamTask = Database.databaseContext.Storage.StreamFactoryAsync(Database.GetLogFilePath(), FileMode.Create, Windows.Storage.FileAccessMode.ReadWrite);
								openAwaiter = StreamTask.ConfigureAwait(false).GetAwaiter();
								if (!openAwaiter.IsCompleted)
								{
									State = 2;
									streamAwaiter = openAwaiter;
									Builder.AwaitUnsafeOnCompleted(ref openAwaiter, ref this);
									disposeResources = false;
									return;
								}
							}
							Stream = openAwaiter.GetResult();
						}
						try
						{
							ConfiguredTaskAwaitable.ConfiguredTaskAwaiter copyAwaiter;
							if (state != 3)
							{
								CopyTask = Database.databaseContext.Storage.CopyStreamAsync(Database.databaseContext.w, Stream);
								copyAwaiter = CopyTask.ConfigureAwait(false).GetAwaiter();
								if (!copyAwaiter.IsCompleted)
								{
									State = 3;
									taskAwaiter = copyAwaiter;
									Builder.AwaitUnsafeOnCompleted(ref copyAwaiter, ref this);
									disposeResources = false;
									return;
								}
							}
							else
							{
								copyAwaiter = taskAwaiter;
								taskAwaiter = default(ConfiguredTaskAwaitable.ConfiguredTaskAwaiter);
								State = -1;
							}
							copyAwaiter.GetResult();
						}
						finally
						{
							// The stream stays open while the copy is suspended at state 3 and is
							// disposed by the call that finishes the copy, whether it succeeds or
							// throws.
							if (disposeResources && Stream != null)
							{
								Stream.Dispose();
							}
						}
						// Reached only when the copy did not throw, so a failed copy leaves
						// IsTransactionOpen unchanged.
						Database.IsTransactionOpen = true;
					}
					finally
					{
						if (disposeResources && Connection != null)
						{
							((IDisposable)Connection).Dispose();
						}
					}
				}
				catch (Exception e)
				{
					State = -2;
					Builder.SetException(e);
					return;
				}
				State = -2;
				Builder.SetResult();
			}

			void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine d)
			{
				Builder.SetStateMachine(d);
			}
		}

		[StructLayout(LayoutKind.Auto)]
		private partial struct CommitBulkOperationStateMachine : IAsyncStateMachine
		{
			public int State;

			public AsyncTaskMethodBuilder Builder;

			public NinjaDbPro Database;

			/// <summary>
			/// Holds the task being awaited so its awaiter can be rebuilt after a suspension.
			/// </summary>
			public Task PendingTask;

			/// <summary>
			/// Scope from accessLock, held across suspensions as in the other machines.
			/// </summary>
			public ConnectionScope Connection;

			private ConfiguredTaskAwaitable.ConfiguredTaskAwaiter Awaiter;

			private IndexManager.ContextHolder Gate;
		}
	}
}
