/*
 * Keeps a fixed registry of session-tool connection type descriptors, filled once by the static
 * constructor, and answers lookups against it. Each public query resolves a tool type and subtype
 * through Find, then reads from the matching descriptor or falls back to a neutral answer (null,
 * false or Selectable) when nothing matches. Prepare builds a per-run copy of a session tool by
 * serializing it, substituting variables from the target connection and copying its credentials.
 * Run hands a session tool to the runner its descriptor creates. A second class decides whether
 * sub-connections are available from the edition and the data source setting.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Services;
using Daldevel.Utils;
using System;
using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class SessionToolTypeManager
    {
        /// <summary>
        /// Static field initializers run before this body, so the list declared below already
        /// exists when Load fills it, and it is full before Find or Descriptors is first used.
        /// </summary>
        static SessionToolTypeManager()
        {
            Load();
        }

        private static readonly List<SessionToolConnectionTypeDescriptor> descriptors = new List<SessionToolConnectionTypeDescriptor>();

        /// <summary>
        /// Returns a new array each call, so callers can't add or remove registered descriptors.
        /// </summary>
        public static SessionToolConnectionTypeDescriptor[] Descriptors
        {
            get
            {
                return descriptors.ToArray();
            }
        }

        /// <summary>
        /// Linear search returning the first descriptor with the same type whose subtype matches
        /// ignoring case; null and empty subtypes count as equal, so a descriptor with SubType null
        /// matches a request with "". Returns null when nothing matches.
        /// </summary>
        public static SessionToolConnectionTypeDescriptor Find(SessionToolConnectionType sessionToolConnectionType, string connectionSubType)
        {
            foreach (SessionToolConnectionTypeDescriptor desc in descriptors)
            {
                if (desc.ConnectionType == sessionToolConnectionType)
                {
                    if (StringUtils.NullToEmpty(desc.SubType).ToUpper() == StringUtils.NullToEmpty(connectionSubType).ToUpper())
                    {
                        return desc;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// A null connection or an unregistered tool type yields Selectable rather than an error.
        /// </summary>
        public static MacroScriptToolVisibility GetDefaultVisibility(Connection sessionToolConnection)
        {
            if (sessionToolConnection == null)
            {
                return MacroScriptToolVisibility.Selectable;
            }

            SessionToolConnectionTypeDescriptor desc = Find(sessionToolConnection.Tools.ConnectionType, sessionToolConnection.Tools.ConnectionSubType);

            if (desc == null)
            {
                return MacroScriptToolVisibility.Selectable;
            }

            return desc.DefaultVisibility;
        }

        /// <summary>
        /// Concatenates a fixed prefix, the enum name and the subtype as is; a null subtype adds
        /// nothing, since string concatenation treats null as empty.
        /// </summary>
        public static string GetNameID(SessionToolConnectionType connectionType, string connectionSubType)
        {
            return "MacroScript" + connectionType.ToString() + connectionSubType;
        }

        public static string GetTypeID(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            // The type comes from the connection's Tools settings, but the subtype is read from
            // the connection itself.
            return GetTypeID(connection.Tools.ConnectionType, connection.ConnectionSubType);
        }

        /// <summary>
        /// Unlike GetNameID there is no prefix; a null or empty subtype gives only the enum name,
        /// otherwise the subtype is appended with no separator.
        /// </summary>
        public static string GetTypeID(SessionToolConnectionType connectionType, string connectionSubType)
        {
            if (string.IsNullOrEmpty(connectionSubType))
            {
                return connectionType.ToString();
            }

            return connectionType.ToString() + connectionSubType;
        }

        /// <summary>
        /// Only connections whose own type is Tools can have a message; any other type, or an
        /// unregistered tool type, returns null.
        /// </summary>
        public static QuickScriptMessage GetQuickScriptMessage(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            if (connection.ConnectionType != ConnectionType.Tools)
            {
                return null;
            }

            SessionToolConnectionTypeDescriptor desc = Find(connection.Tools.ConnectionType, connection.Tools.ConnectionSubType);

            if (desc == null)
            {
                return null;
            }

            return desc.GetQuickScriptMessage(connection);
        }

        /// <summary>
        /// Same checks as GetQuickScriptMessage, answering false where that method answers null.
        /// </summary>
        public static bool IsQuickScriptSupported(Connection connection)
        {
            if (connection == null)
            {
                return false;
            }

            if (connection.ConnectionType != ConnectionType.Tools)
            {
                return false;
            }

            SessionToolConnectionTypeDescriptor desc = Find(connection.Tools.ConnectionType, connection.Tools.ConnectionSubType);

            if (desc == null)
            {
                return false;
            }

            return desc.IsQuickScriptSupported;
        }

        /// <summary>
        /// A registered descriptor is not enough here: it must also pass
        /// SupportManager.IsSupported.
        /// </summary>
        public static bool IsSupported(ToolConnection connection)
        {
            SessionToolConnectionTypeDescriptor desc = Find(connection.ConnectionType, connection.ConnectionSubType);

            if (desc == null)
            {
                return false;
            }

            return SupportManager.IsSupported(desc);
        }

        /// <summary>
        /// Only checks that a descriptor is registered, without the SupportManager test of the
        /// other overload.
        /// </summary>
        public static bool IsSupported(SessionToolConnectionType type, string subType)
        {
            SessionToolConnectionTypeDescriptor desc = Find(type, subType);
            return desc != null;
        }

        /// <summary>
        /// Returns a new Connection instead of changing sessionTool: the tool is round-tripped
        /// through its serialized string so variable placeholders can be replaced as text.
        /// </summary>
        public static Connection Prepare(Connection sessionTool, Connection connection)
        {
            if (sessionTool == null)
            {
                return null;
            }

            // Taken from the original before the round trip and applied to the copy with Restore
            // after loading.
            ConnectionSubData subData = new ConnectionSubData(sessionTool);

            string strInstance = SerializationManager.SaveObjectToString(sessionTool);
            // Variables are resolved against the target connection first; a tool that has a parent
            // then gets a second pass with the tool itself as the source.
            strInstance = VariableManager.ReplaceVariables(strInstance, connection);

            if (sessionTool.Parent != null)
            {
                strInstance = VariableManager.ReplaceVariables(strInstance, sessionTool);
            }
            
            // A null result from deserialization ends preparation with null.
            Connection replace = SerializationManager.LoadObjectFromString<Connection>(strInstance, false);
            if (replace == null)
            {
                return null;
            }

            subData.Restore(replace);

            // Credentials come from the target connection's Tools settings, overwriting what the
            // tool's copy held.
            replace.Tools.UserName = connection.Tools.UserName;
            replace.Tools.Domain = connection.Tools.Domain;
            replace.Tools.Password = connection.Tools.Password;

            // A tool with a parent keeps its own ID on the copy.
            if (sessionTool.Parent != null)
            {
                replace.ID = sessionTool.ID;
            }

            return replace;
        }

        /// <summary>
        /// Returns null when the tool's type has no descriptor or the descriptor creates no runner;
        /// otherwise passes back the runner's result.
        /// </summary>
        public static global::RemoteDesktopManager.AddOn.ToolExecuteResult Run(Connection sessionTool, Connection currentConnection)
        {
            SessionToolConnectionTypeDescriptor desc = Managers.SessionToolTypeManager.Find(sessionTool.Tools.ConnectionType, sessionTool.Tools.ConnectionSubType);

            if (desc == null)
            {
                return null;
            }

            // Execute
            BaseSessionToolRunner runner = desc.CreateRunner();

            if (runner == null)
            {
                return null;
            }

            return runner.Execute(sessionTool, currentConnection);            
        }

        /// <summary>
        /// Registration order is the order Find searches and Descriptors returns, so for an
        /// identical type and subtype the earlier entry wins.
        /// </summary>
        private static void Load()
        {
            descriptors.Add(new CommandLineSessionToolConnectionTypeDescriptor());
            descriptors.Add(new TemplateSessionToolConnectionTypeDescriptor());
            descriptors.Add(new PSExecSessionToolConnectionTypeDescriptor());
            descriptors.Add(new PowerShellSessionToolConnectionTypeDescriptor());
            descriptors.Add(new PowerShellLocalSessionToolConnectionTypeDescriptor());
            descriptors.Add(new VBScriptSessionToolConnectionTypeDescriptor());
            descriptors.Add(new MacroSessionToolConnectionTypeDescriptor());
            descriptors.Add(new JitbitMarcoRecorderSessionToolConnectionTypeDescriptor());
            descriptors.Add(new AutoITSessionToolConnectionTypeDescriptor());            
            descriptors.Add(new AutoHotKeySessionToolConnectionTypeDescriptor());
            descriptors.Add(new WaspSessionToolConnectionTypeDescriptor());
            descriptors.Add(new WMISessionToolConnectionTypeDescriptor());
            descriptors.Add(new DatabaseQuerySessionToolConnectionTypeDescriptor());
            descriptors.Add(new AppleScriptSessionToolConnectionTypeDescriptor());
            descriptors.Add(new SSHCommandLineSessionToolConnectionTypeDescriptor());
        }
    }

    public static class SubConnectionManager
    {
        /// <summary>
        /// The free edition always disables sub-connections; otherwise only an explicit False in
        /// the data source settings turns them off, while Default, True and any other value enable
        /// them.
        /// </summary>
        public static bool IsSupported
        {
            get
            {
                if (RegistrationManager.IsFreeEdition)
                {
                    return false;
                }

                switch (ConnectionManager.DataSourceSettings.AllowSubConnection)
                {
                    case DefaultBoolean.Default:
                        return true;
                    case DefaultBoolean.False:
                        return false;
                    case DefaultBoolean.True:
                    default:
                        return true;
                }
            }
        }
    }
}
