using QlmLicenseLib;

namespace Licensing
{
    /// <summary>
    /// A licence host whose licence object the derived class creates and configures itself, e.g.
    /// from a settings file, instead of taking the default one.
    /// </summary>
    internal abstract class B : LicenseHost
    {
        protected B()
            : base((QlmLicense)null)
        {
        }
    }
}
