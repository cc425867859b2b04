/*
 * Holds named tables in memory: each table name can have a column schema of name and type pairs, a
 * list of rows of boxed values, and a list of integer and string pairs kept under Indexes. Write
 * serializes the schemas, then the rows, then the index lists, each as a count-prefixed section,
 * tagging every value with a one-byte kind chosen from its column's declared type. Read clears all
 * three maps and restores them in the same order, decoding values from their own tags without
 * consulting the schema.
 */
using System;
using System.Collections.Generic;
using System.IO;
using App.Collections;

namespace ReplicationRunner
{
    internal class TableStore
    {
        // Storage for table data - each table can have multiple rows
        private readonly Dictionary<string, List<List<object>>> rows = new Dictionary<string, List<List<object>>>();
        /// <summary>
        /// Write picks each value's encoding from the column at the same position in this array, so
        /// a table's rows depend on its schema being set.
        /// </summary>
        private readonly Dictionary<string, Tuple<string, Type>[]> columns = new Dictionary<string, Tuple<string, Type>[]>();
        /// <summary>
        /// Holds per-table lists of integer and string pairs that are written and read back
        /// unchanged.
        /// </summary>
        private readonly Dictionary<string, List<Tuple<int, string>>> indexes = new Dictionary<string, List<Tuple<int, string>>>();

        /// <summary>
        /// These expose the live dictionaries, so callers can change the stored tables directly.
        /// </summary>
        public Dictionary<string, List<List<object>>> Rows => this.rows;

        public Dictionary<string, Tuple<string, Type>[]> Columns => this.columns;

        public Dictionary<string, List<Tuple<int, string>>> Indexes => this.indexes;

        /// <summary>
        /// The row list is stored by reference, not copied, so later edits to it by the caller
        /// appear in what Write produces.
        /// </summary>
        public void AddRow(string tableName, List<object> row)
        {
            ComponentExtensions.CollectionHelper.GetOrAdd<string, List<List<object>>>(this.rows, tableName).Add(row);
        }

        /// <summary>
        /// Replaces any earlier schema for the table; the array itself is kept, not copied.
        /// </summary>
        public void SetColumns(string tableName, Tuple<string, Type>[] tableColumns)
        {
            this.columns[tableName] = tableColumns;
        }

        /// <summary>
        /// Despite the shared method name, this overload sets the table's index list, replacing any
        /// earlier one, rather than appending a row.
        /// </summary>
        public void AddRow(string tableName, List<Tuple<int, string>> tableIndex)
        {
            this.indexes[tableName] = tableIndex;
        }

        /// <summary>
        /// Returns the live row list, or null for a table that never received a row.
        /// </summary>
        public List<List<object>> GetRows(string tableName)
        {
            List<List<object>> lists = (List<List<object>>)null;
            if (this.rows.TryGetValue(tableName, out lists))
                return lists;
            else
            {
                return null;
            }
        }

        /// <summary>
        /// The tag comes from the declared column type, not the value's runtime type, so a double
        /// column needs boxed doubles: unboxing an int or a null there throws. Example: a double
        /// column holding 2.5 writes byte 0, then eight bytes for 2.5.
        /// </summary>
        private void WriteValue(object value, Type type, BinaryWriter writer)
        {
            if (type == typeof(double))
            {
                writer.Write((byte)0);
                writer.Write((double)value);
            }
            else if (type == typeof(int))
            {
                writer.Write((byte)1);
                writer.Write((int)value);
            }
            else if (type == typeof(bool))
            {
                writer.Write((byte)2);
                writer.Write((bool)value);
            }
            else if (type == typeof(DateTime))
            {
                writer.Write((byte)3);
                // Nulls are written as ticks -1; real DateTime ticks are never negative, so
                // ReadValue can tell them apart, and DateTime.MinValue writes 0.
                long num = -1;
                DateTime? nullable = (DateTime?)value;
                if (nullable.HasValue)
                    num = nullable.Value.Ticks;
                writer.Write(num);
            }
            else if (type == typeof(string))
            {
                writer.Write((byte)4);
                // A presence byte precedes the text: 1 then the string for a value, a lone 0 for
                // null.
                if (value != null)
                {
                    writer.Write((byte)1);
                    writer.Write((string)value);
                }
                else
                    writer.Write((byte)0);
            }
            else if (type == typeof(TableRowKey))
            {
                writer.Write((byte)5);
                TableRowKey rowKey = (TableRowKey)value;
                // The key is stored as its index and label; BinaryWriter rejects a null label with
                // an exception.
                writer.Write(rowKey.GetIndex());
                writer.Write(rowKey.GetLabel());
            }
            else
            {
                // Any other declared type is tagged as text and written through ToString, so it
                // comes back from Read as a string rather than its original type.
                writer.Write((byte)4);
                if (value != null)
                {
                    writer.Write((byte)1);
                    writer.Write(value.ToString());
                }
                else
                    writer.Write((byte)0);
            }
        }

