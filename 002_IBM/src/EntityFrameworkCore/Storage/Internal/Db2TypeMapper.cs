/*
 * Maps between CLR property types and Db2 column type names for Entity Framework Core. A fixed set
 * of mapping instances is created as fields, and the constructor indexes them twice: by
 * case-insensitive store type name and by CLR type. The base source uses ParseStoreTypeName to
 * split a name such as "decimal(18, 2)" into a base name plus size, precision and scale.
 * FindRawMapping then tries the store name, then the CLR type, and builds string and byte-array
 * mappings on demand with computed sizes. FindMapping clones the match with the requested facets
 * or falls back to the base source, and ValidateMapping rejects mappings whose store type is still
 * a bare, unsized character or binary name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using IBM.EntityFrameworkCore.Internal;
using IBM.EntityFrameworkCore.Utilities;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage;


namespace IBM.EntityFrameworkCore.Storage.Internal
{
    /// <summary>
    /// Db2 specific type mapper.
    /// </summary>
    public class Db2TypeMapper : RelationalTypeMappingSource
    {
        /// <summary>
        /// Shared mapping instances. Several store-name aliases and CLR types in the constructor
        /// point at the same object, so changing one field changes the result for every key that
        /// refers to it.
        /// </summary>
        private readonly Db2StringTypeMapping _nvarcharmax = new Db2StringTypeMapping("nvarchar(max1)", System.Data.DbType.String, unicode: false, size: null, fixedLength: false);

        /// <summary>
        /// Each of these string mappings is built with unicode set to false, whatever its DbType.
        /// The size passed here is the facet EF reads, independent of the number inside the store
        /// name.
        /// </summary>
        private readonly Db2StringTypeMapping _nvarchar450 = new Db2StringTypeMapping("nvarchar(450)", System.Data.DbType.String, unicode: false, size: 450, fixedLength: false);
        private readonly Db2StringTypeMapping _varcharmax = new Db2StringTypeMapping("varchar(max1)", System.Data.DbType.AnsiString, unicode: false, size: null, fixedLength: false);
        private readonly Db2StringTypeMapping _varchar900 = new Db2StringTypeMapping("varchar(900)", DbType.AnsiString, unicode: false, size: null, fixedLength: false);
        private readonly Db2ByteArrayTypeMapping _varbinarymax = new Db2ByteArrayTypeMapping("varbinary(max)", DbType.Binary, storeTypePostfix: null);
        private readonly Db2ByteArrayTypeMapping _varbinary900 = new Db2ByteArrayTypeMapping("varbinary(900)", DbType.Binary, size: 900, storeTypePostfix: null);
        /// <summary>
        /// Returned for any byte[] property marked as a row version, before any size calculation
        /// runs. It carries a fixed size of 8.
        /// </summary>
        private readonly Db2ByteArrayTypeMapping _rowversion = new Db2ByteArrayTypeMapping("rowversion", DbType.Binary, size: 8, storeTypePostfix: null);
        private readonly IntTypeMapping _int = new IntTypeMapping("int", DbType.Int32);
        private readonly LongTypeMapping _bigint = new LongTypeMapping("bigint", DbType.Int64);
        private readonly BoolTypeMapping _boolean = new Db2BoolTypeMapping("boolean", System.Data.DbType.Boolean);
        /// <summary>
        /// The store name here is "smallint", so a column declared as "bit" is read and written
        /// through a 16-bit short mapping.
        /// </summary>
        private readonly ShortTypeMapping _bit = new ShortTypeMapping("smallint", DbType.Int16);
        /// <summary>
        /// Shared by the "smallint" store key and the short CLR type, so both resolve to this
        /// Db2-specific subclass rather than to the plain mapping above.
        /// </summary>
        private readonly ShortTypeMapping _smallint = new Db2ShortTypeMapping("smallint", DbType.Int16);
        private readonly ByteTypeMapping _byte = new ByteTypeMapping("tinyint", DbType.Byte);
        private readonly Db2StringTypeMapping _nchar = new Db2StringTypeMapping("nchar", System.Data.DbType.StringFixedLength, unicode: false, size: null, fixedLength: false);
        private readonly Db2StringTypeMapping _nvarchar = new Db2StringTypeMapping("nvarchar", System.Data.DbType.String, unicode: false, size: null, fixedLength: false);
        private readonly Db2StringTypeMapping _clob= new Db2StringTypeMapping("clob", System.Data.DbType.String, unicode: false, size: null, fixedLength: false);
        private readonly Db2StringTypeMapping _dbclob = new Db2StringTypeMapping("dbclob", System.Data.DbType.String, unicode: false, size: null, fixedLength: false);
        private readonly Db2StringTypeMapping _graphic = new Db2StringTypeMapping("graphic", System.Data.DbType.String, unicode: false, size: null, fixedLength: false);
        private readonly Db2StringTypeMapping _vargraphic = new Db2StringTypeMapping("vargraphic", System.Data.DbType.String, unicode: false, size: null, fixedLength: false);
        private readonly Db2StringTypeMapping _longvarg = new Db2StringTypeMapping("longvarg", System.Data.DbType.String, unicode: false, size: null, fixedLength: false);
        private readonly Db2StringTypeMapping _longvar = new Db2StringTypeMapping("longvar", System.Data.DbType.StringFixedLength, unicode: false, size: null, fixedLength: false);
        private readonly Db2StringTypeMapping _datalink = new Db2StringTypeMapping("datalink", System.Data.DbType.String, unicode: false, size: null, fixedLength: false);
        private readonly Db2StringTypeMapping _varg = new Db2StringTypeMapping("varg", System.Data.DbType.String, unicode: false, size: null, fixedLength: false);
        private readonly Db2StringTypeMapping _char = new Db2StringTypeMapping("char", System.Data.DbType.AnsiStringFixedLength, unicode: false, size: null, fixedLength: false);
        private readonly Db2StringTypeMapping _varchar = new Db2StringTypeMapping("varchar", System.Data.DbType.AnsiString, unicode: false, size: null, fixedLength: false);
        private readonly Db2ByteArrayTypeMapping _varbinary = new Db2ByteArrayTypeMapping("varbinary", DbType.Binary, storeTypePostfix: null);
        private readonly Db2ByteArrayTypeMapping _varbin = new Db2ByteArrayTypeMapping("varbin", DbType.Binary, storeTypePostfix: null);
        private readonly Db2ByteArrayTypeMapping _binary = new Db2ByteArrayTypeMapping("binary", DbType.Binary, storeTypePostfix: null);
        private readonly Db2ByteArrayTypeMapping _rowid = new Db2ByteArrayTypeMapping("rowid", DbType.Binary, storeTypePostfix: null);
        private readonly Db2ByteArrayTypeMapping _blob = new Db2ByteArrayTypeMapping("blob", DbType.Binary, storeTypePostfix: null);
        private readonly Db2ByteArrayTypeMapping _charforbitdata = new Db2ByteArrayTypeMapping("char for bit data", DbType.Binary, storeTypePostfix: null);
        private readonly Db2ByteArrayTypeMapping _characterforbitdata = new Db2ByteArrayTypeMapping("character for bit data", DbType.Binary, storeTypePostfix: null);
        private readonly Db2ByteArrayTypeMapping _varcharforbitdata = new Db2ByteArrayTypeMapping("varchar for bit data", DbType.Binary, storeTypePostfix: null);
        private readonly Db2DateTimeTypeMapping _datetime = new Db2DateTimeTypeMapping("datetime", System.Data.DbType.DateTime);
        private readonly Db2DateTimeTypeMapping _date = new Db2DateTimeTypeMapping("date", System.Data.DbType.Date);
        /// <summary>
        /// Uses the store name "float", but the constructor also registers it under "double" and
        /// for the CLR double type. A float property with a small size is diverted to _real in
        /// FindRawMapping before this entry is consulted.
        /// </summary>
        private readonly DoubleTypeMapping _double = new Db2DoubleTypeMapping("float");
        private readonly Db2DateTimeOffsetTypeMapping _datetimeoffset = new Db2DateTimeOffsetTypeMapping("datetimeoffset", DbType.DateTimeOffset);
        /// <summary>
        /// The store type for real maps to a single-precision mapping on every target, so float
        /// properties pass the CLR-type check on this entry.
        /// </summary>
        private readonly RelationalTypeMapping _real = new Db2SingleTypeMapping("real");
        /// <summary>
        /// The only mapping for Guid. Both the CLR Guid type and the store name "uniqueidentifier"
        /// resolve to it.
        /// </summary>
        private readonly RelationalTypeMapping _uniqueidentifier = new GuidTypeMapping("uniqueidentifier", DbType.Guid);
        /// <summary>
        /// Precision and scale are fixed in the store name. The "dec", "decimal", "numeric",
        /// "money" and "smallmoney" keys and the CLR decimal type all share this instance.
        /// </summary>
        private readonly DecimalTypeMapping _decimal = new DecimalTypeMapping("decimal(18, 2)", DbType.Decimal);
        /// <summary>
        /// Registered under the "decfloat" store key, so such columns are handled as a decimal with
        /// scale 0.
        /// </summary>
        private readonly DecimalTypeMapping _decfloat = new DecimalTypeMapping("decimal(30, 0)", DbType.Decimal);
        private readonly TimeSpanTypeMapping _time = new Db2TimeSpanTypeMapping("time");
        /// <summary>
        /// The default for CLR DateTime properties. A column declared with the plain store name
        /// "timestamp" resolves instead to _datetime through the store-name dictionary.
        /// </summary>
        private readonly DateTimeTypeMapping _timestamp = new Db2DateTimeTypeMapping("timestamp(6)", System.Data.DbType.DateTime);
        private readonly DateTimeTypeMapping _timestmp = new Db2DateTimeTypeMapping("timestmp", System.Data.DbType.DateTime);
        /// <summary>
        /// Reached through the literal keys "timestamp(max) with time zone" and "timestamp(max)
        /// without time zone". These match on the full store name, before the parentheses are
        /// stripped from the base name.
        /// </summary>
        private readonly DateTimeTypeMapping _timestampmax = new Db2DateTimeTypeMapping("timestamp(max)", System.Data.DbType.DateTime);
        private readonly Db2StringTypeMapping _interval = new Db2StringTypeMapping("interval", System.Data.DbType.String, unicode: false, size: null, fixedLength: false);
        private readonly Db2DateTimeOffsetTypeMapping _timestz = new Db2DateTimeOffsetTypeMapping("timestz", DbType.DateTimeOffset);
        private readonly Db2StringTypeMapping _xml = new Db2StringTypeMapping("xml", System.Data.DbType.String, unicode: false, size: null, fixedLength: false);



        /// <summary>
        /// Store type names that are rejected when no length is given; see ValidateMapping.
        /// </summary>
        private readonly HashSet<string> _disallowedMappings;
        /// <summary>
        /// Looked up first by full store name and then by base name, case-insensitively.
        /// </summary>
        private readonly Dictionary<string, RelationalTypeMapping> _storeTypeMappings;
        /// <summary>
        /// Fallback used when no store name is given or the store name is not found. It is keyed by
        /// exact Type with the default comparer.
        /// </summary>
        private readonly Dictionary<Type, RelationalTypeMapping> _clrTypeMappings;

        /// <summary>
        ///     Initializes a new instance of the <see cref="Db2TypeMapper" /> class.
        /// </summary>
        /// <param name="dependencies"> Parameter object containing dependencies for this type mapper. </param>
        /// <param name="relationalDependencies"> Parameter object containing relational dependencies for this type mapper. </param>
        public Db2TypeMapper(
            [NotNull] TypeMappingSourceDependencies dependencies,
            [NotNull] RelationalTypeMappingSourceDependencies relationalDependencies)
            : base(dependencies, relationalDependencies)
        {
            // Case-insensitive, so "VARCHAR" and "varchar" find the same entry. Many aliases,
            // including the interval and datetime qualifier forms, share one instance. A qualified
            // name such as "interval day(precision) to fraction" can only match through its full
            // spelling, because the parsed base name loses its first parenthesised part.
            _storeTypeMappings = new Dictionary<string, RelationalTypeMapping>(StringComparer.OrdinalIgnoreCase)
            {
                { "bigint", _bigint },
                { "bigserial", _bigint },
                { "serial8", _bigint },
                { "byte", _binary },
                { "binary varying", _varbinary },
                { "binary", _binary },
                { "rowid", _rowid },
                { "bit", _bit },
                { "boolean", _boolean },
                { "char varying", _varchar },
                { "char", _char },
                { "character varying", _varchar },
                { "character", _char },
                { "date", _date },
                { "datetime", _datetime },
                { "datetime2", _datetime },
                { "datetimeoffset", _datetimeoffset },
                { "interval", _interval },
                { "interval day to day", _interval },
                { "interval day to hour", _interval },
                { "interval day to minute", _interval},
                { "interval day to second", _interval},
                { "interval day to fraction", _interval},
                { "interval day(precision) to day", _interval},
                { "interval day(precision) to hour", _interval},
                { "interval day(precision) to minute", _interval},
                { "interval day(precision) to second", _interval},
                { "interval day(precision) to fraction", _interval},
                { "interval day(precision) to fraction(scale)", _interval},
                { "interval hour to hour", _interval},
                { "interval hour to minute", _interval},
                { "interval hour to second", _interval},
                { "interval hour to fraction", _interval},
                { "interval hour(precision) to hour", _interval},
                { "interval hour(precision) to minute", _interval},
                { "interval hour(precision) to second", _interval},
                { "interval hour(precision) to fraction",_interval},
                { "interval hour(precision) to fraction(scale)", _interval},
                { "interval minute to minute", _interval},
                { "interval minute to second", _interval},
                { "interval minute to fraction", _interval},
                { "interval minute(precision) to minute", _interval},
                { "interval minute(precision) to second", _interval},
                { "interval minute(precision) to fraction", _interval},
                { "interval minute(precision) to fraction(scale)", _interval},
                { "interval second to second", _interval},
                { "interval second to fraction", _interval},
                { "interval second(precision) to second", _interval},
                { "interval second(precision) to fraction", _interval},
                { "interval fraction to fraction", _interval},
                { "interval fraction to fraction(scale)", _interval},
                { "interval year to year", _interval},
                { "interval year to month", _interval},
                { "interval year(precision) to year", _interval},
                { "interval year(precision) to month", _interval},
                { "interval month to month", _interval},
                { "interval month(precision) to month", _interval},
                { "datetime year to year", _datetime},
                { "datetime year to month", _datetime},
                { "datetime year to day", _datetime},
                { "datetime year to hour", _datetime},
                { "datetime year to minute", _datetime},
                { "datetime year to second", _datetime},
                { "datetime year to fraction", _datetime},
                { "datetime year to fraction(scale)", _datetime},
                { "datetime month to month", _datetime},
                { "datetime month to day", _datetime},
                { "datetime month to hour", _datetime},
                { "datetime month to minute", _datetime},
                { "datetime month to second", _datetime},
                { "datetime month to fraction", _datetime},
                { "datetime month to fraction(scale)", _datetime},
                { "datetime day to day", _datetime},
                { "datetime day to hour", _datetime},
                { "datetime day to minute", _datetime},
                { "datetime day to second", _datetime},
                { "datetime day to fraction", _datetime},
                { "datetime day to fraction(scale)", _datetime},
                { "datetime hour to hour", _time},
                { "datetime hour to minute", _time},
                { "datetime hour to second", _time},
                { "datetime hour to fraction", _datetime},
                { "datetime hour to fraction(scale)", _datetime},
                { "datetime minute to minute", _time},
                { "datetime minute to second", _time},
                { "datetime minute to fraction", _datetime},
                { "datetime minute to fraction(scale)", _datetime},
                { "datetime second to second", _time},
                { "datetime second to fraction", _datetime},
                { "datetime second to fraction(scale)", _datetime},
                { "datetime fraction to fraction", _datetime},
                { "datetime fraction to fraction(scale)", _datetime},
                { "dec", _decimal },
                { "decimal", _decimal },
                { "image", _varbinary },
                { "int", _int },
                { "int8", _bigint },
                { "serial", _int },
                { "money", _decimal },
                { "national char varying", _nvarchar },
                { "national character varying", _nvarchar },
                { "national character", _nchar },
                { "nchar", _nchar },
                { "ntext", _nvarchar },
                { "numeric", _decimal },
                { "nvarchar", _nvarchar },
                { "real", _real },
                { "rowversion", _rowversion },
                { "smalldatetime", _datetime },
                { "smallint", _smallint },
                { "smallmoney", _decimal },
                { "text", _varchar },
                { "time", _time },
                { "timestamp", _datetime },
                { "tinyint", _byte },
                { "uniqueidentifier", _uniqueidentifier },
                { "varbinary", _varbinary },
                { "varchar", _varchar },
                { "lvarchar",_varchar},
                { "xml", _xml},
                {"integer", _int},
                { "timestamp(max) with time zone", _timestampmax},
                { "timestamp(max) without time zone", _timestampmax},
                {"blob" , _blob},
                {"clob", _clob},
                {"float", _double},
                {"double", _double},
                {"decfloat" , _decfloat},
                {"dbclob", _dbclob},
                {"char for bit data", _charforbitdata},
                {"character for bit data", _characterforbitdata},
                {"varchar for bit data", _varcharforbitdata},
                {"graphic", _graphic},
                {"vargraphic", _vargraphic},
                {"varg", _varg},
                {"varbin", _varbin},
                {"timestz", _timestz},
                {"timestmp", _timestmp},
                {"longvarg", _longvarg},
                {"longvar", _longvar},
                { "datalink", _datalink}
            };

            // Keys must match the property type exactly. A char property resolves to _int, and the
            // clrType check in FindRawMapping compares against the mapping's own ClrType. string
            // and byte[] are absent because FindRawMapping builds those mappings with sizes.
            _clrTypeMappings
                = new Dictionary<Type, RelationalTypeMapping>
                {
                    { typeof(int), _int },
                    { typeof(long), _bigint },
                    { typeof(DateTime), _timestamp },
                    { typeof(Guid), _uniqueidentifier },
                    { typeof(bool), _boolean},
                    { typeof(byte), _byte},
                    { typeof(double), _double},
                    { typeof(DateTimeOffset), _datetimeoffset},
                    { typeof(char), _int},
                    { typeof(short), _smallint},
                    { typeof(float), _real},
                    { typeof(decimal), _decimal},
                    { typeof(TimeSpan), _time},
                };

            // Bare names of sized character and binary types. A mapping whose StoreType equals one
            // of these exactly, ignoring case, fails validation. "varchar" fails, but a sized name
            // such as "varchar(100)" does not match the set.
            _disallowedMappings = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                "binary varying",
                "binary",
                "char varying",
                "char",
                "character varying",
                "character",
                "national char varying",
                "national character varying",
                "national character",
                "nchar",
                "nvarchar",
                "varbinary",
                "varchar"
            };
        }

        /// <inheritdoc />
        protected override void ValidateMapping(CoreTypeMapping mapping, IProperty? property)
        {
            // Only relational mappings are checked, and only by exact (case-insensitive) store
            // type name.
            if (mapping is RelationalTypeMapping relationalMapping
                && _disallowedMappings.Contains(relationalMapping.StoreType))
            {
                // Without a property, the message names only the store type. With one, it also
                // names the property, so the exception can point at the model member.
                if (property == null)
                {
                    throw new ArgumentException(Db2Strings.UnqualifiedDataType(relationalMapping.StoreType));
                }

                throw new ArgumentException(Db2Strings.UnqualifiedDataTypeOnProperty(relationalMapping.StoreType, property.Name));
            }
        }

        /// <inheritdoc />
        protected override RelationalTypeMapping? FindMapping(in RelationalTypeMappingInfo mappingInfo)
            => FindRawMapping(mappingInfo)?.Clone(mappingInfo) ?? base.FindMapping(mappingInfo);

        /// <summary>
        /// Returns an unconfigured shared or newly built mapping, or null. A null result makes
        /// FindMapping defer to the base source.
        /// </summary>
        private RelationalTypeMapping? FindRawMapping(RelationalTypeMappingInfo mappingInfo)
        {
            var clrType = mappingInfo.ClrType;
            var storeTypeName = mappingInfo.StoreTypeName;
            var storeTypeNameBase = mappingInfo.StoreTypeNameBase;

            // Store-name matching takes priority. A CLR type alone is used only when no store name
            // was given or when the store name is not in the dictionary.
            if (storeTypeName != null)
            {
                // A float property declared as "float(n)" or "double precision(n)" with n from 0
                // to 24 gets the single-precision mapping. For example, "float(10)" has base
                // "float" and size 10, so it returns _real. A null size does not satisfy the
                // pattern and falls through to the dictionary.
                if (clrType == typeof(float)
                    && mappingInfo.Size is <= 24
                    && (storeTypeNameBase.Equals("float", StringComparison.OrdinalIgnoreCase)
                        || storeTypeNameBase.Equals("double precision", StringComparison.OrdinalIgnoreCase)))
                {
                    return _real;
                }

                // The full name is tried first, so literal keys containing parentheses win.
                // Otherwise the base name without its first "(...)" is used: "varchar(100)"
                // resolves through "varchar".
                if (_storeTypeMappings.TryGetValue(storeTypeName, out var mapping)
                    || _storeTypeMappings.TryGetValue(storeTypeNameBase, out mapping))
                {
                    // When a CLR type is given, it must equal the mapping's ClrType. For example,
                    // an int property on a "bigint" column returns null here, without trying the
                    // CLR dictionary, and FindMapping falls back to the base source.
                    return (clrType == null || mapping.ClrType == clrType)
                        ? mapping
                        : null;
                }
            }

            if (clrType != null)
            {
                if (_clrTypeMappings.TryGetValue(clrType, out var mapping))
                {
                    return mapping;
                }

                // Strings get a mapping built per request. Ansi applies only when IsUnicode is
                // explicitly false, and fixed length only when IsFixedLength is explicitly true.
                // The base name is "char" or "varchar" in both cases.
                if (clrType == typeof(string))
                {
                    var isAnsi = mappingInfo.IsUnicode == false;
                    var isFixedLength = mappingInfo.IsFixedLength == true;
                    var baseName = isFixedLength ? "char" : "varchar";
                    var maxSpecificSize = isAnsi ? 8000 : 4000;
                    // With no explicit size, keys and indexed columns default to 900 (ansi) or 255
                    // (unicode). Other string columns stay unsized. Example: a unicode key string
                    // with no size becomes "varchar(255)".
                    var size = mappingInfo.Size ?? (mappingInfo.IsKeyOrIndex
                        ? (isAnsi
                            ? 900
                            : 255)
                        : null);
                    // Sizes over 8000 (ansi) or 4000 (unicode) are clamped to that maximum for
                    // fixed length and dropped to null for variable length. A null size compares
                    // false here and stays null. Example: unicode variable length with size 5000
                    // becomes null.
                    size = size > maxSpecificSize
                        ? (isFixedLength ? maxSpecificSize : null)
                        : size;

                    // Ansi strings use AnsiString or AnsiStringFixedLength. Unicode fixed length
                    // uses StringFixedLength, and unicode variable length passes a null DbType.
                    var dbType = isAnsi
                        ? (isFixedLength
                            ? DbType.AnsiStringFixedLength
                            : DbType.AnsiString)
                        : (DbType?)(isFixedLength
                            ? DbType.StringFixedLength
                            : null);

                    // An unsized result takes its length text from Db2GetConnInfo.varcharMaxSize.
                    // A sized one embeds the number, such as "char(10)".
                    return new Db2StringTypeMapping(
                        $"{baseName}({(size == null ? Db2GetConnInfo.varcharMaxSize : size)})",
                        dbType,
                        unicode: !isAnsi,
                        size: size,
                        fixedLength: isFixedLength);
                }

                if (clrType == typeof(byte[]))
                {
                    // The row-version check comes before any size handling, so a row-version
                    // property always gets the shared 8-byte mapping.
                    if (mappingInfo.IsRowVersion == true)
                    {
                        return _rowversion;
                    }

                    // Keys and indexed columns default to 900 bytes. Sizes above 8000 become null,
                    // which puts Db2GetConnInfo.varBinaryMaxSize into the name instead. Example:
                    // fixed length with size 100 gives "binary(100)".
                    var size = mappingInfo.Size ?? (mappingInfo.IsKeyOrIndex ? 900 : null);
                    size = size > 8000 ? null : size;
                    return new Db2ByteArrayTypeMapping(
                        $"{(mappingInfo.IsFixedLength == true ? "binary(" : "varbinary(")}{(size == null ? Db2GetConnInfo.varBinaryMaxSize : size)})",
                        DbType.Binary,
                        size: size);
                }
            }

            // No rule matched, so FindMapping defers to the base source.
            return null;
        }

        /// <inheritdoc />
        protected override string? ParseStoreTypeName(
            [CanBeNull] string? storeTypeName,
            ref bool? unicode,
            ref int? size,
            ref int? precision,
            ref int? scale)
        {
            // All facets are cleared first, so values passed in are discarded. Unicode is never
            // set again, and only what is parsed from the name survives.
            unicode = null;
            size = null;
            precision = null;
            scale = null;

            if (storeTypeName != null)
            {
                // Only the first "(" counts, and it must come after at least one character. A name
                // beginning with "(" is returned unchanged.
                var openParen = storeTypeName.IndexOf("(", StringComparison.Ordinal);
                if (openParen > 0)
                {
                    var closeParen = storeTypeName.IndexOf(")", openParen + 1, StringComparison.Ordinal);
                    if (closeParen > openParen)
                    {
                        // A comma inside the parentheses means precision and scale. For
                        // "decimal(18, 2)", the text "18" becomes precision 18 and " 2" becomes
                        // scale 2, since int.TryParse accepts surrounding whitespace by default.
                        var comma = storeTypeName.IndexOf(",", openParen + 1, StringComparison.Ordinal);
                        if (comma > openParen
                            && comma < closeParen)
                        {
                            if (int.TryParse(storeTypeName.Substring(openParen + 1, comma - openParen - 1), out var parsedPrecision))
                            {
                                precision = parsedPrecision;
                            }

                            if (int.TryParse(storeTypeName.Substring(comma + 1, closeParen - comma - 1), out var parsedScale))
                            {
                                scale = parsedScale;
                            }
                        }
                        else
                        {
                            // A single value sets both size and precision. For example,
                            // "varchar(900)" gives 900 for each. Non-numeric text such as "max"
                            // leaves both null, but the parentheses are still removed.
                            if (int.TryParse(
                                    storeTypeName.Substring(openParen + 1, closeParen - openParen - 1).Trim(),
                                    out var parsedSize))
                            {
                                size = parsedSize;
                                precision = parsedSize;
                            }
                        }

                        // Only the first parenthesised group is removed and the rest is kept.
                        // "timestamp(max) with time zone" becomes "timestamp with time zone", and
                        // "decimal(18, 2)" becomes "decimal".
                        return storeTypeName.Remove(openParen, closeParen - openParen + 1).Trim();
                    }
                }
            }

            // Names without a valid "(...)" pair, and null, are returned as they came in, with
            // every facet left null.
            return storeTypeName;
        }
    }
}
