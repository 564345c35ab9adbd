namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model {

  /// <summary>
  /// Dcm study filter map table.
  /// </summary>
  [TableObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.5.11", 2)]
  public class DcmStudyFilterMapTable : BaseTable {

    /// <summary>
    /// Gets or sets the DCM SFM study number.
    /// </summary>
    /// <value>
    /// The DCM SFM study number.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.5.11.1.1")]
    public int dcmSFMStudyNum { get; set; }

    /// <summary>
    /// Gets or sets the DCM SFM filter number.
    /// </summary>
    /// <value>
    /// The DCM SFM filter number.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.5.11.1.2")]
    public int dcmSFMFilterNum { get; set; }

    /// <summary>
    /// Gets or sets the index of the DCM study filter relation.
    /// </summary>
    /// <value>
    /// The index of the DCM study filter relation.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.5.11.1.3")]
    public int dcmStudyFilterRelation { get; set; }

    /// <summary>
    /// Gets or sets the index of the DCM study filter map row admin.
    /// </summary>
    /// <value>
    /// The index of the DCM study filter map row admin.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.5.11.1.4")]
    public int dcmStudyFilterMapRowAdmin { get; set; }
  }
}
