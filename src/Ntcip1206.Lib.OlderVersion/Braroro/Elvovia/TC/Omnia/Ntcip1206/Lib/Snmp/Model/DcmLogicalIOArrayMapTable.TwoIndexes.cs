namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model {

  /// <summary>
  /// Dcm logical io array map table.
  /// </summary>
  [TableObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.4.9", 2)]
  public class DcmLogicalIOArrayMapTable : BaseTable {

    /// <summary>
    /// Gets or sets the index of the DCM io am arr.
    /// </summary>
    /// <value>
    /// The index of the DCM io am arr.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.4.9.1.1")]
    public int dcmIOAMArrNum { get; set; }

    /// <summary>
    /// Gets or sets the index of the DCM io am ion.
    /// </summary>
    /// <value>
    /// The index of the DCM io am ion.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.4.9.1.2")]
    public int dcmIOAMIONum { get; set; }

    /// <summary>
    /// Gets or sets the DCM io spacing.
    /// </summary>
    /// <value>
    /// The DCM io spacing.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.4.9.1.3")]
    public int dcmIOSpacing { get; set; }

    /// <summary>
    /// Gets or sets the index of the DCM io position.
    /// </summary>
    /// <value>
    /// The index of the DCM io position.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.4.9.1.4")]
    public int dcmIOPosition { get; set; }

    /// <summary>
    /// Gets or sets the index of the DCM io functionality.
    /// </summary>
    /// <value>
    /// The index of the DCM io functionality.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.4.9.1.5")]
    public int dcmIOFunctionality { get; set; }

    /// <summary>
    /// Gets or sets the index of the DCM logical io array map row admin.
    /// </summary>
    /// <value>
    /// The index of the DCM logical io array map row admin.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.4.9.1.6")]
    public int dcmLogicalIOArrayMapRowAdmin { get; set; }
  }
}
