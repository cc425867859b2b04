/*
 * Declares two plain numbered enums, a record struct with handle, counter and pointer fields, and
 * three [Flags] enums whose members name single bits or fixed combinations. Each type carries a
 * GeneratedCode attribute naming the CsWin32 generator. None of them holds behaviour; their
 * meaning lies in the integer values, so changing a value changes what any code storing or passing
 * the raw integer sees.
 */
namespace Licensing;

/// <summary>
/// Members run from 0 to 121 with no gaps, so any int in that range casts to a named member, and
/// Enum.IsDefined is false only outside it.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
internal enum StatusCode : int
{
    Code0 = 0,
    Code1 = 1,
    Code2 = 2,
    Code3 = 3,
    Code4 = 4,
    Code5 = 5,
    Code6 = 6,
    Code7 = 7,
    Code8 = 8,
    Code9 = 9,
    Code10 = 10,
    Code11 = 11,
    Code12 = 12,
    Code13 = 13,
    Code14 = 14,
    Code15 = 15,
    Code16 = 16,
    Code17 = 17,
    Code18 = 18,
    Code19 = 19,
    Code20 = 20,
    Code21 = 21,
    Code22 = 22,
    Code23 = 23,
    Code24 = 24,
    Code25 = 25,
    Code26 = 26,
    Code27 = 27,
    Code28 = 28,
    Code29 = 29,
    Code30 = 30,
    Code31 = 31,
    Code32 = 32,
    Code33 = 33,
    Code34 = 34,
    Code35 = 35,
    Code36 = 36,
    Code37 = 37,
    Code38 = 38,
    Code39 = 39,
    Code40 = 40,
    Code41 = 41,
    Code42 = 42,
    Code43 = 43,
    Code44 = 44,
    Code45 = 45,
    Code46 = 46,
    Code47 = 47,
    Code48 = 48,
    Code49 = 49,
    Code50 = 50,
    Code51 = 51,
    Code52 = 52,
    Code53 = 53,
    Code54 = 54,
    Code55 = 55,
    Code56 = 56,
    Code57 = 57,
    Code58 = 58,
    Code59 = 59,
    Code60 = 60,
    Code61 = 61,
    Code62 = 62,
    Code63 = 63,
    Code64 = 64,
    Code65 = 65,
    Code66 = 66,
    Code67 = 67,
    Code68 = 68,
    Code69 = 69,
    Code70 = 70,
    Code71 = 71,
    Code72 = 72,
    Code73 = 73,
    Code74 = 74,
    Code75 = 75,
    Code76 = 76,
    Code77 = 77,
    Code78 = 78,
    Code79 = 79,
    Code80 = 80,
    Code81 = 81,
    Code82 = 82,
    Code83 = 83,
    Code84 = 84,
    Code85 = 85,
    Code86 = 86,
    Code87 = 87,
    Code88 = 88,
    Code89 = 89,
    Code90 = 90,
    Code91 = 91,
    Code92 = 92,
    Code93 = 93,
    Code94 = 94,
    Code95 = 95,
    Code96 = 96,
    Code97 = 97,
    Code98 = 98,
    Code99 = 99,
    Code100 = 100,
    Code101 = 101,
    Code102 = 102,
    Code103 = 103,
    Code104 = 104,
    Code105 = 105,
    Code106 = 106,
    Code107 = 107,
    Code108 = 108,
    Code109 = 109,
    Code110 = 110,
    Code111 = 111,
    Code112 = 112,
    Code113 = 113,
    Code114 = 114,
    Code115 = 115,
    Code116 = 116,
    Code117 = 117,
    Code118 = 118,
    Code119 = 119,
    Code120 = 120,
    Code121 = 121
}

/// <summary>
/// Consecutive values 0 through 13; a default-initialized field holds Kind0.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
internal enum NotifyKind : int
{
    Kind0 = 0,
    Kind1 = 1,
    Kind2 = 2,
    Kind3 = 3,
    Kind4 = 4,
    Kind5 = 5,
    Kind6 = 6,
    Kind7 = 7,
    Kind8 = 8,
    Kind9 = 9,
    Kind10 = 10,
    Kind11 = 11,
    Kind12 = 12,
    Kind13 = 13
}

