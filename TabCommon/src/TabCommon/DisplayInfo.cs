/*
 * Plain holder for system name, license count and version.
 */
namespace TabCommon
{
    public class DisplayInfo
    {
        public string System { get; set; }
        public int LicenseCount { get; set; }
        public string DisVer { get; set; }
    }
}
