/*
 * Holds the state shared by schema wizards: the connection, the selected database, the output file
 * name and encoding, and whether to open the result. The first set of InitialObject derives the
 * database and connection from the selected object, unless suppressInitialObjectModification is
 * already true. Later sets only pass the value to the base. Named properties let callers read or
 * write the open-result flag and the database. Error prompts map dialog buttons to ErrorAction
 * values, and CheckConnection pings or opens the connection and reports failures instead of
 * throwing.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.ComponentModel;

using Devart.Shell;
using Devart.Shell.Controls;
using Devart.Shell.Interfaces;

using Devart.DbForge.UI;
using Devart.DbForge.UI.CustomControls;
using Devart.DbForge.Utils.CustomControls;
using Devart.DbForge.Wizards;
using Devart.DbForge.Interfaces;
using Devart.DbForge.DbObjects;

namespace Devart.DbForge.SchemaExport
{
	public abstract class SchemaWizard : DbForgeWizard
	{
		protected string databaseName = string.Empty;
		protected bool allowRetry = true;
		/// <summary>
		/// Once true, setting InitialObject no longer changes DatabaseName or ConnectionSupport.
		/// The InitialObject setter raises it on its first run.
		/// </summary>
		protected bool suppressInitialObjectModification = false;

		/// <summary>
		/// Backing value for OpenResultFile, written only through SetProperty("OpenResult").
		/// </summary>
		bool openResultFile = false;

		protected string fileName;
		protected System.Text.Encoding fileEncoding;

		// exceptions processing
		protected bool ignoreAll = false;

		// check for already existing document
		protected IDocument alreadyOpenedDoc = null;

		#region Properties
		public string ConnectionName
		{
			get { return ConnectionSupport.DataConnection.Name; }
			set
			{
				// The search also runs when no connection is set yet. The first connection with an
				// exactly equal name wins. With no match nothing changes and
				// OnConnectionNameChanged is not raised.
				if (ConnectionSupport == null || ConnectionSupport.DataConnection == null || value != ConnectionSupport.DataConnection.Name)
				{
					foreach (IDataConnection dataConnection in ServiceManager.GetService<IDataConnectionService>())
					{
						if (dataConnection.Name == value)
						{
							ConnectionSupport = dataConnection.ConnectionSupport;
							OnConnectionNameChanged();
							break;
						}
					}
				}
			}
		}

		public string DatabaseName
		{
			get
			{
				return databaseName;
			}
			set
			{
				// OnDatabaseChanged fires only when the value actually differs, so assigning the
				// same name is a no-op.
				if (databaseName != value)
				{
					databaseName = value;
					OnDatabaseChanged();
				}
			}
		}

		public string FileName
		{
			get { return fileName; }
			set { fileName = value; }
		}

		public System.Text.Encoding FileEncoding
		{
			get { return fileEncoding; }
			set { fileEncoding = value; }
		}

		public virtual bool CustomDatabases
		{
			get { return false; }
		}

		public virtual bool AllowDatabaseSelection
		{
			get { return true; }
		}

		protected override object InitialObject
		{
			set
			{
				base.InitialObject = value;
				if (!suppressInitialObjectModification)
				{
					// The flag is raised before anything is derived, so every later InitialObject
					// set skips this block.
					suppressInitialObjectModification = true;
					if (AllowDatabaseSelection)
					{
						IDbObject dbObject = InitialObject as IDbObject;
						// With database selection allowed, the initial object must be an
						// IDbObject; null or any other type throws.
						if (dbObject == null)
							throw new InvalidOperationException();

						// With a single object selected, its Owner becomes the database name;
						// otherwise the object's own Name is used.
						DatabaseName = SingleObjectSelected ? dbObject.Owner : dbObject.Name;
						ConnectionSupport = dbObject.ConnectionSupport;
					}
					else if (ConnectionSupport != null)
					{
						// Without a connection, DatabaseName keeps its current value.
						DatabaseName = ConnectionSupport.Database;
					}
				}
			}
		}

		protected virtual bool OpenResultFile
		{
			get { return openResultFile; }
		}
		#endregion

		#region Public methods
		public override bool IsPropertySupported(string propertyName)
		{
			// Advertises both names SetProperty and GetProperty handle, "OpenResult" and its text.
			return propertyName == "OpenResult" || propertyName == "OpenResultText" || propertyName == "WizardPropertyDatabase" || base.IsPropertySupported(propertyName);
		}

		public override void SetProperty(string propertyName, object value)
		{
			if (propertyName == "OpenResult")
			{
				// The value is cast directly, so a non-bool value throws InvalidCastException.
				openResultFile = (bool)value;
				return;
			}
			if (propertyName == "WizardPropertyDatabase")
			{
				DatabaseName = (string)value;
				return;
			}
			base.SetProperty(propertyName, value);
		}

		public override object GetProperty(string propertyName)
		{
			if (propertyName == "OpenResultText")
				return SR.RestoreCheck_Caption;
			if (propertyName == "OpenResult")
				return OpenResultFile;
			return base.GetProperty(propertyName);
		}

		protected override void SetResultMessages()
		{
			// Both texts come from virtual methods that return empty strings unless a subclass
			// overrides them.
			wizardResult.Summary = GetFinalHeaderText();
			wizardResult.Description = GetFinalResultText();
		}

		#endregion

		#region Protected methods
		protected virtual void OnDatabaseChanged()
		{
		}

		protected virtual IDocument FindDocument()
		{
			foreach (IDocument doc in ServiceManager.Documents)
			{
				// Only SQL documents whose moniker equals FileName exactly match. The first match
				// is returned, and null means none matched.
				if (doc is ISqlDocument && doc.Moniker == FileName)
					return doc;
			}
			return null;
		}

		protected virtual string GetFinalHeaderText()
		{
			return string.Empty;
		}

		protected virtual string GetFinalResultText()
		{
			return string.Empty;
		}

		protected virtual ErrorAction AskQuestion(string exceptionMessage, IDbObject dbObject, string errorMessage, bool ignoreAll, bool allowRetry)
		{
			string[] buttons;
			if (allowRetry)
				buttons = new string[] { GlossaryRes.YesButton, GlossaryRes.NoButton, GlossaryRes.RetryButton, GlossaryRes.IgnoreAllErrors };
			else
				buttons = new string[] { GlossaryRes.YesButton, GlossaryRes.NoButton, GlossaryRes.IgnoreAllErrors };

			int buttonIndex = ServiceManager.Messages.ShowMessage(null, errorMessage,
				ServiceManager.Messages.DefaultCaption, buttons, 0, 1, MessageIcon.Error);

			// With retry, the buttons are Yes, No, Retry and Ignore all, at indices 0 to 3.
			// Without retry they are Yes, No and Ignore all, so index 2 there means Ignore all.
			if (buttonIndex == 0)
				return ErrorAction.Ignore;
			if (buttonIndex == 1)
				return ErrorAction.Cancel;
			// The !allowRetry test sends index 2 of the three-button list to IgnoreAll. With four
			// buttons, index 2 falls through to Retry.
			if (buttonIndex == 3 || !allowRetry)
				return ErrorAction.IgnoreAll;
			return ErrorAction.Retry;
		}
		#endregion

		protected virtual void OnConnectionNameChanged()
		{
		}

		protected virtual bool CheckConnection()
		{
			if (ConnectionSupport == null)
			{
				// The warning names the Manage Connections item so the user can create or pick a
				// connection.
				ServiceManager.Messages.ShowWarning(Window, ProviderSR.ErrorWizardNoConnection, new object[] { DbStringsRes.ManageConnectionsItem });
				return false;
			}

			try
			{
				if (ConnectionSupport.IsOpen)
					ConnectionSupport.Ping();
				else
					ConnectionSupport.Open();
				return true;
			}
			catch (System.Data.Common.DbException ex)
			{
				ServiceManager.HandleException(this, ex);
				return false;
			}
		}
	}
}
