/*
 * Reads and writes ini values by loading the whole UTF-8 file on every call, under one lock shared
 * by all instances in the process. Both GetValue and SetValue locate the key with Find. Its return
 * value encodes three cases: the key's line, a missing section, or the insertion point at the end
 * of an existing section. SetValue rewrites the full file through a temporary file and
 * File.Replace.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Utility
{
    /// <summary>
    /// ini 文件读写，文件不存在时创建，不存在的键读出 ""
    /// </summary>
    public class IniFiles
    {
        /// <summary>
        /// Static, so two instances on the same file in one process never interleave; it does
        /// nothing for other processes.
        /// </summary>
        private static readonly object _lock = new object();
        public string FileName;

        public IniFiles(string fileName)
        {
            FileName = fileName;
            lock (_lock)
            {
                if (!File.Exists(FileName))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(FileName));
                    File.WriteAllText(FileName, "");
                }
            }
        }

        public string GetValue(string section, string key)
        {
            lock (_lock)
            {
                List<string> lines = new List<string>(File.ReadAllLines(FileName, Encoding.UTF8));
                int index = Find(lines, section, key);
                // Only the first '=' splits, so a line "cmd = a=b" yields "a=b".
                return index < 0 ? "" : lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
            }
        }

        public void SetValue(string section, string key, string value)
        {
            lock (_lock)
            {
                List<string> lines = new List<string>(File.ReadAllLines(FileName, Encoding.UTF8));
                int index = Find(lines, section, key);
                if (index >= 0)
                {
                    lines[index] = key + "=" + value;
                }
                else if (index == -1)
                {
                    lines.Add("[" + section + "]");
                    lines.Add(key + "=" + value);
                }
                else
                {
                    // Example: a header at index 3 and a last key at 5 make end 6 and Find return
                    // -8, so the new line goes in at 6, just after the section.
                    lines.Insert(-index - 2, key + "=" + value);
                }
                // 先写临时文件再替换，别的进程读到的总是完整的文件
                string temp = FileName + "." + Guid.NewGuid().ToString("N");
                File.WriteAllLines(temp, lines, new UTF8Encoding(false));
                // File.Replace needs FileName to exist, which the constructor ensures.
                File.Replace(temp, FileName, null);
            }
        }

        /// <summary>
        /// 键所在行；节不存在为 -1；节存在而键不存在为 -(节末行号 + 2)
        /// </summary>
        private static int Find(List<string> lines, string section, string key)
        {
            int end = -1;
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
                }
                else if (inSection)
                {
                    int eq = line.IndexOf('=');
                    // Lines without '=' or starting with it are skipped; names are compared
                    // trimmed and case-insensitively.
                    if (eq > 0 && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    {
                        return i;
                    }
                }
                if (inSection)
                {
                    // end also moves past blank and unmatched lines, so it lands just before the
                    // next header; with a repeated section it follows the last copy.
                    end = i + 1;
                }
            }
            // end is at least 1 once the section is found, so the result is at most -3 and never
            // clashes with -1 or a line index.
            return end < 0 ? -1 : -end - 2;
        }
    }
}
