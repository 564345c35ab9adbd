namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model {
  /// <summary>
  /// Dcm array parameter table.
  /// </summary>
  [TableObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.4.13", 2)]
  public class DcmArrayParameterTable : BaseTable {

    /// <summary>
    /// Gets or sets the dcm ap arr num.
    /// </summary>
    /// <value>
    /// The dcm ap arr num.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.4.13.1.1")]
    public int  dcmAPArrNum { get; set; }

    /// <summary>
    /// Gets or sets the type of the DCM ap.
    /// </summary>
    /// <value>
    /// The type of the DCM ap.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.4.13.1.2")]
    public int dcmAPType { get; set; }

    /// <summary>
    /// Gets or sets the DCM ap value.
    /// </summary>
    /// <value>
    /// The DCM ap value.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.4.13.1.3")]
    public int dcmAPValue { get; set; }

    /// <summary>
    /// Gets or sets the name of the DCM ap file.
    /// </summary>
    /// <value>
    /// The name of the DCM ap file.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.4.13.1.4")]
    public string dcmAPFileName { get; set; }

    /// <summary>
    /// Gets or sets the dcm array parameter row admin.
    /// </summary>
    /// <value>
    /// The dcm array parameter row admin.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.4.13.1.5")]
    public int dcmArrayParameterRowAdmin { get; set; }
  }
}
