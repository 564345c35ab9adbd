/*
 * Reads SNMP tables from a device into row model classes and writes one download-flag cell back.
 * Each public method applies the connection configuration, creates a request and a PDU, then
 * issues Get, GetNext, Walk or Set on state the base client keeps between calls. Get, GetNext and
 * Walk are overridden to retry on a null result. Rows are built in one of three ways: step a
 * GetNext cursor down each requested column, fetch exact instances with Get, or walk the whole
 * table and regroup the results by row index. In every case, values are copied onto properties by
 * reflection according to their SNMP type. The file helpers combine these readers to list files
 * whose flag is neither 1 nor 255, and to write a flag value.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Timers;
using Microsoft.CSharp.RuntimeBinder;
using Braroro.Elvovia.TC.Libs.Abstractions.SnmpClient;
using Braroro.Elvovia.TC.Libs.SnmpClient.SnmpSharpNet;
using Braroro.Elvovia.TC.Libs.SnmpClient.SnmpSharpNet.Data;
using Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Abstractions.Snmp;
using Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Constants;
using Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Data;
using Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Extensions;
using Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp.Model;
using Integer32 = SnmpSharpNet.Integer32;
using OctetString = SnmpSharpNet.OctetString;
using Counter32 = SnmpSharpNet.Counter32;
using UInteger32 = SnmpSharpNet.UInteger32;
using Oid = SnmpSharpNet.Oid;

namespace Braroro.Elvovia.TC.Omnia.Ntcip1206.Lib.Snmp
{
    public class SnmpClientExtension : SnmpClient, ISnmpClientNtcip1206
    {
        #region Variables

        /// <summary>
        ///     Поле параметры подключения к устройству.
        ///     Если Key=="": параметры подключений получены из конфигурационного файла
        ///     Если Key!="": параметры подключений получены из БД
        /// </summary>
        private KeyValuePair<string, ISnmpClientConfiguration> connectionParameter;

        #endregion

        #region Constructors

        /// <summary>
        /// Passes default to the base constructor; each reader below is given its connection
        /// settings as a configuration argument.
        /// </summary>
        public SnmpClientExtension() : base(default)
        {
        }

        #endregion

        /// <summary>
        ///     метод выводит SNMP - таблицу в словарь, таблица разбивается по частям согласно количеству индексов
        /// </summary>
        /// <param name="walkResult">Результат выполнения метода Walk</param>
        /// <param name="numIndexes">Количество индексов</param>
        /// <returns></returns>
        private Dictionary<string, List<Tuple<string, object>>> GetFormattedTable(Dictionary<string, object> walkResult,
            int numIndexes)
        {
            var result = new Dictionary<string, List<Tuple<string, object>>>();
            foreach (var el in walkResult)
            {
                var strings = el.Key.Split('.');
                var rowKey = string.Join('.', strings.TakeLast(numIndexes));
                // A row is built only the first time its key is seen, so later cells of the same
                // row skip the inner scan.
                if (!result.ContainsKey(rowKey))
                {
                    result[rowKey] = new List<Tuple<string, object>>();
                    // This matches the row index as whole trailing components, so the whole walk is
                    // scanned again for every new row.
                    foreach (var cell in walkResult
                        .Where(x =>
                            x.Key.EndsWith("." + rowKey))
                        .Select(x => new
                        {
                            x.Key,
                            x.Value
                        })
                        .ToList())
                    {
                        var withoutIndexes = cell.Key.Split('.');
                        result[rowKey].Add(new Tuple<string, object>(
                            string.Join('.', withoutIndexes.Take(withoutIndexes.Count() - numIndexes)), cell.Value));
                    }
                }
            }

            return result;
        }

        private Dictionary<string, List<Tuple<string, object>>> GetFormattedTableReversed(Dictionary<string, object> walkResult,
            int numIndexes)
        {
            var result = new Dictionary<string, List<Tuple<string, object>>>();
            foreach (var el in walkResult)
            {
                var strings = el.Key.Split('.');
                var columnOid = string.Join('.', strings.Take(strings.Count() - numIndexes));
                if (!result.ContainsKey(columnOid))
                {
                    result[columnOid] = new List<Tuple<string, object>>();
                    // Matching on the column followed by a dot keeps column 1.2.5 from collecting
                    // cells such as 1.2.50.7.
                    foreach (var cell in walkResult
                        .Where(x =>
                            x.Key.StartsWith(columnOid + "."))
                        .Select(x => new
                        {
                            x.Key,
                            x.Value
                        })
                        .ToList())
                    {
                        result[columnOid].Add(new Tuple<string, object>(cell.Key, cell.Value));
                    }
                }
            }

            return result;
        }

        /// <summary>
        ///     Метод, задающий параметры подключения
        /// </summary>
        /// <param name="assetUid"></param>
        /// <param name="snmpConfig"></param>
        public void SetConfig(string assetUid, ISnmpClientConfiguration snmpConfig)
        {
            connectionParameter = new KeyValuePair<string, ISnmpClientConfiguration>(assetUid, snmpConfig);
        }

        /// <summary>
        ///     Perform a SNMP GET operation
        /// </summary>
        /// <exception cref="SnmpException">Thrown if operation
        /// failed and error strings are available</exception>
        /// <seealso cref="Get()" />
        public override Dictionary<string, object> Get()
        {
            // Because this overrides the base Get, every Get sent through this client, including
            // those in the readers below, gets up to three attempts. Only a null result causes
            // another try, an exception leaves at once, and null comes back if all three attempts
            // fail.
            var i = 0;
            Dictionary<string, object> result;
            do
            {
                result = base.Get();
                i++;
            } while (result == null && i < 3);

            return result;
        }

        /// <summary>
        ///     Perform a GetNext request using passed version, community and
        ///     VariableBindings
        /// </summary>
        /// <exception cref="SnmpException">Thrown if operation
        /// failed and error messages are available</exception>
        /// <returns>Dictionary instance or null if response is not valid.</returns>
        public override Dictionary<string, object> GetNext()
        {
            // Same three-attempt retry for GetNext; a null after the third attempt makes the table
            // readers stop and return the rows gathered so far.
            var i = 0;
            Dictionary<string, object> result;
            do
            {
                result = base.GetNext();
                i++;
            } while (result == null && i < 3);

            return result;
        }

        /// <summary>
        ///     Walk an OID
        /// </summary>
        /// <param name="rootOid">String containing an OID</param>
        /// <exception cref="Exception">Thrown if rootOid is not a valid OID</exception>
        /// <exception cref="SnmpException">Thrown if operation
        /// failed and error messages are available</exception>
        /// <returns>Dictionary</returns>
        public override Dictionary<string, object> Walk(string rootOid)
        {
            // Same retry for Walk; GetTable(configuration, type) turns a final null into a null
            // result rather than an empty list.
            var i = 0;
            Dictionary<string, object> result;
            do
            {
                result = base.Walk(rootOid);
                i++;
            } while (result == null && i < 3);

            return result;
        }

        /// <summary>
        ///     Метод получения последних numRows строк таблицы type
        /// </summary>
        /// <param name="configuration">Настроки подключения</param>
        /// <param name="type">Таблица</param>
        /// <param name="numRows">Количество строк, которые необходимо получить</param>
        /// <param name="lastRowIndex">Последний индекс таблицы</param>
        /// <param name="propertiesToGet">Список свойств, которые будут получены агентом</param>
        /// <returns>Список объектов типа type, если GetNext вернет null, возвращается количество полей, которое получилось в результате GetNext</returns>
        public List<BaseTable> GetTableLastRows(
            ISnmpClientConfiguration configuration,
            Type type, int numRows, int lastRowIndex, string[] propertiesToGet)
        {
            // type must carry a TableObjectIdentifierAttribute; without it, attributes is null and
            // reading NumIndexes throws.
            var attributes = type.GetCustomAttributes().FirstOrDefault(t => t is TableObjectIdentifierAttribute);
            var numIndexes = ((TableObjectIdentifierAttribute)attributes).NumIndexes;
            // Every reader applies the configuration, creates the request and then the PDU, in
            // this order, before adding any variable.
            SetConfig(configuration);
            CreateRequest();
            // The PDU stays a GetNext PDU for the whole method; only its variable is replaced
            // before each request.
            CreatePdu(PduType.GetNext);
            var result = new List<BaseTable>();
            var properties = type.GetProperties().Where(prop => prop.IsDefined(typeof(ObjectIdentifierAttribute), false))
                .ToList();
            // One cursor per property name: it starts at the column OID from the attribute and
            // moves to each returned OID, so pass j of the outer loop reads the (j+1)-th instance
            // of every requested column.
            var oids = new Dictionary<string, string>();
            for (var j = 0; j < numRows; j++)
            {
                var toAdd = Activator.CreateInstance(type);
                // Only properties that have an ObjectIdentifierAttribute and whose names appear in
                // propertiesToGet are read. Names that match no property are ignored, and
                // properties left out keep their default values.
                foreach (var p in properties.Where(p => propertiesToGet.Contains(p.Name)))
                {
                    if (!oids.ContainsKey(p.Name))
                        oids.Add(p.Name,
                            ((p.GetCustomAttribute(typeof(ObjectIdentifierAttribute)) as ObjectIdentifierAttribute)
                             ?.Oid));
                    // The variable list is cleared before each add, so the request carries only
                    // this column's cursor and First() below reads its binding.
                    ClearVariable();
                    AddVariable(oids[p.Name] ?? string.Empty);
                    var getNextResult = GetNext();
                    // A failed request ends the read; the partly filled row in toAdd is dropped
                    // and only the rows already completed are returned.
                    if (getNextResult == null) return result;
                    var el = getNextResult.First();
                    // Once a column's instances run out, GetNext returns an OID from outside it. A
                    // key that no longer contains the column OID therefore ends the read with the
                    // rows gathered so far.
                    if (!el.Key.Contains(
                        ((p.GetCustomAttribute(typeof(ObjectIdentifierAttribute)) as ObjectIdentifierAttribute) ?.Oid)))
                        return result;
                    oids[p.Name] = el.Key; // обновление базового oid следующим oid SNMP М.И.Б дерева
                    // Values are copied by SNMP type: Integer32 and Counter32 become int,
                    // OctetString and Oid become string, and any other type leaves the property at
                    // its default. The property must be able to hold the value, or SetValue throws
                    // an ArgumentException.
                    if (el.Value is Integer32)
                    {
                        toAdd.GetType().GetProperty(p.Name).SetValue(toAdd,
                            ((Integer32) el.Value).Value,
                            null);
                    }
                    else if (el.Value is OctetString)
                    {
                        toAdd.GetType().GetProperty(p.Name).SetValue(toAdd,
                            ((OctetString) el.Value).ToString(),
                            null);
                    }
                    else if (el.Value is Counter32)
                    {
                        toAdd.GetType().GetProperty(p.Name).SetValue(toAdd,
                            (int) ((UInteger32) el.Value).Value,
                            null);
                    }
                    else if (el.Value is Oid)
                    {
                        toAdd.GetType().GetProperty(p.Name).SetValue(toAdd,
                            ((Oid) el.Value).ToString(),
                            null);
                    }

                    var strings = el.Key.Split('.');
                    ((BaseTable) toAdd).Key = string.Join('.', strings.TakeLast(numIndexes)) ?? string.Empty;
                }

                // Rows are appended in the order the agent returns instances.
                result.Add(toAdd as BaseTable);
            }

            return result;
        }

        /// <summary>
        /// Метод получения numRows строк таблицы type, начиная с позиции lastIndex(эта позиция включительно)
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="type"></param>
        /// <param name="numRows"></param>
        /// <param name="lastIndex"></param>
        /// <param name="propertiesToGet"></param>
        public List<BaseTable> GetTableFromIndexBack(ISnmpClientConfiguration configuration,
            Type type, int numRows, int lastIndex, string[] propertiesToGet)
        {
            // Same attribute requirement as GetTableLastRows: without a
            // TableObjectIdentifierAttribute, reading NumIndexes throws.
            var attributes = type.GetCustomAttributes().FirstOrDefault(t => t is TableObjectIdentifierAttribute);
            var numIndexes = ((TableObjectIdentifierAttribute) attributes).NumIndexes;
            var properties = type.GetProperties().Where(prop => prop.IsDefined(typeof(ObjectIdentifierAttribute), false))
                .ToList();
            var tableIndex = string.Empty;
            var result = new List<BaseTable>();
            SetConfig(configuration);
            CreateRequest();
            // For two-index tables, the first index is taken from the first instance of the first
            // ObjectIdentifier property. It is the second-to-last component of that OID, kept with
            // its trailing dot, and every row read below uses it. One-index tables leave it empty.
            if (numIndexes == 2)
            {
                CreatePdu(PduType.GetNext);
                AddVariable((properties[0].GetCustomAttribute(typeof(ObjectIdentifierAttribute)) as
                                ObjectIdentifierAttribute)
                            ?.Oid ?? string.Empty);
                var getNextResult = GetNext();
                // If the probe fails, an empty list is returned before any row is read.
                if (getNextResult == null) return result;
                var strings = getNextResult.First().Key.Split('.');
                tableIndex = strings[strings.Count() - 2] + ".";
            }

            // The probe variable is removed and the PDU is switched to Get, so each cell below is
            // fetched by its exact instance OID rather than by the next one.
            ClearVariable();
            CreatePdu(PduType.Get);
            // Rows are read from lastIndex downward, lastIndex included, and not below row 1. For
            // example, lastIndex 10 and numRows 5 read rows 10, 9, 8, 7 and 6.
            for (var i = lastIndex; i > lastIndex - numRows && i > 0; i--)
            {
                var toAdd = Activator.CreateInstance(type);
                foreach (var prop in properties.Where(p => propertiesToGet.Contains(p.Name)))
                {
                    ClearVariable();
                    AddVariable($"{(prop.GetCustomAttribute(typeof(ObjectIdentifierAttribute)) as ObjectIdentifierAttribute)?.Oid}.{tableIndex}{i}");
                    // If Get returns null after its retries, the rows read so far are returned.
                    var getResult = Get();
                    if (getResult == null) return result;
                    var el = getResult.First();
                    // Same type conversions as GetTableLastRows. There is no check that the
                    // returned OID belongs to the column, since Get asks for one exact instance.
                    if (el.Value is Integer32)
                    {
                        toAdd.GetType().GetProperty(prop.Name).SetValue(toAdd,
                            ((Integer32) el.Value).Value,
                            null);
                    }
                    else if (el.Value is OctetString)
                    {
                        toAdd.GetType().GetProperty(prop.Name).SetValue(toAdd,
                            ((OctetString) el.Value).ToString(),
                            null);
                    }
                    else if (el.Value is Counter32)
                    {
                        toAdd.GetType().GetProperty(prop.Name).SetValue(toAdd,
                            (int) ((UInteger32) el.Value).Value,
                            null);
                    }
                    else if (el.Value is Oid)
                    {
                        toAdd.GetType().GetProperty(prop.Name).SetValue(toAdd,
                            ((Oid) el.Value).ToString(),
                            null);
                    }

                    // Key comes from the returned OID, so a response for row 9 gets key 9; rows in
                    // the result run from the highest index down.
                    var strings = el.Key.Split('.');
                    ((BaseTable) toAdd).Key = string.Join('.', strings.TakeLast(numIndexes)) ?? string.Empty;
                }

                result.Add(toAdd as BaseTable);
            }

            return result;
        }

        /// <summary>
        ///     Метод получения таблицы type целиком
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="type">Таблица</param>
        /// <param name="numRows">Количество строк в таблице</param>
        /// <param name="propertiesToGet">Свойства данной таблицы</param>
        /// <returns></returns>
        public List<BaseTable> GetTable(ISnmpClientConfiguration configuration,
            Type type, int numRows, string[] propertiesToGet)
        {
            var attributes = type.GetCustomAttributes().FirstOrDefault(t => t is TableObjectIdentifierAttribute);
            var numIndexes = ((TableObjectIdentifierAttribute) attributes).NumIndexes;
            SetConfig(configuration);
            CreateRequest();
            CreatePdu(PduType.GetNext);
            var result = new List<BaseTable>();
            var properties = type.GetProperties().Where(prop => prop.IsDefined(typeof(ObjectIdentifierAttribute), false))
                .ToList();
            var oids = new Dictionary<string, string>();
            // Reads up to numRows rows starting from the first instance of each requested column.
            // It uses the same GetNext cursors, stop conditions and type conversions as
            // GetTableLastRows, so fewer rows come back when a column ends first.
            for (var j = 0; j < numRows; j++)
            {
                var toAdd = Activator.CreateInstance(type);
                foreach (var p in properties.Where(p => propertiesToGet.Contains(p.Name)))
                {
                    if (!oids.ContainsKey(p.Name))
                        oids.Add(p.Name,
                            ((p.GetCustomAttribute(typeof(ObjectIdentifierAttribute)) as ObjectIdentifierAttribute)
                             ?.Oid));
                    ClearVariable();
                    AddVariable(oids[p.Name] ?? string.Empty);
                    var getNextResult = GetNext();
                    if (getNextResult == null) return result;
                    var el = getNextResult.First();
                    if (!el.Key.Contains(
                        ((p.GetCustomAttribute(typeof(ObjectIdentifierAttribute)) as ObjectIdentifierAttribute) ?.Oid)))
                        return result;
                    oids[p.Name] = el.Key; // обновление базового oid следующим oid SNMP М.И.Б дерева
                    if (el.Value is Integer32)
                    {
                        toAdd.GetType().GetProperty(p.Name).SetValue(toAdd,
                            ((Integer32) el.Value).Value,
                            null);
                    }
                    else if (el.Value is OctetString)
                    {
                        toAdd.GetType().GetProperty(p.Name).SetValue(toAdd,
                            ((OctetString) el.Value).ToString(),
                            null);
                    }
                    else if (el.Value is Counter32)
                    {
                        toAdd.GetType().GetProperty(p.Name).SetValue(toAdd,
                            (int) ((UInteger32) el.Value).Value,
                            null);
                    }
                    else if (el.Value is Oid)
                    {
                        toAdd.GetType().GetProperty(p.Name).SetValue(toAdd,
                            ((Oid) el.Value).ToString(),
                            null);
                    }

                    var strings = el.Key.Split('.');
                    ((BaseTable) toAdd).Key = string.Join('.', strings.TakeLast(numIndexes)) ?? string.Empty;
                }

                result.Add(toAdd as BaseTable);
            }

            return result;
        }

        /// <summary>
        ///     Метод получения таблицы целиком
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="type">Тип объекта</param>
        /// <returns></returns>
        public List<BaseTable> GetTable(ISnmpClientConfiguration configuration, Type type)
        {
            var attributes = type.GetCustomAttributes().FirstOrDefault(t => t is TableObjectIdentifierAttribute);
            // Unlike the other readers, this takes the table root OID from the class attribute,
            // fetches the whole subtree with one Walk and fills every mapped property, not a
            // chosen subset.
            var oid = ((TableObjectIdentifierAttribute) attributes).Oid;
            var numIndexes = ((TableObjectIdentifierAttribute) attributes).NumIndexes;
            SetConfig(configuration);
            CreateRequest();
            var result = new List<BaseTable>();
            var tableDict = Walk(oid);
            // A Walk that fails all three attempts yields null here, not an empty list, so callers
            // must check for null.
            if (tableDict == null) return default;
            // Each grouped row becomes one object keyed by its row index, for example 7, or 5.7
            // for a two-index table.
            foreach (var table in GetFormattedTable(tableDict, numIndexes))
            {
                var el = Activator.CreateInstance(type);
                foreach (var tuple in table.Value)
                {
                    // Columns are matched to properties by exact string equality between the
                    // column OID and the attribute OID, so the attribute must spell the OID as the
                    // walk reports it. item is only dereferenced for the four handled value types;
                    // cells of other types are skipped.
                    var item = type.GetProperties().Where(prop =>
                        prop.IsDefined(typeof(ObjectIdentifierAttribute), false) &&
                        (prop.GetCustomAttribute(typeof(ObjectIdentifierAttribute)) as
                            ObjectIdentifierAttribute)
                        ?.Oid == tuple.Item1);
                    if (tuple.Item2 is Integer32)
                    {
                        el.GetType().GetProperty(item.FirstOrDefault().Name).SetValue(el,
                            ((Integer32) tuple.Item2).Value,
                            null);
                    }
                    else if (tuple.Item2 is OctetString)
                    {
                        el.GetType().GetProperty(item.FirstOrDefault().Name).SetValue(el,
                            ((OctetString) tuple.Item2).ToString(),
                            null);
                    }
                    else if (tuple.Item2 is Counter32)
                    {
                        el.GetType().GetProperty(item.FirstOrDefault().Name).SetValue(el,
                            (int) ((UInteger32) tuple.Item2).Value,
                            null);
                    }
                    else if (tuple.Item2 is Oid)
                    {
                        el.GetType().GetProperty(item.FirstOrDefault().Name).SetValue(el,
                            ((Oid) tuple.Item2).ToString(),
                            null);
                    }

                    ((BaseTable) el).Key = table.Key ?? string.Empty;
                }

                result.Add(el as BaseTable);
            }

            return result;
        }

        public bool? SetFileDownloaded(ISnmpClientConfiguration configuration, string key, int downloadedFlag = 255)
        {
            SetConfig(configuration);
            CreateRequest();
            CreatePdu(PduType.Set);
            // key is appended after the column OID as the instance suffix, so key 7 targets
            // 1.3.6.1.4.1.1206.4.2.9.7.11.1.7.7; the bool? from Set is returned unchanged.
            AddVariable($"1.3.6.1.4.1.1206.4.2.9.7.11.1.7.{key}", downloadedFlag);
            return Set();
        }

        /// <summary>
        ///     Метод, возвращающий тип исследования по номеру
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="studyNum">Номер исследования</param>
        /// <returns></returns>
        public int GetStudyType(ISnmpClientConfiguration configuration, int studyNum)
        {
            SetConfig(configuration);
            CreateRequest();
            CreatePdu(PduType.Get);
            AddVariable($"1.3.6.1.4.1.1206.4.2.9.5.5.1.2.{studyNum}");
            // The conversion to int is resolved at run time from the value's actual type, and a
            // RuntimeBinderException follows if that type has none. If Get returns null after its
            // retries, First throws ArgumentNullException.
            return (int) (dynamic) Get().First().Value;
        }


        /// <summary>
        ///     Метод, возвращающий кол-во строк в dcmFileDirStrucTable
        /// </summary>
        /// <param name="configuration"></param>
        /// <returns></returns>
        public int GetDcmFDSTCurNumRows(ISnmpClientConfiguration configuration)
        {
            SetConfig(configuration);
            CreateRequest();
            CreatePdu(PduType.Get);
            // The .0 suffix addresses the single instance of a scalar object. The run-time int
            // conversion and the null behaviour are the same as in GetStudyType, and
            // GetFilesToBeDownloaded uses the result as the highest row index.
            AddVariable("1.3.6.1.4.1.1206.4.2.9.7.10.0");
            return (int) (dynamic) Get().First().Value;
        }

        /// <summary>
        ///     Метод, возвращающий кол-во массивов в локальной файловой системе устройства
        /// </summary>
        /// <param name="configuration"></param>
        /// <returns></returns>
        public int GetNumArrays(ISnmpClientConfiguration configuration)
        {
            string[] propertiesToGet = {nameof(DcmLogicalIOArrayMapTable.dcmIOAMArrNum)};
            // Reads up to 1000 rows of the one column and returns the largest value, so rows
            // holding 1, 4 and 2 give 4; an empty table makes Max throw InvalidOperationException.
            return GetTable(configuration, typeof(DcmLogicalIOArrayMapTable), 1000,
                propertiesToGet).Select(x => ((DcmLogicalIOArrayMapTable) x).dcmIOAMArrNum).Max();
        }

        /// <summary>
        ///     Метод, возвращающий список путей файлов, их начальную дату создания, которые будут перенесены в облако
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="fromFirst">Флаг, указывающий на то, что данные требуется </param>
        /// <returns></returns>
        public List<BasicFileInfo> GetFilesToBeDownloaded(ISnmpClientConfiguration configuration, bool fromFirst = true)
        {
            string[] propertiesToGet =
            {
                nameof(DcmFileDirStrucTable.dcmFDSFileName), nameof(DcmFileDirStrucTable.dcmFDSStartTime),
                nameof(DcmFileDirStrucTable.dcmFDSDownloadFlag)
            };
            // The readers called below apply the configuration and create their own request again.
            SetConfig(configuration);
            CreateRequest();
            List<BaseTable> result = null;
            if (fromFirst)
            {
                // From the start of the table, up to five rows are read through GetNext cursors.
                result = GetTable(configuration, typeof(DcmFileDirStrucTable), 5, propertiesToGet);
            }
            else
            {
                // Otherwise the current row count is treated as the highest row index, and the
                // five rows ending there are read in descending order; with 12 rows this reads
                // rows 12 down to 8.
                var numRows = GetDcmFDSTCurNumRows(configuration);
                result = GetTableFromIndexBack(configuration, typeof(DcmFileDirStrucTable), 5, numRows,
                    propertiesToGet);
            }
            
            // Rows whose download flag is 1, or 255 as SetFileDownloaded writes by default, are
            // dropped. Index keeps the row key, which SetFileDownloaded can use.
            return result.Where(t => (t as DcmFileDirStrucTable).dcmFDSDownloadFlag != 1 && (t as DcmFileDirStrucTable).dcmFDSDownloadFlag != 255).Select(t => new BasicFileInfo
            {
                FilePath = (t as DcmFileDirStrucTable).dcmFDSFileName,
                UnixTimeStamp = (t as DcmFileDirStrucTable).dcmFDSStartTime,
                Index = t.Key
            }).ToList();
        }

        public IEnumerable<DcmBinnedFilterDefTable> GetBinnedFilterConfiguration(ISnmpClientConfiguration configuration)
        {
            string[] propertiesToGet = {nameof(DcmBinnedFilterDefTable.dcmBFDBinnedFilterNum), nameof(DcmBinnedFilterDefTable.dcmBinHeading)};
            SetConfig(configuration);
            CreateRequest();
            // The rows are fetched before this returns, at most 100 of them; Cast is applied
            // lazily as the caller enumerates.
            return GetTable(configuration,typeof(DcmBinnedFilterDefTable), 100, propertiesToGet).Cast<DcmBinnedFilterDefTable>();
        }
    }
}
