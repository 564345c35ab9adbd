namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model {
  /// <summary>
  /// Dcm veh criteria table.
  /// </summary>
  [TableObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.1.3", 1)]
  public class DcmVehCriteriaTable : BaseTable {

    /// <summary>
    /// Gets or sets the index of the DCM vc.
    /// </summary>
    /// <value>
    /// The index of the DCM vc.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.1.3.1.1")]
    public int dcmVCIndex { get; set; }

    /// <summary>
    /// Gets or sets the DCM vco id.
    /// </summary>
    /// <value>
    /// The DCM vco id.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.1.3.1.2")]
    public string dcmVCOID { get; set; }

    /// <summary>
    /// Gets or sets the DCM vc bit map.
    /// </summary>
    /// <value>
    /// The DCM vc bit map.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.1.3.1.3")]
    public int dcmVCBitMap { get; set; }
  }
}
