/*
 * Static helpers for handbook pages attached to connections. They create blank or templated pages,
 * build the markdown-style image and page links, and work out whether the documentation tab is
 * shown through group inheritance. They also reorder page lists and renumber SortPriority, and
 * inline image tags as base64 data URIs. The move, delete and default helpers change only the
 * caller's in-memory list; SaveHandbookPagesToConnection later writes that list to the current
 * data source by comparing it with the stored pages. Most helpers return false, an empty value or
 * nothing on null input instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Windows.Forms;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.Connections;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class HandbookManager
    {
        public const string COMMAND_OPEN_SESSION = "open-session";

        //Utils
        public static bool IsExternalSupported => DataSourceManager.GetCurrentDataSource()?.Handbook.IsExternalSupported ?? false;
        /// <summary>
        /// Both properties ask DataSourceManager for the current data source on every read and
        /// report false when there is none.
        /// </summary>
        public static bool IsSupported => DataSourceManager.GetCurrentDataSource()?.Handbook.IsSupported ?? false;


        public static bool Delete(ConnectionHandbookPage page, List<ConnectionHandbookPage> pageList)
        {
            if (page is null || pageList is null)
                return false;

            // A user who declines the confirmation leaves the list unchanged and gets false, the
            // same result as null input.
            if (!UIService.ShowConfirmationMessage(string.Format(MsgResources.AreYouSureYouWantToDelete, page.DisplayName), false, MessageBoxIcon.Question))
                return false;

            // List.Remove drops only the first matching entry, and the remaining pages keep their
            // existing SortPriority values.
            pageList.Remove(page);
            return true;
        }

        public static ConnectionHandbookPage GetConnectionDefaultPage(Connection connection, HandbookTemplateType templateType)
        {
            // The page gets an empty name, and its Data is the default template text only for
            // HandbookTemplateType.Default. Creation and modification fields are stamped from
            // separate DateTime.UtcNow calls with the same user names, and ID is left to the page
            // type's own initialization.
            var handbookPage = new ConnectionHandbookPage
            {
                ConnectionID = connection.ID.ToString(),
                Name = string.Empty,
                Data = templateType == HandbookTemplateType.Default ? MsgResources.DocumentationDefaultTemplate : string.Empty,
                CreationDate = DateTime.UtcNow,
                CreationUsername = SecurityManager.CurrentLoggedUserName,
                CreationLoggedUsername = SecurityManager.CurrentWindowsUserName,
                ModifiedDate = DateTime.UtcNow,
                ModifiedUsername = SecurityManager.CurrentLoggedUserName,
                ModifiedLoggedUsername = SecurityManager.CurrentWindowsUserName
            };

            return handbookPage;
        }

        public static string GetHandbookImageLink(AttachmentItem image)
        {
            if (image is null)
                return string.Empty;

            // Produces a tag such as ![a.png](image:<id>), whose 36-character GUID after "image:"
            // is the form ProcessImage resolves first.
            return $"![{image.Filename}](image:{image.ID})";
        }

        public static string GetHandbookPageLink(ConnectionHandbookPage handbookPage)
        {
            if (handbookPage is null)
                return string.Empty;

            // The link text comes from the page's ToString, and the target is a quoted "page:<id>"
            // reference.
            return $"[{handbookPage}](<ref:\"page:{handbookPage.ID}\">)";
        }

        public static SecurityRoleOverride GetInheritedDocumentationTabVisibility(Connection connection)
        {
            if (connection is null)
                return SecurityRoleOverride.Hide;

            // The connection's own Hide or Show wins outright; only Inherit falls through to the
            // group walk.
            switch (connection.ShowDocumentationTab)
            {
                case SecurityRoleOverride.Hide:
                    return SecurityRoleOverride.Hide;
                case SecurityRoleOverride.Show:
                    return SecurityRoleOverride.Show;
            }

            // The group lookup is limited by the credential inheritance mode, not by the
            // documentation setting, and the flag is passed unchanged to GetInheritedGroups.
            var onlyOwnProps = connection.CredentialInheritedMode != CredentialInheritedMode.Inherit;
            var inheritedGroups = GroupConnectionTypeManager.GetInheritedGroups(connection, onlyOwnProps);

            // Groups are read from the last entry back to the first, and the first non-Inherit
            // value decides. For example, [A Show, B Inherit, C Hide] yields Hide from C, and [A
            // Show, B Inherit] yields Show from A.
            for (int i = inheritedGroups.Length - 1; i > -1; i--)
            {
                var inheritedConnection = inheritedGroups[i];
                if (inheritedConnection is null || inheritedConnection.ShowDocumentationTab == SecurityRoleOverride.Inherit)
                    continue;

                switch (inheritedConnection.ShowDocumentationTab)
                {
                    case SecurityRoleOverride.Hide:
                        return SecurityRoleOverride.Hide;
                    case SecurityRoleOverride.Show:
                        return SecurityRoleOverride.Show;
                }
            }

            // When every group inherits or none exists, the tab is hidden.
            return SecurityRoleOverride.Hide;
        }

        //Actions
        public static bool MoveDown(ConnectionHandbookPage page, List<ConnectionHandbookPage> pageList, int index)
        {
            // index is taken as the page's current position and is not checked against page; the
            // last item cannot move down.
            if (page is null || pageList is null || index >= pageList.Count - 1)
                return false;

            // Inserting two slots ahead before removing keeps the original index valid. [A,B,C]
            // with index 0 becomes [A,B,A,C] and then [B,A,C].
            pageList.Insert(index + 2, page);
            pageList.RemoveAt(index);

            RebuildSortPriority(pageList);
            return true;
        }

        public static bool MoveUp(ConnectionHandbookPage page, List<ConnectionHandbookPage> pageList, int index)
        {
            if (page is null || pageList is null || index < 1)
                return false;

            // After the insert the original entry shifts to index + 1. [A,B,C] with index 2
            // becomes [A,C,B,C] and then [A,C,B].
            pageList.Insert(index - 1, page);
            pageList.RemoveAt(index + 1);

            RebuildSortPriority(pageList);
            return true;
        }

        /// <summary>
        /// Each "image:" tag is resolved to an attachment by GUID or by filename, and that
        /// attachment's file is read from the temp folder Handbook/&lt;connection id&gt;. Every
        /// occurrence of the tag is then replaced with a data URI. Unresolved tags and failed reads
        /// leave the text as it was.
        /// </summary>
        public static string ProcessImage(string text, AttachmentItem[] images, Connection connection)
        {
            if (text == null || connection == null)
                return string.Empty;

            var tempDir = Path.Combine(FileService.TempDirectory, "Handbook", connection.ID.ToString());
            // 36 is the length of a hyphenated GUID string, 8+4+4+4+12 digits plus four hyphens.
            var guidSize = 36;
            var tagSize = "image:".Length;
            var prefixSize = tagSize + guidSize; //Length of "image:" + guid
            var currentIndex = 0;

            do
            {
                currentIndex = text.IndexOf("image:", currentIndex, StringComparison.InvariantCulture);

                if (currentIndex != -1)
                {
                    AttachmentItem image = null;
                    var imageText = "";
                    var imageGuid = Guid.Empty;
                    // The length check short-circuits before Substring can overrun. A tag at index
                    // 10 needs a text longer than 52 characters, so a GUID ending exactly at the
                    // end of the text is not treated as a GUID.
                    var haveGuid = currentIndex + prefixSize < text.Length && Guid.TryParse(text.Substring(currentIndex + tagSize, guidSize), out imageGuid);


                    if (haveGuid)
                    {
                        imageText = text.Substring(currentIndex, prefixSize);
                        image = images.FirstOrDefault(x => x.ID == imageGuid);
                    }
                    else //both "image:id" and "image:filename" are supported
                    {
                        // For the filename form, the name runs from after "image:" to the next
                        // double quote, so src="image:logo.png" gives logo.png.
                        var endIndex = text.IndexOf("\"", currentIndex, StringComparison.InvariantCulture);//End of image tag is \" so we need to go to the next one

                        if (endIndex != -1 && endIndex >= currentIndex)
                        {
                            // imageText here holds the whole tag, "image:" prefix included, so the
                            // Replace below swaps the full tag for the data URI.
                            imageText = text.Substring(currentIndex, endIndex - currentIndex);
                            var imageFilename = imageText.Substring(tagSize);
                            image = images.FirstOrDefault(x => x.Filename == imageFilename);
                        }
                    }

                    if (image != null)
                    {
                        // The file must already be extracted under the temp folder with the
                        // attachment's filename; a missing file throws and is only logged.
                        var file = Path.Combine(tempDir, image.Filename);
                        var mime = MimeMapping.GetMimeMapping(file);

                        try
                        {
                            var base64 = Convert.ToBase64String(File.ReadAllBytes(file));
                            // string.Replace swaps every identical tag at once, so repeated
                            // references to one image are read only once.
                            text = text.Replace(imageText, $"data:{mime};base64,{base64}");
                        }
                        catch (Exception ex)
                        {
                            LogManager.LogDebug(ex, false, true);
                        }
                    }

                    // Stepping one past the match stops IndexOf from finding the same tag again.
                    // The loop ends once IndexOf returns -1.
                    currentIndex++;
                }
            } while (currentIndex != -1);


            return text;
        }

        /// <summary>
        /// Positions become priorities, so a list of three pages gets 0, 1 and 2 in its current
        /// order.
        /// </summary>
        public static void RebuildSortPriority(this List<ConnectionHandbookPage> pages)
        {
            if (pages is null)
                return;

            var pageCount = pages.Count;

            for (var i = 0; i < pageCount; i++)
            {
                var page = pages.ElementAt(i);
                page.SortPriority = i;
            }
        }

        public static void RebuildSortPriority(this List<HandbookTemplate> templates)
        {
            if (templates is null)
                return;

            var count = templates.Count;

            for (var i = 0; i < count; i++)
            {
                var page = templates.ElementAt(i);
                page.SortPriority = i;
            }
        }

        public static void SaveHandbookPagesToConnection(ConnectionHandbookPage[] handbookPages, Connection connection)
        {
            if (handbookPages is null || connection is null)
                return;

            // With no handbook provider on the data source, nothing is deleted or written.
            if (ConnectionManager.DataSource.Handbook is null)
                return;

            // The connection's group is made non-virtual before its stored pages are read and
            // changed.
            GroupConnectionTypeManager.EnsureNonVirtualGroup(connection);
            var existingHandbookPages = ConnectionManager.DataSource.Handbook.GetHandbookPages(connection);
            // A null result from the data source is treated as a connection with no stored pages.
            if (existingHandbookPages is null)
                existingHandbookPages = new ConnectionHandbookPage[0];
            var deleteHandbookPageList = new List<ConnectionHandbookPage>();

            // A stored page whose ID is absent from the new array counts as removed by the user
            // and is deleted before any create or update.
            foreach (var originalPage in existingHandbookPages)
                if (handbookPages.All(x => x.ID != originalPage.ID))
                    deleteHandbookPageList.Add(originalPage);

            foreach (var handbookPageToDelete in deleteHandbookPageList)
                ConnectionManager.DataSource.Handbook.DeleteHandbookPage(handbookPageToDelete);


            // With summary support, only a change in Data triggers a full page update. Name, order
            // and default flag for every page are then sent in one UpdateHandbookPageSummaries
            // call.
            if (ConnectionManager.DataSource.SupportHandbookPageSummaries)
            {
                //Update or create HandbookPages
                foreach (var handbookPage in handbookPages)
                {
                    var originalHandbookPage = existingHandbookPages.FirstOrDefault(x => x.ID == handbookPage.ID);

                    if (originalHandbookPage == null)
                        ConnectionManager.DataSource.Handbook.CreateHandbookPage(handbookPage);
                    else if (originalHandbookPage.Data != handbookPage.Data)
                        ConnectionManager.DataSource.Handbook.UpdateHandbookPage(handbookPage);
                }

                var handbookPageSummaryArray = handbookPages.Select(p => new ConnectionHandbookPageSummary(p)).ToArray();
                ConnectionManager.DataSource.Handbook.UpdateHandbookPageSummaries(handbookPageSummaryArray);
            }
            else
            {
                //Update or create HandbookPages
                foreach (var handbookPage in handbookPages)
                {
                    var originalHandbookPage = existingHandbookPages.FirstOrDefault(x => x.ID == handbookPage.ID);

                    // Without summary support, a change in any of Data, Name, SortPriority or
                    // Default sends the whole page.
                    if (originalHandbookPage == null)
                        ConnectionManager.DataSource.Handbook.CreateHandbookPage(handbookPage);
                    else if (originalHandbookPage.Data != handbookPage.Data
                        || originalHandbookPage.Name != handbookPage.Name
                        || originalHandbookPage.SortPriority != handbookPage.SortPriority
                        || originalHandbookPage.Default != handbookPage.Default)
                        ConnectionManager.DataSource.Handbook.UpdateHandbookPage(handbookPage);
                }
            }
        }

        public static ConnectionHandbookPage[] SearchPages(string filter)
        {
            // A null or empty filter returns an empty array without querying the data source.
            if (string.IsNullOrEmpty(filter))
                return new ConnectionHandbookPage[0];

            var resultList = new List<ConnectionHandbookPage>();
            var pages = ConnectionManager.DataSource.Handbook.GetHandbookPagesWithDataFilter(filter);
            // The root-default view right is read once and reused for every connection check.
            var canViewRootDefault = SecurityRoleManager.CanViewRootDefault;

            foreach (var page in pages)
            {
                var connection = EngineCurrencyManager.DataSourceEngine.FindConnection(page.ConnectionID);
                // A page is returned only if its connection still exists, is viewable, and grants
                // the ViewDocumentation right.
                if (connection != null && SecurityRoleManager.CanView(connection, canViewRootDefault) && SecurityRoleManager.HasAccess(connection, SecurityRoleRight.ViewDocumentation))
                    resultList.Add(page);
            }

            return resultList.ToArray();
        }

        public static bool SetAsDefault(ConnectionHandbookPage page, List<ConnectionHandbookPage> pageList)
        {
            if(page is null || pageList is null)
                return false;

            // Every page in the list loses its flag first, so at most one stays default when page
            // belongs to pageList. The given page is flagged even when it is not in the list.
            foreach (var p in pageList)
            {
                if (p.Default)
                    p.Default = false;
            }

            page.Default = true;

            return true;
        }

        public static IEnumerable<ConnectionHandbookPage> SortPages(this IEnumerable<ConnectionHandbookPage> pages)
        {
            if (pages is null)
                return new ConnectionHandbookPage[0];

            var list = new List<ConnectionHandbookPage>();
            list.AddRange(pages);

            // OrderBy is stable and deferred, so pages with equal SortPriority keep their input
            // order.
            return list.OrderBy(x => x.SortPriority);
        }

        public static IEnumerable<HandbookTemplate> SortTemplates(this IEnumerable<HandbookTemplate> templates)
        {
            if (templates is null)
                return new HandbookTemplate[0];

            var list = new List<HandbookTemplate>();
            list.AddRange(templates);
            // List.Sort sorts immediately and is not stable, so templates with equal SortPriority
            // may change relative order.
            list.Sort((x, y) => x.SortPriority.CompareTo(y.SortPriority));

            return list;
        }
    }
}
