// Stand-in for the IDE shell's commands and modules: commands added under a menu, groups owned by a
// module, handlers registered by command targets, invoked with the instance the command acts on.
using System;
using System.Collections.Generic;
using Devart.Shell.Commands;

namespace Devart.Shell
{
  public enum CommandBehaviour { None, Checkable }

  public interface ICommand
  {
    string Id { get; }
    string Group { get; }
    string Menu { get; }
    string Text { get; }
    string Tooltip { get; }
    int ImageId { get; }
  }

  public struct CommandStatus
  {
    public bool Enabled;
    public bool Visible;
    public bool Checked;
  }

  public delegate void CommandHandler(ICommand command, ref CommandStatus status, object instance);

  public delegate void CommandStatusHandler(ICommand command, ref CommandStatus status, object instance);

  public interface IModule
  {
    void Attach();
    void Detach();
    void Setup();
    void InitializeCommands();
    string ShortcutContext { get; }
  }

  /// <summary>Marks a module class: its id, and the edition feature it needs.</summary>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class ModuleAttribute : Attribute
  {
    public ModuleAttribute(string id, bool loadOnDemand)
    {
      Id = new Guid(id);
      LoadOnDemand = loadOnDemand;
    }

    public Guid Id { get; private set; }
    public bool LoadOnDemand { get; private set; }
    public string Feature { get; set; }
  }

  public class Command : ICommand
  {
    public string Id { get; set; }
    public string Group { get; set; }
    public string Menu { get; set; }
    public string Text { get; set; }
    public string Tooltip { get; set; }
    public int ImageId { get; set; }
    public CommandBehaviour Behaviour { get; set; }
  }

  /// <summary>The commands, the module owning each group, and the handlers; Invoke runs a command on an instance.</summary>
  public class CommandService : ICommandService
  {
    readonly List<Command> commands = new List<Command>();
    readonly Dictionary<string, Guid> groups = new Dictionary<string, Guid>();
    readonly Dictionary<string, KeyValuePair<CommandHandler, CommandStatusHandler>> handlers = new Dictionary<string, KeyValuePair<CommandHandler, CommandStatusHandler>>();

    public IList<Command> Commands => commands.AsReadOnly();

    public void AddCommand(string id, string group, string menu, string text, string tooltip, int imageId, CommandBehaviour behaviour)
    {
      commands.RemoveAll(c => c.Id == id && c.Group == group);
      commands.Add(new Command { Id = id, Group = group, Menu = menu, Text = text, Tooltip = tooltip, ImageId = imageId, Behaviour = behaviour });
    }

    public void RegisterCommandGroup(string group, Guid module) => groups[group] = module;

    public void RegisterHandlers(string id, string group, CommandHandler handler, CommandStatusHandler statusHandler) =>
      handlers[group + "/" + id] = new KeyValuePair<CommandHandler, CommandStatusHandler>(handler, statusHandler);

    /// <summary>The command's status on the instance: enabled and visible unless its status handler says otherwise.</summary>
    public CommandStatus QueryStatus(Command command, object instance)
    {
      var status = new CommandStatus { Enabled = true, Visible = true };
      KeyValuePair<CommandHandler, CommandStatusHandler> pair;
      if (!handlers.TryGetValue(command.Group + "/" + command.Id, out pair))
        status.Enabled = false;
      else
        pair.Value?.Invoke(command, ref status, instance);
      return status;
    }

    /// <summary>Runs the command's handler on the instance when its status allows; false when it does not run.</summary>
    public bool Invoke(Command command, object instance)
    {
      CommandStatus status = QueryStatus(command, instance);
      if (!status.Enabled)
        return false;
      handlers[command.Group + "/" + command.Id].Key(command, ref status, instance);
      return true;
    }
  }
}

namespace Devart.Shell
{
  public interface ICommandService
  {
    void AddCommand(string id, string group, string menu, string text, string tooltip, int imageId, CommandBehaviour behaviour);
    void RegisterCommandGroup(string group, Guid module);
  }
}

namespace Devart.Shell.Commands
{
  /// <summary>Base of a command target: registers its handlers with the shell's commands.</summary>
  public abstract class CommandTargetHelper
  {
    protected void RegisterCommandHandlers(string commandId, string group, CommandHandler handler)
    {
      RegisterCommandHandlers(commandId, group, handler, null);
    }

    protected void RegisterCommandHandlers(string commandId, string group, CommandHandler handler, CommandStatusHandler statusHandler)
    {
      ServiceManager.Commands.RegisterHandlers(commandId, group, handler, statusHandler);
    }
  }
}
