namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model {

  /// <summary>
  /// Dcm bin sc table.
  /// </summary>
  [TableObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.11", 3)]
  public class DcmBinSCTable : BaseTable {

    /// <summary>
    /// Gets or sets the DCM bsc study num.
    /// </summary>
    /// <value>
    /// The DCM bsc study num.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.11.1.1")]
    public int dcmBSCStudyNum { get; set; }

    /// <summary>
    /// Gets or sets the DCM bsc heading num.
    /// </summary>
    /// <value>
    /// The DCM bsc heading num.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.11.1.2")]
    public int dcmBSCHeadingNum { get; set; }

    /// <summary>
    /// Gets or sets the DCM bsc label num.
    /// </summary>
    /// <value>
    /// The DCM bsc label num.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.11.1.3")]
    public int dcmBSCLabelNum { get; set; }

    /// <summary>
    /// Gets or sets the DCM bsc filter num.
    /// </summary>
    /// <value>
    /// The DCM bsc filter num.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.11.1.4")]
    public int dcmBSCFilterNum { get; set; }

    /// <summary>
    /// Gets or sets the DCM bsc row admin.
    /// </summary>
    /// <value>
    /// The DCM bsc row admin.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.11.1.5")]
    public int dcmBSCRowAdmin { get; set; }
  }
}
