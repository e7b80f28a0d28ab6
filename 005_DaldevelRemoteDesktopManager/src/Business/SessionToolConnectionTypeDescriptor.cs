/*
 * Shared base for session, script and tool descriptors. Subclasses pass a name, type value and
 * icon to the constructor, and may then hide themselves, add installation-path entries or support
 * quick scripts. The type value stored in TypeValue is read back as a SessionToolConnectionType,
 * and the category, type ID and type matching are derived from it. ParseCommandLine lets
 * quick-script builders split a script path from its trailing arguments.
 */
using System;
using System.Collections.Generic;
using Daldevel.Drawing;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using System.Runtime.CompilerServices;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.Utils;

namespace Daldevel.RemoteDesktopManager.Business;

public abstract class SessionToolConnectionTypeDescriptor : BaseConnectionTypeDescriptor
{
    public bool CanExecuteStandalone { get; set; }

    public List<InstallationPathInfo> InstallationPathInfoList { get; } = new List<InstallationPathInfo>();

    public MacroScriptToolCategory Category
    {
        get
        {
            // Macro alone forms its own category. The nine types listed next count as Session, and
            // every other type, such as CommandLine, PsExec, WMI or Template, falls back to
            // System.
            if (ConnectionType == SessionToolConnectionType.Macro)
                return MacroScriptToolCategory.Macro;

            if (ConnectionType == SessionToolConnectionType.AutoIt ||
                ConnectionType == SessionToolConnectionType.AutoHotKey ||
                ConnectionType == SessionToolConnectionType.DatabaseQuery ||
                ConnectionType == SessionToolConnectionType.VBScript ||
                ConnectionType == SessionToolConnectionType.WASPPowerShell ||
                ConnectionType == SessionToolConnectionType.Jitbit ||
                ConnectionType == SessionToolConnectionType.AppleScript ||
                ConnectionType == SessionToolConnectionType.PowerShellLocal ||
                ConnectionType == SessionToolConnectionType.PowerShell)
                return MacroScriptToolCategory.Session;

            return MacroScriptToolCategory.System;
        }
    }

    public SessionToolConnectionType ConnectionType
    {
        get => (SessionToolConnectionType)TypeValue;
        protected set => TypeValue = value;
    }

    public MacroScriptToolVisibility DefaultVisibility { get; protected set; }

    public virtual string HelpDescription => "This entry is used to integrate a '" + Name + "' session/script/tool.";

    public override ImagePaletteType ImagePaletteType => ImagePaletteType.MacroScript;

    public virtual bool IsQuickScriptSupported => false;

    /// <summary>
    /// For example, PSExecSessionToolConnectionTypeDescriptor gives PSExec. The runtime type name
    /// is used, so each subclass gets its own ID.
    /// </summary>
    public override string NameID => GetType().Name.Replace("SessionToolConnectionTypeDescriptor", string.Empty);

    public override string TypeID => SessionToolTypeService.GetTypeID(ConnectionType, SubType);

    protected SessionToolConnectionTypeDescriptor(string name, SessionToolConnectionType connectionType, string svgName) : base(name, connectionType, null, null, svgName)
    {
        // These are defaults that a subclass constructor may override afterwards, as the PSExec,
        // WMI, WASP and remote PowerShell types do.
        CanExecuteStandalone = true;
        DefaultVisibility = MacroScriptToolVisibility.Visible;
    }

    public abstract BaseSessionToolRunner CreateRunner();

    public static SessionToolConnectionType ToSessionToolConnectionType(object connectionTypeValue)
    {
        // A null value is treated as CommandLine. Any other value is unboxed, and the cast throws
        // if the value is not a compatible boxed value.
        if (connectionTypeValue == null)
            return SessionToolConnectionType.CommandLine;

        return (SessionToolConnectionType)connectionTypeValue;
    }

    public virtual QuickScriptMessage GetQuickScriptMessage(Connection connection)
    {
        return null;
    }

    public bool IsOfType(SessionToolConnectionType connectionType, string connectionSubType)
    {
        // Sub-types match case-insensitively, and null counts as empty. For example, null matches
        // "" and "Abc" matches "ABC".
        return ConnectionType == connectionType && StringUtils.NullToEmpty(SubType).ToUpper() == StringUtils.NullToEmpty(connectionSubType).ToUpper();
    }

    public override bool IsOfType(object connectionType, string connectionSubType)
    {
        return ConnectionType == ToSessionToolConnectionType(connectionType) && StringUtils.NullToEmpty(SubType).ToUpper() == StringUtils.NullToEmpty(connectionSubType).ToUpper();
    }

    // c:/test.bat /test /test2    =>    commandLine = c:/test.bat ;   args = /test /test2

    protected bool ParseCommandLine(string extension, ref string commandLine, ref string args)
    {
        // Returns false, leaving both refs unchanged, for an empty extension or command line, or
        // when the extension is absent. Matching is ordinal, so .bat does not find .BAT.
        if (string.IsNullOrEmpty(extension)) return false;

        if (string.IsNullOrEmpty(commandLine))
            return false;

        if (!extension.StartsWith("."))
            extension = "." + extension;

        var pos = commandLine.IndexOf(extension, StringComparison.Ordinal);

        if (pos == -1)
            return false;

        var extensionCaps = extension.Length;

        // The arguments are everything after the first match of the extension. For example, in
        // "C:\a b.bat" -x the remaining text is a quote followed by -x, which becomes -x once the
        // quote and spaces are removed.
        args = commandLine.Substring(pos + extensionCaps, commandLine.Length - pos - extensionCaps).Trim();

        if (args.StartsWith("\""))
            args = args.Substring(1, args.Length - 1).Trim();

        // A leading quote is skipped, so the returned path ends exactly at the extension and
        // carries no quotes, e.g. C:\a b.bat.
        var start = commandLine.StartsWith("\"") ? 1 : 0;
        commandLine = commandLine.Substring(start, pos + extensionCaps - start);

        return true;
    }
}
