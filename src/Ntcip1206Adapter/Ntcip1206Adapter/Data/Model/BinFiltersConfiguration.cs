/*
 * Data holder with an IP address, two integer arrays and a study number.
 */
namespace Ntcip1206Adapter.Data.Model
{
    public class BinFiltersConfiguration
    {
        public string IPAddress;
        public int[] dcmIOAMArrNum;
        public int[] dcmVehicleLength;
        public int studyNum;
    }
}
