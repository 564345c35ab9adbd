namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model {

  /// <summary>
  /// Dcm physical logical map table.
  /// </summary>
  [TableObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.2.10", 2)]
  public class DcmPhysicalLogicalMapTable : BaseTable {

    /// <summary>
    /// Gets or sets the DCM plm io board num.
    /// </summary>
    /// <value>
    /// The DCM plm io board num.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.2.10.1.1")]
    public int dcmPLMIOBoardNum { get; set; }

    /// <summary>
    /// Gets or sets the index of the DCM plm io board function.
    /// </summary>
    /// <value>
    /// The index of the DCM plm io board function.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.2.10.1.2")]
    public int dcmPLMIOBoardFunction { get; set; }

    /// <summary>
    /// Gets or sets the DCM physical io number.
    /// </summary>
    /// <value>
    /// The DCM physical io number.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.2.10.1.3")]
    public int dcmPhysicalIONumber { get; set; }

    /// <summary>
    /// Gets or sets the DCM plm log io num.
    /// </summary>
    /// <value>
    /// The DCM plm log io num.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.2.10.1.4")]
    public int dcmPLMLogIONum { get; set; }

    /// <summary>
    /// Gets or sets the index of the DCM physical logical io status.
    /// </summary>
    /// <value>
    /// The index of the DCM physical logical io status.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.2.10.1.5")]
    public int dcmPhysicalLogicalIOStatus { get; set; }

    /// <summary>
    /// Gets or sets the index of the DCM physical logical io control.
    /// </summary>
    /// <value>
    /// The index of the DCM physical logical io control.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.2.10.1.6")]
    public int dcmPhysicalLogicalIOControl { get; set; }
  }
}
