/*
 * Builds the execute command-line text from the editor state: the keyword "execute" followed by
 * the keys of every enabled attribute. The list is passed to an ExecuteCommandLineGenerator built
 * on the same parameters.
 */
using System.Collections.Generic;
using System.Linq;
using Devart.DbForge.UI.CommadLineSettingsEditor;
using Devart.Shell;

namespace Devart.DbForge.SchemaExport
{
    public class ExecuteCmdEditorModel : CmdEditorBuilderModel
    {
        private ExecuteCommandLineGenerator CmdGenerator;

        public ExecuteCmdEditorModel(IIocContainer container, ExecuteCommandLineParameters parameters)
            : base(container, parameters)
        {
            this.CmdGenerator = new ExecuteCommandLineGenerator(container, parameters);
        }

        public override string GetCmdText()
        {
            var commandParts = new List<string>();
            commandParts.Add("execute");
            // Keys keep the order of AttributesToEnabledStatus, and disabled attributes are left
            // out. For example, with only connection and inputfile enabled the parts are execute,
            // connection, inputfile.
            commandParts.AddRange(this.AttributesToEnabledStatus.Where(el => el.Value).Select(el => el.Key));
            return this.CmdGenerator.GetCommandLineText(commandParts);
        }
    }

}
