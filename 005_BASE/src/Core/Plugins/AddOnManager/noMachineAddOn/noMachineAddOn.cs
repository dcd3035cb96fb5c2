/*
 * Holds a profile path or profile bytes, a starting method, a user name and a password, and
 * converts the whole object to and from XML. The password is stored only in encrypted form in
 * SafePassword. The Password property encrypts on set and decrypts on get with Key(), and it is
 * marked XmlIgnore, so only the encrypted value is written to XML.
 */
#region

using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.ComponentModel;
using CoreTypes = RemoteDesktopManager.Core.Types;
using Daldevel.Utils;
using RemoteDesktopManager.Core.AddOns.MessageTransport;

#endregion

namespace RemoteDesktopManager.AddOn
{
    public class NoMachineConfiguration
    {
        #region ENUM

        public enum StartingMethodType
        {
            ProfileOnDisk,
            ProfileInSession
        }

        #endregion ENUM

        #region CONSTRUCTORS

        /// <summary>
        /// These defaults match the DefaultValue attributes below, which let XmlSerializer leave
        /// members that still hold them out of the output.
        /// </summary>
        public NoMachineConfiguration()
        {
            this.Profile = string.Empty;
            this.ProfileData = null;
            this.StartingMethod= StartingMethodType.ProfileOnDisk;
            this.Username = string.Empty;
            // This assignment runs the Password setter, so SafePassword is set through Encrypt
            // rather than directly.
            this.Password = string.Empty;
        }

        #endregion

        [XmlIgnore]
        public string Password
        {
            get
            {
                // Decrypts on every read; nothing is cached, so the value always reflects the
                // current SafePassword.
                return AddOnServices.Decrypt(this.SafePassword, this.Key());
            }

            set
            {
                this.SafePassword = AddOnServices.Encrypt(value, this.Key());
            }
        }

        [DefaultValue("")]
        public string Profile { get; set; }

        [DefaultValue(null)]
        public byte[] ProfileData { get; set; }

        [DefaultValue("")]
        public string SafePassword { get; set; }

        [DefaultValue(StartingMethodType.ProfileOnDisk)]
        public StartingMethodType StartingMethod { get; set; }

        [DefaultValue("")]
        public string Username { get; set; }

        #region METHODS

        /// <summary>
        /// Creates an instance of object from an Xml.
        /// </summary>
        /// <param name="parameters">  Options for controlling the operation. </param>
        /// <returns> An instance of this object. </returns>
        public static NoMachineConfiguration FromXml(string parameters)
        {
            // Only SafePassword is read from the XML, and Password is then derived from it on
            // access with the same key.
            return parameters.LoadObjectFromString<NoMachineConfiguration>(true);
        }

        /// <summary> Convert an object instance to Xml. </summary>
        /// <returns>   Xml (XML encoded). </returns>
        public string ToXml()
        {
            return this.SaveObjectToString();
        }

        /// <summary>
        /// Encrypt and Decrypt both get this same value, which is what lets a stored password be
        /// read back.
        /// </summary>
        private string Key()
        {
            return "{00000000-0000-0000-0000-000000000000}";
        }

        #endregion
    }
}
