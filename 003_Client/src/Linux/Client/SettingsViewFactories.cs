using System;
using System.Reflection;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;

namespace Client
{
    /// <summary>Makes the per-type settings views of the entry settings windows.</summary>
    public static class SettingsViewFactories
    {
        public static class SettingsView
        {
            /// <summary>
            /// The settings view marked <see cref="EditorForTypeDescriptorAttribute"/> for the descriptor's type, made
            /// for the entry; null when the type has no view of its own.
            /// </summary>
            public static Widget Create(IConnectionTypeDescriptor descriptor, Connection connection)
            {
                if (descriptor == null)
                {
                    return null;
                }

                var viewType = TypeDescriptorRegistry.FindEditorType(descriptor.GetType());
                var constructor = viewType?.GetConstructor(new[] { typeof(Connection) });
                if (constructor == null || !typeof(Widget).IsAssignableFrom(viewType))
                {
                    return null;
                }

                try
                {
                    return (Widget)constructor.Invoke(new object[] { connection });
                }
                catch (TargetInvocationException e) when (e.InnerException != null)
                {
                    throw new InvalidOperationException($"Cannot create the settings view {viewType.Name} for {descriptor.Name}.", e.InnerException);
                }
            }
        }
    }
}
