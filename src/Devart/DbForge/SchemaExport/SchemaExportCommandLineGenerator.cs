/*
 * Formats schema export command lines on top of the connectable generator. It treats the main
 * argument as a bare word with no value, and it takes the project file option's value from
 * SchemaExportCommandLineParameters. Any other attribute or file option goes to the base class.
 */
using System.Text;


using Devart.Shell;

namespace Devart.DbForge.SchemaExport
{
    public class SchemaExportCommandLineGenerator : ConnectableCommandLineGenerator
    {
        private string _mainArgument;

        public SchemaExportCommandLineGenerator(IIocContainer container, ConnectableCommandLineParameters parameters, string mainArgument)
            : base(container, parameters)
        {
            this._mainArgument = mainArgument;
        }

        public string MainArgument
        {
            get { return _mainArgument; }
        }

        protected override void AppendAttributeText(StringBuilder sb, string attributeName)
        {
            // The main argument is written with a null value and returns at once, so the base
            // attribute handling never runs for it.
            if (attributeName == _mainArgument)
            {
                AppendFormatedAttributeText(sb, attributeName, null);
                return;
            }
            else if (attributeName == SchemaExportCommandLineProvider.ProjectFileKey)
            {
                // For the project file key, the file-style text is appended here, and control then
                // continues into base.AppendAttributeText below.
                base.AppendFileAttributeText(sb, attributeName);
            }

            base.AppendAttributeText(sb, attributeName);
        }

        protected override string GetFileAttributeValue(string optionName)
        {
            // The cast throws InvalidCastException when Parameters is not a
            // SchemaExportCommandLineParameters, even though the constructor accepts any
            // ConnectableCommandLineParameters.
            var schemaExportParams = (SchemaExportCommandLineParameters)this.Parameters;

            switch (optionName)
            {
                case SchemaExportCommandLineProvider.ProjectFileKey:
                    return schemaExportParams.ProjectFile;
            }

            return base.GetFileAttributeValue(optionName);
        }
    }
}
