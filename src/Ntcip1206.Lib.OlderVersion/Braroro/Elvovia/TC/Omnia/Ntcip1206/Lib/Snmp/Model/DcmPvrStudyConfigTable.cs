namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model {

  /// <summary>
  /// Dcm pvr study config table.
  /// </summary>
  [TableObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.14", 2)]
  public class DcmPvrStudyConfigTable : BaseTable {

    /// <summary>
    /// Gets or sets the DCM PSC studt number.
    /// </summary>
    /// <value>
    /// The DCM PSC studt number.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.14.1.1")]
    public int dcmPSCStudtNum { get; set; }

    /// <summary>
    /// Gets or sets the index of the DCM PVR study.
    /// </summary>
    /// <value>
    /// The index of the DCM PVR study.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.14.1.2")]
    public int dcmPvrStudyIndex { get; set; }

    /// <summary>
    /// Gets or sets the DCM PVR parameter.
    /// </summary>
    /// <value>
    /// The DCM PVR parameter.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.14.1.3")]
    public string dcmPvrParam { get; set; }

    /// <summary>
    /// Gets or sets the index of the DCM PVR study configuration row admin.
    /// </summary>
    /// <value>
    /// The index of the DCM PVR study configuration row admin.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.14.1.4")]
    public int dcmPvrStudyConfigRowAdmin { get; set; }
  }
}
