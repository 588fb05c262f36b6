/*
 * EF Core calls one of the six executing hooks before a command runs, and each one rewrites the
 * command's text and parameters in place. Rewrite first runs the dialect passes over the text,
 * each pass working on the previous pass's output. Only then does it turn named markers into '?'
 * and rebuild the parameter collection in marker order. After every edit, each pass recomputes a
 * mask of quoted characters, so literals and quoted identifiers are never rewritten. The class
 * holds no instance state; its shared data is static and read-only.
 */
using System.Data.Common;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace LanreRen.Infrastructure.Persistence;

/// <summary>
/// Turns the SQLite-dialect SQL that the SQLite provider generates into SQL Anywhere SQL before it
/// runs over ODBC: named parameters become positional '?' markers (in order of use), LIMIT/OFFSET
/// becomes TOP/START AT, "RETURNING 1" after UPDATE/DELETE becomes a SELECT of @@ROWCOUNT, a
/// SELECT EXISTS value becomes a CASE, and the SQLite-only functions get their SQL Anywhere forms.
/// </summary>
public sealed class SqlAnywhereCommandInterceptor : DbCommandInterceptor
{
    /// <summary>
    /// This is the target type of every CAST that Num builds: precision 30, scale 6.
    /// </summary>
    private const string Numeric = "NUMERIC(30,6)";

