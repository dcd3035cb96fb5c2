/*
 * Holds the descriptive details of an entry (asset, contact, vendor, custom fields, dates)
 * together with its password history, and tells whether any of it was filled in. IsEmpty inspects
 * the writable public properties by reflection, so a newly added property counts for it as long as
 * it is a string, array, nullable date or bool. Clone and ClonePasswordHistoryList hand the
 * copying to EntryCloner.DeepCopy. SavePasswordHistory grows the history by replacing the
 * PasswordHistory array with a longer one instead of changing it in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>The "more information" of an entry: asset, contact, custom fields, expiration and password history.</summary>
    public partial class ConnectionMetaInformation
    {
        /// <summary>
        /// Entries stay in the order they were added, and SavePasswordHistory finds the latest one
        /// by ModifiedDateTime, not by position. Adding an entry replaces the array with a new one,
        /// so a caller still holding the old array does not see the new entry.
        /// </summary>
        public PasswordHistory[] PasswordHistory { get; set; } = new PasswordHistory[0];

        /// <summary>The history entries kept when the information itself is not copied (e.g. applying a template).</summary>
        public PasswordHistory[] SafePasswordHistory { get; set; } = new PasswordHistory[0];

        public string Address { get; set; } = string.Empty;

        /// <summary>
        /// An enum, so IsEmpty never looks at it: any value here still leaves the information
        /// counted as empty. The same holds for ContactMode, ContactType and VendorMode.
        /// </summary>
        public DefaultBoolean AllowMultipleConnections { get; set; }

        public string AssociatedEmail { get; set; } = string.Empty;

        public string Cell { get; set; } = string.Empty;

        public string City { get; set; } = string.Empty;

        public string Company { get; set; } = string.Empty;

        public string ConnectionSubType { get; set; } = string.Empty;

        public string ContactDomain { get; set; } = string.Empty;

        public string ContactLinkID { get; set; } = string.Empty;

        public ContactMode ContactMode { get; set; }

        public string ContactPassword { get; set; } = string.Empty;

        public ContactConnectionType ContactType { get; set; }

        public string ContactUsername { get; set; } = string.Empty;

        public string Country { get; set; } = string.Empty;

        /// <summary>
        /// A true Hidden flag on its own makes IsEmpty false, even when the matching title and
        /// value are empty.
        /// </summary>
        public bool CustomField1Hidden { get; set; }

        public string CustomField1Title { get; set; } = string.Empty;

        public string CustomField1Value { get; set; } = string.Empty;

        public bool CustomField2Hidden { get; set; }

        public string CustomField2Title { get; set; } = string.Empty;

        public string CustomField2Value { get; set; } = string.Empty;

        public bool CustomField3Hidden { get; set; }

        public string CustomField3Title { get; set; } = string.Empty;

        public string CustomField3Value { get; set; } = string.Empty;

        public string CustomField4Title { get; set; } = string.Empty;

        public string CustomField4Value { get; set; } = string.Empty;

        public string CustomField5Title { get; set; } = string.Empty;

        public string CustomField5Value { get; set; } = string.Empty;

        /// <summary>
        /// An array with at least one element makes IsEmpty false, even if that element is an empty
        /// string.
        /// </summary>
        public string[] CustomServerFeatureRoles { get; set; } = new string[0];

        public string CustomerNumber { get; set; } = string.Empty;

        public string Domain { get; set; } = string.Empty;

        public string Email { get; set; } = string.Empty;

        public DateTime? Expiration { get; set; }

        public string Fax { get; set; } = string.Empty;

        public string FirstName { get; set; } = string.Empty;

        public string IP { get; set; } = string.Empty;

        public bool IsJumpHost { get; set; }

        public bool JumpForceNewSession { get; set; }

        public string Keywords { get; set; } = string.Empty;

        public string LastName { get; set; } = string.Empty;

        public string MAC { get; set; } = string.Empty;

        public string MachineName { get; set; } = string.Empty;

        public string Notes { get; set; } = string.Empty;

        public string Phone { get; set; } = string.Empty;

        public DateTime? PurchaseDate { get; set; }

        public string SerialNumber { get; set; } = string.Empty;

        public string ServerHomePageUrl { get; set; } = string.Empty;

        public string ServerRemoteManagementUrl { get; set; } = string.Empty;

        public string ServiceTag { get; set; } = string.Empty;

        public string Site { get; set; } = string.Empty;

        public string State { get; set; } = string.Empty;

        public string SupportServiceLevel { get; set; } = string.Empty;

        public string UPN { get; set; } = string.Empty;

        public string Vendor { get; set; } = string.Empty;

        public string VendorLinkID { get; set; } = string.Empty;

        public VendorMode VendorMode { get; set; }

        public string VirtualMachineName { get; set; } = string.Empty;

        public string VirtualMachineType { get; set; } = string.Empty;

        public DateTime? Warranty { get; set; }

        public string WorkPhone { get; set; } = string.Empty;

        public string ZipCode { get; set; } = string.Empty;

        public bool CustomField4Hidden { get; set; }

        public bool CustomField5Hidden { get; set; }

        /// <summary>True when no information was entered.</summary>
        [XmlIgnore, JsonIgnore]
        public bool IsEmpty
        {
            get
            {
                // GetProperties returns the public properties of the whole type, including those
                // declared in other parts of the partial class.
                foreach (PropertyInfo property in typeof(ConnectionMetaInformation).GetProperties())
                {
                    // Read-only properties, IsEmpty among them, are skipped, which also keeps this
                    // getter from calling itself. Indexers are skipped because GetValue with no
                    // index arguments would throw for them.
                    if (!property.CanWrite || property.GetIndexParameters().Length > 0)
                    {
                        continue;
                    }

                    object value = property.GetValue(this, null);
                    // Only four kinds of value count as entered: a non-empty string, a non-empty
                    // array, a set date and a true bool. Nulls, empty strings and arrays, false
                    // and enum values fall through to the next property.
                    switch (value)
                    {
                        case string text when text.Length > 0:
                            return false;
                        case Array array when array.Length > 0:
                            return false;
                        // Reached only for a DateTime? that has a value, because a null one boxes
                        // to null. Any set date counts, even DateTime.MinValue.
                        case DateTime _:
                            return false;
                        case bool flag when flag:
                            return false;
                    }
                }

                // Example: a new instance with only Notes = "x" returns false at Notes, while a
                // new instance left at every default gets here and returns true.
                return true;
            }
        }

        public ConnectionMetaInformation Clone()
        {
            // The copy comes wholly from EntryCloner.DeepCopy, and nothing is adjusted afterwards.
            return EntryCloner.DeepCopy(this);
        }

        /// <summary>A copy of the password history (null when there is none).</summary>
        public List<PasswordHistory> ClonePasswordHistoryList()
        {
            // Only a null array gives null. An empty array gives an empty list.
            if (PasswordHistory == null)
            {
                return null;
            }

            // Null elements are dropped, so the list can be shorter than the array. Each remaining
            // entry goes through EntryCloner.DeepCopy.
            return PasswordHistory.Where(h => h != null).Select(EntryCloner.DeepCopy).ToList();
        }

        /// <summary>
        /// Records a password in the history. Without <paramref name="force"/> nothing is recorded when the password is
        /// the one recorded last; empty passwords are never recorded.
        /// </summary>
        public void SavePasswordHistory(string password, bool force = false)
        {
            // Covers both null and "", so not even force can record an empty password.
            if (string.IsNullOrEmpty(password))
            {
                return;
            }

            // A null history is read as empty, and the new array built below then replaces it.
            PasswordHistory[] history = PasswordHistory ?? new PasswordHistory[0];
            // The latest entry is the one with the greatest ModifiedDateTime, not the last in the
            // array. OrderBy is stable, so among equal timestamps the one later in the array wins.
            PasswordHistory last = history.Where(h => h != null).OrderBy(h => h.ModifiedDateTime).LastOrDefault();
            // The comparison is ordinal and case-sensitive. Example: with "a" at 10:00 and "b" at
            // 11:00, saving "b" returns here, while saving "B" or "a" adds an entry, and force
            // adds "b" again.
            if (!force && last != null && string.Equals(last.Password, password, StringComparison.Ordinal))
            {
                return;
            }

            // Each entry gets a new Guid as ItemID, the local clock time from DateTime.Now and the
            // operating-system user name of the current process.
            var entry = new PasswordHistory
            {
                ItemID = Guid.NewGuid().ToString(),
                ModifiedDateTime = DateTime.Now,
                LoggedModifiedBy = Environment.UserName,
                Password = password,
            };
            // Concat builds a new array, so the new entry is always last in the array, even when
            // other entries carry later timestamps.
            PasswordHistory = history.Concat(new[] { entry }).ToArray();
        }
    }
}
