namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model {

  /// <summary>
  /// Dcm study array map table.
  /// </summary>
  [TableObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.5.8", 2)]
  public class DcmStudyArrayMapTable : BaseTable {

    /// <summary>
    /// Gets or sets the DCM sam study number.
    /// </summary>
    /// <value>
    /// The DCM sam study number.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.5.8.1.1")]
    public int dcmSAMStudyNum { get; set; }

    /// <summary>
    /// Gets or sets the DCM sam arr num.
    /// </summary>
    /// <value>
    /// The DCM sam arr num.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.5.8.1.2")]
    public int dcmSAMArrNum { get; set; }

    /// <summary>
    /// Gets or sets the index of the DCM study array enable.
    /// </summary>
    /// <value>
    /// The index of the DCM study array enable.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.5.8.1.3")]
    public int dcmStudyArrayEnable { get; set; }

    /// <summary>
    /// Gets or sets the index of the DCM study array row admin.
    /// </summary>
    /// <value>
    /// The index of the DCM study array row admin.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.5.8.1.4")]
    public int dcmStudyArrayRowAdmin { get; set; }
  }
}