    // The SQLite provider's decimal helpers (decimals are TEXT on SQLite) and SQLite built-ins.
    private static readonly Dictionary<string, Func<IReadOnlyList<string>, string>> Functions =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["ef_compare"] = a => $"(CASE WHEN {Num(a[0])} < {Num(a[1])} THEN -1 WHEN {Num(a[0])} > {Num(a[1])} THEN 1 WHEN {Num(a[0])} = {Num(a[1])} THEN 0 END)",
            ["ef_add"] = a => $"({Num(a[0])} + {Num(a[1])})",
            ["ef_multiply"] = a => $"({Num(a[0])} * {Num(a[1])})",
            ["ef_divide"] = a => $"({Num(a[0])} / {Num(a[1])})",
            ["ef_negate"] = a => $"(-{Num(a[0])})",
            ["ef_mod"] = a => $"MOD({Num(a[0])}, {Num(a[1])})",
            ["ef_sum"] = a => $"SUM({Num(a[0])})",
            ["ef_avg"] = a => $"AVG({Num(a[0])})",
            ["ef_min"] = a => $"MIN({Num(a[0])})",
            ["ef_max"] = a => $"MAX({Num(a[0])})",
            ["instr"] = a => $"LOCATE({a[0]}, {a[1]})",
            ["ifnull"] = a => $"COALESCE({string.Join(", ", a)})",
        };

    /// <summary>
    /// This list must name exactly the keys of Functions, because RewriteFunctions looks up the
    /// captured name there and a name missing from the dictionary throws. The \b stops identifiers
    /// that merely end in one of these names, such as xinstr, from matching.
    /// </summary>
    private static readonly Regex FunctionCall = new(@"\b(ef_compare|ef_add|ef_multiply|ef_divide|ef_negate|ef_mod|ef_sum|ef_avg|ef_min|ef_max|instr|ifnull)\s*\(", RegexOptions.IgnoreCase);
    /// <summary>
    /// The count is an integer (negative only as the literal -1) or a parameter name. The offset is
    /// an unsigned integer or a parameter name.
    /// </summary>
    private static readonly Regex Limit = new(@"\bLIMIT\s+(-?\d+|[@$][A-Za-z_][A-Za-z0-9_]*)(?:\s+OFFSET\s+(\d+|[@$][A-Za-z_][A-Za-z0-9_]*))?", RegexOptions.IgnoreCase);
    /// <summary>
    /// Because it is anchored at the end, it only matches a RETURNING 1 that closes the text given
    /// to it; RewriteReturning applies it to one statement at a time.
    /// </summary>
    private static readonly Regex Returning = new(@"\s+RETURNING\s+1\s*$", RegexOptions.IgnoreCase);
    /// <summary>
    /// It matches EXISTS only directly after SELECT or a comma, so EXISTS as a select-list item is
    /// caught and WHERE EXISTS is left alone.
    /// </summary>
    private static readonly Regex SelectExists = new(@"(\bSELECT|,)\s+EXISTS\s*\(", RegexOptions.IgnoreCase);

    /// <summary>
    /// Each hook only rewrites the command and returns the given result unchanged, so EF Core goes
    /// on to execute the rewritten command.
    /// </summary>
    public override InterceptionResult<DbDataReader> ReaderExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<DbDataReader> result)
    {
        Rewrite(command);
        return result;
    }

    /// <summary>
    /// The async hooks do the same synchronous rewrite and wrap the untouched result in a completed
    /// ValueTask.
    /// </summary>
    public override ValueTask<InterceptionResult<DbDataReader>> ReaderExecutingAsync(DbCommand command, CommandEventData eventData, InterceptionResult<DbDataReader> result, CancellationToken cancellationToken = default)
    {
        Rewrite(command);
        return ValueTask.FromResult(result);
    }

    public override InterceptionResult<int> NonQueryExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<int> result)
    {
        Rewrite(command);
        return result;
    }

    public override ValueTask<InterceptionResult<int>> NonQueryExecutingAsync(DbCommand command, CommandEventData eventData, InterceptionResult<int> result, CancellationToken cancellationToken = default)
    {
        Rewrite(command);
        return ValueTask.FromResult(result);
    }

    public override InterceptionResult<object> ScalarExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<object> result)
    {
        Rewrite(command);
        return result;
    }

    public override ValueTask<InterceptionResult<object>> ScalarExecutingAsync(DbCommand command, CommandEventData eventData, InterceptionResult<object> result, CancellationToken cancellationToken = default)
    {
        Rewrite(command);
        return ValueTask.FromResult(result);
    }

    private static void Rewrite(DbCommand command)
    {
        // Markers are made last: LIMIT values move to the front of their SELECT and function
        // arguments may repeat, so positions are only known once the text is final.
        var sql = RewriteDialect(command.CommandText);
        var (text, order) = ToPositional(sql);
        command.CommandText = text;
        if (order.Count == 0)
            return;

        // Keys drop any leading @, $ or : so they match the bare names that ToPositional collects.
        // Lookups ignore case, and when two parameters trim to the same name the later one wins.
        var byName = new Dictionary<string, DbParameter>(StringComparer.OrdinalIgnoreCase);
        foreach (DbParameter parameter in command.Parameters)
            byName[parameter.ParameterName.TrimStart('@', '$', ':')] = parameter;

        // The first use of a parameter binds the original object; every later use gets a separate
        // copy from Copy.
        var used = new HashSet<DbParameter>();
        var positional = new List<DbParameter>();
        foreach (var name in order)
        {
            // A marker with no matching parameter throws before the command is sent.
            if (!byName.TryGetValue(name, out var parameter))
                throw new InvalidOperationException($"SQL Anywhere command uses parameter '{name}', which the command does not carry.");
            // ODBC binds by position, so a parameter used twice is bound twice.
            positional.Add(used.Add(parameter) ? parameter : Copy(command, parameter));
        }

        // The collection is rebuilt so its order equals the marker order. For example, with
        // markers @b then @a, @b is bound to the first '?'.
        command.Parameters.Clear();
        foreach (var parameter in positional)
            command.Parameters.Add(parameter);
    }

    /// <summary>
    /// The passes run in this order: LIMIT, then selected EXISTS, then functions, then RETURNING.
    /// The last pass may wrap the whole text in a BEGIN ... END block.
    /// </summary>
    internal static string RewriteDialect(string sql)
    {
        sql = RewriteLimits(sql);
        sql = RewriteSelectExists(sql);
        sql = RewriteFunctions(sql);
        return RewriteReturning(sql);
    }

    /// <summary>Replaces @name/$name markers outside literals with '?', returning the names in order.</summary>
    internal static (string Sql, List<string> Order) ToPositional(string sql)
    {
        var order = new List<string>();
        var mask = Mask(sql);
        var sb = new StringBuilder(sql.Length);
        for (var i = 0; i < sql.Length; i++)
        {
            var c = sql[i];
            // The previous-character test keeps @@ROWCOUNT intact: its first '@' is followed by
            // '@' rather than a name start, and its second '@' follows an '@'. A '$' or '@'
            // followed by a digit is not a marker either.
            if (!mask[i] && (c == '@' || c == '$') && i + 1 < sql.Length && IsNameStart(sql[i + 1])
                && (i == 0 || sql[i - 1] != '@'))
            {
                var end = i + 1;
                while (end < sql.Length && IsNamePart(sql[end])) end++;
                // The name is kept without its prefix. For example, "a = @p0 OR b = @p0" becomes
                // "a = ? OR b = ?" with order [p0, p0].
                order.Add(sql[(i + 1)..end]);
                sb.Append('?');
                i = end - 1;
                continue;
            }
            sb.Append(c);
        }
        return (sb.ToString(), order);
    }

    // LIMIT n [OFFSET m] closing a SELECT becomes SELECT TOP n [START AT m + 1]; LIMIT -1 is "all".
    private static string RewriteLimits(string sql)
    {
        // Each turn handles one LIMIT, taking the last one, and the loop stops at the first LIMIT
        // that has no owning SELECT. Any earlier LIMITs are then left as written.
        while (true)
        {
            var mask = Mask(sql);
            var match = Limit.Matches(sql).LastOrDefault(m => !mask[m.Index]);
            if (match is null)
                return sql;

            var select = FindOwningSelect(sql, mask, match.Index);
            if (select < 0)
                return sql;

            var count = match.Groups[1].Value;
            // For example, SELECT a FROM t LIMIT @p0 OFFSET @p1 becomes SELECT TOP @p0 START AT
            // @p1 + 1 a FROM t.
            var top = count == "-1" ? "TOP ALL" : $"TOP {count}";
            if (match.Groups[2].Success)
                top += $" START AT {match.Groups[2].Value} + 1";

            // Removing the LIMIT first leaves the select index valid, because the SELECT lies
            // before the LIMIT.
            sql = sql.Remove(match.Index, match.Length);
            var insertAt = select + "SELECT".Length;
            // TOP has to follow DISTINCT, so SELECT DISTINCT a FROM t LIMIT 5 becomes SELECT
            // DISTINCT TOP 5 a FROM t.
            var distinct = Regex.Match(sql[insertAt..], @"^\s+DISTINCT\b", RegexOptions.IgnoreCase);
            if (distinct.Success)
                insertAt += distinct.Length;
            sql = sql.Insert(insertAt, " " + top);
        }
    }

    // The SELECT at the same parenthesis depth before the LIMIT; -1 when there is none.
    private static int FindOwningSelect(string sql, bool[] mask, int from)
    {
        var depth = 0;
        for (var i = from - 1; i >= 0; i--)
        {
            if (mask[i]) continue;
            // Walking backwards, a ')' enters a nested group to skip. A '(' at depth zero means
            // the LIMIT sits inside parentheses with no SELECT of its own before it.
            if (sql[i] == ')') depth++;
            else if (sql[i] == '(')
            {
                if (depth == 0) return -1;
                depth--;
            }
            else if (depth == 0 && IsWordAt(sql, i, "SELECT"))
                return i;
        }
        return -1;
    }

    // EXISTS is only a search condition on SQL Anywhere; as a selected value it becomes a CASE.
    private static string RewriteSelectExists(string sql)
    {
        var start = 0;
        while (true)
        {
            var mask = Mask(sql);
            var match = SelectExists.Matches(sql, start).FirstOrDefault(m => !mask[m.Index]);
            if (match is null)
                return sql;

            // The match ends with the '(' that opens the EXISTS subquery.
            var open = match.Index + match.Length - 1;
            var close = MatchingParen(sql, mask, open);
            if (close < 0)
                return sql;

            var existsAt = sql.IndexOf("EXISTS", match.Index, StringComparison.OrdinalIgnoreCase);
            // The END is inserted first, after close, so the earlier existsAt position stays valid
            // for inserting CASE WHEN. For example, SELECT EXISTS (SELECT 1 FROM t) becomes SELECT
            // CASE WHEN EXISTS (SELECT 1 FROM t) THEN 1 ELSE 0 END.
            sql = sql.Insert(close + 1, " THEN 1 ELSE 0 END").Insert(existsAt, "CASE WHEN ");
            // The search resumes just past the keyword, before its '(', so EXISTS items nested
            // inside the subquery are still found.
            start = existsAt + "CASE WHEN EXISTS".Length;
        }
    }

    private static string RewriteFunctions(string sql)
    {
        while (true)
        {
            var mask = Mask(sql);
            // Taking the last call rewrites inner calls before the calls that contain them, so
            // outer arguments are already in SQL Anywhere form. For example, in
            // ef_add(ef_multiply(a, b), c), ef_multiply becomes a product of two CASTs first, and
            // ef_add then wraps that.
            var match = FunctionCall.Matches(sql).LastOrDefault(m => !mask[m.Index]);
            if (match is null)
                return sql;

            var open = match.Index + match.Length - 1;
            var close = MatchingParen(sql, mask, open);
            // An unbalanced call ends the pass and leaves the remaining calls unconverted.
            if (close < 0)
                return sql;

            var args = SplitArguments(sql, mask, open + 1, close);
            // ef_compare writes each argument three times, so a parameter argument there yields
            // three markers and, in Rewrite, two copies.
            var replacement = Functions[match.Groups[1].Value](args);
            sql = sql[..match.Index] + replacement + sql[(close + 1)..];
        }
    }

    // UPDATE/DELETE ... RETURNING 1 reports one row per changed row; SQL Anywhere reports the
    // count through @@ROWCOUNT, which the batch reads the same way.
    private static string RewriteReturning(string sql)
    {
        var statements = SplitStatements(sql);
        var changed = false;
        var parts = new List<string>();
        foreach (var statement in statements)
        {
            var match = Returning.Match(statement);
            // Only UPDATE and DELETE are rewritten; a RETURNING 1 on any other statement stays in
            // place.
            var isDml = Regex.IsMatch(statement, @"^\s*(UPDATE|DELETE)\b", RegexOptions.IgnoreCase);
            if (match.Success && isDml)
            {
                // For example, UPDATE t SET a = @p0 WHERE id = @p1 RETURNING 1 becomes that UPDATE
                // followed by SELECT @@ROWCOUNT.
                parts.Add(statement[..match.Index].Trim());
                parts.Add("SELECT @@ROWCOUNT");
                changed = true;
            }
            else
            {
                parts.Add(statement.Trim());
            }
        }

        // Text without RETURNING is left as written (a closing ';' aside), so SQL Anywhere blocks
        // that callers send as raw SQL keep their own form.
        if (!changed)
            return sql.TrimEnd().TrimEnd(';');
        // All statements, changed or not, go into one BEGIN ... END block, each closed by ';'.
        return "BEGIN\n" + string.Join(";\n", parts) + ";\nEND";
    }

    private static List<string> SplitStatements(string sql)
    {
        var mask = Mask(sql);
        var result = new List<string>();
        var start = 0;
        for (var i = 0; i < sql.Length; i++)
        {
            if (sql[i] == ';' && !mask[i])
            {
                // Only unmasked semicolons split the text, so a ';' inside a string literal stays
                // in its statement.
                result.Add(sql[start..i]);
                start = i + 1;
            }
        }
        result.Add(sql[start..]);
        // Blank pieces, such as the one after a closing ';', are dropped.
        return result.Where(s => !string.IsNullOrWhiteSpace(s)).ToList();
    }

    private static List<string> SplitArguments(string sql, bool[] mask, int from, int to)
    {
        var args = new List<string>();
        var depth = 0;
        var start = from;
        // from and to are the positions just inside the call's parentheses, and depth keeps commas
        // of nested calls from splitting.
        for (var i = from; i < to; i++)
        {
            if (mask[i]) continue;
            if (sql[i] == '(') depth++;
            else if (sql[i] == ')') depth--;
            else if (sql[i] == ',' && depth == 0)
            {
                args.Add(sql[start..i].Trim());
                start = i + 1;
            }
        }
        // The last argument runs up to the closing parenthesis; an empty call yields one empty
        // argument.
        args.Add(sql[start..to].Trim());
        return args;
    }

    private static int MatchingParen(string sql, bool[] mask, int open)
    {
        // Depth becomes 1 at open itself, so the ')' that brings it back to 0 is the match; -1
        // means the text is unbalanced.
        var depth = 0;
        for (var i = open; i < sql.Length; i++)
        {
            if (mask[i]) continue;
            if (sql[i] == '(') depth++;
            else if (sql[i] == ')' && --depth == 0) return i;
        }
        return -1;
    }

    // True for every character inside a '...' literal or a "..." identifier, quotes included.
    private static bool[] Mask(string sql)
    {
        var mask = new bool[sql.Length];
        // '\0' means outside any quote; otherwise it holds the quote character that opened the
        // current span.
        char quote = '\0';
        for (var i = 0; i < sql.Length; i++)
        {
            var c = sql[i];
            if (quote == '\0')
            {
                if (c is '\'' or '"')
                {
                    quote = c;
                    mask[i] = true;
                }
                continue;
            }
            mask[i] = true;
            if (c == quote)
            {
                // A doubled quote is an escaped quote inside the same literal.
                if (i + 1 < sql.Length && sql[i + 1] == quote)
                    mask[++i] = true;
                else
                    quote = '\0';
            }
        }
        return mask;
    }

    /// <summary>
    /// This is a whole-word, case-insensitive test, so SELECT inside a longer name such as SELECTED
    /// or xSELECT does not count.
    /// </summary>
    private static bool IsWordAt(string sql, int i, string word) =>
        i + word.Length <= sql.Length
        && string.Compare(sql, i, word, 0, word.Length, StringComparison.OrdinalIgnoreCase) == 0
        && (i == 0 || !IsNamePart(sql[i - 1]))
        && (i + word.Length == sql.Length || !IsNamePart(sql[i + word.Length]));

    /// <summary>
    /// char.IsLetter accepts any Unicode letter, so non-ASCII parameter names also become markers.
    /// </summary>
    private static bool IsNameStart(char c) => char.IsLetter(c) || c == '_';

    private static bool IsNamePart(char c) => char.IsLetterOrDigit(c) || c == '_';

    private static string Num(string expression) => $"CAST({expression} AS {Numeric})";

    /// <summary>
    /// Copies the binding settings onto a new parameter created by the same command, so each
    /// repeated marker gets its own object with the same name and value.
    /// </summary>
    private static DbParameter Copy(DbCommand command, DbParameter source)
    {
        var copy = command.CreateParameter();
        copy.ParameterName = source.ParameterName;
        copy.DbType = source.DbType;
        copy.Direction = source.Direction;
        copy.IsNullable = source.IsNullable;
        copy.Size = source.Size;
        copy.Precision = source.Precision;
        copy.Scale = source.Scale;
        copy.Value = source.Value;
        return copy;
    }
}
