// Stand-in: reader of the controller's configuration files (SYSPAR/*.cfg) for the virtual controller.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace DRAVEVIO.Robotics.StandIn
{
    /// <summary>
    /// One configuration domain (one .cfg file): "TYPE:" lines start the instances of a type, each
    /// following line starting with "-" is one instance of "-Attr value" pairs; "#" starts a comment,
    /// a trailing "\" continues a line. Attribute names are case-insensitive.
    /// </summary>
    internal sealed class ConfigFile
    {
        private static readonly Regex TypeLine = new Regex(@"^\s*([A-Za-z_]\w*)\s*:\s*$");

        private readonly Dictionary<string, List<Dictionary<string, string>>> _types =
            new Dictionary<string, List<Dictionary<string, string>>>(StringComparer.OrdinalIgnoreCase);

        internal static ConfigFile Load(string path)
        {
            ConfigFile file = new ConfigFile();
            List<Dictionary<string, string>> current = null;
            foreach (string line in JoinContinuations(File.ReadAllLines(path)))
            {
                string code = StripComment(line).Trim();
                if (code.Length == 0)
                {
                    continue;
                }
                Match type = TypeLine.Match(code);
                if (type.Success)
                {
                    if (!file._types.TryGetValue(type.Groups[1].Value, out current))
                    {
                        current = new List<Dictionary<string, string>>();
                        file._types.Add(type.Groups[1].Value, current);
                    }
                }
                else if (code[0] == '-' && current != null)
                {
                    current.Add(ParseInstance(code));
                }
            }
            return file;
        }

        /// <summary>The instances of a type (empty when none).</summary>
        internal IList<Dictionary<string, string>> GetInstances(string type)
        {
            List<Dictionary<string, string>> list;
            return _types.TryGetValue(type ?? string.Empty, out list) ? list : new List<Dictionary<string, string>>();
        }

        /// <summary>The instance of a type whose -Name is instance (case-insensitive), null when none.</summary>
        internal Dictionary<string, string> Find(string type, string instance)
        {
            foreach (Dictionary<string, string> attributes in GetInstances(type))
            {
                string name;
                if (attributes.TryGetValue("name", out name) && string.Equals(name, instance, StringComparison.OrdinalIgnoreCase))
                {
                    return attributes;
                }
            }
            return null;
        }

        private static IEnumerable<string> JoinContinuations(string[] lines)
        {
            StringBuilder pending = new StringBuilder();
            foreach (string line in lines)
            {
                string trimmed = line.TrimEnd();
                if (trimmed.EndsWith("\\"))
                {
                    pending.Append(trimmed.Substring(0, trimmed.Length - 1)).Append(' ');
                    continue;
                }
                pending.Append(line);
                yield return pending.ToString();
                pending.Length = 0;
            }
            if (pending.Length > 0)
            {
                yield return pending.ToString();
            }
        }

        private static string StripComment(string line)
        {
            bool inString = false;
            for (int i = 0; i < line.Length; i++)
            {
                if (line[i] == '"')
                {
                    inString = !inString;
                }
                else if (line[i] == '#' && !inString)
                {
                    return line.Substring(0, i);
                }
            }
            return line;
        }

        private static bool IsAttributeStart(string text, int i)
        {
            return text[i] == '-' && i + 1 < text.Length && (char.IsLetter(text[i + 1]) || text[i + 1] == '_');
        }

        private static Dictionary<string, string> ParseInstance(string text)
        {
            Dictionary<string, string> attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            int i = 0;
            while (i < text.Length)
            {
                if (char.IsWhiteSpace(text[i]))
                {
                    i++;
                    continue;
                }
                int start = i;
                while (i < text.Length && !char.IsWhiteSpace(text[i]))
                {
                    i++;
                }
                if (!IsAttributeStart(text, start))
                {
                    continue;
                }
                string name = text.Substring(start + 1, i - start - 1);
                while (i < text.Length && char.IsWhiteSpace(text[i]))
                {
                    i++;
                }
                string value = string.Empty;
                if (i < text.Length && !IsAttributeStart(text, i))
                {
                    if (text[i] == '"')
                    {
                        int end = text.IndexOf('"', i + 1);
                        end = end < 0 ? text.Length : end;
                        value = text.Substring(i + 1, end - i - 1);
                        i = Math.Min(text.Length, end + 1);
                    }
                    else
                    {
                        int valueStart = i;
                        while (i < text.Length && !char.IsWhiteSpace(text[i]))
                        {
                            i++;
                        }
                        value = text.Substring(valueStart, i - valueStart);
                    }
                }
                attributes[name] = value;
            }
            return attributes;
        }
    }
}
