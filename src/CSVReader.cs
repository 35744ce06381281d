/*
 * Reads a comma-separated table shipped under Resources (the path without its extension, e.g.
 * "CSVs/NB/NB_Cannon") into one dictionary per data line, keyed by the header line's column names.
 * A cell that reads as a whole number becomes an int, one that reads as a decimal a float, any
 * other cell stays a string. Empty lines are skipped, and a line shorter than the header only fills
 * the columns it has.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class CSVReader
{
    private static readonly char[] LineBreaks = { '\r', '\n' };

    public static List<Dictionary<string, object>> Read(string file)
    {
        var list = new List<Dictionary<string, object>>();
        TextAsset data = Resources.Load<TextAsset>(file);

        string[] lines = data.text.Split(LineBreaks, System.StringSplitOptions.RemoveEmptyEntries);
        if (lines.Length <= 1)
            return list;

        string[] header = lines[0].Split(',');
        for (int i = 1; i < lines.Length; i++)
        {
            string[] values = lines[i].Split(',');
            var entry = new Dictionary<string, object>();
            for (int j = 0; j < header.Length && j < values.Length; j++)
            {
                entry[header[j].Trim()] = ParseCell(values[j].Trim().Trim('"'));
            }
            list.Add(entry);
        }
        return list;
    }

    private static object ParseCell(string value)
    {
        int n;
        float f;
        if (int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out n))
            return n;
        if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out f))
            return f;
        return value;
    }
}
