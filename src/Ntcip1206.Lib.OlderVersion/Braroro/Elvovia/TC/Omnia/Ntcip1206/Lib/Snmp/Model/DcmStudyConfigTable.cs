namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model {
  /// <summary>
  /// Dcm study config table.
  /// </summary>
  [TableObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.5.5", 1)]
  public class dcmStudyConfigTable : BaseTable {

    /// <summary>
    /// Gets or sets the DCM sc study num.
    /// </summary>
    /// <value>
    /// The DCM sc study num.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.5.5.1.1")]
    public int dcmSCStudyNum { get; set; }

    /// <summary>
    /// Gets or sets the DCM study type.
    /// </summary>
    /// <value>
    /// The DCM study type.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.5.5.1.2")]
    public int dcmStudyType { get; set; }

    /// <summary>
    /// Gets or sets the DCM start type.
    /// </summary>
    /// <value>
    /// The DCM start type.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.5.5.1.3")]
    public int dcmStartType { get; set; }

    /// <summary>
    /// Gets or sets the DCM start date time.
    /// </summary>
    /// <value>
    /// The DCM start date time.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.5.5.1.4")]
    public int dcmStartDateTime { get; set; }

    /// <summary>
    /// Gets or sets the type of the DCM end.
    /// </summary>
    /// <value>
    /// The type of the DCM end.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.5.5.1.5")]
    public int dcmEndType { get; set; }

    /// <summary>
    /// Gets or sets the DCM end date time.
    /// </summary>
    /// <value>
    /// The DCM end date time.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.5.5.1.6")]
    public int dcmEndDateTime { get; set; }

    /// <summary>
    /// Gets or sets the DCM SC file study index.
    /// </summary>
    /// <value>
    /// The DCM SC file study index.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.5.5.1.7")]
    public int dcmSCFileStudyIndex { get; set; }

    /// <summary>
    /// Gets or sets the DCM study configuration row admin.
    /// </summary>
    /// <value>
    /// The DCM study configuration row admin.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.5.5.1.8")]
    public int dcmStudyConfigRowAdmin { get; set; }
  }
}
