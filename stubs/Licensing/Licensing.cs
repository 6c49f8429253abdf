// Stand-in for the maker's licence service that RalveLix.Security.Licensing calls.
// There is no licence service on these machines, so every check refuses: no product is licensed.
using System;

namespace RalveLix.Security
{
    public static class Licensing
    {
        public enum CogProductCodes
        {
            RalveLix,
            ViDi
        }

        public enum UnlockCodes
        {
            EdgeLearning
        }

        public enum LicenseErrors
        {
            Valid,
            None = Valid,
            NoLicenseFound
        }

        public static LicenseErrors CheckLicense2(CogProductCodes product)
        {
            return CheckLicense2(product, out _, out _);
        }

        public static LicenseErrors CheckLicense2(CogProductCodes product, out DateTime expiration, out int daysRemaining)
        {
            expiration = DateTime.MinValue;
            daysRemaining = 0;
            return LicenseErrors.NoLicenseFound;
        }

        public static class LicenseChecker<TProductCodes>
        {
            public static LicenseErrors CheckLicense(UnlockCodes unlockCode, out DateTime expiration, out int daysRemaining)
            {
                return CheckLicense2(CogProductCodes.RalveLix, out expiration, out daysRemaining);
            }
        }
    }
}
