/*
 * Answers whether a value of one native SQL type converts to another implicitly, only explicitly,
 * or not at all, with a few answers depending on the server's major version. GetConvertType takes
 * the Major number from the Version in the divisor's first part, finds or builds the cached
 * ConvertMap for that number under a lock, and then asks that instance. Each instance fills its
 * two-level dictionary once, in its private constructor, through regsterConversion, and is only
 * read afterwards. The rows guarded by serverVersion <= 8 are the only ones that differ between
 * instances, and pairs never registered fall back to NotAllowed.
 */
using System;
using System.Collections.Generic;
using Quest.Shared.MSSQL.Types;
using Quest.Schema.Common.Interfaces;
using Quest.Schema.MSSQL.Interfaces;

namespace Quest.Schema.MSSQL.Sync.Workers.Sync.SqlTypeConvert
{
    /// <summary>
    /// Each instance holds one complete conversion table for a single major version. The
    /// constructor is private, so instances come only from GetConvertType, which caches them per
    /// major number. Once built, a table is never modified, which lets lookups on it run outside
    /// the static lock. Instances built for majors 7 and 8 hold identical data, as do instances for
    /// 9 and above, because the constructor tests nothing but serverVersion &lt;= 8.
    /// </summary>
    public class ConvertMap
    {
        #region Static
        /// <summary>
        /// Cache of built tables keyed by Version.Major, shared by all threads through the static
        /// field. Every read and write of it happens inside lock (m_maps) in GetConvertType.
        /// Entries are added on the first request for a major number and never removed, so versions
        /// 12.0 and 12.5 both map to key 12 and share one table.
        /// </summary>
        private static readonly Dictionary<int, ConvertMap> m_maps = new Dictionary<int, ConvertMap>();
        #endregion Static

        /// <summary>
        /// Outer key is the source type, inner key is the target type, and the value is the
        /// ConvertType for that direction. The table is directional: (timestamp, char_) and (char_,
        /// timestamp) are two separate entries, holding Implicit and Explicit respectively. It is
        /// written only by regsterConversion while the constructor runs.
        /// </summary>
        private readonly Dictionary<NativeTypes, Dictionary<NativeTypes, ConvertType>> m_map;

