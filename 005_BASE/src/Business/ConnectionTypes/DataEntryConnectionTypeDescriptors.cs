/*
 * Declares two data-entry descriptors, one for credit cards and one for offline crypto wallets.
 * Each passes only its resource name, DataEntryConnectionType value and SVG icon name to the
 * DataEntryConnectionTypeDescriptor base and adds no behaviour of its own.
 */
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Credit card number, expiry and code.</summary>
    public class DataEntryCreditCardConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        /// <summary>
        /// Changes no base setting, so every setting comes from the base class.
        /// </summary>
        public DataEntryCreditCardConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryType_CreditCard, DataEntryConnectionType.CreditCard, SvgNames.DataEntryCreditCard)
        {
        }
    }

    /// <summary>Cryptocurrency wallet kept offline (seed, keys).</summary>
    public class DataEntryCryptoColdStorageConnectionTypeDescriptor : DataEntryConnectionTypeDescriptor
    {
        /// <summary>
        /// Like the credit-card descriptor, changes no base setting.
        /// </summary>
        public DataEntryCryptoColdStorageConnectionTypeDescriptor()
            : base(BusinessResources.DataEntryType_CryptoColdStorage, DataEntryConnectionType.CryptoColdStorage, SvgNames.DataEntryCryptoColdStorage)
        {
        }
    }
}
