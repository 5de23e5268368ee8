using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace dradaria.agent.framework.util
{
    /// <summary>
    /// The agent's message texts, looked up by key in the catalog Messages.txt that ships beside
    /// the program (one KEY=Text a line; "\n" in a text marks a line break).
    /// </summary>
    public static class NLocalMsg
    {
        public const string CATALOG_FILE = "Messages.txt";

        private static Dictionary<string, string> catalog;

        public static string Get_Exception_String(string key)
        {
            return Lookup(key).Replace("\\n", " ");
        }

        /// <summary>
        /// The text of a message of the given category (0 status, 2 task error, 3 device error);
        /// the catalog holds one text per key for every category.
        /// </summary>
        public static string Get_Exception_String(string key, int category)
        {
            return Get_Exception_String(key);
        }

        public static string Get_MultilineException_String(string key)
        {
            return Lookup(key).Replace("\\n", Environment.NewLine);
        }

        /// <summary>The text of the key, or the key itself when the catalog has no such entry.</summary>
        private static string Lookup(string key)
        {
            string text;
            return Catalog().TryGetValue(key, out text) ? text : key;
        }

        private static Dictionary<string, string> Catalog()
        {
            lock (typeof(NLocalMsg))
            {
                if (catalog == null)
                {
                    catalog = new Dictionary<string, string>();
                    string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, CATALOG_FILE);
                    foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
                    {
                        int separator = line.IndexOf('=');
                        if (separator > 0 && !line.StartsWith("#"))
                        {
                            catalog[line.Substring(0, separator).Trim()] = line.Substring(separator + 1);
                        }
                    }
                }
                return catalog;
            }
        }
    }
}
