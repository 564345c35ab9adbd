namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model {

  /// <summary>
  /// Dcm binned filter def table.
  /// </summary>
  [TableObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.8", 2)]
  public class DcmBinnedFilterDefTable : BaseTable {

    /// <summary>
    /// Gets or sets the DCM bfd binned filter num.
    /// </summary>
    /// <value>
    /// The DCM bfd binned filter num.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.8.1.1")]
    public int dcmBFDBinnedFilterNum { get; set; }

    /// <summary>
    /// Gets or sets the DCM binned filter index.
    /// </summary>
    /// <value>
    /// The DCM binned filter index.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.8.1.2")]
    public int dcmBinnedFilterIndex { get; set; }

    /// <summary>
    /// Gets or sets the DCM bin heading.
    /// </summary>
    /// <value>
    /// The DCM bin heading.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.8.1.3")]
    public string dcmBinHeading { get; set; }

    /// <summary>
    /// Gets or sets the DCM bin minimum value.
    /// </summary>
    /// <value>
    /// The DCM bin minimum value.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.8.1.4")]
    public int dcmBinMinimumValue { get; set; }

    /// <summary>
    /// Gets or sets the DCM bin maximum value.
    /// </summary>
    /// <value>
    /// The DCM bin maximum value.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.8.1.5")]
    public int dcmBinMaximumValue { get; set; }

    /// <summary>
    /// Gets or sets the DCM bin number index relation.
    /// </summary>
    /// <value>
    /// The DCM bin number index relation.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.8.1.6")]
    public int dcmBinNumberIndexRelation { get; set; }

    /// <summary>
    /// Gets or sets the DCM binned filter definition row admin.
    /// </summary>
    /// <value>
    /// The DCM binned filter definition row admin.
    /// </value>
    [ObjectIdentifier("1.3.6.1.4.1.1206.4.2.9.6.8.1.7")]
    public int dcmBinnedFilterDefRowAdmin { get; set; }
  }
}
