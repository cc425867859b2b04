// Stand-in for the licence library QlmLicenseLib (a licence server that can't be had): licence status
// flags and key bindings. The stand-in never reports a valid status.
namespace QlmLicenseLib
{
    using System;

    [Flags]
    public enum ELicenseStatus
    {
        EKeyNone = 0,
        EKeyInvalid = 1,
        EKeyCommuter = 2,
        EKeyValid = 4,
        EKeyProductInvalid = 8,
        EKeyMachineInvalid = 16,
        EKeyExpired = 32,
        EKeyNeedsActivation = 64
    }

    /// <summary>What a computer key is bound to.</summary>
    public enum ELicenseBinding
    {
        None = 0,
        ComputerName = 1,
        UniqueSystemIdentifier = 9
    }
}
