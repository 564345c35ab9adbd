namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model {

  /// <summary>
  /// Dcm file dir struc table.
  /// </summary>
  [TableObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.7.11", 2)]
  public class DcmFileDirStrucTable : BaseTable {

    /// <summary>
    /// Gets or sets the index of the DCM FDS log io.
    /// </summary>
    /// <value>
    /// The index of the DCM FDS log io.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.7.11.1.1")]
    public int dcmFDSLogIOIndex { get; set; }

    /// <summary>
    /// Gets or sets the index of the DCM FDS file number.
    /// </summary>
    /// <value>
    /// The index of the DCM FDS file number.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.7.11.1.2")]
    public int dcmFDSFileNumber { get; set; }

    /// <summary>
    /// Gets or sets the name of the DCM FDS file.
    /// </summary>
    /// <value>
    /// The name of the DCM FDS file.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.7.11.1.3")]
    public string dcmFDSFileName { get; set; }

    /// <summary>
    /// Gets or sets the index of the DCM FDS start time.
    /// </summary>
    /// <value>
    /// The index of the DCM FDS start time.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.7.11.1.4")]
    public int dcmFDSStartTime { get; set; }

    /// <summary>
    /// Gets or sets the index of the DCM FDS end time.
    /// </summary>
    /// <value>
    /// The index of the DCM FDS end time.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.7.11.1.5")]
    public int dcmFDSEndTime { get; set; }

    /// <summary>
    /// Gets or sets the size of the DCM FDS file.
    /// </summary>
    /// <value>
    /// The size of the DCM FDS file.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.7.11.1.6")]
    public int dcmFDSFileSize { get; set; }

    /// <summary>
    /// Gets or sets the index of the DCM FDS download flag.
    /// </summary>
    /// <value>
    /// The index of the DCM FDS download flag.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.7.11.1.7")]
    public int dcmFDSDownloadFlag { get; set; }

    /// <summary>
    /// Gets or sets the index of the DCM FDS open flag.
    /// </summary>
    /// <value>
    /// The index of the DCM FDS open flag.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.7.11.1.8")]
    public int dcmFDSOpenFlag { get; set; }
  }
}
