using SharpIpp.Model;

namespace GartaRix.Integration.Service.Extensions
{
    /// <summary>
    /// Attribute look-ups on an IPP request; each returns the first attribute of that name, or
    /// null.
    /// </summary>
    public static class IppExtensions
    {
        public static IppAttribute? GetOperationAttribute(this IppRequestMessage request, string name)
        {
            return request.OperationAttributes.FirstOrDefault(a => a.Name == name);
        }

        public static object? GetOperationAttributeValue(this IppRequestMessage request, string name)
        {
            return request.GetOperationAttribute(name)?.Value;
        }

        public static object? GetJobAttributeValue(this IppRequestMessage request, string name)
        {
            return request.JobAttributes.FirstOrDefault(a => a.Name == name)?.Value;
        }
    }
}
