// Stand-in for the licence vendor's WupiEngine (the CodeMeter dongle). There is no dongle here:
// every allocation is refused, and no setting or key changes that.
namespace WupiEngine
{
    public static class Wupi
    {
        public static bool AllocateLicense(int licenseId)
        {
            return false;
        }

        public static void FreeLicense(int licenseId)
        {
        }
    }
}
