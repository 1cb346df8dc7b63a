// Stand-in for the report server's ExtensionLocalizedNameAttribute, which is not served: it names the
// type and the static property that give an extension's localized name.
using System;

namespace Microsoft.ReportingServices.Diagnostics
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExtensionLocalizedNameAttribute : Attribute
    {
        public ExtensionLocalizedNameAttribute(Type type, string propertyName)
        {
        }
    }
}
