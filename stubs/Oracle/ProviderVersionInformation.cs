// Stand-in for the provider's version information: a plain class.
namespace Devart.Common
{
    public class ProviderVersionInformation
    {
    }
}