        /// <summary>
        /// Decoding depends only on the tag byte in the stream; a tag outside the known kinds
        /// returns null and reads no payload.
        /// </summary>
        private object ReadValue(BinaryReader reader)
        {
            switch ((TableStore.ValueKind)reader.ReadByte())
            {
                case TableStore.ValueKind.Double:
                    return (object)reader.ReadDouble();
                case TableStore.ValueKind.Integer:
                    return (object)reader.ReadInt32();
                case TableStore.ValueKind.Boolean:
                    return (object)reader.ReadBoolean();
                case TableStore.ValueKind.DateTime:
                    long num = reader.ReadInt64();
                    DateTime? nullable;
                    // A negative tick count restores a null; boxing an empty DateTime? yields a
                    // null object, while a present one boxes as a plain DateTime.
                    if (num >= 0L)
                        nullable = new DateTime?(new DateTime(num));
                    else
                        nullable = new DateTime?();
                    return (object)nullable;
                case TableStore.ValueKind.Record:
                    int index = reader.ReadInt32();
                    string label = reader.ReadString();
                    return (object)new TableRowKey(index, label);
                case TableStore.ValueKind.Text:
                    return reader.ReadByte() == (byte)1 ? (object)reader.ReadString() : (object)null;
                default:
                    return (object)null;
            }
        }

        public void Write(BinaryWriter y)
        {
            // Write schema count
            y.Write(this.columns.Count);

            // Write each schema
            foreach (KeyValuePair<string, Tuple<string, Type>[]> schema in this.columns)
            {
                // Write table name
                y.Write(schema.Key);

                // Write column count
                y.Write(schema.Value.Length);

                // Write each column definition
                foreach (Tuple<string, Type> column in schema.Value)
                {
                    // Write column name
                    y.Write(column.Item1);

                    // Write column type as an enum
                    if (column.Item2 == typeof(double))
                        y.Write((byte)ValueKind.Double);
                    else if (column.Item2 == typeof(int))
                        y.Write((byte)ValueKind.Integer);
                    else if (column.Item2 == typeof(bool))
                        y.Write((byte)ValueKind.Boolean);
                    else if (column.Item2 == typeof(DateTime))
                        y.Write((byte)ValueKind.DateTime);
                    else if (column.Item2 == typeof(TableRowKey))
                        y.Write((byte)ValueKind.Record);
                    else
                        y.Write((byte)ValueKind.Text); // Default to string
                }
            }

            // Write data count
            y.Write(this.rows.Count);

            // Write each table's data
            foreach (KeyValuePair<string, List<List<object>>> table in this.rows)
            {
                // Each table's rows are encoded through the schema stored under the same name, so
                // a table with rows but no SetColumns call, or a row with more values than
                // columns, throws here partway through the output.
                y.Write(table.Key);
                Tuple<string, Type>[] tableColumns = (Tuple<string, Type>[])null;
                this.columns.TryGetValue(table.Key, out tableColumns);
                List<List<object>> lists = table.Value;
                y.Write(lists.Count);
                foreach (List<object> row in lists)
                {
                    // Each row carries its own length, so rows of one table may differ in count as
                    // long as none exceeds the schema.
                    y.Write(row.Count);
                    int num = 0;
                    foreach (object value in row)
                    {
                        this.WriteValue(value, tableColumns[num].Item2, y);
                        ++num;
                    }
                }
            }

            // Write index count
            y.Write(this.indexes.Count);

            // Write each index (table name, count, and tuple data)
            foreach (KeyValuePair<string, List<Tuple<int, string>>> index in this.indexes)
            {
                // Write table name
                y.Write(index.Key);

                // Write tuple count
                y.Write(index.Value.Count);

                // Write each tuple as (int, string)
                foreach (Tuple<int, string> tuple in index.Value)
                {
                    y.Write(tuple.Item1);
                    // The string half of each pair must be non-null, since BinaryWriter refuses a
                    // null string.
                    y.Write(tuple.Item2);
                }
            }
        }

