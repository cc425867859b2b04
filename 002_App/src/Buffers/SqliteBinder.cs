/*
 * Binds .NET values to SQLite statement parameters through SQLitePCL's raw API, with one method
 * per column kind. Every method binds NULL for null or DBNull. Except in BindText, a string passes
 * through unchanged as text, and any type the method does not recognise is bound as NULL.
 */
using System;
using SQLitePCL;
using System.Diagnostics.Tracing;
using System.Globalization;

namespace Buffers;

internal static class SqliteBinder
{
	/// <summary>
	/// The F specifiers drop trailing zero digits of the fraction, so half a second is written as
	/// .5.
	/// </summary>
	public const string DateTimeFormat = "yyyy\\-MM\\-dd HH\\:mm\\:ss.FFFFFFF";

	public const string NaNText = "NaN";

	/// <summary>
	/// NaN is bound as the text "NaN", and every other double, infinities included, is bound as a
	/// double. A float or int passed here is not a double, so it becomes NULL.
	/// </summary>
	public static void BindDouble(sqlite3_stmt statement, int index, object value)
	{
		if (value == null || value == DBNull.Value)
		{
			raw.sqlite3_bind_null(statement, index);
			return;
		}
		if (!(value is double))
		{
			if (!(value is string text))
			{
				raw.sqlite3_bind_null(statement, index);
				return;
			}
			raw.sqlite3_bind_text(statement, index, text);
			return;
		}
		double val = (double)value;
		if (double.IsNaN(val))
		{
			raw.sqlite3_bind_text(statement, index, "NaN");
		}
		else
		{
			raw.sqlite3_bind_double(statement, index, val);
		}
	}

	/// <summary>
	/// Doubles are bound as doubles except both infinities, which become the text "Infinity", so
	/// negative infinity loses its sign; a short or decimal is bound as NULL.
	/// </summary>
	public static void BindInteger(sqlite3_stmt statement, int index, object value)
	{
		if (value == null || value == DBNull.Value)
		{
			raw.sqlite3_bind_null(statement, index);
			return;
		}
		if (value is int num)
		{
			raw.sqlite3_bind_int(statement, index, num);
			return;
		}
		if (value is long num2)
		{
			raw.sqlite3_bind_int64(statement, index, num2);
			return;
		}
		if (value is double)
		{
			double val = (double)value;
			if (double.IsInfinity(val))
			{
				raw.sqlite3_bind_text(statement, index, "Infinity");
				return;
			}
			raw.sqlite3_bind_double(statement, index, val);
			return;
		}
		if (!(value is string text))
		{
			raw.sqlite3_bind_null(statement, index);
		}
		else
		{
			raw.sqlite3_bind_text(statement, index, text);
		}
	}

	public static void BindBoolean(sqlite3_stmt statement, int index, object value)
	{
		if (value == null || value == DBNull.Value)
		{
			raw.sqlite3_bind_null(statement, index);
			return;
		}
		if (value is bool flag)
		{
			// true is stored as 1 and false as 0.
			raw.sqlite3_bind_int(statement, index, flag ? 1 : 0);
			return;
		}
		if (!(value is string text))
		{
			raw.sqlite3_bind_null(statement, index);
		}
		else
		{
			raw.sqlite3_bind_text(statement, index, text);
		}
	}

	public static void BindDateTime(sqlite3_stmt statement, int index, object value)
	{
		if (value == null || value == DBNull.Value)
		{
			raw.sqlite3_bind_null(statement, index);
			return;
		}
		if (value is DateTime dateTime)
		{
			// The invariant culture keeps the output independent of the current culture; the
			// DateTime's Kind is not written.
			string text = dateTime.ToString("yyyy\\-MM\\-dd HH\\:mm\\:ss.FFFFFFF", CultureInfo.InvariantCulture);
			raw.sqlite3_bind_text(statement, index, text);
			return;
		}
		if (!(value is string text2))
		{
			raw.sqlite3_bind_null(statement, index);
		}
		else
		{
			raw.sqlite3_bind_text(statement, index, text2);
		}
	}

	/// <summary>
	/// Any non-null value is bound as the text from its own ToString, so a double, for example, is
	/// formatted with the current culture.
	/// </summary>
	public static void BindText(sqlite3_stmt statement, int index, object value)
	{
		if (value == null || value == DBNull.Value)
		{
			raw.sqlite3_bind_null(statement, index);
		}
		else
		{
			raw.sqlite3_bind_text(statement, index, value.ToString());
		}
	}
}
