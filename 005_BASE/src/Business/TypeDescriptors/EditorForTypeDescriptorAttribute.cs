using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Put on a settings view: the view edits entries of the given type descriptor. The view needs a public
    /// constructor that takes the <see cref="Connection"/> being edited. Found by <see cref="TypeDescriptorRegistry"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class EditorForTypeDescriptorAttribute : Attribute
    {
        public EditorForTypeDescriptorAttribute(Type descriptorType)
        {
            this.DescriptorType = descriptorType ?? throw new ArgumentNullException(nameof(descriptorType));
        }

        public Type DescriptorType { get; }
    }
}
