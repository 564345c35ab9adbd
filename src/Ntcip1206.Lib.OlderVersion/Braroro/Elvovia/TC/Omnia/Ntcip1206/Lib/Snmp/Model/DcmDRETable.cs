namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model {
  /// <summary>
  /// Dcm dre table.
  /// </summary>
  [TableObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.23", 1)]
  public class DcmDRETable : BaseTable {

    /// <summary>
    /// Gets or sets the DCM dre study num.
    /// </summary>
    /// <value>
    /// The DCM dre study num.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.23.1.1")]
    public int dcmDREStudyNum { get; set; }

    /// <summary>
    /// Gets or sets the DCM dre status.
    /// </summary>
    /// <value>
    /// The DCM dre status.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.23.1.2")]
    public int dcmDREStatus { get; set; }

    /// <summary>
    /// Gets or sets the DCM dre control.
    /// </summary>
    /// <value>
    /// The DCM dre control.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.23.1.3")]
    public int dcmDREControl { get; set; }
  }
}
