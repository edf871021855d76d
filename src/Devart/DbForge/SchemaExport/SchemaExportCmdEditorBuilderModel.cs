/*
 * Builds the command-line text shown in the settings editor for a schema export. The constructor
 * passes the same parameters and main argument to a SchemaExportCommandLineGenerator. GetCmdText
 * gathers option names and hands them to that generator to format.
 */
using System.Collections.Generic;
using Devart.Shell;
using System.Linq;
using Devart.DbForge.UI.CommadLineSettingsEditor;

namespace Devart.DbForge.SchemaExport
{
    public class SchemaExportCmdEditorBuilderModel : CmdEditorBuilderModel
    {
        private SchemaExportCommandLineGenerator _commandLineGenerator;

        public SchemaExportCmdEditorBuilderModel(IIocContainer container, SchemaExportCommandLineParameters parameters, string mainArgument)
            : base(container, parameters)
        {
            // The generator keeps the main argument. GetCmdText reads it back through
            // MainArgument, so it comes first in the option list.
            _commandLineGenerator = new SchemaExportCommandLineGenerator(container, parameters, mainArgument);
        }

        public override string GetCmdText()
        {
            List<string> options = new List<string>();

            options.Add(_commandLineGenerator.MainArgument);

            // Only keys whose value is true are added, in the dictionary's enumeration order. For
            // example, main argument "backup" with projectfile enabled and another key disabled
            // gives ["backup", "projectfile"].
            options.AddRange(AttributesToEnabledStatus.Where(el => el.Value).Select(el => el.Key));

            return _commandLineGenerator.GetCommandLineText(options);
        }
    }
}
