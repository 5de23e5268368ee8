/*
 * Turns a task file into a Hashtable of task parameters. Read goes through the file line by line.
 * It sends the Files and TargetConfigs values through Items, which splits a bracketed list into
 * one field dictionary per item, and stores every other value as a string. A later line with the
 * same key replaces the earlier one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using dradaria.agent.framework;

namespace dradaria.agent.module.RemoteExecutionModule
{
    /// <summary>
    /// Reads a task file as RemoteExecutionTaskTestUtil writes it back into task parameters:
    /// one Key=Value a line; Files=[Digest=..|FileType=..|Length=..|Name=.. &amp; ...] becomes an
    /// ArrayList of ExeFile, TargetConfigs=[ip|key=value|.. &amp; ip2|..] a dictionary of settings
    /// per target, every other value a string.
    /// </summary>
    public static class TaskFile
    {
        /// <summary>
        /// The spaces belong to the separator, so "a&amp;b" stays one item.
        /// </summary>
        private const string ITEM_SEPARATOR = " & ";

        public static Hashtable Read(string path)
        {
            Hashtable taskParameter = new Hashtable();
            foreach (string line in File.ReadAllLines(path))
            {
                int separator = line.IndexOf('=');
                // Lines without '=', or starting with '=', are skipped.
                if (separator <= 0)
                {
                    continue;
                }
                string key = line.Substring(0, separator).Trim();
                // Only the key is trimmed; leading spaces of the value are kept.
                string value = line.Substring(separator + 1).TrimEnd('\r');
                if (key == "Files")
                {
                    ArrayList files = new ArrayList();
                    foreach (Dictionary<string, string> fields in Items(value, false))
                    {
                        // An item missing any of the four fields throws KeyNotFoundException, and
                        // a non-numeric Length throws FormatException.
                        files.Add(new ExeFile(fields["Name"], fields["FileType"], long.Parse(fields["Length"]), fields["Digest"]));
                    }
                    taskParameter[key] = files;
                }
                else if (key == "TargetConfigs")
                {
                    Dictionary<string, Dictionary<string, string>> configs = new Dictionary<string, Dictionary<string, string>>();
                    foreach (Dictionary<string, string> fields in Items(value, true))
                    {
                        // The item's name comes from the empty key, and a later item with the same
                        // name replaces the earlier one. The stored dictionary is the same object,
                        // so removing the name afterwards leaves only the settings in it.
                        configs[fields[""]] = fields;
                        fields.Remove("");
                    }
                    taskParameter[key] = configs;
                }
                else
                {
                    taskParameter[key] = value;
                }
            }
            return taskParameter;
        }

        /// <summary>
        /// Splits "[a|k=v|.. &amp; ..]" into one dictionary an item; with leadingName the first
        /// field of an item is its name, kept under the empty key.
        /// </summary>
        private static IEnumerable<Dictionary<string, string>> Items(string value, bool leadingName)
        {
            value = value.Trim();
            if (!value.StartsWith("[") || !value.EndsWith("]"))
            {
                throw new FormatException("A list value must be written [..]: " + value);
            }
            value = value.Substring(1, value.Length - 2);
            // RemoveEmptyEntries makes "[]" give no items. For example, "[pc1|port=5900 &
            // pc2|port=22]" gives two items.
            foreach (string item in value.Split(new string[] { ITEM_SEPARATOR }, StringSplitOptions.RemoveEmptyEntries))
            {
                Dictionary<string, string> fields = new Dictionary<string, string>();
                string[] parts = item.Split('|');
                for (int i = 0; i < parts.Length; i++)
                {
                    int separator = parts[i].IndexOf('=');
                    // The leading field is taken as the name even when it contains '='.
                    if (leadingName && i == 0)
                    {
                        fields[""] = parts[i].Trim();
                    }
                    else if (separator > 0)
                    {
                        // Field keys and values are not trimmed, and a repeated key keeps its last
                        // value.
                        fields[parts[i].Substring(0, separator)] = parts[i].Substring(separator + 1);
                    }
                }
                yield return fields;
            }
        }
    }
}
