/*
 * Hosts an options grid that fills the wizard page, binds the wizard's option group to it on
 * reload, and warns when a flagged boolean option takes a listed value. The warning table is read
 * once from the wizard at construction, and the grid's value-changed event drives the check.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Devart.Shell;
using Devart.Shell.Controls;
using Devart.Shell.Wizards;

namespace Devart.DbForge.Wizards
{
    public class DdlOptionsPage : WizardPage
    {
        private OptionsEditControl ddlOptions;
        /// <summary>
        /// Maps an option ID to the boolean value that triggers a warning and the warning text. It
        /// stays null when the wizard lacks the property.
        /// </summary>
        private IDictionary<string, KeyValuePair<bool, string>> warnings;

        public DdlOptionsPage(IWizard wizard)
            : base(wizard)
        {
            InitializeComponent();
            ddlOptions.Size = new Size(497, 268);
            ddlOptions.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            if (wizard.IsPropertySupported("WizardPropertyOptionWarnings"))
            {
                warnings = (IDictionary<string, KeyValuePair<bool, string>>)wizard.GetProperty("WizardPropertyOptionWarnings");
            }
        }

        #region Public/Protected methods

        protected override void LoadStateInternal(bool reload)
        {
            base.LoadStateInternal(reload);

            // Only a reload rebinds the grid, so other loads keep the current values.
            if (!reload)
                return;

            ddlOptions.LoadOptionsGroup((IOptionGroup)Wizard.GetProperty("OptionGroup"), null);
            ddlOptions.OptionsId = (string)Wizard.GetProperty("OptionGroupName");
        }

        #endregion

        #region Private Methods

        private void InitializeComponent()
        {
            this.ddlOptions = new OptionsEditControl();
            this.SuspendLayout();

            this.ddlOptions.Location = new Point(0, 0);
            this.ddlOptions.Name = "ddlOptions";
            this.ddlOptions.TabIndex = 0;
            this.ddlOptions.ShowDefaultButtons = true;
            this.ddlOptions.EnableDefaultButtons = true;
            this.ddlOptions.ShowDescription = true;
            this.ddlOptions.ValueChanged += new EventHandler<OptionsEditGrid.SelectedItemChangedEventArgs>(this.DdlOptions_ValueChanged);

            this.Location = new Point(0, 72);
            this.Controls.Add(ddlOptions);
            this.Name = "DdlOptionsPage";
            this.Size = new Size(497, 268);

            this.ResumeLayout(false);
        }

        private void DdlOptions_ValueChanged(object sender, OptionsEditGrid.SelectedItemChangedEventArgs e)
        {
            if (warnings != null && e.IsOption && warnings.ContainsKey(e.ID))
            {
                // The cast expects each listed option to hold a bool. With the pair (true, text),
                // the warning shows only when the option becomes true.
                if ((bool)ddlOptions.OptionGroup.GetValue(e.ID) == warnings[e.ID].Key)
                {
                    ServiceManager.Messages.ShowWarning(this, warnings[e.ID].Value);
                }
            }
        }
        #endregion
    }
}
