/*
 * Describes a session add-on named Text, in the Utility category, that can be shown embedded and
 * is identified by a fixed GUID string. IsAddOn lets callers tell whether a stored connection is
 * one of these add-on sessions by comparing its subtype with that GUID. No editor is provided;
 * asking for one throws PlatformNotSupportedException.
 */
using RemoteDesktopManager.AddOn;
using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    public class TextAddOn : BaseSessionAddOn3
    {
        public const string ADDON_ID = "{A848EF08-3433-439e-BEE3-D63FE6D69456}";

        public override string AddOnDescription
        {
            get
            {
                return "Text AddOn";
            }
        }

        public override Guid AddOnID
        {
            get
            {
                return new Guid(ADDON_ID);
            }
        }

        public override SessionAddOnConnectionCategory ConnectionCategory
        {
            get
            {
                return SessionAddOnConnectionCategory.Utility;
            }
        }

        public override string Name
        {
            get
            {
                return "Text";
            }
        }

        public override bool SupportEmbedded
        {
            get
            {
                return true;
            }
        }

        public static bool IsAddOn(Connection connection)
        {
            if (connection == null || connection.ConnectionType != ConnectionType.Addon || string.IsNullOrEmpty(connection.ConnectionSubType))
            {
                return false;
            }

            // The constant is parsed and reformatted before comparing, and Guid.ToString gives the
            // hyphenated form without braces, so only a subtype stored without braces matches;
            // upper-casing both sides makes the comparison case-insensitive.
            return connection.ConnectionSubType.ToUpper() == new Guid(ADDON_ID).ToString().ToUpper();
        }

        public override ISessionEditorUserControl CreateEditor()
        {
            throw new PlatformNotSupportedException();
        }
    }
}
