/*
 * Controls how SQL Server schema-export options are read, written, enabled and shown in an option
 * grid, choosing behaviour by option name. Reads go through GetValue, which forces several
 * server-specific scripting options to false when the group's server information reports Azure.
 * IsEnabled repeats that Azure check to grey the same options out. SetValue applies dependent
 * options and adds their names to optionsToRefresh so the caller redraws them. The "InsertCommit"
 * option has a dialog editor that sets both the flag and its row count.
 */
using System;
using System.Collections.Generic;
using Devart.DbForge;
using Devart.DbForge.Interfaces;
using Devart.Shell;
using Devart.Shell.Controls;
using Devart.Shell.Common.UI;
using Devart.Shell.Common.Utils;
using Devart.DbForge.Common;

namespace Devart.DbForge.SqlServer
{
    class SqlSchemaExportOptionGroupController<T> : IOptionGroupController where T : SqlSchemaExportOptionGroup
  {
    public bool Edit(object context, IOptionGroup group, string name, IList<string> optionsToRefresh)
    {
      switch (name)
      {
        case "InsertCommit":
          // The stored InsertCommitAfter value must be a boxed Int16, or this unboxing cast
          // throws.
          using (CustomValueEditor editor = new CustomValueEditor((Int16)GetValue(context, group, "InsertCommitAfter"), DbStringsRes.DataOption_InsertCommitAfter))
          {
            editor.AllowZeroValue = false;
            if (editor.ShowDialog(ServiceManager.Windows.DialogOwner) == System.Windows.Forms.DialogResult.OK)
            {
              // Accepting the dialog turns the option on as well as storing the count, and
              // returning true reports the change; cancelling falls through to false.
              group.SetValue("InsertCommit", true);
              group.SetValue("InsertCommitAfter", editor.Result);
              return true;
            }
          }
          break;
      }
      return false;
    }

    public object GetDefaultValue(object context, IOptionGroup group, string name)
    {
      return group.GetDefaultValue(name);
    }

    public string GetDescription(object context, IOptionGroup group, string name)
    {
      return null;
    }

    public string GetDisplayText(object context, IOptionGroup group, string name)
    {
      switch (name)
      {
        case "InsertCommit":
          // The display text embeds the current count, so with InsertCommitAfter at 500 the format
          // string receives 500 as its argument.
          return string.Format(DbStringsRes.DataOption_InsertCommit, GetValue(context, group, "InsertCommitAfter"));
      }
      return null;
    }

    public string GetName(object context, IOptionGroup group, string name)
    {
      return null;
    }

    public object GetValue(object context, IOptionGroup group, string name)
    {
      // ReturnIfImplements yields false when the group is not a T. Otherwise the Azure check needs
      // a non-null ServerInformation and an "IsSqlAzure" property that unboxes as bool.
      if (MiscUtils.ReturnIfImplements<T, bool>(group, sqlGroup => sqlGroup.ServerInformation != null && (bool) sqlGroup.ServerInformation.GetProperty("IsSqlAzure"), false))
      {
        switch (name)
        {
          case "ScriptUseDatabase":
          case "ScriptExtendedProperties":
          case "ScriptLogins":
          case "ScriptChangeTracking":
          case "ScriptDataCompression":
          case "ScriptFullTextSearch":
            return false;
        }
      }
      return group.GetValue(name);
    }

    public bool HasSpecialEditor(object context, IOptionGroup group, string name)
    {
      switch (name)
      {
        case "InsertCommit":
          return true;
      }
      return false;
    }

    public bool IsEnabled(object context, IOptionGroup group, string name)
    {
      switch (name)
      {
        case "ScriptUseDatabase":
          // Enabled only when not on Azure and while ScriptCreateDatabase is false; SetValue
          // queues this option for refresh whenever ScriptCreateDatabase changes, so the grid
          // updates its state.
          return !MiscUtils.ReturnIfImplements<T, bool>(group, sqlGroup => sqlGroup.ServerInformation != null && (bool) sqlGroup.ServerInformation.GetProperty("IsSqlAzure"), false) && !(bool)GetValue(context, group, "ScriptCreateDatabase");
        case "ScriptCreateDatabase":
        case "ScriptExtendedProperties":
        case "ScriptLogins":
        case "ScriptChangeTracking":
        case "ScriptDataCompression":
        case "ScriptFullTextSearch":
          return !MiscUtils.ReturnIfImplements<T, bool>(group, sqlGroup => sqlGroup.ServerInformation != null && (bool) sqlGroup.ServerInformation.GetProperty("IsSqlAzure"), false);
        case "DisableForeignKeys":
            // Locked while DropKeys is true, because SetValue forces DisableForeignKeys on in that
            // case.
            return !(bool)GetValue(context, group, "DropKeys");
      }

      return true;
    }

    public bool IsVisible(object context, IOptionGroup group, string name)
    {
      // The group's ToString result is compared with the page name, so these three options are
      // hidden only on that page.
      if (group.ToString() == MsSqlSR.SqlGenerateScriptAsOptionPage)
      {
        switch (name)
        {
          case "ScriptCreateDatabase":
          case "DisableForeignKeys":
          case "DropKeys":
            return false;
        }
      }

      return true;
    }

    public bool OnValueChanging(object context, IOptionGroup group, string name, object newValue, IList<string> optionsToRefresh)
    {
      return true;
    }

    public bool SetValue(object context, IOptionGroup group, string name, object value, IList<string> optionsToRefresh)
    {
      group.SetValue(name, value);
            
      // Turning foreign keys on forces primary keys on, and turning foreign keys off leaves
      // primary keys as they were.
      if (name == "ScriptForeignKeys" && (bool)value)
      {
        group.SetValue("ScriptPrimaryKeys", true);
        if (optionsToRefresh != null)
          optionsToRefresh.Add("ScriptPrimaryKeys");
      }

      if (name == "DropKeys" && (bool)value)
      {
        group.SetValue("DisableForeignKeys", true);
        if (optionsToRefresh != null)
          optionsToRefresh.Add("DisableForeignKeys");
      }

      if (optionsToRefresh != null && name == "ScriptCreateDatabase")
        optionsToRefresh.Add("ScriptUseDatabase");
      // Every change is accepted, so this method returns true for any name.
      return true;
    }

    public SqlSchemaExportOptionGroupController()
    {
    }
  }
}
