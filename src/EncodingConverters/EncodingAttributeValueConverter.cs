/*
 * Supplies the choice list for the encoding attribute and maps the selection to
 * ExecuteCommandLineParameters.Encoding. Each system encoding from FileUtils.GetSystemEncodings
 * becomes a SourceItem whose Key is the Encoding object and whose Value is its display text.
 * GetValueFromModel and SetValueToModel read and write the parameters' Encoding directly.
 */
using System.Collections.Generic;
using System.Text;
using System.Collections.ObjectModel;

using Ionic.Zlib;
using Ionic.Zip;

using Devart.DbForge.UI.CommadLineSettingsEditor.Interfaces;
using Devart.DbForge.UI.CommadLineSettingsEditor.ViewModels;
using Devart.DbForge.UI.CommadLineSettingsEditor;
using Devart.Shell.Common.Utils;
using Devart.DbForge.SchemaExport;

namespace EncodingConverters
{
    internal class EncodingAttributeValueConverter : IAttributeEnumerableValueConverter
    {
        public ObservableCollection<SourceItem> GetEnumerableSource(Devart.DbForge.UI.CommadLineSettingsEditor.CmdEditorBuilderModel model)
        {
            ObservableCollection<SourceItem> res = new ObservableCollection<SourceItem>();

            List<EncodingInfo> encodings = FileUtils.GetSystemEncodings(true);

            foreach (EncodingInfo item in encodings)
                res.Add(new SourceItem() { Key = item.GetEncoding(), Value = string.Format("{0} - Codepage {1}", item.DisplayName, item.CodePage) });

            return res;
        }

        public object GetValueFromModel(CmdEditorBuilderModel model)
        {
            var parameters = (ExecuteCommandLineParameters)model.Parameters;
            return parameters.Encoding;
        }

        public void SetValueToModel(CmdEditorBuilderModel model, object value)
        {
            var parameters = (ExecuteCommandLineParameters)model.Parameters;
            // Any value that is not an Encoding, including null, sets the parameter to null.
            parameters.Encoding = value as Encoding;
        }
    }
}
