/*
 * Holds the fixed set of search criteria descriptors and manages saved searches kept in the
 * application options. Saved searches are matched by name. Creating one appends it to the options
 * list; editing replaces the matching entry in place. Importing reads an array from a file and
 * appends each item, or, after asking the user, replaces an existing one through EditSavedSearch.
 * Search walks the current engine's connection cache and keeps each connection, and optionally its
 * children, that meets every criterion.
 */
using Daldevel.RemoteDesktopManager.Business;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Daldevel.RemoteDesktopManager.Managers
{
    using Daldevel.RemoteDesktopManager.Kernel;
    public static class AdvancedSearchManager
    {
        /// <summary>
        /// Order follows the static constructor, and GetDescriptor returns the first descriptor
        /// with a matching type.
        /// </summary>
        private static readonly List<SearchDescriptor> descriptors;

        static AdvancedSearchManager()
        {
            descriptors = new List<SearchDescriptor>();
            descriptors.Add(new SearchNameDescriptor());
            descriptors.Add(new SearchDescriptionDescriptor());
            descriptors.Add(new SearchConnectionTypeDescriptor());
            descriptors.Add(new SearchStatusDescriptor());
            descriptors.Add(new SearchOSDescriptor());
            descriptors.Add(new SearchHostDescriptor());
            descriptors.Add(new SearchPasswordStrengthDescriptor());
            descriptors.Add(new SearchLastUpdateDateDescriptor());
            descriptors.Add(new SearchCreationDateDescriptor());
            descriptors.Add(new SearchGroupDescriptor());
            descriptors.Add(new SearchSecurityGroupDescriptor());
            descriptors.Add(new SearchIsFavoriteDescriptor());
            descriptors.Add(new SearchUsernameDescriptor());
            descriptors.Add(new SearchDomainDescriptor());
            descriptors.Add(new SearchCustomFieldDescriptor());
            descriptors.Add(new SearchKeywordDescriptor());
            descriptors.Add(new SearchContactReferenceDescriptor());
            descriptors.Add(new SearchServerRoleDescriptor());
            descriptors.Add(new SearchVersionDescriptor());
        }

        /// <summary>
        /// Each read copies the list into a new array, so callers cannot change the registered set.
        /// </summary>
        public static SearchDescriptor[] Descriptors
        {
            get { return descriptors.ToArray(); }
        }

        /// <summary>
        /// Appends without checking names, so two saved searches can end up with the same name.
        /// </summary>
        public static void CreateSearchParameters(SearchItemParameters searchItemParameters, string name, string description)
        {
            searchItemParameters.Name = name;
            searchItemParameters.Description = description;

            OptionManager.Options.SavedSearchItemParametersList.Add(searchItemParameters);
        }

        /// <summary>
        /// Replaces the saved search that matches the old parameters by name with the new ones,
        /// keeping its position in the list. searchItemParameters must not be null because its Name
        /// is read.
        /// </summary>
        public static SearchItemParameters EditSavedSearch(SearchItemParameters searchItemParameters, SearchItemParameters newSearchItemParameters, string name, string description)
        {
            var savedSearchParameterIndex = OptionManager.Options.SavedSearchItemParametersList;
            int index;
            // Old parameters with no name are located by the new name instead.
            if (searchItemParameters.Name == null)
            {
                index = savedSearchParameterIndex.FindIndex(parameters => parameters != null && parameters.Name == name);
            }
            else
            {
                index = savedSearchParameterIndex.FindIndex(parameters => parameters != null && parameters.Name == searchItemParameters.Name);
            }

            if (index != -1)
            {
                newSearchItemParameters.Name = name;
                newSearchItemParameters.Description = description;

                savedSearchParameterIndex[index] = newSearchItemParameters;

                return newSearchItemParameters;
            }

            // When no entry matches, the list is left unchanged and a blank instance is returned.
            // The new parameters are not added.
            return new SearchItemParameters();
        }

        /// <summary>
        /// A null path does nothing.
        /// </summary>
        public static void ExportSearchParameters(string path, SearchItemParameters[] searchItemParameters)
        {
            if (path == null) return;

            SerializationManager.SaveObjectToFile(path, searchItemParameters);
        }

        public static SearchDescriptor GetDescriptor(SearchItemType searchItemType)
        {
            foreach (SearchDescriptor descriptor in descriptors)
            {
                if (descriptor.SearchItemType == searchItemType)
                {
                    return descriptor;
                }
            }
            return null;
        }

        /// <summary>
        /// Loads saved searches from a file. For each item whose name already exists, the user
        /// decides whether it replaces the existing entry.
        /// </summary>
        public static void ImportSearchParameters(string path)
        {
            try
            {
                SearchItemParameters[] searchItemParametersArray = SerializationManager.LoadObjectFromFile(path, typeof(SearchItemParameters[])) as SearchItemParameters[];

                if (searchItemParametersArray == null) return;

                // Starting at Override means the user is asked about each conflict until a choice
                // changes this.
                OverrideMessageAction overrideMessageAction = OverrideMessageAction.Override;

                foreach (SearchItemParameters searchItemParameter in searchItemParametersArray)
                {
                    // Once OverrideAll is chosen, conflicting items replace existing ones with no
                    // further prompt.
                    if (overrideMessageAction != OverrideMessageAction.OverrideAll && IsSearchParametersExists(searchItemParameter.Name))
                    {
                        if (overrideMessageAction == OverrideMessageAction.SKipAll) continue;

                        string text = string.Format(Properties.MsgResources.TheNameXAlreadyExistsDoYouWantToOverrideIt, searchItemParameter.Name);
                        DialogResult dialogResult = Kernel.UIService.ShowYesNoCancelMessage(ImageResources.StatusWarningLarge, text, Properties.UIResources.butNo, Properties.UIResources.butYesToAll, Properties.UIResources.butYes, string.Empty);

                        // Yes skips this item, No switches to OverrideAll, and Cancel replaces
                        // this item. Any other result leaves the action unchanged.
                        switch (dialogResult)
                        {
                            case DialogResult.Cancel: overrideMessageAction = OverrideMessageAction.Override; break;
                            case DialogResult.Yes: overrideMessageAction = OverrideMessageAction.Skip; break;
                            case DialogResult.No: overrideMessageAction = OverrideMessageAction.OverrideAll; break;
                        }

                        if (overrideMessageAction == OverrideMessageAction.Skip || overrideMessageAction == OverrideMessageAction.SKipAll) continue;
                        else if (overrideMessageAction == OverrideMessageAction.Cancel) return;
                    }

                    // An existing name is replaced in place through EditSavedSearch; a new name is
                    // appended.
                    if (IsSearchParametersExists(searchItemParameter.Name))
                    {
                        SearchItemParameters found = OptionManager.Options.SavedSearchItemParametersList.Find(savedsearchItemParameters => savedsearchItemParameters != null && savedsearchItemParameters.Name == searchItemParameter.Name);
                        AdvancedSearchManager.EditSavedSearch(found, searchItemParameter, searchItemParameter.Name, searchItemParameter.Description);
                        
                    }
                    else 
                    {
                        OptionManager.Options.SavedSearchItemParametersList.Add(searchItemParameter);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including an unreadable file, is logged and reported. Items already
                // imported stay in the list.
                LogManager.LogError(ex);
                Kernel.UIService.ShowErrorMessage(Properties.MsgResources.UnableToLoadTheData);
            }
        }

        /// <summary>
        /// Name comparison is exact and case-sensitive.
        /// </summary>
        public static bool IsSearchParametersExists(string name)
        {
            foreach (SearchItemParameters searchItemParameters in OptionManager.Options.SavedSearchItemParametersArray)
            {
                if (searchItemParameters.Name == name)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// For each cached connection, children are checked first unless sub-connections are
        /// excluded, then the connection itself. A matching child therefore appears before its
        /// matching parent in the result.
        /// </summary>
        public static Connection[] Search(SearchItemParameters parameters)
        {
            List<Connection> result = new List<Connection>();

            foreach (Connection connection in EngineCurrencyManager.CurrentUIEngine.ConnectionsCache)
            {
                if (parameters.SubConnectionMode != SearchItemSubConnectionMode.DoNotSearchSubConnections)
                {
                    foreach (Connection child in connection.Children)
                    {
                        if (IsConnectionIncluded(child, parameters))
                            result.Add(child);
                    }
                }

                if (IsConnectionIncluded(connection, parameters))
                    result.Add(connection);
            }

            return result.ToArray();
        }

        /// <summary>
        /// A connection matches only if every criterion includes it. With criteria A and B where B
        /// fails, the result is false. Parameters with no criteria match nothing.
        /// </summary>
        private static bool IsConnectionIncluded(Connection connection, SearchItemParameters parameters)
        {
            if (!parameters.Data.Any())
                return false;

            foreach (SearchItemData itemData in parameters.Data)
            {
                if (!itemData.IsIncluded(connection))
                    return false;
            }

            return true;
        }
    }
}
