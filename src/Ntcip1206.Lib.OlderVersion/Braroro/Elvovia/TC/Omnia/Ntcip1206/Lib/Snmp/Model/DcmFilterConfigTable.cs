namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model {

  /// <summary>
  /// Dcm filter config table.
  /// </summary>
  [TableObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.4.22", 2)]
  public class DcmFilterConfigTable : BaseTable {

    /// <summary>
    /// Gets or sets the DCM fc filter num.
    /// </summary>
    /// <value>
    /// The DCM fc filter num.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.4.22.1.1")]
    public int dcmFCFilterNum { get; set; }

    /// <summary>
    /// Gets or sets the index of the DCM filter.
    /// </summary>
    /// <value>
    /// The index of the DCM filter.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.4.22.1.2")]
    public int dcmFilterIndex { get; set; }

    /// <summary>
    /// Gets or sets the DCM filter criteria.
    /// </summary>
    /// <value>
    /// The DCM filter criteria.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.4.22.1.3")]
    public string dcmFilterCriteria { get; set; }

    /// <summary>
    /// Gets or sets the DCM filter relation.
    /// </summary>
    /// <value>
    /// The DCM filter relation.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.4.22.1.4")]
    public int dcmFilterRelation { get; set; }

    /// <summary>
    /// Gets or sets the DCM filter value.
    /// </summary>
    /// <value>
    /// The DCM filter value.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.4.22.1.5")]
    public int dcmFilterValue { get; set; }

    /// <summary>
    /// Gets or sets the DCM filter row relation.
    /// </summary>
    /// <value>
    /// The DCM filter row relation.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.4.22.1.6")]
    public int dcmFilterRowRelation { get; set; }

    /// <summary>
    /// Gets or sets the DCM filter configuration row admin.
    /// </summary>
    /// <value>
    /// The DCM filter configuration row admin.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.4.22.1.7")]
    public int dcmFilterConfRowAdmin { get; set; }
  }
}
