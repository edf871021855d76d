/*
 * Carries one export or execution error to event handlers. The operation, the objects involved and
 * the exception are fixed once the object is built. The two shorter constructors chain to the full
 * one and supply defaults for the rest.
 */
using System;

namespace Devart.DbForge.SchemaExport
{
	#region SchemaExportErrorEventArgs
	/// <summary>
	/// Error details passed to handlers; handlers may set DialogResult, LineNumber and
	/// LinePosition.
	/// </summary>
	public class SchemaExportErrorEventArgs : EventArgs
	{
		private string operation;
		/// <summary>
		/// Kept by reference: the constructor stores the caller's array as it is, so later changes
		/// to it show through DbObjects.
		/// </summary>
		private IDbObject[] dbObjects;
		private Exception exception;
		private ErrorAction dialogResult;
		private int lineNumber;
		private int linePosition;

		/// <summary>
		/// Defaults to Ignore with position 0,0, meaning no script location is known.
		/// </summary>
		public SchemaExportErrorEventArgs(string operation, IDbObject[] dbObjects, Exception exception)
			: this(operation, dbObjects, exception, ErrorAction.Ignore)
		{
		}

		public SchemaExportErrorEventArgs(string operation, IDbObject[] dbObjects, Exception exception, ErrorAction dialogResult)
			: this(operation, dbObjects, exception, dialogResult, 0, 0)
		{
		}

		/// <summary>
		/// Stores every argument as given, with no checks, so a null operation, dbObjects or
		/// exception stays null in the property that returns it.
		/// </summary>
		public SchemaExportErrorEventArgs(string operation, IDbObject[] dbObjects, Exception exception, ErrorAction dialogResult, int lineNumber, int linePosition)
		{
			this.operation = operation;
			this.dbObjects = dbObjects;
			this.exception = exception;
			this.dialogResult = dialogResult;
			this.lineNumber = lineNumber;
			this.linePosition = linePosition;
		}

		public string Operation
		{
			get { return operation; }
		}

		public IDbObject[] DbObjects
		{
			get { return dbObjects; }
		}

		public Exception Exception
		{
			get { return exception; }
		}

		public ErrorAction DialogResult
		{
			get { return dialogResult; }
			set { dialogResult = value; }
		}

		public int LineNumber
		{
			get { return lineNumber; }
			set { lineNumber = value; }
		}

		public int LinePosition
		{
			get { return linePosition; }
			set { linePosition = value; }
		}
	}
	#endregion
}
