/*
 * Service contract for entry templates: it holds local, shared and combined template lists,
 * creates default-type templates for each connection type family, and creates entries from
 * templates. It also edits, resets, removes, finds and selects templates, and creates the personal
 * credential and private key entries.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    using System;
    using Daldevel.RemoteDesktopManager;
    using Daldevel.RemoteDesktopManager.Business;

    public interface ITemplateService : IService
    {
        bool IsLocalTemplateSupported { get; }

        SortableBindingList<Connection> LocalTemplates { get; }

        SortableBindingList<Connection> SharedTemplates { get; }

        SortableBindingList<Connection> Templates { get; }

        void AddTemplate(Connection connection, bool addConnection = true);

        /// <summary>
        /// Nine flags choose which parts of source apply to destination. With the defaults, host,
        /// username, domain, password, description, group and information apply, while VPN and
        /// custom image do not.
        /// </summary>
        void ApplySpecificSettingsToTemplate(Connection destination, Connection source, bool applyHost = true, bool applyUsername = true, bool applyDomain = true, bool applyPassword = true, bool applyDescription = true, bool applyGroup = true, bool applyVPN = false, bool applyInformation = true, bool applyCustomImage = false);

        /// <summary>
        /// This string overload takes type and sub-template ids; reset defaults to false, but
        /// allowNull and currentGroup must be passed.
        /// </summary>
        Connection CreateDefaultTypeTemplate(string defaultTemplateTypeId, string subTemplateId, bool allowNull, string currentGroup, bool reset = false);

        Connection CreateDefaultTypeTemplate(ConnectionType connectionType, string connectionSubType, bool allowNull, string currentGroup);

        /// <summary>
        /// The group and data entry overloads default the sub-type and group to null and allowNull
        /// to false, so they can be called with only the type; the ConnectionType, credential
        /// resolver and document overloads need all four arguments.
        /// </summary>
        Connection CreateDefaultTypeTemplate(GroupConnectionType connectionType, string connectionSubType = null, bool allowNull = false, string group = null);

        Connection CreateDefaultTypeTemplate(DataEntryConnectionType connectionType, string connectionSubType = null, bool allowNull = false, string currentGroup = null);

        Connection CreateDefaultTypeTemplate(CredentialResolverConnectionType connectionType, string connectionSubType, bool allowNull, string currentGroup);

        Connection CreateDefaultTypeTemplate(DocumentConnectionType connectionType, string connectionSubType, bool allowNull, string currentGroup);

        Connection CreateFromTemplate(string id);

        /// <summary>
        /// allowNull defaults to false for both personal creators.
        /// </summary>
        Connection CreateMyPersonalCredentials(bool allowNull = false);

        Connection CreateMyPersonalPrivateKey(bool allowNull = false);

        /// <summary>
        /// subTemplateId defaults to null here and in HasDefaultTypeTemplate.
        /// </summary>
        bool EditDefaultTypeTemplate(string defaultTemplateTypeId, string subTemplateId = null);

        Connection FindTemplate(string id);

        string GetTemplateName(Connection connection);

        bool HasDefaultTypeTemplate(string defaultTemplateTypeId, string subTemplateId = null);

        void RemoveLocalTemplate(Connection connection);

        void RemoveSharedTemplate(Connection connection);

        void ResetDefaultTypeTemplate(string defaultTemplateTypeId);

        CredentialMyPersonalCredentialResolver ResolveMyDefaultCredentials();

        /// <summary>
        /// Unlike SelectTemplate, this call requires allowLocalTemplates and takes the candidate
        /// template Guids.
        /// </summary>
        Connection SelectHostConnectorTemplate(Guid[] templatesID, bool allowLocalTemplates);

        /// <summary>
        /// All four parameters are optional: keepId false, templates null, local templates off, and
        /// isOpenWithParameters false.
        /// </summary>
        Connection SelectTemplate(bool keepId = false, Connection[] templates = null, bool allowLocalTemplates = false, bool isOpenWithParameters = false);

        void SetTemplateSourceID(Connection connection, bool resetID);

        Connection FindTemplateByName(string name);
    }
}
