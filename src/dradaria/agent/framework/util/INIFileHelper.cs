/*
 * Edits one INI file in place. It reads every line, finds the span of the requested section,
 * replaces, inserts or removes a single key line, and writes the whole file back. Each call
 * rereads the file, and no state besides the path is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace dradaria.agent.framework.util
{
    /// <summary>
    /// Writes entries of an INI file ("[section]" lines followed by "key=value" lines).
    /// </summary>
    public class INIFileHelper
    {
        private readonly string m_path;

        public INIFileHelper(string path)
        {
            m_path = path;
        }

        /// <summary>
        /// Sets key in section, adding the section or key when missing and keeping every other
        /// line. A null value removes the key. The file is created when missing.
        /// </summary>
        public void WriteValue(string section, string key, string value)
        {
            List<string> lines = File.Exists(m_path) ? new List<string>(File.ReadAllLines(m_path)) : new List<string>();
            // start is the index of the first matching header, or -1 if there is none. end is the
            // index of the next header of any name, or the line count when the section runs to the
            // end of the file.
            int start = -1;
            int end = lines.Count;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    if (start >= 0)
                    {
                        end = i;
                        break;
                    }
                    if (String.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase))
                    {
                        start = i;
                    }
                }
            }

            string entry = key + "=" + value;
            if (start < 0)
            {
                if (value == null)
                {
                    return;
                }
                lines.Add("[" + section + "]");
                lines.Add(entry);
            }
            else
            {
                int found = -1;
                // last follows the final line in the section that is neither blank nor a comment,
                // so a new key goes after it rather than after trailing blank lines. In an empty
                // section it stays on the header.
                int last = start;
                for (int i = start + 1; i < end && found < 0; i++)
                {
                    string line = lines[i].Trim();
                    if (line.Length == 0 || line.StartsWith(";"))
                    {
                        continue;
                    }
                    last = i;
                    int equals = line.IndexOf('=');
                    // Requiring equals > 0 skips lines that have no '=' or start with '='. Keys
                    // compare without regard to case or surrounding spaces.
                    if (equals > 0 && String.Equals(line.Substring(0, equals).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    {
                        found = i;
                    }
                }

                if (found >= 0 && value == null)
                {
                    lines.RemoveAt(found);
                }
                else if (found >= 0)
                {
                    lines[found] = entry;
                }
                else if (value != null)
                {
                    // Example: the lines "[net]", "ip=1", "", "[dns]" with a write of key mask
                    // give last = 1. The new "mask=..." line therefore lands at index 2, and the
                    // blank line stays just before [dns].
                    lines.Insert(last + 1, entry);
                }
            }
            File.WriteAllLines(m_path, lines);
        }
    }
}
