using System;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model {
  /// <summary>
  /// Dcm data structure table.
  /// </summary>
  [TableObjectIdentifier("", 2)]
  public class DcmDataStructureTable : BaseTable {

    /// <summary>
    /// Gets or sets the DCM ds study num.
    /// </summary>
    /// <value>
    /// The DCM ds study num.
    /// </value>
    [ObjectIdentifier("")]
    public int dcmDSStudyNum { get; set; }

    /// <summary>
    /// Gets or sets the index of the DCM data struc.
    /// </summary>
    /// <value>
    /// The index of the DCM data struc.
    /// </value>
    [ObjectIdentifier("")]
    public int dcmDataStrucIndex { get; set; }

    /// <summary>
    /// Gets or sets the start time of the d data struc.
    /// </summary>
    /// <value>
    /// The start time of the data struc.
    /// </value>
    [ObjectIdentifier("")]
    public DateTime dcmStartTime { get; set; }

    /// <summary>
    /// Gets or sets the end time of the dcm data struc.
    /// </summary>
    /// <value>
    /// The end time of the dcm data struc.
    /// </value>
    [ObjectIdentifier("")]
    public DateTime dcmEndTime { get; set; }

    /// <summary>
    /// Gets or sets the DCM data num records.
    /// </summary>
    /// <value>
    /// The DCM data num records.
    /// </value>
    [ObjectIdentifier("")]
    public int dcmDataNumRecords { get; set; }

    /// <summary>
    /// Gets or sets the DCM data encoding.
    /// </summary>
    /// <value>
    /// The DCM data encoding.
    /// </value>
    [ObjectIdentifier("")]
    public int dcmDataEncoding { get; set; }

    /// <summary>
    /// Gets or sets the DCM data.
    /// </summary>
    /// <value>
    /// The DCM data.
    /// </value>
    [ObjectIdentifier("")]
    public byte[] dcmData { get; set; }
  }
}
