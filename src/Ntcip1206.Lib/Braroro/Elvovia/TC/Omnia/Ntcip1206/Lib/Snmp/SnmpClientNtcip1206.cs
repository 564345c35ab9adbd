using Braroro.Elvovia.TC.Libs.Abstractions.SnmpClient;
using Braroro.Elvovia.TC.Libs.SnmpClient.SnmpSharpNet;
using Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Data;
using Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model;
using SnmpSharpNet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp
{
    /// <summary>
    /// Wraps the shared SNMP client with retrying reads and reflection-driven table reads for NTCIP
    /// 1206 data-collection objects.
    /// </summary>
    public class SnmpClientNtcip1206 : SnmpClient , ISnmpClientNtcip1206
    {

        public SnmpClientNtcip1206(ISnmpClientConfiguration config) : base(config) { }

        /// <summary>
        /// Overrides <see cref="SnmpClient.Get()"/>, retries the operation until value is retrieved or numTries is reached
        /// <para> Gets first element of result of operation </para>
        /// </summary>
        /// <returns></returns>
		public override Dictionary<string, object> Get()
		{
			// At most 3 attempts are made. Only a null result triggers another try; an exception
			// from the base call is not caught here.
			int numTries = 0;

			Dictionary<string, object> result;
            //Numtries is the number of times the operation is tried
			do
			{
				// Uses the request, PDU and variables already set up by the caller, so every retry
				// sends the same request.
				result = base.Get();

				numTries++;
			} while (result == null && numTries < 3);

			return result;
		}

        /// <summary>
        /// Overrides <see cref="SnmpClient.GetNext()"/>, retries the operation until value is retrieved or numTries is reached
        /// <para> Gets next element of result of operation </para>
        /// </summary>
        /// <returns></returns>
        public override Dictionary<string, object> GetNext()
		{
			int numTries = 0;

			Dictionary<string, object> result;

			do
			{
				// Same retry rule as Get: up to 3 attempts, repeated only while the result is
				// null.
				result = base.GetNext();

				numTries++;
			} while (result == null && numTries < 3);

			return result;
		}

        /// <summary>
		/// Overrides <see cref="SnmpClient.Walk(string)"/>, retries the operation until value is retrieved or numTries is reached
		/// <para> Gets all elements of result of operation </para>
		/// </summary>
		public override Dictionary<string, object> Walk(string rootOid)
		{
            int numTries = 0;

            Dictionary<string, object> result;

            do
            {
                // Same retry rule as Get, applied to the whole walk from rootOid.
                result = base.Walk(rootOid);

                numTries++;
            } while (result == null && numTries < 3);

            return result;
        }

        /// <summary>
        /// Reads up to numRows rows by walking each requested column with GetNext. The walk goes in
        /// device order, starting at the first row.
        /// </summary>
        public List<T> GetTableLastRows<T>(int numRows, string[] propertiesToGet) where T : BaseTable
        {
            // The type must carry TableObjectIdentifierAttribute. Without it tableOid is null and
            // the next line throws.
            var tableOid = typeof(T)
                .GetCustomAttributes()
                .Where(t => t is TableObjectIdentifierAttribute)
                .FirstOrDefault() as TableObjectIdentifierAttribute;

            var tableIndexes = tableOid.NumIndexes;

            CreateRequest();
            CreatePdu(PduType.GetNextRequest);

            var props = typeof(T).GetProperties().Where(prop => prop.IsDefined(typeof(ObjectIdentifierAttribute), false))
                .ToList();

            var finalList = new List<T>();

            //Key: name
            var storedColumnOids = new Dictionary<string, string>();

            //For each row, iterates the table
            for (int i = 0; i < numRows; i++)
            {
                var table = Activator.CreateInstance<T>();

                // Only properties that have an ObjectIdentifierAttribute and are named in
                // propertiesToGet are filled. Unnamed ones keep their defaults.
                foreach (var prop in props.Where(p => propertiesToGet.Contains(p.Name)))
                {
                    //The column OID is stored the first time, later it holds the last OID read
                    if (!storedColumnOids.ContainsKey(prop.Name))
                    {
                        // The first request for a column uses the bare column OID, so GetNext
                        // returns that column's first row.
                        storedColumnOids.Add(prop.Name,
                           (prop.GetCustomAttribute(typeof(ObjectIdentifierAttribute)) as ObjectIdentifierAttribute).Oid);
                    }

                    ClearVariable();
                    // The variable list is cleared first so each GetNext carries exactly one OID.
                    AddVariable(storedColumnOids[prop.Name] ?? "");
                    var result = GetNext();

                    //Checks for null and for that exactly element
                    if (result == null)
                    {
                        //It should never reach not required END 
                        return finalList;
                    }
                    // Only the first returned pair is used, since one OID was requested.
                    var pair = result.First();
                    // When the returned OID is no longer under this column, the walk has run past
                    // the column's last row. The rows read so far are returned, and a partly
                    // filled row is dropped. This is a substring match on the OID text.
                    if (!pair.Key.Contains((prop.GetCustomAttribute(typeof(ObjectIdentifierAttribute)) as ObjectIdentifierAttribute).Oid))
                    {
                        //It should never reach not required END 
                        return finalList;
                    }

                    //It will contain an OID of row, and another one until we have done the full walk
                    storedColumnOids[prop.Name] = pair.Key;

                    //Set value depending on type
                    if (pair.Value is Integer32)
                    {
                        // Integer32 and Counter32 values are stored as int and OctetString and Oid
                        // values as strings, so the matching properties must have those types. Any
                        // other SNMP type leaves the property unset.
                        table.GetType().GetProperty(prop.Name).SetValue(table, (pair.Value as Integer32).Value);
                    }
                    else if (pair.Value is OctetString)
                    {
                        table.GetType().GetProperty(prop.Name).SetValue(table, (pair.Value as OctetString).ToString());
                    }
                    else if (pair.Value is Counter32)
                    {
                        table.GetType().GetProperty(prop.Name).SetValue(table, (int)(pair.Value as Counter32).Value);
                    }
                    else if (pair.Value is Oid)
                    {
                        table.GetType().GetProperty(prop.Name).SetValue(table, (pair.Value as Oid).ToString());
                    }

                    var splittedOid = pair.Key.Split('.');
                    // The row key is the last NumIndexes components of the returned OID. For
                    // example, with NumIndexes 2, "x.y.3.7" gives "3.7".
                    table.Key = string.Join('.', splittedOid.TakeLast(tableIndexes));
                }
                finalList.Add(table);
            }

            return finalList;
        }

		/// <summary>
		/// Gets a Table from a specified Index and backwards
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="numRows">Number of rows to be returned</param>
		/// <param name="lastIndex">The starting Index</param>
		/// <param name="propertiesToGet">The properties to get on the Table</param>
		/// <returns></returns>
		public List<T> GetTableFromIndexBack<T>(int numRows, int lastIndex, string[] propertiesToGet) where T : BaseTable
		{
			// Reads numRows rows going backwards from lastIndex with direct Gets, for example
			// lastIndex 10 and numRows 5 read rows 10, 9, 8, 7 and 6.
			var tableOid = typeof(T)
				.GetCustomAttributes()
				.Where(t => t is TableObjectIdentifierAttribute)
				.FirstOrDefault() as TableObjectIdentifierAttribute;

			var tableIndexes = tableOid.NumIndexes;
			var props = typeof(T).GetProperties().Where(prop => prop.IsDefined(typeof(ObjectIdentifierAttribute), false))
				.ToList();
			var lastValue = string.Empty;
			var finalList = new List<T>();

			CreateRequest();

			//FIND LAST VALUE PREVIOUS OBTAINED, USE PROPS AND SWITCH
			if (tableIndexes == 2)
			{
				CreatePdu(PduType.GetNextRequest);
				AddVariable((props[0].GetCustomAttribute(typeof(ObjectIdentifierAttribute)) as ObjectIdentifierAttribute).Oid ?? "");

				var resultNext = GetNext();
				if (resultNext == null) return finalList;
				var keyResult = resultNext.First().Key.Split('.');
				// Kept with its trailing dot; one-index tables leave lastValue empty.
				lastValue = keyResult[keyResult.Count() - 2] + ".";
			}

			// The GetNext variable is cleared before switching the PDU to GetRequest for the row
			// reads.
			ClearVariable();
			CreatePdu(PduType.GetRequest);

			//Find all the rows, down to row 1 when the device holds fewer than numRows
			for (int i = lastIndex; i > (lastIndex - numRows) && i > 0; i--)
			{
				var table = Activator.CreateInstance<T>();

				foreach (var prop in props.Where(p => propertiesToGet.Contains(p.Name)))
				{
					ClearVariable();
					// The row OID is the column OID, then the first index if any, then the row number i.
					AddVariable($"{(prop.GetCustomAttribute(typeof(ObjectIdentifierAttribute)) as ObjectIdentifierAttribute).Oid}.{lastValue}{i}");
					var result = Get();

					// If all retries return null, the rows read so far are returned.
					if (result == null) return finalList;
					var pair = result.First();

					//Set value depending on type
					if (pair.Value is Integer32)
					{
						table.GetType().GetProperty(prop.Name).SetValue(table, (pair.Value as Integer32).Value);
					}
					else if (pair.Value is OctetString)
					{
						table.GetType().GetProperty(prop.Name).SetValue(table, (pair.Value as OctetString).ToString());
					}
					else if (pair.Value is Counter32)
					{
						table.GetType().GetProperty(prop.Name).SetValue(table, (int)(pair.Value as Counter32).Value);
					}
					else if (pair.Value is Oid)
					{
						table.GetType().GetProperty(prop.Name).SetValue(table, (pair.Value as Oid).ToString());
					}

					var splittedOid = pair.Key.Split('.');
					// The key is derived the same way as in the forward reads, so the backward
					// rows can be compared with them.
					table.Key = string.Join('.', splittedOid.TakeLast(tableIndexes));
				}

				finalList.Add(table);
			}

			return finalList;
		}
        /// <summary>
        /// Gets a Table without Indexes (NtcipTable)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="numRows">The number of rows to get</param>
        /// <param name="propertiesToGet">The properties to get in that table</param>
        /// <returns></returns>
        public List<T> GetTable<T>(int numRows, params string[] propertiesToGet) where T : BaseTable
        {
            // Same forward column walk as GetTableLastRows. It stops early at the end of a column
            // or when a read fails.
            var tableOid = typeof(T)
                .GetCustomAttributes()
                .Where(t => t is TableObjectIdentifierAttribute)
                .FirstOrDefault() as TableObjectIdentifierAttribute;

            var tableIndexes = tableOid.NumIndexes;

            CreateRequest();
            CreatePdu(PduType.GetNextRequest);

            var props = typeof(T).GetProperties().Where(prop => prop.IsDefined(typeof(ObjectIdentifierAttribute), false))
                .ToList();

            var finalList = new List<T>();

            //Key: name
            var storedColumnOids = new Dictionary<string, string>();

            //For each row, iterates the table
            for (int i = 0; i < numRows; i++)
            {
                var table = Activator.CreateInstance<T>();

                foreach (var prop in props.Where(p => propertiesToGet.Contains(p.Name)))
                {
                    //The column OID is stored the first time, later it holds the last OID read
                    if (!storedColumnOids.ContainsKey(prop.Name))
                    {
                        storedColumnOids.Add(prop.Name,
                           (prop.GetCustomAttribute(typeof(ObjectIdentifierAttribute)) as ObjectIdentifierAttribute).Oid);
                    }

                    ClearVariable();
                    AddVariable(storedColumnOids[prop.Name] ?? "");
                    var result = GetNext();

                    //Checks for null and for that exactly element
                    if (result == null)
                    {
                        //It should never reach not required END 
                        return finalList;
                    }
                    var pair = result.First();
                    if (!pair.Key.Contains((prop.GetCustomAttribute(typeof(ObjectIdentifierAttribute)) as ObjectIdentifierAttribute).Oid))
                    {
                        //It should never reach not required END 
                        return finalList;
                    }

                    //It will contain an OID of row, and another one until we have done the full walk
                    storedColumnOids[prop.Name] = pair.Key;

                    //Set value depending on type
                    if (pair.Value is Integer32)
                    {
                        table.GetType().GetProperty(prop.Name).SetValue(table, (pair.Value as Integer32).Value);
                    }
                    else if(pair.Value is OctetString)
                    {
                        table.GetType().GetProperty(prop.Name).SetValue(table, (pair.Value as OctetString).ToString());

                    }
                    else if(pair.Value is Counter32)
                    {
                        table.GetType().GetProperty(prop.Name).SetValue(table, (int)(pair.Value as Counter32).Value);
                    }
                    else if (pair.Value is Oid)
                    {
                        table.GetType().GetProperty(prop.Name).SetValue(table, (pair.Value as Oid).ToString());
                    }

                    var splittedOid = pair.Key.Split('.');
                    table.Key = string.Join('.', splittedOid.TakeLast(tableIndexes));
                }
                finalList.Add(table);
            }

            return finalList;
        }

        /// <summary>
        /// Gets a Table
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public List<T> GetTable<T>() where T : BaseTable
        {
            // Reads the whole table with one Walk. Cells are then grouped into rows by their
            // trailing index.
            var tableOid = typeof(T)
                .GetCustomAttributes()
                .Where(t => t is TableObjectIdentifierAttribute)
                .FirstOrDefault() as TableObjectIdentifierAttribute;

            var oid = tableOid.Oid;
            var numIndexes = tableOid.NumIndexes;

            CreateRequest();

            var finalList = new List<T>();

            var walkResult = Walk(oid);
            // A walk that failed on every retry returns null rather than an empty list.
            if (walkResult == null) return null;

            var result = GetFormattedTable(walkResult, numIndexes);

            foreach(var item in result)
            {
                var table = Activator.CreateInstance<T>();

                // Each cell is matched to a property by exact equality of the column OID with the
                // attribute's OID.
                foreach(var i in item.Value)
                {
                    //Get the prop
                    var prop = typeof(T).GetProperties().Where(prop => prop.IsDefined(typeof(ObjectIdentifierAttribute), false)
                        && (prop.GetCustomAttribute(typeof(ObjectIdentifierAttribute)) as ObjectIdentifierAttribute).Oid == i.Item1);

                    //Set value depending on type
                    if (i.Item2 is Integer32)
                    {
                        table.GetType().GetProperty(prop.FirstOrDefault().Name).SetValue(table, (i.Item2 as Integer32).Value);
                    }
                    else if (i.Item2 is OctetString)
                    {
                        table.GetType().GetProperty(prop.FirstOrDefault().Name).SetValue(table, (i.Item2 as OctetString).ToString());
                    }
                    else if (i.Item2 is Counter32)
                    {
                        table.GetType().GetProperty(prop.FirstOrDefault().Name).SetValue(table, (int)(i.Item2 as Counter32).Value);
                    }
                    else if (i.Item2 is Oid)
                    {
                        table.GetType().GetProperty(prop.FirstOrDefault().Name).SetValue(table, (i.Item2 as Oid).ToString());
                    }

                    // Every row gets the index suffix as its key, or an empty string if that
                    // suffix is null.
                    table.Key = item.Key ?? "";
                }

                finalList.Add(table);
            }

            return finalList;
        }

        /// <summary>
        /// Sets the download flag of a File
        /// </summary>
        /// <param name="key">File Index</param>
        /// <param name="downloadedFlag">Default value is 255</param>
        /// <returns></returns>
        public bool? SetFileDownloaded(string key, int downloadedFlag = 255)
        {
            CreateRequest();
            CreatePdu(PduType.SetRequest);
            // The file index from key is appended to the download-flag column OID. The default
            // flag value written is 255.
            AddVariable("1.3.6.1.4.1.1206.4.2.9.7.11.1.7." + key, downloadedFlag);

            return Set();
        }

        /// <summary>
        /// Reads one study-type cell for studyNum and casts its integer value to StudyType.
        /// </summary>
        public StudyType GetStudyType(int studyNum)
        {
            CreateRequest();
            CreatePdu(PduType.GetRequest);
            AddVariable($"1.3.6.1.4.1.1206.4.2.9.5.5.1.2.{studyNum}");

            var result = (Dictionary<string, dynamic>)Get();

            // The value is unboxed to int before the enum cast, so the cell must hold an int.
            // Otherwise the cast throws at run time.
            return (StudyType)(int)result.First().Value;
        }

        /// <summary>
        /// Reads the current number of rows in the file directory table, a scalar ending in ".0".
        /// </summary>
        public int GetDcmFDSTCurNumRows()
        {
            CreateRequest();
            CreatePdu(PduType.GetRequest);

            AddVariable("1.3.6.1.4.1.1206.4.2.9.7.10.0");

            var result = (Dictionary<string, dynamic>)Get();

            return (int)result.First().Value;
        }

        /// <summary>
        /// Gets the Max number of Arrays on the Controller
        /// </summary>
        /// <returns></returns>
        public int GetNumArrays()
        {
            // Reads up to 1000 rows of the array-number column. Max throws
            // InvalidOperationException if no rows come back.
            return this.GetTable<DcmLogicalIOArrayMapTable>(1000, new string[] { "dcmIOAMArrNum" })
                .Select(x => x.dcmIOAMArrNum).Max();
        }

        /// <summary>
        /// Returns at most 5 directory entries whose download flag is neither 1 nor 255, the flag
        /// SetFileDownloaded writes by default. fromFirst picks either the first 5 rows or the 5
        /// rows ending at the current row count.
        /// </summary>
        public List<BasicFileInfo> GetFilesToBeDownloaded(bool fromFirst=true)
        {
            var propertiesToGet = new string[] { "dcmFDSFileName", "dcmFDSStartTime", "dcmFDSDownloadFlag" };
            CreateRequest();

            List<DcmFileDirStrucTable> list = null;

            if (fromFirst)
            {
                list = GetTable<DcmFileDirStrucTable>(5, propertiesToGet);
            }
            else
            {
                var rowsNum = GetDcmFDSTCurNumRows();
                // The current row count is used as the highest row index, so the newest entries
                // are read first.
                list = GetTableFromIndexBack<DcmFileDirStrucTable>(5, rowsNum,propertiesToGet);
            }

            // Entries are filtered after reading, so fewer than 5 files can be returned even when
            // more are pending on the device.
            return list
                .Where(t => t.dcmFDSDownloadFlag != 1 && t.dcmFDSDownloadFlag != 255)
                .Select(t => new BasicFileInfo
                {
                    FilePath = t.dcmFDSFileName,
                    UnixTimeStamp = t.dcmFDSStartTime,
                    Index = t.Key
                })
                .ToList();
        }

        /// <summary>
        /// Format the walk result to get a dict with OID and value
        /// </summary>
        /// <param name="walkResult"></param>
        /// <returns></returns>
        private Dictionary<string, List<Tuple<string, object>>> GetFormattedTable(Dictionary<string, object> walkResult, int numIndexes)
        {
            // Groups walked cells by row. The key is the last numIndexes OID components, and each
            // entry pairs a column OID with its value.
            var result = new Dictionary<string, List<Tuple<string, object>>>();

            foreach (var item in walkResult)
            {
                var splitted = item.Key.Split('.');
                // For example, with numIndexes 1, "a.b.2.5" gives the row key "5" and the column
                // "a.b.2".
                var rowKey = string.Join('.', splitted.TakeLast(numIndexes));
                if (!result.ContainsKey(rowKey))
                {
                    result[rowKey] = new List<Tuple<string, object>>();

                    // Every cell whose OID ends with the row key as whole components is collected
                    // on the first visit to that key. Later cells of the same row are skipped by
                    // the ContainsKey check.
                    var rowCells = walkResult
                        .Where(x => x.Key.EndsWith("." + rowKey))
                        .Select(x => new { x.Key, x.Value })
                        .ToList();

                    foreach (var cell in rowCells)
                    {
                        var splittedCell = cell.Key.Split('.');
                        result[rowKey]
                            .Add(new Tuple<string, object>(string.Join('.', splittedCell.Take(splittedCell.Count() - numIndexes)),
                                cell.Value));
                    }
                }


            }
            return result;
        }

        /// <summary>
        /// The inverse grouping: cells are grouped by column OID, the OID minus the last numIndexes
        /// components. Each entry keeps the full OID of the cell.
        /// </summary>
        private Dictionary<string, List<Tuple<string, object>>> GetFormattedTableReversed(Dictionary<string, object> walkResult, int numIndexes)
        {
            var result = new Dictionary<string, List<Tuple<string, object>>>();

            foreach (var item in walkResult)
            {
                var splitted = item.Key.Split('.');
                var columnOid = string.Join('.', splitted.Take(splitted.Count() - numIndexes));
                if (!result.ContainsKey(columnOid))
                {
                    result[columnOid] = new List<Tuple<string, object>>();

                    // Cells are matched by OID prefix, so a column collects every key that starts
                    // with that column OID as whole components.
                    var columnCells = walkResult
                        .Where(x => x.Key.StartsWith(columnOid + "."))
                        .Select(x => new { x.Key, x.Value })
                        .ToList();

                    foreach (var cell in columnCells)
                    {
                        result[columnOid]
                            .Add(new Tuple<string, object>(cell.Key,
                                cell.Value));
                    }
                }
            }
            return result;
        }



    }
}
