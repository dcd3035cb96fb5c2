using System;

namespace Daldevel.Hub.Interoperability.Common
{
    public enum AssetSerializationMode
    {
        Default,
        List
    }

    public interface ISensitiveDataHolder
    {
    }

    public interface ICloneableForSerialization
    {
        object CloneForSerialization(bool ignoreImmutableProperties);
    }
}

namespace Daldevel.Hub.Interoperability.Common.Attributes
{
    using Daldevel.Hub.Interoperability.Common;

    /// <summary>
    /// Marks an entity whose model the Hub web client mirrors; it carries no behaviour of its own.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum)]
    public class AngularModelGeneratorAttribute : Attribute
    {
        public AssetSerializationMode[] Includes { get; set; }
    }
}
