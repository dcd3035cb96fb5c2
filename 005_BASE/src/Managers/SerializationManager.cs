using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>
    /// XML (de)serialization of settings, entries and other stored objects. Members whose declared type has derived
    /// classes (data sources, settings kinds, ...) are written with their actual type: the serializer of a type knows
    /// every class derived from a class reachable through its public properties.
    /// </summary>
    public static partial class SerializationManager
    {
        /// <summary>
        /// Building an XmlSerializer is costly. The framework does not cache serializers built with
        /// extra types and generates new code on every such call, so both kinds are kept here for
        /// the life of the process.
        /// </summary>
        private static readonly Dictionary<Type, XmlSerializer> serializers = new Dictionary<Type, XmlSerializer>();
        private static readonly Dictionary<string, XmlSerializer> extraTypeSerializers = new Dictionary<string, XmlSerializer>();
        /// <summary>
        /// One lock guards both caches. A serializer is built while holding it, so the first use of
        /// one type makes other first uses wait.
        /// </summary>
        private static readonly object sync = new object();

        /// <summary>Entries are loaded through the connection loader (kept for the option of that name).</summary>
        public static bool UseConnectionLoaderManager { get; set; }

        public static bool IsXml(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }

            // A leading byte order mark or whitespace does not keep the text from counting as XML.
            string trimmed = text.TrimStart('\uFEFF', ' ', '\t', '\r', '\n');
            if (!trimmed.StartsWith("<", StringComparison.Ordinal))
            {
                return false;
            }

            try
            {
                // The whole text is read, so only a well-formed document counts. A document type
                // declaration makes the reader throw, and the text then counts as not XML.
                using (var reader = XmlReader.Create(new StringReader(trimmed), new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit }))
                {
                    while (reader.Read())
                    {
                    }
                }

                return true;
            }
            catch (XmlException)
            {
                return false;
            }
        }

        public static object LoadObjectFromBytes(byte[] data, Type type, bool silent = false)
        {
            if (data == null || data.Length == 0)
            {
                return null;
            }

            return Load(() => new MemoryStream(data), type, silent);
        }

        public static object LoadObjectFromFile(string fileName, Type type, bool silent = false)
        {
            // With silent set, a missing file is not checked here; opening it fails inside Load,
            // which gives null.
            if (!silent && !File.Exists(fileName))
            {
                throw new FileNotFoundException(fileName);
            }

            return Load(() => File.OpenRead(fileName), type, silent);
        }

        public static T LoadObjectFromFile<T>(string fileName, bool silent = false)
        {
            // A null result becomes default(T), also for value types.
            return (T)(LoadObjectFromFile(fileName, typeof(T), silent) ?? default(T));
        }

        public static object LoadObjectFromString(string text, Type type, bool silent = false, Type[] extraTypes = null)
        {
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            // Without extra types, the cached serializer is used, with its derived classes found
            // by reflection.
            XmlSerializer serializer = extraTypes == null || extraTypes.Length == 0 ? GetSerializer(type) : GetSerializer(type, extraTypes);
            try
            {
                using (var reader = new StringReader(text))
                {
                    return serializer.Deserialize(reader);
                }
            }
            catch (Exception ex) when (silent)
            {
                LogManager.LogDebug(ex, false, false);
                return null;
            }
        }

        public static T LoadObjectFromString<T>(string text, bool silent = false)
        {
            return (T)(LoadObjectFromString(text, typeof(T), silent) ?? default(T));
        }

        public static byte[] SaveObjectToBytes(object data)
        {
            if (data == null)
            {
                return new byte[0];
            }

            using (var stream = new MemoryStream())
            {
                Write(stream, data);
                return stream.ToArray();
            }
        }

        /// <summary>Writes the object to a temporary file first, so that a failed write leaves the file as it was.</summary>
        public static void SaveObjectToFile(string fileName, object data)
        {
            if (data == null)
            {
                return;
            }

            string directory = Path.GetDirectoryName(Path.GetFullPath(fileName));
            if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // The temporary file sits beside the target; File.Create overwrites a leftover from an
            // earlier failed write.
            string tempFileName = fileName + ".tmp";
            using (var stream = File.Create(tempFileName))
            {
                Write(stream, data);
            }

            if (File.Exists(fileName))
            {
                File.Delete(fileName);
            }

            File.Move(tempFileName, fileName);
        }

        public static string SaveObjectToString(object data)
        {
            if (data == null)
            {
                return string.Empty;
            }

            // Trimming keeps the returned text from ever starting with a byte order mark.
            return Encoding.UTF8.GetString(SaveObjectToBytes(data)).TrimStart('\uFEFF');
        }

        private static XmlSerializer GetSerializer(Type type)
        {
            lock (sync)
            {
                if (!serializers.TryGetValue(type, out XmlSerializer serializer))
                {
                    Type[] extraTypes = FindDerivedTypes(type);
                    try
                    {
                        // Derived classes must be known when the serializer is built; otherwise
                        // writing a member that holds a derived instance fails.
                        serializer = extraTypes.Length == 0 ? new XmlSerializer(type) : new XmlSerializer(type, extraTypes);
                    }
                    catch (InvalidOperationException) when (extraTypes.Length > 0)
                    {
                        // A derived class that cannot be serialized is left out; the others are kept.
                        extraTypes = extraTypes.Where(CanSerialize).ToArray();
                        // Only the extra types are filtered. If the root type itself cannot be
                        // serialized, this throws again.
                        serializer = new XmlSerializer(type, extraTypes);
                    }

                    serializers[type] = serializer;
                }

                return serializer;
            }
        }

        private static XmlSerializer GetSerializer(Type type, Type[] extraTypes)
        {
            // The key follows the order of extraTypes, so the same types in another order get a
            // serializer of their own.
            string key = type.AssemblyQualifiedName + "|" + string.Join("|", extraTypes.Select(t => t?.AssemblyQualifiedName));
            lock (sync)
            {
                if (!extraTypeSerializers.TryGetValue(key, out XmlSerializer serializer))
                {
                    serializer = new XmlSerializer(type, extraTypes);
                    extraTypeSerializers[key] = serializer;
                }

                return serializer;
            }
        }

        private static bool CanSerialize(Type type)
        {
            try
            {
                new XmlSerializer(type);
                return true;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        private static object Load(Func<Stream> open, Type type, bool silent)
        {
            try
            {
                using (Stream stream = open())
                {
                    return GetSerializer(type).Deserialize(stream);
                }
            }
            catch (Exception ex) when (silent)
            {
                LogManager.LogDebug(ex, false, false);
                return null;
            }
        }

        private static void Write(Stream stream, object data)
        {
            var settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
            using (XmlWriter writer = XmlWriter.Create(stream, settings))
            {
                // The serializer of the runtime type is used, so the root element names that type
                // and the text loads back through a serializer of that type.
                GetSerializer(data.GetType()).Serialize(writer, data);
            }
        }

        /// <summary>The classes derived from the classes that the type reaches through its serialized members.</summary>
        private static Type[] FindDerivedTypes(Type root)
        {
            Type[] candidates = GetLoadableTypes(root.Assembly)
                .Where(t => t.IsClass && !t.IsAbstract && t.IsPublic && !t.ContainsGenericParameters && t.GetConstructor(Type.EmptyTypes) != null)
                .ToArray();
            var visited = new HashSet<Type>();
            var result = new HashSet<Type>();
            var pending = new Queue<Type>();
            pending.Enqueue(root);
            while (pending.Count > 0)
            {
                // Arrays and List<T> are followed to their element type. Other collections stay as
                // they are and, coming from another assembly, are not walked.
                Type type = ElementType(pending.Dequeue());
                // visited stops cycles between types that reference each other. Strings, value
                // types, interfaces and types of other assemblies are not walked.
                if (type == null || !visited.Add(type) || !type.IsClass || type == typeof(string) || type.Assembly != root.Assembly)
                {
                    continue;
                }

                foreach (Type derived in candidates.Where(c => c != type && type.IsAssignableFrom(c)))
                {
                    // The root is never its own extra type. Each derived class found is walked
                    // too, so members it adds are searched as well. For example, with root A
                    // holding a property of type B, classes C : B and D : C both end up in the
                    // result, and a property of C typed E brings in E's subclasses.
                    if (derived != root && result.Add(derived))
                    {
                        pending.Enqueue(derived);
                    }
                }

                foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    // Indexers and members marked XmlIgnore are not serialized, so their types are
                    // not followed.
                    if (property.GetIndexParameters().Length == 0 && property.GetCustomAttribute<XmlIgnoreAttribute>() == null)
                    {
                        pending.Enqueue(property.PropertyType);
                    }
                }
            }

            return result.ToArray();
        }

        private static Type ElementType(Type type)
        {
            if (type.IsArray)
            {
                return type.GetElementType();
            }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return type.GetGenericArguments()[0];
            }

            return type;
        }

        private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // When some types fail to load, the ones that did load are still searched.
                return ex.Types.Where(t => t != null);
            }
        }
    }
}
