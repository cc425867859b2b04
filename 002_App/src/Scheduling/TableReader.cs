/*
 * Reads sections of versioned binary records. A section starts with a header: an Int32 version,
 * usually a DateTime stored in binary form, a table of expression names, and an Int32 record
 * count. Each record's own version then decides which fields are present and which get default
 * values. Each Read...Records method is a lazy iterator: it builds records through a
 * caller-supplied factory, passes nested items, rows and children to optional callbacks, decodes
 * typed expression values through ReadExpressionValues, and yields only the records the optional
 * filter keeps. When a BinaryWriter is passed, every value read is written back in the same
 * encoding, so enumeration produces a filtered copy whose record count is patched at the end. The
 * ReadHeader... methods consume only a header and return its record count.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using GalteZa;
using Support;
using UnitType = Dorvetec.DorvetecEnums.UnitType;
using ConstraintType = Dorvetec.DorvetecEnums.ConstraintType;

namespace Scheduling
{
    /// <summary>
    /// Holds only static BinaryReader extension methods and the delegate types they accept. Nothing
    /// is stored between calls, so each call works only on the reader and the optional writer it is
    /// given.
    /// </summary>
    internal static class TableReader
    {
		/// <summary>
		/// Reads the richest layout. Each record has version-gated scalar fields, then a list of
		/// items passed to itemAddedHandler, then name/value rows routed through converter,
		/// addTableRecordFunc and afterAddTableRecordsFunc, then expression values. Because this is
		/// an iterator, nothing is read, not even the version, until enumeration starts. The
		/// writer's count is rewritten only if enumeration runs to the end.
		/// </summary>
		public static IEnumerable<T> ReadSectionRecords<T, TList>(this BinaryReader reader, TimestampHandler<T> timestampHandler, ActivityRecordFactory<T> factory, ItemAddedHandler<T> itemAddedHandler, RecordConverter<T, TList> converter, RecordChildHandler<T, TList> addTableRecordFunc, RecordsAddedHandler<T, TList> afterAddTableRecordsFunc, ExpressionValueHandler<T> expressionHandler, RecordFilter<T> filterRecordFunc = null, BinaryWriter writer = null)
		{
			// The section version decides which header parts exist: the timestamp from version 91
			// and the name table from version 92.
			int version = reader.ReadInt32();
			writer?.Write(version);
			// Sections older than 91 carry no timestamp, so timestampHandler receives
			// DateTime.MinValue for them.
			DateTime timestamp = DateTime.MinValue;
			if (version >= 91)
			{
				// The raw long is copied rather than re-encoding the DateTime, so the copy keeps
				// exactly the bits that FromBinary decoded, including the Kind information.
				long ticks = reader.ReadInt64();
				timestamp = DateTime.FromBinary(ticks);
				writer?.Write(ticks);
			}
			timestampHandler?.Invoke(timestamp);
			// Expression names are stored once per section. Each expression value in a record
			// refers to one of them by its Int16 position in this list.
			List<string> names = new List<string>();
			if (version >= 92)
			{
				// The Int16 count is followed by that many strings in the length-prefixed form
				// that BinaryReader.ReadString expects.
				short nameCount = reader.ReadInt16();
				writer?.Write(nameCount);
				for (short index = 0; index < nameCount; index++)
				{
					string name = reader.ReadString();
					names.Add(name);
					writer?.Write(name);
				}
			}
			// The original count is written to the copy first, as a four-byte placeholder.
			// countPosition remembers where it sits so it can be overwritten with the number of
			// kept records once all records have been processed.
			int count = reader.ReadInt32();
			long countPosition = writer?.BaseStream.Position ?? 0L;
			writer?.Write(count);
			// This counter is written over the placeholder at the end. When there is no writer, it
			// also counts dropped records, but it is never used in that case.
			int kept = 0;
			for (int i = 0; i < count; i++)
			{
				// This is where the record starts in the copy. If the filter drops the record, the
				// writer returns here and the next record is written over it. Example: with three
				// records where the filter drops the second, the third is copied starting where
				// the second began, and the count is patched to 2.
				long recordPosition = writer?.BaseStream.Position ?? 0L;
				// The record version gates the optional fields below, independently of the section
				// version. A field introduced at version N is read only when recordVersion is at
				// least N; otherwise the default assigned just before the check is used.
				int recordVersion = reader.ReadInt32();
				writer?.Write(recordVersion);
				long ticks = reader.ReadInt64();
				writer?.Write(ticks);
				// Three timestamps are stored in order: start, end, then a third time passed to
				// the factory as recordTime.
				DateTime start = DateTime.FromBinary(ticks);
				ticks = reader.ReadInt64();
				writer?.Write(ticks);
				DateTime end = DateTime.FromBinary(ticks);
				ticks = reader.ReadInt64();
				writer?.Write(ticks);
				DateTime recordTime = DateTime.FromBinary(ticks);
				string name = reader.ReadString();
				writer?.Write(name);
				// Records before version 132 have no separate display name, so the plain name is
				// reused. The same rule gives ownerDisplayName its value from owner.
				string displayName = name;
				if (recordVersion >= 132)
				{
					displayName = reader.ReadString();
					writer?.Write(displayName);
				}
				// Category exists only from record version 185. Older records get an empty string
				// rather than null.
				string category = string.Empty;
				if (recordVersion >= 185)
				{
					category = reader.ReadString();
					writer?.Write(category);
				}
				// Colours are stored as 32-bit ARGB integers. Color.FromArgb(int) splits such an
				// integer into its alpha, red, green and blue bytes.
				int argb = reader.ReadInt32();
				writer?.Write(argb);
				Color color = Color.FromArgb(argb);
				// Index exists from record version 157. Older records get 0.
				int index = 0;
				if (recordVersion >= 157)
				{
					index = reader.ReadInt32();
					writer?.Write(index);
				}
				string owner = reader.ReadString();
				writer?.Write(owner);
				string ownerDisplayName = owner;
				if (recordVersion >= 132)
				{
					ownerDisplayName = reader.ReadString();
					writer?.Write(ownerDisplayName);
				}
				argb = reader.ReadInt32();
				writer?.Write(argb);
				Color fillColor = Color.FromArgb(argb);
				// Before record version 122 only one colour is stored after the owner, so the
				// outline takes the fill colour.
				Color outlineColor = fillColor;
				if (recordVersion >= 122)
				{
					argb = reader.ReadInt32();
					writer?.Write(argb);
					outlineColor = Color.FromArgb(argb);
				}
				// The style integer and the four doubles that follow are present in every record
				// version.
				int style = reader.ReadInt32();
				writer?.Write(style);
				double firstValue = reader.ReadDouble();
				writer?.Write(firstValue);
				double secondValue = reader.ReadDouble();
				writer?.Write(secondValue);
				double thirdValue = reader.ReadDouble();
				writer?.Write(thirdValue);
				double fourthValue = reader.ReadDouble();
				writer?.Write(fourthValue);
				// Hidden defaults to false and visible defaults to true when the record is too old
				// to store them.
				bool hidden = false;
				if (recordVersion >= 91)
				{
					hidden = reader.ReadBoolean();
					writer?.Write(hidden);
				}
				bool visible = true;
				if (recordVersion >= 92)
				{
					visible = reader.ReadBoolean();
					writer?.Write(visible);
				}
				bool active = true;
				if (version >= 103)
				{
					active = reader.ReadBoolean();
					writer?.Write(active);
				}
				// Optional strings are stored as a bool presence flag followed by the string only
				// when the flag is true. A false flag leaves the value null. The flag itself is
				// copied, so the copy keeps the same layout.
				string fromResourceList = null;
				if (recordVersion >= 99)
				{
					bool hasValue = reader.ReadBoolean();
					writer?.Write(hasValue);
					if (hasValue)
					{
						fromResourceList = reader.ReadString();
						writer?.Write(fromResourceList);
					}
				}
				string recentNodeList = null;
				if (recordVersion >= 124)
				{
					bool hasValue = reader.ReadBoolean();
					writer?.Write(hasValue);
					if (hasValue)
					{
						recentNodeList = reader.ReadString();
						writer?.Write(recentNodeList);
					}
				}
				string routingGroup = null;
				string seizeLocation = null;
				// Both strings share the version 199 gate, but each has its own presence flag. A
				// record can therefore carry either one, both or neither.
				if (recordVersion >= 199)
				{
					bool hasValue = reader.ReadBoolean();
					writer?.Write(hasValue);
					if (hasValue)
					{
						routingGroup = reader.ReadString();
						writer?.Write(routingGroup);
					}
					hasValue = reader.ReadBoolean();
					writer?.Write(hasValue);
					if (hasValue)
					{
						seizeLocation = reader.ReadString();
						writer?.Write(seizeLocation);
					}
				}
				// The owner item text exists from record version 211 and uses the same
				// presence-flag encoding as the strings above.
				string ownerItemText = null;
				if (recordVersion >= 211)
				{
					bool hasValue = reader.ReadBoolean();
					writer?.Write(hasValue);
					if (hasValue)
					{
						ownerItemText = reader.ReadString();
						writer?.Write(ownerItemText);
					}
				}
				// The record is built before its items, rows and expression values are read,
				// because every later callback receives it as an argument.
				T record = factory(name, displayName, category, owner, ownerDisplayName, index, hidden, visible, start, end, fillColor, outlineColor, ownerItemText, firstValue, thirdValue, secondValue, color, style, fourthValue, recordTime, fromResourceList, recentNodeList, routingGroup, seizeLocation, active);
				// The items version is copied but does not change how the items are read.
				int itemsVersion = reader.ReadInt32();
				writer?.Write(itemsVersion);
				int itemCount = reader.ReadInt32();
				writer?.Write(itemCount);
				// Each item is stored as id, start, end, name, value and index. The handler
				// receives everything but the id, which is only copied to the writer.
				for (int j = 0; j < itemCount; j++)
				{
					int itemId = reader.ReadInt32();
					writer?.Write(itemId);
					ticks = reader.ReadInt64();
					writer?.Write(ticks);
					DateTime itemStart = DateTime.FromBinary(ticks);
					ticks = reader.ReadInt64();
					writer?.Write(ticks);
					DateTime itemEnd = DateTime.FromBinary(ticks);
					string itemName = reader.ReadString();
					writer?.Write(itemName);
					string itemValue = reader.ReadString();
					writer?.Write(itemValue);
					int itemIndex = reader.ReadInt32();
					writer?.Write(itemIndex);
					itemAddedHandler?.Invoke(record, itemStart, itemEnd, itemName, itemValue, itemIndex);
				}
				int tableVersion = reader.ReadInt32();
				writer?.Write(tableVersion);
				// Row table: converter and afterAddTableRecordsFunc run only when rowCount is
				// positive. A record with zero rows therefore gets neither call.
				int rowCount = reader.ReadInt32();
				writer?.Write(rowCount);
				if (rowCount > 0)
				{
					// When converter is null, every row callback receives default(TList), which is
					// null when TList is a reference type.
					TList list = default(TList);
					if (converter != null)
					{
						list = converter(record);
					}
					for (int j = 0; j < rowCount; j++)
					{
						string rowName = reader.ReadString();
						writer?.Write(rowName);
						int rowValue = reader.ReadInt32();
						writer?.Write(rowValue);
						// Each row is a name string and an Int32 value, passed to
						// addTableRecordFunc together with the list the converter produced for
						// this record.
						addTableRecordFunc?.Invoke(record, list, rowName, rowValue);
					}
					afterAddTableRecordsFunc?.Invoke(record, list);
				}
				// Expression values come last in the record. Their name indexes refer to the
				// header table read above.
				ReadExpressionValues<T>(reader, expressionHandler, names, record, writer);
				// With no filter, every record is kept.
				bool keep = filterRecordFunc?.Invoke(record) ?? true;
				if (keep)
				{
					// The record is yielded before the bookkeeping below. That code runs only when
					// the caller asks for the next element, so stopping enumeration after a yield
					// leaves the copy's count holding the original value.
					yield return record;
				}
				if (!keep && writer != null)
				{
					// This rewinds the copy to the first byte of the dropped record, so the next
					// record is written over it.
					writer.Seek((int)recordPosition, SeekOrigin.Begin);
				}
				else
				{
					kept++;
				}
			}
			if (writer != null)
			{
				// After this patch the writer sits just past the count field, not at the end of
				// the copied data. A caller that writes more afterwards must reposition it.
				writer.Seek((int)countPosition, SeekOrigin.Begin);
				writer.Write(kept);
			}
		}

		/// <summary>
		/// Consumes a header in the ReadSectionRecords layout (timestamp from version 91, name
		/// table from version 92) and returns the record count that follows. The timestamp and
		/// names are read only to move the stream forward. Example: for version 90, only the
		/// version is read before the count.
		/// </summary>
		public static int ReadHeaderVersion(this BinaryReader reader)
		{
			int version = reader.ReadInt32();
			bool flag = version >= 91;
			if (flag)
			{
				reader.ReadInt64();
			}
			bool flag2 = version >= 92;
			if (flag2)
			{
				short nameCount = reader.ReadInt16();
				for (short index = 0; index < nameCount; index += 1)
				{
					reader.ReadString();
				}
			}
			// The Int32 after the header is the record count, the same value the records reader
			// loops over.
			return reader.ReadInt32();
		}

		/// <summary>
		/// Decodes one record's typed values. The layout is a version Int32 and an Int16 count,
		/// then for each value an Int16 index into names, a format byte, and a payload whose type
		/// depends on that byte. Each decoded value goes to handler with the format cast to
		/// ExpressionDataFormat. Only one of the double, long and string arguments carries the
		/// value; the others receive NaN, 0 or null.
		/// </summary>
		private static void ReadExpressionValues<T>(BinaryReader reader, ExpressionValueHandler<T> handler, List<string> names, T record, BinaryWriter writer)
		{
			// The values version is copied but has no effect on decoding.
			int valuesVersion = reader.ReadInt32();
			bool flag = writer != null;
			if (flag)
			{
				writer.Write(valuesVersion);
			}
			short valueCount = reader.ReadInt16();
			bool flag2 = writer != null;
			if (flag2)
			{
				writer.Write(valueCount);
			}
			for (short valueIndex = 0; valueIndex < valueCount; valueIndex += 1)
			{
				// Index and format byte are copied before the payload, so the copy keeps the same
				// field order.
				short nameIndex = reader.ReadInt16();
				bool flag3 = writer != null;
				if (flag3)
				{
					writer.Write(nameIndex);
				}
				// nameIndex must fall inside the header's name list; List indexing throws
				// ArgumentOutOfRangeException otherwise.
				string name = names[(int)nameIndex];
				byte formatCode = reader.ReadByte();
				bool flag4 = writer != null;
				if (flag4)
				{
					writer.Write(formatCode);
				}
				// Format byte 255 marks a value with no payload. Nothing more is read for it, and
				// the handler is not called.
				bool flag5 = formatCode != 255;
				if (flag5)
				{
					ExpressionDataFormat expressionDataFormat = (ExpressionDataFormat)formatCode;
					// Payload by code: 0 is a double, 1 and 6 are Int32, 2 is bool, 3 and 4 are
					// Int64, and 5 is a string. The switch tests the raw byte, while the handler
					// receives the enum cast made just above.
					switch (formatCode)
					{
					case 0:
					{
						double doubleValue = reader.ReadDouble();
						bool flag6 = writer != null;
						if (flag6)
						{
							writer.Write(doubleValue);
						}
						bool flag7 = handler != null;
						if (flag7)
						{
							// For a double payload, doubleValue carries the number, longValue is 0
							// and stringValue is null.
							handler(record, name, expressionDataFormat, doubleValue, 0L, null);
						}
						break;
					}
					case 1:
					{
						int intValue = reader.ReadInt32();
						bool flag8 = writer != null;
						if (flag8)
						{
							writer.Write(intValue);
						}
						bool flag9 = handler != null;
						if (flag9)
						{
							// An Int32 is widened to long and doubleValue is NaN. Example: a
							// stored -5 arrives as longValue -5 with doubleValue NaN and
							// stringValue null.
							handler(record, name, expressionDataFormat, double.NaN, Convert.ToInt64(intValue), null);
						}
						break;
					}
					case 2:
					{
						bool boolValue = reader.ReadBoolean();
						bool flag11 = writer != null;
						if (flag11)
						{
							writer.Write(boolValue);
						}
						bool flag12 = handler != null;
						if (flag12)
						{
							// Convert.ToInt64 maps true to 1 and false to 0, so booleans arrive as
							// longValue 1 or 0.
							handler(record, name, expressionDataFormat, double.NaN, Convert.ToInt64(boolValue), null);
						}
						break;
					}
					case 3:
					{
						// Codes 3 and 4 read the same Int64 payload and differ only in the format
						// passed to the handler.
						long longValue = reader.ReadInt64();
						bool flag13 = writer != null;
						if (flag13)
						{
							writer.Write(longValue);
						}
						bool flag14 = handler != null;
						if (flag14)
						{
							handler(record, name, expressionDataFormat, double.NaN, longValue, null);
						}
						break;
					}
					case 4:
					{
						long longValue2 = reader.ReadInt64();
						bool flag15 = writer != null;
						if (flag15)
						{
							writer.Write(longValue2);
						}
						bool flag16 = handler != null;
						if (flag16)
						{
							handler(record, name, expressionDataFormat, double.NaN, longValue2, null);
						}
						break;
					}
					case 5:
					{
						string stringValue = reader.ReadString();
						bool flag17 = writer != null;
						if (flag17)
						{
							writer.Write(stringValue);
						}
						bool flag18 = handler != null;
						if (flag18)
						{
							// Strings are the only payload delivered through stringValue; for them
							// longValue is 0 and doubleValue is NaN.
							handler(record, name, expressionDataFormat, double.NaN, 0L, stringValue);
						}
						break;
					}
					case 6:
					{
						// Code 6 is read exactly like code 1 but keeps its own format value.
						int intValue2 = reader.ReadInt32();
						bool flag19 = writer != null;
						if (flag19)
						{
							writer.Write(intValue2);
						}
						bool flag20 = handler != null;
						if (flag20)
						{
							handler(record, name, expressionDataFormat, double.NaN, Convert.ToInt64(intValue2), null);
						}
						break;
					}
					}
				}
			}
		}

		/// <summary>
		/// Uses the same header, copy and filter scheme as ReadSectionRecords. The difference is
		/// that the name table and the per-record expression values both depend on the section
		/// version reaching 200. Each record is a flat set of dates, names, value, description and
		/// index, built by a single factory call with no nested items or rows.
		/// </summary>
		public static IEnumerable<T> ReadDatedRecords<T>(this BinaryReader reader, Action<DateTime> dateHandler, DateRecordFactory<T> factory, ExpressionValueHandler<T> expressionHandler, RecordFilter<T> filterRecordFunc = null, BinaryWriter writer = null)
		{
			int version = reader.ReadInt32();
			writer?.Write(version);
			DateTime timestamp = DateTime.MinValue;
			if (version >= 91)
			{
				long ticks = reader.ReadInt64();
				timestamp = DateTime.FromBinary(ticks);
				writer?.Write(ticks);
			}
			dateHandler?.Invoke(timestamp);
			List<string> names = new List<string>();
			// The name-table threshold here is 200, not 92 as in ReadSectionRecords.
			// ReadHeaderVersionSecondary uses the same 200 threshold.
			if (version >= 200)
			{
				short nameCount = reader.ReadInt16();
				writer?.Write(nameCount);
				for (short index = 0; index < nameCount; index++)
				{
					string name = reader.ReadString();
					writer?.Write(name);
					names.Add(name);
				}
			}
			int count = reader.ReadInt32();
			long countPosition = writer?.BaseStream.Position ?? 0L;
			writer?.Write(count);
			int kept = 0;
			for (int i = 0; i < count; i++)
			{
				long recordPosition = writer?.BaseStream.Position ?? 0L;
				int recordVersion = reader.ReadInt32();
				writer?.Write(recordVersion);
				long ticks = reader.ReadInt64();
				// The start and end ticks are copied raw after decoding, so the copy is
				// byte-for-byte equal to the source for kept records.
				DateTime start = DateTime.FromBinary(ticks);
				writer?.Write(ticks);
				ticks = reader.ReadInt64();
				DateTime end = DateTime.FromBinary(ticks);
				writer?.Write(ticks);
				string name = reader.ReadString();
				writer?.Write(name);
				string displayName = name;
				if (recordVersion >= 132)
				{
					displayName = reader.ReadString();
					writer?.Write(displayName);
				}
				string category = string.Empty;
				// Category arrives at record version 187 in this layout. Older records get an
				// empty string.
				if (recordVersion >= 187)
				{
					category = reader.ReadString();
					writer?.Write(category);
				}
				// Value, description and index are unconditional, present in every record version.
				string value = reader.ReadString();
				writer?.Write(value);
				string description = reader.ReadString();
				writer?.Write(description);
				int index = reader.ReadInt32();
				writer?.Write(index);
				T record = factory(start, end, name, displayName, category, value, description, index);
				// This is gated on the section version, the same test that decided whether names
				// were read. Expression values therefore appear only when a name table exists for
				// their indexes.
				if (version >= 200)
				{
					ReadExpressionValues<T>(reader, expressionHandler, names, record, writer);
				}
				bool keep = filterRecordFunc?.Invoke(record) ?? true;
				if (keep)
				{
					yield return record;
				}
				if (!keep && writer != null)
				{
					writer.Seek((int)recordPosition, SeekOrigin.Begin);
				}
				else
				{
					kept++;
				}
			}
			if (writer != null)
			{
				writer.Seek((int)countPosition, SeekOrigin.Begin);
				writer.Write(kept);
			}
		}

		/// <summary>
		/// Skips a header in the ReadDatedRecords layout (timestamp from version 91, name table
		/// from version 200) and returns the record count.
		/// </summary>
		public static int ReadHeaderVersionSecondary(this BinaryReader reader)
		{
			int version = reader.ReadInt32();
			bool flag = version >= 91;
			if (flag)
			{
				reader.ReadInt64();
			}
			bool flag2 = version >= 200;
			if (flag2)
			{
				short nameCount = reader.ReadInt16();
				for (short index = 0; index < nameCount; index += 1)
				{
					reader.ReadString();
				}
			}
			return reader.ReadInt32();
		}

		/// <summary>
		/// Reads records made of two dates, a name, an optional display name and three doubles.
		/// Expression values follow only in sections of version 200 or later.
		/// </summary>
		public static IEnumerable<T> ReadCounterRecords<T>(this BinaryReader reader, Action<DateTime> dateHandler, CounterFactory<T> factory, ExpressionValueHandler<T> expressionHandler, RecordFilter<T> filterRecordFunc = null, BinaryWriter writer = null)
		{
			int version = reader.ReadInt32();
			writer?.Write(version);
			DateTime timestamp = DateTime.MinValue;
			if (version >= 91)
			{
				long ticks = reader.ReadInt64();
				timestamp = DateTime.FromBinary(ticks);
				writer?.Write(ticks);
			}
			dateHandler?.Invoke(timestamp);
			List<string> names = new List<string>();
			if (version >= 200)
			{
				short nameCount = reader.ReadInt16();
				writer?.Write(nameCount);
				for (short index = 0; index < nameCount; index++)
				{
					string name = reader.ReadString();
					writer?.Write(name);
					names.Add(name);
				}
			}
			int count = reader.ReadInt32();
			long countPosition = writer?.BaseStream.Position ?? 0L;
			writer?.Write(count);
			int kept = 0;
			for (int i = 0; i < count; i++)
			{
				long recordPosition = writer?.BaseStream.Position ?? 0L;
				int recordVersion = reader.ReadInt32();
				writer?.Write(recordVersion);
				long ticks = reader.ReadInt64();
				DateTime start = DateTime.FromBinary(ticks);
				writer?.Write(ticks);
				ticks = reader.ReadInt64();
				DateTime end = DateTime.FromBinary(ticks);
				writer?.Write(ticks);
				string name = reader.ReadString();
				writer?.Write(name);
				string displayName = name;
				// Display name exists from record version 132. Before that, the name is reused.
				if (recordVersion >= 132)
				{
					displayName = reader.ReadString();
					writer?.Write(displayName);
				}
				double firstValue = reader.ReadDouble();
				writer?.Write(firstValue);
				double secondValue = reader.ReadDouble();
				writer?.Write(secondValue);
				double thirdValue = reader.ReadDouble();
				writer?.Write(thirdValue);
				// The three doubles reach the factory in the order they are stored.
				T record = factory(start, end, name, displayName, firstValue, secondValue, thirdValue);
				if (version >= 200)
				{
					ReadExpressionValues<T>(reader, expressionHandler, names, record, writer);
				}
				bool keep = filterRecordFunc?.Invoke(record) ?? true;
				if (keep)
				{
					yield return record;
				}
				if (!keep && writer != null)
				{
					writer.Seek((int)recordPosition, SeekOrigin.Begin);
				}
				else
				{
					kept++;
				}
			}
			if (writer != null)
			{
				writer.Seek((int)countPosition, SeekOrigin.Begin);
				writer.Write(kept);
			}
		}

		/// <summary>
		/// Skips a header with the same gates as ReadCounterRecords (timestamp from version 91,
		/// names from version 200) and returns the record count.
		/// </summary>
		public static int ReadHeaderVersionTertiary(this BinaryReader reader)
		{
			int version = reader.ReadInt32();
			bool flag = version >= 91;
			if (flag)
			{
				reader.ReadInt64();
			}
			bool flag2 = version >= 200;
			if (flag2)
			{
				short nameCount = reader.ReadInt16();
				for (short index = 0; index < nameCount; index += 1)
				{
					reader.ReadString();
				}
			}
			return reader.ReadInt32();
		}

		/// <summary>
		/// Reads records whose constraint type is stored as text. Here the name table depends on
		/// the section version, while each record's expression values depend on that record's
		/// version reaching 200.
		/// </summary>
		public static IEnumerable<T> ReadActivityRecords<T>(this BinaryReader reader, Action<DateTime> dateHandler, ActivityFactory<T> factory, ExpressionValueHandler<T> expressionHandler, RecordFilter<T> filterRecordFunc = null, BinaryWriter writer = null)
		{
			int version = reader.ReadInt32();
			writer?.Write(version);
			DateTime timestamp = DateTime.MinValue;
			if (version >= 91)
			{
				long ticks = reader.ReadInt64();
				timestamp = DateTime.FromBinary(ticks);
				writer?.Write(ticks);
			}
			dateHandler?.Invoke(timestamp);
			List<string> names = new List<string>();
			if (version >= 200)
			{
				short nameCount = reader.ReadInt16();
				writer?.Write(nameCount);
				for (short index = 0; index < nameCount; index++)
				{
					string name = reader.ReadString();
					writer?.Write(name);
					names.Add(name);
				}
			}
			int count = reader.ReadInt32();
			long countPosition = writer?.BaseStream.Position ?? 0L;
			writer?.Write(count);
			int kept = 0;
			for (int i = 0; i < count; i++)
			{
				long recordPosition = writer?.BaseStream.Position ?? 0L;
				int recordVersion = reader.ReadInt32();
				writer?.Write(recordVersion);
				long ticks = reader.ReadInt64();
				DateTime start = DateTime.FromBinary(ticks);
				writer?.Write(ticks);
				ticks = reader.ReadInt64();
				DateTime end = DateTime.FromBinary(ticks);
				writer?.Write(ticks);
				string name = reader.ReadString();
				writer?.Write(name);
				string displayName = name;
				// Display name and display description share the version 132 gate. Each falls back
				// to its plain counterpart in older records.
				if (recordVersion >= 132)
				{
					displayName = reader.ReadString();
					writer?.Write(displayName);
				}
				// Index exists from record version 157; earlier records get 0.
				int index = 0;
				if (recordVersion >= 157)
				{
					index = reader.ReadInt32();
					writer?.Write(index);
				}
				// Owner, resource, constraint type, description, optional display description and
				// tag are always read in this fixed order.
				string owner = reader.ReadString();
				writer?.Write(owner);
				string resource = reader.ReadString();
				writer?.Write(resource);
				string constraintType = reader.ReadString();
				writer?.Write(constraintType);
				string description = reader.ReadString();
				writer?.Write(description);
				string displayDescription = description;
				if (recordVersion >= 132)
				{
					displayDescription = reader.ReadString();
					writer?.Write(displayDescription);
				}
				string tag = reader.ReadString();
				writer?.Write(tag);
				// The colour is decoded before it is copied; the copy receives the raw ARGB
				// integer either way.
				int argb = reader.ReadInt32();
				Color color = Color.FromArgb(argb);
				writer?.Write(argb);
				bool enabled = true;
				// Enabled defaults to true for records older than version 92.
				if (recordVersion >= 92)
				{
					enabled = reader.ReadBoolean();
					writer?.Write(enabled);
				}
				ConstraintType parsedConstraint;
				// For records before version 147, text that Enum.TryParse accepts as a
				// ConstraintType (a member name, or numeric text) is replaced by the value's
				// ToString split at camel-case boundaries by StringExtensions.SplitCamelCase. The
				// copy still holds the original text, because it was written before this
				// conversion.
				if (recordVersion < 147 && Enum.TryParse<ConstraintType>(constraintType, out parsedConstraint))
				{
					constraintType = StringExtensions.SplitCamelCase(parsedConstraint.ToString());
				}
				// The factory receives the possibly converted constraint text along with the other
				// fields in the order the delegate declares.
				T record = factory(name, displayName, index, owner, resource, constraintType, description, displayDescription, tag, start, end, enabled, color);
				if (recordVersion >= 200)
				{
					ReadExpressionValues<T>(reader, expressionHandler, names, record, writer);
				}
				bool keep = filterRecordFunc?.Invoke(record) ?? true;
				if (keep)
				{
					yield return record;
				}
				if (!keep && writer != null)
				{
					writer.Seek((int)recordPosition, SeekOrigin.Begin);
				}
				else
				{
					kept++;
				}
			}
			if (writer != null)
			{
				writer.Seek((int)countPosition, SeekOrigin.Begin);
				writer.Write(kept);
			}
		}

		/// <summary>
		/// Skips a header in the ReadActivityRecords layout (timestamp from version 91, name table
		/// from version 200) and returns the record count.
		/// </summary>
		public static int ReadHeaderVersionQuaternary(this BinaryReader reader)
		{
			int version = reader.ReadInt32();
			bool flag = version >= 91;
			if (flag)
			{
				reader.ReadInt64();
			}
			bool flag2 = version >= 200;
			if (flag2)
			{
				short nameCount = reader.ReadInt16();
				for (short index = 0; index < nameCount; index += 1)
				{
					reader.ReadString();
				}
			}
			return reader.ReadInt32();
		}

		/// <summary>
		/// Reads records holding planned and actual start and end times, a source name and colour,
		/// a target name and colour, and flags. An optional row table follows, handled the same way
		/// as in ReadSectionRecords. Expression values come last.
		/// </summary>
		public static IEnumerable<T> ReadTransferRecords<T, TList>(this BinaryReader reader, Action<DateTime> dateHandler, TransferFactory<T> factory, RecordConverter<T, TList> converter, RecordChildHandler<T, TList> addTableRecordFunc, RecordsAddedHandler<T, TList> afterAddTableRecordsFunc, ExpressionValueHandler<T> expressionHandler, RecordFilter<T> filterRecordFunc = null, BinaryWriter writer = null)
		{
			int version = reader.ReadInt32();
			writer?.Write(version);
			DateTime timestamp = DateTime.MinValue;
			if (version >= 91)
			{
				long ticks = reader.ReadInt64();
				timestamp = DateTime.FromBinary(ticks);
				writer?.Write(ticks);
			}
			dateHandler?.Invoke(timestamp);
			List<string> names = new List<string>();
			if (version >= 200)
			{
				short nameCount = reader.ReadInt16();
				writer?.Write(nameCount);
				for (short index = 0; index < nameCount; index++)
				{
					string name = reader.ReadString();
					writer?.Write(name);
					names.Add(name);
				}
			}
			int count = reader.ReadInt32();
			long countPosition = writer?.BaseStream.Position ?? 0L;
			writer?.Write(count);
			int kept = 0;
			for (int i = 0; i < count; i++)
			{
				long recordPosition = writer?.BaseStream.Position ?? 0L;
				int recordVersion = reader.ReadInt32();
				writer?.Write(recordVersion);
				DateTime plannedStart;
				DateTime actualStart;
				DateTime plannedEnd;
				DateTime actualEnd;
				// The section version, not the record version, chooses between two and four
				// timestamps. Example: in a version 100 section each record stores one start and
				// one end, so plannedStart equals actualStart and plannedEnd equals actualEnd.
				// From version 107 all four times are read separately.
				if (version < 107)
				{
					long ticks = reader.ReadInt64();
					plannedStart = actualStart = DateTime.FromBinary(ticks);
					writer?.Write(ticks);
					ticks = reader.ReadInt64();
					actualEnd = plannedEnd = DateTime.FromBinary(ticks);
					writer?.Write(ticks);
				}
				else
				{
					long ticks = reader.ReadInt64();
					plannedStart = DateTime.FromBinary(ticks);
					writer?.Write(ticks);
					ticks = reader.ReadInt64();
					actualStart = DateTime.FromBinary(ticks);
					writer?.Write(ticks);
					ticks = reader.ReadInt64();
					plannedEnd = DateTime.FromBinary(ticks);
					writer?.Write(ticks);
					ticks = reader.ReadInt64();
					actualEnd = DateTime.FromBinary(ticks);
					writer?.Write(ticks);
				}
				string name = reader.ReadString();
				writer?.Write(name);
				string displayName = name;
				if (recordVersion >= 132)
				{
					displayName = reader.ReadString();
					writer?.Write(displayName);
				}
				// The source colour is stored right after the name and display name; the target
				// colour follows the target texts.
				int argb = reader.ReadInt32();
				Color sourceColor = Color.FromArgb(argb);
				writer?.Write(argb);
				string target = reader.ReadString();
				writer?.Write(target);
				string targetDisplayName = target;
				if (recordVersion >= 132)
				{
					targetDisplayName = reader.ReadString();
					writer?.Write(targetDisplayName);
				}
				argb = reader.ReadInt32();
				Color targetColor = Color.FromArgb(argb);
				writer?.Write(argb);
				// Index exists from record version 157 and defaults to 0.
				int index = 0;
				if (recordVersion >= 157)
				{
					index = reader.ReadInt32();
					writer?.Write(index);
				}
				bool flagged = false;
				bool enabled = true;
				string fromText = string.Empty;
				string toText = string.Empty;
				// The flag and both texts share the version 91 gate. Older records get false and
				// empty strings, not null.
				if (recordVersion >= 91)
				{
					flagged = reader.ReadBoolean();
					writer?.Write(flagged);
					fromText = reader.ReadString();
					writer?.Write(fromText);
					toText = reader.ReadString();
					writer?.Write(toText);
				}
				// Enabled exists from record version 92 and defaults to true.
				if (recordVersion >= 92)
				{
					enabled = reader.ReadBoolean();
					writer?.Write(enabled);
				}
				T record = factory(name, displayName, target, targetDisplayName, index, fromText, toText, plannedStart, actualStart, plannedEnd, actualEnd, flagged, enabled, sourceColor, targetColor);
				// From record version 76, a row table follows. It is led by its own version Int32,
				// then a row count and name/value rows. Converter and afterAddTableRecordsFunc run
				// only when there is at least one row.
				if (recordVersion >= 76)
				{
					recordVersion = reader.ReadInt32();
					writer?.Write(recordVersion);
					int rowCount = reader.ReadInt32();
					writer?.Write(rowCount);
					if (rowCount > 0)
					{
						TList list = default(TList);
						if (converter != null)
						{
							list = converter(record);
						}
						for (int j = 0; j < rowCount; j++)
						{
							string rowName = reader.ReadString();
							writer?.Write(rowName);
							int rowValue = reader.ReadInt32();
							writer?.Write(rowValue);
							addTableRecordFunc?.Invoke(record, list, rowName, rowValue);
						}
						afterAddTableRecordsFunc?.Invoke(record, list);
					}
				}
				if (recordVersion >= 200)
				{
					ReadExpressionValues<T>(reader, expressionHandler, names, record, writer);
				}
				bool keep = filterRecordFunc?.Invoke(record) ?? true;
				if (keep)
				{
					yield return record;
				}
				if (!keep && writer != null)
				{
					writer.Seek((int)recordPosition, SeekOrigin.Begin);
				}
				else
				{
					kept++;
				}
			}
			if (writer != null)
			{
				writer.Seek((int)countPosition, SeekOrigin.Begin);
				writer.Write(kept);
			}
		}

		/// <summary>
		/// Skips a header in the ReadTransferRecords layout (timestamp from version 91, name table
		/// from version 200) and returns the record count.
		/// </summary>
		public static int ReadHeaderVersionQuinary(this BinaryReader reader)
		{
			int version = reader.ReadInt32();
			bool flag = version >= 91;
			if (flag)
			{
				reader.ReadInt64();
			}
			bool flag2 = version >= 200;
			if (flag2)
			{
				short nameCount = reader.ReadInt16();
				for (short index = 0; index < nameCount; index += 1)
				{
					reader.ReadString();
				}
			}
			return reader.ReadInt32();
		}

		/// <summary>
		/// Reads point-or-range records with owner, type, description, three doubles, a unit type
		/// and two optional strings. Sections older than version 85 contain no records at all.
		/// </summary>
		public static IEnumerable<T> ReadStationRecords<T>(this BinaryReader reader, Action<DateTime> dateHandler, StationFactory<T> factory, ExpressionValueHandler<T> expressionHandler, RecordFilter<T> filterRecordFunc = null, BinaryWriter writer = null)
		{
			int version = reader.ReadInt32();
			writer?.Write(version);
			// A section older than 85 has only its version. The iterator ends at once and
			// dateHandler is not called; with a writer, the copy holds just the version.
			if (version < 85)
			{
				yield break;
			}
			DateTime timestamp = DateTime.MinValue;
			if (version >= 91)
			{
				long ticks = reader.ReadInt64();
				timestamp = DateTime.FromBinary(ticks);
				writer?.Write(ticks);
			}
			dateHandler?.Invoke(timestamp);
			List<string> names = new List<string>();
			if (version >= 200)
			{
				short nameCount = reader.ReadInt16();
				writer?.Write(nameCount);
				for (short index = 0; index < nameCount; index++)
				{
					string name = reader.ReadString();
					writer?.Write(name);
					names.Add(name);
				}
			}
			int count = reader.ReadInt32();
			long countPosition = writer?.BaseStream.Position ?? 0L;
			writer?.Write(count);
			int kept = 0;
			for (int i = 0; i < count; i++)
			{
				long recordPosition = writer?.BaseStream.Position ?? 0L;
				int recordVersion = reader.ReadInt32();
				writer?.Write(recordVersion);
				long ticks = reader.ReadInt64();
				DateTime start = DateTime.FromBinary(ticks);
				writer?.Write(ticks);
				// Before record version 100 only one time is stored, so end equals start.
				DateTime end = start;
				if (recordVersion >= 100)
				{
					ticks = reader.ReadInt64();
					end = DateTime.FromBinary(ticks);
					writer?.Write(ticks);
				}
				string name = reader.ReadString();
				writer?.Write(name);
				// Unlike most other layouts, the display name here is always stored, with no
				// version gate.
				string displayName = reader.ReadString();
				writer?.Write(displayName);
				string owner = reader.ReadString();
				writer?.Write(owner);
				string type = reader.ReadString();
				writer?.Write(type);
				string description = reader.ReadString();
				writer?.Write(description);
				double firstValue = reader.ReadDouble();
				writer?.Write(firstValue);
				double secondValue = reader.ReadDouble();
				writer?.Write(secondValue);
				double thirdValue = reader.ReadDouble();
				writer?.Write(thirdValue);
				// From record version 86, the unit code is an Int32 cast straight to UnitType.
				// Older records get the enum's default, the value 0.
				UnitType unitType = default(UnitType);
				if (recordVersion >= 86)
				{
					int unitCode = reader.ReadInt32();
					unitType = (UnitType)unitCode;
					writer?.Write(unitCode);
				}
				// Two optional strings use presence flags, gated at record versions 100 and 167
				// respectively.
				string stringValue = null;
				if (recordVersion >= 100)
				{
					bool hasValue = reader.ReadBoolean();
					writer?.Write(hasValue);
					if (hasValue)
					{
						stringValue = reader.ReadString();
						writer?.Write(stringValue);
					}
				}
				string displayCategory = null;
				if (recordVersion >= 167)
				{
					bool hasValue = reader.ReadBoolean();
					writer?.Write(hasValue);
					if (hasValue)
					{
						displayCategory = reader.ReadString();
						writer?.Write(displayCategory);
					}
				}
				// Expression values are gated per record at version 200, while the name table is
				// gated on the section version.
				T record = factory(start, end, name, displayName, owner, type, description, firstValue, secondValue, thirdValue, unitType, stringValue, displayCategory);
				if (recordVersion >= 200)
				{
					ReadExpressionValues<T>(reader, expressionHandler, names, record, writer);
				}
				bool keep = filterRecordFunc?.Invoke(record) ?? true;
				if (keep)
				{
					yield return record;
				}
				if (!keep && writer != null)
				{
					writer.Seek((int)recordPosition, SeekOrigin.Begin);
				}
				else
				{
					kept++;
				}
			}
			if (writer != null)
			{
				writer.Seek((int)countPosition, SeekOrigin.Begin);
				writer.Write(kept);
			}
		}

		/// <summary>
		/// Mirrors the early exit in ReadStationRecords. A version below 85 returns 0 after reading
		/// only the version, because such a section stores no count. Otherwise it skips the
		/// timestamp (from version 91) and the names (from version 200) before reading the count.
		/// </summary>
		public static int ReadHeaderGuarded(this BinaryReader reader)
		{
			int version = reader.ReadInt32();
			bool flag = version < 85;
			int result;
			if (flag)
			{
				result = 0;
			}
			else
			{
				bool flag2 = version >= 91;
				if (flag2)
				{
					reader.ReadInt64();
				}
				bool flag3 = version >= 200;
				if (flag3)
				{
					short nameCount = reader.ReadInt16();
					for (short index = 0; index < nameCount; index += 1)
					{
						reader.ReadString();
					}
				}
				result = reader.ReadInt32();
			}
			return result;
		}

		/// <summary>
		/// Reads records with a single time, a name, from and to texts, a type, a description, one
		/// double and a unit type. Expression values follow from record version 200.
		/// </summary>
		public static IEnumerable<T> ReadConnectorRecords<T>(this BinaryReader reader, Action<DateTime> dateHandler, ConnectorFactory<T> factory, ExpressionValueHandler<T> expressionHandler, RecordFilter<T> filterRecordFunc = null, BinaryWriter writer = null)
		{
			int version = reader.ReadInt32();
			writer?.Write(version);
			DateTime timestamp = DateTime.MinValue;
			if (version >= 91)
			{
				long ticks = reader.ReadInt64();
				timestamp = DateTime.FromBinary(ticks);
				writer?.Write(ticks);
			}
			dateHandler?.Invoke(timestamp);
			List<string> names = new List<string>();
			if (version >= 200)
			{
				short nameCount = reader.ReadInt16();
				writer?.Write(nameCount);
				for (short index = 0; index < nameCount; index++)
				{
					string name = reader.ReadString();
					writer?.Write(name);
					names.Add(name);
				}
			}
			int count = reader.ReadInt32();
			long countPosition = writer?.BaseStream.Position ?? 0L;
			writer?.Write(count);
			int kept = 0;
			for (int i = 0; i < count; i++)
			{
				long recordPosition = writer?.BaseStream.Position ?? 0L;
				int recordVersion = reader.ReadInt32();
				writer?.Write(recordVersion);
				long ticks = reader.ReadInt64();
				// Only one timestamp is stored per record in this layout.
				DateTime time = DateTime.FromBinary(ticks);
				writer?.Write(ticks);
				string name = reader.ReadString();
				writer?.Write(name);
				string from = reader.ReadString();
				writer?.Write(from);
				string to = reader.ReadString();
				writer?.Write(to);
				string type = reader.ReadString();
				writer?.Write(type);
				string description = reader.ReadString();
				writer?.Write(description);
				double value = reader.ReadDouble();
				writer?.Write(value);
				UnitType unitType = default(UnitType);
				// The unit code appears from record version 86. Earlier records get the UnitType
				// default.
				if (recordVersion >= 86)
				{
					int unitCode = reader.ReadInt32();
					unitType = (UnitType)unitCode;
					writer?.Write(unitCode);
				}
				T record = factory(time, name, from, to, type, description, value, unitType);
				if (recordVersion >= 200)
				{
					ReadExpressionValues<T>(reader, expressionHandler, names, record, writer);
				}
				bool keep = filterRecordFunc?.Invoke(record) ?? true;
				if (keep)
				{
					yield return record;
				}
				if (!keep && writer != null)
				{
					writer.Seek((int)recordPosition, SeekOrigin.Begin);
				}
				else
				{
					kept++;
				}
			}
			if (writer != null)
			{
				writer.Seek((int)countPosition, SeekOrigin.Begin);
				writer.Write(kept);
			}
		}

		/// <summary>
		/// Skips a header in the ReadConnectorRecords layout (timestamp from version 91, name table
		/// from version 200) and returns the record count.
		/// </summary>
		public static int ReadHeaderVersionSenary(this BinaryReader reader)
		{
			int version = reader.ReadInt32();
			bool flag = version >= 91;
			if (flag)
			{
				reader.ReadInt64();
			}
			bool flag2 = version >= 200;
			if (flag2)
			{
				short nameCount = reader.ReadInt16();
				for (short index = 0; index < nameCount; index += 1)
				{
					reader.ReadString();
				}
			}
			return reader.ReadInt32();
		}

		/// <summary>
		/// Reads records with a single time, name, category, owner, five extra strings, an index
		/// and up to three doubles. Several fields are introduced at different record versions, and
		/// they are interleaved in stream order rather than grouped.
		/// </summary>
		public static IEnumerable<T> ReadEntityRecords<T>(this BinaryReader reader, Action<DateTime> dateHandler, EntityFactory<T> factory, ExpressionValueHandler<T> expressionHandler, RecordFilter<T> filterRecordFunc = null, BinaryWriter writer = null)
		{
			int version = reader.ReadInt32();
			writer?.Write(version);
			DateTime timestamp = DateTime.MinValue;
			if (version >= 91)
			{
				long ticks = reader.ReadInt64();
				timestamp = DateTime.FromBinary(ticks);
				writer?.Write(ticks);
			}
			dateHandler?.Invoke(timestamp);
			List<string> names = new List<string>();
			if (version >= 200)
			{
				short nameCount = reader.ReadInt16();
				writer?.Write(nameCount);
				for (short index = 0; index < nameCount; index++)
				{
					string name = reader.ReadString();
					writer?.Write(name);
					names.Add(name);
				}
			}
			int count = reader.ReadInt32();
			long countPosition = writer?.BaseStream.Position ?? 0L;
			writer?.Write(count);
			int kept = 0;
			for (int i = 0; i < count; i++)
			{
				long recordPosition = writer?.BaseStream.Position ?? 0L;
				int recordVersion = reader.ReadInt32();
				writer?.Write(recordVersion);
				long ticks = reader.ReadInt64();
				DateTime time = DateTime.FromBinary(ticks);
				writer?.Write(ticks);
				string name = reader.ReadString();
				writer?.Write(name);
				string category = string.Empty;
				// Category and the third double share the version 139 gate. Older records get an
				// empty category and 0.
				if (recordVersion >= 139)
				{
					category = reader.ReadString();
					writer?.Write(category);
				}
				string owner = reader.ReadString();
				writer?.Write(owner);
				string ownerDisplayName = owner;
				// Owner display name exists from record version 132; before that, the owner is
				// reused.
				if (recordVersion >= 132)
				{
					ownerDisplayName = reader.ReadString();
					writer?.Write(ownerDisplayName);
				}
				string firstExtra = string.Empty;
				string secondExtra = string.Empty;
				// The first two extra strings appear from record version 183 and are stored before
				// the index, not after it.
				if (recordVersion >= 183)
				{
					firstExtra = reader.ReadString();
					writer?.Write(firstExtra);
					secondExtra = reader.ReadString();
					writer?.Write(secondExtra);
				}
				int index = 0;
				// The index sits between the two groups of extra strings and exists from record
				// version 157.
				if (recordVersion >= 157)
				{
					index = reader.ReadInt32();
					writer?.Write(index);
				}
				string thirdExtra = string.Empty;
				string fourthExtra = string.Empty;
				string fifthExtra = string.Empty;
				// Three more strings exist only from record version 255 and are read after the
				// index. Lower versions leave them empty.
				if (recordVersion >= 255)
				{
					thirdExtra = reader.ReadString();
					writer?.Write(thirdExtra);
					fourthExtra = reader.ReadString();
					writer?.Write(fourthExtra);
					fifthExtra = reader.ReadString();
					writer?.Write(fifthExtra);
				}
				double firstValue = reader.ReadDouble();
				writer?.Write(firstValue);
				double secondValue = reader.ReadDouble();
				writer?.Write(secondValue);
				// The third double is stored after the two unconditional doubles. It defaults to 0
				// for records older than version 139.
				double thirdValue = 0d;
				if (recordVersion >= 139)
				{
					thirdValue = reader.ReadDouble();
					writer?.Write(thirdValue);
				}
				T record = factory(time, name, category, owner, ownerDisplayName, firstExtra, secondExtra, index, thirdExtra, fourthExtra, fifthExtra, firstValue, secondValue, thirdValue);
				if (recordVersion >= 200)
				{
					ReadExpressionValues<T>(reader, expressionHandler, names, record, writer);
				}
				bool keep = filterRecordFunc?.Invoke(record) ?? true;
				if (keep)
				{
					yield return record;
				}
				if (!keep && writer != null)
				{
					writer.Seek((int)recordPosition, SeekOrigin.Begin);
				}
				else
				{
					kept++;
				}
			}
			if (writer != null)
			{
				writer.Seek((int)countPosition, SeekOrigin.Begin);
				writer.Write(kept);
			}
		}

		/// <summary>
		/// Skips a header in the ReadEntityRecords layout (timestamp from version 91, name table
		/// from version 200) and returns the record count.
		/// </summary>
		public static int ReadHeaderVersionSeptenary(this BinaryReader reader)
		{
			int version = reader.ReadInt32();
			bool flag = version >= 91;
			if (flag)
			{
				reader.ReadInt64();
			}
			bool flag2 = version >= 200;
			if (flag2)
			{
				short nameCount = reader.ReadInt16();
				for (short index = 0; index < nameCount; index += 1)
				{
					reader.ReadString();
				}
			}
			return reader.ReadInt32();
		}

		/// <summary>
		/// Reads a layout with no version checks. The header always has a timestamp and a name
		/// table, every record has the same fields, and expression values always follow.
		/// </summary>
		public static IEnumerable<T> ReadProbabilityRecords<T>(this BinaryReader reader, Action<DateTime> dateHandler, ProbabilityFactory<T> factory, ExpressionValueHandler<T> expressionHandler, RecordFilter<T> filterRecordFunc = null, BinaryWriter writer = null)
		{
			int version = reader.ReadInt32();
			writer?.Write(version);
			long headerTicks = reader.ReadInt64();
			DateTime timestamp = DateTime.FromBinary(headerTicks);
			writer?.Write(headerTicks);
			dateHandler?.Invoke(timestamp);
			List<string> names = new List<string>();
			short nameCount = reader.ReadInt16();
			writer?.Write(nameCount);
			for (short index = 0; index < nameCount; index++)
			{
				string name = reader.ReadString();
				writer?.Write(name);
				names.Add(name);
			}
			int count = reader.ReadInt32();
			long countPosition = writer?.BaseStream.Position ?? 0L;
			writer?.Write(count);
			int kept = 0;
			for (int i = 0; i < count; i++)
			{
				long recordPosition = writer?.BaseStream.Position ?? 0L;
				int recordVersion = reader.ReadInt32();
				writer?.Write(recordVersion);
				long ticks = reader.ReadInt64();
				DateTime time = DateTime.FromBinary(ticks);
				writer?.Write(ticks);
				string name = reader.ReadString();
				writer?.Write(name);
				string category = reader.ReadString();
				writer?.Write(category);
				string owner = reader.ReadString();
				writer?.Write(owner);
				double firstValue = reader.ReadDouble();
				writer?.Write(firstValue);
				double secondValue = reader.ReadDouble();
				writer?.Write(secondValue);
				double thirdValue = reader.ReadDouble();
				writer?.Write(thirdValue);
				double fourthValue = reader.ReadDouble();
				writer?.Write(fourthValue);
				double fifthValue = reader.ReadDouble();
				writer?.Write(fifthValue);
				// Five optional doubles follow the five plain ones. Each is preceded by its own
				// presence flag and stays null when the flag is false.
				double? firstOptional = null;
				double? secondOptional = null;
				double? thirdOptional = null;
				double? fourthOptional = null;
				double? fifthOptional = null;
				bool hasValue = reader.ReadBoolean();
				writer?.Write(hasValue);
				// The flag is copied before the value, so the copy decodes the same way. Example:
				// flags true, false, false, false, true store two doubles, giving values for the
				// first and fifth optionals only.
				if (hasValue)
				{
					firstOptional = reader.ReadDouble();
					writer?.Write(firstOptional.Value);
				}
				hasValue = reader.ReadBoolean();
				writer?.Write(hasValue);
				if (hasValue)
				{
					secondOptional = reader.ReadDouble();
					writer?.Write(secondOptional.Value);
				}
				hasValue = reader.ReadBoolean();
				writer?.Write(hasValue);
				if (hasValue)
				{
					thirdOptional = reader.ReadDouble();
					writer?.Write(thirdOptional.Value);
				}
				hasValue = reader.ReadBoolean();
				writer?.Write(hasValue);
				if (hasValue)
				{
					fourthOptional = reader.ReadDouble();
					writer?.Write(fourthOptional.Value);
				}
				hasValue = reader.ReadBoolean();
				writer?.Write(hasValue);
				if (hasValue)
				{
					fifthOptional = reader.ReadDouble();
					writer?.Write(fifthOptional.Value);
				}
				// One final unconditional double follows the optionals.
				double lastValue = reader.ReadDouble();
				writer?.Write(lastValue);
				T record = factory(time, name, category, owner, firstValue, secondValue, thirdValue, fourthValue, fifthValue, firstOptional, secondOptional, thirdOptional, fourthOptional, fifthOptional, lastValue);
				ReadExpressionValues<T>(reader, expressionHandler, names, record, writer);
				bool keep = filterRecordFunc?.Invoke(record) ?? true;
				if (keep)
				{
					yield return record;
				}
				if (!keep && writer != null)
				{
					writer.Seek((int)recordPosition, SeekOrigin.Begin);
				}
				else
				{
					kept++;
				}
			}
			if (writer != null)
			{
				writer.Seek((int)countPosition, SeekOrigin.Begin);
				writer.Write(kept);
			}
		}

		/// <summary>
		/// Skips a header in the ReadProbabilityRecords layout, with no version test: version,
		/// timestamp and name table are always read before the record count.
		/// </summary>
		public static int ReadHeaderNoVersionCheck(this BinaryReader reader)
		{
			reader.ReadInt32();
			reader.ReadInt64();
			short nameCount = reader.ReadInt16();
			for (short index = 0; index < nameCount; index += 1)
			{
				reader.ReadString();
			}
			return reader.ReadInt32();
		}

		/// <summary>
		/// Reads records with start, end, index, names, category, owner, resource, description, tag
		/// and an enabled flag. From record version 176, a list of child entries follows, each
		/// passed to childHandler with the record.
		/// </summary>
		public static IEnumerable<T> ReadSchedulerRecords<T>(this BinaryReader reader, Action<DateTime> dateHandler, SchedulerFactory<T> factory, ConnectorChildHandler<T> childHandler, ExpressionValueHandler<T> expressionHandler, RecordFilter<T> filterRecordFunc = null, BinaryWriter writer = null)
		{
			int version = reader.ReadInt32();
			writer?.Write(version);
			// The timestamp is always present in this layout, whatever the version.
			long headerTicks = reader.ReadInt64();
			writer?.Write(headerTicks);
			DateTime timestamp = DateTime.FromBinary(headerTicks);
			dateHandler?.Invoke(timestamp);
			List<string> names = new List<string>();
			// The name table exists from section version 158.
			if (version >= 158)
			{
				short nameCount = reader.ReadInt16();
				writer?.Write(nameCount);
				for (short index = 0; index < nameCount; index++)
				{
					string name = reader.ReadString();
					writer?.Write(name);
					names.Add(name);
				}
			}
			int count = reader.ReadInt32();
			long countPosition = writer?.BaseStream.Position ?? 0L;
			writer?.Write(count);
			int kept = 0;
			for (int i = 0; i < count; i++)
			{
				long recordPosition = writer?.BaseStream.Position ?? 0L;
				int recordVersion = reader.ReadInt32();
				writer?.Write(recordVersion);
				long ticks = reader.ReadInt64();
				writer?.Write(ticks);
				DateTime start = DateTime.FromBinary(ticks);
				ticks = reader.ReadInt64();
				writer?.Write(ticks);
				DateTime end = DateTime.FromBinary(ticks);
				int index = 0;
				// Index exists from record version 156 and is stored before the name, unlike most
				// other layouts.
				if (recordVersion >= 156)
				{
					index = reader.ReadInt32();
					writer?.Write(index);
				}
				string name = reader.ReadString();
				writer?.Write(name);
				string displayName = reader.ReadString();
				writer?.Write(displayName);
				string category = string.Empty;
				// Category exists from record version 181; older records get an empty string.
				if (recordVersion >= 181)
				{
					category = reader.ReadString();
					writer?.Write(category);
				}
				string owner = reader.ReadString();
				writer?.Write(owner);
				string resource = reader.ReadString();
				writer?.Write(resource);
				string description = reader.ReadString();
				writer?.Write(description);
				string tag = reader.ReadString();
				writer?.Write(tag);
				bool enabled = reader.ReadBoolean();
				writer?.Write(enabled);
				T record = factory(start, end, index, name, displayName, category, owner, resource, description, tag, enabled);
				// The child list starts with a list version and a count. Each child then carries
				// its own version Int32, a start, an end and a value string.
				if (recordVersion >= 176)
				{
					int childVersion = reader.ReadInt32();
					writer?.Write(childVersion);
					int childCount = reader.ReadInt32();
					writer?.Write(childCount);
					for (int j = 0; j < childCount; j++)
					{
						// Each child's version overwrites childVersion and is only copied; it does
						// not change how the child is read.
						childVersion = reader.ReadInt32();
						writer?.Write(childVersion);
						ticks = reader.ReadInt64();
						writer?.Write(ticks);
						DateTime childStart = DateTime.FromBinary(ticks);
						ticks = reader.ReadInt64();
						writer?.Write(ticks);
						DateTime childEnd = DateTime.FromBinary(ticks);
						string childValue = reader.ReadString();
						writer?.Write(childValue);
						childHandler?.Invoke(record, childStart, childEnd, childValue);
					}
				}
				// Expression values are gated per record at version 158, the same number as the
				// header's name-table gate.
				if (recordVersion >= 158)
				{
					ReadExpressionValues<T>(reader, expressionHandler, names, record, writer);
				}
				bool keep = filterRecordFunc?.Invoke(record) ?? true;
				if (keep)
				{
					yield return record;
				}
				if (!keep && writer != null)
				{
					writer.Seek((int)recordPosition, SeekOrigin.Begin);
				}
				else
				{
					kept++;
				}
			}
			if (writer != null)
			{
				writer.Seek((int)countPosition, SeekOrigin.Begin);
				writer.Write(kept);
			}
		}

		/// <summary>
		/// Skips a header in the ReadSchedulerRecords layout. The timestamp is always present and
		/// names appear from version 158, after which the record count is returned.
		/// </summary>
		public static int ReadHeaderVersionOctonary(this BinaryReader reader)
		{
			int version = reader.ReadInt32();
			reader.ReadInt64();
			bool flag = version >= 158;
			if (flag)
			{
				short nameCount = reader.ReadInt16();
				for (short index = 0; index < nameCount; index += 1)
				{
					reader.ReadString();
				}
			}
			return reader.ReadInt32();
		}

		/// <summary>
		/// Reads records of start, end, index and name, plus an entity id and name from record
		/// version 177. Expression values depend on the section version.
		/// </summary>
		public static IEnumerable<T> ReadZoneRecords<T>(this BinaryReader reader, Action<DateTime> dateHandler, ZoneFactory<T> factory, ExpressionValueHandler<T> expressionHandler, RecordFilter<T> filterRecordFunc = null, BinaryWriter writer = null)
		{
			int version = reader.ReadInt32();
			writer?.Write(version);
			DateTime timestamp = DateTime.MinValue;
			if (version >= 91)
			{
				long ticks = reader.ReadInt64();
				timestamp = DateTime.FromBinary(ticks);
				writer?.Write(ticks);
			}
			dateHandler?.Invoke(timestamp);
			List<string> names = new List<string>();
			if (version >= 200)
			{
				short nameCount = reader.ReadInt16();
				writer?.Write(nameCount);
				for (short index = 0; index < nameCount; index++)
				{
					string name = reader.ReadString();
					writer?.Write(name);
					names.Add(name);
				}
			}
			int count = reader.ReadInt32();
			long countPosition = writer?.BaseStream.Position ?? 0L;
			writer?.Write(count);
			int kept = 0;
			for (int i = 0; i < count; i++)
			{
				long recordPosition = writer?.BaseStream.Position ?? 0L;
				int recordVersion = reader.ReadInt32();
				writer?.Write(recordVersion);
				long ticks = reader.ReadInt64();
				DateTime start = DateTime.FromBinary(ticks);
				writer?.Write(ticks);
				ticks = reader.ReadInt64();
				DateTime end = DateTime.FromBinary(ticks);
				writer?.Write(ticks);
				// In this layout the index is always present and comes before the name.
				int index = reader.ReadInt32();
				writer?.Write(index);
				string name = reader.ReadString();
				writer?.Write(name);
				string entityId = null;
				string entityName = null;
				// Entity id and name are read together from record version 177 and stay null
				// before that.
				if (recordVersion >= 177)
				{
					entityId = reader.ReadString();
					writer?.Write(entityId);
					entityName = reader.ReadString();
					writer?.Write(entityName);
				}
				T record = factory(start, end, index, name, entityId, entityName);
				// Gated on the section version, the same test that decided whether the name table
				// was read.
				if (version >= 200)
				{
					ReadExpressionValues<T>(reader, expressionHandler, names, record, writer);
				}
				bool keep = filterRecordFunc?.Invoke(record) ?? true;
				if (keep)
				{
					yield return record;
				}
				if (!keep && writer != null)
				{
					writer.Seek((int)recordPosition, SeekOrigin.Begin);
				}
				else
				{
					kept++;
				}
			}
			if (writer != null)
			{
				writer.Seek((int)countPosition, SeekOrigin.Begin);
				writer.Write(kept);
			}
		}

		/// <summary>
		/// Skips a header in the ReadZoneRecords layout (timestamp from version 91, name table from
		/// version 200) and returns the record count.
		/// </summary>
		public static int ReadHeaderVersionNonary(this BinaryReader reader)
		{
			int version = reader.ReadInt32();
			bool flag = version >= 91;
			if (flag)
			{
				reader.ReadInt64();
			}
			bool flag2 = version >= 200;
			if (flag2)
			{
				short nameCount = reader.ReadInt16();
				for (short index = 0; index < nameCount; index += 1)
				{
					reader.ReadString();
				}
			}
			return reader.ReadInt32();
		}

		/// <summary>
		/// Reads the simplest layout: no timestamp, so it takes no date handler. Each record is a
		/// name, a source and a target, followed by expression values. The section and record
		/// versions are copied but never tested.
		/// </summary>
		public static IEnumerable<T> ReadLinkRecords<T>(this BinaryReader reader, LinkFactory<T> factory, ExpressionValueHandler<T> expressionHandler, RecordFilter<T> filterRecordFunc = null, BinaryWriter writer = null)
		{
			int version = reader.ReadInt32();
			writer?.Write(version);
			List<string> names = new List<string>();
			short nameCount = reader.ReadInt16();
			writer?.Write(nameCount);
			for (short index = 0; index < nameCount; index++)
			{
				string name = reader.ReadString();
				writer?.Write(name);
				names.Add(name);
			}
			int count = reader.ReadInt32();
			long countPosition = writer?.BaseStream.Position ?? 0L;
			writer?.Write(count);
			int kept = 0;
			for (int i = 0; i < count; i++)
			{
				long recordPosition = writer?.BaseStream.Position ?? 0L;
				int recordVersion = reader.ReadInt32();
				writer?.Write(recordVersion);
				string name = reader.ReadString();
				writer?.Write(name);
				string source = reader.ReadString();
				writer?.Write(source);
				string target = reader.ReadString();
				writer?.Write(target);
				// The record is built from the three strings before its expression values are
				// decoded, because the value handler receives it.
				T record = factory(name, source, target);
				ReadExpressionValues<T>(reader, expressionHandler, names, record, writer);
				bool keep = filterRecordFunc?.Invoke(record) ?? true;
				if (keep)
				{
					yield return record;
				}
				if (!keep && writer != null)
				{
					writer.Seek((int)recordPosition, SeekOrigin.Begin);
				}
				else
				{
					kept++;
				}
			}
			if (writer != null)
			{
				writer.Seek((int)countPosition, SeekOrigin.Begin);
				writer.Write(kept);
			}
		}

		/// <summary>
		/// Skips a header in the ReadLinkRecords layout: version, then the name table, then the
		/// record count, with no timestamp.
		/// </summary>
		public static int ReadHeaderNoStrings(this BinaryReader reader)
		{
			reader.ReadInt32();
			short nameCount = reader.ReadInt16();
			for (short index = 0; index < nameCount; index += 1)
			{
				reader.ReadString();
			}
			return reader.ReadInt32();
		}

		/// <summary>
		/// Reads records that begin with an id string before their times. After the times come
		/// names, owner, type, description, two doubles, a unit code and expression values. There
		/// are no version gates.
		/// </summary>
		public static IEnumerable<T> ReadUnitRecords<T>(this BinaryReader reader, Action<DateTime> dateHandler, UnitFactory<T> factory, ExpressionValueHandler<T> expressionHandler, RecordFilter<T> filterRecordFunc = null, BinaryWriter writer = null)
		{
			int version = reader.ReadInt32();
			writer?.Write(version);
			long headerTicks = reader.ReadInt64();
			writer?.Write(headerTicks);
			DateTime timestamp = DateTime.FromBinary(headerTicks);
			dateHandler?.Invoke(timestamp);
			List<string> names = new List<string>();
			short nameCount = reader.ReadInt16();
			writer?.Write(nameCount);
			for (short index = 0; index < nameCount; index++)
			{
				string name = reader.ReadString();
				writer?.Write(name);
				names.Add(name);
			}
			int count = reader.ReadInt32();
			long countPosition = writer?.BaseStream.Position ?? 0L;
			writer?.Write(count);
			int kept = 0;
			for (int i = 0; i < count; i++)
			{
				long recordPosition = writer?.BaseStream.Position ?? 0L;
				int recordVersion = reader.ReadInt32();
				writer?.Write(recordVersion);
				string id = reader.ReadString();
				writer?.Write(id);
				long ticks = reader.ReadInt64();
				writer?.Write(ticks);
				DateTime start = DateTime.FromBinary(ticks);
				ticks = reader.ReadInt64();
				writer?.Write(ticks);
				DateTime end = DateTime.FromBinary(ticks);
				string name = reader.ReadString();
				writer?.Write(name);
				string displayName = reader.ReadString();
				writer?.Write(displayName);
				string owner = reader.ReadString();
				writer?.Write(owner);
				string type = reader.ReadString();
				writer?.Write(type);
				string description = reader.ReadString();
				writer?.Write(description);
				double firstValue = reader.ReadDouble();
				writer?.Write(firstValue);
				double secondValue = reader.ReadDouble();
				writer?.Write(secondValue);
				// The unit code is always present here and is cast straight to UnitType.
				int unitCode = reader.ReadInt32();
				UnitType unitType = (UnitType)unitCode;
				writer?.Write(unitCode);
				T record = factory(id, start, end, name, displayName, owner, type, description, firstValue, secondValue, unitType);
				ReadExpressionValues<T>(reader, expressionHandler, names, record, writer);
				bool keep = filterRecordFunc?.Invoke(record) ?? true;
				if (keep)
				{
					yield return record;
				}
				if (!keep && writer != null)
				{
					writer.Seek((int)recordPosition, SeekOrigin.Begin);
				}
				else
				{
					kept++;
				}
			}
			if (writer != null)
			{
				writer.Seek((int)countPosition, SeekOrigin.Begin);
				writer.Write(kept);
			}
		}

		/// <summary>
		/// Skips the header of a unit section and returns its record count. It also reads the
		/// timestamp that ReadUnitRecords reads after the version.
		/// </summary>
		public static int ReadHeaderNoStringsB(this BinaryReader reader)
		{
			reader.ReadInt32();
			reader.ReadInt64();
			short nameCount = reader.ReadInt16();
			for (short index = 0; index < nameCount; index += 1)
			{
				reader.ReadString();
			}
			return reader.ReadInt32();
		}

		/// <summary>
		/// Reads the same leading fields as ReadUnitRecords, but with five doubles before the unit
		/// code. Expression values follow for every record.
		/// </summary>
		public static IEnumerable<T> ReadResourceRecords<T>(this BinaryReader reader, Action<DateTime> dateHandler, ResourceFactory<T> factory, ExpressionValueHandler<T> expressionHandler, RecordFilter<T> filterRecordFunc = null, BinaryWriter writer = null)
		{
			int version = reader.ReadInt32();
			writer?.Write(version);
			long headerTicks = reader.ReadInt64();
			writer?.Write(headerTicks);
			DateTime timestamp = DateTime.FromBinary(headerTicks);
			dateHandler?.Invoke(timestamp);
			List<string> names = new List<string>();
			short nameCount = reader.ReadInt16();
			writer?.Write(nameCount);
			for (short index = 0; index < nameCount; index++)
			{
				string name = reader.ReadString();
				writer?.Write(name);
				names.Add(name);
			}
			int count = reader.ReadInt32();
			long countPosition = writer?.BaseStream.Position ?? 0L;
			writer?.Write(count);
			int kept = 0;
			for (int i = 0; i < count; i++)
			{
				long recordPosition = writer?.BaseStream.Position ?? 0L;
				int recordVersion = reader.ReadInt32();
				writer?.Write(recordVersion);
				string id = reader.ReadString();
				writer?.Write(id);
				long ticks = reader.ReadInt64();
				writer?.Write(ticks);
				DateTime start = DateTime.FromBinary(ticks);
				ticks = reader.ReadInt64();
				writer?.Write(ticks);
				DateTime end = DateTime.FromBinary(ticks);
				string name = reader.ReadString();
				writer?.Write(name);
				string displayName = reader.ReadString();
				writer?.Write(displayName);
				string owner = reader.ReadString();
				writer?.Write(owner);
				string type = reader.ReadString();
				writer?.Write(type);
				string description = reader.ReadString();
				writer?.Write(description);
				double firstValue = reader.ReadDouble();
				writer?.Write(firstValue);
				double secondValue = reader.ReadDouble();
				writer?.Write(secondValue);
				double thirdValue = reader.ReadDouble();
				writer?.Write(thirdValue);
				double fourthValue = reader.ReadDouble();
				writer?.Write(fourthValue);
				double fifthValue = reader.ReadDouble();
				writer?.Write(fifthValue);
				int unitCode = reader.ReadInt32();
				UnitType unitType = (UnitType)unitCode;
				writer?.Write(unitCode);
				// The factory receives the five doubles in stored order, followed by the unit
				// type.
				T record = factory(id, start, end, name, displayName, owner, type, description, firstValue, secondValue, thirdValue, fourthValue, fifthValue, unitType);
				ReadExpressionValues<T>(reader, expressionHandler, names, record, writer);
				bool keep = filterRecordFunc?.Invoke(record) ?? true;
				if (keep)
				{
					yield return record;
				}
				if (!keep && writer != null)
				{
					writer.Seek((int)recordPosition, SeekOrigin.Begin);
				}
				else
				{
					kept++;
				}
			}
			if (writer != null)
			{
				writer.Seek((int)countPosition, SeekOrigin.Begin);
				writer.Write(kept);
			}
		}

		/// <summary>
		/// Reads a version, an Int16 count of name strings and then the record count. No timestamp
		/// is read between the version and the names.
		/// </summary>
		public static int ReadHeaderNoStringsC(this BinaryReader reader)
		{
			reader.ReadInt32();
			short nameCount = reader.ReadInt16();
			for (short index = 0; index < nameCount; index += 1)
			{
				reader.ReadString();
			}
			return reader.ReadInt32();
		}

		/// <summary>
		/// Reads records with an id, start, end, names, owner, type, description, an index, three
		/// doubles and a unit code. Expression values follow for every record, and there are no
		/// version gates.
		/// </summary>
		public static IEnumerable<T> ReadRouteRecords<T>(this BinaryReader reader, Action<DateTime> dateHandler, RouteFactory<T> factory, ExpressionValueHandler<T> expressionHandler, RecordFilter<T> filterRecordFunc = null, BinaryWriter writer = null)
		{
			int version = reader.ReadInt32();
			writer?.Write(version);
			long headerTicks = reader.ReadInt64();
			writer?.Write(headerTicks);
			DateTime timestamp = DateTime.FromBinary(headerTicks);
			dateHandler?.Invoke(timestamp);
			List<string> names = new List<string>();
			short nameCount = reader.ReadInt16();
			writer?.Write(nameCount);
			for (short index = 0; index < nameCount; index++)
			{
				string name = reader.ReadString();
				writer?.Write(name);
				names.Add(name);
			}
			int count = reader.ReadInt32();
			long countPosition = writer?.BaseStream.Position ?? 0L;
			writer?.Write(count);
			int kept = 0;
			for (int i = 0; i < count; i++)
			{
				long recordPosition = writer?.BaseStream.Position ?? 0L;
				int recordVersion = reader.ReadInt32();
				writer?.Write(recordVersion);
				string id = reader.ReadString();
				writer?.Write(id);
				long ticks = reader.ReadInt64();
				writer?.Write(ticks);
				DateTime start = DateTime.FromBinary(ticks);
				ticks = reader.ReadInt64();
				writer?.Write(ticks);
				DateTime end = DateTime.FromBinary(ticks);
				string name = reader.ReadString();
				writer?.Write(name);
				string displayName = reader.ReadString();
				writer?.Write(displayName);
				string owner = reader.ReadString();
				writer?.Write(owner);
				string type = reader.ReadString();
				writer?.Write(type);
				string description = reader.ReadString();
				writer?.Write(description);
				// The index sits between the description and the doubles in this layout.
				int index = reader.ReadInt32();
				writer?.Write(index);
				double firstValue = reader.ReadDouble();
				writer?.Write(firstValue);
				double secondValue = reader.ReadDouble();
				writer?.Write(secondValue);
				double thirdValue = reader.ReadDouble();
				writer?.Write(thirdValue);
				int unitCode = reader.ReadInt32();
				UnitType unitType = (UnitType)unitCode;
				writer?.Write(unitCode);
				T record = factory(id, start, end, name, displayName, owner, type, description, index, firstValue, secondValue, thirdValue, unitType);
				ReadExpressionValues<T>(reader, expressionHandler, names, record, writer);
				bool keep = filterRecordFunc?.Invoke(record) ?? true;
				if (keep)
				{
					yield return record;
				}
				if (!keep && writer != null)
				{
					writer.Seek((int)recordPosition, SeekOrigin.Begin);
				}
				else
				{
					kept++;
				}
			}
			if (writer != null)
			{
				writer.Seek((int)countPosition, SeekOrigin.Begin);
				writer.Write(kept);
			}
		}

		/// <summary>
		/// Reads a version, an Int16 count of name strings and then the record count, with no
		/// timestamp between the version and the names.
		/// </summary>
		public static int ReadHeaderNoStringsD(this BinaryReader reader)
		{
			reader.ReadInt32();
			short nameCount = reader.ReadInt16();
			for (short index = 0; index < nameCount; index += 1)
			{
				reader.ReadString();
			}
			return reader.ReadInt32();
		}

		/// <summary>
		/// Called once per ReadSectionRecords enumeration with the header timestamp, or
		/// DateTime.MinValue when the section is older than version 91.
		/// </summary>
		public delegate void TimestampHandler<T>(DateTime timestamp);

		/// <summary>
		/// Called once for each item of a ReadSectionRecords record, after the record is built and
		/// before its rows are read.
		/// </summary>
		public delegate void ItemAddedHandler<T>(T record, DateTime start, DateTime end, string name, string value, int index);

		/// <summary>
		/// Called at most once per record, and only when the record has at least one row. Its
		/// result is passed to every row callback and then to the after-rows callback.
		/// </summary>
		public delegate TList RecordConverter<T, TList>(T record);

		/// <summary>
		/// Receives each decoded expression value. Format selects the populated argument:
		/// doubleValue for doubles, longValue for integer, boolean and long formats, and
		/// stringValue for strings. The unused arguments are NaN, 0 and null.
		/// </summary>
		public delegate void ExpressionValueHandler<T>(T record, string name, ExpressionDataFormat format, double doubleValue, long longValue, string stringValue);

		/// <summary>
		/// Builds a ReadDatedRecords record. Category is empty and display name equals name for
		/// records too old to store them.
		/// </summary>
		public delegate T DateRecordFactory<T>(DateTime start, DateTime end, string name, string displayName, string category, string value, string description, int index);

		/// <summary>
		/// Builds a ReadActivityRecords record. constraintType may already be the split display
		/// form for records older than version 147.
		/// </summary>
		public delegate T ActivityFactory<T>(string name, string displayName, int index, string owner, string resource, string constraintType, string description, string displayDescription, string tag, DateTime start, DateTime end, bool enabled, Color color);

		/// <summary>
		/// Builds a ReadStationRecords record. end equals start before record version 100, and both
		/// optional strings may be null.
		/// </summary>
		public delegate T StationFactory<T>(DateTime start, DateTime end, string name, string displayName, string owner, string type, string description, double firstValue, double secondValue, double thirdValue, UnitType unitType, string stringValue, string displayCategory);

		public delegate T EntityFactory<T>(DateTime time, string name, string category, string owner, string ownerDisplayName, string firstExtra, string secondExtra, int index, string thirdExtra, string fourthExtra, string fifthExtra, double firstValue, double secondValue, double thirdValue);

		public delegate T SchedulerFactory<T>(DateTime start, DateTime end, int index, string name, string displayName, string category, string owner, string resource, string description, string tag, bool enabled);

		public delegate T ZoneFactory<T>(DateTime start, DateTime end, int index, string name, string entityId, string entityName);

		public delegate T UnitFactory<T>(string id, DateTime start, DateTime end, string name, string displayName, string owner, string type, string description, double firstValue, double secondValue, UnitType unitType);

		public delegate T RouteFactory<T>(string id, DateTime start, DateTime end, string name, string displayName, string owner, string type, string description, int index, double firstValue, double secondValue, double thirdValue, UnitType unitType);

		/// <summary>
		/// Builds a ReadSectionRecords record. Fields missing from older records arrive with the
		/// defaults chosen in the reader, such as outlineColor equal to fillColor before version
		/// 122.
		/// </summary>
		public delegate T ActivityRecordFactory<T>(string name, string displayName, string category, string owner, string ownerDisplayName, int index, bool hidden, bool visible, DateTime start, DateTime end, Color fillColor, Color outlineColor, string ownerItemText, double firstValue, double secondValue, double thirdValue, Color color, int style, double fourthValue, DateTime recordTime, string fromResourceList, string recentNodeList, string routingGroup, string seizeLocation, bool active);

		/// <summary>
		/// Called for each name/value row, with the list the converter produced for this record.
		/// </summary>
		public delegate void RecordChildHandler<T, TList>(T record, TList list, string name, int value);

		/// <summary>
		/// Called once after all of a record's rows, and only when there was at least one row.
		/// </summary>
		public delegate void RecordsAddedHandler<T, TList>(T record, TList list);

		/// <summary>
		/// Returns true to keep a record. When a writer is used, a false result also removes the
		/// record from the copy.
		/// </summary>
		public delegate bool RecordFilter<T>(T record);

		public delegate T CounterFactory<T>(DateTime start, DateTime end, string name, string displayName, double firstValue, double secondValue, double thirdValue);

		/// <summary>
		/// Builds a ReadTransferRecords record. Planned and actual times are equal pairs when the
		/// section is older than version 107.
		/// </summary>
		public delegate T TransferFactory<T>(string name, string displayName, string target, string targetDisplayName, int index, string fromText, string toText, DateTime plannedStart, DateTime actualStart, DateTime plannedEnd, DateTime actualEnd, bool flagged, bool enabled, Color sourceColor, Color targetColor);

		public delegate T ConnectorFactory<T>(DateTime time, string name, string from, string to, string type, string description, double value, UnitType unitType);

		/// <summary>
		/// Builds a ReadProbabilityRecords record. Each optional double is null when its presence
		/// flag was false.
		/// </summary>
		public delegate T ProbabilityFactory<T>(DateTime time, string name, string category, string owner, double firstValue, double secondValue, double thirdValue, double fourthValue, double fifthValue, double? firstOptional, double? secondOptional, double? thirdOptional, double? fourthOptional, double? fifthOptional, double lastValue);

		/// <summary>
		/// Used by ReadSchedulerRecords once for each child entry, receiving the parent record and
		/// the child's times and value.
		/// </summary>
		public delegate void ConnectorChildHandler<T>(T record, DateTime start, DateTime end, string value);

		public delegate T LinkFactory<T>(string name, string source, string target);

		/// <summary>
		/// Builds a ReadResourceRecords record, with the five doubles in stored order followed by
		/// the unit type.
		/// </summary>
		public delegate T ResourceFactory<T>(string id, DateTime start, DateTime end, string name, string displayName, string owner, string type, string description, double firstValue, double secondValue, double thirdValue, double fourthValue, double fifthValue, UnitType unitType);
	}
}
