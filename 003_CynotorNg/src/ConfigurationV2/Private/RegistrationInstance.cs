/*
 * Binds configuration entries onto instances of the caller's BindingClass by reading attributes on
 * its public properties, and reports additions, removals and changes to a subscriber. The
 * constructor fixes the mode once: tree mode when BindingClass has a ConfigTreeNodes or
 * ConfigTreeNode property, otherwise a flat name/value mode. TryBinding returns the current
 * bindings: tree mode builds each child node recursively with BuildConfig, and flat mode binds
 * each matching path's entries with TryToBind. UpdateConfig (tree mode only) and UpdatedClassData
 * rebuild the old and new values and call ISubScribe_New, ISubScribe_Deleted or ISubScribe_Changed
 * on Itf. Cancel clears Itf, so later notifications are skipped. Every dbs argument maps a key
 * path to that node's entries, keyed by entry name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Cynotor.Ng.ConfigurationV2.Private
{
    /// <summary>
    /// The new() constraint lets TryToBind create the starting object with new BindingClass().
    /// BuildConfig instead uses Activator.CreateInstance, so nested node types also need a public
    /// parameterless constructor.
    /// </summary>
    internal class RegistrationInstance<BindingClass> : RegistrationInstance where BindingClass : new()
    {
        /// <summary>
        /// Opaque object supplied at registration and handed back as is in every subscriber
        /// callback.
        /// </summary>
        private object _ClientReference;
        /// <summary>
        /// Tree is computed once here from BindingClass's attributes, so the binding mode cannot
        /// change for the lifetime of the registration.
        /// </summary>
        public RegistrationInstance(ISubScribe<BindingClass> itf, object clientReference, string combinedKey, EConfigLocation location, string key) : base(combinedKey, location, key)
        {
            Itf = itf;
            _ClientReference = clientReference;
            Tree = IsTree();
        }
        /// <summary>
        /// Set to null by Cancel. UpdatedClassData and UpdateConfig check for null before calling.
        /// </summary>
        public ISubScribe<BindingClass> Itf { get; private set; } = null;
        //This method build tree structured objects, can recurs itself
        private object BuildConfig(string key, Type type, SortedList<string, SortedList<string, ConfigurationEntry>> dbs, bool reportErrors)
        {
            // An empty or whitespace key returns a fresh instance with constructor defaults,
            // without reading dbs and without any OK or error report.
            if (string.IsNullOrWhiteSpace(key))
                return Activator.CreateInstance(type);

            // If any assignment below fails, res is replaced by a fresh instance, which discards
            // properties already set. The loop keeps going, so later properties are set on the
            // replacement.
            var res = Activator.CreateInstance(type);
            // Only public properties are visited. Each attribute on a property is checked against
            // every kind below, so one property can be handled more than once.
            foreach (var prop in type.GetProperties())
            {
                if (prop.GetCustomAttributes(true).Count() > 0)
                {
                    foreach (var attr in prop.GetCustomAttributes(true))
                    {
                        //ConfigTreeNodes can exist 0..n times
                        if (attr.GetType() == typeof(ConfigTreeNodesAttribute))
                        {
                            var name = (attr as ConfigTreeNodesAttribute).Name;
                            // This is a plain prefix test on the key text. With key "A" and name
                            // "N", any key starting with "A" + separator + "N" matches, including
                            // keys deeper in the tree.
                            var gcs = dbs.Keys.Where(x => x.StartsWith(key + ConfigurationEntry.pathSeparationCharacter + name));
                            var type2 = prop.PropertyType;
                            // Only List<T> properties are filled for ConfigTreeNodes. A property
                            // of any other type carrying that attribute is left as the constructor
                            // set it.
                            if (type2.IsGenericType && type2.GetGenericTypeDefinition() == typeof(List<>))
                            {
                                var type3 = type2.GetGenericArguments()[0];
                                var list = (IList)Activator.CreateInstance(type2);
                                // With no matching key the property still gets an empty list,
                                // never null. The continue then skips this property's remaining
                                // attributes.
                                if (gcs.Count() == 0)
                                {
                                    prop.SetValue(res, list, null);
                                    continue;
                                }
                                // Picks the matching key with the fewest characters (ties keep the
                                // earlier key) and counts its segments. For matches "A\N\x" and
                                // "A\N\x\y", the shortest is "A\N\x", giving 3.
                                int shortest = gcs.Aggregate((max, curr) => max.Length > curr.Length ? curr : max).Split(ConfigurationEntry.pathSeparationCharacter).Length;

                                // Keeps only matches at that depth, meaning the top-level nodes
                                // under the prefix, in dbs key order. For the example above only
                                // "A\N\x" is kept, and it becomes one list element.
                                var ggcs = dbs.Where(x => x.Key.StartsWith(key + ConfigurationEntry.pathSeparationCharacter + name) && x.Key.Split(ConfigurationEntry.pathSeparationCharacter).Length == shortest).Select(x => x.Key);
                                foreach (var item in ggcs)
                                {
                                    // Recurses with the child's full key as the new base, so that
                                    // element's own properties are read from entries stored under
                                    // that key.
                                    var newelement = BuildConfig(item, type3, dbs, reportErrors);
                                    list.Add(newelement);
                                }
                                prop.SetValue(res, list, null);
                            }
                        }
                        if (attr.GetType() == typeof(ConfigTreeNodeAttribute))
                        {
                            var name = (attr as ConfigTreeNodeAttribute).Name;
                            // This is an exact key match, so because SortedList keys are unique
                            // there is at most one hit.
                            var gcs = dbs.Keys.Where(x => x.Equals(key + ConfigurationEntry.pathSeparationCharacter + name));
                            var type2 = prop.PropertyType;
                            // With no entry for the node, the property gets a new instance of its
                            // type with constructor defaults, and the property's other attributes
                            // are skipped.
                            if (gcs.Count() == 0)
                            {
                                prop.SetValue(res, Activator.CreateInstance(type2), null);
                                continue;
                            }
                            int shortest = gcs.Aggregate((max, curr) => max.Length > curr.Length ? curr : max).Split(ConfigurationEntry.pathSeparationCharacter).Length;
                            // Filters again by prefix at the same depth as the exact key and takes
                            // the first in dbs order. The chosen key is the base for the recursive
                            // build.
                            var ggcs = dbs.Where(x => x.Key.StartsWith(key + ConfigurationEntry.pathSeparationCharacter + name) && x.Key.Split(ConfigurationEntry.pathSeparationCharacter).Length == shortest).FirstOrDefault();
                            string location = ggcs.Key;
                            var newelement = BuildConfig(location, type2, dbs, reportErrors);
                            prop.SetValue(res, newelement, null);
                        }
                        // A name/value property reads from the entries stored under key itself. If
                        // key has no entries, an empty list is used so the missing-value path
                        // below runs.
                        if (attr.GetType() == typeof(ConfigNameValueAttribute))
                        {
                            SortedList<string, ConfigurationEntry> children = new SortedList<string, ConfigurationEntry>();
                            if (dbs.ContainsKey(key))
                                children = dbs[key];

                            var tmp = attr as ConfigNameValueAttribute;
                            ConfigurationEntry configEntry;
                            if (children.TryGetValue(tmp.Name, out configEntry))
                            {
                                try
                                {
                                    // String entries parse into enums by name, ignoring case;
                                    // other types go through Convert.ChangeType. Integer entries
                                    // become enums through Enum.ToObject. For example, Integer
                                    // 8080 gives 8080 on an int property and "8080" on a string
                                    // property. Other entry types assign nothing.
                                    switch (configEntry.Type)
                                    {
                                        case ConfigurationEntry.ConfigType.String:
                                            if (prop.PropertyType.BaseType.Name == "Enum")
                                                prop.SetValue(res, Enum.Parse(prop.PropertyType, configEntry.StringVal, true), null);
                                            else
                                                prop.SetValue(res, Convert.ChangeType(configEntry.StringVal, prop.PropertyType), null);
                                            break;
                                        case ConfigurationEntry.ConfigType.Integer:
                                            if (prop.PropertyType.BaseType.Name == "Enum")
                                                prop.SetValue(res, Enum.ToObject(prop.PropertyType, configEntry.IntegerVal), null);
                                            else
                                                prop.SetValue(res, Convert.ChangeType(configEntry.IntegerVal, prop.PropertyType), null);
                                            break;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // The error is logged and reported under AbsoluteKey, not
                                    // under the node's own key, and the partly built object is
                                    // then replaced.
                                    string meddelande = string.Empty;
                                    switch (configEntry.Type)
                                    {
                                        case ConfigurationEntry.ConfigType.String:
                                            meddelande = string.Format("When trying to assign value:{0} to property:{1} of class:{2} an exception occurred:{3}", configEntry.StringVal, prop.Name, type, ex.Message);
                                            break;
                                        case ConfigurationEntry.ConfigType.Integer:
                                            meddelande = string.Format("When trying to assign value:{0} to property:{1} of class:{2} an exception occurred:{3}", configEntry.IntegerVal, prop.Name, type, ex.Message);
                                            break;
                                        default:
                                            break;
                                    }
                                    cynotor.ng.logtrace.Log(meddelande);
                                    FcrReport.ReportConfigurationError(AbsoluteKey, type.ToString(), meddelande);
                                    res = Activator.CreateInstance(type);
                                }
                            }
                            else
                            {
                                // With no stored value and no DefaultValue, an error is reported
                                // only when reportErrors is set and the node has at least one
                                // entry. res is then replaced by a fresh instance.
                                if (tmp.DefaultValue == null)
                                {
                                    if (reportErrors)
                                    {
                                        //Om vi inte fått namnet på plats ska vi inte rapportera ett fel
                                        if (children.Count > 0)
                                        {
                                            string meddelande = string.Format("In order to bind the class:{0} correctly you have to configure a value for:{1}", type.ToString(), tmp.Name);
                                            cynotor.ng.logtrace.Log(meddelande);
                                            FcrReport.ReportConfigurationError(AbsoluteKey, type.ToString(), meddelande);
                                        }
                                    }
                                    res = Activator.CreateInstance(type);
                                }

                                //ok we need to construct a default value instead, because we did not have any config
                                try
                                {
                                    switch (prop.GetType().FullName)
                                    {
                                        default:
                                            // DefaultValue is a string converted the same way as
                                            // String entries. For example, "5" on an int property
                                            // gives 5, and "off" on an enum with member Off parses
                                            // because case is ignored.
                                            if (prop.PropertyType.BaseType.Name == "Enum")
                                                prop.SetValue(res, Enum.Parse(prop.PropertyType, tmp.DefaultValue, true), null);
                                            else
                                                prop.SetValue(res, Convert.ChangeType(tmp.DefaultValue, prop.PropertyType), null);
                                            break;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    string meddelande = string.Format("When trying to assign the default value:{0} to property:{1} of class:{2} an exception occurred:{3}", tmp.DefaultValue, prop.Name, type.ToString(), ex.Message);
                                    cynotor.ng.logtrace.Log(meddelande);
                                    FcrReport.ReportConfigurationError(AbsoluteKey, type.ToString(), meddelande);
                                    res = Activator.CreateInstance(type);
                                }
                            }
                        }
                        // The property receives the node's full key path as text, converted to the
                        // property's type.
                        if (attr.GetType() == typeof(ConfigRegistrationKey))
                        {
                            try
                            {
                                prop.SetValue(res, Convert.ChangeType(key, prop.PropertyType), null);
                            }
                            catch (Exception ex)
                            {
                                string meddelande = string.Format("When trying to assign the registrationkey:{0} to property:{1} of class:{2} an exception occurred:{3}", key, prop.Name, type, ex.Message);
                                cynotor.ng.logtrace.Log(meddelande);
                                FcrReport.ReportConfigurationError(AbsoluteKey, type.ToString(), meddelande);
                                res = Activator.CreateInstance(type);
                            }
                        }
                    }
                }
            }
            // Each call that reaches this point reports OK for AbsoluteKey and the requested type,
            // so a tree build reports once per node built.
            FcrReport.ReportConfigurationOk(AbsoluteKey, type.ToString());
            return res;
        }
        /// <summary>
        /// Looks only at BindingClass's own public properties, not at nested node types. It returns
        /// true at the first tree attribute found.
        /// </summary>
        private bool IsTree()
        {
            foreach (var prop in typeof(BindingClass).GetProperties())
            {
                if (prop.GetCustomAttributes(true).Count() > 0)
                {
                    foreach (var attr in prop.GetCustomAttributes(true))
                    {
                        //ConfigTreeNodes can exist 0..n times
                        if (attr.GetType() == typeof(ConfigTreeNodesAttribute) || attr.GetType() == typeof(ConfigTreeNodeAttribute))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Tree mode takes keys exactly one segment below AbsoluteKey, using a case-sensitive
        /// prefix. With AbsoluteKey "G\D", the key "G\D\a" is built, while "G\D" itself and
        /// "G\D\a\b" are not.
        /// </summary>
        public IEnumerable<BindingClass> TryBinding(SortedList<string, SortedList<string, ConfigurationEntry>> dbs)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Config, null))
            {
                List<BindingClass> result = new List<BindingClass>();
                if (Tree)
                {
                    var absoluteSplit = AbsoluteKey.Split(ConfigurationEntry.pathSeparationCharacter);
                    foreach (var item in dbs.Keys.Where(key => key.StartsWith(AbsoluteKey + ConfigurationEntry.pathSeparationCharacter) && key.Split(ConfigurationEntry.pathSeparationCharacter).Length == absoluteSplit.Length + 1))
                    {
                        var res = (BindingClass)Convert.ChangeType(BuildConfig(item, typeof(BindingClass), dbs, true), typeof(BindingClass));
                        if (!res.Equals(default(BindingClass)))
                            result.Add(res);
                    }
                }
                else //interpret as name value list
                {
                    // Flat mode walks every path and accepts a key equal to AbsoluteKey or below
                    // it at a segment boundary, ignoring case. Each accepted path binds its own
                    // entry list and yields at most one result.
                    foreach (var pair in dbs)
                    {
                        //If Absolutekey is a parent to this key path
                        if (string.Compare(AbsoluteKey, 0, pair.Key, 0, AbsoluteKey.Length, true) == 0)
                        {
                            // The boundary check makes "G\D" match "g\d" and "G\D\x" but not
                            // "G\Dx". A key shorter than AbsoluteKey fails the earlier Compare.
                            if (AbsoluteKey.Length == pair.Key.Length ||
                                (pair.Key.Length > AbsoluteKey.Length &&
                                pair.Key[AbsoluteKey.Length] == ConfigurationEntry.pathSeparationCharacter))
                            {
                                //Try to bind current
                                if (TryToBind(pair.Key, pair.Value, out BindingClass item, true))
                                {
                                    result.Add(item);
                                }
                            }
                        }
                    }
                }
                // When nothing bound, one more bind is tried against an empty list without error
                // reporting. It succeeds only if every name/value property has a DefaultValue, and
                // registration-key properties then get "". Otherwise the returned list is empty.
                if (result.Count == 0)
                {
                    SortedList<string, ConfigurationEntry> x = new SortedList<string, ConfigurationEntry>();
                    if (TryToBind("", x, out BindingClass item, false))
                    {
                        result.Add(item);
                    }
                }
                return result;
            }
        }
        /// <summary>
        /// Same selection as the overload above, but each result is paired with its key minus the
        /// first configprefix.Length characters. Remove does not check that those characters match,
        /// and it throws if configprefix is longer than the key. For example, configprefix "G\"
        /// with key "G\D\a" gives "D\a".
        /// </summary>
        public IEnumerable<SubScribe.Config<BindingClass>> TryBinding(string configprefix, SortedList<string, SortedList<string, ConfigurationEntry>> dbs)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Config, null))
            {
                List<SubScribe.Config<BindingClass>> result = new List<SubScribe.Config<BindingClass>>();
                if (Tree)
                {
                    var absoluteSplit = AbsoluteKey.Split(ConfigurationEntry.pathSeparationCharacter);
                    foreach (var item in dbs.Keys.Where(key => key.StartsWith(AbsoluteKey + ConfigurationEntry.pathSeparationCharacter) && key.Split(ConfigurationEntry.pathSeparationCharacter).Length == absoluteSplit.Length + 1))
                    {
                        var res = (BindingClass)Convert.ChangeType(BuildConfig(item, typeof(BindingClass), dbs, true), typeof(BindingClass));
                        if (!res.Equals(default(BindingClass)))
                            result.Add(new SubScribe.Config<BindingClass>() { key = item.Remove(0, configprefix.Length), config = res });
                    }
                }
                else //interpret as name value list
                {
                    foreach (var pair in dbs)
                    {
                        //If Absolutekey is a parent to this key path
                        if (string.Compare(AbsoluteKey, 0, pair.Key, 0, AbsoluteKey.Length, true) == 0)
                        {
                            if (AbsoluteKey.Length == pair.Key.Length ||
                                (pair.Key.Length > AbsoluteKey.Length &&
                                pair.Key[AbsoluteKey.Length] == ConfigurationEntry.pathSeparationCharacter))
                            {
                                //Try to bind current
                                if (TryToBind(pair.Key, pair.Value, out BindingClass item, true))
                                {
                                    result.Add(new SubScribe.Config<BindingClass>() { key = pair.Key.Remove(0, configprefix.Length), config = item });
                                }
                            }
                        }
                    }
                }
                if (result.Count == 0)
                {
                    SortedList<string, ConfigurationEntry> x = new SortedList<string, ConfigurationEntry>();
                    if (TryToBind("", x, out BindingClass item, false))
                    {
                        // The defaults-only fallback has no node of its own, so its key is "".
                        result.Add(new SubScribe.Config<BindingClass>() { key = "", config = item });
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// TryBinding does not use Itf, so it keeps working after Cancel.
        /// </summary>
        public override void Cancel()
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Config, null))
            {
                // This only drops the subscriber. Later tree updates through UpdateConfig are
                // then not delivered.
                Itf = null;
            }
        }

        /// <summary>
        /// Only tree registrations react here; flat registrations get their updates through
        /// UpdatedClassData. keyOut drops a leading location string, compared without case. For
        /// example, if the location string is "L\" and configKey is "L\D\a", subscribers see "D\a";
        /// otherwise configKey passes through unchanged.
        /// </summary>
        public override void UpdateConfig(string configKey, string parentKey, SortedList<string, SortedList<string, ConfigurationEntry>> oldConfigDbs, SortedList<string, SortedList<string, ConfigurationEntry>> newConfigDbs, ChangeType changeType)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Config, null))
            {
                if (Tree)
                {
                    string locationStr = ConfigurationImplementation.Instance.GetLocationString(Location);
                    string keyOut = configKey;
                    if (string.Compare(locationStr, 0, configKey, 0, locationStr.Length, true) == 0)
                    {
                        keyOut = configKey.Substring(locationStr.Length);
                    }

                    BindingClass oldValue = default(BindingClass);
                    BindingClass newValue = default(BindingClass);
                    switch (changeType)
                    {
                        case ChangeType.Unknown:
                            break;
                        // An added node exists only in the new set, so it is built from
                        // newConfigDbs. The full configKey, not keyOut, is the base for the build.
                        case ChangeType.Add:
                            newValue = (BindingClass)Convert.ChangeType(BuildConfig(configKey, typeof(BindingClass), newConfigDbs, true), typeof(BindingClass));
                            Itf?.ISubScribe_New(this, _ClientReference, Location, keyOut, newValue);
                            break;
                        // A removed node is built from oldConfigDbs, because the new set no longer
                        // holds its entries.
                        case ChangeType.Remove:
                            oldValue = (BindingClass)Convert.ChangeType(BuildConfig(configKey, typeof(BindingClass), oldConfigDbs, true), typeof(BindingClass));
                            Itf?.ISubScribe_Deleted(this, _ClientReference, Location, keyOut, oldValue);
                            break;
                        // Both snapshots are built, and Changed is raised even when the two
                        // objects hold equal values.
                        case ChangeType.Update:
                            oldValue = (BindingClass)Convert.ChangeType(BuildConfig(configKey, typeof(BindingClass), oldConfigDbs, true), typeof(BindingClass));
                            newValue = (BindingClass)Convert.ChangeType(BuildConfig(configKey, typeof(BindingClass), newConfigDbs, true), typeof(BindingClass));

                            Itf?.ISubScribe_Changed(this, _ClientReference, Location, keyOut, oldValue, newValue);
                            break;
                        default:
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Works in both modes. An empty or null old list with a non-empty new list raises New, and
        /// the reverse raises Deleted, each only if binding succeeds. Otherwise both sides are
        /// bound and the outcome picks New, Deleted, Changed or nothing.
        /// </summary>
        public override void UpdatedClassData(string configKey, SortedList<string, ConfigurationEntry> old_data, SortedList<string, ConfigurationEntry> new_data)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Config, null))
            {
                string locationStr = ConfigurationImplementation.Instance.GetLocationString(Location);
                string keyOut = configKey;
                if (string.Compare(locationStr, 0, configKey, 0, locationStr.Length, true) == 0)
                {
                    keyOut = configKey.Substring(locationStr.Length);
                }

                //If we want to bind current class data into a class
                BindingClass result;
                if ((old_data == null || old_data.Count == 0) & (new_data != null && new_data.Count > 0))
                {
                    if (TryToBind(configKey, new_data, out result, true))
                    {
                        if (Itf != null)
                        {
                            Itf.ISubScribe_New(this, _ClientReference, Location, keyOut, result);
                        }
                    }
                    return;
                }
                if ((old_data != null && old_data.Count > 0) && (new_data == null || new_data.Count == 0))
                {
                    if (TryToBind(configKey, old_data, out result, true))
                    {
                        if (Itf != null)
                        {
                            Itf.ISubScribe_Deleted(this, _ClientReference, Location, keyOut, result);
                        }
                    }
                    return;
                }

                BindingClass oldValue;
                BindingClass newValue;

                // Both sides can reach here empty. Two null lists make both binds fail, so nothing
                // is raised. Two empty non-null lists bind when every property has a default, and
                // that raises Changed with two default-built objects.
                bool isOldValueTryBinded = false;
                bool isNewValueTryBinded = false;
                //Did we find valid ConfigurationEntry for this class?
                if (TryToBind(configKey, old_data, out oldValue, true))
                {
                    isOldValueTryBinded = true;
                }
                if (TryToBind(configKey, new_data, out newValue, true))
                {
                    isNewValueTryBinded = true;
                }
                if ((isOldValueTryBinded == false) && (isNewValueTryBinded == false))
                {
                    return;
                }
                if ((isOldValueTryBinded == false) & (isNewValueTryBinded == true))
                {
                    if (Itf != null)
                    {
                        Itf.ISubScribe_New(this, _ClientReference, Location, keyOut, newValue);
                    }
                    return;
                }
                if ((isOldValueTryBinded == true) && (isNewValueTryBinded == false))
                {
                    if (Itf != null)
                    {
                        Itf.ISubScribe_Deleted(this, _ClientReference, Location, keyOut, oldValue);
                    }
                    return;
                }
                if (Itf != null)
                {
                    Itf.ISubScribe_Changed(this, _ClientReference, Location, keyOut, oldValue, newValue);
                }
            }
        }
        /// <summary>
        /// Starts from new BindingClass(), sets each name/value property from entries or from its
        /// DefaultValue, and writes registrationKey into registration-key properties. Tree
        /// attributes are ignored. Unlike BuildConfig, the first failure makes result default and
        /// returns false at once.
        /// </summary>
        private bool TryToBind(string registrationKey, SortedList<string, ConfigurationEntry> entries, out BindingClass result, bool reportErrors)
        {
            using (LogTrace.CLogTrace.FwFunctionEntry(LogTrace.Activity.Config, null))
            {
                result = new BindingClass();

                // On this path result stays the freshly created instance rather than default.
                if (entries == null)
                {
                    cynotor.ng.logtrace.Log("Binding entries dictionary was null, this should NOT happen");
                    return false;
                }
                foreach (var prop in typeof(BindingClass).GetProperties())
                {
                    if (prop.GetCustomAttributes(true).Count() > 0)
                    {
                        foreach (var attr in prop.GetCustomAttributes(true))
                        {
                            if (attr.GetType() == typeof(ConfigNameValueAttribute))
                            {
                                var tmp = attr as ConfigNameValueAttribute;
                                // The lookup uses the SortedList's own comparer on the attribute's
                                // Name.
                                if (entries.TryGetValue(tmp.Name, out ConfigurationEntry configEntry))
                                {
                                    try
                                    {
                                        switch (configEntry.Type)
                                        {
                                            case ConfigurationEntry.ConfigType.String:
                                                if (prop.PropertyType.BaseType.Name == "Enum")
                                                    prop.SetValue(result, Enum.Parse(prop.PropertyType, configEntry.StringVal, true), null);
                                                else
                                                    prop.SetValue(result, Convert.ChangeType(configEntry.StringVal, prop.PropertyType), null);
                                                break;
                                            case ConfigurationEntry.ConfigType.Integer:
                                                if (prop.PropertyType.BaseType.Name == "Enum")
                                                    prop.SetValue(result, Enum.ToObject(prop.PropertyType, configEntry.IntegerVal), null);
                                                else
                                                    prop.SetValue(result, Convert.ChangeType(configEntry.IntegerVal, prop.PropertyType), null);
                                                break;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        string meddelande = string.Empty;
                                        switch (configEntry.Type)
                                        {
                                            case ConfigurationEntry.ConfigType.String:
                                                meddelande = string.Format("When trying to assign value:{0} to property:{1} of class:{2} an exception occurred:{3}", configEntry.StringVal, prop.Name, typeof(BindingClass), ex.Message);
                                                break;
                                            case ConfigurationEntry.ConfigType.Integer:
                                                meddelande = string.Format("When trying to assign value:{0} to property:{1} of class:{2} an exception occurred:{3}", configEntry.IntegerVal, prop.Name, typeof(BindingClass), ex.Message);
                                                break;
                                            default:
                                                break;
                                        }
                                        cynotor.ng.logtrace.Log(meddelande);
                                        FcrReport.ReportConfigurationError(AbsoluteKey, typeof(BindingClass).ToString(), meddelande);
                                        result = default(BindingClass);
                                        return false;
                                    }
                                }
                                else
                                {
                                    // A missing value without a default always fails the bind. It
                                    // is reported only with reportErrors and a non-empty entry
                                    // list, so an empty node fails silently.
                                    if (tmp.DefaultValue == null)
                                    {
                                        if (reportErrors)
                                        {
                                            //Om vi inte fått namnet på plats ska vi inte rapportera ett fel
                                            if (entries.Count > 0)
                                            {
                                                string meddelande = string.Format("In order to bind the class:{0} correctly you have to configure a value for:{1}", typeof(BindingClass).ToString(), tmp.Name);
                                                cynotor.ng.logtrace.Log(meddelande);
                                                FcrReport.ReportConfigurationError(AbsoluteKey, typeof(BindingClass).ToString(), meddelande);
                                            }

                                        }
                                        result = default(BindingClass);
                                        return false;
                                    }
                                    //ok we need to construct a default value instead, because we did not have any config
                                    try
                                    {
                                        // The string default is converted the same way as in
                                        // BuildConfig.
                                        if (prop.PropertyType.BaseType.Name == "Enum")
                                            prop.SetValue(result, Enum.Parse(prop.PropertyType, tmp.DefaultValue, true), null);
                                        else
                                            prop.SetValue(result, Convert.ChangeType(tmp.DefaultValue, prop.PropertyType), null);
                                    }
                                    catch (Exception ex)
                                    {
                                        string meddelande = string.Format("When trying to assign the default value:{0} to property:{1} of class:{2} an exception occurred:{3}", tmp.DefaultValue, prop.Name, typeof(BindingClass), ex.Message);
                                        cynotor.ng.logtrace.Log(meddelande);
                                        FcrReport.ReportConfigurationError(AbsoluteKey, typeof(BindingClass).ToString(), meddelande);
                                        result = default(BindingClass);
                                        return false;
                                    }
                                }
                            }
                            // When called from TryBinding's fallback, registrationKey is "", so
                            // such properties receive an empty key.
                            if (attr.GetType() == typeof(ConfigRegistrationKey))
                            {
                                try
                                {
                                    prop.SetValue(result, Convert.ChangeType(registrationKey, prop.PropertyType), null);
                                }
                                catch (Exception ex)
                                {
                                    string meddelande = string.Format("When trying to assign the registrationkey:{0} to property:{1} of class:{2} an exception occurred:{3}", registrationKey, prop.Name, typeof(BindingClass), ex.Message);
                                    cynotor.ng.logtrace.Log(meddelande);
                                    FcrReport.ReportConfigurationError(AbsoluteKey, typeof(BindingClass).ToString(), meddelande);
                                    result = default(BindingClass);
                                    return false;
                                }
                            }
                        }
                    }
                }

                // OK is reported once per successful bind, under AbsoluteKey and BindingClass's
                // type name.
                FcrReport.ReportConfigurationOk(AbsoluteKey, typeof(BindingClass).ToString());
                return true;
            }
        }
    }

}
