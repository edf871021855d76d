// Stand-in for the IDE's database-side command-line framework: the provider with a connection, the
// parameters a wizard hands to "save as command line", and the generator writing the command text.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Text;
using Devart.Shell;

namespace Devart.DbForge
{
  /// <summary>A command-line provider working on a connection: reads /connection and /password.</summary>
  public abstract class ConnectableCommandLineProvider : BaseCommandLineProvider
  {
    IDataConnectionSupport connectionSupport;
    string password;

    protected ConnectableCommandLineProvider(Guid providerId)
    {
      ProviderId = providerId;
      RegShortOptionName("c", "connection");
      RegShortOptionName("pwd", "password");
    }

    public Guid ProviderId { get; private set; }
    public string ConnectionString { get; protected set; }
    /// <summary>The connection a project file names; used when the command line gives none.</summary>
    public string ProjectConnectionString { get; set; }
    public string ProjectConnectionName { get; set; }

    /// <summary>The connection of the command, made from the connection string on first use.</summary>
    public IDataConnectionSupport ConnectionSupport
    {
      get
      {
        if (connectionSupport == null)
        {
          string connectionString = !string.IsNullOrEmpty(ConnectionString) ? ConnectionString : ProjectConnectionString;
          if (string.IsNullOrEmpty(connectionString))
            return null;
          if (!string.IsNullOrEmpty(password))
            connectionString += ";Password=" + password;
          connectionSupport = ServiceManager.GetContainer(ProviderId).Resolve<IDataConnectionSupport>(new object[] { connectionString });
        }
        return connectionSupport;
      }
    }

    public override void ReadOption(string argument, ICommandLineOption option)
    {
      switch (GetLongOptionName(option.Name.ToLowerInvariant()))
      {
        case "connection":
          ConnectionString = option.Value;
          return;
        case "password":
          password = option.Value;
          return;
      }
      base.ReadOption(argument, option);
    }

    /// <summary>Opens the connection; a missing one is a usage error, a failing one a database error.</summary>
    protected void CheckConnection()
    {
      if (ConnectionSupport == null)
        throw new CommandLineUsageException(string.Format(CultureInfo.CurrentCulture, "The option /{0} is required for /{1}.", "connection", Argument));
      try
      {
        if (!ConnectionSupport.IsOpen)
          ConnectionSupport.Open();
      }
      catch (DbException e)
      {
        throw new CommandLineException(CommandLineErrorCodes.DbError, e.Message, e);
      }
    }

    public override IDictionary<string, string> GetOptionsDescription(string argument, CommandLineOutputFormatType formatType)
    {
      IDictionary<string, string> description = base.GetOptionsDescription(argument, formatType);
      description.Add("connection", "The connection string of the server.");
      description.Add("password", "The password of the connection.");
      return description;
    }
  }

  /// <summary>What a command-line editor edits.</summary>
  public class BaseCommandLineParameters
  {
  }

  /// <summary>The values of a command on a connection.</summary>
  public class ConnectableCommandLineParameters : BaseCommandLineParameters
  {
    public Guid ProviderId { get; set; }
    /// <summary>The window owning dialogs the editor opens.</summary>
    public object Parent { get; set; }
    public IDataConnectionSupport Connection { get; set; }
    public string DatabaseName { get; set; }
    public string Password { get; set; }
    public string InputFile { get; set; }
    public string OutputFile { get; set; }
  }

  /// <summary>Writes a command line from parameters, one "/name:value" attribute at a time.</summary>
  public class BaseCommandLineGenerator
  {
    public BaseCommandLineGenerator(IIocContainer container, BaseCommandLineParameters parameters)
    {
      Container = container;
      Parameters = parameters;
    }

    protected IIocContainer Container { get; private set; }
    public BaseCommandLineParameters Parameters { get; private set; }

    /// <summary>The command text of the attributes in the given order; the first names the command.</summary>
    public string GetCommandLineText(IList<string> keys)
    {
      var sb = new StringBuilder();
      foreach (string key in keys)
        AppendAttributeText(sb, key);
      return sb.ToString().Trim();
    }

    protected virtual void AppendAttributeText(StringBuilder sb, string attributeName)
    {
    }

    protected void AppendFormatedAttributeText(StringBuilder sb, string name, string value)
    {
      AppendFormatedAttributeText(sb, name, value, value != null && value.IndexOfAny(new[] { ' ', ';', '"' }) >= 0, false, false);
    }

    /// <summary>Appends " /name" or " /name:value", the value in quotes when asked (inner quotes doubled).</summary>
    protected void AppendFormatedAttributeText(StringBuilder sb, string name, string value, bool quote, bool lowerCase, bool escape)
    {
      sb.Append(" /").Append(lowerCase ? name.ToLowerInvariant() : name);
      if (value == null)
        return;
      if (escape || quote)
        value = value.Replace("\"", "\"\"");
      sb.Append(':').Append(quote ? "\"" + value + "\"" : value);
    }
  }

  public class ConnectableCommandLineGenerator : BaseCommandLineGenerator
  {
    public ConnectableCommandLineGenerator(IIocContainer container, ConnectableCommandLineParameters parameters) : base(container, parameters)
    {
    }

    /// <summary>Appends the connection-side attributes: connection, database, password, inputfile, outputfile.</summary>
    protected override void AppendAttributeText(StringBuilder sb, string attributeName)
    {
      var parameters = (ConnectableCommandLineParameters)Parameters;
      switch (attributeName)
      {
        case "connection":
          if (parameters.Connection != null)
            AppendFormatedAttributeText(sb, attributeName, parameters.Connection.ConnectionString, true, false, false);
          break;
        case "database":
          AppendFormatedAttributeText(sb, attributeName, parameters.DatabaseName);
          break;
        case "password":
          AppendFormatedAttributeText(sb, attributeName, parameters.Password);
          break;
        case "inputfile":
        case "outputfile":
          AppendFileAttributeText(sb, attributeName);
          break;
      }
    }

    /// <summary>Appends a file attribute, always quoted.</summary>
    protected void AppendFileAttributeText(StringBuilder sb, string attributeName)
    {
      AppendFormatedAttributeText(sb, attributeName, GetFileAttributeValue(attributeName), true, false, false);
    }

    protected virtual string GetFileAttributeValue(string optionName)
    {
      var parameters = (ConnectableCommandLineParameters)Parameters;
      switch (optionName)
      {
        case "inputfile":
          return parameters.InputFile;
        case "outputfile":
          return parameters.OutputFile;
      }
      return null;
    }
  }
}
