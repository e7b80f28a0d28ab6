/*
 * A flow-box row for editing one auto-fill rule for a web form field: a display name, form ID,
 * control ID, input type and value, with masking and always-prompt options. The constructor loads
 * the item into the entries, and Save writes them back. The value entry is a PasswordEntry whose
 * masking follows the mask checkbox and which is tied to the given connection.
 */
namespace Client.Views.Controls;

using System;
using Client.Enums;
using Client.Helpers;
using Client.Interfaces;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

public class WebCustomHtmlItem : FlowBoxChild, ISettingPage
{
	#region Controls

	[Builder.Object] private readonly Entry txtName;
	[Builder.Object] private readonly Entry txtFormID;
	[Builder.Object] private readonly Entry txtControlID;
	[Builder.Object] private readonly Entry txtInputType;
	[Builder.Object] private readonly CheckButton chkMaskInformation;
	[Builder.Object] private readonly CheckButton chkAlwaysPromptForValue;
	[Builder.Object] private readonly Button butDelete;

	readonly PasswordEntry txtValue;
    #endregion

	#region Constructors

	/// <summary>
	/// A new row starts with the localized name label text as its Name and every other field empty.
	/// </summary>
	public WebCustomHtmlItem() : this(new WebCustomAutoFillHtmlItem() { Name = UIResources.lblName })
    {

    }

    public WebCustomHtmlItem(WebCustomAutoFillHtmlItem customControlItem, Connection connection = null) : this(customControlItem, connection, BuilderHelper.CreateBuilder())
    {
    }

    private WebCustomHtmlItem(WebCustomAutoFillHtmlItem customControlItem, Connection connection, Builder builder) : base(builder.GetRawOwnedObject("MainView"))
    {
        builder.Autoconnect(this);
        // Translation runs after Autoconnect, because it needs the bound widgets.
        BuilderHelper.Translate(this);
        // Built only after Autoconnect, since it needs the chkMaskInformation field, which
        // Autoconnect fills.
        txtValue = new PasswordEntry(builder.GetRawOwnedObject("txtValue"), chkMaskInformation) { TouchConnection = connection };

        CustomControlItem = customControlItem;

        txtName.Text = customControlItem.Name;
        txtFormID.Text = customControlItem.FormID;
        txtControlID.Text = customControlItem.HtmlControlID;
        txtInputType.Text = customControlItem.InputType;
        txtValue.Password = customControlItem.Value;
        chkAlwaysPromptForValue.Active = customControlItem.Prompt;
        chkMaskInformation.Active = customControlItem.Secure;
    }

    #endregion

    #region ISettingPage

    /// <summary>
    /// Copies every field back into CustomControlItem and always returns true.
    /// </summary>
    public bool Save()
	{
		CustomControlItem.Name = txtName.Text;
		CustomControlItem.FormID = txtFormID.Text;
		CustomControlItem.HtmlControlID = txtControlID.Text;
		CustomControlItem.InputType = txtInputType.Text;

		CustomControlItem.Prompt = chkAlwaysPromptForValue.Active;

		// When prompting is on, the entry is cleared first, so the stored Value ends up empty.
		if (chkAlwaysPromptForValue.Active)
		{
			txtValue.Password = string.Empty;
		}
		CustomControlItem.Value = txtValue.Password;

		CustomControlItem.Secure = chkMaskInformation.Active;


		return true;
	}
	#endregion

	public WebCustomAutoFillHtmlItem CustomControlItem { get; }

    #region Event Handlers

    /// <summary>
    /// While prompting is on, the value cannot be edited.
    /// </summary>
    private void OnPromptToggle(Object sender, EventArgs args)
    {
        txtValue.Sensitive = !chkAlwaysPromptForValue.Active;
    }

    private void OnDelete(object sender, EventArgs args)
    {
        // Removes this row only when its parent is a FlowBox. With any other parent nothing
        // happens, and the item object itself is not deleted.
        if (Parent is FlowBox flowBox)
        {
            flowBox.Remove(this);
        }
    }
	#endregion
}
