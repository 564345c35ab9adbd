namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp {

  /// <summary>
  /// Represent the oid of a table.
  /// </summary>
  public class TableObjectIdentifierAttribute : ObjectIdentifierAttribute {

    /// <summary>
    /// Gets or sets the number ob indexes of the table.
    /// </summary>
    /// <value>
    /// The number ob indexes.
    /// </value>
    public int NumIndexes { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="TableObjectIdentifierAttribute"/> class.
    /// </summary>
    /// <param name="oid">The oid.</param>
    /// <param name="numIndexes">The number indexes.</param>
    public TableObjectIdentifierAttribute(string oid, int numIndexes) : base(oid) {
      // Stored as given with no range check; the tables here pass 1, 2 or 3, one per index value
      // that rows of that table are keyed by.
      this.NumIndexes = numIndexes;
    }
  }
}
