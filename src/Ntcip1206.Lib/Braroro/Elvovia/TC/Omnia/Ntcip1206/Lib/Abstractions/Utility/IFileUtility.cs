using Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Abstractions.Utility {

  /// <summary>
  /// Utility methods to help decoding files.
  /// </summary>
  public interface IFileUtility {

    /// <summary>
    /// Decodes the file as DcmDataStructure.
    /// </summary>
    /// <param name="fileByte">The file byte.</param>
    /// <returns>List of DcmDataStructureTable.</returns>
    List<DcmDataStructureTable> DecodeBERFile(byte[] fileByte);

    /// <summary>
    /// Gets a value indicating the decoded BER file as string.
    /// </summary>
    /// <param name="fileByte">The file byte.</param>
    /// <returns>A string rapresenting the decoded data.</returns>
    string GetDecodedBERFileAsString(byte[] fileByte);

    /// <summary>
    /// Gets a value indicating the data decoding.
    /// </summary>
    /// <param name="encodedMeasures">The encoded measures.</param>
    /// <param name="dcmDataStructureTable">The data structure.</param>
    /// <returns>Decoded phisical measures.</returns>
    List<Dictionary<string, List<object>>> GetDataDecoding(List<DcmPvrStudyConfigTable> encodedMeasures, DcmDataStructureTable dcmDataStructureTable);

    /// <summary>
    /// Gets a value indicating the binned data dcoding.
    /// </summary>
    /// <param name="numBins">The number bins.</param>
    /// <param name="dcmDataStructureTable">The data structure.</param>
    /// <returns>Decoded class ids.</returns>
    int[] GetBinnedDataDecoding(int numBins, DcmDataStructureTable dcmDataStructureTable);
    }
}
