namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model {

  /// <summary>
  /// Dcm io param table.
  /// </summary>
  [TableObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.2.13", 2)]
  public class DcmIOParamTable : BaseTable {

    /// <summary>
    /// Gets or sets the DCM io p number.
    /// </summary>
    /// <value>
    /// The DCM io p number.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.2.13.1.1")]
    public int dcmIOPNum { get; set; }

    /// <summary>
    /// Gets or sets the DCM io p typ.
    /// </summary>
    /// <value>
    /// The DCM io p typ.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.2.13.1.2")]
    public int dcmIOPTyp { get; set; }

    /// <summary>
    /// Gets or sets the DCM io p value.
    /// </summary>
    /// <value>
    /// The DCM io p value.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.2.13.1.3")]
    public int dcmIOPVal { get; set; }

    /// <summary>
    /// Gets or sets the DCM io parameter row admin.
    /// </summary>
    /// <value>
    /// The DCM io parameter row admin.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.2.13.1.4")]
    public int dcmIOParamRowAdmin { get; set; }
  }
}
