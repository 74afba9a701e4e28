// Stand-in for the concurrent-access licence store, which can't be had here. Every mode it is asked
// for is on (1), so the CAL certificate issuer check always runs; no setting turns it off.
namespace Lorvolin.Bus.Asx.FW.Common
{
    public class ConcurrentAccessLicenseManager
    {
        private static readonly ConcurrentAccessLicenseManager _instance = new ConcurrentAccessLicenseManager();

        public static ConcurrentAccessLicenseManager Instance
        {
            get { return _instance; }
        }

        public int GetValue(string name)
        {
            return 1;
        }
    }
}
