/*
 * Shows a combo of the two-factor methods offered for a Bitwarden login and reports the chosen
 * one. NONE is kept out of the list and is returned when nothing is selected.
 */
using System.Collections.Generic;
using Client.Helpers;
using PasswordManagerAccess.Bitwarden.Ui;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Windows
{
    public class BitwardenChooseTwoFactorMethodWindow : BaseModalDialog
    {
        private const int MODEL_COLUMN_NAME = 0;
        private const int MODEL_COLUMN_VALUE = 1;

        [Builder.Object] private readonly ComboBox cbMfaMethod;

        public BitwardenChooseTwoFactorMethodWindow(MfaMethod[] availableMethods) :
            this(availableMethods, BuilderHelper.CreateBuilder())
        {
        }

        private BitwardenChooseTwoFactorMethodWindow(MfaMethod[] availableMethods, Builder builder)
            : base(builder.GetRawOwnedObject("MainWidget"))
        {
            builder.Autoconnect(this);
            BuilderHelper.Translate(this);

            // Copies the array so removing NONE does not change the caller's array; List.Remove
            // drops only the first occurrence.
            var methodsList = new List<MfaMethod>(availableMethods);
            methodsList.Remove(MfaMethod.NONE);

            // The predicate is always false and NONE is passed in the array argument.
            cbMfaMethod.PopulateLocalizedFromList(methodsList.ToArray(), value => false, new [] { MfaMethod.NONE });

            // Selects the first listed method.
            cbMfaMethod.Active = 0;
        }

        public MfaMethod CurrentMethod
        {
            get
            {
                if (!cbMfaMethod.GetActiveIter(out var iter))
                {
                    return MfaMethod.NONE;
                }

                // Column 1 of the combo model holds the MfaMethod value.
                return (MfaMethod)cbMfaMethod.Model.GetValue(iter, MODEL_COLUMN_VALUE);
            }
        }
    }
}
