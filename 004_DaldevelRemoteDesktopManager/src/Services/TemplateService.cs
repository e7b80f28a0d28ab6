/*
 * Template service that exposes the local, shared and combined template lists and every template
 * operation by forwarding to TemplateManager, adding no logic of its own.
 * CreateDefaultTypeTemplate overloads choose the connection kind through the enum type of their
 * first argument, alongside a form keyed by a string type ID that also takes a reset flag.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using System;

namespace Daldevel.RemoteDesktopManager.Services
{
    public class TemplateService : ITemplateService
    {
        /// <summary>
        /// Get-only and never assigned in this class, so it reads as false.
        /// </summary>
        public bool IsLocalTemplateSupported { get; }

        /// <summary>
        /// The three list properties read the manager's property on every access instead of caching
        /// a reference.
        /// </summary>
        public Business.SortableBindingList<Business.Connection> LocalTemplates => TemplateManager.LocalTemplates;

        public string ServiceName => "TemplateService";

        public Business.SortableBindingList<Business.Connection> SharedTemplates => TemplateManager.SharedTemplates;

        public Business.SortableBindingList<Business.Connection> Templates => TemplateManager.Templates;

        /// <summary>
        /// addConnection defaults to true and is passed on to TemplateManager.AddTemplate
        /// unchanged.
        /// </summary>
        public void AddTemplate(Business.Connection connection, bool addConnection = true)
        {
            TemplateManager.AddTemplate(connection, addConnection);
        }

        /// <summary>
        /// Every flag reaches TemplateManager in the same order, so a call with only destination
        /// and source passes true for host, username, domain, password, description, group and
        /// information, and false for VPN and custom image.
        /// </summary>
        public void ApplySpecificSettingsToTemplate(Business.Connection destination, Business.Connection source, bool applyHost = true, bool applyUsername = true, bool applyDomain = true, bool applyPassword = true, bool applyDescription = true,
           bool applyGroup = true, bool applyVPN = false, bool applyInformation = true, bool applyCustomImage = false)
        {
            TemplateManager.ApplySpecificSettingsToTemplate(destination, source, applyHost, applyUsername, applyDomain, applyPassword, applyDescription, applyGroup, applyVPN, applyInformation, applyCustomImage);
        }

        /// <summary>
        /// Only this string-keyed overload has the reset flag, which defaults to false.
        /// </summary>
        public Connection CreateDefaultTypeTemplate(string defaultTemplateTypeId, string subTemplateId, bool allowNull, string currentGroup, bool reset = false)
        {
            return TemplateManager.CreateDefaultTypeTemplate(defaultTemplateTypeId, subTemplateId, allowNull, currentGroup, reset);
        }

        /// <summary>
        /// The typed overloads are chosen at compile time by the enum type of the first argument,
        /// so passing a GroupConnectionType value calls the group version.
        /// </summary>
        public Connection CreateDefaultTypeTemplate(ConnectionType connectionType, string connectionSubType, bool allowNull, string currentGroup)
        {
            return TemplateManager.CreateDefaultTypeTemplate(connectionType, connectionSubType, allowNull, currentGroup);
        }

        public Connection CreateDefaultTypeTemplate(GroupConnectionType connectionType, string connectionSubType, bool allowNull, string currentGroup)
        {
            return TemplateManager.CreateDefaultTypeTemplate(connectionType, connectionSubType, allowNull, currentGroup);
        }

        public Connection CreateDefaultTypeTemplate(DataEntryConnectionType connectionType, string connectionSubType, bool allowNull, string currentGroup)
        {
            return TemplateManager.CreateDefaultTypeTemplate(connectionType, connectionSubType, allowNull, currentGroup);
        }

        public Connection CreateDefaultTypeTemplate(CredentialResolverConnectionType connectionType, string connectionSubType, bool allowNull, string currentGroup)
        {
            return TemplateManager.CreateDefaultTypeTemplate(connectionType, connectionSubType, allowNull, currentGroup);
        }

        public Connection CreateDefaultTypeTemplate(DocumentConnectionType connectionType, string connectionSubType, bool allowNull, string currentGroup)
        {
            return TemplateManager.CreateDefaultTypeTemplate(connectionType, connectionSubType, allowNull, currentGroup);
        }

        /// <summary>
        /// CreateFromTemplate, FindTemplate and FindTemplateByName forward the id or name exactly
        /// as given, and what a missing template yields is decided by TemplateManager.
        /// </summary>
        public Connection CreateFromTemplate(string id)
        {
            return TemplateManager.CreateFromTemplate(id);
        }

        public Connection CreateMyPersonalCredentials(bool allowNull = false)
        {
            return TemplateManager.CreateMyPersonalCredentials(allowNull);
        }

        public Connection CreateMyPersonalPrivateKey(bool allowNull = false)
        {
            return TemplateManager.CreateMyPersonalPrivateKey(allowNull);
        }

        /// <summary>
        /// subTemplateId defaults to null here and in HasDefaultTypeTemplate, so a call with only
        /// the type ID passes null on.
        /// </summary>
        public bool EditDefaultTypeTemplate(string defaultTemplateTypeId, string subTemplateId = null)
        {
            return TemplateManager.EditDefaultTypeTemplate(defaultTemplateTypeId, subTemplateId);
        }

        public Connection FindTemplate(string id)
        {
            return TemplateManager.FindTemplate(id);
        }

        public Connection FindTemplateByName(string name)
        {
            return TemplateManager.FindTemplateByName(name);
        }

        public string GetTemplateName(Business.Connection connection)
        {
            return TemplateManager.GetTemplateName(connection);
        }

        public bool HasDefaultTypeTemplate(string defaultTemplateTypeId, string subTemplateId = null)
        {
            return TemplateManager.HasDefaultTypeTemplate(defaultTemplateTypeId, subTemplateId);
        }

        public void RemoveLocalTemplate(Connection connection)
        {
            TemplateManager.RemoveLocalTemplate(connection);
        }

        public void RemoveSharedTemplate(Connection connection)
        {
            TemplateManager.RemoveSharedTemplate(connection);
        }

        public void ResetDefaultTypeTemplate(string defaultTemplateTypeId)
        {
            TemplateManager.ResetDefaultTypeTemplate(defaultTemplateTypeId);
        }

        public CredentialMyPersonalCredentialResolver ResolveMyDefaultCredentials()
        {
            return TemplateManager.ResolveMyDefaultCredentials();
        }

        public Connection SelectHostConnectorTemplate(Guid[] templatesID, bool allowLocalTemplates)
        {
            return TemplateManager.SelectHostConnectorTemplate(templatesID, allowLocalTemplates);
        }

        /// <summary>
        /// Both SelectTemplate overloads have only optional parameters, and SelectTemplate(false,
        /// null, true) binds to this three-parameter form, so true becomes isOpenWithParameters. To
        /// set allowLocalTemplates, name it or pass four arguments. A call with fewer than three
        /// positional arguments and no names fits both forms equally and does not compile.
        /// </summary>
        public Connection SelectTemplate(bool keepId = false, Connection[] templates = null, bool isOpenWithParameters = false)
        {
            return TemplateManager.SelectTemplate(keepId, templates, isOpenWithParameters);
        }

        public Connection SelectTemplate(bool keepId = false, Connection[] templates = null, bool allowLocalTemplates = false, bool isOpenWithParameters = false)
        {
            return TemplateManager.SelectTemplate(keepId, templates, allowLocalTemplates, isOpenWithParameters);
        }

        public void SetTemplateSourceID(Connection connection, bool resetID)
        {
            TemplateManager.SetTemplateSourceID(connection, resetID);
        }
    }
}
