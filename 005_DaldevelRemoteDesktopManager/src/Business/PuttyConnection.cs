using System;
using System.Collections.Generic;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.Connections.Attributes;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of putty entries, kept on the entry.
    /// </summary>
    public class PuttyConnection
    {
        public string CachedSessionHost { get; set; }

        public string Domain { get; set; }

        public string Host { get; set; }

        public string LoginName { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string Password { get; set; }

        public int Port { get; set; }

        [SensitiveProperty(SensitivePropertyType.Normal)]
        public string PrivateKeyData { get; set; }

        public string PrivateKeyFileName { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string PrivateKeyPassPhrase { get; set; }

        public bool PrivateKeyPromptForPassPhrase { get; set; }

        public PrivateKeyType PrivateKeyType { get; set; }

        public PuttyProtocolType ProtocolType { get; set; }

        public string ProxyCredentialConnectionID { get; set; }

        public string ProxyDomain { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string ProxyPassword { get; set; }

        public string ProxyUserName { get; set; }

        public string[] Scripting { get; set; }

        public int ScriptingDelay { get; set; }

        public bool ScriptingEnterAfterCommand { get; set; }

        public string[] ScriptingMore { get; set; }

        public string SessionHost { get; set; }

        public string SessionLoginName { get; set; }

        public string SessionName { get; set; }

        [SensitiveProperty(SensitivePropertyType.Password)]
        public string SessionPassword { get; set; }

        public int SessionPort { get; set; }

        public bool UseSession { get; set; }

        public bool AlwaysAskForPassword { get; set; }

        public TelnetAutoWrapMode AutoWrap { get; set; }

        public TelnetBackspaceSequence BackspaceSequence { get; set; }

        public TelnetCursorKeyMode CursorKeyMode { get; set; }

        public string FontName { get; set; }

        public int FontSize { get; set; }

        public bool ForceNonDestructiveBackspace { get; set; }

        public TelnetFunctionKeysMode FunctionKeysMode { get; set; }

        public int HistoryMaxLength { get; set; }

        public TelnetHomeEndKeysMode HomeEndKeysMode { get; set; }

        public bool ImplicitCarriageReturnInLineFeed { get; set; }

        public InternetProtocol InternetProtocol { get; set; }

        public int KeepAliveInterval { get; set; }

        public bool LocalEcho { get; set; }

        public string[] PortFowardingArray { get; set; }

        public int ProxyPort { get; set; }

        public TelnetProxyType ProxyType { get; set; }

        public string ProxyUrl { get; set; }

        public string RecordingFileName { get; set; }

        public TelnetRecordingMode RecordingMode { get; set; }

        public string TelnetEncoding { get; set; }

        public string TerminalName { get; set; }

        public bool UseProxy { get; set; }

        public bool Verbose { get; set; }

        public DataPrivateKey ToPrivateKey()
        {
            return new DataPrivateKey
            {
                PrivateKeyData = PrivateKeyData,
                PrivateKeyFileName = PrivateKeyFileName,
                PrivateKeyPassPhrase = PrivateKeyPassPhrase,
                PrivateKeyPromptForPassPhrase = PrivateKeyPromptForPassPhrase,
                PrivateKeyType = PrivateKeyType
            };
        }

        public void SetPrivateKey(DataPrivateKey dataPrivateKey)
        {
            if (dataPrivateKey == null)
            {
                return;
            }

            PrivateKeyData = dataPrivateKey.PrivateKeyData;
            PrivateKeyFileName = dataPrivateKey.PrivateKeyFileName;
            PrivateKeyPassPhrase = dataPrivateKey.PrivateKeyPassPhrase;
            PrivateKeyPromptForPassPhrase = dataPrivateKey.PrivateKeyPromptForPassPhrase;
            PrivateKeyType = dataPrivateKey.PrivateKeyType;
        }
    }
}
