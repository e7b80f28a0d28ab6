/*
 * Adds or edits one data source variable, checking its name against the caller's list and the
 * global variable definitions. OK stays disabled until name and value are non-empty and the name
 * uses only underscores, dollar signs, digits and upper-case letters. Pressing OK then wraps the
 * name in dollar signs and rejects duplicates.
 */
using System;
using System.Linq;
using Client.Helpers;
using Client.Properties;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Windows
{
	public class EditDataSourceVariablesWindow : BaseModalDialog
	{
		private readonly DataSourceVariable[] currentVariables;
		private readonly DataSourceVariable initVariable;

		public EditDataSourceVariablesWindow(DataSourceVariable[] currentVariables, DataSourceVariable dataSourceVariable = null): this (currentVariables, BuilderHelper.CreateBuilder(), dataSourceVariable)
		{
		}

		private EditDataSourceVariablesWindow(DataSourceVariable[] currentVariables, Builder builder, DataSourceVariable dataSourceVariable = null) : base(builder.GetRawOwnedObject("MainWidget"))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			this.currentVariables = currentVariables;

			if (dataSourceVariable != null)
			{
				this.initVariable = dataSourceVariable;
				this.txtName.Text = this.initVariable.Name;
				this.txtDescription.Buffer.Text = this.initVariable.Description;
				this.txtValue.Text = this.initVariable.Value;
			}

			this.SetControlStates();
		}

		public DataSourceVariable DataSourceVariable
		{
			// Builds a new instance on each read; after OK the name already carries its dollar
			// signs, while the value is returned untrimmed.
			get => new DataSourceVariable
			{
				Name = this.txtName.Text.Trim(),
				Description = this.txtDescription.Buffer.Text.Trim(),
				Value = this.txtValue.Text
			};
		}

		private bool IsExists(string name)
		{
			if (this.currentVariables == null)
			{
				return false;
			}

			// Keeping the name of the variable being edited is not a duplicate; for example,
			// editing $HOST$ and saving as $host$ passes this check because the comparison ignores
			// case.
			if (this.initVariable != null && String.Equals(this.initVariable.Name, name, StringComparison.CurrentCultureIgnoreCase))
			{
				return false;
			}

			foreach (var item in this.currentVariables)
			{
				if (string.Equals(item.Name, name, StringComparison.CurrentCultureIgnoreCase))
				{
					return true;
				}
			}

			// Built-in names are compared without the dollar signs and with case; for example,
			// $FOO$ is checked as FOO.
			string variableNameOnly = this.txtName.Text.Trim('$');
			if (VariableManager.Variables.Any(definition => definition.Name == variableNameOnly))
			{
				return true;
			}

			return false;
		}

		private bool IsNameValid(string name)
		{
			char[] charaters = name.ToCharArray();
			foreach (char character in charaters)
			{
				// Lower-case letters and spaces are rejected, and since the untrimmed text is
				// checked, a trailing space also disables OK.
				if ("_$0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ".IndexOf(character) < 0)
				{
					return false;
				}
			}

			return true;
		}

		private void SetControlStates()
		{
			this.butOk.Sensitive =
				!string.IsNullOrEmpty(this.txtName.Text.Trim())
				&& !string.IsNullOrEmpty(this.txtValue.Text.Trim())
				&& this.IsNameValid(this.txtName.Text);
		}

		private void OnTextChanged(object sender, EventArgs args)
		{
			this.SetControlStates();
		}

		private void OnOk(object sender, EventArgs args)
		{
			// Any dollar signs typed by the user are removed before wrapping, so $$A$ becomes $A$.
			this.txtName.Text = "$" + this.txtName.Text.Replace("$", string.Empty) + "$";

			if (this.IsExists(this.txtName.Text))
			{
				UIManager.ShowErrorMessage(MsgResources.ThisNameAlreadyExists);
				return;
			}

			Respond(ResponseType.Ok);
			Hide();
		}

#pragma warning disable 649
		[Builder.Object] private readonly Button butOk;
		[Builder.Object] private readonly Entry txtName;
		[Builder.Object] private readonly Entry txtValue;
		[Builder.Object] private readonly TextView txtDescription;
#pragma warning restore 649
	}
}
