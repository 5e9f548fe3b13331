using System.Collections.Generic;
using System.Reflection;

namespace WelroLor
{
    /// <summary>
    /// Key/value view of an online profile: properties by name, edited in place, then committed
    /// to the server or reverted.
    /// </summary>
    public interface IProfileAccessor
    {
        PropertyInfo GetPropertyType(string index);
        List<string> GetEditablePropertyNames();
        object this[string index] { get; set; }
        bool ContainsKey(string propertyName);
        bool HasDefaultValue(string propertyName);
        void Commit();
        void Revert();
    }
}
