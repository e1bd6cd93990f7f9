// Stands in for the configuration database of the Cynotor management service: the configuration
// tree of all machines (absolute keys such as \machines\<host>\<app>\<instance>\system\...,
// each holding named integer or string values), kept in a text file. The local agent (Agent.cs)
// hands values out of it; a change made through Apply or Reload is saved and reported through
// Changed, so both sides of the service (the agent and the master, Master.cs) see the same tree.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Cynotor.Stubs.ManagementService
{
	/// <summary>
	/// One stored value: an integer, or a string (Encrypted marks a string held as ciphertext).
	/// </summary>
	public class ConfigurationValue
	{
		public bool IsInteger { get; private set; }
		public int Integer { get; private set; }
		public string Text { get; private set; }
		public bool Encrypted { get; private set; }

		public static ConfigurationValue FromInteger(int value) { return new ConfigurationValue { IsInteger = true, Integer = value }; }
		public static ConfigurationValue FromString(string value, bool encrypted = false) { return new ConfigurationValue { Text = value, Encrypted = encrypted }; }

		public override bool Equals(object obj)
		{
			ConfigurationValue other = obj as ConfigurationValue;
			return other != null && other.IsInteger == IsInteger && other.Integer == Integer && other.Text == Text && other.Encrypted == Encrypted;
		}

		public override int GetHashCode() { return IsInteger ? Integer : (Text ?? "").GetHashCode(); }

		public override string ToString()
		{
			if (IsInteger)
				return Integer.ToString();
			return (Encrypted ? "enc " : "") + "\"" + Text + "\"";
		}
	}

	/// <summary>
	/// One value of the tree; in a change OldValue or NewValue is null for an insert or a delete.
	/// </summary>
	public class ConfigurationChange
	{
		public string Key;
		public string Name;
		public ConfigurationValue OldValue;
		public ConfigurationValue NewValue;
	}

	/// <summary>
	/// Keys are kept as written ("\" separated, leading "\", no trailing "\"); keys and value names
	/// compare without case. File format: a line "[key]" opens a key, then "name = 12" (integer),
	/// name = "text" (string) or name = enc "ciphertext" (encrypted string); '#' starts a comment; "%machine%" in a key stands
	/// for this machine's name.
	/// Callers serialise access (the agent runs inside the framework's lock).
	/// </summary>
	public class ConfigurationStore
	{
		private SortedDictionary<string, SortedDictionary<string, ConfigurationValue>> _Tree = new SortedDictionary<string, SortedDictionary<string, ConfigurationValue>>(StringComparer.OrdinalIgnoreCase);

		private string FileName { get; set; }

		/// <summary>
		/// Raised after each Apply or Reload that changed at least one value.
		/// </summary>
		public event Action<List<ConfigurationChange>> Changed;

		public ConfigurationStore(string fileName)
		{
			FileName = fileName;
			if (File.Exists(fileName))
				_Tree = Read(fileName);
		}

		public static string NormalizeKey(string key)
		{
			string k = "\\" + (key ?? "").Trim().Trim('\\');
			return k;
		}

		/// <summary>
		/// Every value at or below the key ("\" is the whole tree), as (key, name, value) changes
		/// with only NewValue set.
		/// </summary>
		public List<ConfigurationChange> ValuesUnder(string key)
		{
			string k = NormalizeKey(key);
			return _Tree.Where(pair => IsUnder(pair.Key, k))
			            .SelectMany(pair => pair.Value.Select(v => new ConfigurationChange { Key = pair.Key, Name = v.Key, NewValue = v.Value }))
			            .ToList();
		}

		public static bool IsUnder(string key, string parent)
		{
			return parent == "\\" || string.Equals(key, parent, StringComparison.OrdinalIgnoreCase) || key.StartsWith(parent + "\\", StringComparison.OrdinalIgnoreCase);
		}

		public ConfigurationValue Get(string key, string name)
		{
			SortedDictionary<string, ConfigurationValue> values;
			ConfigurationValue value;
			return _Tree.TryGetValue(NormalizeKey(key), out values) && values.TryGetValue(name, out value) ? value : null;
		}

		/// <summary>
		/// Applies a whole commit (each change: NewValue inserts or overwrites, null deletes) with
		/// one save and one Changed report.
		/// </summary>
		public void Apply(IEnumerable<ConfigurationChange> changes)
		{
			var newTree = Copy(_Tree);
			foreach (ConfigurationChange change in changes)
				Put(newTree, NormalizeKey(change.Key), change.Name, change.NewValue);
			Replace(newTree);
		}

		/// <summary>
		/// Reads the file again (after it was edited by hand) and reports what differs.
		/// </summary>
		public void Reload()
		{
			Replace(File.Exists(FileName) ? Read(FileName) : new SortedDictionary<string, SortedDictionary<string, ConfigurationValue>>(StringComparer.OrdinalIgnoreCase));
		}

		private void Replace(SortedDictionary<string, SortedDictionary<string, ConfigurationValue>> newTree)
		{
			var changes = Diff(_Tree, newTree);
			_Tree = newTree;
			if (changes.Count == 0)
				return;
			Write(FileName, _Tree);
			Changed?.Invoke(changes);
		}

		private static List<ConfigurationChange> Diff(SortedDictionary<string, SortedDictionary<string, ConfigurationValue>> oldTree, SortedDictionary<string, SortedDictionary<string, ConfigurationValue>> newTree)
		{
			var changes = new List<ConfigurationChange>();
			foreach (string key in oldTree.Keys.Union(newTree.Keys, StringComparer.OrdinalIgnoreCase))
			{
				SortedDictionary<string, ConfigurationValue> oldValues, newValues;
				oldTree.TryGetValue(key, out oldValues);
				newTree.TryGetValue(key, out newValues);
				var names = (oldValues?.Keys ?? Enumerable.Empty<string>()).Union(newValues?.Keys ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);
				foreach (string name in names)
				{
					ConfigurationValue oldValue = null, newValue = null;
					oldValues?.TryGetValue(name, out oldValue);
					newValues?.TryGetValue(name, out newValue);
					if (!Equals(oldValue, newValue))
						changes.Add(new ConfigurationChange { Key = key, Name = name, OldValue = oldValue, NewValue = newValue });
				}
			}
			return changes;
		}

		private static void Put(SortedDictionary<string, SortedDictionary<string, ConfigurationValue>> tree, string key, string name, ConfigurationValue value)
		{
			SortedDictionary<string, ConfigurationValue> values;
			if (!tree.TryGetValue(key, out values))
			{
				if (value == null)
					return;
				values = new SortedDictionary<string, ConfigurationValue>(StringComparer.OrdinalIgnoreCase);
				tree.Add(key, values);
			}
			if (value != null)
				values[name] = value;
			else if (values.Remove(name) && values.Count == 0)
				tree.Remove(key);
		}

		private static SortedDictionary<string, SortedDictionary<string, ConfigurationValue>> Copy(SortedDictionary<string, SortedDictionary<string, ConfigurationValue>> tree)
		{
			var copy = new SortedDictionary<string, SortedDictionary<string, ConfigurationValue>>(StringComparer.OrdinalIgnoreCase);
			foreach (var pair in tree)
				copy.Add(pair.Key, new SortedDictionary<string, ConfigurationValue>(pair.Value, StringComparer.OrdinalIgnoreCase));
			return copy;
		}

		private static SortedDictionary<string, SortedDictionary<string, ConfigurationValue>> Read(string fileName)
		{
			var tree = new SortedDictionary<string, SortedDictionary<string, ConfigurationValue>>(StringComparer.OrdinalIgnoreCase);
			string key = "\\";
			int lineNumber = 0;
			foreach (string raw in File.ReadAllLines(fileName, Encoding.UTF8))
			{
				lineNumber++;
				string line = raw.Trim();
				if (line.Length == 0 || line.StartsWith("#"))
					continue;
				if (line.StartsWith("[") && line.EndsWith("]"))
				{
					key = NormalizeKey(line.Substring(1, line.Length - 2).Replace("%machine%", Environment.MachineName));
					continue;
				}
				int equals = line.IndexOf('=');
				if (equals <= 0)
					throw new FormatException(string.Format("{0}({1}): expected [key] or name = value", fileName, lineNumber));
				string name = line.Substring(0, equals).Trim();
				string text = line.Substring(equals + 1).Trim();
				ConfigurationValue value;
				int number;
				bool encrypted = text.StartsWith("enc ");
				if (encrypted)
					text = text.Substring(4).Trim();
				if (text.Length >= 2 && text.StartsWith("\"") && text.EndsWith("\""))
					value = ConfigurationValue.FromString(text.Substring(1, text.Length - 2), encrypted);
				else if (!encrypted && int.TryParse(text, out number))
					value = ConfigurationValue.FromInteger(number);
				else
					value = ConfigurationValue.FromString(text, encrypted);
				Put(tree, key, name, value);
			}
			return tree;
		}

		private static void Write(string fileName, SortedDictionary<string, SortedDictionary<string, ConfigurationValue>> tree)
		{
			var text = new StringBuilder();
			text.AppendLine("# Configuration tree of the management-service stand-in: [key], then name = value.");
			foreach (var pair in tree)
			{
				text.AppendLine();
				text.AppendLine("[" + pair.Key + "]");
				foreach (var value in pair.Value)
					text.AppendLine(value.Key + " = " + value.Value);
			}
			File.WriteAllText(fileName, text.ToString(), new UTF8Encoding(false));
		}
	}
}