        /// <summary>
        /// Registers, for each of 31 source types, an entry for each of the same 31 targets, 961
        /// pairs in all. Where a version test applies, exactly one side of the if/else runs and
        /// both sides name the same targets, so the count is the same for every serverVersion.
        /// Because regsterConversion overwrites on repeat, a pair registered twice would keep its
        /// last value; the rows are grouped by source in #region blocks.
        /// </summary>
        private ConvertMap(int serverVersion)
        {
            // Has to run before the first regsterConversion call, which reads m_map through
            // TryGetValue; with this assignment moved below, that first call would throw
            // NullReferenceException on the null field.
            m_map = new Dictionary<NativeTypes, Dictionary<NativeTypes, ConvertType>>();
            #region binary
            // binary row: Implicit to every target except float_, real, ntext and text, which are
            // NotAllowed; no entry in this row is Explicit. For instance, a lookup of (binary,
            // int_) returns Implicit while (binary, real) returns NotAllowed.
            regsterConversion(NativeTypes.binary, NativeTypes.binary, ConvertType.Implicit);
            regsterConversion(NativeTypes.binary, NativeTypes.varbinary, ConvertType.Implicit);
            regsterConversion(NativeTypes.binary, NativeTypes.char_, ConvertType.Implicit);
            regsterConversion(NativeTypes.binary, NativeTypes.varchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.binary, NativeTypes.nchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.binary, NativeTypes.nvarchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.binary, NativeTypes.datetime, ConvertType.Implicit);
            regsterConversion(NativeTypes.binary, NativeTypes.smalldatetime, ConvertType.Implicit);
            regsterConversion(NativeTypes.binary, NativeTypes.decimal_, ConvertType.Implicit);
            regsterConversion(NativeTypes.binary, NativeTypes.numeric, ConvertType.Implicit);
            // float_ and real are the only numeric targets barred from binary; the decimal,
            // integer and money targets in this row stay Implicit.
            regsterConversion(NativeTypes.binary, NativeTypes.float_, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.binary, NativeTypes.real, ConvertType.NotAllowed);
            // bigint, int_, smallint and tinyint are all Implicit from binary; the table records
            // no check on width, only the pair of types.
            regsterConversion(NativeTypes.binary, NativeTypes.bigint, ConvertType.Implicit);
            regsterConversion(NativeTypes.binary, NativeTypes.int_, ConvertType.Implicit);
            regsterConversion(NativeTypes.binary, NativeTypes.smallint, ConvertType.Implicit);
            regsterConversion(NativeTypes.binary, NativeTypes.tinyint, ConvertType.Implicit);
            regsterConversion(NativeTypes.binary, NativeTypes.money, ConvertType.Implicit);
            regsterConversion(NativeTypes.binary, NativeTypes.smallmoney, ConvertType.Implicit);
            regsterConversion(NativeTypes.binary, NativeTypes.bit, ConvertType.Implicit);
            regsterConversion(NativeTypes.binary, NativeTypes.timestamp, ConvertType.Implicit);
            // uniqueidentifier is Implicit from binary and varbinary, and the uniqueidentifier row
            // records both of them as Implicit targets, so these types convert both ways without
            // Explicit.
            regsterConversion(NativeTypes.binary, NativeTypes.uniqueidentifier, ConvertType.Implicit);
            regsterConversion(NativeTypes.binary, NativeTypes.image, ConvertType.Implicit);
            // ntext and text are barred here although image is Implicit; the varbinary row repeats
            // this split.
            regsterConversion(NativeTypes.binary, NativeTypes.ntext, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.binary, NativeTypes.text, ConvertType.NotAllowed);
            // sql_variant is Implicit from binary, while the sql_variant row records the reverse
            // pair (sql_variant, binary) as Explicit.
            regsterConversion(NativeTypes.binary, NativeTypes.sql_variant, ConvertType.Implicit);
            regsterConversion(NativeTypes.binary, NativeTypes.xml, ConvertType.Implicit);
            regsterConversion(NativeTypes.binary, NativeTypes.nodetype, ConvertType.Implicit);
            regsterConversion(NativeTypes.binary, NativeTypes.date, ConvertType.Implicit);
            regsterConversion(NativeTypes.binary, NativeTypes.time, ConvertType.Implicit);
            regsterConversion(NativeTypes.binary, NativeTypes.datetimeoffset, ConvertType.Implicit);
            regsterConversion(NativeTypes.binary, NativeTypes.datetime2, ConvertType.Implicit);
            #endregion binary
            #region varbinary
            // varbinary row: the same values as the binary row for every target but nodetype,
            // which is NotAllowed here instead of Implicit. So (varbinary, uniqueidentifier)
            // returns Implicit and (varbinary, float_) returns NotAllowed.
            regsterConversion(NativeTypes.varbinary, NativeTypes.binary, ConvertType.Implicit);
            regsterConversion(NativeTypes.varbinary, NativeTypes.varbinary, ConvertType.Implicit);
            regsterConversion(NativeTypes.varbinary, NativeTypes.char_, ConvertType.Implicit);
            regsterConversion(NativeTypes.varbinary, NativeTypes.varchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.varbinary, NativeTypes.nchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.varbinary, NativeTypes.nvarchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.varbinary, NativeTypes.datetime, ConvertType.Implicit);
            regsterConversion(NativeTypes.varbinary, NativeTypes.smalldatetime, ConvertType.Implicit);
            regsterConversion(NativeTypes.varbinary, NativeTypes.decimal_, ConvertType.Implicit);
            regsterConversion(NativeTypes.varbinary, NativeTypes.numeric, ConvertType.Implicit);
            regsterConversion(NativeTypes.varbinary, NativeTypes.float_, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.varbinary, NativeTypes.real, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.varbinary, NativeTypes.bigint, ConvertType.Implicit);
            regsterConversion(NativeTypes.varbinary, NativeTypes.int_, ConvertType.Implicit);
            regsterConversion(NativeTypes.varbinary, NativeTypes.smallint, ConvertType.Implicit);
            regsterConversion(NativeTypes.varbinary, NativeTypes.tinyint, ConvertType.Implicit);
            regsterConversion(NativeTypes.varbinary, NativeTypes.money, ConvertType.Implicit);
            regsterConversion(NativeTypes.varbinary, NativeTypes.smallmoney, ConvertType.Implicit);
            regsterConversion(NativeTypes.varbinary, NativeTypes.bit, ConvertType.Implicit);
            regsterConversion(NativeTypes.varbinary, NativeTypes.timestamp, ConvertType.Implicit);
            regsterConversion(NativeTypes.varbinary, NativeTypes.uniqueidentifier, ConvertType.Implicit);
            regsterConversion(NativeTypes.varbinary, NativeTypes.image, ConvertType.Implicit);
            regsterConversion(NativeTypes.varbinary, NativeTypes.ntext, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.varbinary, NativeTypes.text, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.varbinary, NativeTypes.sql_variant, ConvertType.Implicit);
            regsterConversion(NativeTypes.varbinary, NativeTypes.xml, ConvertType.Implicit);
            regsterConversion(NativeTypes.varbinary, NativeTypes.nodetype, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.varbinary, NativeTypes.date, ConvertType.Implicit);
            regsterConversion(NativeTypes.varbinary, NativeTypes.time, ConvertType.Implicit);
            regsterConversion(NativeTypes.varbinary, NativeTypes.datetimeoffset, ConvertType.Implicit);
            regsterConversion(NativeTypes.varbinary, NativeTypes.datetime2, ConvertType.Implicit);
            #endregion varbinary
            #region char
            // char_ row: Explicit to binary, varbinary and timestamp, NotAllowed only to nodetype,
            // and Implicit to every other target except money and smallmoney, whose value depends
            // on the major version below. The varchar, nchar and nvarchar rows follow the same
            // layout, with the small differences noted at their regions.
            regsterConversion(NativeTypes.char_, NativeTypes.binary, ConvertType.Explicit);
            regsterConversion(NativeTypes.char_, NativeTypes.varbinary, ConvertType.Explicit);
            regsterConversion(NativeTypes.char_, NativeTypes.char_, ConvertType.Implicit);
            regsterConversion(NativeTypes.char_, NativeTypes.varchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.char_, NativeTypes.nchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.char_, NativeTypes.nvarchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.char_, NativeTypes.datetime, ConvertType.Implicit);
            regsterConversion(NativeTypes.char_, NativeTypes.smalldatetime, ConvertType.Implicit);
            // decimal_ and numeric are Implicit from the character types, unlike the Explicit
            // entries that decimal_ and numeric record for each other in their own rows.
            regsterConversion(NativeTypes.char_, NativeTypes.decimal_, ConvertType.Implicit);
            regsterConversion(NativeTypes.char_, NativeTypes.numeric, ConvertType.Implicit);
            // Character sources convert Implicitly to float_ and real even though the binary
            // sources above bar those targets; each pair is set on its own, so the grouping of
            // types does not predict the values.
            regsterConversion(NativeTypes.char_, NativeTypes.float_, ConvertType.Implicit);
            regsterConversion(NativeTypes.char_, NativeTypes.real, ConvertType.Implicit);
            regsterConversion(NativeTypes.char_, NativeTypes.bigint, ConvertType.Implicit);
            regsterConversion(NativeTypes.char_, NativeTypes.int_, ConvertType.Implicit);
            regsterConversion(NativeTypes.char_, NativeTypes.smallint, ConvertType.Implicit);
            regsterConversion(NativeTypes.char_, NativeTypes.tinyint, ConvertType.Implicit);
            // serverVersion is the Major handed in by GetConvertType, so the test sees whole
            // numbers only: a Version of 8.0 or 7.0 takes this branch and records Explicit, while
            // 9.0, 10.0 or any higher major takes the else branch and records Implicit. Both
            // branches register the same two targets, so the pair is present in the map whichever
            // side runs.
            if (serverVersion <= 8)
            {
                regsterConversion(NativeTypes.char_, NativeTypes.money, ConvertType.Explicit);
                regsterConversion(NativeTypes.char_, NativeTypes.smallmoney, ConvertType.Explicit);
            }
            else
            {
                // The else side covers every major above 8 with no upper bound, so a major number
                // such as 20 gets the Implicit value here and in every other version-dependent
                // row.
                regsterConversion(NativeTypes.char_, NativeTypes.money, ConvertType.Implicit);
                regsterConversion(NativeTypes.char_, NativeTypes.smallmoney, ConvertType.Implicit);
            }
            // From here on the char_ row no longer depends on the version; all remaining entries
            // are identical in every instance.
            regsterConversion(NativeTypes.char_, NativeTypes.bit, ConvertType.Implicit);
            // Explicit here, yet the reverse pair (timestamp, char_) is registered Implicit in the
            // timestamp region; callers have to pass source and target in the right order, since
            // swapping them can change the answer.
            regsterConversion(NativeTypes.char_, NativeTypes.timestamp, ConvertType.Explicit);
            // uniqueidentifier accepts Implicit conversion from all four character types, and its
            // own row in turn reaches nothing but the binary and character types, sql_variant and
            // itself.
            regsterConversion(NativeTypes.char_, NativeTypes.uniqueidentifier, ConvertType.Implicit);
            // char_ to image is Implicit, and varchar repeats it, but nchar and nvarchar register
            // image as NotAllowed; the value is set per row, not per target column.
            regsterConversion(NativeTypes.char_, NativeTypes.image, ConvertType.Implicit);
            regsterConversion(NativeTypes.char_, NativeTypes.ntext, ConvertType.Implicit);
            // text and ntext are Implicit targets from char_; going back, the text row records
            // char_ as Implicit and the ntext row records it as Explicit for majors up to 8 and
            // Implicit above.
            regsterConversion(NativeTypes.char_, NativeTypes.text, ConvertType.Implicit);
            // sql_variant accepts char_ Implicitly, while the way back, (sql_variant, char_), is
            // Explicit.
            regsterConversion(NativeTypes.char_, NativeTypes.sql_variant, ConvertType.Implicit);
            // xml is Implicit from every character source, whereas the xml row reaches the
            // character types only Explicitly.
            regsterConversion(NativeTypes.char_, NativeTypes.xml, ConvertType.Implicit);
            // nodetype is NotAllowed from char_, varchar and nchar; among the character sources
            // only nvarchar registers it as Implicit.
            regsterConversion(NativeTypes.char_, NativeTypes.nodetype, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.char_, NativeTypes.date, ConvertType.Implicit);
            regsterConversion(NativeTypes.char_, NativeTypes.time, ConvertType.Implicit);
            regsterConversion(NativeTypes.char_, NativeTypes.datetimeoffset, ConvertType.Implicit);
            regsterConversion(NativeTypes.char_, NativeTypes.datetime2, ConvertType.Implicit);
            #endregion char
            #region varchar
            // varchar row: identical values to the char_ row for every target, including the
            // Explicit entries for binary, varbinary and timestamp and the version branch for
            // money and smallmoney.
            regsterConversion(NativeTypes.varchar, NativeTypes.binary, ConvertType.Explicit);
            regsterConversion(NativeTypes.varchar, NativeTypes.varbinary, ConvertType.Explicit);
            regsterConversion(NativeTypes.varchar, NativeTypes.char_, ConvertType.Implicit);
            regsterConversion(NativeTypes.varchar, NativeTypes.varchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.varchar, NativeTypes.nchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.varchar, NativeTypes.nvarchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.varchar, NativeTypes.datetime, ConvertType.Implicit);
            regsterConversion(NativeTypes.varchar, NativeTypes.smalldatetime, ConvertType.Implicit);
            regsterConversion(NativeTypes.varchar, NativeTypes.decimal_, ConvertType.Implicit);
            regsterConversion(NativeTypes.varchar, NativeTypes.numeric, ConvertType.Implicit);
            regsterConversion(NativeTypes.varchar, NativeTypes.float_, ConvertType.Implicit);
            regsterConversion(NativeTypes.varchar, NativeTypes.real, ConvertType.Implicit);
            regsterConversion(NativeTypes.varchar, NativeTypes.bigint, ConvertType.Implicit);
            regsterConversion(NativeTypes.varchar, NativeTypes.int_, ConvertType.Implicit);
            regsterConversion(NativeTypes.varchar, NativeTypes.smallint, ConvertType.Implicit);
            regsterConversion(NativeTypes.varchar, NativeTypes.tinyint, ConvertType.Implicit);
            // Same version test and values as the char_ row: majors up to 8 record Explicit,
            // higher majors Implicit. For example, GetConvertType with a Version of 8.0 and
            // (varchar, money) returns Explicit; with 11.0 it returns Implicit.
            if (serverVersion <= 8)
            {
                regsterConversion(NativeTypes.varchar, NativeTypes.money, ConvertType.Explicit);
                regsterConversion(NativeTypes.varchar, NativeTypes.smallmoney, ConvertType.Explicit);
            }
            else
            {
                regsterConversion(NativeTypes.varchar, NativeTypes.money, ConvertType.Implicit);
                regsterConversion(NativeTypes.varchar, NativeTypes.smallmoney, ConvertType.Implicit);
            }
            regsterConversion(NativeTypes.varchar, NativeTypes.bit, ConvertType.Implicit);
            regsterConversion(NativeTypes.varchar, NativeTypes.timestamp, ConvertType.Explicit);
            regsterConversion(NativeTypes.varchar, NativeTypes.uniqueidentifier, ConvertType.Implicit);
            regsterConversion(NativeTypes.varchar, NativeTypes.image, ConvertType.Implicit);
            regsterConversion(NativeTypes.varchar, NativeTypes.ntext, ConvertType.Implicit);
            regsterConversion(NativeTypes.varchar, NativeTypes.text, ConvertType.Implicit);
            regsterConversion(NativeTypes.varchar, NativeTypes.sql_variant, ConvertType.Implicit);
            regsterConversion(NativeTypes.varchar, NativeTypes.xml, ConvertType.Implicit);
            regsterConversion(NativeTypes.varchar, NativeTypes.nodetype, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.varchar, NativeTypes.date, ConvertType.Implicit);
            regsterConversion(NativeTypes.varchar, NativeTypes.time, ConvertType.Implicit);
            regsterConversion(NativeTypes.varchar, NativeTypes.datetimeoffset, ConvertType.Implicit);
            regsterConversion(NativeTypes.varchar, NativeTypes.datetime2, ConvertType.Implicit);
            #endregion varchar
            #region nchar
            // nchar row: the char_ row's values except image, which is NotAllowed here rather than
            // Implicit. The money and smallmoney entries again follow the major version.
            regsterConversion(NativeTypes.nchar, NativeTypes.binary, ConvertType.Explicit);
            regsterConversion(NativeTypes.nchar, NativeTypes.varbinary, ConvertType.Explicit);
            regsterConversion(NativeTypes.nchar, NativeTypes.char_, ConvertType.Implicit);
            regsterConversion(NativeTypes.nchar, NativeTypes.varchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.nchar, NativeTypes.nchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.nchar, NativeTypes.nvarchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.nchar, NativeTypes.datetime, ConvertType.Implicit);
            regsterConversion(NativeTypes.nchar, NativeTypes.smalldatetime, ConvertType.Implicit);
            regsterConversion(NativeTypes.nchar, NativeTypes.decimal_, ConvertType.Implicit);
            regsterConversion(NativeTypes.nchar, NativeTypes.numeric, ConvertType.Implicit);
            regsterConversion(NativeTypes.nchar, NativeTypes.float_, ConvertType.Implicit);
            regsterConversion(NativeTypes.nchar, NativeTypes.real, ConvertType.Implicit);
            regsterConversion(NativeTypes.nchar, NativeTypes.bigint, ConvertType.Implicit);
            regsterConversion(NativeTypes.nchar, NativeTypes.int_, ConvertType.Implicit);
            regsterConversion(NativeTypes.nchar, NativeTypes.smallint, ConvertType.Implicit);
            regsterConversion(NativeTypes.nchar, NativeTypes.tinyint, ConvertType.Implicit);
            // Version-dependent pair for nchar, split as in the char_ and varchar rows: a table
            // built for major 8 returns Explicit for (nchar, smallmoney) and one built for major 9
            // returns Implicit.
            if (serverVersion <= 8)
            {
                regsterConversion(NativeTypes.nchar, NativeTypes.money, ConvertType.Explicit);
                regsterConversion(NativeTypes.nchar, NativeTypes.smallmoney, ConvertType.Explicit);
            }
            else
            {
                regsterConversion(NativeTypes.nchar, NativeTypes.money, ConvertType.Implicit);
                regsterConversion(NativeTypes.nchar, NativeTypes.smallmoney, ConvertType.Implicit);
            }
            regsterConversion(NativeTypes.nchar, NativeTypes.bit, ConvertType.Implicit);
            regsterConversion(NativeTypes.nchar, NativeTypes.timestamp, ConvertType.Explicit);
            regsterConversion(NativeTypes.nchar, NativeTypes.uniqueidentifier, ConvertType.Implicit);
            // Unlike char_ and varchar, nchar cannot reach image; a lookup of (nchar, image)
            // returns NotAllowed in every instance.
            regsterConversion(NativeTypes.nchar, NativeTypes.image, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.nchar, NativeTypes.ntext, ConvertType.Implicit);
            regsterConversion(NativeTypes.nchar, NativeTypes.text, ConvertType.Implicit);
            regsterConversion(NativeTypes.nchar, NativeTypes.sql_variant, ConvertType.Implicit);
            regsterConversion(NativeTypes.nchar, NativeTypes.xml, ConvertType.Implicit);
            regsterConversion(NativeTypes.nchar, NativeTypes.nodetype, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.nchar, NativeTypes.date, ConvertType.Implicit);
            regsterConversion(NativeTypes.nchar, NativeTypes.time, ConvertType.Implicit);
            regsterConversion(NativeTypes.nchar, NativeTypes.datetimeoffset, ConvertType.Implicit);
            regsterConversion(NativeTypes.nchar, NativeTypes.datetime2, ConvertType.Implicit);
            #endregion nchar
            #region nvarchar
            // nvarchar row: the nchar row's values except nodetype, which is Implicit here. Of the
            // four character types, nvarchar is therefore the one that is barred from image yet
            // allowed to nodetype.
            regsterConversion(NativeTypes.nvarchar, NativeTypes.binary, ConvertType.Explicit);
            regsterConversion(NativeTypes.nvarchar, NativeTypes.varbinary, ConvertType.Explicit);
            regsterConversion(NativeTypes.nvarchar, NativeTypes.char_, ConvertType.Implicit);
            regsterConversion(NativeTypes.nvarchar, NativeTypes.varchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.nvarchar, NativeTypes.nchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.nvarchar, NativeTypes.nvarchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.nvarchar, NativeTypes.datetime, ConvertType.Implicit);
            regsterConversion(NativeTypes.nvarchar, NativeTypes.smalldatetime, ConvertType.Implicit);
            regsterConversion(NativeTypes.nvarchar, NativeTypes.decimal_, ConvertType.Implicit);
            regsterConversion(NativeTypes.nvarchar, NativeTypes.numeric, ConvertType.Implicit);
            regsterConversion(NativeTypes.nvarchar, NativeTypes.float_, ConvertType.Implicit);
            regsterConversion(NativeTypes.nvarchar, NativeTypes.real, ConvertType.Implicit);
            regsterConversion(NativeTypes.nvarchar, NativeTypes.bigint, ConvertType.Implicit);
            regsterConversion(NativeTypes.nvarchar, NativeTypes.int_, ConvertType.Implicit);
            regsterConversion(NativeTypes.nvarchar, NativeTypes.smallint, ConvertType.Implicit);
            regsterConversion(NativeTypes.nvarchar, NativeTypes.tinyint, ConvertType.Implicit);
            // Last of the four character rows with a version test on money and smallmoney; the
            // money and smallmoney rows further down carry the matching test in the other
            // direction.
            if (serverVersion <= 8)
            {
                regsterConversion(NativeTypes.nvarchar, NativeTypes.money, ConvertType.Explicit);
                regsterConversion(NativeTypes.nvarchar, NativeTypes.smallmoney, ConvertType.Explicit);
            }
            else
            {
                regsterConversion(NativeTypes.nvarchar, NativeTypes.money, ConvertType.Implicit);
                regsterConversion(NativeTypes.nvarchar, NativeTypes.smallmoney, ConvertType.Implicit);
            }
            regsterConversion(NativeTypes.nvarchar, NativeTypes.bit, ConvertType.Implicit);
            regsterConversion(NativeTypes.nvarchar, NativeTypes.timestamp, ConvertType.Explicit);
            regsterConversion(NativeTypes.nvarchar, NativeTypes.uniqueidentifier, ConvertType.Implicit);
            regsterConversion(NativeTypes.nvarchar, NativeTypes.image, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.nvarchar, NativeTypes.ntext, ConvertType.Implicit);
            regsterConversion(NativeTypes.nvarchar, NativeTypes.text, ConvertType.Implicit);
            regsterConversion(NativeTypes.nvarchar, NativeTypes.sql_variant, ConvertType.Implicit);
            regsterConversion(NativeTypes.nvarchar, NativeTypes.xml, ConvertType.Implicit);
            // Only three source rows register nodetype as anything other than NotAllowed: binary,
            // this nvarchar row and xml, each as Implicit.
            regsterConversion(NativeTypes.nvarchar, NativeTypes.nodetype, ConvertType.Implicit);
            regsterConversion(NativeTypes.nvarchar, NativeTypes.date, ConvertType.Implicit);
            regsterConversion(NativeTypes.nvarchar, NativeTypes.time, ConvertType.Implicit);
            regsterConversion(NativeTypes.nvarchar, NativeTypes.datetimeoffset, ConvertType.Implicit);
            regsterConversion(NativeTypes.nvarchar, NativeTypes.datetime2, ConvertType.Implicit);
            #endregion nvarchar
            #region datetime
            // datetime row: Implicit to the character types, to the date and time types and to
            // sql_variant; Explicit to binary, varbinary, every numeric, money and bit target and
            // timestamp; NotAllowed to uniqueidentifier, image, ntext, text, xml and nodetype. For
            // example, (datetime, int_) returns Explicit and (datetime, date) returns Implicit.
            regsterConversion(NativeTypes.datetime, NativeTypes.binary, ConvertType.Explicit);
            regsterConversion(NativeTypes.datetime, NativeTypes.varbinary, ConvertType.Explicit);
            regsterConversion(NativeTypes.datetime, NativeTypes.char_, ConvertType.Implicit);
            regsterConversion(NativeTypes.datetime, NativeTypes.varchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.datetime, NativeTypes.nchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.datetime, NativeTypes.nvarchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.datetime, NativeTypes.datetime, ConvertType.Implicit);
            regsterConversion(NativeTypes.datetime, NativeTypes.smalldatetime, ConvertType.Implicit);
            // Numbers become datetime Implicitly, as the numeric rows record, but datetime becomes
            // a number only Explicitly; the direction of the lookup decides the answer.
            regsterConversion(NativeTypes.datetime, NativeTypes.decimal_, ConvertType.Explicit);
            regsterConversion(NativeTypes.datetime, NativeTypes.numeric, ConvertType.Explicit);
            regsterConversion(NativeTypes.datetime, NativeTypes.float_, ConvertType.Explicit);
            regsterConversion(NativeTypes.datetime, NativeTypes.real, ConvertType.Explicit);
            regsterConversion(NativeTypes.datetime, NativeTypes.bigint, ConvertType.Explicit);
            regsterConversion(NativeTypes.datetime, NativeTypes.int_, ConvertType.Explicit);
            regsterConversion(NativeTypes.datetime, NativeTypes.smallint, ConvertType.Explicit);
            regsterConversion(NativeTypes.datetime, NativeTypes.tinyint, ConvertType.Explicit);
            regsterConversion(NativeTypes.datetime, NativeTypes.money, ConvertType.Explicit);
            regsterConversion(NativeTypes.datetime, NativeTypes.smallmoney, ConvertType.Explicit);
            regsterConversion(NativeTypes.datetime, NativeTypes.bit, ConvertType.Explicit);
            regsterConversion(NativeTypes.datetime, NativeTypes.timestamp, ConvertType.Explicit);
            // The NotAllowed entries in this row run from uniqueidentifier to nodetype, with
            // sql_variant in between left Implicit.
            regsterConversion(NativeTypes.datetime, NativeTypes.uniqueidentifier, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.datetime, NativeTypes.image, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.datetime, NativeTypes.ntext, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.datetime, NativeTypes.text, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.datetime, NativeTypes.sql_variant, ConvertType.Implicit);
            regsterConversion(NativeTypes.datetime, NativeTypes.xml, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.datetime, NativeTypes.nodetype, ConvertType.NotAllowed);
            // datetime reaches date, time, datetimeoffset and datetime2 Implicitly, whereas the
            // date and time rows further down bar conversion between those two.
            regsterConversion(NativeTypes.datetime, NativeTypes.date, ConvertType.Implicit);
            regsterConversion(NativeTypes.datetime, NativeTypes.time, ConvertType.Implicit);
            regsterConversion(NativeTypes.datetime, NativeTypes.datetimeoffset, ConvertType.Implicit);
            regsterConversion(NativeTypes.datetime, NativeTypes.datetime2, ConvertType.Implicit);
            #endregion datetime
            #region smalldatetime
            // smalldatetime row: the same values as the datetime row for every target; the two
            // rows currently hold identical data, pair by pair.
            regsterConversion(NativeTypes.smalldatetime, NativeTypes.binary, ConvertType.Explicit);
            regsterConversion(NativeTypes.smalldatetime, NativeTypes.varbinary, ConvertType.Explicit);
            regsterConversion(NativeTypes.smalldatetime, NativeTypes.char_, ConvertType.Implicit);
            regsterConversion(NativeTypes.smalldatetime, NativeTypes.varchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.smalldatetime, NativeTypes.nchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.smalldatetime, NativeTypes.nvarchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.smalldatetime, NativeTypes.datetime, ConvertType.Implicit);
            regsterConversion(NativeTypes.smalldatetime, NativeTypes.smalldatetime, ConvertType.Implicit);
            regsterConversion(NativeTypes.smalldatetime, NativeTypes.decimal_, ConvertType.Explicit);
            regsterConversion(NativeTypes.smalldatetime, NativeTypes.numeric, ConvertType.Explicit);
            regsterConversion(NativeTypes.smalldatetime, NativeTypes.float_, ConvertType.Explicit);
            regsterConversion(NativeTypes.smalldatetime, NativeTypes.real, ConvertType.Explicit);
            regsterConversion(NativeTypes.smalldatetime, NativeTypes.bigint, ConvertType.Explicit);
            regsterConversion(NativeTypes.smalldatetime, NativeTypes.int_, ConvertType.Explicit);
            regsterConversion(NativeTypes.smalldatetime, NativeTypes.smallint, ConvertType.Explicit);
            regsterConversion(NativeTypes.smalldatetime, NativeTypes.tinyint, ConvertType.Explicit);
            regsterConversion(NativeTypes.smalldatetime, NativeTypes.money, ConvertType.Explicit);
            regsterConversion(NativeTypes.smalldatetime, NativeTypes.smallmoney, ConvertType.Explicit);
            regsterConversion(NativeTypes.smalldatetime, NativeTypes.bit, ConvertType.Explicit);
            regsterConversion(NativeTypes.smalldatetime, NativeTypes.timestamp, ConvertType.Explicit);
            regsterConversion(NativeTypes.smalldatetime, NativeTypes.uniqueidentifier, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.smalldatetime, NativeTypes.image, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.smalldatetime, NativeTypes.ntext, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.smalldatetime, NativeTypes.text, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.smalldatetime, NativeTypes.sql_variant, ConvertType.Implicit);
            regsterConversion(NativeTypes.smalldatetime, NativeTypes.xml, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.smalldatetime, NativeTypes.nodetype, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.smalldatetime, NativeTypes.date, ConvertType.Implicit);
            regsterConversion(NativeTypes.smalldatetime, NativeTypes.time, ConvertType.Implicit);
            regsterConversion(NativeTypes.smalldatetime, NativeTypes.datetimeoffset, ConvertType.Implicit);
            regsterConversion(NativeTypes.smalldatetime, NativeTypes.datetime2, ConvertType.Implicit);
            #endregion smalldatetime
            #region decimal
            // decimal_ row: Implicit to the binary, character, datetime, smalldatetime, floating,
            // integer, money, bit, timestamp and sql_variant targets; Explicit to decimal_ and
            // numeric; NotAllowed to uniqueidentifier, image, ntext, text, xml, nodetype, date,
            // time, datetimeoffset and datetime2.
            regsterConversion(NativeTypes.decimal_, NativeTypes.binary, ConvertType.Implicit);
            regsterConversion(NativeTypes.decimal_, NativeTypes.varbinary, ConvertType.Implicit);
            regsterConversion(NativeTypes.decimal_, NativeTypes.char_, ConvertType.Implicit);
            regsterConversion(NativeTypes.decimal_, NativeTypes.varchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.decimal_, NativeTypes.nchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.decimal_, NativeTypes.nvarchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.decimal_, NativeTypes.datetime, ConvertType.Implicit);
            regsterConversion(NativeTypes.decimal_, NativeTypes.smalldatetime, ConvertType.Implicit);
            // Same-type lookups do not all return Implicit: (decimal_, decimal_) and (decimal_,
            // numeric) return Explicit, as do the same two targets in the numeric row, so callers
            // comparing two decimal_ columns get Explicit back.
            regsterConversion(NativeTypes.decimal_, NativeTypes.decimal_, ConvertType.Explicit);
            regsterConversion(NativeTypes.decimal_, NativeTypes.numeric, ConvertType.Explicit);
            regsterConversion(NativeTypes.decimal_, NativeTypes.float_, ConvertType.Implicit);
            regsterConversion(NativeTypes.decimal_, NativeTypes.real, ConvertType.Implicit);
            regsterConversion(NativeTypes.decimal_, NativeTypes.bigint, ConvertType.Implicit);
            regsterConversion(NativeTypes.decimal_, NativeTypes.int_, ConvertType.Implicit);
            regsterConversion(NativeTypes.decimal_, NativeTypes.smallint, ConvertType.Implicit);
            regsterConversion(NativeTypes.decimal_, NativeTypes.tinyint, ConvertType.Implicit);
            regsterConversion(NativeTypes.decimal_, NativeTypes.money, ConvertType.Implicit);
            regsterConversion(NativeTypes.decimal_, NativeTypes.smallmoney, ConvertType.Implicit);
            regsterConversion(NativeTypes.decimal_, NativeTypes.bit, ConvertType.Implicit);
            // timestamp is Implicit from decimal_ and numeric as from the integer types, and the
            // timestamp row records decimal_ and numeric as Implicit targets as well.
            regsterConversion(NativeTypes.decimal_, NativeTypes.timestamp, ConvertType.Implicit);
            regsterConversion(NativeTypes.decimal_, NativeTypes.uniqueidentifier, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.decimal_, NativeTypes.image, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.decimal_, NativeTypes.ntext, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.decimal_, NativeTypes.text, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.decimal_, NativeTypes.sql_variant, ConvertType.Implicit);
            regsterConversion(NativeTypes.decimal_, NativeTypes.xml, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.decimal_, NativeTypes.nodetype, ConvertType.NotAllowed);
            // decimal_ reaches datetime and smalldatetime Implicitly but none of date, time,
            // datetimeoffset or datetime2; those four return NotAllowed from every numeric, money
            // and bit source.
            regsterConversion(NativeTypes.decimal_, NativeTypes.date, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.decimal_, NativeTypes.time, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.decimal_, NativeTypes.datetimeoffset, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.decimal_, NativeTypes.datetime2, ConvertType.NotAllowed);
            #endregion decimal
            #region numeric
            // numeric row: the same values as the decimal_ row, including Explicit for the
            // decimal_ and numeric targets.
            regsterConversion(NativeTypes.numeric, NativeTypes.binary, ConvertType.Implicit);
            regsterConversion(NativeTypes.numeric, NativeTypes.varbinary, ConvertType.Implicit);
            regsterConversion(NativeTypes.numeric, NativeTypes.char_, ConvertType.Implicit);
            regsterConversion(NativeTypes.numeric, NativeTypes.varchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.numeric, NativeTypes.nchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.numeric, NativeTypes.nvarchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.numeric, NativeTypes.datetime, ConvertType.Implicit);
            regsterConversion(NativeTypes.numeric, NativeTypes.smalldatetime, ConvertType.Implicit);
            regsterConversion(NativeTypes.numeric, NativeTypes.decimal_, ConvertType.Explicit);
            regsterConversion(NativeTypes.numeric, NativeTypes.numeric, ConvertType.Explicit);
            regsterConversion(NativeTypes.numeric, NativeTypes.float_, ConvertType.Implicit);
            regsterConversion(NativeTypes.numeric, NativeTypes.real, ConvertType.Implicit);
            regsterConversion(NativeTypes.numeric, NativeTypes.bigint, ConvertType.Implicit);
            regsterConversion(NativeTypes.numeric, NativeTypes.int_, ConvertType.Implicit);
            regsterConversion(NativeTypes.numeric, NativeTypes.smallint, ConvertType.Implicit);
            regsterConversion(NativeTypes.numeric, NativeTypes.tinyint, ConvertType.Implicit);
            regsterConversion(NativeTypes.numeric, NativeTypes.money, ConvertType.Implicit);
            regsterConversion(NativeTypes.numeric, NativeTypes.smallmoney, ConvertType.Implicit);
            regsterConversion(NativeTypes.numeric, NativeTypes.bit, ConvertType.Implicit);
            regsterConversion(NativeTypes.numeric, NativeTypes.timestamp, ConvertType.Implicit);
            regsterConversion(NativeTypes.numeric, NativeTypes.uniqueidentifier, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.numeric, NativeTypes.image, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.numeric, NativeTypes.ntext, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.numeric, NativeTypes.text, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.numeric, NativeTypes.sql_variant, ConvertType.Implicit);
            regsterConversion(NativeTypes.numeric, NativeTypes.xml, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.numeric, NativeTypes.nodetype, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.numeric, NativeTypes.date, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.numeric, NativeTypes.time, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.numeric, NativeTypes.datetimeoffset, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.numeric, NativeTypes.datetime2, ConvertType.NotAllowed);
            #endregion numeric
            #region float
            // float_ row: Implicit to every binary, character, datetime, smalldatetime, numeric,
            // money and bit target and to sql_variant; NotAllowed to timestamp, uniqueidentifier,
            // image, ntext, text, xml, nodetype, date, time, datetimeoffset and datetime2.
            regsterConversion(NativeTypes.float_, NativeTypes.binary, ConvertType.Implicit);
            regsterConversion(NativeTypes.float_, NativeTypes.varbinary, ConvertType.Implicit);
            regsterConversion(NativeTypes.float_, NativeTypes.char_, ConvertType.Implicit);
            regsterConversion(NativeTypes.float_, NativeTypes.varchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.float_, NativeTypes.nchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.float_, NativeTypes.nvarchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.float_, NativeTypes.datetime, ConvertType.Implicit);
            regsterConversion(NativeTypes.float_, NativeTypes.smalldatetime, ConvertType.Implicit);
            // float_ to decimal_ and numeric is Implicit, so a float-to-decimal lookup is less
            // restrictive than decimal-to-decimal, which is Explicit.
            regsterConversion(NativeTypes.float_, NativeTypes.decimal_, ConvertType.Implicit);
            regsterConversion(NativeTypes.float_, NativeTypes.numeric, ConvertType.Implicit);
            regsterConversion(NativeTypes.float_, NativeTypes.float_, ConvertType.Implicit);
            // float_ and real convert to each other Implicitly in both directions, and each is
            // Implicit to itself.
            regsterConversion(NativeTypes.float_, NativeTypes.real, ConvertType.Implicit);
            regsterConversion(NativeTypes.float_, NativeTypes.bigint, ConvertType.Implicit);
            regsterConversion(NativeTypes.float_, NativeTypes.int_, ConvertType.Implicit);
            regsterConversion(NativeTypes.float_, NativeTypes.smallint, ConvertType.Implicit);
            regsterConversion(NativeTypes.float_, NativeTypes.tinyint, ConvertType.Implicit);
            regsterConversion(NativeTypes.float_, NativeTypes.money, ConvertType.Implicit);
            regsterConversion(NativeTypes.float_, NativeTypes.smallmoney, ConvertType.Implicit);
            regsterConversion(NativeTypes.float_, NativeTypes.bit, ConvertType.Implicit);
            // timestamp is NotAllowed from float_ and real but Implicit from decimal_, numeric,
            // the integer types, money, smallmoney and bit; the timestamp row mirrors this by
            // barring float_ and real as targets.
            regsterConversion(NativeTypes.float_, NativeTypes.timestamp, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.float_, NativeTypes.uniqueidentifier, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.float_, NativeTypes.image, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.float_, NativeTypes.ntext, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.float_, NativeTypes.text, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.float_, NativeTypes.sql_variant, ConvertType.Implicit);
            regsterConversion(NativeTypes.float_, NativeTypes.xml, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.float_, NativeTypes.nodetype, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.float_, NativeTypes.date, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.float_, NativeTypes.time, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.float_, NativeTypes.datetimeoffset, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.float_, NativeTypes.datetime2, ConvertType.NotAllowed);
            #endregion float
            #region real
            // real row: the same values as the float_ row for every target.
            regsterConversion(NativeTypes.real, NativeTypes.binary, ConvertType.Implicit);
            regsterConversion(NativeTypes.real, NativeTypes.varbinary, ConvertType.Implicit);
            regsterConversion(NativeTypes.real, NativeTypes.char_, ConvertType.Implicit);
            regsterConversion(NativeTypes.real, NativeTypes.varchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.real, NativeTypes.nchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.real, NativeTypes.nvarchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.real, NativeTypes.datetime, ConvertType.Implicit);
            regsterConversion(NativeTypes.real, NativeTypes.smalldatetime, ConvertType.Implicit);
            regsterConversion(NativeTypes.real, NativeTypes.decimal_, ConvertType.Implicit);
            regsterConversion(NativeTypes.real, NativeTypes.numeric, ConvertType.Implicit);
            regsterConversion(NativeTypes.real, NativeTypes.float_, ConvertType.Implicit);
            regsterConversion(NativeTypes.real, NativeTypes.real, ConvertType.Implicit);
            regsterConversion(NativeTypes.real, NativeTypes.bigint, ConvertType.Implicit);
            regsterConversion(NativeTypes.real, NativeTypes.int_, ConvertType.Implicit);
            regsterConversion(NativeTypes.real, NativeTypes.smallint, ConvertType.Implicit);
            regsterConversion(NativeTypes.real, NativeTypes.tinyint, ConvertType.Implicit);
            regsterConversion(NativeTypes.real, NativeTypes.money, ConvertType.Implicit);
            regsterConversion(NativeTypes.real, NativeTypes.smallmoney, ConvertType.Implicit);
            regsterConversion(NativeTypes.real, NativeTypes.bit, ConvertType.Implicit);
            regsterConversion(NativeTypes.real, NativeTypes.timestamp, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.real, NativeTypes.uniqueidentifier, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.real, NativeTypes.image, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.real, NativeTypes.ntext, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.real, NativeTypes.text, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.real, NativeTypes.sql_variant, ConvertType.Implicit);
            regsterConversion(NativeTypes.real, NativeTypes.xml, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.real, NativeTypes.nodetype, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.real, NativeTypes.date, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.real, NativeTypes.time, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.real, NativeTypes.datetimeoffset, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.real, NativeTypes.datetime2, ConvertType.NotAllowed);
            #endregion real
            #region bigint
            // bigint row: Implicit to every binary, character, datetime, smalldatetime, numeric,
            // floating, integer, money, bit, timestamp and sql_variant target; NotAllowed to
            // uniqueidentifier, image, ntext, text, xml, nodetype, date, time, datetimeoffset and
            // datetime2. It has no Explicit entries, and the int_, smallint, tinyint and bit rows
            // repeat these values exactly.
            regsterConversion(NativeTypes.bigint, NativeTypes.binary, ConvertType.Implicit);
            regsterConversion(NativeTypes.bigint, NativeTypes.varbinary, ConvertType.Implicit);
            regsterConversion(NativeTypes.bigint, NativeTypes.char_, ConvertType.Implicit);
            regsterConversion(NativeTypes.bigint, NativeTypes.varchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.bigint, NativeTypes.nchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.bigint, NativeTypes.nvarchar, ConvertType.Implicit);
            // Integer to datetime is Implicit, whereas the reverse pair (datetime, bigint) is
            // Explicit.
            regsterConversion(NativeTypes.bigint, NativeTypes.datetime, ConvertType.Implicit);
            regsterConversion(NativeTypes.bigint, NativeTypes.smalldatetime, ConvertType.Implicit);
            regsterConversion(NativeTypes.bigint, NativeTypes.decimal_, ConvertType.Implicit);
            regsterConversion(NativeTypes.bigint, NativeTypes.numeric, ConvertType.Implicit);
            regsterConversion(NativeTypes.bigint, NativeTypes.float_, ConvertType.Implicit);
            regsterConversion(NativeTypes.bigint, NativeTypes.real, ConvertType.Implicit);
            regsterConversion(NativeTypes.bigint, NativeTypes.bigint, ConvertType.Implicit);
            regsterConversion(NativeTypes.bigint, NativeTypes.int_, ConvertType.Implicit);
            regsterConversion(NativeTypes.bigint, NativeTypes.smallint, ConvertType.Implicit);
            regsterConversion(NativeTypes.bigint, NativeTypes.tinyint, ConvertType.Implicit);
            regsterConversion(NativeTypes.bigint, NativeTypes.money, ConvertType.Implicit);
            regsterConversion(NativeTypes.bigint, NativeTypes.smallmoney, ConvertType.Implicit);
            regsterConversion(NativeTypes.bigint, NativeTypes.bit, ConvertType.Implicit);
            // timestamp is Implicit from every integer source; together with the timestamp row's
            // Implicit integer targets, the integers and timestamp convert both ways without
            // Explicit.
            regsterConversion(NativeTypes.bigint, NativeTypes.timestamp, ConvertType.Implicit);
            regsterConversion(NativeTypes.bigint, NativeTypes.uniqueidentifier, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.bigint, NativeTypes.image, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.bigint, NativeTypes.ntext, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.bigint, NativeTypes.text, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.bigint, NativeTypes.sql_variant, ConvertType.Implicit);
            regsterConversion(NativeTypes.bigint, NativeTypes.xml, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.bigint, NativeTypes.nodetype, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.bigint, NativeTypes.date, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.bigint, NativeTypes.time, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.bigint, NativeTypes.datetimeoffset, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.bigint, NativeTypes.datetime2, ConvertType.NotAllowed);
            #endregion bigint
            #region int
            // int_ row: the same values as bigint. Narrowing pairs such as (int_, tinyint) are
            // still recorded as Implicit; the table holds no notion of value range.
            regsterConversion(NativeTypes.int_, NativeTypes.binary, ConvertType.Implicit);
            regsterConversion(NativeTypes.int_, NativeTypes.varbinary, ConvertType.Implicit);
            regsterConversion(NativeTypes.int_, NativeTypes.char_, ConvertType.Implicit);
            regsterConversion(NativeTypes.int_, NativeTypes.varchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.int_, NativeTypes.nchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.int_, NativeTypes.nvarchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.int_, NativeTypes.datetime, ConvertType.Implicit);
            regsterConversion(NativeTypes.int_, NativeTypes.smalldatetime, ConvertType.Implicit);
            regsterConversion(NativeTypes.int_, NativeTypes.decimal_, ConvertType.Implicit);
            regsterConversion(NativeTypes.int_, NativeTypes.numeric, ConvertType.Implicit);
            regsterConversion(NativeTypes.int_, NativeTypes.float_, ConvertType.Implicit);
            regsterConversion(NativeTypes.int_, NativeTypes.real, ConvertType.Implicit);
            regsterConversion(NativeTypes.int_, NativeTypes.bigint, ConvertType.Implicit);
            regsterConversion(NativeTypes.int_, NativeTypes.int_, ConvertType.Implicit);
            regsterConversion(NativeTypes.int_, NativeTypes.smallint, ConvertType.Implicit);
            regsterConversion(NativeTypes.int_, NativeTypes.tinyint, ConvertType.Implicit);
            regsterConversion(NativeTypes.int_, NativeTypes.money, ConvertType.Implicit);
            regsterConversion(NativeTypes.int_, NativeTypes.smallmoney, ConvertType.Implicit);
            regsterConversion(NativeTypes.int_, NativeTypes.bit, ConvertType.Implicit);
            regsterConversion(NativeTypes.int_, NativeTypes.timestamp, ConvertType.Implicit);
            regsterConversion(NativeTypes.int_, NativeTypes.uniqueidentifier, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.int_, NativeTypes.image, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.int_, NativeTypes.ntext, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.int_, NativeTypes.text, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.int_, NativeTypes.sql_variant, ConvertType.Implicit);
            regsterConversion(NativeTypes.int_, NativeTypes.xml, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.int_, NativeTypes.nodetype, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.int_, NativeTypes.date, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.int_, NativeTypes.time, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.int_, NativeTypes.datetimeoffset, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.int_, NativeTypes.datetime2, ConvertType.NotAllowed);
            #endregion int
            #region smallint
            // smallint row: the same values as the bigint and int_ rows.
            regsterConversion(NativeTypes.smallint, NativeTypes.binary, ConvertType.Implicit);
            regsterConversion(NativeTypes.smallint, NativeTypes.varbinary, ConvertType.Implicit);
            regsterConversion(NativeTypes.smallint, NativeTypes.char_, ConvertType.Implicit);
            regsterConversion(NativeTypes.smallint, NativeTypes.varchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.smallint, NativeTypes.nchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.smallint, NativeTypes.nvarchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.smallint, NativeTypes.datetime, ConvertType.Implicit);
            regsterConversion(NativeTypes.smallint, NativeTypes.smalldatetime, ConvertType.Implicit);
            regsterConversion(NativeTypes.smallint, NativeTypes.decimal_, ConvertType.Implicit);
            regsterConversion(NativeTypes.smallint, NativeTypes.numeric, ConvertType.Implicit);
            regsterConversion(NativeTypes.smallint, NativeTypes.float_, ConvertType.Implicit);
            regsterConversion(NativeTypes.smallint, NativeTypes.real, ConvertType.Implicit);
            regsterConversion(NativeTypes.smallint, NativeTypes.bigint, ConvertType.Implicit);
            regsterConversion(NativeTypes.smallint, NativeTypes.int_, ConvertType.Implicit);
            regsterConversion(NativeTypes.smallint, NativeTypes.smallint, ConvertType.Implicit);
            regsterConversion(NativeTypes.smallint, NativeTypes.tinyint, ConvertType.Implicit);
            regsterConversion(NativeTypes.smallint, NativeTypes.money, ConvertType.Implicit);
            regsterConversion(NativeTypes.smallint, NativeTypes.smallmoney, ConvertType.Implicit);
            regsterConversion(NativeTypes.smallint, NativeTypes.bit, ConvertType.Implicit);
            regsterConversion(NativeTypes.smallint, NativeTypes.timestamp, ConvertType.Implicit);
            regsterConversion(NativeTypes.smallint, NativeTypes.uniqueidentifier, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.smallint, NativeTypes.image, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.smallint, NativeTypes.ntext, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.smallint, NativeTypes.text, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.smallint, NativeTypes.sql_variant, ConvertType.Implicit);
            regsterConversion(NativeTypes.smallint, NativeTypes.xml, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.smallint, NativeTypes.nodetype, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.smallint, NativeTypes.date, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.smallint, NativeTypes.time, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.smallint, NativeTypes.datetimeoffset, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.smallint, NativeTypes.datetime2, ConvertType.NotAllowed);
            #endregion smallint
            #region tinyint
            // tinyint row: the same values as the other integer rows; widening and narrowing
            // targets alike are Implicit.
            regsterConversion(NativeTypes.tinyint, NativeTypes.binary, ConvertType.Implicit);
            regsterConversion(NativeTypes.tinyint, NativeTypes.varbinary, ConvertType.Implicit);
            regsterConversion(NativeTypes.tinyint, NativeTypes.char_, ConvertType.Implicit);
            regsterConversion(NativeTypes.tinyint, NativeTypes.varchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.tinyint, NativeTypes.nchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.tinyint, NativeTypes.nvarchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.tinyint, NativeTypes.datetime, ConvertType.Implicit);
            regsterConversion(NativeTypes.tinyint, NativeTypes.smalldatetime, ConvertType.Implicit);
            regsterConversion(NativeTypes.tinyint, NativeTypes.decimal_, ConvertType.Implicit);
            regsterConversion(NativeTypes.tinyint, NativeTypes.numeric, ConvertType.Implicit);
            regsterConversion(NativeTypes.tinyint, NativeTypes.float_, ConvertType.Implicit);
            regsterConversion(NativeTypes.tinyint, NativeTypes.real, ConvertType.Implicit);
            regsterConversion(NativeTypes.tinyint, NativeTypes.bigint, ConvertType.Implicit);
            regsterConversion(NativeTypes.tinyint, NativeTypes.int_, ConvertType.Implicit);
            regsterConversion(NativeTypes.tinyint, NativeTypes.smallint, ConvertType.Implicit);
            regsterConversion(NativeTypes.tinyint, NativeTypes.tinyint, ConvertType.Implicit);
            regsterConversion(NativeTypes.tinyint, NativeTypes.money, ConvertType.Implicit);
            regsterConversion(NativeTypes.tinyint, NativeTypes.smallmoney, ConvertType.Implicit);
            regsterConversion(NativeTypes.tinyint, NativeTypes.bit, ConvertType.Implicit);
            regsterConversion(NativeTypes.tinyint, NativeTypes.timestamp, ConvertType.Implicit);
            regsterConversion(NativeTypes.tinyint, NativeTypes.uniqueidentifier, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.tinyint, NativeTypes.image, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.tinyint, NativeTypes.ntext, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.tinyint, NativeTypes.text, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.tinyint, NativeTypes.sql_variant, ConvertType.Implicit);
            regsterConversion(NativeTypes.tinyint, NativeTypes.xml, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.tinyint, NativeTypes.nodetype, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.tinyint, NativeTypes.date, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.tinyint, NativeTypes.time, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.tinyint, NativeTypes.datetimeoffset, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.tinyint, NativeTypes.datetime2, ConvertType.NotAllowed);
            #endregion tinyint
            #region money
            // money row: like the integer rows except the four character targets, whose value
            // depends on the major version. Together with the character rows' money entries, money
            // and the character types convert in both directions Explicitly at majors up to 8 and
            // Implicitly above.
            regsterConversion(NativeTypes.money, NativeTypes.binary, ConvertType.Implicit);
            regsterConversion(NativeTypes.money, NativeTypes.varbinary, ConvertType.Implicit);
            // Four pairs switch here rather than two: char_, varchar, nchar and nvarchar. With a
            // Version of 7.0, (money, nvarchar) returns Explicit; with 15.0 it returns Implicit.
            if (serverVersion <= 8)
            {
                regsterConversion(NativeTypes.money, NativeTypes.char_, ConvertType.Explicit);
                regsterConversion(NativeTypes.money, NativeTypes.varchar, ConvertType.Explicit);
                regsterConversion(NativeTypes.money, NativeTypes.nchar, ConvertType.Explicit);
                regsterConversion(NativeTypes.money, NativeTypes.nvarchar, ConvertType.Explicit);
            }
            else
            {
                regsterConversion(NativeTypes.money, NativeTypes.char_, ConvertType.Implicit);
                regsterConversion(NativeTypes.money, NativeTypes.varchar, ConvertType.Implicit);
                regsterConversion(NativeTypes.money, NativeTypes.nchar, ConvertType.Implicit);
                regsterConversion(NativeTypes.money, NativeTypes.nvarchar, ConvertType.Implicit);
            }
            // The remaining money entries do not depend on the version and match the bigint row
            // target by target.
            regsterConversion(NativeTypes.money, NativeTypes.datetime, ConvertType.Implicit);
            regsterConversion(NativeTypes.money, NativeTypes.smalldatetime, ConvertType.Implicit);
            regsterConversion(NativeTypes.money, NativeTypes.decimal_, ConvertType.Implicit);
            regsterConversion(NativeTypes.money, NativeTypes.numeric, ConvertType.Implicit);
            regsterConversion(NativeTypes.money, NativeTypes.float_, ConvertType.Implicit);
            regsterConversion(NativeTypes.money, NativeTypes.real, ConvertType.Implicit);
            regsterConversion(NativeTypes.money, NativeTypes.bigint, ConvertType.Implicit);
            regsterConversion(NativeTypes.money, NativeTypes.int_, ConvertType.Implicit);
            regsterConversion(NativeTypes.money, NativeTypes.smallint, ConvertType.Implicit);
            regsterConversion(NativeTypes.money, NativeTypes.tinyint, ConvertType.Implicit);
            regsterConversion(NativeTypes.money, NativeTypes.money, ConvertType.Implicit);
            // money and smallmoney convert to each other Implicitly, and neither direction depends
            // on the version.
            regsterConversion(NativeTypes.money, NativeTypes.smallmoney, ConvertType.Implicit);
            regsterConversion(NativeTypes.money, NativeTypes.bit, ConvertType.Implicit);
            regsterConversion(NativeTypes.money, NativeTypes.timestamp, ConvertType.Implicit);
            regsterConversion(NativeTypes.money, NativeTypes.uniqueidentifier, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.money, NativeTypes.image, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.money, NativeTypes.ntext, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.money, NativeTypes.text, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.money, NativeTypes.sql_variant, ConvertType.Implicit);
            regsterConversion(NativeTypes.money, NativeTypes.xml, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.money, NativeTypes.nodetype, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.money, NativeTypes.date, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.money, NativeTypes.time, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.money, NativeTypes.datetimeoffset, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.money, NativeTypes.datetime2, ConvertType.NotAllowed);
            #endregion money
            #region smallmoney
            // smallmoney row: the same values as the money row, including the version branch on
            // the four character targets.
            regsterConversion(NativeTypes.smallmoney, NativeTypes.binary, ConvertType.Implicit);
            regsterConversion(NativeTypes.smallmoney, NativeTypes.varbinary, ConvertType.Implicit);
            // Same test as the money row; because serverVersion is the integer Major, a Version
            // such as 8.5 still counts as 8 and takes the Explicit side.
            if (serverVersion <= 8)
            {
                regsterConversion(NativeTypes.smallmoney, NativeTypes.char_, ConvertType.Explicit);
                regsterConversion(NativeTypes.smallmoney, NativeTypes.varchar, ConvertType.Explicit);
                regsterConversion(NativeTypes.smallmoney, NativeTypes.nchar, ConvertType.Explicit);
                regsterConversion(NativeTypes.smallmoney, NativeTypes.nvarchar, ConvertType.Explicit);
            }
            else
            {
                regsterConversion(NativeTypes.smallmoney, NativeTypes.char_, ConvertType.Implicit);
                regsterConversion(NativeTypes.smallmoney, NativeTypes.varchar, ConvertType.Implicit);
                regsterConversion(NativeTypes.smallmoney, NativeTypes.nchar, ConvertType.Implicit);
                regsterConversion(NativeTypes.smallmoney, NativeTypes.nvarchar, ConvertType.Implicit);
            }
            regsterConversion(NativeTypes.smallmoney, NativeTypes.datetime, ConvertType.Implicit);
            regsterConversion(NativeTypes.smallmoney, NativeTypes.smalldatetime, ConvertType.Implicit);
            regsterConversion(NativeTypes.smallmoney, NativeTypes.decimal_, ConvertType.Implicit);
            regsterConversion(NativeTypes.smallmoney, NativeTypes.numeric, ConvertType.Implicit);
            regsterConversion(NativeTypes.smallmoney, NativeTypes.float_, ConvertType.Implicit);
            regsterConversion(NativeTypes.smallmoney, NativeTypes.real, ConvertType.Implicit);
            regsterConversion(NativeTypes.smallmoney, NativeTypes.bigint, ConvertType.Implicit);
            regsterConversion(NativeTypes.smallmoney, NativeTypes.int_, ConvertType.Implicit);
            regsterConversion(NativeTypes.smallmoney, NativeTypes.smallint, ConvertType.Implicit);
            regsterConversion(NativeTypes.smallmoney, NativeTypes.tinyint, ConvertType.Implicit);
            regsterConversion(NativeTypes.smallmoney, NativeTypes.money, ConvertType.Implicit);
            regsterConversion(NativeTypes.smallmoney, NativeTypes.smallmoney, ConvertType.Implicit);
            regsterConversion(NativeTypes.smallmoney, NativeTypes.bit, ConvertType.Implicit);
            regsterConversion(NativeTypes.smallmoney, NativeTypes.timestamp, ConvertType.Implicit);
            regsterConversion(NativeTypes.smallmoney, NativeTypes.uniqueidentifier, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.smallmoney, NativeTypes.image, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.smallmoney, NativeTypes.ntext, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.smallmoney, NativeTypes.text, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.smallmoney, NativeTypes.sql_variant, ConvertType.Implicit);
            regsterConversion(NativeTypes.smallmoney, NativeTypes.xml, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.smallmoney, NativeTypes.nodetype, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.smallmoney, NativeTypes.date, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.smallmoney, NativeTypes.time, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.smallmoney, NativeTypes.datetimeoffset, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.smallmoney, NativeTypes.datetime2, ConvertType.NotAllowed);
            #endregion smallmoney
            #region bit
            // bit row: the same values as the integer rows, so as a source bit is handled like
            // them; every numeric and money target is Implicit.
            regsterConversion(NativeTypes.bit, NativeTypes.binary, ConvertType.Implicit);
            regsterConversion(NativeTypes.bit, NativeTypes.varbinary, ConvertType.Implicit);
            regsterConversion(NativeTypes.bit, NativeTypes.char_, ConvertType.Implicit);
            regsterConversion(NativeTypes.bit, NativeTypes.varchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.bit, NativeTypes.nchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.bit, NativeTypes.nvarchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.bit, NativeTypes.datetime, ConvertType.Implicit);
            regsterConversion(NativeTypes.bit, NativeTypes.smalldatetime, ConvertType.Implicit);
            regsterConversion(NativeTypes.bit, NativeTypes.decimal_, ConvertType.Implicit);
            regsterConversion(NativeTypes.bit, NativeTypes.numeric, ConvertType.Implicit);
            regsterConversion(NativeTypes.bit, NativeTypes.float_, ConvertType.Implicit);
            regsterConversion(NativeTypes.bit, NativeTypes.real, ConvertType.Implicit);
            regsterConversion(NativeTypes.bit, NativeTypes.bigint, ConvertType.Implicit);
            regsterConversion(NativeTypes.bit, NativeTypes.int_, ConvertType.Implicit);
            regsterConversion(NativeTypes.bit, NativeTypes.smallint, ConvertType.Implicit);
            regsterConversion(NativeTypes.bit, NativeTypes.tinyint, ConvertType.Implicit);
            regsterConversion(NativeTypes.bit, NativeTypes.money, ConvertType.Implicit);
            regsterConversion(NativeTypes.bit, NativeTypes.smallmoney, ConvertType.Implicit);
            regsterConversion(NativeTypes.bit, NativeTypes.bit, ConvertType.Implicit);
            regsterConversion(NativeTypes.bit, NativeTypes.timestamp, ConvertType.Implicit);
            regsterConversion(NativeTypes.bit, NativeTypes.uniqueidentifier, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.bit, NativeTypes.image, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.bit, NativeTypes.ntext, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.bit, NativeTypes.text, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.bit, NativeTypes.sql_variant, ConvertType.Implicit);
            regsterConversion(NativeTypes.bit, NativeTypes.xml, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.bit, NativeTypes.nodetype, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.bit, NativeTypes.date, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.bit, NativeTypes.time, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.bit, NativeTypes.datetimeoffset, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.bit, NativeTypes.datetime2, ConvertType.NotAllowed);
            #endregion bit
            #region timestamp
            // timestamp row: Implicit to binary, varbinary, char_, varchar, datetime,
            // smalldatetime, decimal_, numeric, the integer, money and bit types, itself and
            // image; NotAllowed to every other target, including nchar, nvarchar, float_, real and
            // sql_variant. Example: (timestamp, varchar) returns Implicit and (timestamp,
            // nvarchar) returns NotAllowed.
            regsterConversion(NativeTypes.timestamp, NativeTypes.binary, ConvertType.Implicit);
            regsterConversion(NativeTypes.timestamp, NativeTypes.varbinary, ConvertType.Implicit);
            regsterConversion(NativeTypes.timestamp, NativeTypes.char_, ConvertType.Implicit);
            regsterConversion(NativeTypes.timestamp, NativeTypes.varchar, ConvertType.Implicit);
            // nchar and nvarchar are barred here while char_ and varchar are Implicit; the reverse
            // direction from nchar and nvarchar is Explicit, not NotAllowed.
            regsterConversion(NativeTypes.timestamp, NativeTypes.nchar, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.timestamp, NativeTypes.nvarchar, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.timestamp, NativeTypes.datetime, ConvertType.Implicit);
            regsterConversion(NativeTypes.timestamp, NativeTypes.smalldatetime, ConvertType.Implicit);
            regsterConversion(NativeTypes.timestamp, NativeTypes.decimal_, ConvertType.Implicit);
            regsterConversion(NativeTypes.timestamp, NativeTypes.numeric, ConvertType.Implicit);
            regsterConversion(NativeTypes.timestamp, NativeTypes.float_, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.timestamp, NativeTypes.real, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.timestamp, NativeTypes.bigint, ConvertType.Implicit);
            regsterConversion(NativeTypes.timestamp, NativeTypes.int_, ConvertType.Implicit);
            regsterConversion(NativeTypes.timestamp, NativeTypes.smallint, ConvertType.Implicit);
            regsterConversion(NativeTypes.timestamp, NativeTypes.tinyint, ConvertType.Implicit);
            regsterConversion(NativeTypes.timestamp, NativeTypes.money, ConvertType.Implicit);
            regsterConversion(NativeTypes.timestamp, NativeTypes.smallmoney, ConvertType.Implicit);
            regsterConversion(NativeTypes.timestamp, NativeTypes.bit, ConvertType.Implicit);
            regsterConversion(NativeTypes.timestamp, NativeTypes.timestamp, ConvertType.Implicit);
            regsterConversion(NativeTypes.timestamp, NativeTypes.uniqueidentifier, ConvertType.NotAllowed);
            // image is Implicit from timestamp, and the image row in turn records timestamp as
            // Implicit, one of only four targets that row allows.
            regsterConversion(NativeTypes.timestamp, NativeTypes.image, ConvertType.Implicit);
            regsterConversion(NativeTypes.timestamp, NativeTypes.ntext, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.timestamp, NativeTypes.text, ConvertType.NotAllowed);
            // sql_variant is NotAllowed from this row and from the image, ntext, text, xml and
            // nodetype rows, and Implicit from every other source, sql_variant itself included.
            regsterConversion(NativeTypes.timestamp, NativeTypes.sql_variant, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.timestamp, NativeTypes.xml, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.timestamp, NativeTypes.nodetype, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.timestamp, NativeTypes.date, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.timestamp, NativeTypes.time, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.timestamp, NativeTypes.datetimeoffset, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.timestamp, NativeTypes.datetime2, ConvertType.NotAllowed);
            #endregion timestamp
            #region uniqueidentifier
            // uniqueidentifier row: Implicit to binary, varbinary, the four character types,
            // itself and sql_variant; NotAllowed to every other target, so (uniqueidentifier,
            // bigint) returns NotAllowed in any instance.
            regsterConversion(NativeTypes.uniqueidentifier, NativeTypes.binary, ConvertType.Implicit);
            regsterConversion(NativeTypes.uniqueidentifier, NativeTypes.varbinary, ConvertType.Implicit);
            regsterConversion(NativeTypes.uniqueidentifier, NativeTypes.char_, ConvertType.Implicit);
            regsterConversion(NativeTypes.uniqueidentifier, NativeTypes.varchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.uniqueidentifier, NativeTypes.nchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.uniqueidentifier, NativeTypes.nvarchar, ConvertType.Implicit);
            // datetime and smalldatetime are NotAllowed from uniqueidentifier, and the datetime
            // and smalldatetime rows bar uniqueidentifier as a target too.
            regsterConversion(NativeTypes.uniqueidentifier, NativeTypes.datetime, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.uniqueidentifier, NativeTypes.smalldatetime, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.uniqueidentifier, NativeTypes.decimal_, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.uniqueidentifier, NativeTypes.numeric, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.uniqueidentifier, NativeTypes.float_, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.uniqueidentifier, NativeTypes.real, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.uniqueidentifier, NativeTypes.bigint, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.uniqueidentifier, NativeTypes.int_, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.uniqueidentifier, NativeTypes.smallint, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.uniqueidentifier, NativeTypes.tinyint, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.uniqueidentifier, NativeTypes.money, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.uniqueidentifier, NativeTypes.smallmoney, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.uniqueidentifier, NativeTypes.bit, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.uniqueidentifier, NativeTypes.timestamp, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.uniqueidentifier, NativeTypes.uniqueidentifier, ConvertType.Implicit);
            regsterConversion(NativeTypes.uniqueidentifier, NativeTypes.image, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.uniqueidentifier, NativeTypes.ntext, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.uniqueidentifier, NativeTypes.text, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.uniqueidentifier, NativeTypes.sql_variant, ConvertType.Implicit);
            regsterConversion(NativeTypes.uniqueidentifier, NativeTypes.xml, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.uniqueidentifier, NativeTypes.nodetype, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.uniqueidentifier, NativeTypes.date, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.uniqueidentifier, NativeTypes.time, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.uniqueidentifier, NativeTypes.datetimeoffset, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.uniqueidentifier, NativeTypes.datetime2, ConvertType.NotAllowed);
            #endregion uniqueidentifier
            #region image
            // image row: Implicit to binary, varbinary, timestamp and image alone; every other
            // target, including the character types and sql_variant, is NotAllowed. The reverse
            // pairs differ: (char_, image) is Implicit while (image, char_) is NotAllowed.
            regsterConversion(NativeTypes.image, NativeTypes.binary, ConvertType.Implicit);
            regsterConversion(NativeTypes.image, NativeTypes.varbinary, ConvertType.Implicit);
            regsterConversion(NativeTypes.image, NativeTypes.char_, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.image, NativeTypes.varchar, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.image, NativeTypes.nchar, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.image, NativeTypes.nvarchar, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.image, NativeTypes.datetime, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.image, NativeTypes.smalldatetime, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.image, NativeTypes.decimal_, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.image, NativeTypes.numeric, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.image, NativeTypes.float_, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.image, NativeTypes.real, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.image, NativeTypes.bigint, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.image, NativeTypes.int_, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.image, NativeTypes.smallint, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.image, NativeTypes.tinyint, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.image, NativeTypes.money, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.image, NativeTypes.smallmoney, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.image, NativeTypes.bit, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.image, NativeTypes.timestamp, ConvertType.Implicit);
            regsterConversion(NativeTypes.image, NativeTypes.uniqueidentifier, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.image, NativeTypes.image, ConvertType.Implicit);
            regsterConversion(NativeTypes.image, NativeTypes.ntext, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.image, NativeTypes.text, ConvertType.NotAllowed);
            // sql_variant is NotAllowed from image even though binary and varbinary, which image
            // reaches Implicitly, both reach sql_variant Implicitly; getConvertType reads one
            // entry and never chains conversions through an intermediate type.
            regsterConversion(NativeTypes.image, NativeTypes.sql_variant, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.image, NativeTypes.xml, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.image, NativeTypes.nodetype, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.image, NativeTypes.date, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.image, NativeTypes.time, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.image, NativeTypes.datetimeoffset, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.image, NativeTypes.datetime2, ConvertType.NotAllowed);
            #endregion image
            #region ntext
            // ntext row: NotAllowed to binary and varbinary; Implicit to nchar, nvarchar, ntext,
            // text and xml; char_ and varchar depend on the major version; NotAllowed to
            // everything else, including sql_variant.
            regsterConversion(NativeTypes.ntext, NativeTypes.binary, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.ntext, NativeTypes.varbinary, ConvertType.NotAllowed);
            // For ntext only the two character targets without the n prefix switch; in the text
            // row the n-prefixed pair switches instead. A major-8 table returns Explicit for
            // (ntext, varchar), a major-9 table Implicit.
            if (serverVersion <= 8)
            {
                regsterConversion(NativeTypes.ntext, NativeTypes.char_, ConvertType.Explicit);
                regsterConversion(NativeTypes.ntext, NativeTypes.varchar, ConvertType.Explicit);
            }
            else
            {
                regsterConversion(NativeTypes.ntext, NativeTypes.char_, ConvertType.Implicit);
                regsterConversion(NativeTypes.ntext, NativeTypes.varchar, ConvertType.Implicit);
            }
            // nchar and nvarchar are Implicit from ntext in every instance; only the char_ and
            // varchar targets above switch with the version.
            regsterConversion(NativeTypes.ntext, NativeTypes.nchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.ntext, NativeTypes.nvarchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.ntext, NativeTypes.datetime, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.ntext, NativeTypes.smalldatetime, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.ntext, NativeTypes.decimal_, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.ntext, NativeTypes.numeric, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.ntext, NativeTypes.float_, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.ntext, NativeTypes.real, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.ntext, NativeTypes.bigint, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.ntext, NativeTypes.int_, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.ntext, NativeTypes.smallint, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.ntext, NativeTypes.tinyint, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.ntext, NativeTypes.money, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.ntext, NativeTypes.smallmoney, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.ntext, NativeTypes.bit, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.ntext, NativeTypes.timestamp, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.ntext, NativeTypes.uniqueidentifier, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.ntext, NativeTypes.image, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.ntext, NativeTypes.ntext, ConvertType.Implicit);
            // ntext and text convert to each other Implicitly in both directions and both reach
            // xml Implicitly, while the xml row reaches neither of them.
            regsterConversion(NativeTypes.ntext, NativeTypes.text, ConvertType.Implicit);
            regsterConversion(NativeTypes.ntext, NativeTypes.sql_variant, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.ntext, NativeTypes.xml, ConvertType.Implicit);
            regsterConversion(NativeTypes.ntext, NativeTypes.nodetype, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.ntext, NativeTypes.date, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.ntext, NativeTypes.time, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.ntext, NativeTypes.datetimeoffset, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.ntext, NativeTypes.datetime2, ConvertType.NotAllowed);
            #endregion ntext
            #region text
            // text row: NotAllowed to binary and varbinary; Implicit to char_, varchar, ntext,
            // text and xml; nchar and nvarchar depend on the major version; NotAllowed to every
            // other target.
            regsterConversion(NativeTypes.text, NativeTypes.binary, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.text, NativeTypes.varbinary, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.text, NativeTypes.char_, ConvertType.Implicit);
            regsterConversion(NativeTypes.text, NativeTypes.varchar, ConvertType.Implicit);
            // Last version test in the table. Across all rows these tests switch 20 pairs: two
            // targets in each of the four character rows, four in each of the money and smallmoney
            // rows, and two each in the ntext and text rows.
            if (serverVersion <= 8)
            {
                regsterConversion(NativeTypes.text, NativeTypes.nchar, ConvertType.Explicit);
                regsterConversion(NativeTypes.text, NativeTypes.nvarchar, ConvertType.Explicit);
            }
            else
            {
                regsterConversion(NativeTypes.text, NativeTypes.nchar, ConvertType.Implicit);
                regsterConversion(NativeTypes.text, NativeTypes.nvarchar, ConvertType.Implicit);
            }
            regsterConversion(NativeTypes.text, NativeTypes.datetime, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.text, NativeTypes.smalldatetime, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.text, NativeTypes.decimal_, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.text, NativeTypes.numeric, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.text, NativeTypes.float_, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.text, NativeTypes.real, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.text, NativeTypes.bigint, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.text, NativeTypes.int_, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.text, NativeTypes.smallint, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.text, NativeTypes.tinyint, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.text, NativeTypes.money, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.text, NativeTypes.smallmoney, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.text, NativeTypes.bit, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.text, NativeTypes.timestamp, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.text, NativeTypes.uniqueidentifier, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.text, NativeTypes.image, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.text, NativeTypes.ntext, ConvertType.Implicit);
            regsterConversion(NativeTypes.text, NativeTypes.text, ConvertType.Implicit);
            // sql_variant is NotAllowed from text and ntext, matching the sql_variant row, which
            // bars text and ntext as targets.
            regsterConversion(NativeTypes.text, NativeTypes.sql_variant, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.text, NativeTypes.xml, ConvertType.Implicit);
            regsterConversion(NativeTypes.text, NativeTypes.nodetype, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.text, NativeTypes.date, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.text, NativeTypes.time, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.text, NativeTypes.datetimeoffset, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.text, NativeTypes.datetime2, ConvertType.NotAllowed);
            #endregion text
            #region sql_variant
            // sql_variant row: Implicit to itself alone; Explicit to the binary, character, date
            // and time, numeric, money, bit and uniqueidentifier targets; NotAllowed to timestamp,
            // image, ntext, text, xml and nodetype. Most sources reach sql_variant Implicitly, but
            // every way back out of it is at best Explicit.
            regsterConversion(NativeTypes.sql_variant, NativeTypes.binary, ConvertType.Explicit);
            regsterConversion(NativeTypes.sql_variant, NativeTypes.varbinary, ConvertType.Explicit);
            regsterConversion(NativeTypes.sql_variant, NativeTypes.char_, ConvertType.Explicit);
            regsterConversion(NativeTypes.sql_variant, NativeTypes.varchar, ConvertType.Explicit);
            regsterConversion(NativeTypes.sql_variant, NativeTypes.nchar, ConvertType.Explicit);
            regsterConversion(NativeTypes.sql_variant, NativeTypes.nvarchar, ConvertType.Explicit);
            regsterConversion(NativeTypes.sql_variant, NativeTypes.datetime, ConvertType.Explicit);
            regsterConversion(NativeTypes.sql_variant, NativeTypes.smalldatetime, ConvertType.Explicit);
            regsterConversion(NativeTypes.sql_variant, NativeTypes.decimal_, ConvertType.Explicit);
            regsterConversion(NativeTypes.sql_variant, NativeTypes.numeric, ConvertType.Explicit);
            regsterConversion(NativeTypes.sql_variant, NativeTypes.float_, ConvertType.Explicit);
            regsterConversion(NativeTypes.sql_variant, NativeTypes.real, ConvertType.Explicit);
            regsterConversion(NativeTypes.sql_variant, NativeTypes.bigint, ConvertType.Explicit);
            regsterConversion(NativeTypes.sql_variant, NativeTypes.int_, ConvertType.Explicit);
            regsterConversion(NativeTypes.sql_variant, NativeTypes.smallint, ConvertType.Explicit);
            regsterConversion(NativeTypes.sql_variant, NativeTypes.tinyint, ConvertType.Explicit);
            regsterConversion(NativeTypes.sql_variant, NativeTypes.money, ConvertType.Explicit);
            regsterConversion(NativeTypes.sql_variant, NativeTypes.smallmoney, ConvertType.Explicit);
            regsterConversion(NativeTypes.sql_variant, NativeTypes.bit, ConvertType.Explicit);
            regsterConversion(NativeTypes.sql_variant, NativeTypes.timestamp, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.sql_variant, NativeTypes.uniqueidentifier, ConvertType.Explicit);
            regsterConversion(NativeTypes.sql_variant, NativeTypes.image, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.sql_variant, NativeTypes.ntext, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.sql_variant, NativeTypes.text, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.sql_variant, NativeTypes.sql_variant, ConvertType.Implicit);
            regsterConversion(NativeTypes.sql_variant, NativeTypes.xml, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.sql_variant, NativeTypes.nodetype, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.sql_variant, NativeTypes.date, ConvertType.Explicit);
            regsterConversion(NativeTypes.sql_variant, NativeTypes.time, ConvertType.Explicit);
            regsterConversion(NativeTypes.sql_variant, NativeTypes.datetimeoffset, ConvertType.Explicit);
            regsterConversion(NativeTypes.sql_variant, NativeTypes.datetime2, ConvertType.Explicit);
            #endregion sql_variant
            #region xml
            // xml row: Explicit to binary, varbinary and the four character types; Implicit to xml
            // and nodetype; NotAllowed to every other target. So text and ntext reach xml
            // Implicitly, but (xml, text) returns NotAllowed.
            regsterConversion(NativeTypes.xml, NativeTypes.binary, ConvertType.Explicit);
            regsterConversion(NativeTypes.xml, NativeTypes.varbinary, ConvertType.Explicit);
            regsterConversion(NativeTypes.xml, NativeTypes.char_, ConvertType.Explicit);
            regsterConversion(NativeTypes.xml, NativeTypes.varchar, ConvertType.Explicit);
            regsterConversion(NativeTypes.xml, NativeTypes.nchar, ConvertType.Explicit);
            regsterConversion(NativeTypes.xml, NativeTypes.nvarchar, ConvertType.Explicit);
            regsterConversion(NativeTypes.xml, NativeTypes.datetime, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.xml, NativeTypes.smalldatetime, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.xml, NativeTypes.decimal_, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.xml, NativeTypes.numeric, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.xml, NativeTypes.float_, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.xml, NativeTypes.real, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.xml, NativeTypes.bigint, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.xml, NativeTypes.int_, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.xml, NativeTypes.smallint, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.xml, NativeTypes.tinyint, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.xml, NativeTypes.money, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.xml, NativeTypes.smallmoney, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.xml, NativeTypes.bit, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.xml, NativeTypes.timestamp, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.xml, NativeTypes.uniqueidentifier, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.xml, NativeTypes.image, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.xml, NativeTypes.ntext, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.xml, NativeTypes.text, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.xml, NativeTypes.sql_variant, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.xml, NativeTypes.xml, ConvertType.Implicit);
            // xml reaches nodetype Implicitly and the nodetype row reaches xml Implicitly, the one
            // pair involving nodetype that is Implicit in both directions; binary and nvarchar
            // reach nodetype Implicitly but get back from it only Explicitly.
            regsterConversion(NativeTypes.xml, NativeTypes.nodetype, ConvertType.Implicit);
            regsterConversion(NativeTypes.xml, NativeTypes.date, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.xml, NativeTypes.time, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.xml, NativeTypes.datetimeoffset, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.xml, NativeTypes.datetime2, ConvertType.NotAllowed);
            #endregion xml
            #region nodetype
            // nodetype row: Explicit to binary and nvarchar, Implicit to xml, and NotAllowed to
            // every other target. These three targets are the same three source types that
            // register nodetype as something other than NotAllowed.
            regsterConversion(NativeTypes.nodetype, NativeTypes.binary, ConvertType.Explicit);
            // varbinary is NotAllowed here though binary is Explicit, and nchar is NotAllowed
            // though nvarchar is Explicit; each target is set separately rather than by family.
            regsterConversion(NativeTypes.nodetype, NativeTypes.varbinary, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.nodetype, NativeTypes.char_, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.nodetype, NativeTypes.varchar, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.nodetype, NativeTypes.nchar, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.nodetype, NativeTypes.nvarchar, ConvertType.Explicit);
            regsterConversion(NativeTypes.nodetype, NativeTypes.datetime, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.nodetype, NativeTypes.smalldatetime, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.nodetype, NativeTypes.decimal_, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.nodetype, NativeTypes.numeric, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.nodetype, NativeTypes.float_, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.nodetype, NativeTypes.real, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.nodetype, NativeTypes.bigint, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.nodetype, NativeTypes.int_, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.nodetype, NativeTypes.smallint, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.nodetype, NativeTypes.tinyint, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.nodetype, NativeTypes.money, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.nodetype, NativeTypes.smallmoney, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.nodetype, NativeTypes.bit, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.nodetype, NativeTypes.timestamp, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.nodetype, NativeTypes.uniqueidentifier, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.nodetype, NativeTypes.image, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.nodetype, NativeTypes.ntext, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.nodetype, NativeTypes.text, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.nodetype, NativeTypes.sql_variant, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.nodetype, NativeTypes.xml, ConvertType.Implicit);
            regsterConversion(NativeTypes.nodetype, NativeTypes.nodetype, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.nodetype, NativeTypes.date, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.nodetype, NativeTypes.time, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.nodetype, NativeTypes.datetimeoffset, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.nodetype, NativeTypes.datetime2, ConvertType.NotAllowed);
            #endregion nodetype
            #region date
            // date row: Explicit to binary and varbinary; Implicit to the four character types,
            // datetime, smalldatetime, sql_variant, date, datetimeoffset and datetime2; NotAllowed
            // to every numeric, money and bit target and to timestamp, uniqueidentifier, image,
            // ntext, text, xml, nodetype and time.
            regsterConversion(NativeTypes.date, NativeTypes.binary, ConvertType.Explicit);
            regsterConversion(NativeTypes.date, NativeTypes.varbinary, ConvertType.Explicit);
            regsterConversion(NativeTypes.date, NativeTypes.char_, ConvertType.Implicit);
            regsterConversion(NativeTypes.date, NativeTypes.varchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.date, NativeTypes.nchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.date, NativeTypes.nvarchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.date, NativeTypes.datetime, ConvertType.Implicit);
            regsterConversion(NativeTypes.date, NativeTypes.smalldatetime, ConvertType.Implicit);
            regsterConversion(NativeTypes.date, NativeTypes.decimal_, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.date, NativeTypes.numeric, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.date, NativeTypes.float_, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.date, NativeTypes.real, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.date, NativeTypes.bigint, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.date, NativeTypes.int_, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.date, NativeTypes.smallint, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.date, NativeTypes.tinyint, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.date, NativeTypes.money, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.date, NativeTypes.smallmoney, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.date, NativeTypes.bit, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.date, NativeTypes.timestamp, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.date, NativeTypes.uniqueidentifier, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.date, NativeTypes.image, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.date, NativeTypes.ntext, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.date, NativeTypes.text, ConvertType.NotAllowed);
            // sql_variant is Implicit from date, and each of the six date and time rows registers
            // sql_variant as Implicit.
            regsterConversion(NativeTypes.date, NativeTypes.sql_variant, ConvertType.Implicit);
            regsterConversion(NativeTypes.date, NativeTypes.xml, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.date, NativeTypes.nodetype, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.date, NativeTypes.date, ConvertType.Implicit);
            // date and time cannot reach each other in either direction, while datetime,
            // smalldatetime, datetimeoffset and datetime2 reach both Implicitly. A lookup of
            // (date, time) or (time, date) returns NotAllowed.
            regsterConversion(NativeTypes.date, NativeTypes.time, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.date, NativeTypes.datetimeoffset, ConvertType.Implicit);
            regsterConversion(NativeTypes.date, NativeTypes.datetime2, ConvertType.Implicit);
            #endregion date
            #region time
            // time row: the date row's layout with date and time swapped, so time is Implicit to
            // itself and NotAllowed to date; every other target holds the same value as in the
            // date row.
            regsterConversion(NativeTypes.time, NativeTypes.binary, ConvertType.Explicit);
            regsterConversion(NativeTypes.time, NativeTypes.varbinary, ConvertType.Explicit);
            regsterConversion(NativeTypes.time, NativeTypes.char_, ConvertType.Implicit);
            regsterConversion(NativeTypes.time, NativeTypes.varchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.time, NativeTypes.nchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.time, NativeTypes.nvarchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.time, NativeTypes.datetime, ConvertType.Implicit);
            regsterConversion(NativeTypes.time, NativeTypes.smalldatetime, ConvertType.Implicit);
            regsterConversion(NativeTypes.time, NativeTypes.decimal_, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.time, NativeTypes.numeric, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.time, NativeTypes.float_, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.time, NativeTypes.real, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.time, NativeTypes.bigint, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.time, NativeTypes.int_, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.time, NativeTypes.smallint, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.time, NativeTypes.tinyint, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.time, NativeTypes.money, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.time, NativeTypes.smallmoney, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.time, NativeTypes.bit, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.time, NativeTypes.timestamp, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.time, NativeTypes.uniqueidentifier, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.time, NativeTypes.image, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.time, NativeTypes.ntext, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.time, NativeTypes.text, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.time, NativeTypes.sql_variant, ConvertType.Implicit);
            regsterConversion(NativeTypes.time, NativeTypes.xml, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.time, NativeTypes.nodetype, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.time, NativeTypes.date, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.time, NativeTypes.time, ConvertType.Implicit);
            regsterConversion(NativeTypes.time, NativeTypes.datetimeoffset, ConvertType.Implicit);
            regsterConversion(NativeTypes.time, NativeTypes.datetime2, ConvertType.Implicit);
            #endregion time
            #region datetimeoffset
            // datetimeoffset row: Explicit to binary and varbinary; Implicit to the character
            // types, all six date and time types and sql_variant; NotAllowed to the numeric,
            // money, bit, timestamp, uniqueidentifier, image, ntext, text, xml and nodetype
            // targets. The datetime2 row below holds the same values.
            regsterConversion(NativeTypes.datetimeoffset, NativeTypes.binary, ConvertType.Explicit);
            regsterConversion(NativeTypes.datetimeoffset, NativeTypes.varbinary, ConvertType.Explicit);
            regsterConversion(NativeTypes.datetimeoffset, NativeTypes.char_, ConvertType.Implicit);
            regsterConversion(NativeTypes.datetimeoffset, NativeTypes.varchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.datetimeoffset, NativeTypes.nchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.datetimeoffset, NativeTypes.nvarchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.datetimeoffset, NativeTypes.datetime, ConvertType.Implicit);
            regsterConversion(NativeTypes.datetimeoffset, NativeTypes.smalldatetime, ConvertType.Implicit);
            // Unlike datetime and smalldatetime, whose numeric targets are Explicit, this row and
            // the datetime2, date and time rows bar every numeric target outright.
            regsterConversion(NativeTypes.datetimeoffset, NativeTypes.decimal_, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.datetimeoffset, NativeTypes.numeric, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.datetimeoffset, NativeTypes.float_, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.datetimeoffset, NativeTypes.real, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.datetimeoffset, NativeTypes.bigint, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.datetimeoffset, NativeTypes.int_, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.datetimeoffset, NativeTypes.smallint, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.datetimeoffset, NativeTypes.tinyint, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.datetimeoffset, NativeTypes.money, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.datetimeoffset, NativeTypes.smallmoney, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.datetimeoffset, NativeTypes.bit, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.datetimeoffset, NativeTypes.timestamp, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.datetimeoffset, NativeTypes.uniqueidentifier, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.datetimeoffset, NativeTypes.image, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.datetimeoffset, NativeTypes.ntext, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.datetimeoffset, NativeTypes.text, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.datetimeoffset, NativeTypes.sql_variant, ConvertType.Implicit);
            regsterConversion(NativeTypes.datetimeoffset, NativeTypes.xml, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.datetimeoffset, NativeTypes.nodetype, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.datetimeoffset, NativeTypes.date, ConvertType.Implicit);
            regsterConversion(NativeTypes.datetimeoffset, NativeTypes.time, ConvertType.Implicit);
            regsterConversion(NativeTypes.datetimeoffset, NativeTypes.datetimeoffset, ConvertType.Implicit);
            regsterConversion(NativeTypes.datetimeoffset, NativeTypes.datetime2, ConvertType.Implicit);
            #endregion datetimeoffset
            #region datetime2
            // datetime2 row, the last in the table: the same values as datetimeoffset. After it
            // the constructor returns and the instance's m_map is not written again.
            regsterConversion(NativeTypes.datetime2, NativeTypes.binary, ConvertType.Explicit);
            regsterConversion(NativeTypes.datetime2, NativeTypes.varbinary, ConvertType.Explicit);
            regsterConversion(NativeTypes.datetime2, NativeTypes.char_, ConvertType.Implicit);
            regsterConversion(NativeTypes.datetime2, NativeTypes.varchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.datetime2, NativeTypes.nchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.datetime2, NativeTypes.nvarchar, ConvertType.Implicit);
            regsterConversion(NativeTypes.datetime2, NativeTypes.datetime, ConvertType.Implicit);
            regsterConversion(NativeTypes.datetime2, NativeTypes.smalldatetime, ConvertType.Implicit);
            regsterConversion(NativeTypes.datetime2, NativeTypes.decimal_, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.datetime2, NativeTypes.numeric, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.datetime2, NativeTypes.float_, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.datetime2, NativeTypes.real, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.datetime2, NativeTypes.bigint, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.datetime2, NativeTypes.int_, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.datetime2, NativeTypes.smallint, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.datetime2, NativeTypes.tinyint, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.datetime2, NativeTypes.money, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.datetime2, NativeTypes.smallmoney, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.datetime2, NativeTypes.bit, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.datetime2, NativeTypes.timestamp, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.datetime2, NativeTypes.uniqueidentifier, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.datetime2, NativeTypes.image, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.datetime2, NativeTypes.ntext, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.datetime2, NativeTypes.text, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.datetime2, NativeTypes.sql_variant, ConvertType.Implicit);
            regsterConversion(NativeTypes.datetime2, NativeTypes.xml, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.datetime2, NativeTypes.nodetype, ConvertType.NotAllowed);
            regsterConversion(NativeTypes.datetime2, NativeTypes.date, ConvertType.Implicit);
            regsterConversion(NativeTypes.datetime2, NativeTypes.time, ConvertType.Implicit);
            regsterConversion(NativeTypes.datetime2, NativeTypes.datetimeoffset, ConvertType.Implicit);
            regsterConversion(NativeTypes.datetime2, NativeTypes.datetime2, ConvertType.Implicit);
            #endregion datetime2
        }
        /// <summary>
        /// Looks up one directed pair for the server described by divisor. Only the Major of the
        /// Version read from divisor.First.Value selects the table; minor, build and the edition
        /// part of the divisor do not affect the answer. The first call for a major builds all 961
        /// entries while holding the lock, so concurrent callers for any major wait until it
        /// finishes; later calls do one dictionary read under the lock and two outside it. Example:
        /// a Version of 9.0 with (char_, money) builds or reuses table 9 and returns Implicit.
        /// </summary>
        public static ConvertType GetConvertType(
            TwoPartDivisor<IntervalDivisor<Version>,ArrayDivisor<ServerEngineEditions>> divisor, 
            NativeTypes fromType, 
            NativeTypes toType)
        {
            ConvertMap m;
            // Value is the Version whose Major picks the table; everything below Major is ignored,
            // so 11.0 and 11.3 share one table.
            Version version = divisor.First.Value;            
            // Dictionary does not support a write running alongside other access, so the check and
            // the Add form one locked step; this also keeps two threads from both building a table
            // for the same major and both calling Add, where the second Add would throw
            // ArgumentException.
            lock (m_maps)
            {
                // TryGetValue does the lookup in one step; a hit skips construction entirely, so a
                // second caller for major 13 reuses the table the first caller built.
                if (!m_maps.TryGetValue(version.Major, out m))
                {
                    // Built completely inside the lock and before the Add, so no other thread can
                    // obtain a half-filled table.
                    m = new ConvertMap(version.Major);
                    // Keyed by the same Major that was passed to the constructor, so the cached
                    // table and its key always agree.
                    m_maps.Add(version.Major, m);
                }
            }
            // Runs outside the lock: the instance's m_map is written only by its constructor,
            // which has finished by now, so concurrent lookups do not overlap with writes.
            return m.getConvertType(fromType, toType);
        }
        /// <summary>
        /// Two-level read: first the row for fromType, then the entry for toType. Either miss falls
        /// through to NotAllowed, so to callers an unregistered pair and a pair registered as
        /// NotAllowed look the same.
        /// </summary>
        private ConvertType getConvertType(NativeTypes fromType, NativeTypes toType)
        {
            Dictionary<NativeTypes, ConvertType> map;
            ConvertType result;
            if (m_map.TryGetValue(fromType, out map))
            {
                if (map.TryGetValue(toType, out result))
                {
                    return result;
                }
            }
            // Reached when a type outside the 31 registered in the constructor is passed on either
            // side; every pair among those 31 is found above and returns its recorded value
            // instead.
            return ConvertType.NotAllowed ;
        }
        /// <summary>
        /// Adds or replaces the entry for one directed pair. The first call for a fromType creates
        /// its row and inserts the pair; later calls for that fromType write through the indexer,
        /// so registering a pair again keeps the latest value rather than throwing.
        /// </summary>
        private void regsterConversion(
            NativeTypes fromType,
            NativeTypes toType,
            ConvertType convertType)
        {
            Dictionary<NativeTypes, ConvertType> map;
            // A miss means this is the first pair for fromType; the row is built and filled before
            // it is attached to m_map.
            if (!m_map.TryGetValue(fromType, out map))
            {
                map = new Dictionary<NativeTypes, ConvertType>();
                // Add cannot collide here because the row was created on the line above and is
                // still empty.
                map.Add(toType, convertType);
                // Add on m_map cannot throw either, since TryGetValue just reported that fromType
                // had no row.
                m_map.Add(fromType, map);
            }
            else
            {
                // Indexer assignment, not Add: a repeated (fromType, toType) overwrites the
                // earlier value instead of raising ArgumentException.
                map[toType] = convertType;
            }
        }
    }
}
