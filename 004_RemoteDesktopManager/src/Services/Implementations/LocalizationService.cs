/*
 * Supplies interface texts and culture settings, mostly by reading resource strings or passing
 * calls on to LocalizationManager. It holds no state, so each property is read again on every
 * access and follows whatever culture the manager or the current thread holds at that moment.
 */
using System.Globalization;
using Daldevel.RemoteDesktopManager.Localizations;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>Texts and cultures of the user interface (see <see cref="LocalizationManager"/>).</summary>
    public class LocalizationService : ILocalizationService
    {
        public string ServiceName => nameof(LocalizationService);

        public string CreatedByUnknown => UIResources.lblUnknown;

        /// <summary>The date and time pattern of the interface culture ("yyyy-MM-dd HH:mm:ss" style).</summary>
        public string CurrentDateTimeFormat
        {
            get
            {
                // The pattern comes from the interface culture, not the system one. For the
                // invariant culture it joins "MM/dd/yyyy" and "HH:mm:ss" into "MM/dd/yyyy
                // HH:mm:ss".
                DateTimeFormatInfo format = LocalizationManager.UICulture.DateTimeFormat;
                return format.ShortDatePattern + " " + format.LongTimePattern;
            }
        }

        public CultureInfo InitialCultureInfo => LocalizationManager.InitialCultureInfo;

        /// <summary>The culture of the system, whatever language the interface is shown in: dates and numbers follow it.</summary>
        public CultureInfo OriginalCultureInfo => CultureInfo.CurrentCulture;

        public LocalizationSource Source => LocalizationManager.Source;

        /// <summary>
        /// The VPN product name comes from another resource set and is put into the message's
        /// format placeholder, so both texts follow the interface language.
        /// </summary>
        public string UnableToConnectSonicWallVPN => string.Format(MsgResources.UnableToConnectToTheSonicWallVPNX, BusinessResources.VPNApplication_SonicWall);

        public string UnableToDisconnectSonicWallVPN => MsgResources.UnableToDisconnectFromTheSonicWallVPN;

        public string UnableToOpenCommunicationSessionContinue => MsgResources.UnableToOpenCommunicationSessionContinue;

        public string UnableToOpenVPNContinue => MsgResources.UnableToOpenVPNContinue;

        public CultureInfo CreateCultureInfo(string language)
        {
            return LocalizationManager.CreateCultureInfo(language);
        }

        public string GetEnumText<T>(T enumValue)
        {
            return LocalizationManager.GetEnumText(enumValue);
        }

        public string GetYesNo(bool value)
        {
            // Yes and no come from the interface resources, so they are shown in the interface
            // language rather than the system one.
            return value ? UIResources.lblYes : UIResources.lblNo;
        }
    }
}
