/*
 * Builds the HTML for the root dashboard of the current vault. The vault is either the private
 * vault or the open repository, and each data source is read from a different static manager.
 * GenerateHtml works out once which vault is active, collects the expired and expiring entries,
 * and loads PAM checkouts and access requests when the data source allows it. It then builds a row
 * of count panels, a row of list and pie chart panels, and a set of warnings. While it loads the
 * requests and checkouts, it also stores the raw results in the public static fields
 * AccessRequests and PamCheckouts, which other code can read after a dashboard is generated.
 */
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Business.Entities;
using Daldevel.RemoteDesktopManager.Business.Licenses;
using Daldevel.Licensing;
using Daldevel.RemoteDesktopManager.Properties;
using Daldevel.Server.Managers.Pam.Enums;
using Daldevel.Server.Pam.Dto;
using Daldevel.Utils;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// Stateless apart from the two public static arrays near the end, which are replaced each time
    /// the matching loader runs.
    /// </summary>
    public static class RootDashboardOverviewManager
    {
        /// <summary>
        /// Checkouts are never shown for the private vault, whatever ConnectionStateManager
        /// reports.
        /// </summary>
        static bool IsCheckoutSupported => !PrivateConnectionManager.IsCurrent && ConnectionStateManager.IsCheckoutSupported;

        /// <summary>
        /// getPamCheckOuts is only a request: it is forced off for the private vault and reduced
        /// further when the data source cannot answer.
        /// </summary>
        public static string GenerateHtml(bool getPamCheckOuts = false)
        {
            var generator = new HtmlDashboardGenerator();
            Connection[] connections;
            string repositoryName;
            var isAccessRequestSupported = false;

            // The private vault has no PAM or temporary access features, so both stay off in this
            // branch.
            if (PrivateConnectionManager.IsCurrent)
            {
                connections = PrivateConnectionManager.Connections;
                repositoryName = Properties.UIResources.mnuPrivateVault;
                getPamCheckOuts = false;
            }
            else
            {
                connections = ConnectionManager.Connections;
                repositoryName = RepositoryManager.RepositoryName;
                // With &=, a caller passing false always stays false, and a caller passing true
                // gets checkouts only when the data source is both ready and online.
                getPamCheckOuts &= ConnectionManager.DataSource.IsReady && !ConnectionManager.DataSource.IsOffline;
                isAccessRequestSupported = TemporaryAccessManager.IsSupported;
            }

            // Entries marked ExcludeFromNotifications are left out of both the expired and
            // expiring lists and their header counts. An entry could appear in both arrays if both
            // checks return true.
            var expiredConnections = connections.Where(connection => !connection.ExcludeFromNotifications && connection.IsExpiredAny()).ToArray();
            var expiringConnections = connections.Where(connection => !connection.ExcludeFromNotifications && connection.IsExpiringAny()).ToArray();

            // Empty arrays by default, so the header panels can always read Length and get 0 when
            // the feature is skipped.
            var pamCheckOuts = new HtmlDashboardListValue[] { };
            var accessRequests = new HtmlDashboardListValue[] { };

            // GetPamCheckOutDashboardListValues also refreshes the static PamCheckouts field, so
            // that field changes only when this branch runs.
            if (getPamCheckOuts)
            {
                pamCheckOuts = GetPamCheckOutDashboardListValues();
            }

            if (isAccessRequestSupported)
            {
                accessRequests = GetAccessRequestsDashboardListValues();
            }

            // Example: repository "Ops" gives "<dashboard label> - Ops", and an empty or null name
            // gives the bare label. The title is HTML-encoded below because repository names are
            // user text.
            var title = string.IsNullOrEmpty(repositoryName) ? Properties.UIResources.gbDashboard : Properties.UIResources.gbDashboard + " - " + repositoryName;

            // The first row holds the count tiles, sized from the same arrays that the second row
            // lists, so a tile count and its list always agree.
            return generator.Generate(new HtmlDashboardDefinition
            {
                Rows = new List<HtmlDashboardRow>
                {
                    new HtmlDashboardRow(CreateHeaderPanels(expiringConnections, expiredConnections, pamCheckOuts.Length, accessRequests.Length).ToArray()),
                    new HtmlDashboardRow(CreatePanels(connections, expiringConnections, expiredConnections, pamCheckOuts, accessRequests).ToArray()),
                },
                Title = title.HtmlEncode(),
                Warnings = GenerateDashboardWarnings(),
            });
        }

        /// <summary>
        /// Yields one pie slice per entry type with a count above zero. Each slice's fraction is
        /// its count over total, where total is entries plus groups.
        /// </summary>
        private static IEnumerable<HtmlDashboardPieChartValue> CreateEntryTypePieChartValues()
        {
            int total;
            int sessionCount;
            int informationCount;
            int documentCount;
            int credentialCount;
            int folderCount;
            int sessionToolCount;
            int contactCount;
            int syncCount;
            int vpnCount;
            int subConnectionCount;

            // Both branches read the same set of counters, only from a different manager, so a new
            // counter must be added to both branches.
            if (PrivateConnectionManager.IsCurrent)
            {
                total = PrivateConnectionManager.EntryCount + PrivateConnectionManager.GroupCount;
                // VPNs and synchronizers are removed from the session count because they get their
                // own slices below. Example: 20 sessions, 3 VPNs and 2 synchronizers give a
                // session slice of 15.
                sessionCount = PrivateConnectionManager.SessionCount - PrivateConnectionManager.VPNCount - PrivateConnectionManager.SynchronizerCount;
                informationCount = PrivateConnectionManager.DataEntryCount;
                documentCount = PrivateConnectionManager.DocumentCount;
                credentialCount = PrivateConnectionManager.CredentialCount;
                folderCount = PrivateConnectionManager.GroupCount;
                sessionToolCount = PrivateConnectionManager.SessionScriptToolCount;
                contactCount = PrivateConnectionManager.ContactCount;
                syncCount = PrivateConnectionManager.SynchronizerCount;
                vpnCount = PrivateConnectionManager.VPNCount;
                subConnectionCount = PrivateConnectionManager.SubConnectionCount;
            }
            else
            {
                total = ConnectionManager.EntryCount + ConnectionManager.GroupCount;
                sessionCount = ConnectionManager.SessionCount - ConnectionManager.VPNCount - ConnectionManager.SynchronizerCount;
                informationCount = ConnectionManager.DataEntryCount;
                documentCount = ConnectionManager.DocumentCount;
                credentialCount = ConnectionManager.CredentialCount;
                folderCount = ConnectionManager.GroupCount;
                sessionToolCount = ConnectionManager.SessionScriptToolCount;
                contactCount = ConnectionManager.ContactCount;
                syncCount = ConnectionManager.SynchronizerCount;
                vpnCount = ConnectionManager.VPNCount;
                subConnectionCount = ConnectionManager.SubConnectionCount;
            }
            
            // Guards the divisions below against zero. An empty vault yields no slices, so the pie
            // chart panel gets an empty array.
            if (total == 0)
            {
                yield break;
            }

            // Example: 15 sessions with a total of 50 gives the label "<session label> (15)" and
            // the fraction 0.3.
            if (sessionCount > 0)
            {
                yield return new HtmlDashboardPieChartValue(string.Format("{0} ({1})", Properties.BusinessResources.ConnectionType_Session, sessionCount), sessionCount / (float)total, ImagePaletteType.Session.GetPaletteColorAsColor());
            }
            if (informationCount > 0)
            {
                yield return new HtmlDashboardPieChartValue(string.Format("{0} ({1})", Properties.BusinessResources.ConnectionType_DataEntry, informationCount), informationCount / (float)total, ImagePaletteType.DataEntry.GetPaletteColorAsColor());
            }
            if (documentCount > 0)
            {
                yield return new HtmlDashboardPieChartValue(string.Format("{0} ({1})", Properties.BusinessResources.ConnectionType_Document, documentCount), documentCount / (float)total, ImagePaletteType.Document.GetPaletteColorAsColor());
            }
            if (folderCount > 0)
            {
                yield return new HtmlDashboardPieChartValue(string.Format("{0} ({1})", Properties.BusinessResources.ConnectionType_Group, folderCount), folderCount / (float)total, ImagePaletteType.Group.GetPaletteColorAsColor());
            }

            if (credentialCount > 0)
            {
                yield return new HtmlDashboardPieChartValue(string.Format("{0} ({1})", Properties.BusinessResources.ConnectionType_Credential, credentialCount), credentialCount / (float)total, ImagePaletteType.Credential.GetPaletteColorAsColor());
            }
            if (sessionToolCount > 0)
            {
                yield return new HtmlDashboardPieChartValue(string.Format("{0} ({1})", Properties.BusinessResources.ConnectionType_SessionTool, sessionToolCount), sessionToolCount / (float)total, ImagePaletteType.SessionScriptTool.GetPaletteColorAsColor());
            }
            if (contactCount > 0)
            {
                yield return new HtmlDashboardPieChartValue(string.Format("{0} ({1})", Properties.BusinessResources.ConnectionType_Contact, contactCount), contactCount / (float)total, ImagePaletteType.Contact.GetPaletteColorAsColor());
            }
            if (syncCount > 0)
            {
                yield return new HtmlDashboardPieChartValue(string.Format("{0} ({1})", Properties.BusinessResources.ConnectionType_Sync, syncCount), syncCount / (float)total, ImagePaletteType.Synchronizer.GetPaletteColorAsColor());
            }
            if (vpnCount > 0)
            {
                yield return new HtmlDashboardPieChartValue(string.Format("{0} ({1})", Properties.BusinessResources.ConnectionType_VPN, vpnCount), vpnCount / (float)total, ImagePaletteType.VPN.GetPaletteColorAsColor());
            }
            if (subConnectionCount > 0)
            {
                yield return new HtmlDashboardPieChartValue(string.Format("{0} ({1})", Properties.UIResources.gbSubConnection, subConnectionCount), subConnectionCount / (float)total, ImagePaletteType.SubConnection.GetPaletteColorAsColor());
            }
        }

        /// <summary>
        /// Yields the count tiles in a fixed left-to-right order. The vault, certificate, PAM,
        /// access request and checkout tiles appear only when their feature applies, while the
        /// entries, expired and expiring tiles always appear.
        /// </summary>
        private static IEnumerable<HtmlDashboardPanel> CreateHeaderPanels(Connection[] expiringConnections, Connection[] expiredConnections, int pamCheckOutsCount, int accessRequestsCount)
        {
            // Shows at least 1 even when the repository list is empty, since a vault is open.
            var vaultCount = Math.Max(RepositoryManager.Repositories.Length, 1);
            var expiringConnectionsCount = expiringConnections.Length;
            var expiredConnectionsCount = expiredConnections.Length;

            // Only the vault tile carries a link, a protocol handler URI that opens the vault
            // switcher.
            if (!PrivateConnectionManager.IsCurrent)
            {
                yield return new HtmlDashboardSimplePanel(Properties.UIResources.lblVaults, SvgNames.Vault, vaultCount, accentColor:null, ProtocolHandlerManager.GenerateUriAction(ProtocolHandlerAction.SwitchVault));
            }
            
            int entriesCount;

            if (PrivateConnectionManager.IsCurrent)
            {
                entriesCount = PrivateConnectionManager.EntryCount;
            }
            else
            {
                entriesCount = ConnectionManager.EntryCount;
            }

            yield return new HtmlDashboardSimplePanel(Properties.UIResources.lblEntries, SvgNames.Root, entriesCount);

            // Certificates are read from ConnectionManager only, so the tile is hidden for the
            // private vault.
            if (!PrivateConnectionManager.IsCurrent)
            {
                yield return new HtmlDashboardSimplePanel(Properties.UIResources.gbCertificates, SvgNames.Certificates, ConnectionManager.CertificateCount);
            }

            // The PAM tile appears only when at least one checkout list item was built. Checkouts
            // skipped by the status switch in GetPamCheckOutDashboardListValues do not count.
            if (pamCheckOutsCount > 0)
            {
                yield return new HtmlDashboardSimplePanel(Properties.UIResources.gbPamCheckouts, SvgNames.PrivilegedAccount, pamCheckOutsCount);
            }

            if (TemporaryAccessManager.IsSupported)
            {
                // The colour is green when requests are waiting and the neutral blue
                // ARGB(31,133,235) when the count is 0. The tile links to the requests view.
                yield return new HtmlDashboardSimplePanel(Properties.UIResources.gbPendingAccessRequests, SvgNames.TemporaryAccess, accessRequestsCount, accessRequestsCount > 0 ? Color.Green : Color.FromArgb(31, 133, 235), ProtocolHandlerManager.GenerateUriAction(ProtocolHandlerAction.Requests));
            }

            // This count comes from ConnectionStateManager.CheckoutCount, not from the connections
            // list that CreatePanels filters, so the tile and the checkout list can be built from
            // different sources.
            if (IsCheckoutSupported)
            {
                var checkOutsCount = ConnectionStateManager.CheckoutCount;
                yield return new HtmlDashboardSimplePanel(Properties.UIResources.lblCheckedOut, SvgNames.CheckOut, checkOutsCount, checkOutsCount > 0 ? Color.Green : Color.FromArgb(31, 133, 235));
            }

            // Expired is red and expiring is orange when the count is non-zero. Both fall back to
            // the same neutral blue as the tiles above.
            yield return new HtmlDashboardSimplePanel(Properties.UIResources.gbExpiredEntries, SvgNames.Expired, expiredConnectionsCount, expiredConnectionsCount > 0 ? Color.Red : Color.FromArgb(31, 133, 235));
            yield return new HtmlDashboardSimplePanel(Properties.UIResources.gbExpiringEntries, SvgNames.Expiring, expiringConnectionsCount, expiringConnectionsCount > 0 ? Color.Orange : Color.FromArgb(31, 133, 235));
        }

        /// <summary>
        /// Yields the list and chart panels in this order: PAM checkouts, access requests,
        /// checkouts, expired, expiring, entry types, and password ages. A list panel is skipped
        /// when it has no items, but the type pie chart is always yielded.
        /// </summary>
        private static IEnumerable<HtmlDashboardPanel> CreatePanels(Connection[] connections, Connection[] expiringConnections, Connection[] expiredConnections, HtmlDashboardListValue[] pamCheckOuts, HtmlDashboardListValue[] accessRequests)
        {
            // The null-conditional comparison is false for a null array, so the panel is simply
            // skipped.
            if (pamCheckOuts?.Length > 0)
            {
                yield return new HtmlDashboardListPanel(Properties.UIResources.gbPamCheckouts, false, pamCheckOuts);
            }

            if (accessRequests?.Length > 0)
            {
                // Unlike the other lists, which pass false, this panel passes
                // SecurityManager.IsAdministrator as its second argument.
                yield return new HtmlDashboardListPanel(Properties.UIResources.gbPendingAccessRequests, SecurityManager.IsAdministrator, accessRequests);
            }

            if (IsCheckoutSupported)
            {
                // Each item links to the entry with the protocol handler Open action and has no
                // secondary text.
                var checkOuts = connections.Where(c => c.IsCheckedOut(true)).ToArray();

                if (checkOuts.Length != 0)
                {
                    yield return new HtmlDashboardListPanel(Properties.UIResources.lblCheckouts, false, checkOuts.Select(c => new HtmlDashboardListValue(c.Name, string.Empty, c.GroupMain, ProtocolHandlerManager.GenerateUri(c, ProtocolHandlerAction.Open), HtmlExportManager.GetImageFromConnection(c))).ToArray());
                }
            }

            if (expiredConnections?.Length > 0)
            {
                // At most 50 entries are listed. GetXOfY adds a count suffix to the title only
                // when the list was cut.
                yield return new HtmlDashboardListPanel(Properties.UIResources.gbExpiredEntries + GetXOfY(expiredConnections, 50), false, expiredConnections.Take(50).Select(connection => new HtmlDashboardListValue(
                    connection.Name, 
                    string.Empty,
                    connection.GroupMain,
                    ProtocolHandlerManager.GenerateUri(connection, ProtocolHandlerAction.Open),
                    HtmlExportManager.GetImageFromConnection(connection))).ToArray());

            }

            if (expiringConnections?.Length > 0)
            {
                // The title includes the NotificationExpiringDays option, and each row shows how
                // many days remain before that entry expires. Example: an option of 15 and 80
                // expiring entries give a title with "15" and a suffix for 50 of 80.
                yield return new HtmlDashboardListPanel(string.Format("{0} - {1} {2}{3}", Daldevel.RemoteDesktopManager.Properties.UIResources.gbExpiringEntries, BusinessManager.OptionService.NotificationExpiringDays, Daldevel.RemoteDesktopManager.Properties.UIResources.lblDaysLowercase, GetXOfY(expiringConnections, 50)), false, expiringConnections.Take(50).Select(connection => new HtmlDashboardListValue(
                    connection.Name, 
                    string.Format("{0} {1}", connection.GetExpirationDays(), Properties.UIResources.lblDaysLowercase),
                    connection.GroupMain,
                    ProtocolHandlerManager.GenerateUri(connection, ProtocolHandlerAction.Open),
                    HtmlExportManager.GetImageFromConnection(connection))).ToArray());
            }

            // The pie chart panel gets no link (null) here.
            yield return new HtmlDashboardPieChartPanel(Properties.UIResources.gbTypes, null, CreateEntryTypePieChartValues().ToArray());

            // The password age chart links to a view picked by a fixed identifier through the
            // protocol handler View action.
            if (ActionManager.SupportPasswordAnalyzer)
            {
                yield return new HtmlDashboardPieChartPanel(Properties.UIResources.gbPasswordAges,  ProtocolHandlerManager.GenerateUriAction(ProtocolHandlerAction.View, "E3CF99F5-1027-47A5-9760-3EDDF4D196A6"), CreatePasswordAgePieChartValues(connections).ToArray());
            }
        }

        /// <summary>
        /// Buckets password ages into integer percentages. Any rounding remainder goes to the "less
        /// than 30 days" slice.
        /// </summary>
        private static IEnumerable<HtmlDashboardPieChartValue> CreatePasswordAgePieChartValues(Connection[] connections)
        {
            // The age comes from element 0 of PasswordHistory, in whole days truncated toward
            // zero. Entries with no history, or with a blank modified date string on that element,
            // are excluded from the count and from the total.
            var passwordAges = connections.Where(c => c.MetaInformation?.PasswordHistory?.Length > 0).Where(c => !string.IsNullOrWhiteSpace(c.MetaInformation?.PasswordHistory[0].ModifiedDateTimeString)).Select(c => (int)(DateTime.Now - c.MetaInformation.PasswordHistory[0].ModifiedDateTime).TotalDays).ToArray();
            var total = passwordAges.Length;

            if (total == 0)
            {
                yield break;
            }

            // Bucket limits are in days: 31–90, 91–180, 181–365, and over 365. Each percentage is
            // integer-divided, so it is rounded down.
            var threeMonths = passwordAges.Count(i => i > 30 && i <= 90) * 100 / total;
            var sixMonths = passwordAges.Count(i => i > 90 && i <= (180)) * 100 / total;
            var oneYear = passwordAges.Count(i => i > 180 && i <= (365)) * 100 / total;
            var overAYear = passwordAges.Count(i => i > 365) * 100 / total;
            // Worked example: ages 10, 20, 45, 100, 200, 400 and 500 give a total of 7. The 31–90
            // bucket is 100/7 = 14, the 91–180 bucket is 14, the 181–365 bucket is 14, and the
            // over-365 bucket is 200/7 = 28. That leaves 100-70 = 30 for this slice, although the
            // true share is about 28.6. Ages of 30 or less, including exactly 30, land here.
            var overAMonth = 100 - threeMonths - sixMonths - oneYear - overAYear;

            // Each slice is only yielded when its percentage is positive, so a bucket holding
            // under 1% of passwords disappears and its share ends up in this slice.
            if (overAMonth > 0)
            {
                yield return new HtmlDashboardPieChartValue(string.Format("{0} ({1}%)", Properties.UIResources.lblLessThan30Days, overAMonth), overAMonth / 100f, ImagePaletteType.PasswordAgeRecent30Day.GetPaletteColorAsColor());
            }

            if (threeMonths > 0)
            {
                // The localized format string takes the month count as {0}, and the percentage is
                // appended as {1}.
                yield return new HtmlDashboardPieChartValue(string.Format(Properties.UIResources.lblLessThanXMonths + " ({1}%)", 3, threeMonths), threeMonths / 100f, ImagePaletteType.SubConnection.GetPaletteColorAsColor());
            }

            if (sixMonths > 0)
            {
                yield return new HtmlDashboardPieChartValue(string.Format(Properties.UIResources.lblLessThanXMonths + " ({1}%)", 6, sixMonths), sixMonths / 100f, ImagePaletteType.Requests.GetPaletteColorAsColor());
            }

            if (oneYear > 0)
            {
                yield return new HtmlDashboardPieChartValue(string.Format("{0} ({1}%)", Properties.UIResources.lblLessThanOneYear, oneYear), oneYear / 100f, ImagePaletteType.PasswordAgeOverSixMonths.GetPaletteColorAsColor());
            }

            if (overAYear > 0)
            {
                yield return new HtmlDashboardPieChartValue(string.Format("{0} ({1}%)", Properties.UIResources.lblOverAYear, overAYear), overAYear / 100f, ImagePaletteType.PasswordAgeOverMoreThanAYear.GetPaletteColorAsColor());
            }
        }

        /// <summary>
        /// Collects license warnings, unless they are disabled in the options, and a warning for a
        /// plain HTTP server connection. Each warning carries an Id, a message and a protocol
        /// handler link.
        /// </summary>
        private static DashboardWarning[] GenerateDashboardWarnings()
        {
            var warnings = new List<DashboardWarning>();

            // GetLicenseWarnings is not run at all when warnings are disabled, so no license or
            // server calls are made either.
            if (!OptionManager.Options.DisableLicensesWarnings)
            {
                // Distinct collapses repeats, such as several expired licenses each yielding
                // Expired, into one warning per type.
                foreach (var warning in GetLicenseWarnings().Distinct())
                {
                    DashboardWarning dashboardWarning = null;
                    switch (warning)
                    {
                        case LicenseWarningType.Error:
                        case LicenseWarningType.Invalid:
                            // This Id is built from a hash of the registration serial with 10000
                            // iterations. It stays the same for a given serial and changes when
                            // the serial changes.
                            dashboardWarning = new DashboardWarning
                            {
                                Id = $"LicensesWarning-{Cryptography.Managed.HashPassword(Encoding.UTF8.GetBytes(RegistrationManager.Serial), 10000)}",
                                Message = RegistrationManager.GetLicenseWarningMessage(warning),
                                Url = ProtocolHandlerManager.GenerateUriAction(ProtocolHandlerAction.AccountRegister),
                                LinkMessage = Properties.UIResources.lblRegisterProduct
                            };
                            break;
                        case LicenseWarningType.Expiring:

                            // Expiring and Expired warnings use fixed Ids and are only built when
                            // the application is online. Both link to the licenses page.
                            if (!OfflineManager.IsOffline)
                            {
                                dashboardWarning = new DashboardWarning
                                {
                                    Id = "LicensesExpiring-EEC64947-AF55-43EA-959B-7E7E132A5C5E",
                                    Message = RegistrationManager.GetLicenseWarningMessage(warning),
                                    Url = ProtocolHandlerManager.GenerateUriAction(ProtocolHandlerAction.AccountLicenses),
                                    LinkMessage = Properties.UIResources.lblShowLicenses
                                };
                            }
                            break;
                        case LicenseWarningType.Expired:
                            if (!OfflineManager.IsOffline)
                            {
                                dashboardWarning = new DashboardWarning
                                {
                                    Id = "LicensesExpired-69EB2FF2-F983-4543-9E5B-6CBD7B4513BC",
                                    Message = RegistrationManager.GetLicenseWarningMessage(warning),
                                    Url = ProtocolHandlerManager.GenerateUriAction(ProtocolHandlerAction.AccountLicenses),
                                    LinkMessage = Properties.UIResources.lblShowLicenses
                                };
                            }

                            break;
                    }

                    warnings.Add(dashboardWarning);
                }

            }

            // Only database server data sources are checked, and the cast yields null for any
            // other class.
            if (ConnectionManager.DataSource.DataSourceType == DataSourceType.DatabaseServer)
            {
                var dataSource = ConnectionManager.DataSource as RDMSConnectionDataSource;

                if (dataSource != null && dataSource.Server.StartsWith("http://"))
                {
                    // The Id includes the data source ID, so each data source gets its own warning
                    // Id.
                    warnings.Add(new DashboardWarning
                    {
                        Id = $"HttpWarning-{dataSource.ID}",
                        Message = Properties.MsgResources.HttpConnectionsAreInsecureConsiderConfiguringTls,
                        LinkMessage = Properties.UIResources.lblLearnMore,
                        Url = ProtocolHandlerManager.GenerateUriAction(ProtocolHandlerAction.OpenWeb, "https://api.vendor.example/redirection/67e15cc2-0f73-4766-97e3-1447d1c28434;" + TrackingManager.CampaignRDMS),
                    });

                }
            }

            return warnings.ToArray();
        }

        /// <summary>
        /// Turns pending temporary access requests into list items with approve and reject links,
        /// newest first.
        /// </summary>
        private static HtmlDashboardListValue[] GetAccessRequestsDashboardListValues()
        {
            List<HtmlDashboardListValue> accessRequests = new List<HtmlDashboardListValue>();

            // When the data source has no access request support, the static AccessRequests field
            // keeps its previous value and the result is empty.
            if (ConnectionManager.DataSource.IsAccessRequestSupported)
            {
                AccessRequests = TemporaryAccessManager.GetAccessRequests(true);

                // A null result is stored in the static field as null before the method returns an
                // empty array.
                if (AccessRequests == null)
                {
                    return new HtmlDashboardListValue[] { };
                }

                // Only requests still waiting for approval are listed, sorted by RequestedDate
                // from newest to oldest.
                foreach (AccessRequestEntity r in AccessRequests.Where(r => r.Status == AccessRequestStatus.WaitingForApproval).OrderByDescending(r => r.RequestedDate))
                {
                    string text;

                    // The requester sees a waiting-for-processing note, while anyone else sees the
                    // requester's user name after the duration.
                    if (TemporaryAccessManager.IsRequestedByCurrentUser(r))
                    {
                        text = $"{string.Format(Properties.UIResources.lblAccessDurationX, r.RequestedDurationDisplay)} | {Properties.UIResources.lblWaitingProcess}";
                    }
                    else
                    {
                        text = $"{string.Format(Properties.UIResources.lblAccessDurationX, r.RequestedDurationDisplay)} | {string.Format(Properties.UIResources.lblRequestedByX, r.RequestedLoggedUserName)}";
                    }

                    // The title is the localized action followed by the text of the connection
                    // found by ConnectionID. The item has no link of its own, and its two extra
                    // icons carry the approve and reject protocol handler URIs for the request ID.
                    accessRequests.Add(new HtmlDashboardListValue($"{LocalizationManager.GetEnumText(r.RequestedAction)} - {ConnectionManager.FindConnection(r.ConnectionID)}", string.Empty, text, null, ImageResources.GetSvgRaw(SvgNames.TemporaryAccess, ImagePaletteType.Requests), null, ImageResources.GetSvgRaw(SvgNames.Accept, ImagePaletteType.SubConnection), ImageResources.GetSvgRaw(SvgNames.Delete, ImagePaletteType.PasswordAgeOverMoreThanAYear), ProtocolHandlerManager.GenerateAccessRequestUri(ProtocolHandlerAction.ApproveRequest, r.ID), ProtocolHandlerManager.GenerateAccessRequestUri(ProtocolHandlerAction.RejectRequest, r.ID)));
                }
            }

            return accessRequests.ToArray();
        } 

        /// <summary>
        /// Public shared state, replaced by the two loader methods while a dashboard is generated
        /// and empty until then.
        /// </summary>
        public static AccessRequestEntity[] AccessRequests = new AccessRequestEntity[] { };
        public static PamCheckout[] PamCheckouts = new PamCheckout[] { };

        /// <summary>
        /// Lazily yields license warning types. It yields nothing unless a serial parses into a
        /// license or the current user is an administrator.
        /// </summary>
        private static IEnumerable<LicenseWarningType> GetLicenseWarnings()
        {
            // The registration serial is checked first. An expired serial yields Error, and one
            // expiring soon yields Invalid.
            var licorice = LicoriceLicense.Create(RegistrationManager.Serial);

            if (licorice != null)
            {
                if (licorice.IsExpired())
                {
                    yield return LicenseWarningType.Error;
                }

                if (licorice.IsExpiringSoon())
                {
                    yield return LicenseWarningType.Invalid;
                }
            }

            // Server licenses are listed only for administrators. Each license can yield both
            // Expired and Expiring, and the caller removes repeats.
            if (SecurityManager.IsAdministrator)
            {
                var licenses = SecurityManager.DefaultManager.GetLicenses();
                foreach (var license in licenses)
                {
                    if (license.IsExpired)
                    {
                        yield return LicenseWarningType.Expired;
                    }

                    if (license.ExpiringSoon)
                    {
                        yield return LicenseWarningType.Expiring;
                    }
                }
            }
        }

        /// <summary>
        /// Builds PAM checkout list items, only when the data source is an
        /// RDMSConnectionDataSource, and stores the raw result in the static PamCheckouts field.
        /// </summary>
        private static HtmlDashboardListValue[] GetPamCheckOutDashboardListValues()
        {
            List<HtmlDashboardListValue> values = new List<HtmlDashboardListValue>();

            if (ConnectionManager.DataSource is RDMSConnectionDataSource dataSource)
            {
                // For any other data source type, the field keeps its previous value and an empty
                // array is returned.
                PamCheckouts = dataSource.GetActivePendingPamCheckouts();
                
                if (PamCheckouts == null)
                {
                    return new HtmlDashboardListValue[] { };
                }

                foreach (var pamCheckout in PamCheckouts)
                {
                    HtmlDashboardListValue value = null;
                    // An Available checkout links to the CheckOut action with a check-out icon,
                    // and a CheckedOut one links to CheckIn with a check-in icon. Any other status
                    // creates no item.
                    switch (pamCheckout.Status)
                    {
                        case CheckoutStatus.Available:
                            value = new HtmlDashboardListValue($"{string.Format(Properties.UIResources.lblPrivilegedAccountX, pamCheckout.CredentialName)}", String.Empty, string.Format(Properties.UIResources.lblRequestedByX, pamCheckout.UserName), ProtocolHandlerManager.GeneratePamCheckoutUri(pamCheckout, ProtocolHandlerAction.CheckOut), ImageResources.GetSvgRaw(SvgNames.CheckOut, ImagePaletteType.SubConnection));
                            break;
                        case CheckoutStatus.CheckedOut:
                            value = new HtmlDashboardListValue($"{string.Format(Properties.UIResources.lblPrivilegedAccountX, pamCheckout.CredentialName)}", String.Empty, string.Format(Properties.UIResources.lblRequestedByX, pamCheckout.UserName), ProtocolHandlerManager.GeneratePamCheckoutUri(pamCheckout, ProtocolHandlerAction.CheckIn), ImageResources.GetSvgRaw(SvgNames.CheckIn, ImagePaletteType.PasswordAgeOverMoreThanAYear));
                            break;
                    }

                    // Skipped statuses leave value null, so only the two handled statuses reach
                    // the list and the header count.
                    if (value != null)
                    {
                        values.Add(value);
                    }
                }
            }

            return values.ToArray();
        }

        /// <summary>
        /// Returns a suffix such as " 50 of 73", using the MsgResources.XofY format, when there are
        /// more items than shown. It returns an empty string when the list fits or is null or
        /// empty.
        /// </summary>
        private static string GetXOfY(Connection[] items, int x)
        {
            if (items.IsNullOrEmpty())
            {
                return string.Empty;
            }

            var total = items.Length;

            // Example: x=50 with 50 items returns an empty string, and with 51 items returns the
            // formatted " 50 of 51" text.
            if (total > x)
            {
                return " " + string.Format(MsgResources.XofY, x, total);
            }

            return string.Empty;
        }
    }
}