        public void Read(BinaryReader y)
        {
            // All three maps are cleared before reading, so loaded data replaces existing tables;
            // a failed read leaves only the tables rebuilt so far.
            this.columns.Clear();
            this.rows.Clear();
            this.indexes.Clear();
            int num1 = y.ReadInt32();
            for (int index = 0; index < num1; ++index)
            {
                string key = y.ReadString();
                int num2 = y.ReadInt32();
                Tuple<string, Type>[] tupleArray = new Tuple<string, Type>[num2];
                // The array is registered before its columns are read, so it holds null entries if
                // reading stops early.
                this.columns[key] = tupleArray;
                for (int item1 = 0; item1 < num2; ++item1)
                {
                    string columnName = y.ReadString();
                    Type columnType = typeof(string);
                    // Record columns come back typed as TableRowKey, matching their decoded values.
                    // Unknown bytes default to string.
                    switch ((TableStore.ValueKind)y.ReadByte())
                    {
                        case TableStore.ValueKind.Double:
                            columnType = typeof(double);
                            break;
                        case TableStore.ValueKind.Integer:
                            columnType = typeof(int);
                            break;
                        case TableStore.ValueKind.Boolean:
                            columnType = typeof(bool);
                            break;
                        case TableStore.ValueKind.DateTime:
                            columnType = typeof(DateTime);
                            break;
                        case TableStore.ValueKind.Record:
                            columnType = typeof(TableRowKey);
                            break;
                        case TableStore.ValueKind.Text:
                            columnType = typeof(string);
                            break;
                    }
                    tupleArray[item1] = Tuple.Create<string, Type>(columnName, columnType);
                }
            }
            // Row values are decoded by their own tags, so a DateTime column yields boxed DateTime
            // or null values, and a column declared as another type but written as text yields
            // strings.
            int num3 = y.ReadInt32();
            for (int index1 = 0; index1 < num3; ++index1)
            {
                string key = y.ReadString();
                List<List<object>> lists1 = new List<List<object>>();
                this.rows[key] = lists1;
                int num4 = y.ReadInt32();
                for (int index2 = 0; index2 < num4; ++index2)
                {
                    List<object> lists2 = new List<object>();
                    lists1.Add(lists2);
                    int num5 = y.ReadInt32();
                    for (int index3 = 0; index3 < num5; ++index3)
                    {
                        object obj = this.ReadValue(y);
                        lists2.Add(obj);
                    }
                }
            }

            // Read index count
            int num6 = y.ReadInt32();
            for (int index1 = 0; index1 < num6; ++index1)
            {
                // Read table name
                string key = y.ReadString();
                List<Tuple<int, string>> tupleList1 = new List<Tuple<int, string>>();
                // Index lists are rebuilt as new tuples in stream order.
                this.indexes[key] = tupleList1;

                // Read tuple count
                int num2 = y.ReadInt32();
                for (int index2 = 0; index2 < num2; ++index2)
                {
                    int num7 = y.ReadInt32();
                    string str = y.ReadString();
                    tupleList1.Add(Tuple.Create<int, string>(num7, str));
                }
            }
        }

        /// <summary>
        /// WriteValue writes these kinds as literal bytes 0 to 5 while the schema section casts the
        /// enum, so both must keep the same numbers; renumbering a member alone would make
        /// previously written data decode with the wrong kinds.
        /// </summary>
        private enum ValueKind : byte
        {
            Double = 0,
            Integer = 1,
            Boolean = 2,
            DateTime = 3,
            Text = 4,
            Record = 5
        }
    }
}
