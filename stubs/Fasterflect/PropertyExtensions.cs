// Stand-in for the Fasterflect package (not served): object.GetPropertyValue(name), called by
// GartaRix.Data's ClassDescriptor.GetKeyValue; reads the public instance property by name.
using System.Reflection;

namespace Fasterflect
{
    public static class PropertyExtensions
    {
        public static object GetPropertyValue(this object obj, string name)
        {
            return obj.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance).GetValue(obj);
        }
    }
}