/// <summary>
/// C# lays out struct fields sequentially by default, so the order and types of these fields fix
/// the memory layout; reordering, adding or retyping a field shifts every offset after it. Buffer
/// is a raw byte pointer, so reading it needs an unsafe context, and the struct has no code to free
/// what it points to.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
internal struct ResourceRecord
{
    internal uint Length;
    internal OpaqueHandle Primary;
    internal OpaqueHandle Secondary;
    internal OpaqueHandle Tertiary;
    internal uint Reserved;
    internal uint Attributes;
    internal uint Offset;
    internal uint Capacity;
    internal uint Status;
    internal uint Extra;
    internal uint Count;
    /// <summary>
    /// Typed as OpenModeFlags, so this field holds bit combinations from that enum.
    /// </summary>
    internal OpenModeFlags Owner;
    internal ushort Major;
    internal ushort Minor;
    internal unsafe byte* Buffer;
    internal NativePointer Target;
    internal NativePointer Source;
    internal NativePointer Destination;
}

/// <summary>
/// Several members share a value: Bit17Alias equals Bit17 (0x20000), and Bits3And4Alias equals
/// Bits3And4 (0x18), so Enum.ToString may print either name. Bits3And17 is 0x20008 and
/// Bits3And4And17 is 0x20018. Bits5And17 is 0x200E0, which sets bits 5, 6 and 7 as well as bit 17.
/// </summary>
[global::System.Flags]
[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
internal enum AccessRightsFlags : uint
{
    Bit16 = 0x10000u,
    Bit17 = 0x20000u,
    Bit18 = 0x40000u,
    Bit19 = 0x80000u,
    Bit24 = 0x1000000u,
    Bit0 = 1U << 0,
    Bit1 = 1U << 1,
    Bit2 = 1U << 2,
    Bit3 = 1U << 3,
    Bit4 = 1U << 4,
    Bit5 = 1U << 5,
    Bit6 = 1U << 6,
    Bit7 = 1U << 7,
    Bit8 = 1U << 8,
    Bits3And17 = 0x20008u,
    Bits5And17 = 0x200E0u,
    Bit17Alias = 0x20000u,
    Bits3And4And17 = 0x20018u,
    Bits3And4 = 0x00000018u,
    Bits3And4Alias = 0x00000018u,
    /// <summary>
    /// Evaluates to 0xF01FF, which covers bits 16 to 19 and bits 0 to 8. Bit24 lies outside it, so
    /// masking a value with CombinedMask drops that bit.
    /// </summary>
    CombinedMask = 0x000F0000u | 0x0003u | 0x0004u | 0x0008u | 0x0010u | 0x0020u | 0x0040u | 0x0080u | 0x0100u
}

/// <summary>
/// Members share values in pairs: Option1A and Option1B are 1, Option2A and Option2B are 2,
/// Option4A and Option4B are 4, and Option8A and Option8B are 8. Option3 is Option1A | Option2A.
/// OptionNone is 0, which HasFlag reports as present in every value.
/// </summary>
[global::System.Flags]
[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
internal enum OpenModeFlags : uint
{
    Option2A = 1U << 1,
    Option128 = 1U << 7,
    Option8A = 1U << 3,
    Option16 = 1U << 4,
    Option4A = 1U << 2,
    Option1A = 1U << 0,
    Option64 = 1U << 6,
    Option3 = 0x0003,
    Option2B = 2U,
    Option1B = 1U << 0,
    Option4B = 1U << 2,
    Option8B = 1U << 3,
    OptionNone = 0U
}

/// <summary>
/// Single-bit flags only. FlagHighBit is 1U &lt;&lt; 31 (0x80000000), which fits because the
/// underlying type is uint.
/// </summary>
[global::System.Flags]
[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Windows.CsWin32", "0.3.269+368685089b.RR")]
internal enum CreationFlags : uint
{
    Flag32A = 1U << 5,
    Flag65536 = 1U << 16,
    Flag4 = 1U << 2,
    Flag2 = 1U << 1,
    Flag16 = 1U << 4,
    Flag1 = 1U << 0,
    FlagHighBit = 1U << 31,
    Flag30 = 1U << 30,
    Flag8 = 1U << 3,
    Flag64 = 1U << 6,
    Flag29 = 1U << 29,
    Flag28 = 1U << 28
}
