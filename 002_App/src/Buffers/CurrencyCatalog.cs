/*
 * Keeps a fixed catalog of currency descriptors and converts three-letter currency codes to and
 * from a compact integer form. The static constructor runs once: it encodes the base code, then
 * builds a lookup from the installed specific cultures' regions and hands it to every catalog
 * entry. After that the catalog array is only read, by the search, listing and code-list methods.
 * ResolveCurrencyId and GetCurrencyCode reserve 0 for the default-currency label and -1 for "no
 * code", and use the 15-bit letter packing for every other code. CombineCurrencyKey moves such a
 * code into the high 16 bits of a quantity value. TryGetConversionFactor turns a code into a
 * factor using the conversion table of an ICurrencyAware source.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using Dorvetec.DorvetecEnums;
using ComponentExtensions;

namespace Buffers
{
  /// <summary>
  /// An ISO-3 letter code for currency used in exchanges
  /// </summary>
  internal static class CurrencyCatalog
  {
    #region Const

    /// <summary>
    /// The international standard currency code for the U.S. dollar.
    /// </summary>
    public const string BaseCurrencyCode = "USD";



    /// <summary>
    /// The international standard currency code for the U.S. dollar encoded
    /// as an integer for more efficient storage.
    /// </summary>
    public static readonly int BaseCurrencyIndex;



    /// <summary>
    /// The international standard currency code for the default currency encoded
    /// as an integer for more efficient storage
    /// </summary>
    public static readonly int DefaultCurrencyKey;



    /// <summary>
    /// The String displayed to the user for the default currency.
    /// </summary>
    public const string DefaultCurrencyLabel = "Default Currency";

    #endregion //Const

    /// <summary>
    /// Catalog entries, assigned once in the static constructor and never reassigned. FindCurrency,
    /// GetAllCurrencies, GetAvailableCurrencyCodes and IsKnownCurrency all read from it.
    /// </summary>
    private static readonly ColumnDescriptor[] a_Codes;

     /// <summary>
     /// Runs once, before the class is first used. BaseCurrencyIndex must be assigned before
     /// DefaultCurrencyKey, because DefaultCurrencyKey is packed from it.
     /// </summary>
     static CurrencyCatalog()
     {
       // "USD" encodes as (20 << 10) | (18 << 5) | 3 = 20480 + 576 + 3 = 21059, which is widened
       // from short to int.
       BaseCurrencyIndex = EncodeCurrencyCode(BaseCurrencyCode);
       // Packs the base index with a second id of 0 through UnitConversions.PackUnitIds.
       DefaultCurrencyKey = UnitConversions.PackUnitIds(BaseCurrencyIndex, 0);

       //Make the lookup for regions
       var regionMap = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
         .Where(p => p.LCID != 4096)
         .Select(p =>
           {
             // Cultures whose LCID is 4096 have already been dropped; any other culture that
             // RegionInfo rejects becomes null here and is filtered out after the Select.
             try
             {
               // The result is a lookup keyed by ISO currency code, such as "EUR", whose values
               // are the regional symbols. Several regions that share a currency add several
               // values under one key, and a code with no region yields an empty group rather than
               // an error.
               return new RegionInfo(p.LCID);
             }
             catch
             {
               // Returning null here instead of rethrowing keeps one bad culture from aborting the
               // static constructor.
               return null;
             }
           })
         .Where(k => k != null)
         .ToLookup(k => k.ISOCurrencySymbol, k => k.CurrencySymbol);

       //Make the array of currency codes

       a_Codes = new [] {
         new ColumnDescriptor("AED", "United Arab Emirates dirham", regionMap),
         new ColumnDescriptor("AFN", "Afghan afghani", regionMap),
         new ColumnDescriptor("ALL", "Albanian lek", regionMap),
         new ColumnDescriptor("AMD", "Armenian dram", regionMap),
         new ColumnDescriptor("ANG", "Netherlands Antillean guilder", regionMap),
         new ColumnDescriptor("AOA", "Angolan kwanza", regionMap),
         new ColumnDescriptor("ARS", "Argentine peso", regionMap),
         new ColumnDescriptor("AUD", "Australian dollar", regionMap),
         new ColumnDescriptor("AWG", "Aruban florina", regionMap),
         new ColumnDescriptor("AZN", "Azerbaijani manat", regionMap),
         new ColumnDescriptor("BAM", "Bosnia and Herzegovina convertible mark", regionMap),
         new ColumnDescriptor("BBD", "Barbados dollar", regionMap),
         new ColumnDescriptor("BDT", "Bangladeshi taka", regionMap),
         new ColumnDescriptor("BGN", "Bulgarian lev", regionMap),
         new ColumnDescriptor("BHD", "Bahraini dinar", regionMap),
         new ColumnDescriptor("BIF", "Burundian franc", regionMap),
         new ColumnDescriptor("BMD", "Bermudian dollar", regionMap),
         new ColumnDescriptor("BND", "Brunei dollar", regionMap),
         new ColumnDescriptor("BOB", "Boliviano", regionMap),
         new ColumnDescriptor("BOV", "Bolivian Mvdol", regionMap),
         new ColumnDescriptor("BRL", "Brazilian real", regionMap),
         new ColumnDescriptor("BSD", "Bahamian dollar", regionMap),
         new ColumnDescriptor("BTN", "Bhutanese ngultrum", regionMap),
         new ColumnDescriptor("BWP", "Botswana pula", regionMap),
         new ColumnDescriptor("BYR", "Belarusian ruble", regionMap),
         new ColumnDescriptor("BZD", "Belize dollar", regionMap),
         new ColumnDescriptor("CAD", "Canadian dollar", regionMap),
         new ColumnDescriptor("CDF", "Congolese franc", regionMap),
         new ColumnDescriptor("CHE", "WIR Euro", regionMap),
         new ColumnDescriptor("CHF", "Swiss franc", regionMap),
         new ColumnDescriptor("CHW", "WIR Franc", regionMap),
         new ColumnDescriptor("CLF", "Unidad de Fomento", regionMap),
         new ColumnDescriptor("CLP", "Chilean peso", regionMap),
         new ColumnDescriptor("CNY", "Chinese yuan", regionMap),
         new ColumnDescriptor("COP", "Colombian peso", regionMap),
         new ColumnDescriptor("COU", "Unidad de Valor Real", regionMap),
         new ColumnDescriptor("CRC", "Costa Rican colon", regionMap),
         new ColumnDescriptor("CUC", "Cuban convertible peso", regionMap),
         new ColumnDescriptor("CUP", "Cuban peso", regionMap),
         new ColumnDescriptor("CVE", "Cape Verde escudo", regionMap),
         new ColumnDescriptor("CZK", "Czech koruna", regionMap),
         new ColumnDescriptor("DJF", "Djiboutian franc", regionMap),
         new ColumnDescriptor("DKK", "Danish krone", regionMap),
         new ColumnDescriptor("DOP", "Dominican peso", regionMap),
         new ColumnDescriptor("DZD", "Algerian dinar", regionMap),
         new ColumnDescriptor("EGP", "Egyptian pound", regionMap),
         new ColumnDescriptor("ERN", "Eritrean nakfa", regionMap),
         new ColumnDescriptor("ETB", "Ethiopian birr", regionMap),
         new ColumnDescriptor("EUR", "Euro", regionMap),
         new ColumnDescriptor("FJD", "Fiji dollar", regionMap),
         new ColumnDescriptor("FKP", "Falkland Islands pound", regionMap),
         new ColumnDescriptor("GBP", "Pound sterling", regionMap),
         new ColumnDescriptor("GEL", "Georgian lari", regionMap),
         new ColumnDescriptor("GHS", "Ghanaian cedi", regionMap),
         new ColumnDescriptor("GIP", "Gibraltar pound", regionMap),
         new ColumnDescriptor("GMD", "Gambian dalasi", regionMap),
         new ColumnDescriptor("GNF", "Guinean franc", regionMap),
         new ColumnDescriptor("GTQ", "Guatemalan quetzal", regionMap),
         new ColumnDescriptor("GYD", "Guyanese dollar", regionMap),
         new ColumnDescriptor("HKD", "Hong Kong dollar", regionMap),
         new ColumnDescriptor("HNL", "Honduran lempira", regionMap),
         new ColumnDescriptor("HRK", "Croatian kuna", regionMap),
         new ColumnDescriptor("HTG", "Haitian gourde", regionMap),
         new ColumnDescriptor("HUF", "Hungarian forint", regionMap),
         new ColumnDescriptor("IDR", "Indonesian rupiah", regionMap),
         new ColumnDescriptor("ILS", "Israeli new sheqel", regionMap),
         new ColumnDescriptor("INR", "Indian rupee", regionMap),
         new ColumnDescriptor("IQD", "Iraqi dinar", regionMap),
         new ColumnDescriptor("IRR", "Iranian rial", regionMap),
         new ColumnDescriptor("ISK", "Icelandic króna", regionMap),
         new ColumnDescriptor("JMD", "Jamaican dollar", regionMap),
         new ColumnDescriptor("JOD", "Jordanian dinar", regionMap),
         new ColumnDescriptor("JPY", "Japanese yen", regionMap),
         new ColumnDescriptor("KES", "Kenyan shilling", regionMap),
         new ColumnDescriptor("KGS", "Kyrgyzstani som", regionMap),
         new ColumnDescriptor("KHR", "Cambodian riel", regionMap),
         new ColumnDescriptor("KMF", "Comoro franc", regionMap),
         new ColumnDescriptor("KPW", "North Korean won", regionMap),
         new ColumnDescriptor("KRW", "South Korean won", regionMap),
         new ColumnDescriptor("KWD", "Kuwaiti dinar", regionMap),
         new ColumnDescriptor("KYD", "Cayman Islands dollar", regionMap),
         new ColumnDescriptor("KZT", "Kazakhstani tenge", regionMap),
         new ColumnDescriptor("LAK", "Lao kip", regionMap),
         new ColumnDescriptor("LBP", "Lebanese pound", regionMap),
         new ColumnDescriptor("LKR", "Sri Lanka rupee", regionMap),
         new ColumnDescriptor("LRD", "Liberian dollar", regionMap),
         new ColumnDescriptor("LSL", "Lesotho loti", regionMap),
         new ColumnDescriptor("LTL", "Lithuanian litas", regionMap),
         new ColumnDescriptor("LVL", "Latvian lats", regionMap),
         new ColumnDescriptor("LYD", "Libyan dinar", regionMap),
         new ColumnDescriptor("MAD", "Moroccan dirham", regionMap),
         new ColumnDescriptor("MDL", "Moldovan leu", regionMap),
         new ColumnDescriptor("MGA", "Malagasy ariary", regionMap),
         new ColumnDescriptor("MKD", "Macedonian denar", regionMap),
         new ColumnDescriptor("MMK", "Myanma kyat", regionMap),
         new ColumnDescriptor("MNT", "Mongolian tugrik", regionMap),
         new ColumnDescriptor("MOP", "Macanese pataca", regionMap),
         new ColumnDescriptor("MRO", "Mauritanian ouguiya", regionMap),
         new ColumnDescriptor("MUR", "Mauritian rupee", regionMap),
         new ColumnDescriptor("MVR", "Maldivian rufiyaa", regionMap),
         new ColumnDescriptor("MWK", "Malawian kwacha", regionMap),
         new ColumnDescriptor("MXN", "Mexican peso", regionMap),
         new ColumnDescriptor("MXV", "Mexican Unidad de Inversion (UDI)", regionMap),
         new ColumnDescriptor("MYR", "Malaysian ringgit", regionMap),
         new ColumnDescriptor("MZN", "Mozambican metical", regionMap),
         new ColumnDescriptor("NAD", "Namibian dollar", regionMap),
         new ColumnDescriptor("NGN", "Nigerian naira", regionMap),
         new ColumnDescriptor("NIO", "Cordoba oro", regionMap),
         new ColumnDescriptor("NOK", "Norwegian krone", regionMap),
         new ColumnDescriptor("NPR", "Nepalese rupee", regionMap),
         new ColumnDescriptor("NZD", "New Zealand dollar", regionMap),
         new ColumnDescriptor("OMR", "Omani rial", regionMap),
         new ColumnDescriptor("PAB", "Panamanian balboa", regionMap),
         new ColumnDescriptor("PEN", "Peruvian nuevo sol", regionMap),
         new ColumnDescriptor("PGK", "Papua New Guinean kina", regionMap),
         new ColumnDescriptor("PHP", "Philippine peso", regionMap),
         new ColumnDescriptor("PKR", "Pakistani rupee", regionMap),
         new ColumnDescriptor("PLN", "Polish złoty", regionMap),
         new ColumnDescriptor("PYG", "Paraguayan guaraní", regionMap),
         new ColumnDescriptor("QAR", "Qatari rial", regionMap),
         new ColumnDescriptor("RON", "Romanian new leu", regionMap),
         new ColumnDescriptor("RSD", "Serbian dinar", regionMap),
         new ColumnDescriptor("RUB", "Russian rouble", regionMap),
         new ColumnDescriptor("RWF", "Rwandan franc", regionMap),
         new ColumnDescriptor("SAR", "Saudi riyal", regionMap),
         new ColumnDescriptor("SBD", "Solomon Islands dollar", regionMap),
         new ColumnDescriptor("SCR", "Seychelles rupee", regionMap),
         new ColumnDescriptor("SDG", "Sudanese pound", regionMap),
         new ColumnDescriptor("SEK", "Swedish krona/kronor", regionMap),
         new ColumnDescriptor("SGD", "Singapore dollar", regionMap),
         new ColumnDescriptor("SHP", "Saint Helena pound", regionMap),
         new ColumnDescriptor("SLL", "Sierra Leonean leone", regionMap),
         new ColumnDescriptor("SOS", "Somali shilling", regionMap),
         new ColumnDescriptor("SRD", "Surinamese dollar", regionMap),
         new ColumnDescriptor("STD", "São Tomé and Príncipe dobra", regionMap),
         new ColumnDescriptor("SYP", "Syrian pound", regionMap),
         new ColumnDescriptor("SZL", "Lilangeni", regionMap),
         new ColumnDescriptor("THB", "Thai baht", regionMap),
         new ColumnDescriptor("TJS", "Tajikistani somoni", regionMap),
         new ColumnDescriptor("TMT", "Turkmenistani manat", regionMap),
         new ColumnDescriptor("TND", "Tunisian dinar", regionMap),
         new ColumnDescriptor("TOP", "Tongan paʻanga", regionMap),
         new ColumnDescriptor("TRY", "Turkish lira", regionMap),
         new ColumnDescriptor("TTD", "Trinidad and Tobago dollar", regionMap),
         new ColumnDescriptor("TWD", "New Taiwan dollar", regionMap),
         new ColumnDescriptor("TZS", "Tanzanian shilling", regionMap),
         new ColumnDescriptor("UAH", "Ukrainian hryvnia", regionMap),
         new ColumnDescriptor("UGX", "Ugandan shilling", regionMap),
         new ColumnDescriptor(BaseCurrencyCode, "United States dollar", regionMap),
         new ColumnDescriptor("UYI","Uruguay Peso en Unidades Indexadas (URUIURUI)",regionMap),
         new ColumnDescriptor("UYU", "Uruguayan peso", regionMap),
         new ColumnDescriptor("UZS", "Uzbekistan som", regionMap),
         new ColumnDescriptor("VEF", "Venezuelan bolívar fuerte", regionMap),
         new ColumnDescriptor("VND", "Vietnamese đồng", regionMap),
         new ColumnDescriptor("VUV", "Vanuatu vatu", regionMap),
         new ColumnDescriptor("WST", "Samoan tala", regionMap),
         new ColumnDescriptor("YER", "Yemeni rial", regionMap),
         new ColumnDescriptor("ZAR", "South African rand", regionMap),
         new ColumnDescriptor("ZMK", "Zambian kwacha", regionMap),
         new ColumnDescriptor("ZWL", "Zimbabwe dollar", regionMap),
       };
     }

    #region Static

    /// <summary>
    /// Returns the catalog array itself, in declaration order, which is alphabetical by code.
    /// </summary>
    [SpecialName]
    public static IEnumerable<ColumnDescriptor> GetAllCurrencies()
    {
      return a_Codes;
    }
    
    #region Encoding

    /// <summary>
    /// Given a three letter code, all upper case, return the 2-byte
    /// encoded value of the string. If the three-letter code contains
    /// non-alpha characters the function returns -1
    /// </summary>
    /// <param name="p_Code">The code to encode.</param>
    /// <returns>The encoded code. If the code is not valid, -1 is returned.</returns>
    public static short EncodeCurrencyCode(string p_Code)
    {
      // The input must not be null. Any length other than 3 falls through to -1.
      if (p_Code.Length == 3)
      {
        // Upper-casing first means "usd" and "USD" encode to the same value.
        p_Code = p_Code.ToUpperInvariant();

        // After upper-casing, only the ASCII letters A–Z pass, so digits, spaces or accented
        // letters make the result -1.
        if (p_Code.All(k => k >= 'A' && k <= 'Z'))
        {
          //p_Code[0] is in [65,90], if we subtract 65 we get
          //0..25. The 25 takes 5 bits. So if we multiply
          //by 2^5 we don't overlap.

          int a = p_Code[0] - 65;
          // Each letter becomes 0..25, which fits in 5 bits, so the & 0x1F masks below change
          // nothing for valid input.
          int b = p_Code[1] - 65;
          // The three 5-bit fields fill at most bits 0–14: "ZZZ" gives 25600 + 800 + 25 = 26425. A
          // valid code is therefore never negative and can't be confused with -1.
          int c = p_Code[2] - 65;

          //0..25 takes 5 bits. 15 bits / 3 chars = 5bits / char
          return (short)(((a & 0x1F) << (2 * 5)) | 
                         ((b & 0x1F) << (1 * 5)) | 
                         ((c & 0x1F)));
        }
      }

      // -1 is the shared "not a code" value that GetCurrencyCode turns into an empty string.
      return -1;
    }



    /// <summary>
    /// Given an encoded short, return a three-letter string code
    /// </summary>
    /// <param name="p_Decode">The code to decode.</param>
    /// <returns>The three-letter ISO code.</returns>
    private static string DecodeCurrencyCode(short p_Decode)
    {
      //0000 0000 0001 1111
      //0000 0011 1110 0000
      //0111 1100 0000 0000
      
      //0..25 takes 5 bits. 15 bits / 3 chars = 5bits / char
      int a = (((p_Decode & 0x7c00) >> (2 * 5)) & 0x1F);
      // Reverses the packing: bits 10–14 hold the first letter and bits 5–9 the second. For 21059,
      // (21059 & 0x7C00) >> 10 = 20, which gives 'U'.
      int b = (((p_Decode & 0x3E0) >> (1 * 5)) & 0x1F);
      // The low 5 bits hold the third letter; for 21059 that is 3, which gives 'D'.
      int c = (((p_Decode & 0x1f)));

      // Adding 65 maps 0..25 back to 'A'..'Z'. Field values 26–31, which EncodeCurrencyCode never
      // produces, map to characters that come after 'Z'.
      char A = (char)(65 + a);
      char B = (char)(65 + b);
      char C = (char)(65 + c);

      // The result is always three characters long, even for input that was never encoded.
      return new string(new[] { A, B, C });
    }

    #endregion //Encoding



    /// <summary>
    /// Find the currency code matching the input code.
    /// </summary>
    /// <param name="p_Code">The code for which to search.</param>
    /// <returns>The matching code, or null if none found.</returns>
    public static ColumnDescriptor FindCurrency(string p_Code)
    {
      // Linear scan that returns the first entry whose Name matches through
      // StringExtensions.IsSameIgnoreCase, or the default value when nothing matches.
      return a_Codes.FirstOrDefault(p => StringExtensions.IsSameIgnoreCase(p.Name, p_Code));
    }



    /// <summary>
    /// Return the encoded code. If the code is not defined, this method
    /// returns -1.
    /// </summary>
    /// <param name="p_Code">The ISO3 code string.</param>
    /// <returns>The 3-byte code in a single int.</returns>
    public static int ResolveCurrencyId(string p_Code)
    {
      // The full label and the short word "Default" both resolve to 0 before any encoding is
      // tried, so neither of them reaches EncodeCurrencyCode.
      if (StringExtensions.IsSameIgnoreCase(p_Code,DefaultCurrencyLabel) || StringExtensions.IsSameIgnoreCase(p_Code,"Default"))
      {
        return 0;
      }
      else
      {
        // The short result widens to int. An invalid code stays -1, and "USD" gives 21059.
        return EncodeCurrencyCode(p_Code);
      }
    }



    /// <summary>
    /// Return the three-letter code for an encoded value. Returns an empty
    /// string for -1 and the default currency label for 0.
    /// </summary>
    /// <param name="p_Code">The encoded code.</param>
    /// <returns>The ISO3 code string.</returns>
    public static string GetCurrencyCode(int p_Code)
    {
      // The checks run in this order, so -1 and 0 never reach DecodeCurrencyCode.
      if (p_Code == -1)
      {
        return string.Empty;
      }
      else if (p_Code == 0)
      {
        return DefaultCurrencyLabel;
      }
      else
      {
        // The cast keeps only the low 16 bits, so the argument must be a bare code and not a
        // CombineCurrencyKey result, whose code sits in the high bits.
        return DecodeCurrencyCode((short)p_Code);
      }
    }



    /// <summary>
    /// The currency is the high bits, the ormQuantity is the low bits
    /// </summary>
    /// <param name="p_Value">The value with the ormQuantity.</param>
    /// <param name="p_CurrencyCode">The three letter currency code.</param>
    /// <returns>The ormQuantity with the encoded currency information.</returns>
    public static int CombineCurrencyKey(int p_Value, string p_CurrencyCode)
    {
      // Any set bit in the high half, including the sign bit of a negative value, means the value
      // already carries a currency and is returned untouched.
      if ((uint)p_Value >> 16 != 0)
      {
        //Rare Case where a ormQuantity is already a currency.
        return p_Value;
      }

      // "Default" resolves to 0 here, which leaves the high half empty.
      int code = ResolveCurrencyId(p_CurrencyCode);

      // Keeps the low 16 bits of the value and puts the code above them. For value 5 and "USD":
      // 21059 << 16 = 1380122624, and OR 5 gives 1380122629. An unresolvable code (-1) sets all 16
      // high bits.
      return (code << 16) | (p_Value & ((1 << 16) - 1));
    }



    /// <summary>
    /// Produces the units in this dimension.
    /// </summary>
    /// <param name="p_Type">The type of unit.</param>
    /// <param name="p_Conversions">The currency settings.</param>
    /// <param name="p_TableCurrencyFilter">The element filter.</param>
    internal static IEnumerable<string> GetAvailableCurrencyCodes(UnitType p_Type, CurrencySettings p_Conversions, UnitConversions.UnitNameStyle p_TableCurrencyFilter)
    {
      //All the dimensions include USD
      IEnumerable<string> codes = System.Linq.Enumerable.Repeat(BaseCurrencyCode, 1);
      
      //If I have an external currencies factor provided
      if (p_Conversions != null)
      {
        //Prepend it
        IEnumerable<string> vendorCodes = a_Codes.Select(k => k.Name).Where(p => StringExtensions.IsSameIgnoreCase(p_Conversions.DefaultCurrency, p));
        // Adds the settings' default currency only when it names a catalog entry, spelled as the
        // catalog spells it. Distinct drops it again when it is USD.
        codes = codes.Concat(vendorCodes).Distinct();

        // These codes are not checked against the catalog, and Distinct compares them with the
        // default, case-sensitive string equality.
        IEnumerable<string> extendedCodes = p_Conversions.ConversionCurrencies;
        if (extendedCodes != null)
        {
          // The whole chain is deferred, so DefaultCurrency and ConversionCurrencies are read when
          // the caller enumerates the result, not at this point.
          codes = codes.Concat(extendedCodes).Distinct();
        }
      }
      // USD is always first in codes, and it is the only entry when p_Conversions is null.
      if (p_Type == UnitType.Currency)
      {
        var list = System.Linq.Enumerable.Empty<string>();

        // For Currency, the abbreviated style puts the default label in front of the codes, for
        // example "Default Currency", "USD", "EUR".
        if (p_TableCurrencyFilter == UnitConversions.UnitNameStyle.Abbreviated)
        {
          list = System.Linq.Enumerable.Repeat(DefaultCurrencyLabel, 1);
        }

        return list.Concat(codes);
      }
      else if (p_Type == UnitType.CurrencyPerTimeUnit)
      {
        var list = codes;

        // For CurrencyPerTimeUnit, the abbreviated style replaces the codes completely with the
        // single default label.
        if (p_TableCurrencyFilter == UnitConversions.UnitNameStyle.Abbreviated)
        {
          list = System.Linq.Enumerable.Repeat(DefaultCurrencyLabel,1);
        }

        // Each remaining name is expanded through UnitConversions.PerUnitLabels and the results
        // are flattened into one sequence.
        return list.SelectMany(UnitConversions.PerUnitLabels);
      }

      // Any other unit type gets null rather than an empty sequence, so callers must check for it.
      return null;
    }

    #endregion //Static



    /// <param name="p_Code">The code to find.</param>
    /// <param name="p_Url">The source of the currency conversions.</param>
    internal static bool TryGetConversionFactor(int p_Code, ICurrencyAware p_Url, out double value)
    {
      // The out value is 1 on every false path.
      value = 1;

      // A null source and a source without a conversion table both give false.
      ConversionTable currencies = p_Url?.CurrencyConversions;
      if (currencies == null)
      {
        return false;
      }

      if (p_Code == 0)
      {
        // Code 0 means "default". It is replaced by the source's filter default, or stays 0 when
        // any link in that chain is null.
        p_Code = (int?)p_Url?.GetUnitFilter()?.CurrencyFilter?.DefaultCurrencyCode ?? 0;
      }

      // The base currency needs no table entry; it always converts at 1.
      if (p_Code == BaseCurrencyIndex)
      {
        value = 1;
        return true;
      }
      else
      {
        int index = -1;

        int count = 0;
        // Scans in table order, and the break keeps the first entry whose hash equals the code.
        foreach (var currency in currencies.Conversions)
        {
          if (currency.CurrencyInfo.Hash == p_Code)
          {
            index = count;
            break;
          }
          count++;
        }


        // index stays -1 when no entry matched, which falls through to false.
        if (index != -1)
          {
          // The stored factor is inverted: a factor of 0.8 gives 1 / 0.8 = 1.25.
          value = 1 / currencies.Conversions[index].ConversionFactor;
          return true;
        }
      }

      return false;
    }



    /// <summary>
    /// Given a codeString, returns true if it names a
    /// currency defined in the catalog.
    /// </summary>
    /// <param name="p_CodeString"></param>
    public static bool IsKnownCurrency(string p_CodeString)
    {
      // Null, empty and whitespace input return false without searching the catalog.
      if (string.IsNullOrWhiteSpace(p_CodeString))
      {
        return false;
      }

      var info = FindCurrency(p_CodeString);

      // The currency counts as known when the entry returned by FindCurrency has a name.
      return info.Name != null;
    }
  }
}
