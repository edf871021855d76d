/*
 * Configures the command-line settings editor for the execute command. The base builder's hooks
 * are answered for each attribute key (connection, database, password, encoding, inputfile and
 * zippassword). BuildAttributesViewModel fixes the list and its order, GetAttributeName supplies
 * the captions, GetAttributeEnabledStatus checks whether the parameters already carry a value, and
 * GetAttributeValueViewModel picks the editor type and its converter. All of them read or write
 * the single ExecuteCommandLineParameters instance held by the model that InitializeModel creates.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Devart.DbForge.UI.CommadLineSettingsEditor.ViewModels;
using Devart.DbForge.UI.CommadLineSettingsEditor;
using Devart.Shell;
using EncodingConverters;

#pragma warning disable 1591

namespace Devart.DbForge.SchemaExport
{
    public class ExecuteCmdEditorBuilder : CmdEditorBuilder
    {
        /// <summary>
        /// parameters must be an ExecuteCommandLineParameters, because InitializeModel and the
        /// enabled-status checks cast Model.Parameters back to that type.
        /// </summary>
        public ExecuteCmdEditorBuilder(IIocContainer container, ExecuteCommandLineParameters parameters)
            : base(container, parameters)
        { }



        public override string MainAttributeName
        {
            get { return "execute"; }
        }



        /// <summary>
        /// Builds the six attributes in display order. Each key listed here also needs a case in
        /// the switches below; otherwise it falls back to the base class behaviour or gets no value
        /// editor.
        /// </summary>
        protected override IList<CmdAttributeViewModel> BuildAttributesViewModel()
        {
            IList<CmdAttributeViewModel> res = new List<CmdAttributeViewModel>();
            res.Add(this.GetAttributeViewModel("connection", null, false, true));
            res.Add(this.GetAttributeViewModel("database", null, false, true));
            res.Add(this.GetAttributeViewModel("password", null, false, true));
            res.Add(this.GetAttributeViewModel("encoding", null, false, true));
            res.Add(this.GetAttributeViewModel("inputfile", null, false, true));
            res.Add(this.GetAttributeViewModel("zippassword", null, false, true));
            return res;
        }



        protected override void InitializeModel(BaseCommandLineParameters parameters)
        {
            // The cast throws InvalidCastException if the parameters are any other type.
            this.Model = new ExecuteCmdEditorModel(this.Container, (ExecuteCommandLineParameters)parameters);
        }



        /// <summary>
        /// Only inputfile returns true. Every other key, including keys this builder does not know,
        /// returns false without consulting the base class.
        /// </summary>
        protected override bool GetAttributeInputState(string attributeKey)
        {
            if (attributeKey == "inputfile")
                return true;
            return false;
        }



        protected override string GetAttributeName(string attributeKey)
        {
            switch (attributeKey)
            {
                case "connection":
                    return CompareRes.SnapshotCommandLineSettingsEditor_Connection;
                case "database":
                    return CompareRes.SnapshotCommandLineSettingsEditor_Database;
                case "password":
                    return SR.Password;
                case "inputfile":
                    return CompareRes.SnapshotCommandLineSettingsEditor_File;
                case "encoding":
                    return ProviderSR.ExecuteCommandLineSettingsEditor_Encoding;
                case "zippassword":
                    return ProviderSR.ZipPassword_Caption;
            }
            // Keys not listed above take the base class caption.
            return base.GetAttributeName(attributeKey);
        }



        protected override bool GetAttributeEnabledStatus(string attributeKey)
        {
            // An attribute starts enabled only when the parameters already hold a value: non-null
            // for connection and encoding, non-empty for the string values. For example, an
            // InputFile of "" leaves inputfile disabled.
            var parameters = (ExecuteCommandLineParameters)this.Model.Parameters;
            switch (attributeKey)
            {
                case "connection":
                    return parameters.Connection != null;
                case "database":
                    return !String.IsNullOrEmpty(parameters.DatabaseName);
                case "password":
                    return !String.IsNullOrEmpty(parameters.Password);
                case "inputfile":
                    return !String.IsNullOrEmpty(parameters.InputFile);
                case "encoding":
                    return parameters.Encoding != null;
                case "zippassword":
                    return !String.IsNullOrEmpty(parameters.ZipPassword);
            }
            return base.GetAttributeEnabledStatus(attributeKey);
        }



        protected override CmdAttributeValueViewModel GetAttributeValueViewModel(string attributeKey)
        {
            switch (attributeKey)
            {
                case "connection":
                    // Connection and input file use dialog-backed editors, encoding uses a list of
                    // choices, and the rest use plain value editors. Each converter moves the
                    // value between its editor and the parameters.
                    return new CmdAttributeDialogValueViewModel(this.Model, new ConnectionAttributeDialogValueConverter());
                case "database":
                    return new CmdAttributeValueViewModel(this.Model, new DatabaseAttributeValueConverter());
                case "password":
                    return new CmdAttributeValueViewModel(this.Model, new PasswordAttributeValueConverter());
                case "inputfile":
                    return new CmdAttributeDialogValueViewModel(this.Model, new InputFileAttributeDialogValueConverter());
                case "encoding":
                    return new CmdAttributeEnumerableValueViewModel(this.Model, new EncodingAttributeValueConverter());
                case "zippassword":
                    return new CmdAttributeValueViewModel(this.Model, new ZipPasswordAttributeValueConverter());
            }
            // Keys not handled above get no value editor.
            return null;
        }



        protected override AttributeDependebcyCheker GetAttributeDependencyCheker(string attributeKey)
        {
            // No dependency checker is supplied for any key.
            return null;
        }
    }

}
