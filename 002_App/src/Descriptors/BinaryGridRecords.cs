/*
 * Serializes a grid of named, typed columns and nullable cell values to a binary stream, and reads
 * such a stream back lazily as string records. WriteGridData lays out a leading integer, a
 * time-index block, the column definitions, a record count and then each cell behind a presence
 * flag. The constructor uses readHeader to read only the column definitions and time index, and
 * keeps the stream factory. Each enumeration opens a fresh stream, re-reads the header to skip
 * past it and yields records one at a time. Export wraps those records so that values can be
 * looked up by export column name and parsed into native types.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

using GalteZa;
using GalteZa.Extensions;
using ComponentExtensions;

namespace Descriptors
{
    /// <summary>
    /// Store a copy of the Grid Structure.  This object doesn't reference anything except the function that creates the binary stream that contains the model data
    /// </summary>
    class BinaryGridRecords : IGridDataRecords
    {
        /// <summary>
        /// Column definitions cached from the header at construction, so Columns never reopens the
        /// stream.
        /// </summary>
        readonly GridDataColumnInfo[] _columns;
        /// <summary>
        /// Called once by the constructor and once per enumeration, so it must return a new
        /// readable stream positioned at the start each time.
        /// </summary>
        readonly Func<Stream> _createGridStreamFunc;
        /// <summary>
        /// Stays null when the stream's leading integer is below 2, because readHeader then reads
        /// no time-index block.
        /// </summary>
        public readonly TimeIndexedGridDataInfo timeIndex;

        public IEnumerable<GridDataColumnInfo> Columns { get { return _columns; } }

        public static int WriteGridData(IGridDataRecords records, Stream stream, TimeIndexedGridDataInfo timeIndexedGridDataInfo)
        {
            // Counted while writing, so the return value matches the records actually emitted.
            int num_records = 0;
            // The writer is disposed at the end, which closes the caller's stream as well.
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                // Write a magic number at the top of the stream
                writer.Write(2);

                // Write information about the header

                if (timeIndexedGridDataInfo == null)
                    timeIndexedGridDataInfo = new TimeIndexedGridDataInfo(false, DateTime.MinValue, 1, TimeUnit.Hours);
                // These four fields are read back in the same order and with the same widths
                // (bool, Int64, Int32, Int32) by readHeader.
                writer.Write(timeIndexedGridDataInfo.IsTimeIndexed);
                writer.Write(timeIndexedGridDataInfo.StartingTime.ToBinary());
                writer.Write(timeIndexedGridDataInfo.IntervalSize);
                writer.Write((int)timeIndexedGridDataInfo.IntervalUnits);

                // The Columns sequence is enumerated again below, so it must yield the same
                // columns in the same order both times.
                int num_columns = records.Columns.Count();

                // Write # of columns
                writer.Write(num_columns);

                // Write the columns
                foreach (GridDataColumnInfo column in records.Columns)
                {
                    writer.Write(column.Name);

                    // Primitive types and string are stored as their TypeCode number; any other
                    // type is stored as -1 followed by its type name.
                    TypeCode code = Type.GetTypeCode(column.Type);
                    if (code == TypeCode.Empty || code == TypeCode.Object)
                    {
                        writer.Write(-1);
                        writer.Write(column.Type.ToString());
                    }
                    else
                        writer.Write((int)code);
                }

                // Write the number of records
                writer.Write(records.Count());

                // records.Count() above has already enumerated the sequence once, so this is a
                // second pass over the same records.
                foreach (IGridDataRecord record in records)
                {
                    for (int i = 0; i < num_columns; ++i)
                    {
                        // A false flag alone marks a null cell, and no value follows it; the
                        // reader relies on this flag to know whether a string comes next.
                        if (record[i] == null)
                            writer.Write(false);
                        else
                        {
                            writer.Write(true);
                            writer.Write(record[i]);
                        }
                    }

                    num_records++;
                }
            }

            return num_records;
        }

        /// <summary>
        /// Reads the header eagerly, so a malformed or unreadable stream fails here rather than on
        /// first enumeration.
        /// </summary>
        public BinaryGridRecords(Func<Stream> createGridStreamFunc)
        {
            _createGridStreamFunc = createGridStreamFunc;

            // Read the header
            using (Stream stream = _createGridStreamFunc())
            using (BinaryReader reader = new BinaryReader(stream))
            {
                int num_columns;
                TimeIndexedGridDataInfo info;

                // The returned column count is discarded; _columns.Length carries the same number.
                _columns = readHeader(reader, out num_columns, out info);

                timeIndex = info;
            }
        }

        /// <summary>
        /// Leaves the reader positioned just after the column definitions, where the record count
        /// begins.
        /// </summary>
        static GridDataColumnInfo[] readHeader(BinaryReader reader, out int num_columns, out TimeIndexedGridDataInfo info)
        {
            info = null;
            // Read the magic number
            if (reader.ReadInt32() >= 2)
            {
                // For example, a header written with a null time index reads back as not
                // time-indexed, DateTime.MinValue, an interval of 1 and hours.
                bool isTimeIndexed = (bool)reader.ReadBoolean();
                DateTime startingTime = DateTime.FromBinary(reader.ReadInt64());
                int intervalSize = reader.ReadInt32();
                TimeUnit units = (TimeUnit)reader.ReadInt32();
                info = new TimeIndexedGridDataInfo(isTimeIndexed, startingTime, intervalSize, units);
            }

            List<GridDataColumnInfo> columns = new List<GridDataColumnInfo>();

            // Read the number of columns
            num_columns = reader.ReadInt32();

            // build the headers
            for (int i = 0; i < num_columns; ++i)
            {
                GridDataColumnInfo column = new GridDataColumnInfo();
                column.Name = reader.ReadString();

                int type = reader.ReadInt32();

                // The -1 marker means a type name string follows; Type.GetType returns null if
                // that name cannot be resolved.
                if (type == -1)
                {
                    string type_name = reader.ReadString();
                    column.Type = Type.GetType(type_name);
                }
                else
                    column.Type = typeCodeToType((TypeCode)type);

                columns.Add(column);
            }

            return columns.ToArray();
        }

        /// <summary>
        /// Reverses the (int)TypeCode cast used by the writer; Empty, Object and any other unlisted
        /// code throw ArgumentException.
        /// </summary>
        static Type typeCodeToType(TypeCode code)
        {
            switch(code)
            {
                case TypeCode.Boolean:		return typeof(bool);
                case TypeCode.Byte:		return typeof(Byte);
                case TypeCode.Char:		return typeof(Char);
                case TypeCode.DateTime:	return typeof(DateTime);
                case TypeCode.DBNull:		return typeof(DBNull);
                case TypeCode.Decimal:		return typeof(Decimal);
                case TypeCode.Double:		return typeof(Double);
                case TypeCode.Int16:		return typeof(Int16);
                case TypeCode.Int32:		return typeof(Int32);
                case TypeCode.Int64:		return typeof(Int64);
                case TypeCode.SByte:		return typeof(SByte);
                case TypeCode.Single:		return typeof(Single);
                case TypeCode.String:		return typeof(String);
                case TypeCode.UInt16:		return typeof(UInt16);
                case TypeCode.UInt32:		return typeof(UInt32);
                case TypeCode.UInt64:		return typeof(UInt64);
                default				: throw new ArgumentException("Invalid typecode");
            }
        }

        /// <summary>
        /// Each call opens its own stream, so separate enumerations do not share a read position,
        /// and the stream is closed when enumeration ends or is abandoned.
        /// </summary>
        public IEnumerator<IGridDataRecord> GetEnumerator()
        {
            using (Stream stream = _createGridStreamFunc())
            using (BinaryReader reader = new BinaryReader(stream))
            {
                int num_columns;
                int num_records;

                TimeIndexedGridDataInfo info;
	            // The header must be consumed again on this new stream so that the reader reaches
	            // the record count.
	            _ = readHeader(reader, out num_columns, out info);

                num_records = reader.ReadInt32();

                for (int i = 0; i < num_records; ++i)
                {
                    // A new array for each record, because every yielded record keeps a reference
                    // to its own array.
                    string[] strings = new string[num_columns];

                    for (int j = 0; j < num_columns; ++j)
                    {
                        // Cells whose flag is false stay null in the array.
                        bool readColumn = reader.ReadBoolean();

                        if (readColumn)
                            strings[j] = reader.ReadString();
                    }

                    // Create a GridDataRecord object
                    StringGridRecord record = new StringGridRecord(strings);

                    yield return record;
                }
            }
        }

        /// <summary>
        /// Implement IEnumerable
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Nothing to release, because streams are opened and closed inside the constructor and
        /// each enumeration.
        /// </summary>
        public void Dispose()
        {
        }

        class StringGridRecord : IGridDataRecord
        {
            readonly string[] _values;
            public StringGridRecord(string[] values)
            {
                _values = values;
            }

            public string this[int columnIndex] 
            { 
                get { return _values[columnIndex]; }
            }

            /// <summary>
            /// Exposes the underlying array without copying, for use by Export.
            /// </summary>
            internal string[] GetValues()
            {
                return _values;
            }
        }

        /// <summary>
        /// Allow returning values more "discretely"
        /// </summary>
        class ExportGridRecord : IGridDataExportRecord
        {
            readonly string[] _values;
            readonly GridDataColumnInfo[] _columns;
            readonly IGridDataExportColumnInfo[] _exportColumns;
            /// <summary>
            /// Maps each export column position to the index of the stored column with the same
            /// name, compared without case; a negative entry means there is no match and
            /// DefaultString is used.
            /// </summary>
            readonly int[] _exportColumnsToBinaryColumns;

            public ExportGridRecord(string[] values, GridDataColumnInfo[] columns, IGridDataExportColumnInfo[] exportColumns)
            {
                _values = values;
                _columns = columns;
                _exportColumns = exportColumns;
                // Rebuilt for every record, because Export creates a new ExportGridRecord per
                // record.
                _exportColumnsToBinaryColumns = _exportColumns.Select((c, i) => CollectionHelper.FindIndex(_columns, bc => String.Compare(bc.Name, c.Name, true) == 0)).ToArray();
            }

            public string GetString(int columnIndex)
            {
                // Date columns are re-rendered from the parsed DateTime; if parsing fails they
                // fall through to the raw stored string.
                if( _exportColumns[columnIndex].Type == typeof(System.DateTime) || _exportColumns[columnIndex].Type == typeof(System.DateTime?) )
                {
                    // Return custom format
                    object nativeDate = GetNativeObject(columnIndex);
                    if( nativeDate != null )
                        return nativeDate.ToString();
                }
                if( _exportColumnsToBinaryColumns[columnIndex] >= 0 )
                    return _values[_exportColumnsToBinaryColumns[columnIndex]];
                else
                    return _exportColumns[columnIndex].DefaultString;
            }
            /// <summary>
            /// Takes the stored string, or DefaultString when the column is unmatched, and parses
            /// it according to the export column's Type; a failed parse or an unhandled type gives
            /// null.
            /// </summary>
            public object GetNativeObject(int columnIndex)
            {
                Type type = _exportColumns[columnIndex].Type;
                string value = _exportColumns[columnIndex].DefaultString;
                int binaryColumnIndex = _exportColumnsToBinaryColumns[columnIndex];
                if( binaryColumnIndex >= 0 )
                    value = _values[binaryColumnIndex];

                if( type == typeof(string) )
                    return value;
                else if( type == typeof(double) )
                {
                    // With NumberStyles.Any and the invariant culture, "1,234.5" parses as 1234.5.
                    if( Double.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out double number) )
                        return number;
                }
                else if( type == typeof(int) )
                {
                    if( Int32.TryParse(value, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out int number) )
                        return number;
                }
                else if( type == typeof(bool) )
                {
                    // Accepts "True" or "false" in any letter case; other text gives null.
                    if( Boolean.TryParse(value, out bool boolean) )
                        return boolean;
                }
                else if( type == typeof(DateTime) || type == typeof(DateTime?) )
                {
                    // The round-trip "O" format is tried first and keeps the stored kind; other
                    // text falls back to a parse using the current culture.
                    if( DateTime.TryParseExact(value, "O", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind, out DateTime dateTimeExact) )
                        return dateTimeExact;

                    if( DateTime.TryParse(value, out DateTime dateTime) )
                        return dateTime;
                }

                return null;
            }
        }

        internal IEnumerable<IGridDataExportRecord> Export(IEnumerable<IGridDataExportColumnInfo> exportColumns)
        {
            // Copied to an array once, so every record shares one set of export columns and the
            // input sequence is enumerated only once.
            IGridDataExportColumnInfo[] exportColumnsAsArray = exportColumns.ToArray();

            // Each iteration reopens the stream through GetEnumerator, and records are produced
            // lazily as the caller consumes them.
            foreach( StringGridRecord record in this )
            {
                yield return new ExportGridRecord(record.GetValues(), _columns, exportColumnsAsArray );
            }
        }
    }
}
