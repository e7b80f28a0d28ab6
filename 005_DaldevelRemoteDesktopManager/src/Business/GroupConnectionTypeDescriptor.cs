/*
 * Base descriptor for group entry types: it maps a GroupConnectionType to its name, icon, TypeID
 * and NameID, and supports group variables. A subclass picks VariableMode and VariablePrefix.
 * GetVariableName builds $PREFIX_NAME$ tokens from them, IsVariableSupported checks a definition
 * against the mode, and FindVariableContext walks a connection's group path to find the group
 * whose variables apply.
 */
using System;
using Daldevel.Drawing;
using Daldevel.Utils;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    public abstract class GroupConnectionTypeDescriptor : BaseConnectionTypeDescriptor
    {
        protected GroupConnectionTypeDescriptor(string name, GroupConnectionType connectionType, string svgName) : base(name, connectionType, null, null, svgName)
        {
        }

        public virtual GroupCategory Category => GroupCategory.General;
        
        /// <summary>
        /// The value is stored as the base TypeValue object, so the getter unboxes it.
        /// </summary>
        public GroupConnectionType ConnectionType { get => (GroupConnectionType)TypeValue; protected set => TypeValue = value; }
        
        
        public virtual string HelpDescription
        {
            get
            {
                if (this.Name == "Group/Folder")
                {
                    return "This entry is used to organize the content in group or folder";
                }
                return "This entry is used to organize a '" + this.Name + "' group.";
            }
        }

        public override ImagePaletteType ImagePaletteType { get { return ImagePaletteType.GroupFolder; } }

        /// <summary>
        /// Strips the class-name suffix and the word Group, so GroupDomainConnectionTypeDescriptor
        /// gives Domain.
        /// </summary>
        public override string NameID => GetType().Name.Replace("ConnectionTypeDescriptor", string.Empty).Replace("Group", string.Empty);

        public override string TypeID => GroupConnectionTypeManager.GetTypeID(ConnectionType, SubType);
        public virtual VariableMode VariableMode { get { return VariableMode.None; } }
        
        public virtual string VariablePrefix { get { return string.Empty; } }

        /// <summary>
        /// A null value counts as a folder; any other value is unboxed directly to the enum.
        /// </summary>
        public static GroupConnectionType ToGroupConnectionType(object connectionTypeValue)
        {
            if (connectionTypeValue == null)
            {
                return GroupConnectionType.Folder;
            }

            return (GroupConnectionType)connectionTypeValue;
        }

		/// <summary>
		/// Starts from the parent when there is one and splits that entry's GroupMain into group
		/// connections. It scans them from the last one back and returns the first match, or null
		/// when nothing matches or connection is null.
		/// </summary>
		public virtual Connection FindVariableContext(Connection connection)
        {
            if (connection == null)
            {
                return null;
            }

            if (connection.Parent != null)
            {
                connection = connection.Parent;
            }

			var cons = GroupConnectionTypeManager.SplitInGroupConnections(connection.GroupMain, false, connection.IsPrivate);
			for (int i = cons.Length - 1; i >= 0; i--)
            {
                // Computer variable context matches any computer-like group
                if (this is GroupComputerConnectionTypeDescriptor)
                {
                    // Any computer-like descriptor, including the device one, accepts shared
                    // machines, devices, computer groups and shared computers, not only its own
                    // type.
                    if (cons[i] != null && (cons[i].GroupDetails.GroupType == GroupConnectionType.SharedMachine || 
                        cons[i].GroupDetails.GroupType == GroupConnectionType.Device || 
                        cons[i].GroupDetails.GroupType == GroupConnectionType.ComputerGroup || cons[i].GroupDetails.GroupType == GroupConnectionType.SharedComputer))
                    {
						return cons[i];
					}
				}
                else
                {
                    if (cons[i] != null && cons[i].GroupDetails.GroupType == ConnectionType)
                    {
                        return cons[i];
                    }
                }


            }

            return null;
        }

        /// <summary>
        /// The name is upper-cased: prefix DB with name server gives $DB_SERVER$, and with no
        /// prefix the result is $SERVER$.
        /// </summary>
        public string GetVariableName(string name)
        {
            if (!string.IsNullOrEmpty(VariablePrefix))
            {
                return string.Format("${0}_{1}$", VariablePrefix, name.ToUpper());
            }
            return string.Format("${0}$", name.ToUpper());
        }

        /// <summary>
        /// Subtypes are compared without regard to case, with null treated as empty, so null
        /// matches "" and abc matches ABC.
        /// </summary>
        public override bool IsOfType(object connectionType, string connectionSubType)
        {
            return this.ConnectionType == ToGroupConnectionType(connectionType) && StringUtils.NullToEmpty(this.SubType).ToUpper() == StringUtils.NullToEmpty(connectionSubType).ToUpper();
        }

        public bool IsOfType(GroupConnectionType connectionType, string connectionSubType)
        {
            return this.ConnectionType == connectionType && StringUtils.NullToEmpty(this.SubType).ToUpper() == StringUtils.NullToEmpty(connectionSubType).ToUpper();
        }

        /// <summary>
        /// A descriptor left at VariableMode.None never supports variables, whatever the definition
        /// allows.
        /// </summary>
        public bool IsVariableSupported(VariableDefinition variableDefinition)
        {
            if (this.VariableMode == VariableMode.None)
            {
                return false;
            }

            return variableDefinition.IsSupportedMode(this.VariableMode);
        }
    }
}
