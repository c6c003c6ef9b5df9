// Stand-in for the licence check: no licence can be had here, so it always refuses.
namespace Fta.Core
{
    public class LicenseManager : ILicenseManager
    {
        public bool CanTransfer()
        {
            return false;
        }
    }
}
