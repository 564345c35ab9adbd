/*
 * Carries one file's timestamp, index, path and downloaded flag as plain settable properties, with
 * no checks of its own.
 */
namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Data
{
    public class BasicFileInfo
    {
        public int UnixTimeStamp { get; set; }

        public string Index { get; set; }

        public string FilePath { get; set; }

        public int DownloadedFlg { get; set; }
    }
}
