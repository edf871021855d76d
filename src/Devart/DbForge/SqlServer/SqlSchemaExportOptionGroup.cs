/*
 * Holds the SQL Server schema export settings, which are shown in an options grid and persisted,
 * and turns them into a schema comparison options object. The constructor fills a table that maps
 * each option name to an action writing the matching comparison option. SetComparisonOptions takes
 * a given options object, or resolves a new one when given null. It registers three extra options
 * whose values depend on optionGroupName, then runs every table action with this group's current
 * value. Most actions invert a Script* flag into an Ignore* option, and setting
 * ScriptCreateDatabase to true also turns ScriptUseDatabase on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Devart.DbForge;
using Devart.DbForge.Compare;
using Devart.DbForge.SchemaExport;
using Devart.Shell;
using Devart.Shell.Common.OptionGroup;

using CategoryAttribute = System.ComponentModel.CategoryAttribute;
using DescriptionAttribute = Devart.Shell.FullDescriptionAttribute;
using NameAttribute = Devart.Shell.NameAttribute;
using StringResourceAttribute = Devart.Shell.StringResourceAttribute;

namespace Devart.DbForge.SqlServer
{
	/// <summary>
	/// The Category attributes on the members below pick one of these two categories by its first
	/// argument, "Common" or "Tables".
	/// </summary>
	[CategoryInfo("Common", typeof(MsSqlSR), "SchemaComparison_CategoryCommon", -1, 0)]
	[CategoryInfo("Tables", typeof(MsSqlSR), "CategoryTablesViews", -1, 1)]
	internal abstract class SqlSchemaExportOptionGroup : OptionGroup
	{
		/// <summary>
		/// Derived types must supply their own copy of the whole option set.
		/// </summary>
		public abstract override object Clone();

		/// <summary>
		/// Set once in the constructor for the SQL provider; SetComparisonOptions uses it to
		/// resolve the comparison service only when the caller passes no options object.
		/// </summary>
		private IIocContainer container;
		/// <summary>
		/// Keys are option names of this group that GetValue can read; each action writes the
		/// equivalent value into the target group. Dictionary.Add throws on a repeated key, so each
		/// name can appear only once.
		/// </summary>
		private Dictionary<string, Action<object, IOptionGroup>> optionsMapping = new Dictionary<string, Action<object, IOptionGroup>>();
		private SimpleOptionGroup additionalOptionGroup = new SimpleOptionGroup();
		/// <summary>
		/// Only the exact value "SqlServerGenerateScriptAs" makes SetComparisonOptions pass the
		/// real ScriptCreateDatabase, DropKeys and DisableForeignKeys values; the empty default or
		/// any other name sends false for all three.
		/// </summary>
		protected string optionGroupName = string.Empty;

		private bool scriptCreateDatabase;

		[Persistent]
		[Category("Common")]
		[DefaultValue(false)]
		[StringResource(typeof(MsSqlSR), "SchemaExport_ScriptCreateDatabase")]
		[Description(typeof(MsSqlSR), "SchemaExport_ScriptCreateDatabaseDescription")]
		public bool ScriptCreateDatabase
		{
			get
			{
				return scriptCreateDatabase;
			}
			set
			{
				// The flag is stored first and then checked, so enabling it forces
				// ScriptUseDatabase on. Disabling it leaves ScriptUseDatabase untouched: after
				// setting true and then false, ScriptUseDatabase stays true.
				this.scriptCreateDatabase = value;
				if (this.scriptCreateDatabase)
				{
					this.ScriptUseDatabase = true;
				}
			}
		}

		[Category("Common")]
		[Persistent]
		[DefaultValue(true)]
		[StringResource(typeof(MsSqlSR), "SchemaExport_ScriptUseDatabase")]
		[Description(typeof(MsSqlSR), "SchemaExport_ScriptUseDatabaseDescription")]
		public bool ScriptUseDatabase;

		[Category("Common")]
		[Persistent]
		[DefaultValue(false)]
		[Name(typeof(MsSqlSR), "SchemaExport_CheckObjectExistence")]
		[Description(typeof(MsSqlSR), "SchemaSynchronizationOption_CheckObjectExistence")]
		public bool CheckObjectExistence = false;

		/// <summary>
		/// Unlike its neighbours it has no Persistent attribute and no entry in optionsMapping, so
		/// SetComparisonOptions does not pass it on.
		/// </summary>
		[Category("Common")]
		[DefaultValue(false)]
		[StringResource(typeof(MsSqlSR), "SchemaExport_IncludeSystemConstraintNames")]
		[Description(typeof(MsSqlSR), "SchemaExport_IncludeSystemConstraintNamesDescription")]
		public bool IncludeSystemConstraintNames = false;

		bool useSchemaNamePrefix;
		/// <summary>
		/// Hidden from the grid; the GetValue override answers false for this name whatever the
		/// field holds, so name-based readers never see true.
		/// </summary>
		[Browsable(false)]
		[DefaultValue(false)]
		public bool UseSchemaNamePrefix
		{
			get
			{
				return this.useSchemaNamePrefix;
			}
			set
			{
				this.useSchemaNamePrefix = value;
			}
		}

		/// <summary>
		/// Passed through to the comparison options under the same name, without inversion.
		/// </summary>
		[Category("Common")]
		[Persistent]
		[DefaultValue(true)]
		[StringResource(typeof(MsSqlSR), "SchemaExport_UseSubSchemaNamePrefix")]
		[Description(typeof(MsSqlSR), "SchemaExport_UseSubSchemaNamePrefixDescription")]
		public bool UseSubSchemaNamePrefix;

		/// <summary>
		/// Inverted into IgnoreCollations: true here sends IgnoreCollations = false.
		/// </summary>
		[Category("Common")]
		[Persistent]
		[DefaultValue(false)]
		[StringResource(typeof(MsSqlSR), "SchemaExport_ScriptCollations")]
		[Description(typeof(MsSqlSR), "SchemaExport_ScriptCollationsDescription")]
		public bool ScriptCollations = false;

		bool generateComments;
		/// <summary>
		/// A single flag drives two comparison options: ExcludeComments gets the inverse and
		/// IncludePrintComments gets the value as is.
		/// </summary>
		[Persistent]
		[Category("Common")]
		[DefaultValue(true)]
		[StringResource(typeof(SR), "DdlOption_GenerateComments")]
		[Description(typeof(SR), "DdlOptionDescription_GenerateComments")]
		public bool GenerateComments
		{
			get { return generateComments; }
			set { generateComments = value; }
		}

		[Category("Common")]
		[Persistent]
		[DefaultValue(false)]
		[StringResource(typeof(MsSqlSR), "SchemaExport_ScriptAuthorization")]
		[Description(typeof(MsSqlSR), "SchemaExport_ScriptAuthorizationDescription")]
		public bool ScriptAuthorization = false;

		[Category("Common")]
		[Persistent]
		[DefaultValue(true)]
		[StringResource(typeof(MsSqlSR), "SchemaExport_ScriptExtendedProperties")]
		[Description(typeof(MsSqlSR), "SchemaExport_ScriptExtendedPropertiesDescription")]
		public bool ScriptExtendedProperties;

		[Category("Common")]
		[Persistent]
		[DefaultValue(false)]
		[StringResource(typeof(MsSqlSR), "SchemaExport_ScriptStatistics")]
		[Description(typeof(MsSqlSR), "SchemaExport_ScriptStatisticsDescription")]
		public bool ScriptStatistics = false;

		[Category("Common")]
		[Persistent]
		[DefaultValue(false)]
		[StringResource(typeof(MsSqlSR), "SchemaExport_ScriptLogins")]
		[Description(typeof(MsSqlSR), "SchemaExport_ScriptLoginsDescription")]
		public bool ScriptLogins = false;

		[Persistent]
		[Category("Common")]
		[DefaultValue(false)]
		[StringResource(typeof(MsSqlSR), "SchemaExport_ScriptPermissions")]
		[Description(typeof(MsSqlSR), "SchemaExport_ScriptPermissionsDescription")]
		public bool ScriptPermissions = false;


		[Category("Common")]
		[Persistent]
		[DefaultValue(true)]
		[StringResource(typeof(MsSqlSR), "SchemaExport_ScriptDefaultConstraints")]
		[Description(typeof(MsSqlSR), "SchemaExport_ScriptDefaultConstraintsDescription")]
		public bool ScriptDefaultConstraints;

		[Persistent]
		[DefaultValue(true)]
		[StringResource(typeof(MsSqlSR), "SchemaExport_ScriptCheckConstraints")]
		[Category("Tables")]
		[Description(typeof(MsSqlSR), "SchemaExport_ScriptCheckConstraintsDescription")]
		public bool ScriptCheckConstraints;

		[StringResource(typeof(MsSqlSR), "SchemaExport_ScriptChangeTracking")]
		[Category("Tables")]
		[Persistent]
		[DefaultValue(false)]
		[Description(typeof(MsSqlSR), "SchemaExport_ScriptChangeTrackingDescription")]
		public bool ScriptChangeTracking = false;

		[StringResource(typeof(MsSqlSR), "SchemaExport_ScriptDataCompression")]
		[Category("Tables")]
		[DefaultValue(false)]
		[Persistent]
		[Description(typeof(MsSqlSR), "SchemaExport_ScriptDataCompressionDescription")]
		public bool ScriptDataCompression = false;

		/// <summary>
		/// One flag feeds both IgnoreTableDMLTriggers and IgnoreInsteadOfTriggers, so table DML and
		/// INSTEAD OF triggers are always included or left out together.
		/// </summary>
		[Persistent]
		[Category("Tables")]
		[DefaultValue(false)]
		[StringResource(typeof(MsSqlSR), "SchemaExport_ScriptDMLTriggers")]
		[Description(typeof(MsSqlSR), "SchemaExport_ScriptDMLTriggersDescription")]
		public bool ScriptDMLTriggers = false;

		[DefaultValue(true)]
		[Category("Tables")]
		[Persistent]
		[Description(typeof(MsSqlSR), "SchemaExport_ScriptForeignKeysDescription")]
		[StringResource(typeof(MsSqlSR), "SchemaExport_ScriptForeignKeys")]
		public bool ScriptForeignKeys;

		[StringResource(typeof(MsSqlSR), "SchemaExport_ScriptFullTextSearch")]
		[Description(typeof(MsSqlSR), "SchemaExport_ScriptFullTextSearchDescription")]
		[Category("Tables")]
		[DefaultValue(false)]
		[Persistent]
		public bool ScriptFullTextSearch = false;

		[Persistent]
		[DefaultValue(true)]
		[StringResource(typeof(MsSqlSR), "SchemaExport_ScriptIndexes")]
		[Category("Tables")]
		[Description(typeof(MsSqlSR), "SchemaExport_ScriptIndexesDescription")]
		public bool ScriptIndexes;

		[Persistent]
		[DefaultValue(true)]
		[StringResource(typeof(MsSqlSR), "SchemaExport_ScriptPrimaryKeys")]
		[Category("Tables")]
		[Description(typeof(MsSqlSR), "SchemaExport_ScriptPrimaryKeysDescription")]
		public bool ScriptPrimaryKeys;

		[Persistent]
		[DefaultValue(true)]
		[StringResource(typeof(MsSqlSR), "SchemaExport_ScriptUniqueKeys")]
		[Category("Tables")]
		[Description(typeof(MsSqlSR), "SchemaExport_ScriptUniqueKeysDescription")]
		public bool ScriptUniqueKeys;

		[Persistent]
		[DefaultValue(false)]
		[StringResource(typeof(MsSqlSR), "SchemaComparison_DecryptEncryptedObjects")]
		[Category("Tables")]
		[Description(typeof(MsSqlSR), "SchemaComparison_DecryptEncryptedObjectsDescription")]
		public bool DecryptEncryptedObjects = false;

		[Persistent]
		[DefaultValue(false)]
		[StringResource(typeof(MsSqlSR), "SchemaExport_EnforceColumnList")]
		[Category("Tables")]
		[Description(typeof(MsSqlSR), "SchemaExport_EnforceColumnListDescription")]
		public bool EnforceColumnList = false;

		bool selectWithNoFromClauseComment = true;
		[Persistent]
		[DefaultValue(true)]
		public bool SelectWithNoFromClauseComment
		{
			get { return selectWithNoFromClauseComment; }
			set { selectWithNoFromClauseComment = value; }
		}

		bool disableForeignKeys;
		/// <summary>
		/// Not in optionsMapping; it reaches the comparison options only through the extra group,
		/// and only when optionGroupName is "SqlServerGenerateScriptAs".
		/// </summary>
		[Name(typeof(CompareSR), "DataSynchronizationOptions_DisableForeignKeys")]
		[Description(typeof(CompareSR), "DataSynchronizationOptionDesc_DisableForeignKeys")]
		[Category("Tables")]
		[Persistent]
		[DefaultValue(false)]
		public bool DisableForeignKeys
		{
			get
			{
				return this.disableForeignKeys;
			}
			set
			{
				this.disableForeignKeys = value;
			}
		}

		bool dropKeys;
		/// <summary>
		/// Like DisableForeignKeys, sent only through the extra group, and forced to false for
		/// every other option group name.
		/// </summary>
		[Name(typeof(CompareSR), "DataSynchronizationOptions_DropKeys")]
		[Description(typeof(CompareSR), "DataSynchronizationOptionDesc_DropKeys")]
		[Category("Tables")]
		[Persistent]
		[DefaultValue(false)]
		public bool DropKeys
		{
			get
			{
				return this.dropKeys;
			}
			set
			{
				this.dropKeys = value;
			}
		}

		bool generateScriptHeader;
		[DefaultValue(true)]
		[Category("Common")]
		[Persistent]
		public bool GenerateScriptHeader
		{
			get { return generateScriptHeader; }
			set { generateScriptHeader = value; }
		}

		[DefaultValue("ScriptGeneration.log")]
		[Persistent]
		public string LogFileName = "ScriptGeneration.log";

		[DefaultValue(false)]
		[Persistent]
		public bool WriteLog = false;

		bool useCreateOrAlter;
		/// <summary>
		/// Hidden from the grid yet persisted, and copied to the comparison option of the same
		/// name.
		/// </summary>
		[DefaultValue(true)]
		[Browsable(false)]
		[Category("Common")]
		[Persistent]
		public bool UseCreateOrAlter
		{
			get { return useCreateOrAlter; }
			set { useCreateOrAlter = value; }
		}

		/// <summary>
		/// Persisted with Prompt as both initial and default value.
		/// </summary>
		[Persistent]
		[DefaultValue(ErrorHandlingMode.Prompt)]
		public ErrorHandlingMode ErrorHandlingMode = ErrorHandlingMode.Prompt;

		public SqlSchemaExportOptionGroup()
		{
			// Resolved before the table is filled so that SetComparisonOptions can rely on it.
			this.container = ServiceManager.GetContainer(Devart.DbForge.Constants.SqlProviderId);

			this.optionsMapping.Add("UseSubSchemaNamePrefix", (value, group) => group.SetValue("UseSubSchemaNamePrefix", value));
			// Each inverting action unboxes the value with (bool), so GetValue must return a boxed
			// bool for that name; a null would throw NullReferenceException and any other type
			// InvalidCastException.
			this.optionsMapping.Add("ScriptCollations", (value, group) => group.SetValue("IgnoreCollations", !(bool)value));
			this.optionsMapping.Add("ScriptExtendedProperties", (value, group) => group.SetValue("IgnoreDatabaseObjectExtendedProperties", !(bool)value));
			this.optionsMapping.Add("ScriptStatistics", (value, group) => group.SetValue("IgnoreStatistics", !(bool)value));
			this.optionsMapping.Add("ScriptDMLTriggers", (value, group) =>
			{
				group.SetValue("IgnoreTableDMLTriggers", !(bool)value);
				group.SetValue("IgnoreInsteadOfTriggers", !(bool)value);
			});
			this.optionsMapping.Add("ScriptAuthorization", (value, group) => group.SetValue("IgnoreAuthorization", !(bool)value));
			this.optionsMapping.Add("ScriptPermissions", (value, group) => group.SetValue("IgnorePermissions", !(bool)value));
			this.optionsMapping.Add("ScriptDefaultConstraints", (value, group) => group.SetValue("IgnoreDefaultConstraints", !(bool)value));

			this.optionsMapping.Add("GenerateComments", (value, group) =>
			{
				group.SetValue("ExcludeComments", !(bool)value);
				// The boxed value is passed on unchanged here, while ExcludeComments gets its
				// inverse; false gives ExcludeComments = true and IncludePrintComments = false.
				group.SetValue("IncludePrintComments", value);
			});

			this.optionsMapping.Add("ScriptUseDatabase", (value, group) => group.SetValue("IncludeUseDatabase", value));
			this.optionsMapping.Add("ScriptCreateDatabase", (value, group) => group.SetValue("ScriptCreateDatabase", value));
			this.optionsMapping.Add("CheckObjectExistence", (value, group) => group.SetValue("CheckObjectExistence", value));

			this.optionsMapping.Add("ScriptCheckConstraints", (value, group) => group.SetValue("IgnoreCheckConstraints", !(bool)value));
			this.optionsMapping.Add("ScriptChangeTracking", (value, group) => group.SetValue("IgnoreChangeTracking", !(bool)value));
			this.optionsMapping.Add("ScriptDataCompression", (value, group) => group.SetValue("IgnoreDataCompression", !(bool)value));
			this.optionsMapping.Add("ScriptForeignKeys", (value, group) => group.SetValue("IgnoreForeignKeys", !(bool)value));
			this.optionsMapping.Add("ScriptFullTextSearch", (value, group) => group.SetValue("IgnoreFullTextSearch", !(bool)value));
			this.optionsMapping.Add("ScriptIndexes", (value, group) => group.SetValue("IgnoreIndexes", !(bool)value));
			this.optionsMapping.Add("ScriptPrimaryKeys", (value, group) => group.SetValue("IgnorePrimaryKeys", !(bool)value));
			this.optionsMapping.Add("ScriptUniqueKeys", (value, group) => group.SetValue("IgnoreUniqueKeys", !(bool)value));

			// Unlike the other pass-through entries, this one unboxes to bool before writing, so a
			// non-bool value throws here.
			this.optionsMapping.Add("UseCreateOrAlter", (value, group) => group.SetValue("UseCreateOrAlter", (bool)value));
		}

		IServerInformation serverInformation;
		public IServerInformation ServerInformation
		{
			get { return this.serverInformation; }
			set { this.serverInformation = value; }
		}

		/// <summary>
		/// Builds the comparison options used for export. It fills a caller-supplied object in
		/// place and returns it, or returns a newly resolved one.
		/// </summary>
		public ISchemaComparisonOptions SetComparisonOptions(ISchemaComparisonOptions comparisonOptions)
		{
			if (comparisonOptions == null)
			{
				// The options type comes from the comparison service's own container, not from
				// this.container directly.
				IComparisonService comparisonService = this.container.Resolve<IComparisonService>();
				comparisonOptions = comparisonService.Container.Resolve<ISchemaComparisonOptions>();
				// Only freshly created objects get IncludeSetNoExec = false; a passed-in object
				// keeps whatever it had.
				comparisonOptions.SetValue("IncludeSetNoExec", false);
			}

			SimpleOptionGroup extraGroup = new SimpleOptionGroup();
			// An exact, case-sensitive string match decides whether the three extra options carry
			// this group's values or fixed false values.
			if (this.optionGroupName == "SqlServerGenerateScriptAs")
			{
				extraGroup.AddOption("ScriptCreateDatabase", this.ScriptCreateDatabase);
				extraGroup.AddOption("DropKeys", this.DropKeys);
				extraGroup.AddOption("DisableForeignKeys", this.DisableForeignKeys);
			}
			else
			{
				extraGroup.AddOption("ScriptCreateDatabase", false);
				extraGroup.AddOption("DropKeys", false);
				extraGroup.AddOption("DisableForeignKeys", false);
			}

			// Registered before the table runs. ScriptCreateDatabase is both added to this group
			// and sent again through the table afterwards with this group's own value, whatever
			// the branch above chose.
			comparisonOptions.RegisterOptionGroup(extraGroup);
			foreach (KeyValuePair<string, Action<object, IOptionGroup>> mapOption in this.optionsMapping)
			{
				// Calls this class's GetValue override, which reads each value by name from the
				// base group; every table key is a real option name here, so the
				// UseSchemaNamePrefix special case is never hit by this loop.
				mapOption.Value(this.GetValue(mapOption.Key), comparisonOptions);
			}

			return comparisonOptions;
		}

		/// <summary>
		/// Reports UseSchemaNamePrefix as supported so callers may query it, although GetValue
		/// below always returns false for it; every other name is decided by the base class.
		/// </summary>
		public override bool IsOptionSupported(string optionName)
		{
			if (optionName == "UseSchemaNamePrefix")
			{
				return true;
			}
			else
			{
				return base.IsOptionSupported(optionName);
			}
		}

		/// <summary>
		/// The UseSchemaNamePrefix name short-circuits to a boxed false before the base lookup,
		/// hiding the stored field value; all other names use the base lookup.
		/// </summary>
		public override object GetValue(string optionName)
		{
			if (optionName == "UseSchemaNamePrefix")
			{
				return false;
			}
			else
			{
				return base.GetValue(optionName);
			}
		}
	}
}
