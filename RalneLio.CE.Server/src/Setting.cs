/*
 * Holds the server's settings as static properties with private setters, written only by
 * reflection through the nested Manager. Manager's static constructor indexes Setting's own public
 * properties under the empty group key and each public nested type that has properties (Pos) under
 * its type name. Load, Save and Update all address settings as group, then key, then string value.
 * Load copies stored strings from SettingBLL into the properties, Save writes a first-time
 * configuration to the store only, and Update stores just the changed values, then assigns them
 * and raises UpdatedEvent on the thread pool.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using RalneLio.CE.Server.Business.Core.Setting;
using System.Reflection;
using Newtonsoft.Json;
using RalneLio.CE.DataType;
using RalneLio.CE.Server.Internet;

namespace RalneLio.CE.Server
{
    public class Setting
    {
        /// <summary>
        /// Raised after Update applies changes, on a thread-pool thread, with the trimmed groups:
        /// only keys whose values changed remain, though a passed group may be left as an empty
        /// dictionary.
        /// </summary>
        public static event Action<Dictionary<string, Dictionary<string, string>>> UpdatedEvent;

        /// <summary>
        /// These properties are assigned by Manager through reflection; the private setters keep
        /// other code from writing them directly.
        /// </summary>
        public static long Id { get; private set; }
        public static string Key { get; private set; }
        public static string OnlineToken { get; private set; }
        public static string Name { get; private set; }
        public static string Address { get; private set; }
        public static string Phone { get; private set; }
        public static string Summary { get; private set; }
        public static string NodeHost { get; private set; }
        public static string PushHost { get; private set; }

        /// <summary>
        /// POS link settings, kept under the group key "Pos"; Save writes them only when the POS
        /// type is not None.
        /// </summary>
        public static class Pos
        {
            public static PosType Type { get; private set; }
            public static DbProviderType Provider { get; private set; }
            public static string Connection { get; private set; }

            /// <summary>
            /// Save stores this as ((byte)value).ToString(), so values must stay within 0 to 255
            /// even though the enum is int-backed.
            /// </summary>
            public enum PosType : int
            {
                None = 0,
                Hotspot = 1,
                HotspotOld = 2,

                ShiChuan = 3,
                TianCai = 4,
                KeMaiTTYS = 5,
                YueChen_MeiShiZhuanJia = 6,
            }

            public enum DbProviderType : byte
            {
                None = 0,
                System_Data_SqlClient = 1,
                System_Data_SQLite_EF6 = 2,
            }
        }

        /// <summary>
        /// Printer is in the empty group like the properties above; Save never writes it, so it
        /// changes only through Load or Update.
        /// </summary>
        public static string Printer { get; private set; }

        
        public static class Manager
        {
            /// <summary>
            /// Group name to property name to PropertyInfo; the empty string is the group of
            /// Setting's own properties. Built once in the static constructor and only read
            /// afterwards.
            /// </summary>
            static Dictionary<string, Dictionary<string, PropertyInfo>> ThisReflection = new Dictionary<string, Dictionary<string, PropertyInfo>>();

            static Manager()
            {
                Dictionary<string, PropertyInfo> properties = new Dictionary<string, PropertyInfo>();
                Type settingType = typeof(Setting);
                // GetProperties() with no flags includes public static properties, so every
                // setting above is found; the event is not a property and is not indexed.
                foreach (PropertyInfo pinfo in settingType.GetProperties())
                {
                    properties.Add(pinfo.Name, pinfo);
                }
                ThisReflection.Add(string.Empty, properties);
                // GetNestedTypes() returns the public nested types Pos and Manager; Manager has no
                // public properties, so the Count check leaves it out and only "Pos" is added.
                Type[] subtypes = settingType.GetNestedTypes();
                foreach (Type type in subtypes)
                {
                    properties = new Dictionary<string, PropertyInfo>();
                    foreach (PropertyInfo pinfo in type.GetProperties())
                    {
                        properties.Add(pinfo.Name, pinfo);
                    }
                    if (properties.Count > 0)
                    {
                        ThisReflection.Add(type.Name, properties);
                    }
                }
            }

            /// <summary>
            /// Taken by Update only; Load and Save run without it.
            /// </summary>
            private static readonly object ThisLock = new object();


            /// <summary>
            /// Copies stored values into the properties. Unknown groups and keys are ignored, and a
            /// value that fails conversion is skipped, leaving that property as it was. Nothing is
            /// compared with current values and no event is raised.
            /// </summary>
            public static void Load()
            {
                SettingBLL bll = new SettingBLL();
                Dictionary<string, Dictionary<string, string>> arg = bll.Get();
                foreach (var group in arg)
                {
                    if (ThisReflection.ContainsKey(group.Key))
                    {
                        Dictionary<string, PropertyInfo> properties = ThisReflection[group.Key];
                        foreach (var item in group.Value)
                        {
                            if (properties.ContainsKey(item.Key))
                            {
                                PropertyInfo pinfo = properties[item.Key];
                                // A null value, or any value for a property typed
                                // TypeManager.InString, drops past the conversion block to the
                                // direct assignment below.
                                if (item.Value != null)
                                {
                                    Type ptype = pinfo.PropertyType;
                                    if (ptype != TypeManager.InString)
                                    {
                                        try
                                        {
                                            pinfo.SetValue(null, item.Value.To(ptype), null);
                                            // continue skips the raw-string assignment below,
                                            // which would not fit a non-string property.
                                            continue;
                                        }
                                        catch { continue; }
                                    }
                                }
                                pinfo.SetValue(null, item.Value, null);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Writes a first-time configuration: basic settings from the chosen restaurant and the
            /// authorize result, plus a "Pos" group when a POS type is given. Values are only
            /// validated and stored; the in-memory properties keep their values and UpdatedEvent is
            /// not raised, so a later Load is what applies them.
            /// </summary>
            public static void Save(Setting.Pos.PosType posType, Setting.Pos.DbProviderType providerType,string connectionString,CenterCaller.account.login_result accountLogin, CenterCaller.account.login_result.Restaurant restaurant, NodeCaller.restaurant.pos.authorizeResult authorize)
            {
                Dictionary<string, Dictionary<string, string>> arg = new Dictionary<string, Dictionary<string, string>>();
                
                Dictionary<string, string> basicConfig = new Dictionary<string, string>();
                basicConfig.Add("Id", restaurant.id.ToString());
                basicConfig.Add("Name", restaurant.name);
                basicConfig.Add("Address", authorize.address);
                basicConfig.Add("Phone", authorize.phone);
                basicConfig.Add("Summary", authorize.summary);
                basicConfig.Add("NodeHost", restaurant.host);
                basicConfig.Add("PushHost", restaurant.push);
                basicConfig.Add("OnlineToken", authorize.onlineToken);
                basicConfig.Add("Key", authorize.key);
                arg.Add(string.Empty, basicConfig);
                // With PosType.None the arg holds no "Pos" group at all.
                if (posType != Setting.Pos.PosType.None) 
                {
                    basicConfig = new Dictionary<string, string>();
                    // Enums go to the store as numeric text, for example PosType.TianCai as "4";
                    // Load and Check pass that text to To with the enum type.
                    basicConfig.Add("Type", ((byte)posType).ToString());
                    basicConfig.Add("Provider", ((byte)providerType).ToString());
                    basicConfig.Add("Connection", connectionString);
                    arg.Add("Pos", basicConfig);
                }

                // Throws InvalidCastException before anything is stored if a value does not
                // convert or is a disallowed null; unknown keys are dropped, not stored.
                Check(arg);

                SettingBLL bll = new SettingBLL();
                bll.Update(arg);
            }

            /// <summary>
            /// Applies a partial change set. Check trims arg in place to the entries that differ
            /// from the current values and throws on an unconvertible value or disallowed null
            /// before anything is stored, so the caller's dictionary is changed by this call.
            /// </summary>
            public static void Update(Dictionary<string, Dictionary<string, string>> arg)
            {
                // One update at a time, so change detection, storage and properties stay together.
                lock (ThisLock)
                {
                    List<KeyValuePair<PropertyInfo, object>> nextValues;
                    Check(arg, out nextValues);
                    // Count is of groups: a known group whose keys all matched stays in arg as an
                    // empty dictionary, so the store is still called and the event still raised.
                    if (arg.Count > 0)
                    {
                        SettingBLL bll = new SettingBLL();
                        // Storage comes first; if it throws, no property is assigned and no event
                        // is raised.
                        bll.Update(arg);
                        foreach (var item in nextValues)
                        {
                            // Values were already converted to the property types in Check, so
                            // they are assigned as they are.
                            item.Key.SetValue(null, item.Value, null);
                        }

                        Updated(arg);
                    }
                }
            }

            /// <summary>
            /// Queuing on the thread pool lets handlers run outside the lock without holding up
            /// Update's caller.
            /// </summary>
            private static void Updated(Dictionary<string, Dictionary<string, string>> arg)
            {
                if (UpdatedEvent != null)
                {
                    ThreadPool.QueueUserWorkItem(o => UpdatedEvent(arg));
                }
            }

            /// <summary>
            /// Validation used by Save: throws InvalidCastException when a non-string value does
            /// not convert or a null is given for a non-nullable value type, and removes unknown
            /// groups and keys from arg. Unlike the overload below it keeps values equal to the
            /// current ones.
            /// </summary>
            private static void Check(Dictionary<string, Dictionary<string, string>> arg)
            {
                Dictionary<string, List<string>> errors = new Dictionary<string, List<string>>();
                foreach (var group in arg)
                {
                    if (ThisReflection.ContainsKey(group.Key))
                    {
                        Dictionary<string, PropertyInfo> properties = ThisReflection[group.Key];
                        foreach (var item in group.Value)
                        {
                            if (properties.ContainsKey(item.Key))
                            {
                                Type type = properties[item.Key].PropertyType;
                                if (type != TypeManager.InString)
                                {
                                    if (item.Value == null)
                                    {
                                        // Null passes for reference types and for generic types
                                        // based on TypeManager.InNullableGeneric; any other value
                                        // type, such as the long Id, throws.
                                        if (type.IsValueType && (!type.IsGenericType || type.GetGenericTypeDefinition() != TypeManager.InNullableGeneric))
                                            throw new InvalidCastException(string.Format("{0} 组的 {1} 项参数的值不允许为空!", group.Key, item.Key));
                                    }
                                    else
                                    {
                                        try
                                        {
                                            // The converted result is discarded; this only proves
                                            // the string converts.
                                            item.Value.To(type);
                                        }
                                        catch (Exception ex)
                                        {
                                            // The message names the group, key and value, with the
                                            // inner exception's message appended.
                                            throw new InvalidCastException(string.Format("{0} 组的 {1} 项参数的值 {2} 的类型不符合!\r\n" + ex.Message, group.Key, item.Key, item.Value), ex);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                if (!errors.ContainsKey(group.Key))
                                {
                                    errors.Add(group.Key, new List<string>());
                                }
                                errors[group.Key].Add(item.Key);
                            }
                        }
                        // Skips the next line, which marks a whole unknown group for removal.
                        continue;
                    }
                    errors.Add(group.Key, null);
                }
                // Removal waits until after the loop because a Dictionary cannot be changed while
                // it is being enumerated; a null list removes the whole group, a list removes only
                // its keys.
                foreach (var group in errors)
                {
                    if (group.Value == null)
                    {
                        arg.Remove(group.Key);
                    }
                    else
                    {
                        Dictionary<string, string> sourceGroup = arg[group.Key];
                        foreach (var item in group.Value)
                        {
                            sourceGroup.Remove(item);
                        }
                    }
                }
            }

            /// <summary>
            /// Validation used by Update: like the overload above, but also compares each value
            /// with the property's current value and collects property and new-value pairs for real
            /// changes. Unchanged, null-over-null and unknown keys are all removed from arg.
            /// Example: with Name currently "A" and Phone null, {"": {Name:"A", Phone:"1",
            /// Foo:"x"}, Bar: {...}} becomes {"": {Phone:"1"}} with one pair for Phone. If it
            /// throws, arg has not been trimmed yet.
            /// </summary>
            private static void Check(Dictionary<string, Dictionary<string, string>> arg, out List<KeyValuePair<PropertyInfo, object>> convertedValues)
            {
                convertedValues = new List<KeyValuePair<PropertyInfo, object>>();
                Dictionary<string, List<string>> errors = new Dictionary<string, List<string>>();
                foreach (var group in arg)
                {
                    if (ThisReflection.ContainsKey(group.Key))
                    {
                        Dictionary<string, PropertyInfo> properties = ThisReflection[group.Key];
                        foreach (var item in group.Value)
                        {
                            if (properties.ContainsKey(item.Key))
                            {
                                PropertyInfo pinfo = properties[item.Key];
                                Type type = pinfo.PropertyType;
                                // Read statically; a value-type property returns a boxed value, so
                                // source is never null for those.
                                object source = pinfo.GetValue(null, null);
                                if (item.Value == null)
                                {
                                    // Null over null is no change and falls through to removal
                                    // below.
                                    if (source != null)
                                    {
                                        if (type.IsValueType)
                                        {
                                            // A non-nullable value type always has a non-null
                                            // source, so a null for it always reaches this throw.
                                            if (!type.IsGenericType || type.GetGenericTypeDefinition() != TypeManager.InNullableGeneric)
                                                throw new InvalidCastException(string.Format("{0} 组的 {1} 项参数的值不允许为空!", group.Key, item.Key));
                                        }

                                        //需要修改的值
                                        convertedValues.Add(new KeyValuePair<PropertyInfo, object>(pinfo, null));
                                        continue;
                                    }
                                }
                                else
                                {
                                    if (type != TypeManager.InString)
                                    {
                                        try
                                        {
                                            object convertedValue = item.Value.To(type);
                                            // Equals compares boxed values, so the same number or
                                            // enum member counts as unchanged.
                                            if (!convertedValue.Equals(source))
                                            {
                                                //需要修改的值
                                                convertedValues.Add(new KeyValuePair<PropertyInfo, object>(pinfo, convertedValue));
                                                continue;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            throw new InvalidCastException(string.Format("{0} 组的 {1} 项参数的值 {2} 的类型不符合!\r\n" + ex.Message, group.Key, item.Key, item.Value), ex);
                                        }
                                    }
                                    else
                                    {
                                        // String.Equals is ordinal, so differences in case or
                                        // whitespace count as changes.
                                        if (!item.Value.Equals(source))
                                        {
                                            //需要修改的值
                                            convertedValues.Add(new KeyValuePair<PropertyInfo, object>(pinfo, item.Value));
                                            continue;
                                        }
                                    }
                                }
                            }
                            // Reached by unknown keys and by unchanged values alike; both are
                            // trimmed from arg.
                            if (!errors.ContainsKey(group.Key))
                            {
                                errors.Add(group.Key, new List<string>());
                            }
                            errors[group.Key].Add(item.Key);
                        }
                    }
                    else
                    {
                        errors.Add(group.Key, null);
                    }
                }
                foreach (var group in errors)
                {
                    if (group.Value == null)
                    {
                        arg.Remove(group.Key);
                    }
                    else
                    {
                        Dictionary<string, string> sourceGroup = arg[group.Key];
                        foreach (var item in group.Value)
                        {
                            sourceGroup.Remove(item);
                        }
                    }
                }
            }
        }
    }
}
