/*
 * Builds and launches per-connection session tools such as inventory reports, terminal sessions,
 * ping, traceroute and Wake-on-LAN, and decides which tools a connection shows. A built-in list of
 * native tools, each with a default visibility, is filled on first read. A list of add-ons grows
 * as they are registered. Visibility checks weigh the user's option entry for a tool, the built-in
 * default and the connection's operating system. Each launch first passes the connection through
 * PrepareConnection, which resolves it, handles the command line and an optional VPN, and can fill
 * the Tools.Prepared* credentials; a null result makes the caller stop. Intel AMT connections use
 * their own path that fills the main and KVM credentials from a chosen source, prompting the user
 * where that source needs it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using static Daldevel.RemoteDesktopManager.Extensions;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.RemoteDesktopManager.Forms;
using Daldevel.RemoteDesktopManager.Business.Options;

using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Managers
{
  using static Daldevel.RemoteDesktopManager.Kernel.Kernel;
  public static class SessionToolManager
  {
    /// <summary>
    /// Tool ids. GetSessionTool matches them against SessionTool.ID by exact, case-sensitive string
    /// equality, so the literal values matter, not the constant names.
    /// </summary>
    public const string NativeSessionToolComputerManagement = "COMPUTER_MANAGEMENT";
    public const string NativeSessionToolContinuousPing = "CONTINIOUS_PING";
    public const string NativeSessionToolEventViewer = "EVENTVIEWER";
    public const string NativeSessionToolInventoryReport = "INVENTORY_REPORT";
    public const string NativeSessionToolNetStat = "NETSTAT";
    public const string NativeSessionToolPing = "SINGLE_PING";
    public const string NativeSessionToolPortScan = "SINGLE_PORT_SCAN";
    public const string NativeSessionToolServerHomePage = "SERVER_HOME_PAGE";
    public const string NativeSessionToolServerRemoteManagement = "SERVER_REMOTE_MANAGEMENT";
    public const string NativeSessionToolSNMPReport = "SNMP_REPORT";
    public const string NativeSessionToolTerminalSessions = "TERMINAL_SESSIONS";
    public const string NativeSessionToolTraceRoute = "TRACE_ROUTE";
    public const string NativeSessionToolWakeOnLan = "WOL";
    public const string NativeSessionToolWindowsServices = "WINDOWS_SERVICES";
    /// <summary>
    /// This id is never added in InitializeSessionTools, so GetSessionTool finds nothing for it,
    /// and GetDefaultVisibility returns All for it.
    /// </summary>
    public const string ThirdPartySessionToolIntelAmt = "INTEL_AMT";

    /// <summary>
    /// Filled only by RegisterAddOn, and nothing here removes entries. There is no duplicate check,
    /// so an add-on registered twice appears twice.
    /// </summary>
    private static readonly List<ISessionToolAddOn> sessionToolAddOns = new List<ISessionToolAddOn>();
    /// <summary>
    /// Empty until the SessionTools getter first runs InitializeSessionTools.
    /// </summary>
    private static readonly List<SessionTool> sessionTools = new List<SessionTool>();

    /// <summary>
    /// Returns a new array on each read, so callers cannot add to or remove from the shared list.
    /// </summary>
    public static ISessionToolAddOn[] SessionToolAddOns => sessionToolAddOns.ToArray();

    public static SessionTool[] SessionTools
    {
      get
      {
        // An empty list means the tools have not been built yet. The list is only filled here, so
        // later reads skip initialization and just copy it.
        if (sessionTools.Count == 0)
        {
          InitializeSessionTools();
        }

        return sessionTools.ToArray();
      }
    }

    /// <summary>
    /// Returns the built-in default for a native tool id. An unknown id, or the Intel AMT id that
    /// is not in the built-in list, falls back to All.
    /// </summary>
    public static MacroScriptToolVisibility GetDefaultVisibility(string id)
    {
      SessionTool sessionTool = GetSessionTool(id);

      if (sessionTool == null)
      {
        return MacroScriptToolVisibility.All;
      }

      return sessionTool.DefaultVisibility;
    }

    /// <summary>
    /// True only for a session-script connection whose tool type is MacroScript. A null connection
    /// gives false instead of throwing.
    /// </summary>
    public static bool IsMacro(Connection connection)
    {
      if (connection == null)
      {
        return false;
      }

      return connection.ConnectionType == ConnectionType.SessionScript && (connection.Tools.ConnectionType == SessionToolConnectionType.MacroScript );
    }

    /// <summary>
    /// Wider than IsMacro: it also accepts the script types and Wake_On_Lan, but only when the
    /// outer connection type is SessionScript.
    /// </summary>
    public static bool IsMacroOrScriptOnly(Connection connection)
    {
      if (connection == null)
      {
        return false;
      }

      return connection.ConnectionType == ConnectionType.SessionScript && (connection.Tools.ConnectionType == SessionToolConnectionType.MacroScript 
       || connection.Tools.ConnectionType == SessionToolConnectionType.VBScript || connection.Tools.ConnectionType == SessionToolConnectionType.JavaScript
       || connection.Tools.ConnectionType == SessionToolConnectionType.Powershell || connection.Tools.ConnectionType == SessionToolConnectionType.PowershellCore || connection.Tools.ConnectionType == SessionToolConnectionType.Wake_On_Lan
       || connection.Tools.ConnectionType == SessionToolConnectionType.PuppetScriptBlock || connection.Tools.ConnectionType == SessionToolConnectionType.PuppetManifest );
    }

    public static bool IsMacroScriptTool(Connection connection)
    {
      return ConnectionDefinitionService.IsSessionScriptToolType(connection, true);
    }

    /// <summary>
    /// Resolves visibility in three steps: the user's option entry, then the built-in default, then
    /// the connection's OS. For example, COMPUTER_MANAGEMENT with a visible option entry gets
    /// Windows and so returns IsWindowsOrUnknown. The same id with a non-visible entry gets Hidden
    /// and returns false. SNMP_REPORT with no entry keeps its Hidden default and returns false. An
    /// id that is neither an option nor a built-in tool returns true.
    /// </summary>
    public static bool IsNativeSessionToolVisible(Connection connection, string id)
    {
      if (connection == null)
      {
        return false;
      }

      // An empty or null id counts as visible. A null connection, checked just before, counts as
      // hidden.
      if (string.IsNullOrEmpty(id))
      {
        return true;
      }

      OptionSessionTool optionSessionTool = OptionService.Options.FindSessionTool(id);
      // None marks "not decided yet". It survives only when there is no option entry, which sends
      // control to the built-in lookup below.
      MacroScriptToolVisibility visibility = MacroScriptToolVisibility.None;

      if (optionSessionTool != null)
      {
        // A tool with an option entry uses its built-in default visibility when it is marked
        // visible (a Hidden default then counts as All), and Hidden otherwise. For an id with no
        // built-in tool, GetDefaultVisibility returns All.
        visibility = optionSessionTool.Visible ? SessionToolManager.GetDefaultVisibility(id) : MacroScriptToolVisibility.Hidden;
        if (optionSessionTool.Visible && visibility == MacroScriptToolVisibility.Hidden)
        {
          visibility = MacroScriptToolVisibility.All;
        }
      }

      if (visibility == MacroScriptToolVisibility.None)
      {
        SessionTool sessionTool = GetSessionTool(id);

        if (sessionTool == null)
        {
          // An id with neither an option entry nor a built-in tool is shown.
          return true;
        }

        visibility = sessionTool.DefaultVisibility;
      }

      // Mac_Linux accepts either Mac or Linux. Any value without a case returns true.
      switch (visibility)
      {
        case MacroScriptToolVisibility.All:
          return true;
        case MacroScriptToolVisibility.Hidden:
          return false;
        case MacroScriptToolVisibility.Windows:
          return connection.IsWindowsOrUnknown;
        case MacroScriptToolVisibility.Mac:
          return connection.IsMac;
        case MacroScriptToolVisibility.Linux:
          return connection.IsLinux;
        case MacroScriptToolVisibility.Mac_Linux:
          return connection.IsMac || connection.IsLinux;
        default:
          return true;
      }
    }

    /// <summary>
    /// Visibility for a session tool that is itself a connection. The tool connection's own
    /// Tools.Visibility wins unless it is None, in which case SessionToolTypeService supplies the
    /// default for its type. Either connection being null gives false.
    /// </summary>
    public static bool IsSessionToolVisible(Connection connection, Connection sessionToolConnection)
    {
      if (connection == null || sessionToolConnection == null)
      {
        return false;
      }

      var visibility = sessionToolConnection.Tools.Visibility;

      if (visibility == MacroScriptToolVisibility.None)
      {
        visibility = SessionToolTypeService.GetDefaultVisibility(sessionToolConnection);
      }

      // Unlike IsNativeSessionToolVisible, there is no Mac_Linux case here, so that value reaches
      // default and returns true.
      switch (visibility)
      {
        case MacroScriptToolVisibility.All:
          return true;
        case MacroScriptToolVisibility.Hidden:
          return false;
        case MacroScriptToolVisibility.Windows:
          return connection.IsWindowsOrUnknown;
        case MacroScriptToolVisibility.Mac:
          return connection.IsMac;
        case MacroScriptToolVisibility.Linux:
          return connection.IsLinux;
        default:
          return true;
      }
    }

    /// <summary>
    /// An empty id is hidden. A tool with no option entry is visible, and one with an entry follows
    /// that entry's Visible flag.
    /// </summary>
    public static bool IsThirdPartyToolVisible(string id)
    {
      if (string.IsNullOrEmpty(id))
      {
        return false;
      }

      OptionSessionTool sessionTool = OptionService.Options.FindSessionTool(id);
      return sessionTool == null || sessionTool.Visible;
    }

    /// <summary>
    /// Opens an inventory report for the current connection, using the tool credentials filled by
    /// PrepareConnection with applyCredentials true. A null source, a null current connection or a
    /// failed preparation does nothing.
    /// </summary>
    public static void OpenInventoryReport(IConnectionSource source)
    {
      if (source == null || source.CurrentConnection == null)
      {
        return;
      }

      Connection connection = PrepareConnection(source.CurrentConnection, true);

      if (connection == null)
      {
        return;
      }

      string userName = DomainService.GetUserFullName(connection.Tools.PreparedDomain, connection.Tools.PreparedUserName);
      string domain = connection.Tools.PreparedDomain;
      string password = connection.Tools.PreparedPassword;

      // The test is on the combined name returned by GetUserFullName. On fallback only the user
      // name and password switch to the host values. The domain variable keeps the prepared tool
      // domain, although the host domain is used to build the new full name.
      if (string.IsNullOrEmpty(userName))
      {
        userName = DomainService.GetUserFullName(connection.HostDomain, connection.HostUserName);
        password = connection.HostPassword;
      }

      // The report is opened as non-dynamic, with the source connection's ID passed in as its
      // parent ID.
      StartInventoryReport(connection.Name, connection.Host, userName, domain, password, connection.ID.ToString(), false, connection.RemoteCommand);
    }

    public static void OpenTerminalSessions(IConnectionSource source)
    {
      if (source == null || source.CurrentConnection == null)
      {
        return;
      }

      // Acts only when one connection is current. With several selected, nothing is opened.
      if (source.CurrentConnections.Length <= 1)
      {
        Connection connection = PrepareConnection(source.CurrentConnection, true);

        if (connection == null)
        {
          return;
        }

        string host = connection.Host;
        string domain = connection.Tools.PreparedDomain;
        string userName = connection.Tools.PreparedUserName;
        string password = connection.Tools.PreparedPassword;

        // All three values switch to the host credentials together when the prepared tool user
        // name is empty, so a tool password is never paired with a host user name.
        if (string.IsNullOrEmpty(userName))
        {
          userName = connection.HostUserName;
          domain = connection.HostDomain;
          password = connection.HostPassword;
        }

        UIService.ShowEmbeddedTerminalSessions(connection, host, domain, userName, password);
      }
    }

    /// <summary>
    /// Runs once per selected connection. ping true with continuousPing false runs "ping -c 4
    /// host". ping true with continuousPing true runs "ping host". ping false runs "traceroute
    /// host", and continuousPing is then ignored. For host01 and a single ping, the command is
    /// "ping -c 4 host01".
    /// </summary>
    public static void Ping(IConnectionSource source, bool ping, bool continuousPing)
    {
      if (source == null || source.CurrentConnection == null)
      {
        return;
      }

      foreach (Connection connection in source.CurrentConnections)
      {
        // Only the domain part of the credentials is resolved before preparation.
        // PrepareConnection is then called with applyCredentials false, because ping and
        // traceroute take no login.
        CredentialTypeManager.PrepareCredentialsDomainOnly(connection, connection.CredentialConnectionID);

        Connection preparedConnection = PrepareConnection(connection, false);

        // The raw host must be non-empty, and the prepared host, after variables are resolved,
        // must pass IsSafeHost before it is put into the script text.
        if (preparedConnection != null && !string.IsNullOrEmpty(connection.Host) && IsSafeHost(preparedConnection.Host))
        {
          string cmd = ping ? "ping" : "traceroute";
          StringBuilder cmdArgs = new StringBuilder();
          if (ping && !continuousPing)
            cmdArgs.Append("-c 4 ");
          cmdArgs.Append(preparedConnection.Host);
          StartExecutable(cmd, cmdArgs.ToString(), true);
        }
      }
    }

    /// <summary>
    /// Changes the connection in place. In legacy command-prompt mode "ipconfig" becomes "cmd /k
    /// ipconfig", and running this twice on the same object adds the prefix twice. It returns false
    /// only for a null connection.
    /// </summary>
    public static bool PrepareCommandLine(Connection connection)
    {
      if (connection == null)
      {
        return false;
      }

      if (connection.Cmd.ExecutionMode == CommandLineExecutionMode.CommandPromptLegacy)
      {
        connection.CommandLine = "cmd /k " + connection.CommandLine;
      }

      return true;
    }

    /// <summary>
    /// Fixed order: resolve the connection, adjust its command line, open the VPN if asked, then
    /// optionally fill credentials. Any step that fails returns null, and every launch method
    /// treats null as "abort". The VPN step can stop here when the user declines to continue
    /// without it.
    /// </summary>
    public static Connection PrepareConnection(Connection connection, bool applyCredentials)
    {
      if (connection == null)
      {
        return null;
      }

      Connection preparedConnection = ConnectionService.Prepare(connection, applyCredentials, true, true, true, true, false, CredentialResolveMode.ResolveVariable);

      if (!PrepareCommandLine(preparedConnection))
      {
        return null;
      }

      if (!PrepareVPN(preparedConnection))
      {
        return null;
      }

      if (applyCredentials)
      {
        if (!PrepareCredentials(preparedConnection))
        {
          return null;
        }
      }

      return preparedConnection;
    }

    /// <summary>
    /// Fills Tools.PreparedUserName, PreparedDomain and PreparedPassword from the chosen source.
    /// With an empty host it changes nothing and still returns true. It returns false only for a
    /// null connection or a cancelled prompt. originalConnectionID is read only for HostCredential,
    /// and usernameFormatOverride only shapes the final user name.
    /// </summary>
    public static bool PrepareCredentials(Connection connection, ToolCredentialSource? source = null, ConnectionUserNameFormat usernameFormatOverride = ConnectionUserNameFormat.Default, string originalConnectionID = "")
    {
      if (connection == null)
      {
        return false;
      }

      string host = connection.Host;

      if (!string.IsNullOrEmpty(host))
      {
        string userName = null;
        string domain = null;
        string password = null;
        string associatedEmail = connection.MetaInformation.AssociatedEmail;
        string upn = connection.MetaInformation.UPN;

        if (source.HasValue)
        {
          switch (source.Value)
          {
            case ToolCredentialSource.ConnectionLogin:
              // If the user cancels the prompt, the whole preparation fails.
              if (connection.Tools.PromptForCredentials && !PromptForToolCredentials(connection.Tools, connection.Tools))
              {
                return false;
              }

              // The tool login is taken only when both user name and password are set. Otherwise
              // all three values stay null.
              if (!string.IsNullOrEmpty(connection.Tools.UserName) && !string.IsNullOrEmpty(connection.Tools.Password))
              {
                userName = connection.Tools.UserName;
                domain = connection.Tools.Domain;
                password = connection.Tools.Password;
              }
              break;
            case ToolCredentialSource.YourDefaultPersonalCredential:
              var yourDefaultResolver = TemplateService.ResolveMyDefaultCredentials();

              userName = yourDefaultResolver.UserName;
              domain = yourDefaultResolver.Domain;
              password = yourDefaultResolver.Password;
              break;
            case ToolCredentialSource.HostCredential:
              // Host credentials are read from a separately prepared connection with the host
              // override applied.
              Connection connectionClone = ConnectionService.Prepare(connection, true, false, false, true, true, false, CredentialResolveMode.ResolveVariable);


              // With an original connection ID, the override comes from that stored connection
              // rather than from this one's own host override.
              if (!string.IsNullOrEmpty(originalConnectionID))
              {
                var hostConnection = EngineCurrencyManager.DataSourceEngine.FindConnection(originalConnectionID);
                var overrideConnection = ConnectionOverrideService.GetConnectionOverride(hostConnection, OverrideMode.Host);
                connectionClone.ApplyOverride(overrideConnection, true);
              }
              else
              {
                ConnectionOverrideService.ApplyOverride(connectionClone, OverrideMode.Host, true);
              }

              userName = connectionClone.HostUserName;
              domain = connectionClone.HostDomain;
              password = connectionClone.HostPassword;
              break;
            case ToolCredentialSource.CredentialFromConnection:
              // The type and subtype are changed on the clone, and credential resolution writes
              // into the clone's Tools fields, which are read back below.
              Connection hostCredentialCloned = connection.Clone(false, false);
              hostCredentialCloned.ConnectionType = ConnectionType.Firefox;
              hostCredentialCloned.ConnectionSubType = null;

              // Make sure we use the connection pointed by the virtual connection
              hostCredentialCloned.PersonalConnectionID = hostCredentialCloned.Tools.PersonalConnectionID;
              hostCredentialCloned.CredentialDynamicDescription = hostCredentialCloned.Tools.CredentialDynamicDescription;
              hostCredentialCloned.CredentialDynamicValue = hostCredentialCloned.Tools.CredentialDynamicValue;
              hostCredentialCloned.CredentialConnectionID = hostCredentialCloned.Tools.CredentialConnectionID;
              hostCredentialCloned.CredentialConnectionGroup = hostCredentialCloned.Tools.CredentialConnectionGroup;

              CredentialTypeManager.PrepareCredentials(hostCredentialCloned, hostCredentialCloned.Tools.CredentialConnectionID, CredentialRepositoryDestination.Temporary, null, CredentialResolveMode.ResolveVariable);

              userName = hostCredentialCloned.Tools.UserName;
              domain = hostCredentialCloned.Tools.Domain;

              Connection connectionComingFrom = EngineCurrencyManager.DataSourceEngine.FindConnection(hostCredentialCloned.Tools.CredentialConnectionID);
              // The resolved password is used only when the credential connection is not found or
              // allows password variables. Otherwise the password stays null while the user name
              // and domain are still taken.
              if (connectionComingFrom == null || connectionComingFrom.AllowPasswordVariable)
              {
                password = hostCredentialCloned.Tools.Password;
              }
              // When the credential connection is found, its associated email and UPN replace the
              // ones from this connection before ReplaceDomain formats the user name.
              var conn = EngineCurrencyManager.DataSourceEngine.FindConnection(hostCredentialCloned.Tools.CredentialConnectionID);
              if (conn != null)
              {
                associatedEmail = conn.MetaInformation.AssociatedEmail;
                upn = conn.MetaInformation.UPN;
              }
              break;
            case ToolCredentialSource.CredentialFromPersonalConnection:
              // Same steps as CredentialFromConnection, but the credentials resolve through
              // Tools.PersonalConnectionID, and the virtual-connection fields are not copied
              // across first.
              Connection personalCredentialCloned = connection.Clone(false, false);
              personalCredentialCloned.ConnectionType = ConnectionType.Firefox;
              personalCredentialCloned.ConnectionSubType = null;

              CredentialTypeManager.PrepareCredentials(personalCredentialCloned, personalCredentialCloned.Tools.PersonalConnectionID, CredentialRepositoryDestination.Temporary, null, CredentialResolveMode.ResolveVariable);

              userName = personalCredentialCloned.Tools.UserName;
              domain = personalCredentialCloned.Tools.Domain;

              Connection pc = EngineCurrencyManager.DataSourceEngine.FindConnection(personalCredentialCloned.Tools.PersonalConnectionID);
              if (pc == null || pc.AllowPasswordVariable)
              {
                password = personalCredentialCloned.Tools.Password;
              }
              var conn1 = EngineCurrencyManager.DataSourceEngine.FindConnection(personalCredentialCloned.Tools.PersonalConnectionID);
              if (conn1 != null)
              {
                associatedEmail = conn1.MetaInformation.AssociatedEmail;
                upn = conn1.MetaInformation.UPN;
              }
              break;
            default:
              break;
          }
        }

        // The user name is formatted from the domain, email and UPN gathered above. The domain and
        // password are stored exactly as resolved.
        connection.Tools.PreparedUserName = DomainManager.ReplaceDomain(userName, domain, associatedEmail, upn, usernameFormatOverride);
        connection.Tools.PreparedDomain = domain;
        connection.Tools.PreparedPassword = password;
      }

      return true;
    }

    /// <summary>
    /// Works on a clone with variables applied, so the caller's connection is not altered. There
    /// are three branches. An IntelAMT-type connection fills either its KVM or its main
    /// credentials. Another type asking for KVM with its own KVM source fills only the KVM fields.
    /// Otherwise the main fields are filled, and KVM copies them when set to SameAsMainTab. A
    /// cancelled prompt returns null.
    /// </summary>
    public static Connection PrepareIntelAMTConnection(Connection connection, bool kvm = false)
    {
      if (connection == null)
      {
        return null;
      }

      Connection preparedConnection = connection.Clone(true, false);

      preparedConnection = VariableManager.ApplyVariables(false, false, preparedConnection);

      if (preparedConnection.ConnectionType == ConnectionType.IntelAMT)
      {
        if (kvm)
        {
          // For an IntelAMT connection the KVM login is the connection's own Intel user name and
          // password, after the full PrepareConnection path.
          preparedConnection = PrepareConnection(preparedConnection, true);
          if (preparedConnection == null)
          {
            return null;
          }
          preparedConnection.Tools.IntelAMTKVMUserName = preparedConnection.Intel.Username;
          preparedConnection.Tools.IntelAMTKVMPassword = preparedConnection.Intel.Password;
        }
        else
        {
          switch (preparedConnection.Tools.IntelAMTCredentialSource.ToCredentialSource())
          {
            case CredentialSourceMode.Manual:
              // Manual prompts only when the prompt flag is set. Otherwise the stored AMT values
              // are used unchanged.
              if (preparedConnection.Tools.IntelAMTPromptForCredentials && !PromptForIntelAMTCredentials(preparedConnection.Tools, preparedConnection.Tools))
              {
                return null;
              }
              break;
            case CredentialSourceMode.UseHostCredential:
              preparedConnection.Tools.IntelAMTUserName = preparedConnection.HostUserName;
              preparedConnection.Tools.IntelAMTPassword = preparedConnection.HostPassword;

              // In this branch the host credentials are accepted only if both parts are present.
              // Otherwise the user is prompted, and cancelling aborts.
              if ((string.IsNullOrEmpty(preparedConnection.Tools.IntelAMTUserName) || string.IsNullOrEmpty(preparedConnection.Tools.IntelAMTPassword))
                && !PromptForIntelAMTCredentials(preparedConnection.Tools, preparedConnection.Tools))
              {
                return null;
              }
              break;
            case CredentialSourceMode.DefinedInLinkedDataSource:
              var hostCredentialCloned = preparedConnection.Clone(false, false);
              hostCredentialCloned.ConnectionType = ConnectionType.Firefox;
              hostCredentialCloned.ConnectionSubType = null;
              // The linked credential connection is resolved into the clone's host fields, which
              // are copied into the AMT fields.
              CredentialTypeManager.PrepareCredentials(hostCredentialCloned, hostCredentialCloned.Tools.IntelAMTCredentialConnectionID, CredentialRepositoryDestination.Connection, null, CredentialResolveMode.ResolveVariable);

              preparedConnection.Tools.IntelAMTUserName = hostCredentialCloned.HostUserName;
              preparedConnection.Tools.IntelAMTPassword = hostCredentialCloned.HostPassword;

              break;
            case CredentialSourceMode.UseYourDefaultPersonalCredential:
              var yourDefaultResolver = TemplateService.ResolveMyDefaultCredentials();

              preparedConnection.Tools.IntelAMTUserName = yourDefaultResolver.UserName;
              preparedConnection.Tools.IntelAMTPassword = yourDefaultResolver.Password;
              break;
            case CredentialSourceMode.PromptAtEachLogin:
              // Always prompts, regardless of any stored AMT values.
              if (!PromptForIntelAMTCredentials(preparedConnection.Tools, preparedConnection.Tools))
              {
                return null;
              }
              break;
            default:
              break;
          }
        }
      }
      else
      {
        // SameAsMainTab is excluded here and handled after the main-tab switch below, so it copies
        // the main credentials once they are resolved.
        if (kvm && preparedConnection.Tools.IntelAMTKVMCredentialSource != ToolCredentialSource.SameAsMainTab)
        {
          switch (preparedConnection.Tools.IntelAMTKVMCredentialSource.ToCredentialSource())
          {
            case CredentialSourceMode.Manual:
              // The kvm flag makes the prompt write only the KVM password, leaving the KVM user
              // name as stored.
              if (preparedConnection.Tools.IntelAMTKVMPromptForPassword && !PromptForIntelAMTCredentials(preparedConnection.Tools, preparedConnection.Tools, true))
              {
                return null;
              }
              break;
            case CredentialSourceMode.UseHostCredential:
              // Unlike the IntelAMT-type branch, empty host credentials are copied as they are,
              // with no prompt.
              preparedConnection.Tools.IntelAMTKVMUserName = preparedConnection.HostUserName;
              preparedConnection.Tools.IntelAMTKVMPassword = preparedConnection.HostPassword;
              break;
            case CredentialSourceMode.DefinedInLinkedDataSource:
              var hostCredentialCloned = preparedConnection.Clone(false, false);
              hostCredentialCloned.ConnectionType = ConnectionType.Firefox;
              hostCredentialCloned.ConnectionSubType = null;
              CredentialTypeManager.PrepareCredentials(hostCredentialCloned, hostCredentialCloned.Tools.IntelAMTKVMCredentialConnectionID, CredentialRepositoryDestination.Connection, null, CredentialResolveMode.ResolveVariable);

              preparedConnection.Tools.IntelAMTKVMUserName = hostCredentialCloned.HostUserName;
              preparedConnection.Tools.IntelAMTKVMPassword = hostCredentialCloned.HostPassword;

              break;
            case CredentialSourceMode.UseYourDefaultPersonalCredential:
              var yourDefaultResolver = TemplateService.ResolveMyDefaultCredentials();

              preparedConnection.Tools.IntelAMTKVMUserName = yourDefaultResolver.UserName;
              preparedConnection.Tools.IntelAMTKVMPassword = yourDefaultResolver.Password;

              break;
            case CredentialSourceMode.PromptAtEachLogin:
              if (!PromptForIntelAMTCredentials(preparedConnection.Tools, preparedConnection.Tools, true))
              {
                return null;
              }
              break;
            default:
              break;
          }
        }
        else
        {
          // Main-tab credentials, used when kvm is false or the KVM source is SameAsMainTab.
          switch (preparedConnection.Tools.IntelAMTCredentialSource.ToCredentialSource())
          {
            case CredentialSourceMode.Manual:
              if (preparedConnection.Tools.IntelAMTPromptForCredentials && !PromptForIntelAMTCredentials(preparedConnection.Tools, preparedConnection.Tools))
              {
                return null;
              }
              break;
            case CredentialSourceMode.UseHostCredential:
              preparedConnection.Tools.IntelAMTUserName = preparedConnection.HostUserName;
              preparedConnection.Tools.IntelAMTPassword = preparedConnection.HostPassword;
              break;
            case CredentialSourceMode.DefinedInLinkedDataSource:
              var hostCredentialCloned = preparedConnection.Clone(false, false);
              hostCredentialCloned.ConnectionType = ConnectionType.Firefox;
              hostCredentialCloned.ConnectionSubType = null;
              CredentialTypeManager.PrepareCredentials(hostCredentialCloned, hostCredentialCloned.Tools.IntelAMTCredentialConnectionID, CredentialRepositoryDestination.Connection, null, CredentialResolveMode.ResolveVariable);

              preparedConnection.Tools.IntelAMTUserName = hostCredentialCloned.HostUserName;
              preparedConnection.Tools.IntelAMTPassword = hostCredentialCloned.HostPassword;

              break;
            case CredentialSourceMode.UseYourDefaultPersonalCredential:
              var yourDefaultResolver = TemplateService.ResolveMyDefaultCredentials();

              preparedConnection.Tools.IntelAMTUserName = yourDefaultResolver.UserName;
              preparedConnection.Tools.IntelAMTPassword = yourDefaultResolver.Password;

              break;
            case CredentialSourceMode.PromptAtEachLogin:
              if (!PromptForIntelAMTCredentials(preparedConnection.Tools, preparedConnection.Tools))
              {
                return null;
              }
              break;
            default:
              break;
          }

          // Runs after the switch so that prompted, host or linked values are already in the main
          // fields when copied.
          if (kvm && preparedConnection.Tools.IntelAMTKVMCredentialSource == ToolCredentialSource.SameAsMainTab)
          {
            preparedConnection.Tools.IntelAMTKVMUserName = preparedConnection.Tools.IntelAMTUserName;
            preparedConnection.Tools.IntelAMTKVMPassword = preparedConnection.Tools.IntelAMTPassword;
          }
        }
      }

      return preparedConnection;
    }

    /// <summary>
    /// Returns true when no VPN is requested or it opens. If opening fails, the user chooses: No
    /// returns false, and Yes continues without the VPN.
    /// </summary>
    public static bool PrepareVPN(Connection connection)
    {
      if (connection == null)
      {
        return false;
      }

      if (!connection.Tools.OpenVPNBeforeExecutingTool)
      {
        return true;
      }

      VpnResult result = VPNService.OpenVPN(connection);

      if (result == null || !result.Opened)
      {
        string message = LocalizationService.UnableToOpenVPNContinue;

        // SecureCRT, SecureCRT with SFTP and Minimized VPN applications switch the question to the
        // communication-session text. Other applications keep the VPN text.
        if (connection.VPN.Application == VPNApplication.SecureCRT || connection.VPN.Application == VPNApplication.SecureCRTWithSFTP)
        {
          message = LocalizationService.UnableToOpenCommunicationSessionContinue;
        }

        if (connection.VPN.Application == VPNApplication.SecureCRT || connection.VPN.Application == VPNApplication.Minimized)
        {
          message = LocalizationService.UnableToOpenCommunicationSessionContinue;
        }

        if (UIService.ShowYesNoQuestionMessage(message) == System.Windows.Forms.DialogResult.No)
        {
          return false;
        }
      }

      return true;
    }

    public static void ProcessExecuteScriptMode(ExecuteMacroScriptMode mode)
    {
    }

    /// <summary>
    /// Shows a login dialog and writes the result into destination, which defaults to source when
    /// null. A null source, a null result or a cancel returns false and writes nothing.
    /// </summary>
    public static bool PromptForIntelAMTCredentials(ToolConnection source, ToolConnection destination, bool kvm = false)
    {
      if (source == null)
      {
        return false;
      }

      if (destination == null)
      {
        destination = source;
      }

      // For KVM the dialog starts with a null user name, and only the password is stored
      // afterwards. Otherwise it starts with an empty user name, and both values are stored.
      string userName = kvm ? null : string.Empty;
      IUserLoginResult result = UIService.ShowLoginUsernamePassword(userName, string.Empty, UIResources.FrmIntelAMTLogin_WizardTitle, null, true);

      if (result == null || result.Cancel)
      {
        return false;
      }
      
      if (kvm)
      {
        destination.IntelAMTKVMPassword = result.Password;
      }
      else
      {
        destination.IntelAMTUserName = result.UserName;
        destination.IntelAMTPassword = result.Password;
      }

      return true;
    }

    public static bool PromptForToolCredentials(ToolConnection toolConnection, ToolConnection destination)
    {
      return true;
    }

    /// <summary>
    /// Add-ons that are null or have an empty AddOnID are silently ignored.
    /// </summary>
    public static void RegisterAddOn(ISessionToolAddOn sessionToolAddOn)
    {
      if (sessionToolAddOn == null || sessionToolAddOn.AddOnID == Guid.Empty)
      {
        return;
      }

      sessionToolAddOns.Add(sessionToolAddOn);
    }

    /// <summary>
    /// Creates a dynamic inventory-report connection and opens it. An empty host does nothing.
    /// remoteCommand must not be null, since Clone is called on it.
    /// </summary>
    public static void StartInventoryReport(string name, string host, string username, string domain, string password, string parentConnectionID, bool isDynamic, RemoteCommandConnection remoteCommand)
    {
      if (string.IsNullOrEmpty(host))
      {
        return;
      }

      Connection connection = ConnectionService.CreateConnectionDynamicInstance(ConnectionType.InventoryReport, true);
      connection.Name = name;
      connection.RemoteCommand = remoteCommand.Clone();
      connection.InventoryReport.Host = host;
      connection.IsDynamic = isDynamic;
      connection.InventoryReport.UserName = username;
      connection.InventoryReport.Domain = domain;
      connection.InventoryReport.Password = password;
      connection.InventoryReport.PromptForOptions = true;
      connection.InventoryReport.ParentConnectionID = parentConnectionID;

      // Whether to prompt for options follows the global inventory option.
      connection.InventoryReport.PromptForOptions = OptionService.Options.Inventory.PromptForOptions;
      InventoryOption inventoryOption = OptionService.Options.Inventory;
      // Advance and Custom copy each section flag from the inventory options. Simple turns on
      // system information, logical drives, network adapters and local accounts and turns off the
      // rest. Any other mode keeps the flags the dynamic instance was created with.
      switch (OptionService.Options.Inventory.Mode)
      {
        case InventoryOptionMode.Advance:
        case InventoryOptionMode.Custom:
          connection.InventoryReport.ShowSystemInformations = inventoryOption.ShowSystemInformation;
          connection.InventoryReport.ShowLogicalDrives = inventoryOption.ShowLogicalDrive;
          connection.InventoryReport.ShowNetworkAdapters = inventoryOption.ShowNetworkAdapter;
          connection.InventoryReport.ShowLocalAccounts = inventoryOption.ShowLocalAccounts;
          connection.InventoryReport.ShowProducts = inventoryOption.ShowProducts;
          connection.InventoryReport.ShowPrinters = inventoryOption.ShowPrinters;
          connection.InventoryReport.ShowWindowsHotFixs = inventoryOption.ShowWindowsHotfix;
          connection.InventoryReport.ShowShares = inventoryOption.ShowShares;
          connection.InventoryReport.ShowServices = inventoryOption.ShowServices;
          connection.InventoryReport.ShowStartUp = inventoryOption.ShowStartUp;
          break;
        case InventoryOptionMode.Simple:
          connection.InventoryReport.ShowSystemInformations = true;
          connection.InventoryReport.ShowLogicalDrives = true;
          connection.InventoryReport.ShowNetworkAdapters = true;
          connection.InventoryReport.ShowLocalAccounts = true;
          connection.InventoryReport.ShowProducts = false;
          connection.InventoryReport.ShowPrinters = false;
          connection.InventoryReport.ShowWindowsHotFixs = false;
          connection.InventoryReport.ShowShares = false;
          connection.InventoryReport.ShowServices = false;
          connection.InventoryReport.ShowStartUp = false;
          break;
        default:
          break;
      }

      ConnectionService.OpenConnection(connection);
    }

    /// <summary>
    /// source itself is not checked for null, so it must not be null. Each selected connection is
    /// prepared without credentials and handled on its own. A missing MAC shows a validation
    /// message for that connection, and a failed WakeUp shows nothing.
    /// </summary>
    public static void WakeOnLan(IConnectionSource source)
    {
      if (source.CurrentConnection == null)
      {
        return;
      }

      foreach (Connection connection in source.CurrentConnections)
      {
        Connection preparedConnection = PrepareConnection(connection, false);

        if (preparedConnection != null)
        {
          if (string.IsNullOrEmpty(preparedConnection.MetaInformation.MAC))
          {
            UIService.ShowValidationMessage(MsgResources.NoMACAddressSpecified);
          }
          else if (PingService.WakeUp(preparedConnection))
          {
            // The confirmation closes by itself after the configured number of seconds when
            // auto-close is on. Otherwise it waits for the user.
            if (OptionService.Options.WakeOnLanAutoCloseMessage)
            {
              UIService.ShowTimedMessage(MsgResources.MagicPacketSent, OptionService.Options.WakeOnLanAutoCloseMessageSeconds);
            }
            else
            {
              UIService.ShowMessage(MsgResources.MagicPacketSent);
            }
          }
        }
      }
    }

    /// <summary>
    /// Goes through the SessionTools property, so the first lookup also builds the list. Returns
    /// null when no tool has the id.
    /// </summary>
    private static SessionTool GetSessionTool(string id)
    {
      return SessionTools.FirstOrDefault(sessionTool => sessionTool.ID == id);
    }

    /// <summary>
    /// Adds 14 native tools with their default visibility. Comments on SNMP, port scan and netstat
    /// start Hidden. Computer management, event viewer, services and terminal sessions start as
    /// Windows-only. Each call appends, so the empty-list check in the getter is what keeps the
    /// entries from being added twice.
    /// </summary>
    private static void InitializeSessionTools()
    {
      sessionTools.Add(new SessionTool(UIResources.mnuComputerManagement, NativeSessionToolComputerManagement, SvgNames.ComputerManagement, MacroScriptToolVisibility.Windows, true));
      sessionTools.Add(new SessionTool(UIResources.mnuInventoryReport, NativeSessionToolInventoryReport, SvgNames.InventoryReport, MacroScriptToolVisibility.All, true));
      sessionTools.Add(new SessionTool(UIResources.mnuSNMPReport, NativeSessionToolSNMPReport, SvgNames.SNMP, MacroScriptToolVisibility.Hidden, true));
      sessionTools.Add(new SessionTool(UIResources.mnuEventViewer, NativeSessionToolEventViewer, SvgNames.EventViewer, MacroScriptToolVisibility.Windows, true));
      sessionTools.Add(new SessionTool(UIResources.mnuServices, NativeSessionToolWindowsServices, SvgNames.Services, MacroScriptToolVisibility.Windows, true));
      sessionTools.Add(new SessionTool(UIResources.mnuServerHomePage, NativeSessionToolServerHomePage, SvgNames.Home, MacroScriptToolVisibility.All, true));
      sessionTools.Add(new SessionTool(UIResources.mnuServerRemoteManagement, NativeSessionToolServerRemoteManagement, SvgNames.HomeManagement, MacroScriptToolVisibility.All, true));
      sessionTools.Add(new SessionTool(UIResources.mnuTerminalSessions, NativeSessionToolTerminalSessions, SvgNames.TerminalServices, MacroScriptToolVisibility.Windows, true));
      sessionTools.Add(new SessionTool(UIResources.mnuWakeOnLan, NativeSessionToolWakeOnLan, SvgNames.WakeOnLan, MacroScriptToolVisibility.All, true));
      sessionTools.Add(new SessionTool(UIResources.mnuContinuousPingConnection, NativeSessionToolContinuousPing, SvgNames.PingContinuously, MacroScriptToolVisibility.All, true));
      sessionTools.Add(new SessionTool(UIResources.mnuPingConnection, NativeSessionToolPing, SvgNames.Ping, MacroScriptToolVisibility.All, true));
      sessionTools.Add(new SessionTool(UIResources.mnuPortScanConnection, NativeSessionToolPortScan, SvgNames.PortScan, MacroScriptToolVisibility.Hidden, true));
      sessionTools.Add(new SessionTool(UIResources.mnuTraceRouteConnection, NativeSessionToolTraceRoute, SvgNames.TraceRoute, MacroScriptToolVisibility.All, true));
      sessionTools.Add(new SessionTool(UIResources.mnuNetStatConnection, NativeSessionToolNetStat, SvgNames.Network, MacroScriptToolVisibility.Hidden, true));
    }

    private static bool IsSafeHost(string host)
    {
      // Accepts only letters, digits and '.', '-', ':', '_' and '%', so "fe80::1%en0" and "host01"
      // pass while "a b" fails. Spaces and quotes, which would change the quoted script text built
      // in StartExecutable, are rejected. char.IsLetterOrDigit also accepts non-ASCII letters.
      return !string.IsNullOrEmpty(host) && host.All(ch => char.IsLetterOrDigit(ch) || ch == '.' || ch == '-' || ch == ':' || ch == '_' || ch == '%');
    }

    private static void StartExecutable(string fileName, string arguments, bool shellExecute)
    {
      // Asks the macOS Terminal, through osascript, to run the command. For ping with "-c 4
      // host01" the script text holds "ping -c 4 host01" inside double quotes, which is why the
      // host is filtered by IsSafeHost first.
      string arg = string.Format("-e 'tell app \"Terminal\" to do script \"{0} {1}\"' end tell", fileName, arguments);

      System.Diagnostics.ProcessStartInfo processStart = new System.Diagnostics.ProcessStartInfo("osascript", arg);
      try
      {
        processStart.UseShellExecute = shellExecute;
        System.Diagnostics.Process.Start(processStart);
      }
      catch (InvalidOperationException)
      {
        processStart = new System.Diagnostics.ProcessStartInfo(fileName, arguments);
        try
        {
          System.Diagnostics.Process.Start(processStart);
        }
        catch (Exception ex)
        {
          // When the direct start also fails, a missing file gives a message naming it, and
          // otherwise the exception text is shown. Both return without activating Terminal.
          if (!System.IO.File.Exists(fileName))
          {
            UIService.ShowErrorMessage(MsgResources.UnableToOpenTheServerHomePage + "\r\n" + fileName, false);
            return;
          }

          UIService.ShowErrorMessage(ex.ToString(), false);
          return;
        }
      }

      // Reached after either start succeeds, and brings Terminal to the front by its bundle id.
      UIService.ActivateApp("com.apple.Terminal");
    }
  }
}
