/*
 * Builds the HTML for the root dashboard of either the private vault or the current repository,
 * passing a row definition to HtmlDashboardGenerator. GenerateHtml picks the connection set and
 * title, filters expired and expiring entries, and optionally fetches PAM checkouts and pending
 * access requests. The fetched list values are passed twice: their counts drive the header row and
 * the values themselves drive the panel row, so fetching must finish before either row is built.
 * The fetch helpers also overwrite the public static AccessRequests and PamCheckouts fields as a
 * side effect, and license and data-source warnings are attached last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.Server.Managers.Pam.Enums;
using Daldevel.Server.Pam.Dto;
using Daldevel.Utils;
using Color = System.Drawing.Color;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public static class RootDashboardOverviewManager
    {
        /// <summary>
        /// Last access requests fetched by GetAccessRequestsDashboardListValues, holding all
        /// statuses and not only pending ones. It starts empty and is replaced on each fetch with
        /// whatever the fetch returned, which may be null.
        /// </summary>
        public static AccessRequestEntity[] AccessRequests = new AccessRequestEntity[0];

        /// <summary>
        /// Last PAM checkouts fetched by GetPamCheckOutDashboardListValues. It starts empty and is
        /// replaced on each fetch with the returned array, which may be null.
        /// </summary>
        public static PamCheckout[] PamCheckouts = new PamCheckout[0];
        
        /// <summary>
        /// Checkout panels are never offered for the private vault, whatever ConnectionStateManager
        /// reports.
        /// </summary>
        private static bool IsCheckoutSupported => !PrivateConnectionManager.IsCurrent && ConnectionStateManager.IsCheckoutSupported;
        
        /// <summary>
        /// Returns the full dashboard HTML. getPamCheckOuts is only a request: it is forced off for
        /// the private vault and further narrowed by the data source state before any fetch
        /// happens.
        /// </summary>
        public static string GenerateHtml(bool getPamCheckOuts = false)
        {
            var generator = new HtmlDashboardGenerator();
            Connection[] connections;
            string title;
            var getAccessRequests = false;

            // The private vault uses its own connection list and a fixed title, and never fetches
            // PAM checkouts or access requests.
            if (PrivateConnectionManager.IsCurrent)
            {
                connections = PrivateConnectionManager.Connections;
                title = Properties.UIResources.mnuPrivateVault;
                getPamCheckOuts = false;
            }
            else
            {
                connections = ConnectionManager.Connections;
                title = RepositoryManager.RepositoryName;

                // Compound assignment keeps a caller's false, and turns a caller's true into false
                // while the data source is not ready or is offline.
                getPamCheckOuts &= ConnectionManager.DataSource.IsReady && !ConnectionManager.DataSource.IsOffline;
                
                // This does not depend on the getPamCheckOuts argument: access requests are
                // fetched whenever the feature is supported and the data source is ready.
                getAccessRequests = TemporaryAccessManager.IsSupported && ConnectionManager.DataSource.IsReady;
            }

            // Entries flagged ExcludeFromNotifications are left out of both the expired and the
            // expiring lists, and so out of the header counts as well.
            var expiredConnections = connections
                .Where(connection => !connection.ExcludeFromNotifications && ConnectionStatusManager.IsExpiredAny(connection))
                .ToArray();

            var expiringConnections = connections
                .Where(connection => !connection.ExcludeFromNotifications && ConnectionStatusManager.IsExpiringAny(connection))
                .ToArray();
            
            // Empty defaults let the header show zero counts and the panel row skip the list
            // panels when nothing was fetched.
            var pamCheckOutDashboardListValues = new HtmlDashboardListValue[0];
            var accessRequestsDashboardListValues = new HtmlDashboardListValue[0];

            if (getPamCheckOuts)
            {
                pamCheckOutDashboardListValues = GetPamCheckOutDashboardListValues();
            }

            if (getAccessRequests)
            {
                accessRequestsDashboardListValues = GetAccessRequestsDashboardListValues();
            }

            // An empty title gives just the dashboard label; otherwise the repository or vault
            // name is appended after " - ".
            var fullTitle = string.IsNullOrEmpty(title) ? Properties.UIResources.gbDashboard : Properties.UIResources.gbDashboard + " - " + title;

            return generator.Generate(new HtmlDashboardDefinition()
                {
                    Rows = new List<HtmlDashboardRow>()
                    {
                        new HtmlDashboardRow(CreateHeaderPanels(expiringConnections, expiredConnections, pamCheckOutDashboardListValues.Length, accessRequestsDashboardListValues.Length).ToArray()),
                        new HtmlDashboardRow(CreatePanels(connections, expiringConnections, expiredConnections, pamCheckOutDashboardListValues, accessRequestsDashboardListValues).ToArray()), 
                    },
                    Title = fullTitle,
                    Warnings = GenerateDashboardWarnings()
                },
                true);
        }

        /// <summary>
        /// Produces one slice per entry kind with a nonzero count. Each fraction is the count
        /// divided by EntryCount + GroupCount. For example, with EntryCount 8 and GroupCount 2 the
        /// total is 10, and 2 folders give a 0.2 slice.
        /// </summary>
        private static IEnumerable<HtmlDashboardPieChartValue> CreateEntryTypePieChartValues()
        {
            // A null Stats object gives an empty sequence, so the types pie chart is still added,
            // only with no values.
            var stats = EngineCurrencyManager.CurrentUIEngine.Stats;
            
            if (stats == null)
            {
                yield break;
            }

            var total = stats.EntryCount + stats.GroupCount;
            // VPN and synchronizer entries are subtracted from the session count because each gets
            // its own slice below. For example, 20 sessions with 3 VPNs and 2 synchronizers give a
            // session slice of 15.
            var sessionCount = stats.SessionCount - stats.VPNCount - stats.SynchronizerCount;
            var informationCount = stats.DataEntryCount;
            var documentCount = stats.DocumentCount;
            var credentialCount = stats.CredentialCount;
            var folderCount = stats.GroupCount;
            var sessionToolCount = stats.SessionScriptToolCount;
            var contactCount = stats.ContactCount;
            var syncCount = stats.SynchronizerCount;
            var vpnCount = stats.VPNCount;
            var subConnectionCount = stats.SubConnectionCount;

            // Returning early here avoids dividing by a zero total.
            if (total == 0)
            {
                yield break;
            }

            if (sessionCount > 0)
            {
                yield return new HtmlDashboardPieChartValue($"{Properties.BusinessResources.ConnectionType_Session} ({sessionCount})", (float)sessionCount / total, ImagePaletteManager.GetPaletteColorAsColor(ImagePaletteType.Session));
            }

            if (informationCount > 0)
            {
                yield return new HtmlDashboardPieChartValue($"{Properties.BusinessResources.ConnectionType_DataEntry} ({informationCount})", (float)informationCount / total, ImagePaletteManager.GetPaletteColorAsColor(ImagePaletteType.Information));
            }

            if (documentCount > 0)
            {
                yield return new HtmlDashboardPieChartValue($"{Properties.BusinessResources.ConnectionType_Document} ({documentCount})", (float)documentCount / total, ImagePaletteManager.GetPaletteColorAsColor(ImagePaletteType.File));
            }
            
            if (folderCount > 0)
            {
                yield return new HtmlDashboardPieChartValue($"{Properties.BusinessResources.ConnectionType_Group} ({folderCount})", (float)folderCount / total, ImagePaletteManager.GetPaletteColorAsColor(ImagePaletteType.Folder));
            }
            
            if (credentialCount > 0)
            {
                yield return new HtmlDashboardPieChartValue($"{Properties.BusinessResources.ConnectionType_Credential} ({credentialCount})", (float)credentialCount / total, ImagePaletteManager.GetPaletteColorAsColor(ImagePaletteType.Credential));
            }
            
            if (sessionToolCount > 0)
            {
                yield return new HtmlDashboardPieChartValue($"{Properties.BusinessResources.ConnectionType_SessionTool} ({sessionToolCount})", (float)sessionToolCount / total, ImagePaletteManager.GetPaletteColorAsColor(ImagePaletteType.Tool));
            }
            
            if (contactCount > 0)
            {
                yield return new HtmlDashboardPieChartValue($"{Properties.BusinessResources.ConnectionType_Contact} ({contactCount})", (float)contactCount / total, ImagePaletteManager.GetPaletteColorAsColor(ImagePaletteType.Contact));
            }

            if (syncCount > 0)
            {
                yield return new HtmlDashboardPieChartValue($"{Properties.BusinessResources.ConnectionType_Sync} ({syncCount})", (float)syncCount / total, ImagePaletteManager.GetPaletteColorAsColor(ImagePaletteType.Sync));
            }

            if (vpnCount > 0)
            {
                yield return new HtmlDashboardPieChartValue($"{Properties.BusinessResources.ConnectionType_VPN} ({vpnCount})", (float)vpnCount / total, ImagePaletteManager.GetPaletteColorAsColor(ImagePaletteType.VPN));
            }

            if (subConnectionCount > 0)
            {
                yield return new HtmlDashboardPieChartValue($"{Properties.UIResources.gbSubConnection} ({subConnectionCount})", (float)subConnectionCount / total, ImagePaletteManager.GetPaletteColorAsColor(ImagePaletteType.Subconnection));
            }
        }

        /// <summary>
        /// Yields the header count tiles in display order: vaults, entries, certificates, PAM
        /// checkouts, pending access requests, checked out, expired and expiring. Each tile is
        /// conditional on mode or feature except entries, expired and expiring.
        /// </summary>
        private static IEnumerable<HtmlDashboardPanel> CreateHeaderPanels(Connection[] expiringConnections, Connection[] expiredConnections, int pamCheckOutsCount, int accessRequestsCount)
        {
            // The vault tile never shows less than 1, even when RepositoryManager lists no
            // repositories.
            var repositoriesCount = Math.Max(RepositoryManager.Repositories.Length, 1);
            var expiringConnectionsCount = expiringConnections.Length;
            var expiredConnectionsCount = expiredConnections.Length;

            if (!PrivateConnectionManager.IsCurrent)
            {
                yield return new HtmlDashboardSimplePanel(Properties.UIResources.lblVaults, SvgNames.Vault, repositoriesCount, null, ProtocolHandlerManager.GenerateUriAction(ProtocolHandlerAction.ManageRepositories));
            }
            
            // Entry count comes from the private vault engine or the current UI engine, matching
            // the connection set that GenerateHtml chose.
            int entryCount;
            if (PrivateConnectionManager.IsCurrent)
            {
                entryCount = PrivateConnectionManager.Engine.Stats.EntryCount;
            }
            else
            {
                entryCount = EngineCurrencyManager.CurrentUIEngine.Stats.EntryCount;
            }

            yield return new HtmlDashboardSimplePanel(Properties.UIResources.lblEntries, SvgNames.Root, entryCount);
            
            if (!PrivateConnectionManager.IsCurrent)
            {
                yield return new HtmlDashboardSimplePanel(Properties.UIResources.gbCertificates, SvgNames.Certificates, EngineCurrencyManager.CurrentUIEngine.Stats.CertificateCount);
            }

            // The PAM tile appears only when the fetch produced at least one approved or
            // checked-out row.
            if (pamCheckOutsCount > 0)
            {
                yield return new HtmlDashboardSimplePanel(Properties.UIResources.gbPamCheckouts, SvgNames.PrivilegedAccount, pamCheckOutsCount);
            }

            // This tile is shown whenever the feature is supported, even with a count of 0. It is
            // green when requests are pending and uses the fixed RGB colour otherwise.
            if (TemporaryAccessManager.IsSupported)
            {
                yield return new HtmlDashboardSimplePanel(Properties.UIResources.gbPendingAccessRequests, SvgNames.TemporaryAccess, accessRequestsCount, accessRequestsCount > 0 ? Color.Green : Color.FromArgb(31, 133, 235), ProtocolHandlerManager.GenerateUriAction(ProtocolHandlerAction.ViewAccessRequests));
            }

            if (IsCheckoutSupported)
            {
                var checkOutCount = ConnectionStateManager.CheckoutCount;
                yield return new HtmlDashboardSimplePanel(Properties.UIResources.lblCheckedOut, SvgNames.CheckOut, checkOutCount, checkOutCount > 0 ? Color.Green : Color.FromArgb(31, 133, 235));
            }
            
            // Expired entries turn the tile red and expiring ones turn it orange; a count of zero
            // uses the same fixed RGB colour as the other tiles.
            yield return new HtmlDashboardSimplePanel(Properties.UIResources.gbExpiredEntries, SvgNames.Expired, expiredConnectionsCount, expiredConnectionsCount > 0 ? Color.Red : Color.FromArgb(31, 133, 235));
            yield return new HtmlDashboardSimplePanel(Properties.UIResources.gbExpiringEntries, SvgNames.Expiring, expiringConnectionsCount, expiringConnectionsCount > 0 ? Color.Orange : Color.FromArgb(31, 133, 235));
        }

        /// <summary>
        /// Yields the lower row of list and chart panels. The list panels appear only when they
        /// have content, and the types pie chart is always added.
        /// </summary>
        private static IEnumerable<HtmlDashboardPanel> CreatePanels(Connection[] connections, Connection[] expiringConnections, Connection[] expiredConnections, HtmlDashboardListValue[] pamCheckOuts, HtmlDashboardListValue[] accessRequests)
        {
            if (pamCheckOuts?.Length > 0)
            {
                yield return new HtmlDashboardListPanel(Properties.UIResources.gbPamCheckouts, false, null, null, null, false, pamCheckOuts);
            }

            if (accessRequests?.Length > 0)
            {
                yield return new HtmlDashboardListPanel(Properties.UIResources.gbPendingAccessRequests, SecurityManager.IsAdministrator, null, null, null, false, accessRequests);
            }

            if (IsCheckoutSupported)
            {
                // This re-scans the full connection list instead of reusing the header's
                // CheckoutCount, so the two numbers come from different sources.
                var checkedOutConnections = connections.Where(c => ConnectionStateManager.IsCheckedOut(c, true)).ToArray();
                
                if (checkedOutConnections.Length > 0)
                {
                    yield return new HtmlDashboardListPanel(Properties.UIResources.lblCheckouts, false, null, null, null, false, checkedOutConnections.Select(c => new HtmlDashboardListValue(c.Name, string.Empty, c.GroupMain, ProtocolHandlerManager.GenerateUri(c, ProtocolHandlerAction.Connect), HtmlExportManager.GetImageFromConnection(c))).ToArray());
                }
            }
            
            // At most 50 expired entries are listed. GetXOfY adds a suffix to the title when more
            // exist, so 120 expired entries show 50 rows and a title ending in the XofY text built
            // from 50 and 120.
            if (expiredConnections?.Length > 0)
            {
                yield return new HtmlDashboardListPanel(Properties.UIResources.gbExpiredEntries + GetXOfY(expiredConnections, 50) , false, null, null, null, false, expiredConnections.Take(50).Select(connection => new HtmlDashboardListValue(connection.Name, string.Empty, connection.GroupMain, ProtocolHandlerManager.GenerateUri(connection, ProtocolHandlerAction.Connect), HtmlExportManager.GetImageFromConnection(connection))).ToArray());
            }

            if (expiringConnections?.Length > 0)
            {
                // The title includes the configured expiring-days window, and each row shows that
                // connection's own remaining days from ConnectionStatusManager.GetExpirationDays.
                // The list is capped at 50 rows, the same way as the expired list.
                yield return new HtmlDashboardListPanel($"{Properties.UIResources.gbExpiringEntries} - {BusinessManager.OptionService.NotificationExpiringDays} {Properties.UIResources.lblDaysLowercase}{GetXOfY(expiringConnections, 50)}", false, null, null, null, false, expiringConnections.Take(50).Select(connection => new HtmlDashboardListValue(connection.Name, $"{ConnectionStatusManager.GetExpirationDays(connection)} {Properties.UIResources.lblDaysLowercase}", connection.GroupMain, ProtocolHandlerManager.GenerateUri(connection, ProtocolHandlerAction.Connect), HtmlExportManager.GetImageFromConnection(connection))).ToArray());
            }

            yield return new HtmlDashboardPieChartPanel(Properties.UIResources.gbTypes, null, CreateEntryTypePieChartValues().ToArray());

            // The password-age chart links to an action macro by its fixed identifier and is only
            // added when the password analyzer is supported.
            if (ActionManager.SupportPasswordAnalyzer)
            {
                yield return new HtmlDashboardPieChartPanel(Properties.UIResources.gbPasswordAges, ProtocolHandlerManager.GenerateUriAction(ProtocolHandlerAction.ViewActionMacro, "E3CF99F5-1027-47A5-9760-3EDDF4D196A6"), CreatePasswordAgePieChartValues(connections).ToArray());
            }
        }

        /// <summary>
        /// Buckets the age in days of each entry's first password history item into percentage
        /// slices. Entries without history, or whose first item has a blank date string, are
        /// ignored.
        /// </summary>
        private static IEnumerable<HtmlDashboardPieChartValue> CreatePasswordAgePieChartValues(Connection[] connections)
        {
            var passwordAges = connections
                .Where(c => c.MetaInformation?.PasswordHistory?.Length > 0)
                .Where(c => !string.IsNullOrWhiteSpace(c.MetaInformation?.PasswordHistory[0].ModifiedDateTimeString))
                .Select(c => (int)(DateTime.Now - c.MetaInformation.PasswordHistory[0].ModifiedDateTime).TotalDays)
                .ToArray();

            var passwordAgesLength = passwordAges.Length;
            
            if (passwordAgesLength == 0)
            {
                yield break;
            }

            // Each percentage uses integer division and is rounded down. Buckets are exclusive
            // ranges: 31 to 90, 91 to 180, 181 to 365 and over 365 days.
            var threeMonths = passwordAges.Count(i => i > 30 && i <= 90) * 100 / passwordAgesLength;
            var sixMonths = passwordAges.Count(i => i > 90 && i <= 180) * 100 / passwordAgesLength;
            var oneYear = passwordAges.Count(i => i > 180 && i <= 365) * 100 / passwordAgesLength;
            var overAYear = passwordAges.Count(i => i > 365) * 100 / passwordAgesLength;
            
            // The under-30 share is derived as the remainder, so it also absorbs every rounding
            // loss. With ages 10, 45 and 400, the 31 to 90 bucket is 33, the over-a-year bucket is
            // 33, and this one becomes 34, so the slices total 100.
            var lessThan30 = 100 - threeMonths - sixMonths - oneYear - overAYear;

            if (lessThan30 > 0)
            {
                yield return new HtmlDashboardPieChartValue($"{Properties.UIResources.lblLessThan30Days} ({lessThan30}%)", (float)lessThan30 / 100, ImagePaletteManager.GetPaletteColorAsColor(ImagePaletteType.PasswordAnalyzerLessThan30));
            }
            
            if(threeMonths > 0)
            {
                // The label is a format string with {1} appended for the percentage, while 3 is
                // passed as argument {0} for the month count in the resource text.
                yield return new HtmlDashboardPieChartValue(string.Format(Properties.UIResources.lblLessThanXMonths + " ({1}%)", 3, threeMonths), (float)threeMonths / 100, ImagePaletteManager.GetPaletteColorAsColor(ImagePaletteType.PasswordAnalyzerLessThanXMonths));
            }
            
            if(sixMonths > 0)
            {
                yield return new HtmlDashboardPieChartValue(string.Format(Properties.UIResources.lblLessThanXMonths + " ({1}%)", 6, sixMonths), (float)sixMonths / 100, ImagePaletteManager.GetPaletteColorAsColor(ImagePaletteType.PasswordAnalyzerLessThanYear));
            }
            
            if(oneYear > 0)
            {
                yield return new HtmlDashboardPieChartValue($"{Properties.UIResources.lblLessThanOneYear} ({oneYear}%)", (float)oneYear / 100, ImagePaletteManager.GetPaletteColorAsColor(ImagePaletteType.PasswordAnalyzerLessThanAYear));
            }
            
            if(overAYear > 0)
            {
                yield return new HtmlDashboardPieChartValue($"{Properties.UIResources.lblOverAYear} ({overAYear}%)", (float)overAYear / 100, ImagePaletteManager.GetPaletteColorAsColor(ImagePaletteType.PasswordAnalyzerMoreThanAYear));
            }
        }

        /// <summary>
        /// Collects license warnings unless they are disabled in options, then adds a warning for
        /// an RDMS server reached over plain http and one for a SQLite file on a network drive.
        /// </summary>
        private static DashboardWarning[] GenerateDashboardWarnings()
        {
            var warnings = new List<DashboardWarning>();

            if (!OptionManager.Options.DisableLicensesWarnings)
            {
                // Distinct collapses repeated warning types. For example, two expired server
                // licenses produce a single DaldevelLicenseExpired entry.
                foreach (var warning in GetLicenseWarnings().Distinct())
                {
                    DashboardWarning dashboardWarning = null;
                    switch (warning)
                    {
                        case LicenseWarningType.Expired:
                        case LicenseWarningType.ExpiredSoon:
                            // The Id embeds a hash computed from the registration serial with
                            // 10000 iterations, rather than a fixed string like the other license
                            // warnings.
                            dashboardWarning = new DashboardWarning()
                            {
                                Id = $"LicensesWarning-{Cryptography.Managed.HashPassword(System.Text.Encoding.UTF8.GetBytes(RegistrationManager.Serial), 10000)}",
                                Message = RegistrationManager.GetLicenseWarningMessage(warning),
                                Url = ProtocolHandlerManager.GenerateUriAction(ProtocolHandlerAction.RegistrationProductKeyDialog),
                                LinkMessage = Properties.UIResources.lblRegisterProduct
                            };

                            break;

                        // Server license warnings use fixed Ids and are suppressed while offline,
                        // because their link opens the server license dialog.
                        case LicenseWarningType.DaldevelLicenseExpired:
                            if (!OfflineManager.IsOffline)
                            {
                                dashboardWarning = new DashboardWarning()
                                {
                                    Id = "LicensesExpired-69EB2FF2-F983-4543-9E5B-6CBD7B4513BC",
                                    Message = RegistrationManager.GetLicenseWarningMessage(warning),
                                    Url = ProtocolHandlerManager.GenerateUriAction(ProtocolHandlerAction.RegistrationDaldevelLicenseDialog),
                                    LinkMessage = Properties.UIResources.lblShowLicenses
                                };
                            }

                            break;

                        case LicenseWarningType.DaldevelLicenseExpiredSoon:
                            if (!OfflineManager.IsOffline)
                            {
                                dashboardWarning = new DashboardWarning()
                                {
                                    Id = "LicensesExpiring-EEC64947-AF55-43EA-959B-7E7E132A5C5E",
                                    Message = RegistrationManager.GetLicenseWarningMessage(warning),
                                    Url = ProtocolHandlerManager.GenerateUriAction(ProtocolHandlerAction.RegistrationDaldevelLicenseDialog),
                                    LinkMessage = Properties.UIResources.lblShowLicenses
                                };
                            }

                            break;
                    }

                    // A null is still added when an Daldevel license warning is skipped while
                    // offline, so the returned array can hold null entries.
                    warnings.Add(dashboardWarning);
                }
            }

            if (ConnectionManager.DataSource.DataSourceType == DataSourceType.RemoteDesktopManagerSql)
            {
                if (ConnectionManager.DataSource is RDMSConnectionDataSource rdms)
                {
                    // The check is a literal prefix match on the configured server string.
                    if (rdms.Server.StartsWith("http://"))
                    {
                        // The Id includes the data source ID, so each data source gets its own
                        // warning.
                        warnings.Add(new DashboardWarning()
                        {
                            Id = $"HttpWarning-{rdms.ID}",
                            Message = Properties.MsgResources.HttpConnectionsAreInsecureConsiderConfiguringTls,
                            LinkMessage = Properties.UIResources.lblLearnMore,
                            Url = ProtocolHandlerManager.GenerateUriAction(ProtocolHandlerAction.OpenLink, "https://redirect.vendor.example/redirection/67e15cc2-0f73-4766-97e3-1447d1c28434;" + TrackingManager.CampaignRDMS)
                        });
                    }
                }
            }

            if (ConnectionManager.DataSource.DataSourceType == DataSourceType.SQLite)
            {
                if (ConnectionManager.DataSource is SQLiteConnectionDataSource sqlite)
                {
                    // The path checked is the expanded database path, not the raw configured
                    // value. This warning carries no link.
                    if (SQLiteHelper.IsNetworkDrive(sqlite.DatabasePathExpanded))
                    {
                        warnings.Add(new DashboardWarning()
                        {
                            Id = $"NetworkDriveWarning-{sqlite.ID}",
                            Message = Properties.MsgResources.UsingSQLiteOverANetworkDriveIsNotRecommended,
                        });
                    }
                }
            }

            return warnings.ToArray();
        }

        /// <summary>
        /// Builds one row with accept and reject actions for each pending access request, newest
        /// first. The result is empty when the data source does not support access requests or the
        /// fetch returns null.
        /// </summary>
        private static HtmlDashboardListValue[] GetAccessRequestsDashboardListValues()
        {
            var accessRequestsDashboardListValues = new List<HtmlDashboardListValue>();

            if (ConnectionManager.DataSource.IsAccessRequestSupported)
            {
                // The full result is stored in the public field before filtering, so other readers
                // see every status and not just pending requests.
                AccessRequests = TemporaryAccessManager.GetAccessRequests(true);

                if (AccessRequests == null)
                {
                    return new HtmlDashboardListValue[0];
                }

                foreach (var entity in AccessRequests.Where(r => r.Status == AccessRequestStatus.Pending).OrderByDescending(r => r.RequestedDate))
                {
                    string message;

                    // Requests made by the current user show a waiting note; other users' requests
                    // show who asked.
                    if (TemporaryAccessManager.IsRequestedByCurrentUser(entity))
                    {
                        message = string.Format(Properties.UIResources.lblAccessDurationX, entity.RequestedDurationDisplay) + " | " + Properties.UIResources.lblWaitingProcess;
                    }
                    else
                    {
                        message = string.Format(Properties.UIResources.lblAccessDurationX, entity.RequestedDurationDisplay) + " | " + string.Format(Properties.UIResources.lblRequestedByX, entity.RequestedLoggedUserName);
                    }

                    // The title joins the action's localized text with the connection's name. When
                    // the connection is not found, the null-conditional gives null and the title
                    // ends with " - ". Accept and reject URIs are keyed by the request ID, and
                    // palette types are reused only as icon colours.
                    accessRequestsDashboardListValues.Add(new HtmlDashboardListValue(LocalizationManager.GetEnumText(entity.RequestedAction) + " - " + EngineCurrencyManager.DataSourceEngine.FindConnection(entity.ConnectionID)?.ToString(), string.Empty, message, null, ImageResources.GetSvgRaw(SvgNames.TemporaryAccess, ImagePaletteType.PasswordAnalyzerLessThanYear), null, ImageResources.GetSvgRaw(SvgNames.Accept, ImagePaletteType.PasswordAnalyzerLessThanXMonths), ImageResources.GetSvgRaw(SvgNames.Delete, ImagePaletteType.PasswordAnalyzerMoreThanAYear), ProtocolHandlerManager.GenerateAccessRequestUri(ProtocolHandlerAction.AcceptAccessRequest, entity.ID), ProtocolHandlerManager.GenerateAccessRequestUri(ProtocolHandlerAction.RejectAccessRequest, entity.ID)));
                }
            }

            return accessRequestsDashboardListValues.ToArray();
        }

        /// <summary>
        /// Yields license warning types lazily. The local serial license is checked first, then
        /// server licenses, which are checked only for users with the Administration right. A
        /// single license can yield both an expired and an expiring-soon value.
        /// </summary>
        private static IEnumerable<LicenseWarningType> GetLicenseWarnings()
        {
            var licorice = LicoriceLicense.Create(RegistrationManager.Serial);

            if (licorice != null)
            {
                if (licorice.IsExpired())
                {
                    yield return LicenseWarningType.Expired;
                }

                if (licorice.IsExpiringSoon())
                {
                    yield return LicenseWarningType.ExpiredSoon;
                }
            }

            if (SecurityRoleManager.HasAccess(SecurityRoleDataSourceRight.Administration))
            {
                var licenses = SecurityManager.DefaultManager.GetLicenses();
                foreach (var license in licenses)
                {
                    if (license.IsExpired)
                    {
                        yield return LicenseWarningType.DaldevelLicenseExpired;
                    }

                    if (license.ExpiringSoon)
                    {
                        yield return LicenseWarningType.DaldevelLicenseExpiredSoon;
                    }
                }
            }
        }

        /// <summary>
        /// Turns active PAM checkouts from an RDMS data source into dashboard rows. Any other data
        /// source type yields an empty array.
        /// </summary>
        private static HtmlDashboardListValue[] GetPamCheckOutDashboardListValues()
        {
            var pamCheckOutDashboardListValues = new List<HtmlDashboardListValue>();

            if (ConnectionManager.DataSource is RDMSConnectionDataSource rdms)
            {
                PamCheckouts = rdms.GetActivePendingPamCheckouts();

                if (PamCheckouts == null)
                {
                    return new HtmlDashboardListValue[0];
                }
                
                foreach (var checkout in PamCheckouts)
                {
                    HtmlDashboardListValue dashboardListValue = null;
                    
                    // Approved checkouts link to the checkout action and checked-out ones link to
                    // check-in. Checkouts in any other status produce no row.
                    if (checkout.Status == CheckoutStatus.Approved)
                    {
                        dashboardListValue = new HtmlDashboardListValue(string.Format(Properties.UIResources.lblPrivilegedAccountX, checkout.CredentialName), string.Empty, string.Format(Properties.UIResources.lblRequestedByX, checkout.UserName), ProtocolHandlerManager.GeneratePamCheckoutUri(checkout, ProtocolHandlerAction.PamCheckout), ImageResources.GetSvgRaw(SvgNames.CheckOut, ImagePaletteType.PasswordAnalyzerLessThanXMonths));
                    }
                    else if (checkout.Status == CheckoutStatus.CheckedOut)
                    {
                        dashboardListValue = new HtmlDashboardListValue(string.Format(Properties.UIResources.lblPrivilegedAccountX, checkout.CredentialName), string.Empty, string.Format(Properties.UIResources.lblRequestedByX, checkout.UserName), ProtocolHandlerManager.GeneratePamCheckoutUri(checkout, ProtocolHandlerAction.PamCheckin), ImageResources.GetSvgRaw(SvgNames.CheckIn, ImagePaletteType.PasswordAnalyzerMoreThanAYear));
                    }

                    if (dashboardListValue != null)
                    {
                        pamCheckOutDashboardListValues.Add(dashboardListValue);
                    }
                }
            }

            return pamCheckOutDashboardListValues.ToArray();
        }

        /// <summary>
        /// Returns a leading-space "x of y" suffix only when items exceeds x. For example, with x =
        /// 50, 51 items give the suffix built from 50 and 51, while 50 items, an empty array or
        /// null give an empty string.
        /// </summary>
        private static string GetXOfY(Connection[] items, int x)
        {
            if (items.IsNullOrEmpty())
            {
                return string.Empty;
            }

            var itemsLength = items.Length;

            if (itemsLength > x)
            {
                return $" {string.Format(Properties.MsgResources.XofY, x, itemsLength)}";
            }

            return string.Empty;
        }
    }
}
