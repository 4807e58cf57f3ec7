// A small working replacement of Easy Save 2 (ES2): values saved as plain text in files of the save
// folder (Application.persistentDataPath), one "tag=value" line a tag, lists comma-separated.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

public static class ES2
{
    // "name?tag=t" is the tag t of the file name; a plain name is the file's untagged value.
    private static (string file, string tag) Split(string path)
    {
        string[] parts = path.Split("?tag=");
        return (Path.Combine(Application.persistentDataPath, parts[0]), parts.Length > 1 ? parts[1] : string.Empty);
    }

    private static Dictionary<string, string> Read(string file)
    {
        return File.Exists(file)
            ? File.ReadAllLines(file).Select(l => l.Split('=', 2)).ToDictionary(p => p[0], p => p[1])
            : new Dictionary<string, string>();
    }

    public static bool Exists(string path)
    {
        (string file, string tag) = Split(path);
        return tag.Length == 0 ? File.Exists(file) : Read(file).ContainsKey(tag);
    }

    public static void Save<T>(T data, string path)
    {
        (string file, string tag) = Split(path);
        Dictionary<string, string> tags = tag.Length == 0 ? new Dictionary<string, string>() : Read(file);
        tags[tag] = data is IEnumerable list && !(data is string)
            ? string.Join(",", list.Cast<object>().Select(Convert.ToString))
            : Convert.ToString(data, CultureInfo.InvariantCulture);
        Directory.CreateDirectory(Application.persistentDataPath);
        File.WriteAllLines(file, tags.Select(p => p.Key + "=" + p.Value));
    }

    public static T Load<T>(string path)
    {
        (string file, string tag) = Split(path);
        return (T)Convert.ChangeType(Read(file)[tag], typeof(T), CultureInfo.InvariantCulture);
    }

    public static List<T> LoadList<T>(string path)
    {
        (string file, string tag) = Split(path);
        return Read(file)[tag].Split(',', StringSplitOptions.RemoveEmptyEntries)
            .Select(v => (T)Convert.ChangeType(v, typeof(T), CultureInfo.InvariantCulture)).ToList();
    }

    public static void Delete(string path)
    {
        File.Delete(Split(path).file);
    }
}
