/*
 * Turns table rows, DDL, custom statements and comments into SQL script text written to a
 * TextWriter. A run is BeginScript, then per table BeginDmlForObject, ProcessDmlValues per row and
 * EndDmlForObject, then EndScript. Rows collect in each column's Values list and are turned into
 * statements by the resolved DmlGenerator, either as strings (bulk rows gathered in a
 * StringBuilder) or, with DirectWrite, written straight through a WriterWrapper that counts
 * characters. Insert-like rows can share one INSERT header until a length limit is reached.
 * Transaction hooks are empty here and are driven by the transaction flags.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;

using Devart.DbForge.DbObjects;
using Devart.Shell;

namespace Devart.DbForge.DbObjectControllers
{
	public abstract class ScriptBuilder : IScriptBuilder
	{
		private bool _beginScript;
		private TextWriter _output;
		private bool _directExecution;
		private DmlType _dmlType;
		private IOptionGroup _options;
		private bool _externalTransaction;
		protected DmlParameters dmlParams;
		protected IList<DmlColumnInfo> dmlColumns;
		/// <summary>
		/// Character threshold for one bulk statement, compared with the buffer length or with the
		/// characters counted by the wrapper.
		/// </summary>
		private const int BULK_LIMIT = 300000;
		protected bool inTransaction;
		protected IServerInformation serverInformation;
		protected DmlGenerator dmlGenerator;
		/// <summary>
		/// Insert text ending in " VALUES", written once at the start of each bulk batch.
		/// </summary>
		private string bulkHeader;
		private StringBuilder bulkBuffer;
		/// <summary>
		/// Characters written through the wrapper since the last reset; it grows only while bulk
		/// insert is on.
		/// </summary>
		protected int currentBulkSize;
		/// <summary>
		/// Cached result of Writer; cleared whenever Output is assigned so the next access rebuilds
		/// it.
		/// </summary>
		private TextWriter writer;
		/// <summary>
		/// Handed to the wrapper's Setup so it runs on the first write of each statement; assigned
		/// only once DirectWrite is switched on.
		/// </summary>
		private Action beforeDmlWrite;
		private bool directWrite;
		private IIocContainer _container;
		private ISchemaObjectNameConverter _schemaObjectNameConverter;
		/// <summary>
		/// True until the first row of the current object has written the bulk header.
		/// </summary>
		protected bool firstBulkHeader;
		private long recordsProcessed;
		private bool optionBulkInsert;
		private int _deleteCriteriaLength;

		public ScriptBuilder(IIocContainer container)
		{
			_container = container;
			_schemaObjectNameConverter = container.Resolve<ISchemaObjectNameConverter>();
		}

		/// <summary>
		/// Writer picks the wrapper or the raw Output only when it rebuilds its cache, so the value
		/// in effect then decides the writer until Output is assigned again.
		/// </summary>
		public bool DirectWrite
		{
			get => directWrite;
			set
			{
				if (directWrite != value)
				{
					directWrite = value;
					if (directWrite && beforeDmlWrite == null)
						beforeDmlWrite = BeforeDmlWrite;
				}
			}
		}

		/// <summary>
		/// Resolved on first use, and Options is copied to it only at that moment.
		/// </summary>
		protected DmlGenerator DmlGenerator
		{
			get
			{
				if (dmlGenerator == null)
				{
					dmlGenerator = (DmlGenerator)_container.Resolve<IDmlGenerator>();
					dmlGenerator.Options = Options;
				}

				return dmlGenerator;
			}
		}

		protected virtual bool DdlEndsTransaction
		{
			get { return true; }
		}

		protected virtual string SeparatorString
		{
			get { return ";"; }
		}

		protected bool OptionExcludeComments
		{
			get { return GetOptionValue<bool>("ExcludeComments", false); }
		}

		protected bool OptionIncludePrintComments
		{
			get { return GetOptionValue<bool>("IncludePrintComments", false); }
		}


		protected bool OptionBulkInsert
		{
			get { return optionBulkInsert; }
			set { optionBulkInsert = value; }
		}

		protected bool OptionExecuteAsSingleTransaction
		{
			get { return GetOptionValue<bool>("ExecuteAsSingleTransaction", false); }
		}

		protected virtual string OutputCommandFormat
		{
			get { return "PRINT(N'{0}')"; }
		}

		/// <summary>
		/// Flushes the old writer only while a script is open, and drops the cached writer so later
		/// writes go to the new target.
		/// </summary>
		public TextWriter Output
		{
			get => _output;
			set
			{
				if (_output != null && _beginScript)
					_output.Flush();
				_output = value;
				writer = null;
			}
		}

		public bool IsDirectExecution
		{
			get => _directExecution;
	// Like Options and ExternalTransactionHandling, this can't change between BeginScript and
	// EndScript; SetState throws there.
	set => SetState(ref _directExecution, value);
		}

		public DmlType CurrentDmlType
		{
			get => _dmlType;
			set => SetDmlType(value);
		}

		public IOptionGroup Options
		{
			get => _options;
			set
			{
				SetState(ref _options, value);
				// Bulk mode is computed once here: on if either BulkInsert or LimitBulk is set,
				// off if neither is supported.
				OptionBulkInsert = GetOptionValue<bool>("BulkInsert", false) || GetOptionValue<bool>("LimitBulk", false);
			}
		}

		public bool ExternalTransactionHandling
		{
			get => _externalTransaction;
			set => SetState(ref _externalTransaction, value);
		}

		public bool SessionChangedIrreversibly => false;

		public long RecordsProcessed => recordsProcessed;

		public int DeleteCriteriaLength
		{
			get => _deleteCriteriaLength;
	set => _deleteCriteriaLength = value;
		}

		/// <summary>
		/// With DirectWrite, Output is wrapped and each write's length feeds wrapper_StringWritten;
		/// otherwise a null Output is replaced by NullTextWriter, so text is discarded.
		/// </summary>
		protected TextWriter Writer
		{
			get
			{
				if (writer == null)
				{
					if (DirectWrite)
					{
						var wrapper = new WriterWrapper(Output);
						if (DirectWrite)
							wrapper.StringWritten += wrapper_StringWritten;
						writer = wrapper;
					}
					else
					{
						if (Output == null)
							Output = new NullTextWriter();
						writer = Output;
					}
				}

				return writer;
			}
		}

		protected virtual bool IsBulkSupportDmlType
		{
			// Only these types may share one bulk statement; Update and Delete always get one
			// statement each.
			get { return CurrentDmlType is DmlType.Insert or DmlType.Replace or DmlType.DeleteTable; }
		}

		protected ISchemaObjectNameConverter NameConverter
		{
			get { return _schemaObjectNameConverter; }
		}

		public event EventHandler<StatementReadyEventArgs> StatementReady;

		public event EventHandler RecordProcessed;


		/// <summary>
		/// Setting _beginScript makes later SetState calls throw until EndScript.
		/// </summary>
		public virtual void BeginScript(ScriptType scriptType, IServerInformation information,
			bool prepareSession = true)
		{
			serverInformation = information;
			_beginScript = true;
			if (prepareSession)
				SetSessionOptions(information);
		}

		/// <summary>
		/// The preprocess objects are ignored here.
		/// </summary>
		public void BeginScript(ScriptType scriptType, IServerInformation information,
			IEnumerable<IDbTable> preprocessObjects, bool prepareSession = true)
		{
			BeginScript(scriptType, information, prepareSession);
		}


		/// <summary>
		/// A second call does nothing, so OnEndScript runs once per BeginScript.
		/// </summary>
		public void EndScript()
		{
			if (_beginScript)
			{
				OnEndScript();
				_beginScript = false;
			}
		}

		public void EndDml()
		{
			OnEndDml();
		}

		/// <summary>
		/// Commits only when inTransaction is set and transactions aren't handled from outside.
		/// </summary>
		protected virtual void OnEndDml()
		{
			if (inTransaction && !ExternalTransactionHandling)
				Commit();
		}

		protected virtual void OnEndScript()
		{
			if (inTransaction && !ExternalTransactionHandling)
				Commit();
		}


		/// <summary>
		/// Pending rows of a previous object are flushed first. Values lists are presized: for
		/// Delete to DeleteCriteriaLength (at least 1, so 0 gives 1) because rows are gathered into
		/// one delete, else to 1 row.
		/// </summary>
		public virtual void BeginDmlForObject(DmlType dmlType, DmlParameters dmlParams,
			IList<DmlColumnInfo> dmlColumns)
		{
			if (CurrentDmlType != DmlType.None)
				TerminateStoredStatement();

			_dmlType = dmlType;
			// This is a copy, so setting EnforceColumnList does not change the caller's
			// parameters; the rest of the method uses the copy too.
			this.dmlParams = (DmlParameters)dmlParams.Clone();
			this.dmlParams.EnforceColumnList = GetOptionValue<bool>("EnforceColumnList", false);
			dmlParams = this.dmlParams;
			this.dmlColumns = dmlColumns;
			foreach (DmlColumnInfo column in dmlColumns)
				column.Values = new ArrayList(CurrentDmlType == DmlType.Delete ? Math.Max(DeleteCriteriaLength, 1) : 1);

			// The delete is no part of a bulk batch, so its length is not counted and it gets its
			// separator.
			if (dmlType == DmlType.DeleteTable)
				if (DirectWrite)
					OutDmlStatement(() => { DmlGenerator.GenerateDelete(Writer, dmlParams, null); ResetBulkSize(); });
				else
					OutDmlStatement(DmlGenerator.GenerateDelete(dmlParams, null));

			// The header is built only for bulk types; buffered mode gets a buffer slightly larger
			// than BULK_LIMIT, direct mode just resets the counter.
			if (OptionBulkInsert)
			{
				if (IsBulkSupportDmlType)
				{
					bulkHeader = DmlGenerator.GenerateInsert(dmlParams, dmlColumns) + " VALUES";
					firstBulkHeader = true;
				}

				if (DirectWrite)
					ResetBulkSize();
				else
					bulkBuffer = new StringBuilder(300500);
			}

			DmlGenerator.PrepareForDmlGeneration(dmlParams, dmlColumns);
		}

		public virtual void BeginDmlForObject(DmlType dmlType, DmlParameters dmlParams,
			IList<DmlColumnInfo> dmlColumns, object table)
		{
			BeginDmlForObject(dmlType, dmlParams, dmlColumns);
		}

		public virtual void BeginDmlForObject(DmlType dmlType, DmlParameters dmlParams,
			IList<DmlColumnInfo> dmlColumns, DataTable schemaTable)
		{
			BeginDmlForObject(dmlType, dmlParams, dmlColumns);
		}

		/// <summary>
		/// Flushes stored rows, then closes an open bulk batch: Replace gets its closing text and,
		/// in direct mode, the separator. Clearing the type through the property lets the next
		/// BeginDmlForObject skip its flush.
		/// </summary>
		public virtual void EndDmlForObject()
		{
			TerminateStoredStatement();

			if (DirectWrite)
			{
				if (currentBulkSize > 0)
				{
					if (CurrentDmlType == DmlType.Replace)
						OutDmlStatement(() => DmlGenerator.GenerateReplace(Writer, null, dmlColumns));
					if (IsBulkSupportDmlType)
						AfterDmlWrite(true);
					ResetBulkSize();
				}
			}
			else if (bulkBuffer != null && bulkBuffer.Length > 0)
			{
				if (CurrentDmlType == DmlType.Replace)
					bulkBuffer.AppendLine(dmlParams.UseFormatter
						? DmlGenerator.Formatter.FormatText(DmlGenerator.GenerateReplace(null, dmlColumns))
						: DmlGenerator.GenerateReplace(null, dmlColumns));
				OutDmlStatement(bulkBuffer.ToString());
				bulkBuffer.Length = 0;
				bulkBuffer = null;
			}

			dmlParams = null;
			dmlColumns = null;
			CurrentDmlType = DmlType.None;
		}

		public virtual void ProcessDmlStatement()
		{
			TerminateStoredStatement();
		}

		/// <summary>
		/// values[i] goes to column i, so values needs at least as many items as columns. With
		/// DeleteCriteriaLength 3, rows one and two are held and the third yields one delete
		/// covering all three; other types flush every row, and bulk batching happens inside that
		/// flush.
		/// </summary>
		public void ProcessDmlValues(IList<object> values)
		{
			if (values != null)
				for (int i = 0; i < dmlColumns.Count; i++)
					dmlColumns[i].Values.Add(values[i]);

			if (CurrentDmlType == DmlType.Delete)
			{
				if (dmlColumns[0].Values.Count >= DeleteCriteriaLength)
					TerminateStoredStatement();
			}
			else
				TerminateStoredStatement();

			recordsProcessed++;
			OnRecordProcessed();
		}

		/// <summary>
		/// The caller's columns, already holding values, stand in for the current ones during one
		/// flush, then are restored; it still counts as one record.
		/// </summary>
		public void ProcessDmlValues(IList<DmlColumnInfo> dmlValues)
		{
			IList<DmlColumnInfo> oldDmlColumns = dmlColumns;
			dmlColumns = dmlValues;
			ProcessDmlValues((IList<object>)null);
			dmlColumns = oldDmlColumns;
		}

		public virtual void ProcessDdlStatement(string statement)
		{
			ProcessCustomStatement(statement);
		}

		public virtual void ProcessCustomStatement(string statement, int providerSpecificOptions = 0)
		{
			DirectlyWriteDmlStatement(statement);
		}

		public void BuildNewLine()
		{
			Writer.WriteLine();
		}

		/// <summary>
		/// For "x" this gives a newline, "--", "-- x" and a closing "--", each line ended by the
		/// platform newline except the last.
		/// </summary>
		private string FormatComment(string comment)
		{
			var sb = new StringBuilder(comment.Length + 15);
			sb.AppendLine();
			sb.AppendLine("--");
			sb.Append("--");
			sb.Append(" ");
			sb.AppendLine(comment);
			sb.Append("--");
			return sb.ToString();
		}

		public virtual void ProcessComment(string comment, bool format = false)
		{
			if (OptionExcludeComments)
				return;

			if (format)
				Writer.Write(FormatComment(comment));
			else
				Writer.Write(comment);
		}

		/// <summary>
		/// With format, the comment is placed into OutputCommandFormat, e.g. PRINT(N'x'), and sent
		/// as a custom statement so it gets a separator; otherwise it is written raw.
		/// </summary>
		public virtual void ProcessPrintComment(string comment, bool format = false)
		{
			if (!OptionIncludePrintComments)
				return;

			if (format)
				ProcessCustomStatement(string.Format(CultureInfo.InvariantCulture, OutputCommandFormat, comment));
			else
				Writer.Write(comment);
		}

		/// <summary>
		/// Empty hooks; BeforeDmlWrite, OnEndDml and OnEndScript call them according to the
		/// transaction flags.
		/// </summary>
		public virtual void StartTransaction()
		{
		}

		public virtual void Commit()
		{
		}

		public virtual void Rollback()
		{
		}

		protected virtual void OnRecordProcessed()
		{
			RecordProcessed?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Acts only when the first column holds values, so dmlColumns must have at least one
		/// column. Values are cleared after output so each statement uses only the rows since the
		/// last flush.
		/// </summary>
		private void TerminateStoredStatement()
		{
			if (dmlColumns != null && dmlColumns[0].Values != null && dmlColumns[0].Values.Count > 0)
			{
				if (DirectWrite)
					OutDmlStatement(() => DirectlyWriteDmlStatement());
				else
					CreateStoredStatement();

				foreach (DmlColumnInfo column in dmlColumns)
					column.Values.Clear();
			}
		}

		/// <summary>
		/// The length check runs before the new row is added, so a batch can pass BULK_LIMIT by one
		/// row. Each batch goes out without a separator from this class (AfterDmlWrite(false)).
		/// </summary>
		private void CreateStoredStatement()
		{
			switch (CurrentDmlType)
			{
				case DmlType.Update:
					OutDmlStatement(DmlGenerator.GenerateUpdate(dmlParams, dmlColumns));
					return;
				case DmlType.Delete:
					OutDmlStatement(DmlGenerator.GenerateDelete(dmlParams, dmlColumns));
					return;
			}

			if (IsBulkSupportDmlType)
				if (OptionBulkInsert)
				{
					if (firstBulkHeader)
					{
						firstBulkHeader = false;
						bulkBuffer.AppendLine().AppendLine(bulkHeader);
						DmlGenerator.GenerateValuesList(bulkBuffer, dmlParams, dmlColumns);
					}
					else if (ShouldTerminateBulk(bulkBuffer.Length))
					{
						if (CurrentDmlType == DmlType.Replace)
							bulkBuffer.Append(dmlParams.UseFormatter
								? DmlGenerator.Formatter.FormatText(DmlGenerator.GenerateReplace(null, dmlColumns))
								: DmlGenerator.GenerateReplace(null, dmlColumns));

						OutDmlStatement(bulkBuffer.ToString());
						// Rewinds the buffer to just after the header line and its newline, keeping
						// the header text and dropping the sent rows. This relies on the header having
						// been appended right after one blank line, at the start of the buffer.
						bulkBuffer.Length = bulkHeader.Length + 2 * Environment.NewLine.Length;
						DmlGenerator.GenerateValuesList(bulkBuffer, dmlParams, dmlColumns);
					}
					else
					{
						bulkBuffer.Append(',').AppendLine();
						DmlGenerator.GenerateValuesList(bulkBuffer, dmlParams, dmlColumns);
					}
				}
				else if (CurrentDmlType == DmlType.Replace)
					OutDmlStatement(DmlGenerator.GenerateReplace(dmlParams, dmlColumns));
				else
					OutDmlStatement(DmlGenerator.GenerateInsert(dmlParams, dmlColumns));
			else if (CurrentDmlType == DmlType.Replace)
				OutDmlStatement(DmlGenerator.GenerateReplace(dmlParams, dmlColumns));
		}

		/// <summary>
		/// Mirrors CreateStoredStatement but writes to Writer; the bulk limit uses currentBulkSize
		/// counted by the wrapper instead of a buffer length.
		/// </summary>
		private void DirectlyWriteDmlStatement()
		{
			switch (CurrentDmlType)
			{
				case DmlType.Update:
					DmlGenerator.GenerateUpdate(Writer, dmlParams, dmlColumns);
					return;
				case DmlType.Delete:
					DmlGenerator.GenerateDelete(Writer, dmlParams, dmlColumns);
					return;
			}

			if (IsBulkSupportDmlType)
				if (OptionBulkInsert)
				{
					if (firstBulkHeader)
					{
						firstBulkHeader = false;
						Writer.WriteLine();
						Writer.WriteLine(bulkHeader);
						DmlGenerator.GenerateValuesList(Writer, dmlParams, dmlColumns);
					}
					else if (ShouldTerminateBulk(currentBulkSize))
					{
						if (CurrentDmlType == DmlType.Replace)
						{
							if (dmlParams.UseFormatter)
								throw new NotImplementedException();

							DmlGenerator.GenerateReplace(Writer, null, dmlColumns);
						}

						// Closes the batch with its separator, then runs the pre-write step again,
						// which may start a transaction, before the next header.
						AfterDmlWrite(true);
						BeforeDmlWrite();

						// Reset before the header is written, so the header counts toward the new
						// batch's size.
						ResetBulkSize();
						Writer.WriteLine();
						Writer.WriteLine(bulkHeader);
						DmlGenerator.GenerateValuesList(Writer, dmlParams, dmlColumns);
					}
					else
					{
						Writer.Write(",");
						Writer.WriteLine();
						DmlGenerator.GenerateValuesList(Writer, dmlParams, dmlColumns);
					}
				}
				else
				{
					Writer.WriteLine();
					if (CurrentDmlType == DmlType.Replace)
						DmlGenerator.GenerateReplace(Writer, dmlParams, dmlColumns);
					else
						DmlGenerator.GenerateInsert(Writer, dmlParams, dmlColumns);
				}
			else if (CurrentDmlType == DmlType.Replace)
			{
				Writer.WriteLine();
				OutDmlStatement(DmlGenerator.GenerateReplace(dmlParams, dmlColumns));
			}
		}

		protected virtual void SetDmlType(DmlType dmlType)
		{
			_dmlType = dmlType;
		}

		protected virtual void SetSessionOptions(IServerInformation serverInformation)
		{
		}

		protected virtual void RetrieveObjectInfo(IDbTable table)
		{
		}

		protected virtual void RetrieveObjectInfo(DataTable schemaTable)
		{
		}

		/// <summary>
		/// With the default limit, 299,999 characters keeps the batch open and 300,000 ends it.
		/// </summary>
		protected virtual bool ShouldTerminateBulk(int currentLength)
		{
			return currentLength >= BULK_LIMIT;
		}

		/// <summary>
		/// The stored value is cast directly, so it must be of type T; null options or an
		/// unsupported name give the default.
		/// </summary>
		protected T GetOptionValue<T>(string option, T defValue)
		{
			if (Options != null && Options.IsOptionSupported(option))
				return (T)Options.GetValue(option);
			return defValue;
		}

		/// <summary>
		/// Starts a transaction at most once while none is open and transactions aren't handled
		/// from outside.
		/// </summary>
		protected virtual void BeforeDmlWrite()
		{
			if (OptionExecuteAsSingleTransaction && !ExternalTransactionHandling && !inTransaction)
				StartTransaction();
		}

		protected virtual void AfterDmlWrite(bool writeSeparator)
		{
			if (writeSeparator)
				Writer.Write(SeparatorString);
		}

		/// <summary>
		/// Writer is cast to WriterWrapper, so this overload works only in DirectWrite mode. Setup
		/// clears Written and arms beforeDmlWrite for the first write. A separator follows when
		/// something was written and nothing is counted (e.g. insert with bulk off, where the
		/// counter stays 0) or the type isn't a bulk type; open bulk rows get theirs when the batch
		/// closes.
		/// </summary>
		protected virtual void OutDmlStatement(Action write)
		{
			var wrapper = (WriterWrapper)Writer;
			wrapper.Setup(beforeDmlWrite);

			if (!IsBulkSupportDmlType)
				writer.WriteLine();

			write();

			if (wrapper.Written)
			{
				if (currentBulkSize == 0 ||
					(!IsBulkSupportDmlType && CurrentDmlType != DmlType.None))
					AfterDmlWrite(true);
			}
		}

		/// <summary>
		/// Empty statements are dropped before the pre-write step runs. The separator comes from
		/// DirectlyWriteDmlStatement, so AfterDmlWrite gets false to avoid a second one.
		/// </summary>
		protected virtual void OutDmlStatement(string statement)
		{
			if (string.IsNullOrEmpty(statement))
				return;

			BeforeDmlWrite();
			DirectlyWriteDmlStatement(statement);
			AfterDmlWrite(false);
		}

		/// <summary>
		/// StatementReady handlers may replace the text or set Ignore, which drops the statement
		/// and its separator.
		/// </summary>
		private void DirectlyWriteDmlStatement(string statement)
		{
			if (string.IsNullOrEmpty(statement))
				return;

			if (StatementReady != null)
				statement = RaiseStatementReady(statement);
			if (statement == null)
				return;

			Writer.WriteLine();
			Writer.Write(statement);
			Writer.Write(SeparatorString);
		}

		protected virtual string RaiseStatementReady(string statement)
		{
			var args = new StatementReadyEventArgs(statement);
			StatementReady(this, args);

			if (args.Ignore)
				return null;

			return args.StatementText;
		}

		/// <summary>
		/// Throws while a script is open, so session settings stay fixed for the whole script.
		/// </summary>
		private T SetState<T>(ref T field, T value)
		{
			if (_beginScript)
				throw new InvalidOperationException();
			field = value;
			return value;
		}

		/// <summary>
		/// Feeds the direct-mode bulk size only while bulk insert is on.
		/// </summary>
		protected virtual void wrapper_StringWritten(int length)
		{
			if (OptionBulkInsert)
				currentBulkSize += length;
		}

		private void ResetBulkSize()
		{
			currentBulkSize = 0;
		}

		/// <summary>
		/// Keeps TextWriter's default write methods, so text written here is discarded.
		/// </summary>
		private class NullTextWriter : TextWriter
		{
			public override Encoding Encoding
			{
				get { return null; }
			}
		}

		/// <summary>
		/// Forwards writes to an inner writer, reports each write's character count and runs the
		/// routine given to Setup once before the first write after Setup; Written reports whether
		/// any write happened since then.
		/// </summary>
		public class WriterWrapper : TextWriter
		{
			private TextWriter internalWriter;
			private bool written;
			private Action beforeWriteRoutine;

			public WriterWrapper(TextWriter internalWriter)
			{
				this.internalWriter = internalWriter;
			}

			/// <summary>
			/// Drops the reference without disposing the inner writer, which stays with whoever
			/// supplied it.
			/// </summary>
			protected override void Dispose(bool disposing)
			{
				if (disposing)
					internalWriter = null;
				base.Dispose(disposing);
			}

			public override Encoding Encoding
			{
				get { return null; }
			}

			public bool Written
			{
				get { return written; }
			}

			public event StringWrittenDelegate StringWritten;

			/// <summary>
			/// Forwarded only when the inner writer is a CharListWriter; otherwise nothing happens.
			/// </summary>
			public void PrePlace(int charCount)
			{
				var charListWriter = internalWriter as CharListWriter;
				if (charListWriter != null)
					charListWriter.PrePlace(charCount);
			}

			public void Setup()
			{
				Setup(null);
			}

			public void Setup(Action beforeWriteRoutine)
			{
				written = false;
				this.beforeWriteRoutine = beforeWriteRoutine;
			}

			/// <summary>
			/// value must not be null, since its Length is read.
			/// </summary>
			public override void Write(string value)
			{
				if (!written)
				{
					written = true;
					beforeWriteRoutine?.Invoke();
				}

				int length = value.Length;
				internalWriter.Write(value);
				OnStringWritten(length);
			}

			public override void WriteLine(string value)
			{
				if (!written)
				{
					written = true;
					beforeWriteRoutine?.Invoke();
				}

				// The count includes the inner writer's newline: "abc" with a two-character
				// newline reports 5.
				int length = value.Length + internalWriter.NewLine.Length;
				internalWriter.WriteLine(value);
				OnStringWritten(length);
			}

			public override void Write(char value)
			{
				if (!written)
				{
					written = true;
					beforeWriteRoutine?.Invoke();
				}

				internalWriter.Write(value);
				OnStringWritten(1);
			}

			public override void Flush()
			{
				internalWriter.Flush();
			}

			private void OnStringWritten(int length)
			{
				StringWritten?.Invoke(length);
			}
		}

		/// <summary>
		/// Receives the number of characters just written.
		/// </summary>
		public delegate void StringWrittenDelegate(int length);
	}
}
