// Stand-in for the MightyAttributes inspector-attribute package: the attributes src puts on fields and properties.
using System;

namespace MightyAttributes
{
    // Inspector only: hides the member outside play mode.
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class HideInEditorModeAttribute : Attribute
    {
    }

    // Inspector only: shows the member without letting it be edited.
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class ReadOnlyAttribute : Attribute
    {
    }

    // Inspector only: clamps the value typed in the inspector to at least min.
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class MinValueAttribute : Attribute
    {
        public MinValueAttribute(float min)
        {
        }
    }
}
