/*
 * Declares two attributes that each hold a single key string, one for properties and one for
 * classes; neither does any work itself.
 */
using System;

namespace Daldevel.Hub.Interoperability.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class PropertyDefinitionKeyAttribute : Attribute
    {
        public string PropertyDefinitionKey { get; set; }
    }
    
    [AttributeUsage(AttributeTargets.Class)]
    public class EntryDefinitionKeyAttribute : Attribute
    {
        public string EntryDefinitionKey { get; 
            set; }
    }
}
