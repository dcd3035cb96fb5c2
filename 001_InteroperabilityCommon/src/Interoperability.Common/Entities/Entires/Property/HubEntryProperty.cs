/*
 * Converts between flat property objects and the hub's generic embedded-entry form.
 * PropCustomField and PropPortForward read an embedded entry's property list by matching
 * PropertyDefinitionKey and taking the first value of the matching typed array. ToEmbeddedEntry
 * rebuilds the list with the same keys, writing each field as a single-element array.
 * PropCredential holds credential fields and stores
 * PasswordQualityHelper.GetZxcvbnPasswordStrength of each non-empty password it is given. It
 * replaces the password in place through a HubInstance and renders a masked text form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Converters;

using Daldevel.Hub.Interoperability.Common;
using Daldevel.Hub.Interoperability.Entities.Instances;

namespace Daldevel.Hub.Interoperability.Entities.Entries.Property
{
    public class PropCredential : ISensitiveDataHolder
    {
        private string _Password;
        
        /// <summary>
        /// Starts as PasswordQualityEstimator.Always and changes only when a non-empty value goes
        /// through the Password setter.
        /// </summary>
        internal  PasswordQualityEstimator? PasswordQuality { get; set; } = PasswordQualityEstimator.Always;
        public  string Domain { get; set; }

        public  string Password
        {
            get
            {
                return _Password;
            }
            set 
            { 
                _Password = value;
                // Null or empty values skip the estimate, so setting "abc" and then "" leaves the
                // rating computed for "abc".
                if (!string.IsNullOrEmpty(value))
                    PasswordQuality = PasswordQualityHelper.GetZxcvbnPasswordStrength(_Password);
            }
        }

        public  Guid SourceCredentialID { get; set; }

        public  string Username { get; set; }

        public  Guid PasswordTemplateID { get; set; }

        public PasswordTemplateEnforcementEnum passwordTemplateEnforcementEnum { get; set; }

        public PasswordTemplateSelectionEnum PasswrodTemplateSelectionEnum { get; set; }

        public void Decrypt(HubInstance instance)
        {
            // Writes the backing field directly, so PasswordQuality is not recomputed from the
            // decrypted text and still reflects the last value set through the setter.
            _Password  =instance.DecryptPassword(Password);
        }

        public void Encrypt(HubInstance instance)
        {
            // The same in-place replacement as Decrypt: afterwards Password returns whatever
            // EncryptPassword produced.
            _Password = instance.EncryptPassword(_Password);
        }
        public override string ToString()
        {
            // The password appears only as a fixed mask. Domain, SourceCredentialID, Username and
            // PasswordTemplateID are added only when non-empty, while both enum names are always
            // appended.
            string txt = "";

            if (Domain != null && Domain != string.Empty)
                txt += "Domain: " + Domain + ", ";

            if (Password != null && Password != string.Empty)
                txt += "Password: ******** , ";

            if (SourceCredentialID != Guid.Empty)
                txt += "SourceCredentialId: " + SourceCredentialID.ToString() + " , ";

            if (Username != null && Username != string.Empty)
                txt += "Username: " + Username + " , ";

            txt += "Password Source: " + Enum.GetName(typeof(PasswordTemplateSelectionEnum), PasswrodTemplateSelectionEnum) + " , ";

           
            if (PasswordTemplateID != Guid.Empty)
                txt += "Password Template Id: " + PasswordTemplateID.ToString() + " , ";

            txt += "Password Validation: " + Enum.GetName(typeof(PasswordTemplateEnforcementEnum), passwordTemplateEnforcementEnum);

            return txt;
        }
    }
    public class PropCustomField
    {
        public PropCustomField()
        {
            // ToEmbeddedEntry copies this key onto the entry it builds.
            EntryDefinitionKey = "!CustomField";
        }
        public PropCustomField(AssetEmbeddedOrReferencedEntry assetEmbeddedOrReferencedEntry) : this()
        {
            // The lambda returns true for every property, so All visits the whole list. Unknown
            // keys are ignored, and a repeated key overwrites the earlier value; for example, two
            // "!Name" properties leave the second.
            assetEmbeddedOrReferencedEntry.EmbeddedEntry.Properties.All(p =>
            {


                switch (p.PropertyDefinitionKey)
                {
                    case "!Name":
                        // First() throws InvalidOperationException when the matching value array
                        // is empty; the same holds for each case below.
                        Name = p.StringValues.First();
                        break;
                    case "!Value":
                        Value = p.StringValues.First();
                        break;
                    case "!SensitiveValue":
                        SensitiveValue = p.StringValues.First();
                        break;
                    case "!ValueType":
                        ValueType = p.IntegerValues.First();
                        break;
                    case "!BooleanValue":
                        BooleanValue = p.BooleanValues.First();
                        break;

                }
                return true;
            });
        }

        public  string EntryDefinitionKey { get; set; }

        
        public  string Name { get; set; }
        
        public  string Value { get;  set; }
        
        public  string SensitiveValue { get;  set; }
        
        public  long ValueType { get;  set; }
        
        public  bool BooleanValue { get;  set; }

        public AssetEmbeddedEntry ToEmbeddedEntry()
        {
            // All five properties are emitted in a fixed order, each in a one-element array, so a
            // null string is sent as an array holding null. The keys match those the constructor
            // reads.
            AssetEmbeddedEntry assetEmbeddedEntry = new AssetEmbeddedEntry() { EntryDefinitionKey = EntryDefinitionKey };

            var list = new List<AssetProperty>();

            list.Add(new AssetProperty("!Name", AssetPropertyType.String, new string[] { Name }));
            list.Add(new AssetProperty("!Value", AssetPropertyType.String, new string[] { Value }));
            // SensitiveValue is the only field typed ProtectedString rather than String.
            list.Add(new AssetProperty("!SensitiveValue", AssetPropertyType.ProtectedString, new string[] { SensitiveValue }));
            list.Add(new AssetProperty("!ValueType", AssetPropertyType.Integer, new long[] { ValueType }));
            list.Add(new AssetProperty("!BooleanValue", AssetPropertyType.Boolean, new bool[] { BooleanValue }));

            assetEmbeddedEntry.Properties = list.ToArray();

            return assetEmbeddedEntry;
        }
    }

    public class PropPortForward
    {
        public PropPortForward()
        {
            EntryDefinitionKey = "!PortForward";
        }
        public PropPortForward(AssetEmbeddedOrReferencedEntry assetEmbeddedOrReferencedEntry) : this()
        {
            // Unlike PropCustomField, an unrecognised key returns false, which stops All, so later
            // properties are not read. For keys "!Mode", "!Other", "!Src", only Mode is set and
            // Source stays null.
            assetEmbeddedOrReferencedEntry.EmbeddedEntry.Properties.All(p =>
            {


                switch (p.PropertyDefinitionKey)
                {
                    case "!Mode":
                        Mode = p.IntegerValues.First();
                        break;
                    case "!Src":
                        Source = p.StringValues.First();
                        break;
                    case "!SrcPort":
                        SourcePort = p.IntegerValues.First();
                        break;
                    case "!Destination":
                        Destination = p.StringValues.First();
                        break;
                    case "!DestinationPort":
                        DestinationPort = p.IntegerValues.First();
                        break;                 
                    default:
                        return false;
                }
                return true;
            });
        }

        public  string EntryDefinitionKey { get; set; }

        
        public  long Mode { get; set; }
        
        public  string Source { get; set; }    

        public  long SourcePort { get; set; }

        public  string Destination { get; set; } 

        public  long DestinationPort { get; set; }


        public AssetEmbeddedEntry ToEmbeddedEntry()
        {
            // Writes all five fields under the keys the constructor matches, each as a one-element
            // array.
            AssetEmbeddedEntry assetEmbeddedEntry = new AssetEmbeddedEntry() { EntryDefinitionKey = EntryDefinitionKey };

            var list = new List<AssetProperty>();

            list.Add(new AssetProperty("!Mode", AssetPropertyType.Integer, new long[] { Mode }));

            list.Add(new AssetProperty("!Src", AssetPropertyType.String, new string[] { Source }));
            list.Add(new AssetProperty("!SrcPort", AssetPropertyType.Integer, new long[] { SourcePort }));

            list.Add(new AssetProperty("!Destination", AssetPropertyType.String, new string[] { Destination }));
            list.Add(new AssetProperty("!DestinationPort", AssetPropertyType.Integer, new long[] { DestinationPort }));

            assetEmbeddedEntry.Properties = list.ToArray();

            return assetEmbeddedEntry;
        }

        public override string ToString()
        {
            // A null Source or Destination concatenates as an empty string.
            return "Mode: " + Mode + " Source: " + Source + "Source Port: " + SourcePort + " Destination: " + Destination + " Destination Port: " + DestinationPort;
        }

    }





}
