using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Finds, by reflection over the program's assembly, the type descriptors, the settings view of a descriptor
    /// (<see cref="EditorForTypeDescriptorAttribute"/>) and the connector of a descriptor
    /// (<see cref="ConnectorForConnectionTypeDescriptorAttribute"/>).
    /// </summary>
    public static class TypeDescriptorRegistry
    {
        private static readonly object SyncRoot = new object();
        private static Dictionary<Type, List<ConnectorForConnectionTypeDescriptorAttribute>> connectorAttributes;
        private static Dictionary<Type, List<Type>> connectorTypes;
        private static Dictionary<Type, Type> editorTypes;
        private static Type[] types;

        /// <summary>Every concrete class in the program's assembly.</summary>
        public static Type[] Types
        {
            get
            {
                if (types == null)
                {
                    Type[] loaded;
                    try
                    {
                        loaded = typeof(TypeDescriptorRegistry).Assembly.GetTypes();
                    }
                    catch (ReflectionTypeLoadException e)
                    {
                        loaded = e.Types.Where(t => t != null).ToArray();
                    }

                    types = loaded.Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters).ToArray();
                }

                return types;
            }
        }

        /// <summary>
        /// An instance of every public concrete class deriving from <typeparamref name="T"/> that has a public
        /// constructor without parameters, sorted by name (a descriptor whose constructor fails is left out).
        /// </summary>
        public static T[] CreateDescriptors<T>() where T : class
        {
            var result = new List<T>();
            foreach (var type in Types)
            {
                if (!typeof(T).IsAssignableFrom(type) || !type.IsPublic || type.GetConstructor(Type.EmptyTypes) == null)
                {
                    continue;
                }

                try
                {
                    result.Add((T)Activator.CreateInstance(type));
                }
                catch (TargetInvocationException e)
                {
                    // One broken descriptor must not hide all the others.
                    System.Diagnostics.Trace.TraceError("Type descriptor {0} could not be created: {1}", type.FullName, e.InnerException);
                }
            }

            return result.OrderBy(d => d.ToString(), StringComparer.CurrentCultureIgnoreCase).ToArray();
        }

        /// <summary>
        /// The connector class for a descriptor: one marked for the descriptor's class (or, failing that, one of its
        /// base classes), preferring the asked mode (embedded or not) and the asked sub-mode, then any mode.
        /// </summary>
        public static Type FindConnectorType(Type descriptorType, bool embedded, int? subMode = null)
        {
            EnsureAttributes();
            for (var type = descriptorType; type != null && type != typeof(object); type = type.BaseType)
            {
                if (!connectorAttributes.TryGetValue(type, out var attributes))
                {
                    continue;
                }

                var candidates = attributes.Select((a, i) => new { Attribute = a, Connector = connectorTypes[type][i] }).ToList();
                var bySubMode = candidates.Where(c => subMode.HasValue ? c.Attribute.HasSubMode && c.Attribute.SubMode == subMode.Value : !c.Attribute.HasSubMode).ToList();
                if (bySubMode.Count == 0)
                {
                    bySubMode = candidates.Where(c => !c.Attribute.HasSubMode).ToList();
                }

                var match = bySubMode.FirstOrDefault(c => c.Attribute.Embedded == embedded) ?? bySubMode.FirstOrDefault();
                if (match != null)
                {
                    return match.Connector;
                }
            }

            return null;
        }

        /// <summary>The settings view class marked as editor of the descriptor's class (or of one of its base classes).</summary>
        public static Type FindEditorType(Type descriptorType)
        {
            EnsureAttributes();
            for (var type = descriptorType; type != null && type != typeof(object); type = type.BaseType)
            {
                if (editorTypes.TryGetValue(type, out var editor))
                {
                    return editor;
                }
            }

            return null;
        }

        /// <summary>Whether some connector can open entries of the descriptor's class.</summary>
        public static bool HasConnector(Type descriptorType)
        {
            EnsureAttributes();
            for (var type = descriptorType; type != null && type != typeof(object); type = type.BaseType)
            {
                if (connectorAttributes.ContainsKey(type))
                {
                    return true;
                }
            }

            return false;
        }

        private static void EnsureAttributes()
        {
            if (editorTypes != null)
            {
                return;
            }

            lock (SyncRoot)
            {
                if (editorTypes != null)
                {
                    return;
                }

                var editors = new Dictionary<Type, Type>();
                var connectors = new Dictionary<Type, List<ConnectorForConnectionTypeDescriptorAttribute>>();
                var connectorClasses = new Dictionary<Type, List<Type>>();
                foreach (var type in Types)
                {
                    foreach (EditorForTypeDescriptorAttribute editor in type.GetCustomAttributes(typeof(EditorForTypeDescriptorAttribute), false))
                    {
                        if (!editors.ContainsKey(editor.DescriptorType))
                        {
                            editors.Add(editor.DescriptorType, type);
                        }
                    }

                    foreach (ConnectorForConnectionTypeDescriptorAttribute connector in type.GetCustomAttributes(typeof(ConnectorForConnectionTypeDescriptorAttribute), false))
                    {
                        if (!connectors.TryGetValue(connector.DescriptorType, out var list))
                        {
                            list = new List<ConnectorForConnectionTypeDescriptorAttribute>();
                            connectors.Add(connector.DescriptorType, list);
                            connectorClasses.Add(connector.DescriptorType, new List<Type>());
                        }

                        list.Add(connector);
                        connectorClasses[connector.DescriptorType].Add(type);
                    }
                }

                connectorAttributes = connectors;
                connectorTypes = connectorClasses;
                editorTypes = editors;
            }
        }
    }
}
