/*
 * Edits a list of OTP recovery codes in a modal dialog. Incoming codes are copied into a ListStore
 * that holds a status icon, a masked placeholder text and the item itself. A TreeModelSort sits
 * above the store, so iters taken from the selection belong to the sorted model and must be
 * converted to store iters before the store is written. Adding and editing happen in popovers: the
 * add popover appends a new item, and the edit popover's values are written into the selected item
 * by OnEditClosed. The OTPRecoveryCodes property walks the store and returns fresh copies, so
 * callers see edits only through it.
 */
using System.Collections.Generic;
using Client.Helpers;
using Client.Views.Controls;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;

namespace Client.Windows
{
	public class RecoveryCodesWindow : BaseModalDialog
	{
		/// <summary>
		/// Shown in the code column of every row; the real value exists only in the item column.
		/// </summary>
		private const string HIDDEN_CODE = "••••••••";
		
		/// <summary>
		/// Column layout of storeRecoveryCodes: status pixbuf, displayed text and the
		/// RecoveryCodeItem.
		/// </summary>
		private const int MODEL_COLUMN_IMAGE = 0;
		private const int MODEL_COLUMN_CODE = 1;
		private const int MODEL_COLUMN_VALUE = 2;
		
		[Builder.ObjectAttribute] private readonly TreeView listRecoveryCodes;
		[Builder.ObjectAttribute] private readonly TreeModelSort sortRecoveryCodes;
		[Builder.ObjectAttribute] private readonly ListStore storeRecoveryCodes;
		[Builder.ObjectAttribute] private readonly SizeGroup sgButtonsSelected;
        [Builder.ObjectAttribute] private readonly Popover popAdd;
        [Builder.ObjectAttribute] private readonly CheckButton chkIsValidAdd;
        [Builder.ObjectAttribute] private readonly Button butOkAdd;
        
        /// <summary>
        /// Built in code, like txtCodeEdit, to pair the entry with its own visibility toggle.
        /// </summary>
        private readonly PasswordEntry txtCodeAdd;
        
        [Builder.ObjectAttribute] private readonly Popover popEdit;
        [Builder.ObjectAttribute] private readonly CheckButton chkIsValidEdit;
        [Builder.ObjectAttribute] private readonly Button butCloseEdit;
        
        private readonly PasswordEntry txtCodeEdit;

		public RecoveryCodesWindow(RecoveryCodeItem[] OTPRecoveryCodes) : this(OTPRecoveryCodes, BuilderHelper.CreateBuilder())
		{ }

		private RecoveryCodesWindow(RecoveryCodeItem[] OTPRecoveryCodes, Builder builder) : base(builder.GetRawOwnedObject("MainWidget"))
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);
			BuilderHelper.Translate(popAdd);
			BuilderHelper.Translate(popEdit);

            new PasswordVisibilityButton(builder.GetRawOwnedObject("butPasswordVisibilityAdd"));
            txtCodeAdd = new PasswordEntry(builder.GetRawOwnedObject("txtCodeAdd"), builder.GetObject("butPasswordVisibilityAdd") as Button);
            
            new PasswordVisibilityButton(builder.GetRawOwnedObject("butPasswordVisibilityEdit"));
            txtCodeEdit = new PasswordEntry(builder.GetRawOwnedObject("txtCodeEdit"), builder.GetObject("butPasswordVisibilityEdit") as Button);
            
			// Used when the sort column is 0, and orders rows by validity. For iter1 valid and
			// iter2 invalid, false.CompareTo(true) is -1, so valid codes come first in ascending
			// order. A missing value2 also returns -1, and a missing value1 counts as invalid.
			sortRecoveryCodes.SetSortFunc(MODEL_COLUMN_IMAGE, delegate(ITreeModel model, TreeIter iter1, TreeIter iter2)
			{
				var value1 = model.GetValue(iter1, MODEL_COLUMN_VALUE) as RecoveryCodeItem;
				var value2 = model.GetValue(iter2, MODEL_COLUMN_VALUE) as RecoveryCodeItem;

                if (value2 == null)
                {
                    return -1;
                }
                
                return value2.IsValid.CompareTo(value1?.IsValid ?? false);
			});
			
