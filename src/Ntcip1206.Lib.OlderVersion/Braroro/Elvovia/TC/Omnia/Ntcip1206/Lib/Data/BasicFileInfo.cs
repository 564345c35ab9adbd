namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Data {

  /// <summary>
  /// Basic file info.
  /// </summary>
  public class BasicFileInfo {

    /// <summary>
    /// Gets or sets the unix time stamp.
    /// </summary>
    /// <value>
    /// The unix time stamp.
    /// </value>
    public int UnixTimeStamp { get; set; }

    /// <summary>
    /// Gets or sets the index.
    /// </summary>
    /// <value>
    /// The index.
    /// </value>
    public string Index { get; set; }

    /// <summary>
    /// Gets or sets the file path.
    /// </summary>
    /// <value>
    /// The file path.
    /// </value>
    public string FilePath { get; set; }

    /// <summary>
    /// Gets or sets the downloaded FLG.
    /// </summary>
    /// <value>
    /// The downloaded FLG.
    /// </value>
    public int DownloadedFlg { get; set; }
  }
}
