/*
 * Creates or loads an SSH key pair and exports its public and private text. Key type, size,
 * format, encryption and rounds come from combo boxes that refill one another: changing the key
 * type reloads the size and format lists, and changing the format reloads the encryption list and
 * shows or hides the rounds spin button. All key material lives in one lazily created
 * KeyConverter. Generating or loading fills it, MakePublicText shows and copies the public text,
 * and MakePrivateText turns the private key into text on save or OK. With a connection the dialog
 * ends through OK with PrivateKeyText set; without one it offers file loading and saving instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Daldevel.Protocols;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Gtk;
using KeyConverter = Daldevel.Protocols.KeyConverter;

namespace Client.Windows
{
    /// <summary>
    /// Modal dialog whose result, when a connection was given, is read back through
    /// PrivateKeyGenerated and PrivateKeyText after it responds with Ok.
    /// </summary>
    public class SSHKeyGeneratorWindow : BaseModalDialog
    {
        /// <summary>
        /// Model column holding the typed value; the getters cast column 1 to int or to an enum,
        /// while LoadBits appends the display string first, into column 0.
        /// </summary>
        private const int COMBOBOX_COLUMN_VALUE = 1;

        #region Widgets

        /// <summary>
        /// These fields are filled by builder.Autoconnect in the constructor and stay null until
        /// that call, so nothing may use them earlier.
        /// </summary>
        [Builder.Object] private readonly Label lblKeySize;
        [Builder.Object] private readonly Label lblEncryption;
        [Builder.Object] private readonly Label lblRounds;
        [Builder.Object] private readonly Label lblYouCanAddThisIntoOpenSSHAuthorizedKeysFile;

        [Builder.Object] private readonly ComboBox cbKeyType;
        [Builder.Object] private readonly ComboBox cbKeyFormat;
        [Builder.Object] private readonly ComboBox cbBits;
        [Builder.Object] private readonly ComboBox cbEncryptionType;
        [Builder.Object] private readonly SpinButton sbRounds;

        [Builder.Object] private readonly Entry txtComment;
        [Builder.Object] private readonly Entry txtFingerprint;
        [Builder.Object] private readonly Entry txtFingerprint2;
        [Builder.Object] private readonly Entry txtPassphrase;
        [Builder.Object] private readonly Entry txtConfirmPassphrase;
        [Builder.Object] private readonly TextView txtOpenSsh;

        [Builder.Object] private readonly Button butOk;
        [Builder.Object] private readonly Button butGenerate;
        [Builder.Object] private readonly Button butLoadPrivateKey;
        [Builder.Object] private readonly Button butSavePublicKey;
        [Builder.Object] private readonly Button butSavePrivateKey;

        #endregion

        /// <summary>
        /// Size choices per key type, filled once by GenerateDataForComboBox and copied into cbBits
        /// by LoadBits; no other key type has a size list.
        /// </summary>
        private readonly List<int> ecdsaKeyLengths = new List<int>();
        private readonly List<int> rsaKeyLengths = new List<int>();

        /// <summary>
        /// Used only to decide which buttons are visible.
        /// </summary>
        private readonly Connection currentConnection;
        /// <summary>
        /// Backing field for KeyConverter; stays null until first use, so OnClose only closes a
        /// converter that was actually created.
        /// </summary>
        private KeyConverter keyConverter;

        #region Constructors

        public SSHKeyGeneratorWindow(Connection connection) : 
            this(connection, Client.Helpers.BuilderHelper.CreateBuilder("/opt/daldevel/daldevel/Linux/RemoteDesktopManager/Core/Client/Windows/SSHKeyGeneratorWindow.cs"))
        {
        }

        private SSHKeyGeneratorWindow(Connection connection, Builder builder) : 
            base(builder.GetRawOwnedObject("MainWidget"))
        {
            // Binds the widget fields; every later line depends on it. None of the handlers below
            // is subscribed anywhere in this class.
            builder.Autoconnect(this);

            Client.Helpers.BuilderHelper.Translate(this);

            butLoadPrivateKey.Label = UIResources.butLoadPrivateKey + "...";
            butSavePrivateKey.Label = UIResources.butSavePrivateKey + "...";
            butSavePublicKey.Label = UIResources.butSavePublicKey + "...";

            // The size lists must exist before the key-type combo is populated: if that selection
            // raises OnKeyTypeChanged, LoadBits reads them.
            GenerateDataForComboBox();

            this.currentConnection = connection;

            this.butGenerate.Sensitive = true;
            this.butLoadPrivateKey.Sensitive = true;
            this.butSavePublicKey.Sensitive = false;
            this.butSavePrivateKey.Sensitive = false;

            // OK appears only when a connection was passed, while loading and saving the private
            // key to files appear only without one; saving the public key is visible in both
            // cases.
            this.butOk.Visible = currentConnection != null;
            this.butLoadPrivateKey.Visible = currentConnection == null;
            this.butSavePrivateKey.Visible = currentConnection == null;

            // Default selections are the OpenSSH format and the RSA key type; OnKeyTypeChanged
            // refills cbKeyFormat with the same OpenSSH default.
            Client.Helpers.EnumHelper.PopulateLocalized<SSHKeyFormat>(this.cbKeyFormat, value => value == SSHKeyFormat.TraditionalOpenSsh);

            Client.Helpers.EnumHelper.PopulateLocalized<SSHKeyType>(this.cbKeyType, value => value == SSHKeyType.RSA);

            // Starting rounds value; OnKeyFormatChanged later sets the upper bound to 1000 for
            // OpenSSH and 32768 for other formats.
            this.sbRounds.Value = 64;
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// Created on first access and reused, so generating, loading and making public and private
        /// text all act on the same key.
        /// </summary>
        public KeyConverter KeyConverter => this.keyConverter ?? (this.keyConverter = new KeyConverter());

        /// <summary>
        /// Set false at the start of OnOk and true only after the private text was built without an
        /// error code.
        /// </summary>
        public bool PrivateKeyGenerated { get; private set; }

        /// <summary>
        /// Written by MakePrivateText straight after serializing, even when serialization returned
        /// an error code.
        /// </summary>
        public string PrivateKeyText { get; private set; }

        /// <summary>
        /// Active size from column 1, or -1 when nothing is active, as with DSA or ED25519, where
        /// LoadBits leaves the list empty.
        /// </summary>
        private int Bits
        {
            get
            {
                if (this.cbBits.GetActiveIter(out TreeIter iter))
                    return (int)this.cbBits.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE);
                return -1;
            }
        }

        /// <summary>
        /// Falls back to RSA when nothing is selected, matching the constructor default.
        /// </summary>
        private SSHKeyType KeyType
        {
            get
            {
                if (this.cbKeyType.GetActiveIter(out TreeIter iter))
                    return (SSHKeyType)this.cbKeyType.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE);
                return SSHKeyType.RSA;
            }
        }

        private SSHKeyFormat KeyFormat
        {
            get
            {
                if (this.cbKeyFormat.GetActiveIter(out TreeIter iter))
                    return (SSHKeyFormat)this.cbKeyFormat.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE);
                return SSHKeyFormat.TraditionalOpenSsh;
            }
        }

        /// <summary>
        /// This getter and Pkcs8EncryptionType read the same combo, and the cast only fits the enum
        /// LoadEncryptionTypes loaded for the current format; MakePrivateText picks the getter from
        /// that same format.
        /// </summary>
        private SSHPkcs1EncryptionType Pkcs1EncryptionType
        {
            get
            {
                if (this.cbEncryptionType.GetActiveIter(out TreeIter iter))
                    return (SSHPkcs1EncryptionType)this.cbEncryptionType.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE);
                return SSHPkcs1EncryptionType.None;
            }
        }

        private SSHPkcs8EncryptionType Pkcs8EncryptionType
        {
            get
            {
                if (this.cbEncryptionType.GetActiveIter(out TreeIter iter))
                    return (SSHPkcs8EncryptionType)this.cbEncryptionType.Model.GetValue(iter, COMBOBOX_COLUMN_VALUE);
                return SSHPkcs8EncryptionType.Auto;
            }
        }

        #endregion

        #region Static Converter

        /// <summary>
        /// Maps the dialog's enum to the protocol library's enum; RSA and any value not listed
        /// become RSA.
        /// </summary>
        private static SshKeyType ConvertKeyType(SSHKeyType type)
        {
            switch (type)
            {
                case SSHKeyType.DSA:
                    return SshKeyType.DSA;
                case SSHKeyType.ECDSA:
                    return SshKeyType.ECDSA;
                case SSHKeyType.ED25519:
                    return SshKeyType.ED25519;
                default:
                    return SshKeyType.RSA;
            }
        }

        /// <summary>
        /// Only Des maps to Des encryption; every other value yields no encryption.
        /// </summary>
        private static SshPkcs1Encryption ConvertPkcs1Encryption(SSHPkcs1EncryptionType type)
        {
            return type == SSHPkcs1EncryptionType.Des ? SshPkcs1Encryption.Des : SshPkcs1Encryption.None;
        }

        /// <summary>
        /// Auto and any value not listed map to Auto.
        /// </summary>
        private static SshPkcs8Encryption ConvertPkcs8Encryption(SSHPkcs8EncryptionType type)
        {
            switch (type)
            {
                case SSHPkcs8EncryptionType.Pbes2DesSha:
                    return SshPkcs8Encryption.Pbes2DesSha;
                case SSHPkcs8EncryptionType.Pbes2Aes128Sha:
                    return SshPkcs8Encryption.Pbes2Aes128Sha;
                case SSHPkcs8EncryptionType.Pbes2Aes256Sha:
                    return SshPkcs8Encryption.Pbes2Aes256Sha;
                case SSHPkcs8EncryptionType.Pbes2TripleDesSha:
                    return SshPkcs8Encryption.Pbes2TripleDesSha;
                default:
                    return SshPkcs8Encryption.Auto;
            }
        }

        #endregion

        #region Private Method

        /// <summary>
        /// True only when both entries match and either a passphrase was typed or the user agrees
        /// to save without one. Example: "abc" against "abd" shows an error and returns false,
        /// while two empty entries lead to the confirmation question.
        /// </summary>
        private bool ConfirmPassword()
        {
            if (txtPassphrase.Text != txtConfirmPassphrase.Text)
            {
                UIManager.ShowErrorMessage(MsgResources.GivenPassphrasesDoNotMatch);
                return false;
            }

            if (this.txtPassphrase.Text != string.Empty)
                return true;

            return UIManager.ShowConfirmationMessage(MsgResources.AreYouSureYouWantToSaveThisKeyWithoutAPassphrase, false, System.Windows.Forms.MessageBoxIcon.Asterisk);
        }

        /// <summary>
        /// Appends without clearing, so it must run just once per dialog, as the constructor does.
        /// </summary>
        private void GenerateDataForComboBox()
        {
            rsaKeyLengths.Add(1024);
            rsaKeyLengths.Add(2048);
            rsaKeyLengths.Add(3072);
            rsaKeyLengths.Add(4096);
            rsaKeyLengths.Add(5120);
            rsaKeyLengths.Add(6144);
            rsaKeyLengths.Add(8192);

            ecdsaKeyLengths.Add(256);
            ecdsaKeyLengths.Add(384);
            ecdsaKeyLengths.Add(521);
        }

        /// <summary>
        /// Refills cbBits for the key type and picks a default index: 1 for RSA, giving 2048, and 0
        /// for ECDSA, giving 256. Other types get an empty list.
        /// </summary>
        private void LoadBits(SSHKeyType keyType)
        {
            List<int> bits = new List<int>();
            int selectedBit = 0;

            switch (keyType)
            {
                case SSHKeyType.RSA:
                    bits = rsaKeyLengths;
                    selectedBit = 1;
                    break;
                case SSHKeyType.ECDSA:
                    bits = ecdsaKeyLengths;
                    break;
            }

            try
            {
                var model = cbBits.Model as ListStore;
                if (model == null) return;
                model.Clear();
                foreach (int bit in bits)
                {
                    model.AppendValues(bit.ToString(), bit);
                }
            }
            finally
            {
                // Runs even after the early return for a model that is not a ListStore, so the
                // active index is always set; for DSA or ED25519 it sets index 0 on an empty list.
                cbBits.Active = selectedBit;
            }
        }

        /// <summary>
        /// Clears the encryption choices and refills them only for PKCS#1, defaulting to None, and
        /// PKCS#8, defaulting to Auto; other formats leave the list empty, matching
        /// OnKeyFormatChanged hiding the combo for them.
        /// </summary>
        private void LoadEncryptionTypes(SSHKeyFormat keyFormat)
        {
            var model = cbEncryptionType.Model as ListStore;
            if (model == null) return;
            model.Clear();

            switch (keyFormat)
            {
                case SSHKeyFormat.TraditionalPkcs1:
                    Client.Helpers.EnumHelper.PopulateLocalized<SSHPkcs1EncryptionType>(this.cbEncryptionType, value => value == SSHPkcs1EncryptionType.None);
                    break;
                case SSHKeyFormat.Pkcs8:
                    Client.Helpers.EnumHelper.PopulateLocalized<SSHPkcs8EncryptionType>(this.cbEncryptionType, value => value == SSHPkcs8EncryptionType.Auto);
                    break;
            }
        }

        /// <summary>
        /// Refills the format list with OpenSSH preselected. Only for ED25519 are the PKCS#1 and
        /// PKCS#8 values passed as the helper's filter argument.
        /// </summary>
        private void LoadKeyFormats(SSHKeyType keyType)
        {
            var model = cbKeyFormat.Model as ListStore;
            if (model == null) return;
            model.Clear();

            var filter = new SSHKeyFormat[]
            {
                SSHKeyFormat.TraditionalPkcs1,
                SSHKeyFormat.Pkcs8,
            };
            if (keyType == SSHKeyType.ED25519)
            {
                Client.Helpers.EnumHelper.PopulateLocalized<SSHKeyFormat>(this.cbKeyFormat, value => value == SSHKeyFormat.TraditionalOpenSsh, filter);
            }
            else
            {
                Client.Helpers.EnumHelper.PopulateLocalized<SSHKeyFormat>(this.cbKeyFormat, value => value == SSHKeyFormat.TraditionalOpenSsh);
            }
        }

        /// <summary>
        /// Reads the key file, hands it to the converter with an optional passphrase and, on
        /// success, shows the public text and both fingerprints. The first failing step returns its
        /// code unchanged, which OnLoadPrivateKey uses to decide whether to ask for a passphrase;
        /// file errors are not caught here.
        /// </summary>
        private CompletionCode LoadPrivateKey(string filename, string password)
        {
            string text = File.ReadAllText(filename);

            // A null or empty password becomes a null passphrase rather than an empty secret.
            var passphrase = string.IsNullOrEmpty(password) ? null : SecretStringUtils.FromString(password);

            var ret = KeyConverter.Set(text, passphrase);
            if (ret != CompletionCode.Success)
                return ret;

            ret = MakePublicText();
            if (ret != CompletionCode.Success)
                return ret;

            this.txtFingerprint.Text = KeyConverter.GetFingerprintText(SshFingerprintType.SHA256);
            this.txtFingerprint2.Text = KeyConverter.GetFingerprintText(SshFingerprintType.MD5);
            // The passphrase used for loading is not kept in the entries, so saving later needs a
            // passphrase typed again or confirmation that none is wanted.
            this.txtPassphrase.Text = String.Empty;
            this.txtConfirmPassphrase.Text = String.Empty;
            this.butSavePrivateKey.Sensitive = true;
            this.butSavePublicKey.Sensitive = true;

            return ret;
        }

        /// <summary>
        /// Turns the converter's key into private text in the given format, encrypted with the
        /// passphrase entry when it is not empty. Rounds go only to PKCS#8 and OpenSSH, and PuTTY
        /// takes just the passphrase. TraditionalOpenSsh and any other format not listed use the
        /// OpenSSH branch.
        /// </summary>
        private CompletionCode MakePrivateText(SSHKeyFormat format, int rounds)
        {
            CompletionCode ret;

            var passphrase = string.IsNullOrEmpty(this.txtPassphrase.Text) ? null : SecretStringUtils.FromString(this.txtPassphrase.Text);

            switch (format)
            {
                case SSHKeyFormat.TraditionalPkcs1:
                    var encryptionTypePkcs1 = Pkcs1EncryptionType;
                    ret = KeyConverter.MakePkcs1Text(passphrase, ConvertPkcs1Encryption(encryptionTypePkcs1));
                    break;
                case SSHKeyFormat.Pkcs8:
                    var encryptionTypePkcs8 = Pkcs8EncryptionType;
                    ret = KeyConverter.MakePkcs8Text(passphrase, ConvertPkcs8Encryption(encryptionTypePkcs8), rounds);
                    break;
                case SSHKeyFormat.Putty:
                    ret = KeyConverter.MakePuttyText(passphrase);
                    break;
                default:
                    ret = KeyConverter.MakeOpenSshText(passphrase, rounds);
                    break;
            }

            // GetKeyText also returns the public text after MakePublicText, so the private text is
            // captured right after serialization.
            this.PrivateKeyText = KeyConverter.GetKeyText();

            return ret;
        }

        /// <summary>
        /// Builds the public text, puts it in the text view and, when it is not empty, copies it to
        /// the clipboard with a notice. That text view is what the save checks later treat as proof
        /// that a key exists.
        /// </summary>
        private CompletionCode MakePublicText()
        {
            var ret = KeyConverter.MakePublicText();
            if (ret != CompletionCode.Success)
                return ret;

            txtOpenSsh.Buffer.Text = KeyConverter.GetKeyText();
            if (!String.IsNullOrEmpty(txtOpenSsh.Buffer.Text))
            {
                ClipboardManager.Copy(txtOpenSsh.Buffer.Text, false);
                UIManager.ShowMessage(MsgResources.NewPublicKeyHasBeenCopiedInTheClipboard);
            }
            return CompletionCode.Success;
        }

        /// <summary>
        /// Rejects a comment containing a space, such as "my key"; "user@host" and an empty comment
        /// pass.
        /// </summary>
        private bool ValidateGenerateParameters()
        {
            if (txtComment.Text.Contains(" "))
            {
                UIManager.ShowErrorMessage(MsgResources.CommentCannotContainAnySpaces);
                return false;
            }
            return true;
        }

        /// <summary>
        /// A non-empty public text view stands for a generated or loaded key; only then are the
        /// passphrase entries checked.
        /// </summary>
        private bool ValidateSaveParameters()
        {
            if (String.IsNullOrEmpty(txtOpenSsh.Buffer.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.APrivateKeyMustBeGeneratedOrLoadedBeforeSaving);
                return false;
            }

            return ConfirmPassword();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// The null-conditional avoids creating a converter just to close it.
        /// </summary>
        private void OnClose(object sender, EventArgs args)
        {
            this.keyConverter?.Close();
        }

        private void OnCopy(object sender, EventArgs args)
        {
            ClipboardManager.Copy(txtOpenSsh.Buffer.Text, false);
        }

        /// <summary>
        /// Generates a key pair of the selected type, applies the comment, then shows the public
        /// text and the SHA256 and MD5 fingerprints. Either failure shows a generic error, logs the
        /// converter's log text and leaves the save buttons as they were.
        /// </summary>
        private void OnGenerate(object sender, EventArgs args)
        {
            if (!ValidateGenerateParameters())
                return;

            var keyType = KeyType;

            // Bits stays 0 while the size combo is hidden, that is for DSA and ED25519, so the -1
            // Bits returns for their empty list is not passed to Generate.
            int bits = 0;
            if (this.cbBits.Visible)
                bits = Bits;

            var ret = KeyConverter.Generate(ConvertKeyType(keyType), bits);
            if (ret != CompletionCode.Success)
            {
                UIManager.ShowErrorMessage(MsgResources.ThereWasAnErrorGeneratingTheKeyPleaseSeeLogs);
                LogManager.LogSilentError(KeyConverter.GetLogText(), true);
                return;
            }

            // Applied after generation and before the public text is built.
            KeyConverter.SetCommentText(txtComment.Text);

            ret = MakePublicText();
            if (ret != CompletionCode.Success)
            {
                UIManager.ShowErrorMessage(MsgResources.ThereWasAnErrorGeneratingTheKeyPleaseSeeLogs);
                LogManager.LogSilentError(KeyConverter.GetLogText(), true);
                return;
            }

            this.txtFingerprint.Text = KeyConverter.GetFingerprintText(SshFingerprintType.SHA256);
            this.txtFingerprint2.Text = KeyConverter.GetFingerprintText(SshFingerprintType.MD5);
            this.butSavePrivateKey.Sensitive = true;
            this.butSavePublicKey.Sensitive = true;
        }

        /// <summary>
        /// Shows encryption choices for PKCS#1 and PKCS#8 and rounds for OpenSSH and PKCS#8, so
        /// PuTTY hides both. It then sets the rounds ceiling and reloads the encryption list.
        /// </summary>
        private void OnKeyFormatChanged(object sender, EventArgs args)
        {
            var keyFormat = KeyFormat;

            this.cbEncryptionType.Visible = keyFormat == SSHKeyFormat.TraditionalPkcs1 ||
                                            keyFormat == SSHKeyFormat.Pkcs8;

            this.lblEncryption.Visible = keyFormat == SSHKeyFormat.TraditionalPkcs1 ||
                                         keyFormat == SSHKeyFormat.Pkcs8;

            this.lblRounds.Visible = keyFormat == SSHKeyFormat.TraditionalOpenSsh ||
                                     keyFormat == SSHKeyFormat.Pkcs8;

            this.sbRounds.Visible = keyFormat == SSHKeyFormat.TraditionalOpenSsh ||
                                    keyFormat == SSHKeyFormat.Pkcs8;

            sbRounds.Adjustment.Upper = keyFormat == SSHKeyFormat.TraditionalOpenSsh ? 1000 : 32768;

            LoadEncryptionTypes(keyFormat);
        }

        /// <summary>
        /// Shows the size combo only for RSA and ECDSA, then reloads the size list and the format
        /// list for the new type.
        /// </summary>
        private void OnKeyTypeChanged(object sender, EventArgs args)
        {
            var keyType = KeyType;

            this.cbBits.Visible = keyType == SSHKeyType.RSA ||
                                  keyType == SSHKeyType.ECDSA;

            this.lblKeySize.Visible = keyType == SSHKeyType.RSA ||
                                      keyType == SSHKeyType.ECDSA;

            LoadBits(keyType);

            LoadKeyFormats(keyType);
        }

        /// <summary>
        /// Opens a .pri or .ppk file chosen from the user's home folder and loads it, asking for a
        /// passphrase as long as the converter reports that one is needed or wrong, or that the
        /// format is invalid.
        /// </summary>
        private void OnLoadPrivateKey(object sender, EventArgs args)
        {
            string[] patterns = new string[]
            {
                "pri",
                "ppk",
            };

            string folder = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

            var filter = new FileFilter();
            Array.ForEach(patterns, ext => filter.AddPattern($"*.{ext}"));

            var dialog = new FileChooserDialog(String.Empty, UIManager.GetCurrentModalWindow(), FileChooserAction.Open,
                UIResources.lblCancel, ResponseType.Cancel,
                UIResources.lblOpen, ResponseType.Accept)
            {
                Filter = filter
            };
            dialog.SetCurrentFolder(folder);

            try
            {
                if (dialog.Run() != (int)ResponseType.Accept)
                    return;

                var ret = LoadPrivateKey(dialog.Filename, null);

                // Repeats until a load succeeds: each listed code opens a fresh prompt and reloads
                // the file with the typed text. Any other code shows an error naming the code and
                // logs the converter's log text, and cancelling the prompt ends with a warning.
                while (ret != CompletionCode.Success)
                {
                    // An invalid-format code is handled like the passphrase codes and also leads
                    // to a prompt.
                    if (ret != CompletionCode.ErrorPassphraseNeeded &&
                        ret != CompletionCode.ErrorWrongPassphrase &&
                        ret != CompletionCode.ErrorFileFormatInvalid)
                    {
                        UIManager.ShowErrorMessage(String.Format(MsgResources.UnableToLoadTheKey, ret.ToString()));
                        LogManager.LogSilentError(KeyConverter.GetLogText(), true);
                        return;
                    }

                    var passphraseWindow = new NewNameWindow
                    {
                        HeaderTitle = MsgResources.PassphraseForTheKeyFile,
                        HeaderImage = ImageResources.RibbonAddLarge.ToPixbuf(),
                        Label = MsgResources.Passphrase,
                        HideText = true
                    };
                    try
                    {
                        if (passphraseWindow.Run() != (int)ResponseType.Ok)
                        {
                            UIManager.ShowWarningMessage(string.Format(MsgResources.LoadingOfFileXWasCanceled, dialog.Filename));
                            return;
                        }
                        ret = LoadPrivateKey(dialog.Filename, passphraseWindow.NewName);
                    }
                    finally
                    {
                        // Each prompt window is destroyed before the next try or the return.
                        passphraseWindow.Destroy();
                    }
                }

                UIManager.ShowMessage(MsgResources.KeyWasSuccessfulyLoaded);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                // Only read and permission errors, such as those from File.ReadAllText in
                // LoadPrivateKey, are shown here; other exceptions propagate after the chooser is
                // destroyed.
                UIManager.ShowErrorMessage(ex.Message);
            }
            finally
            {
                dialog.Destroy();
            }
        }

        /// <summary>
        /// Ends the dialog with Ok only after validation and serialization succeed; on any failure
        /// the dialog stays open and PrivateKeyGenerated stays false.
        /// </summary>
        private void OnOk(object sender, EventArgs args)
        {
            this.PrivateKeyGenerated = false;

            if (!ValidateSaveParameters())
                return;

            var keyFormat = KeyFormat;

            // Uses the current format and rounds; the passphrase comes from the entries validated
            // just above.
            var ret = MakePrivateText(keyFormat, (int)sbRounds.Value);
            if (ret != CompletionCode.Success)
            {
                UIManager.ShowErrorMessage(MsgResources.ThereWasAnErrorGeneratingTheKeyPleaseSeeLogs);
                LogManager.LogSilentError(KeyConverter.GetLogText(), true);
                return;
            }

            this.PrivateKeyGenerated = true;

            base.Respond(ResponseType.Ok);
        }

        /// <summary>
        /// Writes the text view's public key to a file the user picks, adding a .pub extension when
        /// the name does not already end in pub.
        /// </summary>
        private void OnSavePublicKey(object sender, EventArgs args)
        {
            if (String.IsNullOrEmpty(txtOpenSsh.Buffer.Text))
            {
                UIManager.ShowErrorMessage(MsgResources.APrivateKeyMustBeGeneratedOrLoadedBeforeSaving);
                return;
            }

            string[] patterns = new string[]
            {
                "pub",
            };

            var filter = new FileFilter();
            Array.ForEach(patterns, ext => filter.AddPattern($"*.{ext}"));

            var dialog = new FileChooserDialog(String.Empty, UIManager.GetCurrentModalWindow(), FileChooserAction.Save,
                UIResources.lblCancel, ResponseType.Cancel,
                UIResources.lblSave, ResponseType.Accept)
            {
                Filter = filter
            };

            try
            {
                if (dialog.Run() == (int)ResponseType.Accept)
                {
                    if (string.IsNullOrEmpty(dialog.Filename))
                        return;

                    // A plain suffix test without a dot: "id_rsa.pub" and "keypub" are kept as
                    // they are, while through ChangeExtension "id_rsa" becomes "id_rsa.pub" and
                    // "key.txt" becomes "key.pub".
                    bool found = false;
                    foreach (var ext in patterns)
                    {
                        if (dialog.Filename.EndsWith(ext, StringComparison.CurrentCultureIgnoreCase))
                        {
                            found = true;
                            break;
                        }
                    }

                    File.WriteAllText(found ? dialog.Filename : System.IO.Path.ChangeExtension(dialog.Filename, "pub"), txtOpenSsh.Buffer.Text);
                    UIManager.ShowMessage(MsgResources.ThePublicKeyWasSuccessfulySaved);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the write is shown as a message; the chooser is destroyed
                // either way.
                UIManager.ShowErrorMessage(ex.Message);
            }
            finally
            {
                dialog.Destroy();
            }
        }

        /// <summary>
        /// Builds the private text before opening the file chooser, so validation and serialization
        /// errors appear first, then writes PrivateKeyText to a file ending in pri by the same
        /// naming rule as the public key.
        /// </summary>
        private void OnSavePrivateKey(object sender, EventArgs args)
        {
            if (!ValidateSaveParameters())
                return;

            var keyFormat = KeyFormat;

            // Reads the rounds spin button even for formats that ignore it; MakePrivateText
            // forwards it only to PKCS#8 and OpenSSH.
            var ret = MakePrivateText(keyFormat, (int)sbRounds.Value);
            if (ret != CompletionCode.Success)
            {
                UIManager.ShowErrorMessage(MsgResources.ThereWasAnErrorSavingTheKeyPleaseSeeLogs);
                LogManager.LogSilentError(KeyConverter.GetLogText(), true);
                return;
            }

            string[] patterns = new string[]
            {
                "pri",
            };

            var filter = new FileFilter();
            Array.ForEach(patterns, ext => filter.AddPattern($"*.{ext}"));

            var dialog = new FileChooserDialog(String.Empty, UIManager.GetCurrentModalWindow(), FileChooserAction.Save,
                UIResources.lblCancel, ResponseType.Cancel,
                UIResources.lblSave, ResponseType.Accept)
            {
                Filter = filter
            };

            try
            {
                if (dialog.Run() == (int)ResponseType.Accept)
                {
                    if (string.IsNullOrEmpty(dialog.Filename))
                        return;

                    bool found = false;
                    foreach (var ext in patterns)
                    {
                        if (dialog.Filename.EndsWith(ext, StringComparison.CurrentCultureIgnoreCase))
                        {
                            found = true;
                            break;
                        }
                    }

                    // Example: "mykey" is saved as "mykey.pri", while "mykey.pri" is kept
                    // unchanged.
                    File.WriteAllText(found ? dialog.Filename : System.IO.Path.ChangeExtension(dialog.Filename, "pri"), this.PrivateKeyText);
                    UIManager.ShowMessage(MsgResources.ThePrivateKeyWasSuccessfulySaved);
                }
            }
            catch (Exception ex)
            {
                UIManager.ShowErrorMessage(ex.Message);
            }
            finally
            {
                dialog.Destroy();
            }
        }
        #endregion
    }
}