            // A null array is treated as empty.
            if (OTPRecoveryCodes == null)
            {
                OTPRecoveryCodes = System.Array.Empty<RecoveryCodeItem>();
            }

            foreach (var RecoveryCode in OTPRecoveryCodes)
            {
                // Each item is copied, so edits made in this dialog never change the objects in
                // the caller's array.
                var RecoveryCodeData = new RecoveryCodeItem()
                {
                    Id = RecoveryCode.Id,
                    Code = RecoveryCode.Code,
                    IsValid = RecoveryCode.IsValid,
                };
                
                storeRecoveryCodes.AppendValues(RecoveryCodeData.IsValid ? ImageResources.GetSvgSmallImage(SvgNames.Checked, ImagePaletteType.Success).ToPixbuf() : ImageResources.GetSvgSmallImage(SvgNames.Error, ImagePaletteType.Error).ToPixbuf() , HIDDEN_CODE, RecoveryCodeData);
            }
			
            // Selects the first row of the sorted view rather than of the store, because the
            // sorted view is the one on screen.
            if (sortRecoveryCodes.GetIterFirst(out var firstIter))
            {
                listRecoveryCodes.Selection.SelectIter(firstIter);
            }
		}

		public RecoveryCodeItem[] OTPRecoveryCodes
		{
		    get
            {
                var returnRecoveryCodes = new List<RecoveryCodeItem>();

                storeRecoveryCodes.Foreach((model, path, iter) =>
                {
                    // Rows without an item are skipped; returning false from the Foreach callback
                    // continues the walk, while true would stop it.
                    if (!(model.GetValue(iter, MODEL_COLUMN_VALUE) is RecoveryCodeItem RecoveryCode))
                    {
                        return false;
                    }

                    // Copied again, so the returned array does not share objects with the store.
                    returnRecoveryCodes.Add(new RecoveryCodeItem()
                    {
                        Id = RecoveryCode.Id,
                        Code = RecoveryCode.Code,
                        IsValid = RecoveryCode.IsValid,
                    });

                    return false;
                });
				
                return returnRecoveryCodes.ToArray();
		    }
			
		}

		/// <summary>
		/// Returns false and leaves the item null when nothing is selected or the row holds no
		/// item; the iter belongs to the sorted model.
		/// </summary>
		private bool GetCurrentValue(out TreeIter iter, out RecoveryCodeItem recoveryCodeItem)
		{
			recoveryCodeItem = null;
			
			return listRecoveryCodes.Selection.GetSelected(out iter) 
			       && (recoveryCodeItem = sortRecoveryCodes.GetValue(iter, MODEL_COLUMN_VALUE) as RecoveryCodeItem) != null;
		}

		private void OnAdd(object sender, System.EventArgs args)
		{
			// Resets the popover each time it opens: the code is empty, marked valid and hidden.
			txtCodeAdd.Password = string.Empty;
            chkIsValidAdd.Active = true;
			txtCodeAdd.Visibility = false;
            popAdd.Show();
            txtCodeAdd.GrabFocus();
		}

		private void OnCancelAdd(object sender, System.EventArgs args)
		{
			popAdd.Popdown();
		}

		private void OnOkAdd(object sender, System.EventArgs args)
		{
            // New items get no Id; only Code and IsValid are set.
            var recoveryCodeItem = new RecoveryCodeItem()
            {
                Code = txtCodeAdd.Password,
                IsValid = chkIsValidAdd.Active,
            };
			
			var childIter = storeRecoveryCodes.AppendValues(recoveryCodeItem.IsValid ? ImageResources.GetSvgSmallImage(SvgNames.Checked, ImagePaletteType.Success).ToPixbuf() : ImageResources.GetSvgSmallImage(SvgNames.Error, ImagePaletteType.Error).ToPixbuf() , HIDDEN_CODE, recoveryCodeItem);
            popAdd.Popdown();
            // The store iter is converted to a sorted-model iter before selecting, because the
            // view displays sortRecoveryCodes.
            listRecoveryCodes.Selection.SelectIter(sortRecoveryCodes.ConvertChildIterToIter(childIter));
		}

		private void OnEdit(object sender, System.EventArgs args)
		{
			if (!GetCurrentValue(out TreeIter _, out RecoveryCodeItem recoveryCodeItem))
			{
				return;
			}

            txtCodeEdit.Password = recoveryCodeItem.Code;
            chkIsValidEdit.Active = recoveryCodeItem.IsValid;
			txtCodeEdit.Visibility = false;
			popEdit.Show();
            txtCodeEdit.GrabFocus();
		}

		private void OnButClose(object sender, System.EventArgs args)
		{
			popEdit.Popdown();
		}

		private void OnEditClosed(object sender, System.EventArgs args)
		{
			// Writes the popover values into the selected item in place, then sets the row again
			// so that its icon matches the new validity.
			if (!GetCurrentValue(out TreeIter iter, out RecoveryCodeItem recoveryCodeItem))
			{
				return;
			}
            
			recoveryCodeItem.IsValid = chkIsValidEdit.Active;
            recoveryCodeItem.Code = txtCodeEdit.Password;
			storeRecoveryCodes.SetValues(sortRecoveryCodes.ConvertIterToChildIter(iter), recoveryCodeItem.IsValid ? ImageResources.GetSvgSmallImage(SvgNames.Checked, ImagePaletteType.Success).ToPixbuf() : ImageResources.GetSvgSmallImage(SvgNames.Error, ImagePaletteType.Error).ToPixbuf() , HIDDEN_CODE, recoveryCodeItem);
		}

		private void OnDelete(object sender, System.EventArgs args)
		{
			if (!listRecoveryCodes.Selection.GetSelected(out TreeIter iter))
			{
				return;
			}
			
			// The selection gives a sorted-model iter, but Remove needs the matching store iter.
			iter = sortRecoveryCodes.ConvertIterToChildIter(iter);
			storeRecoveryCodes.Remove(ref iter);
		}

		private void OnCopy(object sender, System.EventArgs args)
		{
			if (!GetCurrentValue(out TreeIter iter, out RecoveryCodeItem code))
			{
				return;
			}

			// Copies the real code rather than the masked text shown in the list.
			ClipboardManager.CopySecure(code.Code, false);
		}

		private void OnDisable(object sender, System.EventArgs args)
		{
			if (!GetCurrentValue(out TreeIter iter, out RecoveryCodeItem recoveryCodeItem))
			{
				return;
			}
			
            recoveryCodeItem.IsValid = false;
            // The error icon is written unconditionally, because the item has just been marked
            // invalid.
            storeRecoveryCodes.SetValues(sortRecoveryCodes.ConvertIterToChildIter(iter), ImageResources.GetSvgSmallImage(SvgNames.Error, ImagePaletteType.Error).ToPixbuf(), HIDDEN_CODE, recoveryCodeItem);
		}
		
		private void OnCodeAddChange(object sender, System.EventArgs args)
		{
			// A code can be added only when it is not empty.
			butOkAdd.Sensitive = !string.IsNullOrEmpty(txtCodeAdd.Password);
		}
		
		private void OnCodeEditChange(object sender, System.EventArgs args)
		{
			butCloseEdit.Sensitive = !string.IsNullOrEmpty(txtCodeEdit.Password);
		}
		
		private void RecoveryCodeControlSensitive(Widget widget)
		{
			// Enables the widget only when a selected row holds a RecoveryCodeItem.
			widget.Sensitive = listRecoveryCodes.Selection.GetSelected(out TreeIter iter) && sortRecoveryCodes.GetValue(iter, MODEL_COLUMN_VALUE) is RecoveryCodeItem;
		}
	}
}
