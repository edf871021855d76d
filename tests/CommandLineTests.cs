/*
 * Drives the script and execute command-line readers directly, feeding them one option at a time
 * and reading back the non-public fields they fill. Provider creates a reader from its type name
 * in the SchemaExport assembly, through a non-public constructor if need be, and Field walks up
 * the type hierarchy to read a non-public field or property. Each test checks short and long
 * option names, then the messages for a repeated option, an option of the other command, an
 * invalid value and an unknown name.
 */
using System;
using System.Reflection;
using System.Text;
using Devart.DbForge.SchemaExport;
using Devart.Shell;
using Xunit;

public class CommandLineTests
{
  class Option : ICommandLineOption
  {
    public Option(string name, string value) { Name = name; Value = value; }
    public string Name { get; private set; }
    public string Value { get; private set; }
  }

  static T Provider<T>(string typeName) => (T)Activator.CreateInstance(typeof(SchemaExport).Assembly.GetType(typeName, true), true);

  static object Field(object provider, string name)
  {
    // Non-public members of a base type are not found through a lookup on the derived type, so
    // each level of the hierarchy is searched in turn, nearest first.
    for (Type type = provider.GetType(); type != null; type = type.BaseType)
    {
      FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
      if (field != null)
        return field.GetValue(provider);
      PropertyInfo property = type.GetProperty(name, BindingFlags.Instance | BindingFlags.NonPublic);
      if (property != null)
        return property.GetValue(provider, null);
    }
    throw new MissingMemberException(name);
  }

  [Fact]
  public void Script_ReadsItsOptionsAndRefusesOthers()
  {
    var script = Provider<SchemaExportCommandLineProvider>("SqlServer.ScriptCommandLine.SqlScriptCommandLine");
    // An option with an empty name is the bare argument, read here as the output file.
    script.ReadOption("script", new Option("", "out.sql"));
    script.ReadOption("script", new Option("PF", "shop.gsp"));
    script.ReadOption("script", new Option("db", "Shop"));
    Assert.Equal(new object[] { "out.sql", "shop.gsp", "Shop" },
      new[] { Field(script, "outputFile"), Field(script, "projectFile"), Field(script, "Database") });

    // A second projectfile is refused under its long name because the first was given as PF.
    var twice = Assert.Throws<CommandLineUsageException>(() => script.ReadOption("script", new Option("projectfile", "other.gsp")));
    Assert.Contains("projectfile", twice.Message);
    var wrongArgument = Assert.Throws<CommandLineUsageException>(() => script.ReadOption("execute", new Option("outputfile", "x.sql")));
    Assert.Equal("The option /outputfile cannot be used with /execute.", wrongArgument.Message);
    Assert.Throws<CommandLineUsageException>(() => script.ReadOption("script", new Option("bogus", "1")));
  }

  [Fact]
  public void Execute_ReadsItsOptionsAndRefusesOthers()
  {
    var execute = Provider<ExecuteCommandLineProvider>("SqlServer.ExecuteCommandLine.SqlExecuteCommandLine");
    execute.ReadOption("execute", new Option("", "in.sql"));
    execute.ReadOption("execute", new Option("e", "65001"));
    execute.ReadOption("execute", new Option("zippwd", "pw"));
    // cb takes no value; read with a null value it still sets createDB to true.
    execute.ReadOption("execute", new Option("cb", null));
    Assert.Equal(new object[] { "in.sql", Encoding.UTF8.CodePage, "pw", true },
      new[] { Field(execute, "inputFile"), ((Encoding)Field(execute, "encoding")).CodePage, Field(execute, "zipPassword"), Field(execute, "createDB") });

    Assert.Contains("encoding", Assert.Throws<CommandLineUsageException>(() => execute.ReadOption("execute", new Option("encoding", "1252"))).Message);

    // Each refusal below uses a new reader, so the error comes from that option alone and not from
    // one read earlier.
    Func<ExecuteCommandLineProvider> fresh = () => Provider<ExecuteCommandLineProvider>("SqlServer.ExecuteCommandLine.SqlExecuteCommandLine");
    Assert.Equal("The option /outputfile cannot be used with /execute.",
      Assert.Throws<CommandLineUsageException>(() => fresh().ReadOption("execute", new Option("of", "x.sql"))).Message);
    Assert.Equal("The zip password must not be empty.",
      Assert.Throws<CommandLineUsageException>(() => fresh().ReadOption("execute", new Option("zippassword", ""))).Message);
    Assert.Equal("Unknown encoding 'no-such-encoding'.",
      Assert.Throws<CommandLineUsageException>(() => fresh().ReadOption("execute", new Option("encoding", "no-such-encoding"))).Message);
    Assert.Throws<CommandLineUsageException>(() => fresh().ReadOption("execute", new Option("bogus", "1")));
  }
}
