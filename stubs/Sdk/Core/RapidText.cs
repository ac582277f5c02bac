// Stand-in: RAPID literal text helpers of the virtual controller (records, arrays, strings, numbers).
using System;
using System.Collections.Generic;
using System.Text;

namespace DRAVEVIO.Robotics.StandIn
{
    /// <summary>RAPID literal text helpers: records and arrays "[a,b,[c,d]]", strings, numbers.</summary>
    internal static class RapidText
    {
        /// <summary>Top-level components of "[a,\"b,c\",[d,e]]" (quoted strings and nested brackets kept whole).</summary>
        internal static List<string> Split(string value)
        {
            List<string> parts = new List<string>();
            string text = (value ?? string.Empty).Trim();
            if (text.Length >= 2 && text[0] == '[' && text[text.Length - 1] == ']')
            {
                text = text.Substring(1, text.Length - 2);
            }
            if (text.Trim().Length == 0)
            {
                return parts;
            }

            bool inString = false;
            int depth = 0;
            int start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '"')
                {
                    inString = !inString;
                }
                else if (!inString)
                {
                    if (c == '[' || c == '(' || c == '{')
                    {
                        depth++;
                    }
                    else if (c == ']' || c == ')' || c == '}')
                    {
                        depth--;
                    }
                    else if (c == ',' && depth == 0)
                    {
                        parts.Add(text.Substring(start, i - start).Trim());
                        start = i + 1;
                    }
                }
            }
            parts.Add(text.Substring(start).Trim());
            return parts;
        }

        /// <summary>"[" + string.Join(",", parts) + "]".</summary>
        internal static string Join(IEnumerable<string> parts)
        {
            return "[" + string.Join(",", parts) + "]";
        }

        /// <summary>Element by 1-based indexes through nested brackets.</summary>
        internal static string GetElement(string value, int[] indexes)
        {
            string current = value;
            foreach (int index in indexes ?? new int[0])
            {
                List<string> parts = Split(current);
                CheckIndex(parts, index);
                current = parts[index - 1];
            }
            return current;
        }

        internal static string SetElement(string value, int[] indexes, string element)
        {
            if (indexes == null || indexes.Length == 0)
            {
                return element;
            }
            List<string> parts = Split(value);
            CheckIndex(parts, indexes[0]);
            int[] rest = new int[indexes.Length - 1];
            Array.Copy(indexes, 1, rest, 0, rest.Length);
            parts[indexes[0] - 1] = SetElement(parts[indexes[0] - 1], rest, element);
            return Join(parts);
        }

        /// <summary>Removes surrounding quotes of a RAPID string literal.</summary>
        internal static string Unquote(string value)
        {
            string text = (value ?? string.Empty).Trim();
            if (text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"')
            {
                return text.Substring(1, text.Length - 2).Replace("\"\"", "\"").Replace("\\\\", "\\");
            }
            return text;
        }

        /// <summary>The literal without any whitespace outside string literals ("[1, 2]" -> "[1,2]").</summary>
        internal static string Compact(string value)
        {
            StringBuilder sb = new StringBuilder();
            bool inString = false;
            foreach (char c in value ?? string.Empty)
            {
                if (c == '"')
                {
                    inString = !inString;
                }
                if (inString || c == '"' || !char.IsWhiteSpace(c))
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// The initial value of an undeclared-value data: 0, FALSE, "" for num, bool and string,
        /// nested arrays of those for array dimensions, "" otherwise.
        /// </summary>
        internal static string DefaultValue(string dataType, int[] dimensions)
        {
            string element;
            switch ((dataType ?? string.Empty).ToLowerInvariant())
            {
                case "num":
                case "dnum":
                    element = "0";
                    break;
                case "bool":
                    element = "FALSE";
                    break;
                case "string":
                    element = "\"\"";
                    break;
                default:
                    element = string.Empty;
                    break;
            }
            for (int d = dimensions.Length - 1; d >= 0; d--)
            {
                List<string> items = new List<string>();
                for (int i = 0; i < dimensions[d]; i++)
                {
                    items.Add(element);
                }
                element = Join(items);
            }
            return element;
        }

        private static void CheckIndex(List<string> parts, int index)
        {
            if (index < 1 || index > parts.Count)
            {
                throw new GeneralException(
                    string.Format("Index {0} is outside 1..{1}.", index, parts.Count), Codes.SystemFailure);
            }
        }
    }
}
