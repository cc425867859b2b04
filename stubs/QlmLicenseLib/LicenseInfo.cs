// Stand-in for the licence library QlmLicenseLib (a licence server that can't be had): the licence details
// a server or licence file returns. Nothing fills them in, so every field stays empty.
namespace QlmLicenseLib
{
    using System;

    public interface ILicenseInfo
    {
        string ActivationKey { get; set; }
        string ComputerKey { get; set; }
        DateTime ExpiryDate { get; set; }
        DateTime MaintenanceRenewalDate { get; set; }
        string FullName { get; set; }
        string Company { get; set; }
        string ProductProperties { get; set; }
        int FloatingSeats { get; set; }
    }

    public class LicenseInfo : ILicenseInfo
    {
        public string ActivationKey { get; set; }
        public string ComputerKey { get; set; }
        public DateTime ExpiryDate { get; set; }
        public DateTime MaintenanceRenewalDate { get; set; }
        public string FullName { get; set; }
        public string Company { get; set; }
        public string ProductProperties { get; set; }
        public int FloatingSeats { get; set; }
    }
}
