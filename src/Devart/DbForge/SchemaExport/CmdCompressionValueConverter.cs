using Ionic.Zlib;
using Ionic.Zip;

using Devart.DbForge.UI.CommadLineSettingsEditor.Interfaces;
using Devart.DbForge.UI.CommadLineSettingsEditor.ViewModels;
using Devart.DbForge.UI.CommadLineSettingsEditor;
using Devart.Shell.Common.Utils;

namespace Devart.DbForge.SchemaExport
{
}
