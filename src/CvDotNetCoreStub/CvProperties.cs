/*
 * Reads and writes a text file of name and value pairs, one per line, split at a separator, and
 * re-reads it from disk at most every 30 seconds. Both GetValue overloads call the timed reload
 * before looking up a key, so edits to the file show up without a restart. Each load builds a
 * fresh case-insensitive dictionary and swaps it in, and the lock only keeps two threads from
 * reloading at the same time. SetValue changes memory only, and the change is lost at the next
 * timed reload unless Save runs first.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;

namespace CvDotNetCoreStub
{
    // for Implementing Locking mechanism for refreshing the Dictionary
    public class CvProperties
    {
        private string separator;
        private Dictionary<string, string> properties;
        private string filename;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first read after construction loads the file a
        /// second time.
        /// </summary>
        private DateTime _lastRefreshTime;
        private const int _refreshTimeInterval = 30 * 1000; // milliseconds
        private object _lock = new object();

        public CvProperties(string file, string separator = " ")
        {
            this.separator = separator;
            reload(file);
        }

        /// <summary>
        /// The lookup goes through GetValue(field), which returns null for a missing key; defValue
        /// is returned in that case.
        /// </summary>
        public string GetValue(string field, string defValue)
        {
            reload();
            if (GetValue(field) != null)
            {
                return GetValue(field);
            }
            else
            {
                return defValue;
            }
        }

        public string GetValue(string field)
        {
            reload();
            if (!properties.ContainsKey(field))
            {
                return null;
            }
            return properties[field];
        }

        public void SetValue(string field, string value)
        {
            if (!properties.ContainsKey(field))
            {
                properties.Add(field, value.ToString());
            }
            else
            {
                properties[field] = value.ToString();
            }
        }

        public void Save()
        {
            Save(this.filename);
        }

        /// <summary>
        /// Truncates the file and writes each entry as name, separator, value; entries whose value
        /// is empty or whitespace are dropped. The trailing reload only re-reads the file when 30
        /// seconds have passed since the last load.
        /// </summary>
        public void Save(string filename)
        {
            this.filename = filename;

            if (!File.Exists(filename))
                File.Create(filename).Dispose();

            StreamWriter file = new StreamWriter(new FileStream(filename, FileMode.Create, FileAccess.Write));

            foreach (string prop in properties.Keys.ToArray())
                if (!string.IsNullOrWhiteSpace(properties[prop]))
                    file.WriteLine(prop + separator + properties[prop]);

            file.Close();
            reload();
        }

        static string header = ".cv.filler";
        public void reload()
        {
            // The interval is checked before the lock and again inside it, so threads that waited
            // while another thread reloaded do not read the file a second time.
            if (DateTime.Now - _lastRefreshTime >= TimeSpan.FromMilliseconds(_refreshTimeInterval))
            {
                lock (_lock)
                {
                    if (DateTime.Now - _lastRefreshTime >= TimeSpan.FromMilliseconds(_refreshTimeInterval))
                    {
                        reload(filename);
                        _lastRefreshTime = DateTime.Now;
                    }
                }
            }
        }

        /// <summary>
        /// Fills a new dictionary and then puts it in place, so readers without the lock see the
        /// old or the new contents.
        /// </summary>
        public void reload(string filename)
        {
            this.filename = filename;
            Dictionary<string, string> fresh = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
            // A missing file is created empty, which leaves the dictionary empty, so every lookup
            // returns null or its default.
            if (File.Exists(filename))
                loadFromFile(filename, fresh);
            else
                File.Create(filename).Dispose();
            properties = fresh;
        }

        private void loadFromFile(string file, Dictionary<string, string> target)
        {
            foreach (string line in File.ReadAllLines(file))
            {
                // Blank lines, lines starting with ';', '#' or a single quote, and lines starting
                // with the header string are skipped.
                if ((String.IsNullOrEmpty(line)) ||
                    (line.StartsWith(";"))
                    || (line.StartsWith("#"))
                    || (line.StartsWith("'"))
                    || (line.StartsWith(header)))
                    continue;

                // A line without the separator holds no value and is skipped.
                int separatorIndex = line.IndexOf(separator);
                if (separatorIndex < 0)
                    continue;
                string propName = line.Substring(0, separatorIndex).Trim();
                // An inline comment after the separator ends the value, found by ';' first and
                // then '#'; e.g. "Port 8400 ; main" gives the name Port and the value 8400.
                int commentIndex = line.IndexOf(";", separatorIndex + 1);
                if (commentIndex < 0)
                {
                    commentIndex = line.IndexOf("#", separatorIndex + 1);
                }
                string propValue;
                if (commentIndex < 0)
                {
                    propValue = line.Substring(separatorIndex + 1).Trim();
                }
                else
                {
                    propValue = line.Substring(separatorIndex + 1, commentIndex - separatorIndex - 1).Trim();

                }
                // A value wrapped in matching double or single quotes loses them, so 'a b' stores
                // a b with its inner space.
                if ((propValue.StartsWith("\"") && propValue.EndsWith("\""))
                    || (propValue.StartsWith("'") && propValue.EndsWith("'")))
                {
                    propValue = propValue.Substring(1, propValue.Length - 2);
                }

                // A duplicate name, compared without case, makes Add throw; the empty catch keeps
                // the first occurrence.
                try
                {
                    target.Add(propName, propValue);
                }
                catch
                {
                }
            }
        }
    }
}
