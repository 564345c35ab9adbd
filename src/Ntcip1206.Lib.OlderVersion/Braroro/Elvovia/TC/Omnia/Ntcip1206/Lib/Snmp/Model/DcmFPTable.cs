namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model {

  /// <summary>
  /// Dcm fp table.
  /// </summary>
  [TableObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.7.7", 2)]
  public class DcmFPTable : BaseTable {

    /// <summary>
    /// Gets or sets the DCM fp file study index.
    /// </summary>
    /// <value>
    /// The DCM fp file study index.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.7.7.1.1")]
    public int dcmFPFileStudyIndex { get; set; }

    /// <summary>
    /// Gets or sets the DCM fp file struc num.
    /// </summary>
    /// <value>
    /// The DCM fp file struc num.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.7.7.1.2")]
    public int dcmFPFileStrucNum { get; set; }

    /// <summary>
    /// Gets or sets the DCM fp rec int.
    /// </summary>
    /// <value>
    /// The DCM fp rec int.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.7.7.1.3")]
    public int dcmFPRecInt { get; set; }

    /// <summary>
    /// Gets or sets the DCM fp file frequency.
    /// </summary>
    /// <value>
    /// The DCM fp file frequency.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.7.7.1.4")]
    public int dcmFPFileFreq { get; set; }

    /// <summary>
    /// Gets or sets the DCM fp logical io number.
    /// </summary>
    /// <value>
    /// The DCM fp logical io number.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.7.7.1.5")]
    public int dcmFPLogicalIONumber { get; set; }

    /// <summary>
    /// Gets or sets the relative addr flag.
    /// </summary>
    /// <value>
    /// The relative addr flag.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.7.7.1.6")]
    public int dcmFPRelativeAddrFlag { get; set; }

    /// <summary>
    /// Gets or sets the DCM fp encoding code.
    /// </summary>
    /// <value>
    /// The DCM fp encoding code.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.7.7.1.7")]
    public int dcmFPEncodingCode { get; set; }

    /// <summary>
    /// Gets or sets the DCM fp row admin.
    /// </summary>
    /// <value>
    /// The DCM fp row admin.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.7.7.1.8")]
    public int dcmFPRowAdmin { get; set; }
  }
}
