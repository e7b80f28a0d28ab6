/*
 * Edits the data source's custom variables as rows of a list store. Columns 0 to 2 hold the name,
 * value and description for display, and column 3 holds the variable object itself. The store is
 * the working copy: LoadSettings fills it once, Add, Edit and Delete change only the store, and
 * Save rebuilds the variable array from its rows in order. The Edit and Delete buttons follow the
 * tree selection through SetControlStates.
 */
using System;
using System.Collections.Generic;
using Client.Helpers;
using Client.Interfaces;
using Client.Windows;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Views.DataSourceSettings.ApplicationDataSourceSettings
{
    using DataSourceSettings = Daldevel.RemoteDesktopManager.Business.DataSourceSettings;

    public class CustomVariablesDataSourceSettingsView : Frame, ISettingPage
    {
        /// <summary>
        /// Index of the column holding the DataSourceVariable object, matching the fourth argument
        /// of each AppendValues call.
        /// </summary>
        private const int MODEL_VALUE_COLUMN_ID = 3;
#pragma warning disable 0169, 0649
        [Builder.Object] private readonly TreeView tvCustomVariables;
        [Builder.Object] private readonly ListStore storeCustomVariables;
        [Builder.Object] private readonly Button butAdd;
        [Builder.Object] private readonly Button butEdit;
        [Builder.Object] private readonly Button butDelete;
#pragma warning restore 0169, 0649

        private readonly BaseConnectionDataSource dataSource;

        public CustomVariablesDataSourceSettingsView(BaseConnectionDataSource dataSource) : this(dataSource, BuilderHelper.CreateBuilder()) { }

        private CustomVariablesDataSourceSettingsView(BaseConnectionDataSource dataSource, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);
            this.dataSource = dataSource;
            LoadSettings();
            SetControlStates();
        }

        /// <summary>
        /// Builds a new list on every read by walking the store in row order. Returning false from
        /// the Foreach callback keeps the walk going to the last row.
        /// </summary>
        private List<DataSourceVariable> CustomVariablesList
        {
            get
            {
                List<DataSourceVariable> variables = new List<DataSourceVariable>();
                storeCustomVariables.Foreach((model, path, iter) =>
                {
                    variables.Add((DataSourceVariable)model.GetValue(iter, MODEL_VALUE_COLUMN_ID));
                    return false;
                });
                return variables;
            }
        }

        ///<inheritdoc/>
        public bool Save()
        {
            DataSourceSettings dataSourceSettings = dataSource.GetDataSourceSettings().Clone();
            // Replaces the whole variable array; an empty store saves an empty array.
            dataSourceSettings.DataSourceVariables = CustomVariablesList.ToArray();
            DataSourceManager.SaveDataSourceSettings(dataSource, dataSourceSettings);
            return true;
        }

        private DataSourceVariable GetCurrentCustomVariable()
        {
            // Returns null when no row is selected, which disables Edit and Delete and makes
            // OnEdit return early.
            if (!tvCustomVariables.Selection.GetSelected(out ITreeModel model, out TreeIter iter))
                return null;
            return (DataSourceVariable)model.GetValue(iter, MODEL_VALUE_COLUMN_ID);
        }

        private void LoadSettings()
        {
            DataSourceVariable[] variables = dataSource.GetDataSourceSettings().DataSourceVariables;
            // A null array leaves the store as the builder created it instead of clearing it.
            if (variables == null)
                return;
            storeCustomVariables.Clear();
            foreach (DataSourceVariable v in variables)
                storeCustomVariables.AppendValues(v.Name, v.Value, v.Description, v);
        }

        private void SetControlStates()
        {
            butEdit.Sensitive = butDelete.Sensitive = GetCurrentCustomVariable() != null;
        }

        private void OnSelectionChanged(object sender, EventArgs args)
        {
            SetControlStates();
        }

        private void OnAdd(object sender, EventArgs args)
        {
            // Receives the current variables, with null in place of the variable that OnEdit
            // passes.
            EditDataSourceVariablesWindow window = new EditDataSourceVariablesWindow(CustomVariablesList.ToArray(), null);
            try
            {
                // Cancel or a missing result leaves the store unchanged; the finally block still
                // destroys the dialog.
                if ((ResponseType)window.Run() != ResponseType.Ok || window.DataSourceVariable == null)
                    return;
                storeCustomVariables.AppendValues(window.DataSourceVariable.Name, window.DataSourceVariable.Value, window.DataSourceVariable.Description, window.DataSourceVariable);
                SetControlStates();
            }
            finally
            {
                window.Destroy();
            }
        }

        private void OnEdit(object sender, EventArgs args)
        {
            DataSourceVariable variable = GetCurrentCustomVariable();
            if (variable == null)
                return;
            EditDataSourceVariablesWindow window = new EditDataSourceVariablesWindow(CustomVariablesList.ToArray(), variable);
            try
            {
                if ((ResponseType)window.Run() != ResponseType.Ok)
                    return;
                // After OK, every row whose Name and Value both equal those of the selected
                // variable is removed, not only the selected row. The result is then appended at
                // the end, so the edited row moves to the bottom. Matches are collected first so
                // the store is not modified while Foreach walks it.
                List<TreeIter> matches = new List<TreeIter>();
                storeCustomVariables.Foreach((model, path, iter) =>
                {
                    DataSourceVariable currentVariable = (DataSourceVariable)model.GetValue(iter, MODEL_VALUE_COLUMN_ID);
                    if (currentVariable.Name == variable.Name && currentVariable.Value == variable.Value)
                        matches.Add(iter);
                    return false;
                });
                foreach (TreeIter match in matches)
                {
                    // Copied to a local because a foreach iteration variable cannot be passed by
                    // ref.
                    TreeIter toRemove = match;
                    storeCustomVariables.Remove(ref toRemove);
                }
                storeCustomVariables.AppendValues(window.DataSourceVariable.Name, window.DataSourceVariable.Value, window.DataSourceVariable.Description, window.DataSourceVariable);
                SetControlStates();
            }
            finally
            {
                window.Destroy();
            }
        }

        private void OnDelete(object sender, EventArgs args)
        {
            // Only an explicit Yes goes on; the question returns a Windows Forms DialogResult.
            if (UIManager.ShowYesNoQuestionMessage(MsgResources.DoYouReallyWantToDeleteTheSelectedCustomVariables) != System.Windows.Forms.DialogResult.Yes)
                return;
            // Removes only the selected row, and nothing if no row is selected.
            if (tvCustomVariables.Selection.GetSelected(out _, out TreeIter iter))
                storeCustomVariables.Remove(ref iter);
            SetControlStates();
        }
    }
}
