// Stand-in: a loaded RAPID module of the virtual controller (its text, parsed into data and routines).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace DRAVEVIO.Robotics.StandIn
{
    /// <summary>A loaded module: its text, attributes, data declarations and routines (rows 1-based).</summary>
    internal sealed class VModule
    {
        private static readonly Regex HeaderRegex = new Regex(@"^MODULE\s+(\w+)\s*(?:\((.*)\))?", RegexOptions.IgnoreCase);
        private static readonly Regex DeclRegex = new Regex(
            @"^\s*(?:(LOCAL|TASK)\s+)?(PERS|VAR|CONST)\s+(\w+)\s+(\w+)\s*(?:\{([^}]*)\})?\s*(?::=(.*))?$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex RoutineRegex = new Regex(
            @"^(?:(LOCAL)\s+)?(?:(PROC|TRAP)\s+(\w+)|(FUNC)\s+\w+\s+(\w+))", RegexOptions.IgnoreCase);

        private readonly VTask _task;
        private readonly string _fileName;
        private string _name;
        private List<string> _rows;
        private HashSet<string> _attributes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private List<VData> _data = new List<VData>();
        private List<VRoutine> _routines = new List<VRoutine>();
        private int _endModuleRow;

        internal VModule(VTask task, string fileName, string text)
        {
            _task = task;
            _fileName = fileName;
            _name = Path.GetFileNameWithoutExtension(fileName);
            _rows = Normalize(text).Split('\n').ToList();
            Parse();
        }

        internal VTask Task { get { return _task; } }
        internal string Name { get { return _name; } }
        internal string FileName { get { return _fileName; } }
        /// <summary>SYSMODULE attribute (a system module), else a program module.</summary>
        internal bool IsSystem { get { return _attributes.Contains("SYSMODULE"); } }
        internal bool IsReadOnly { get { return _attributes.Contains("READONLY"); } }
        internal bool IsViewOnly { get { return _attributes.Contains("VIEWONLY"); } }
        internal bool IsNoView { get { return _attributes.Contains("NOVIEW"); } }
        internal bool IsNoStepIn { get { return _attributes.Contains("NOSTEPIN"); } }
        internal bool IsEncoded { get { return _attributes.Contains("ENCODED"); } }

        /// <summary>"RAPID/&lt;task&gt;/&lt;module&gt;".</summary>
        internal string Url { get { return "RAPID/" + _task.Name + "/" + _name; } }

        /// <summary>The whole module text.</summary>
        internal string Text { get { return string.Join("\n", _rows); } }
        internal IList<VData> Data { get { return _data.ToArray(); } }
        internal IList<VRoutine> Routines { get { return _routines.ToArray(); } }
        internal VData GetData(string name)
        {
            return _data.FirstOrDefault(d => VirtualController.Same(d.Name, name));
        }
        internal VRoutine GetRoutine(string name)
        {
            return _routines.FirstOrDefault(r => VirtualController.Same(r.Name, name));
        }

        /// <summary>Text of rows startRow..endRow (1-based, inclusive), joined with "\n".</summary>
        internal string GetRows(int startRow, int endRow)
        {
            int first = Math.Max(1, startRow);
            int last = Math.Min(_rows.Count, endRow);
            return last < first ? string.Empty : string.Join("\n", _rows.GetRange(first - 1, last - first + 1));
        }
        /// <summary>Text of a range; endColumn -1 = end of the row (columns 1-based, endColumn inclusive).</summary>
        internal string GetText(int startRow, int startColumn, int endRow, int endColumn)
        {
            int first = Math.Max(1, startRow);
            int last = Math.Min(_rows.Count, endRow);
            StringBuilder sb = new StringBuilder();
            for (int row = first; row <= last; row++)
            {
                string text = _rows[row - 1];
                int from = row == startRow ? Math.Min(text.Length, Math.Max(0, startColumn - 1)) : 0;
                int to = row == endRow && endColumn >= 0 ? Math.Min(text.Length, endColumn) : text.Length;
                if (row > first)
                {
                    sb.Append('\n');
                }
                sb.Append(to > from ? text.Substring(from, to - from) : string.Empty);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Replaces the rows startRow..endRow by text (fullRows; "" deletes them), or inserts text before
        /// startRow (insert); re-parses the module and traces.
        /// </summary>
        internal void SetText(int startRow, int endRow, string text, bool insert)
        {
            int rowCount = string.IsNullOrEmpty(text) ? 0 : SplitRows(text).Count;
            if (insert)
            {
                ReplaceRows(startRow, startRow - 1, text);
                VirtualController.Trace("module text changed {0} rows {1}-{2}", Url, startRow, startRow + Math.Max(rowCount, 1) - 1);
            }
            else
            {
                ReplaceRows(startRow, endRow, text);
                VirtualController.Trace("module text changed {0} rows {1}-{2}", Url, startRow, endRow);
            }
        }

        /// <summary>Appends an empty "[LOCAL ]PROC name()" to the module; traces.</summary>
        internal void CreateRoutine(string name, bool local)
        {
            CheckNameFree(name);
            ReplaceRows(EndRowForAppend, EndRowForAppend - 1, (local ? "LOCAL " : string.Empty) + "PROC " + name + "()\n  \nENDPROC");
            VirtualController.Trace("routine created {0}/{1}", Url, name);
        }
        /// <summary>Declares new data (written into the module text); traces. Throws when the name is taken.</summary>
        internal VData Declare(string storage, string dataType, string name, string value, bool local)
        {
            string kind = (storage ?? string.Empty).Trim().ToUpperInvariant();
            if (kind != "PERS" && kind != "VAR" && kind != "CONST")
            {
                throw new GeneralException("Unknown storage " + storage + ".", Codes.SystemFailure);
            }
            CheckNameFree(name);
            string row = "  " + (local ? "LOCAL " : string.Empty) + kind + " " + dataType + " " + name
                + (string.IsNullOrEmpty(value) ? string.Empty : " := " + RapidText.Compact(value)) + ";";
            ReplaceRows(EndRowForAppend, EndRowForAppend - 1, row);
            VData data = GetData(name);
            VirtualController.Trace("declare {0} : {1} {2} := {3}", data.Url, kind, dataType, data.Value);
            return data;
        }

        /// <summary>
        /// Replaces rows startRow..endRow (endRow = startRow - 1 inserts before startRow) by text
        /// (null or "" = no rows) and re-parses, without a trace.
        /// </summary>
        internal void ReplaceRows(int startRow, int endRow, string text)
        {
            int first = Math.Min(Math.Max(1, startRow), _rows.Count + 1);
            int count = Math.Max(0, Math.Min(_rows.Count, endRow) - first + 1);
            _rows.RemoveRange(first - 1, count);
            if (!string.IsNullOrEmpty(text))
            {
                _rows.InsertRange(first - 1, SplitRows(text));
            }
            Parse();
        }

        private int EndRowForAppend
        {
            get { return _endModuleRow > 0 ? _endModuleRow : _rows.Count + 1; }
        }

        private void CheckNameFree(string name)
        {
            if (GetData(name) != null || GetRoutine(name) != null || _task.HasGlobalSymbol(name))
            {
                throw new GeneralException("The name " + name + " is already used in " + Url + ".", Codes.NameTaken);
            }
        }

        private static string Normalize(string text)
        {
            return (text ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n');
        }

        private static List<string> SplitRows(string text)
        {
            string normalized = Normalize(text);
            if (normalized.EndsWith("\n"))
            {
                normalized = normalized.Substring(0, normalized.Length - 1);
            }
            return normalized.Split('\n').ToList();
        }

        #region Parsing

        /// <summary>The row up to a "!" comment outside strings.</summary>
        private static string StripComment(string row)
        {
            bool inString = false;
            for (int i = 0; i < row.Length; i++)
            {
                if (row[i] == '"')
                {
                    inString = !inString;
                }
                else if (row[i] == '!' && !inString)
                {
                    return row.Substring(0, i);
                }
            }
            return row;
        }

        /// <summary>Index of the statement's ";" (outside strings and brackets) in code, -1 when none; depth carries over rows.</summary>
        private static int FindTerminator(string code, ref int depth)
        {
            bool inString = false;
            for (int i = 0; i < code.Length; i++)
            {
                char c = code[i];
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
                    else if (c == ';' && depth <= 0)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        private static string FirstWord(string text)
        {
            int i = 0;
            while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_'))
            {
                i++;
            }
            return text.Substring(0, i).ToUpperInvariant();
        }

        /// <summary>Re-reads header, data and routines from the rows, keeping the existing VData/VRoutine objects by name.</summary>
        private void Parse()
        {
            Dictionary<string, VData> oldData = new Dictionary<string, VData>(StringComparer.OrdinalIgnoreCase);
            foreach (VData data in _data)
            {
                oldData[data.Name] = data;
            }
            Dictionary<string, VRoutine> oldRoutines = new Dictionary<string, VRoutine>(StringComparer.OrdinalIgnoreCase);
            foreach (VRoutine routine in _routines)
            {
                oldRoutines[routine.Name] = routine;
            }
            List<VData> newData = new List<VData>();
            List<VRoutine> newRoutines = new List<VRoutine>();

            bool headerSeen = false;
            bool inRecord = false;
            string routineEnd = null;
            Match routineMatch = null;
            int routineStart = 0;
            StringBuilder decl = null;
            int declStart = 0;
            int depth = 0;
            _endModuleRow = 0;

            for (int i = 0; i < _rows.Count; i++)
            {
                int row = i + 1;
                string code = StripComment(_rows[i]);
                if (decl != null)
                {
                    int end = FindTerminator(code, ref depth);
                    if (end < 0)
                    {
                        decl.Append('\n').Append(code);
                        continue;
                    }
                    decl.Append('\n').Append(code.Substring(0, end));
                    AddData(decl.ToString(), declStart, row, _rows[i].Substring(end + 1), oldData, newData);
                    decl = null;
                    continue;
                }

                string trimmed = code.Trim();
                if (trimmed.Length == 0)
                {
                    continue;
                }
                string first = FirstWord(trimmed);
                if (!headerSeen && first == "MODULE")
                {
                    ParseHeader(trimmed);
                    headerSeen = true;
                    continue;
                }
                if (inRecord)
                {
                    inRecord = first != "ENDRECORD";
                    continue;
                }
                if (routineEnd != null)
                {
                    if (first == routineEnd)
                    {
                        AddRoutine(routineMatch, routineStart, row, oldRoutines, newRoutines);
                        routineEnd = null;
                    }
                    continue;
                }
                if (first == "ENDMODULE")
                {
                    _endModuleRow = row;
                    break;
                }
                if (first == "RECORD")
                {
                    inRecord = true;
                    continue;
                }

                string rest = trimmed;
                string keyword = first;
                if (keyword == "LOCAL" || keyword == "TASK")
                {
                    rest = trimmed.Substring(keyword.Length).TrimStart();
                    keyword = FirstWord(rest);
                }
                if (keyword == "PROC" || keyword == "FUNC" || keyword == "TRAP")
                {
                    Match match = RoutineRegex.Match(trimmed);
                    if (match.Success)
                    {
                        routineMatch = match;
                        routineStart = row;
                        routineEnd = "END" + keyword;
                    }
                }
                else if (keyword == "PERS" || keyword == "VAR" || keyword == "CONST")
                {
                    depth = 0;
                    int end = FindTerminator(code, ref depth);
                    if (end < 0)
                    {
                        decl = new StringBuilder(code);
                        declStart = row;
                    }
                    else
                    {
                        AddData(code.Substring(0, end), row, row, _rows[i].Substring(end + 1), oldData, newData);
                    }
                }
            }
            if (routineEnd != null)
            {
                AddRoutine(routineMatch, routineStart, _rows.Count, oldRoutines, newRoutines);
            }

            foreach (VData data in oldData.Values.Where(d => !newData.Contains(d)))
            {
                data.MarkDeleted();
            }
            _data = newData;
            _routines = newRoutines;
        }

        private void ParseHeader(string header)
        {
            Match match = HeaderRegex.Match(header);
            _attributes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (!match.Success)
            {
                return;
            }
            _name = match.Groups[1].Value;
            foreach (string attribute in match.Groups[2].Value.Split(','))
            {
                if (attribute.Trim().Length > 0)
                {
                    _attributes.Add(attribute.Trim());
                }
            }
        }

        private void AddData(string statement, int startRow, int endRow, string trailing,
            Dictionary<string, VData> oldData, List<VData> newData)
        {
            Match match = DeclRegex.Match(statement);
            if (!match.Success)
            {
                return;
            }
            string name = match.Groups[4].Value;
            // A second declaration of a name already read in this module is skipped without any
            // error in this stub, unlike RAPID, where declaring the same name twice in one module
            // is an error.
            if (newData.Any(d => VirtualController.Same(d.Name, name)))
            {
                return;
            }
            VData data;
            if (!oldData.TryGetValue(name, out data))
            {
                data = new VData(this);
            }
            List<int> dimensions = new List<int>();
            if (match.Groups[5].Success)
            {
                foreach (string dim in match.Groups[5].Value.Split(','))
                {
                    int size;
                    // A dimension that is not a plain integer gives a size of 0 in this stub,
                    // while RAPID also accepts a named constant as an array dimension and uses its
                    // value.
                    int.TryParse(dim.Trim(), out size);
                    dimensions.Add(size);
                }
            }
            int assign = statement.IndexOf(":=", StringComparison.Ordinal);
            string head = Regex.Replace((assign >= 0 ? statement.Substring(0, assign) : statement).Trim(), @"\s+", " ");
            string startText = _rows[startRow - 1];
            string indent = startText.Substring(0, startText.Length - startText.TrimStart().Length);
            string value = match.Groups[6].Success ? RapidText.Compact(match.Groups[6].Value) : null;
            data.Update(name, match.Groups[2].Value.ToUpperInvariant(), match.Groups[3].Value,
                VirtualController.Same(match.Groups[1].Value, "LOCAL"), VirtualController.Same(match.Groups[1].Value, "TASK"),
                dimensions.ToArray(), startRow, endRow, indent + head, trailing, value);
            newData.Add(data);
        }

        private void AddRoutine(Match match, int startRow, int endRow,
            Dictionary<string, VRoutine> oldRoutines, List<VRoutine> newRoutines)
        {
            bool isFunc = match.Groups[4].Success;
            string name = isFunc ? match.Groups[5].Value : match.Groups[3].Value;
            string kind = (isFunc ? match.Groups[4].Value : match.Groups[2].Value).ToUpperInvariant();
            VRoutine routine;
            if (!oldRoutines.TryGetValue(name, out routine) || newRoutines.Contains(routine))
            {
                routine = new VRoutine(this);
            }
            routine.Update(name, kind, match.Groups[1].Success, startRow, endRow);
            newRoutines.Add(routine);
        }

        #endregion
    }
}
