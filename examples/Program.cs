/*
 * Runs one of four console demonstrations of the back end, chosen by the first argument: writing
 * and rereading a compound file, importing rows with both import strategies, building and
 * summarizing a table rename, and printing the DML metadata and INSERT for a table. The database
 * demonstrations share Shop, which fills the SQL provider's container and creates a new Shop
 * database in a new temporary folder, and Table, which looks up a table object in it. Import and
 * Rename run their work on asynchronous operations and block on WaitUntilDone before reading any
 * result, so the printed output keeps its order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Devart.DbForge;
using Devart.DbForge.CompoundFile;
using Devart.DbForge.DataImport;
using Devart.DbForge.DataImport.Strategies;
using Devart.DbForge.DbObjectControllers;
using Devart.DbForge.DbObjectControllers.Refactoring;
using Devart.DbForge.SqlServer.DbObjects;
using Devart.Shell;
using RefactorEntryOperations;

namespace Examples
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // With no arguments the empty string matches no case, so the usage text is printed and
            // the exit code is 1.
            switch (args.Length > 0 ? args[0] : string.Empty)
            {
                case "compound":
                    // args[1] is read without a length check, so a file name must follow
                    // "compound".
                    return Compound(args[1]);
                case "import":
                    return Import();
                case "rename":
                    return Rename();
                case "dml":
                    return Dml();
                default:
                    Console.WriteLine("usage: Examples.exe compound <file> | import | rename | dml");
                    return 1;
            }
        }

        /// <summary>
        /// Writes a compound file with a few streams, opens it again and prints each stream's name
        /// and size. The writer keeps every stream at eight sectors (4096 bytes) or more, so a
        /// stream of a few bytes reads back as 4096 bytes, zero-padded.
        /// </summary>
        private static int Compound(string path)
        {
            CompoundDocument document = new CompoundDocument();
            // CreateDocfile must come before any CreateStream call; FileMode.Create truncates an
            // existing file at path.
            document.CreateDocfile(new FileStream(path, FileMode.Create));
            document.CreateStream("Title").Write(Encoding.UTF8.GetBytes("Back end"));
            OleStream rows = document.CreateStream("Rows");
            // Each row is 8 bytes ("row 000\n" through "row 699\n"), so 700 Write calls give 5600
            // bytes, more than the 4096-byte floor.
            for (int i = 0; i < 700; i++)
            {
                rows.Write(Encoding.UTF8.GetBytes(string.Format("row {0:D3}\n", i)));
            }
            document.CreateStream("Image").Write(new byte[10000]);
            // The reopen below reads the file on disk, so it relies on WriteDocFile having run
            // first.
            document.WriteDocFile();

            using (CompoundDocument reopened = new CompoundDocument())
            {
                reopened.OpenDocfile(File.OpenRead(path));
                // GetDirectories yields the stream names, and GetDirectoryData returns a stream's
                // whole content, so Length is its stored size.
                foreach (string name in reopened.GetDirectories())
                {
                    Console.WriteLine("{0}\t{1} bytes", name, reopened.GetDirectoryData(name).Length);
                }
            }
            return 0;
        }

        /// <summary>
        /// Id is the key, Name and Score are nullable; Import, Rename and Dml all build this table.
        /// </summary>
        private const string CustomersTable = "CREATE TABLE Customers (Id int NOT NULL PRIMARY KEY, Name nvarchar(50) NULL, Score decimal(5, 2) NULL)";

        /// <summary>
        /// Each access asks ServiceManager for the SQL provider's container, so Shop's
        /// registrations and later Resolve calls all use one shared container.
        /// </summary>
        private static IIocContainer Container
        {
            get { return ServiceManager.GetContainer(Constants.SqlProviderId); }
        }

        /// <summary>
        /// A SQL Server stand-in on a new temporary folder, the database Shop on it with the given
        /// statements run, and the provider container filled as the host fills it: the stand-in's
        /// services, then each [IocRegistration] class of the back end. Returns Shop's connection.
        /// </summary>
        private static IDataConnectionSupport Shop(params string[] statements)
        {
            // A new GUID-named folder on every call, so each demonstration starts from an empty
            // server folder.
            string folder = Path.Combine(Path.GetTempPath(), "examples-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // Registration runs on every call to Shop; each demonstration calls Shop once.
            SqlServerProvider.Register(Container);
            IocContainerBuilder builder = new IocContainerBuilder((IocContainer)Container);
            // Only types marked directly with IocRegistrationAttribute (inherit false) in
            // DmlGenerator's assembly are registered; each needs a public parameterless
            // constructor for Activator.CreateInstance.
            foreach (Type type in typeof(DmlGenerator).Assembly.GetTypes().Where(t => t.IsDefined(typeof(IocRegistrationAttribute), false)))
            {
                ((IIocModuleRegistration)Activator.CreateInstance(type)).Register(builder);
            }
            // This first connection names only the folder, because Shop does not exist yet; the
            // IDbConnection is disposed when the block ends.
            using (IDbConnection connection = Container.Resolve<IDataConnectionSupport>((object)("Data Source=" + folder)).LockIDbConnection(null))
            {
                // CREATE DATABASE and USE always run first, so the caller's statements run inside
                // Shop; each runs as its own command in order, and one that fails throws out of
                // Shop.
                foreach (string sql in new[] { "CREATE DATABASE Shop", "USE Shop" }.Concat(statements))
                {
                    IDbCommand command = connection.CreateCommand();
                    command.CommandText = sql;
                    command.ExecuteNonQuery();
                }
            }
            // The returned connection adds Initial Catalog=Shop, so it is bound to the new
            // database.
            return Container.Resolve<IDataConnectionSupport>((object)("Data Source=" + folder + ";Initial Catalog=Shop"));
        }

        private static IDbTable Table(IDataConnectionSupport database, string name)
        {
            // The cast throws InvalidCastException if the object found is not an IDbTable.
            return (IDbTable)database.CreateObjectByType(name, true, false, false, null, "Table");
        }

        /// <summary>
        /// Imports three rows into Customers with each data-import strategy, as the import wizard
        /// drives them: the file strategy writes an INSERT script, the direct strategy hands out
        /// each statement through StatementReady.
        /// </summary>
        private static int Import()
        {
            IDbTable table = Table(Shop(CustomersTable), "Customers");
            // The columns follow the table's column order, because ImportHelper turns the values
            // into literals by position.
            DataTable rows = new DataTable();
            rows.Columns.Add("Id", typeof(int));
            rows.Columns.Add("Name", typeof(string));
            rows.Columns.Add("Score", typeof(decimal));
            rows.Rows.Add(1, "Ann", 2.5m);
            // Row 2 covers quoting and null: the null becomes DBNull in the DataRow, and
            // ImportHelper turns "O'Neil" into N'O''Neil' and the Score into NULL.
            rows.Rows.Add(2, "O'Neil", null);
            rows.Rows.Add(3, "Bob", 7m);

            // A unique .sql path in the temp folder; the script is read back from this exact name
            // after the import.
            string file = Path.Combine(Path.GetTempPath(), "examples-import-" + Guid.NewGuid().ToString("N") + ".sql");
            // The using block ends the file strategy, after RunImport's EndScript, before
            // File.ReadAllText reads the script.
            using (DataImportFileStrategy fileStrategy = new DataImportFileStrategy(Container))
            {
                RunImport(fileStrategy, table, rows, SynchronizeType.File, file);
            }
            Console.WriteLine("== DataImportFileStrategy wrote {0}:", file);
            Console.WriteLine(File.ReadAllText(file));

            Console.WriteLine("== DataImportDirectStrategy handed out:");
            DataImportDirectStrategy direct = new DataImportDirectStrategy(Container);
            // Both handlers must be attached before RunImport, because statements and counts are
            // raised while ProcessDmlValues runs.
            direct.StatementReady += (sender, e) => Console.WriteLine(e.StatementText);
            direct.RecordProcessed += (sender, e) => Console.WriteLine("-- records processed: {0}", e.Value);
            RunImport(direct, table, rows, SynchronizeType.Direct, null);
            return 0;
        }

        /// <summary>
        /// Drives a strategy in the wizard's order: Initialize, BeginScript, BeginDmlForObject,
        /// ProcessDmlValues on an Operation thread, then EndDmlForObject, Commit and EndScript. The
        /// closing calls start only after the operation is done.
        /// </summary>
        private static void RunImport(IDataImportSynchronizationStrategy strategy, IDbTable table, DataTable rows, SynchronizeType synchronizeType, string file)
        {
            SimpleOptionGroup options = new SimpleOptionGroup();
            // These four options are passed to Initialize; file is null for the direct strategy.
            options.AddOption("SynchronizeType", synchronizeType);
            options.AddOption("SynchronizationFileName", file);
            options.AddOption("AddTimestampToSynchronizationFileName", false);
            options.AddOption("ExecuteAsSingleTransaction", false);
            DmlGeneratorHelper helper = new DmlGeneratorHelper(Container);
            // ColumnsCount is taken from the DataTable, three here.
            strategy.Initialize(options, new ImportHelper(rows.Columns.Count), null, true);
            strategy.BeginScript(table);
            // Both column lists passed to CreateDmlColumns are the table's own columns.
            strategy.BeginDmlForObject(DmlType.Insert, helper.CreateDmlParameters(table),
                helper.CreateDmlColumns(true, table.Columns, table.Columns, null, false, false, true, options));
            Operation operation = new Operation(self =>
            {
                // action starts at Throw and row at 0; both are passed by ref, so ProcessDmlValues
                // may change them.
                ErrorAction action = ErrorAction.Throw;
                int row = 0;
                strategy.ProcessDmlValues(rows.CreateDataReader(), FileFormats.Csv, self, ref action, ref row);
            });
            // Start(false) followed by WaitUntilDone blocks this thread until DoWork returns, so
            // EndDmlForObject does not run while rows are still being processed.
            operation.Start(false);
            operation.WaitUntilDone();
            strategy.EndDmlForObject();
            strategy.Commit();
            strategy.EndScript();
        }

        /// <summary>Reads a row's values as T-SQL literals, as the import wizard converts them for the target.</summary>
        private sealed class ImportHelper : IDataImportHelper
        {
            public ImportHelper(int columnsCount)
            {
                ColumnsCount = columnsCount;
            }

            public int ColumnsCount { get; private set; }

            public IList<object> ReadValues(IDataReader reader, object[] buffer, ref ErrorAction action)
            {
                // GetValues fills the caller's buffer, and every buffer slot becomes one literal,
                // so the buffer's length sets how many values are returned.
                reader.GetValues(buffer);
                // Row 1 reads as 1, N'Ann', 2.5 and row 2 as 2, N'O''Neil', NULL: single quotes
                // are doubled inside an N'' literal, DBNull becomes the word NULL, and numbers are
                // formatted in invariant culture, so 2.5 keeps its point and 7m gives 7.
                return buffer.Select(value => (object)(value is DBNull ? "NULL"
                    : value is string ? "N'" + ((string)value).Replace("'", "''") + "'"
                    : Convert.ToString(value, CultureInfo.InvariantCulture))).ToList();
            }

            public void ProcessError(Exception exception, ref ErrorAction action, bool canContinue, string message, int row)
            {
                Console.WriteLine("row {0}: {1}", row, exception.Message);
                // Every error is printed with its row and answered with Cancel.
                action = ErrorAction.Cancel;
            }
        }

        /// <summary>Runs a piece of work on its own thread, as the IDE runs its operations.</summary>
        private sealed class Operation : Devart.Shell.Common.AsyncOperation.AsyncOperation
        {
            /// <summary>
            /// The work receives the operation itself, so it can pass it on to ProcessDmlValues.
            /// </summary>
            private readonly Action<IAsyncOperation> work;

            public Operation(Action<IAsyncOperation> work)
                : base(null, true)
            {
                this.work = work;
                // An exception reported through Failed is printed with its full text.
                Failed += (sender, e) => Console.WriteLine("failed: {0}", e.Exception);
            }

            protected override void DoWork()
            {
                // DoWork runs on the operation's own thread, not the caller's.
                work(this);
            }
        }

        /// <summary>
        /// Renames the table Customers to Clients: a RefactorEntryOperation runs a builder of the
        /// rename's entries (the table itself, and each view whose text names it), then another one
        /// turns the entries into text; each result is printed when its operation is done.
        /// </summary>
        private static int Rename()
        {
            // Both views mention Customers in their text, so the rename finds two dependencies.
            IDataConnectionSupport shop = Shop(CustomersTable, "CREATE VIEW GoodCustomers AS SELECT Name FROM Customers WHERE Score > 5",
                "CREATE VIEW Names AS SELECT Name FROM Customers");
            RefactorEntryOperation build = new RefactorEntryOperation(Table(shop, "Customers"), null, "Clients");
            // The builder runs on the operation's thread after Start, so results are read only
            // after WaitUntilDone.
            build.SetEntriesBuilder(RenameEntries);
            build.Start(false);
            build.WaitUntilDone();
            foreach (IDbObjectRefactorEntry entry in build.GetResultEntries())
            {
                Console.WriteLine("{0} -> {1}", entry.MainItem.OriginalText, entry.MainItem.RenameWithText);
                foreach (IDbObjectRefactorItem item in entry.Dependencies)
                {
                    Console.WriteLine("  in {0}: {1}", item.DependentObject.Name, item.MatchTextLine);
                }
            }

            // This second operation takes the first one's entries instead of a table, and its
            // summarizer turns them into text.
            RefactorEntryOperation summarize = new RefactorEntryOperation(build.GetResultEntries());
            // For Names, "SELECT Name FROM Customers" becomes "SELECT Name FROM Clients"; \b
            // leaves a longer word such as CustomersArchive untouched, and Regex.Escape makes the
            // old name match literally.
            summarize.SetEntriesSummarizer(entries => string.Join(Environment.NewLine, entries.SelectMany(entry => entry.Dependencies)
                .Select(item => Regex.Replace(item.DependentObjectText, @"\b" + Regex.Escape(item.OriginalText) + @"\b", item.RenameWithText))));
            summarize.Start(false);
            summarize.WaitUntilDone();
            Console.WriteLine(summarize.GetResultText());
            return 0;
        }

        /// <summary>
        /// Builds one entry: the table's own rename plus one dependency item for each view whose
        /// DDL contains the table name.
        /// </summary>
        private static IList<IDbObjectRefactorEntry> RenameEntries(IDbObject table, IDbObject localTable, string newName)
        {
            ISchemaObjectNameConverter names = Container.Resolve<ISchemaObjectNameConverter>();
            Devart.DbForge.DbObjects.DbDatabase database = (Devart.DbForge.DbObjects.DbDatabase)table.OwnerObject;
            // Describe fills the database's object lists before Views is read.
            database.Describe(false, null);
            List<IDbObjectRefactorItem> dependencies = new List<IDbObjectRefactorItem>();
            foreach (IDbObject view in database.Views)
            {
                string text = view.GetDdlText(null);
                // A substring test that ignores case and has no word boundaries.
                if (text.IndexOf(table.Name, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    dependencies.Add(new DbObjectRefactorItem { OriginalText = table.Name, RenameWithText = newName, RenamingOriginalObject = table,
                        DependentObject = view, DependentObjectText = text, MatchTextLine = text.Split('\n').First(line => line.Contains(table.Name)) });
                }
            }
            // The main item takes the full name as its original text, and the new name is quoted
            // by the converter only if needed; its second list is empty.
            DbObjectRefactorItem main = new DbObjectRefactorItem { OriginalText = table.FullName, RenamingOriginalObject = table,
                RenameWithText = names.Validate(newName, ValidateOptions.QuoteIfNeeded) };
            return new List<IDbObjectRefactorEntry> { new DbObjectRefactorEntry(main, new List<IDbObjectRefactorItem>(), dependencies) };
        }

        /// <summary>
        /// Prints the DmlParameters and DmlColumnInfo that DmlGeneratorHelper makes from the
        /// columns of Customers, and the INSERT that the provider's DmlGenerator writes with them.
        /// </summary>
        private static int Dml()
        {
            IDbTable table = Table(Shop(CustomersTable), "Customers");
            DmlGeneratorHelper helper = new DmlGeneratorHelper(Container);
            DmlParameters parameters = helper.CreateDmlParameters(table);
            // One sample row gives one literal per column, in table order.
            IList<DmlColumnInfo> columns = helper.CreateDmlColumns(true, table.Columns, table.Columns,
                new List<object[]> { new object[] { 1, "N'Ann'", 2.5 } }, false, false, true, null);
            Console.WriteLine("DmlParameters: {0}, {1} columns, server {2}", parameters.ObjectFullName, parameters.ObjectColumnsCount,
                parameters.ServerInformation.ServerVersionNumber);
            foreach (DmlColumnInfo column in columns)
            {
                Console.WriteLine("DmlColumnInfo {0}: {1} {2} (length {3}, precision {4}, scale {5}), values {6}", column.ColumnIndex, column.ColumnName,
                    column.Type, column.ColumnLength, column.ColumnPrecision, column.ColumnScale, string.Join(", ", column.Values.Cast<object>()));
            }
            // The cast needs the resolved IDmlGenerator to be a DmlGenerator, because
            // GenerateInsert is called on that class.
            Console.WriteLine(((DmlGenerator)Container.Resolve<IDmlGenerator>()).GenerateInsert(parameters, columns));
            return 0;
        }
    }
}
