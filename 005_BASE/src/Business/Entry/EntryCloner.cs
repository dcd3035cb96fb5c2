/*
 * Copies an object deeply by writing its runtime type to XML text and reading that text back, or
 * by a JSON round trip when the XML serializer rejects the type; members the serializer skips keep
 * their constructor values in the copy.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>Deep copies of entry settings objects through their XML form (JSON when a type has no XML form).</summary>
    internal static class EntryCloner
    {
        /// <summary>
        /// One XmlSerializer per runtime type, built on first use and shared by all threads; it is
        /// keyed by source.GetType() rather than T, so a derived object passed as its base type
        /// keeps its own members.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, XmlSerializer> serializers = new ConcurrentDictionary<Type, XmlSerializer>();

        public static T DeepCopy<T>(T source) where T : class
        {
            if (source == null)
            {
                return null;
            }

            try
            {
                XmlSerializer serializer = serializers.GetOrAdd(source.GetType(), t => new XmlSerializer(t));
                using (var writer = new StringWriter())
                {
                    serializer.Serialize(writer, source);
                    using (var reader = new StringReader(writer.ToString()))
                    {
                        return (T)serializer.Deserialize(reader);
                    }
                }
            }
            catch (InvalidOperationException)
            {
                // Reached when XmlSerializer throws InvalidOperationException; Replace makes JSON
                // build new collections and objects instead of adding to those the constructor
                // made, which would duplicate list items.
                var settings = new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace };
                return (T)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(source, settings), source.GetType(), settings);
            }
        }
    }
}
