/*
 * STAND-IN for the licence service, which this program does not hold. It always refuses: no
 * licence has been granted, so DaysRemaining is 0 and the dashboard shows the licence as expired.
 */
namespace CASHIR_C
{
    internal static class LicenseManager
    {
        public static int DaysRemaining => 0;
    }
}
