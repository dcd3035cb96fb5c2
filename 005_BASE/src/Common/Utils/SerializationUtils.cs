/*
 * Turns objects into indented XML text through XmlSerializer and reads such text back into a given
 * type.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Daldevel.Utils
{
    // XML (XmlSerializer) text of objects, without the xsi/xsd namespace declarations.
    public static class SerializationUtils
    {
        public static string SaveObjectToString(this object value)
        {
            if (value == null)
            {
                return null;
            }

            var namespaces = new XmlSerializerNamespaces();
            namespaces.Add(string.Empty, string.Empty);
            // The writer's own Encoding decides the encoding named in the XML declaration.
            // Utf8StringWriter reports UTF-8, so the text says utf-8 rather than the utf-16 a
            // plain StringWriter reports.
            var settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
            using (var writer = new Utf8StringWriter())
            using (var xmlWriter = XmlWriter.Create(writer, settings))
            {
                new XmlSerializer(value.GetType()).Serialize(xmlWriter, value, namespaces);
                // Flush moves buffered output into the StringWriter before it is read.
                xmlWriter.Flush();
                return writer.ToString();
            }
        }

        // With returnDefaultOnError, text that does not deserialize gives default(T) instead of an exception.
        public static T LoadObjectFromString<T>(this string xml, bool returnDefaultOnError = false)
        {
            // Null or empty text gives default(T) at once, whatever returnDefaultOnError says.
            if (string.IsNullOrEmpty(xml))
            {
                return default(T);
            }

            try
            {
                using (var reader = new StringReader(xml))
                {
                    // XmlSerializer reports malformed or mismatched XML as
                    // InvalidOperationException, the only exception the filter below can swallow.
                    return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
                }
            }
            catch (InvalidOperationException) when (returnDefaultOnError)
            {
                return default(T);
            }
        }

        private sealed class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding => new UTF8Encoding(false);
        }
    }
}
