using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace Rendavio
{
    /// <summary>
    /// Reads comma-separated TextAssets. Cells are trimmed, a cell may be quoted to hold commas
    /// ("" inside quotes is one quote), and blank lines are skipped. No line is treated as a header
    /// except by ParseCSVFileToStringDictionary.
    /// </summary>
    public static class CSVParser
    {
        private const char c_separator = ',';
        private const char c_quote = '"';

        /// <summary>
        /// One array of cells per non-blank line, in file order.
        /// </summary>
        public static List<string[]> ParseCSVFileToStringArray(TextAsset csvFile)
        {
            List<string[]> lines = new List<string[]>();
            foreach (string line in csvFile.text.Split('\n'))
            {
                if (line.Trim().Length == 0)
                {
                    continue;
                }
                lines.Add(SplitLine(line));
            }
            return lines;
        }

        /// <summary>
        /// Every non-empty cell of the file, line after line.
        /// </summary>
        public static List<string> ParseCSVFileToStringList(TextAsset csvFile)
        {
            List<string> cells = new List<string>();
            foreach (string[] line in ParseCSVFileToStringArray(csvFile))
            {
                foreach (string cell in line)
                {
                    if (cell.Length > 0)
                    {
                        cells.Add(cell);
                    }
                }
            }
            return cells;
        }

        /// <summary>
        /// The first line names the columns. Each later line is keyed by its first cell and maps
        /// the other column names to its cells; missing cells are left out.
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> ParseCSVFileToStringDictionary(TextAsset csvFile)
        {
            return ParseCSVFileToStringDictionary<string>(csvFile, value => value);
        }

        public static Dictionary<string, Dictionary<string, T>> ParseCSVFileToStringDictionary<T>(TextAsset csvFile, Func<string, T> converter)
        {
            Dictionary<string, Dictionary<string, T>> rows = new Dictionary<string, Dictionary<string, T>>();
            List<string[]> lines = ParseCSVFileToStringArray(csvFile);
            if (lines.Count == 0)
            {
                return rows;
            }

            string[] header = lines[0];
            for (int i = 1; i < lines.Count; ++i)
            {
                string[] line = lines[i];
                Dictionary<string, T> row = new Dictionary<string, T>();
                for (int column = 1; column < header.Length && column < line.Length; ++column)
                {
                    row[header[column]] = converter(line[column]);
                }
                // A repeated key keeps its last line.
                rows[line[0]] = row;
            }
            return rows;
        }

        /// <summary>
        /// Reads a float with '.' as decimal mark whatever the device culture. An empty cell gives
        /// 0; an unreadable one gives 0 and logs an error.
        /// </summary>
        public static float ConvertToFloat(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return 0f;
            }

            float result;
            if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
            {
                return result;
            }

            Debug.LogError("CSVParser: \"" + value + "\" is not a float");
            return 0f;
        }

        /// <summary>
        /// "true", "yes" and "1" (any case) are true; anything else is false.
        /// </summary>
        public static bool ConvertToBool(string value)
        {
            string trimmed = value.Trim().ToLowerInvariant();
            return trimmed == "true" || trimmed == "yes" || trimmed == "1";
        }

        private static string[] SplitLine(string line)
        {
            List<string> cells = new List<string>();
            StringBuilder cell = new StringBuilder();
            bool inQuotes = false;

            for (int i = 0; i < line.Length; ++i)
            {
                char c = line[i];
                if (inQuotes)
                {
                    if (c == c_quote)
                    {
                        if (i + 1 < line.Length && line[i + 1] == c_quote)
                        {
                            cell.Append(c_quote);
                            ++i;
                        }
                        else
                        {
                            inQuotes = false;
                        }
                    }
                    else
                    {
                        cell.Append(c);
                    }
                }
                else if (c == c_quote)
                {
                    inQuotes = true;
                }
                else if (c == c_separator)
                {
                    cells.Add(cell.ToString().Trim());
                    cell.Length = 0;
                }
                else
                {
                    cell.Append(c);
                }
            }
            cells.Add(cell.ToString().Trim());
            return cells.ToArray();
        }
    }
}
