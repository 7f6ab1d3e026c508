// Stand-in for Windows WMI (the WQL query language and result rows): parses
// "SELECT ... FROM Class [WITHIN n] [WHERE a = 'x' AND b <> 2]" and matches rows against it.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    /// <summary>One instance or event as it travels: namespace, class, property values, key names.</summary>
    internal sealed class WmiRow
    {
        internal string Namespace;
        internal string ClassName;
        internal Dictionary<string, object> Values;
        internal string[] KeyNames = new string[0];

        internal Dictionary<string, object> ToRecord()
        {
            Dictionary<string, object> record = Wire.NewRecord();
            record["ns"] = Namespace;
            record["class"] = ClassName;
            record["props"] = Values;
            record["keys"] = KeyNames;
            return record;
        }

        internal static WmiRow FromRecord(Dictionary<string, object> record)
        {
            return new WmiRow
            {
                Namespace = (string)record["ns"],
                ClassName = (string)record["class"],
                Values = (Dictionary<string, object>)record["props"] ?? Wire.NewRecord(),
                KeyNames = (string[])record["keys"] ?? new string[0]
            };
        }

        internal Dictionary<string, object> KeyValues()
        {
            return KeyNames.ToDictionary(k => k, k => Values.ContainsKey(k) ? Values[k] : null, StringComparer.OrdinalIgnoreCase);
        }
    }

    internal sealed class WqlQuery
    {
        private const string Literal = @"'(?:\\.|[^'\\])*'|""(?:\\.|[^""\\])*""|[^\s'""]+";
        private static readonly Regex Shape = new Regex(
            @"^\s*select\s+.+?\s+from\s+(?<class>\w+)(?:\s+within\s+[\d.]+)?(?:\s+where\s+(?<where>.+?))?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);
        /// <summary>
        /// Terms are only name = value, name &lt;&gt; value or name != value, joined by AND.
        /// Windows WQL also accepts OR, NOT, the ordering operators, LIKE, ISA and parentheses,
        /// which this stub rejects with InvalidQuery.
        /// </summary>
        private static readonly Regex Term = new Regex(
            @"\G\s*(?<name>\w+)\s*(?<op>=|<>|!=)\s*(?<value>" + Literal + @")\s*(?:(?<and>and)\s+|$)", RegexOptions.IgnoreCase);

        private readonly List<Tuple<string, bool, object>> _conditions = new List<Tuple<string, bool, object>>();

        internal string ClassName { get; private set; }

        internal static WqlQuery Parse(string text)
        {
            Match shape = Shape.Match(text ?? string.Empty);
            if (!shape.Success)
            {
                throw Invalid(text);
            }
            var query = new WqlQuery { ClassName = shape.Groups["class"].Value };
            string where = shape.Groups["where"].Value;
            Match term = null;
            for (int at = 0; at < where.Length; at = term.Index + term.Length)
            {
                term = Term.Match(where, at);
                if (!term.Success)
                {
                    throw Invalid(text);
                }
                query._conditions.Add(Tuple.Create(term.Groups["name"].Value, term.Groups["op"].Value != "=", Value(term.Groups["value"].Value, text)));
            }
            if (term != null && term.Groups["and"].Success)
            {
                throw Invalid(text);
            }
            return query;
        }

        internal bool Matches(IDictionary<string, object> values)
        {
            object actual;
            return _conditions.All(c => values.TryGetValue(c.Item1, out actual) && SameValue(actual, c.Item3) != c.Item2);
        }

        /// <summary>True if the row has all the keys (an unnamed single key "" matches any).</summary>
        internal static bool KeysMatch(IDictionary<string, object> values, IDictionary<string, object> keys)
        {
            object actual;
            return keys.All(k => (k.Key.Length == 0 && keys.Count == 1) || (values.TryGetValue(k.Key, out actual) && SameValue(actual, k.Value)));
        }

        /// <summary>WQL equality: numbers by value, everything else as text ignoring case.</summary>
        internal static bool SameValue(object actual, object expected)
        {
            if (actual == null || expected == null)
            {
                return actual == null && expected == null;
            }
            if (IsNumber(actual) && IsNumber(expected))
            {
                return Convert.ToDecimal(actual, CultureInfo.InvariantCulture) == Convert.ToDecimal(expected, CultureInfo.InvariantCulture);
            }
            return string.Equals(Text(actual), Text(expected), StringComparison.OrdinalIgnoreCase);
        }

        private static string Text(object value) => value is char[] ? new string((char[])value) : Convert.ToString(value, CultureInfo.InvariantCulture);

        private static bool IsNumber(object value)
        {
            TypeCode code = Type.GetTypeCode(value.GetType());
            return code >= TypeCode.SByte && code <= TypeCode.Decimal && !(value is Enum);
        }

        private static object Value(string token, string text)
        {
            long integer;
            double real;
            if (token[0] == '\'' || token[0] == '"')
            {
                return Regex.Replace(token.Substring(1, token.Length - 2), @"\\(.)", "$1");
            }
            if (long.TryParse(token, NumberStyles.Integer, CultureInfo.InvariantCulture, out integer))
            {
                return integer;
            }
            if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out real))
            {
                return real;
            }
            string word = token.ToUpperInvariant();
            if (word != "TRUE" && word != "FALSE" && word != "NULL")
            {
                throw Invalid(text);
            }
            return word == "NULL" ? null : (object)(word == "TRUE");
        }

        private static ManagementException Invalid(string text)
        {
            return new ManagementException(ManagementStatus.InvalidQuery, "Invalid or unsupported WQL query: " + text);
        }
    }
}
