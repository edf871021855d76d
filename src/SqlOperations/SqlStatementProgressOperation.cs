/*
 * Executes a buffered stream of SQL statements one at a time through a shared executor and raises
 * percentage progress based on statement text length. Each record is checked for cancellation, may
 * raise a progress event, and is then run with its text and position set on the executor. A
 * database error ends the run as a cancellation only when the connection is no longer usable.
 * Cancelling or disposing the operation also cancels or disposes the executor.
 */
using System;
using Devart.Shell.Common.AsyncOperation;
using Devart.DbForge.Data;
using System.Data;
using System.Data.Common;
using Devart.DbForge.Resources;
using Devart.DbForge.Commands;
using Devart.DbForge.Interfaces;
using Devart.DbForge;
using System.Drawing;

namespace SqlOperations
{
	#region SqlStatementProgressOperation

	internal class SqlStatementProgressOperation : BufferAsyncOperation<ISqlStatement>, IDisposable
	{
		private EventHandler<ProgressEventArgs> progress;

		private IAsyncSqlOperation executor;
		private IDbConnection connection;
		/// <summary>
		/// Starts at -1 so the first check always differs and reports 0.
		/// </summary>
		private int progressValue = -1;
		/// <summary>
		/// Total size used as the denominator for percentages; counted in text characters, matched
		/// against statement.Text.Length below.
		/// </summary>
		private long bytesTotal;
		private long bytesProcessed = 0;
		private ISqlStatement currentStatement;
		/// <summary>
		/// No checks for null or disposed state
		/// </summary>
		public SqlStatementProgressOperation(IAsyncSqlOperation executor, long bytesTotal)
		{
			this.executor = executor;
			this.bytesTotal = bytesTotal;
		}

		public void AddProgressHandler(EventHandler<ProgressEventArgs> handler)
		{
			progress += handler;
		}

		public void RemoveProgressHandler(EventHandler<ProgressEventArgs> handler)
		{
			progress -= handler;
		}

		public void Dispose()
		{
			if (executor != null)
			{
				executor.TryDispose();
				executor = null;
			}
		}

		/// <summary>
		/// The connection is fetched from the executor once and cached for later checks.
		/// </summary>
		internal bool IsConnectionOpen()
		{
			if (connection == null)
			{
				connection = executor.ExternalConnection;
			}

			return connection.State != ConnectionState.Closed && connection.State != ConnectionState.Broken;
		}

		protected void OnProgress(ProgressEventArgs args)
		{
			if (progress != null)
				progress(this, args);
		}

		protected override void DoCancel()
		{
			base.DoCancel();
			executor.Cancel();
		}

		protected override void ProcessRecord(ISqlStatement statement)
		{
			if (CancelRequested)
				throw new OperationCanceledException();

			// Progress is reported before the statement runs, so it reflects statements already
			// finished.
			if (NeedProgress())
				OnProgress(new ProgressEventArgs(progressValue));

			currentStatement = statement;
			ExecuteStatement(statement);
			bytesProcessed += statement.Text.Length;
		}

		private bool NeedProgress()
		{
			// For example, 250 of 1000 processed gives 25; an event is raised only when this whole
			// percentage changes.
			int newValue = Convert.ToInt32((float)bytesProcessed / (float)bytesTotal * 100);
			if (newValue != progressValue)
			{
				progressValue = newValue;
				return true;
			}
			return false;
		}

		private void ExecuteStatement(ISqlStatement statement)
		{
			executor.FragmentSqlStatement = statement;
			executor.FragmentText = statement.Text;
			// The rectangle carries only the statement's position, line position as X and line
			// number as Y, with zero size.
			executor.FragmentRange = new Rectangle(statement.LinePosition, statement.LineNumber, 0, 0);
			try
			{
				executor.Invoke();
			}
			catch (DbException)
			{
				// With the connection still open, the error is swallowed and the next statement
				// still runs.
				if (!IsConnectionOpen())
					throw new OperationCanceledException();
			}
		}
	}

	#endregion
}
