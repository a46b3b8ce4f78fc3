// Stand-in for FullSerializer's fsSerializer (not the library): values to fsData and back by converters, processors and reflection.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace FullSerializer
{
    /// <summary>
    /// Without a converter: primitives, enums (by name), strings, arrays, lists and other collections with Add,
    /// dictionaries (an object when every key writes as a string, else a list of {Key, Value}), and other classes and
    /// structs as an object of their public and [SerializeField] fields and public auto properties with a setter
    /// ([NonSerialized] skipped). A value whose type differs from the declared one carries "$type" (and "$content"
    /// when it is not an object). Engine classes (namespace UnityEngine) keep their state outside, so they write no members.
    /// </summary>
    public class fsSerializer
    {
        /// <summary>
        /// Only "$type" and "$content" are written or read here, whereas the real FullSerializer
        /// also uses "$id" and "$ref" for shared and cyclic references and "$version" for versioned
        /// types.
        /// </summary>
        const string TypeKey = "$type";
        const string ContentKey = "$content";

        readonly Dictionary<Type, fsBaseConverter> converters = new Dictionary<Type, fsBaseConverter>();
        readonly ConcurrentDictionary<Type, fsBaseConverter> overrideConverters = new ConcurrentDictionary<Type, fsBaseConverter>();
        readonly List<fsObjectProcessor> processors = new List<fsObjectProcessor>();
        readonly ConcurrentDictionary<Type, List<fsObjectProcessor>> processorsByType = new ConcurrentDictionary<Type, List<fsObjectProcessor>>();

        static readonly ConcurrentDictionary<Type, Member[]> membersByType = new ConcurrentDictionary<Type, Member[]>();
        static readonly ConcurrentDictionary<string, Type> typesByName = new ConcurrentDictionary<string, Type>();

        [ThreadStatic]
        static HashSet<object> beingWritten;

        /// <summary>
        /// Only direct converters can be added in this stub, unlike the real fsSerializer, whose
        /// AddConverter takes any fsBaseConverter, including an fsConverter chosen through
        /// CanProcess.
        /// </summary>
        public void AddConverter(fsDirectConverter converter)
        {
            converter.Serializer = this;
            converters[converter.ModelType] = converter;
        }

        public void AddProcessor(fsObjectProcessor processor)
        {
            processors.Add(processor);
            processorsByType.Clear();
        }

        // ------------------------------------------------------------------ serialize

        public fsResult TrySerialize<T>(T instance, out fsData data) => TrySerialize(typeof(T), null, instance, out data);

        public fsResult TrySerialize(Type storageType, object instance, out fsData data) => TrySerialize(storageType, null, instance, out data);

        public fsResult TrySerialize(Type storageType, Type overrideConverterType, object instance, out fsData data)
        {
            data = fsData.Null;
            if (instance == null)
            {
                return fsResult.Success;
            }
            storageType = Nullable.GetUnderlyingType(storageType) ?? storageType;
            Type type = instance.GetType();
            beingWritten ??= new HashSet<object>(ReferenceEqualityComparer.Instance);
            bool tracked = !type.IsValueType && !(instance is string);
            // Here a cycle fails, and an object reached twice without a cycle is written in full
            // each time, unlike the real serializer, which writes the repeat as "$ref" to the
            // first copy's "$id".
            if (tracked && !beingWritten.Add(instance))
            {
                return fsResult.Fail("A " + type + " contains itself; cycles cannot be written");
            }
            try
            {
                List<fsObjectProcessor> hooks = ProcessorsFor(type);
                foreach (fsObjectProcessor hook in hooks)
                {
                    hook.OnBeforeSerialize(storageType, instance);
                }
                fsBaseConverter converter = ConverterFor(type, overrideConverterType);
                fsResult result = converter != null ? converter.TrySerialize(instance, out data, storageType) : WriteValue(type, instance, out data);
                if (data is null)
                {
                    data = fsData.Null;
                }
                if (type != storageType && !(storageType == typeof(object) && IsPlainJsonType(type)))
                {
                    data = WithType(data, type);
                }
                foreach (fsObjectProcessor hook in hooks)
                {
                    hook.OnAfterSerialize(storageType, instance, ref data);
                }
                return result;
            }
            finally
            {
                if (tracked)
                {
                    beingWritten.Remove(instance);
                }
            }
        }

        /// <summary>Types a JSON value turns into when read as object with no "$type".</summary>
        static bool IsPlainJsonType(Type type) => type == typeof(string) || type == typeof(bool) || type == typeof(long) || type == typeof(double);

        static fsData WithType(fsData data, Type type)
        {
            var dict = new Dictionary<string, fsData> { [TypeKey] = new fsData(type.FullName) };
            if (data.IsDictionary)
            {
                foreach (KeyValuePair<string, fsData> entry in data.AsDictionary)
                {
                    dict[entry.Key] = entry.Value;
                }
            }
            else
            {
                dict[ContentKey] = data;
            }
            return new fsData(dict);
        }

        fsResult WriteValue(Type type, object value, out fsData data)
        {
            data = fsData.Null;
            if (type.IsEnum)
            {
                data = new fsData(value.ToString());
                return fsResult.Success;
            }
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean:
                    data = new fsData((bool)value);
                    return fsResult.Success;
                case TypeCode.String:
                case TypeCode.Char:
                    data = new fsData(value.ToString());
                    return fsResult.Success;
                case TypeCode.Single:
                    // Through its shortest text, so 0.1f is written as 0.1 rather than 0.100000001490116.
                    data = new fsData(double.Parse(((float)value).ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture));
                    return fsResult.Success;
                case TypeCode.Double:
                case TypeCode.Decimal:
                    data = new fsData(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                    return fsResult.Success;
                case TypeCode.UInt64:
                    data = new fsData(unchecked((long)(ulong)value));
                    return fsResult.Success;
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                    data = new fsData(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                    return fsResult.Success;
            }
            fsResult result = fsResult.Success;
            if (value is IDictionary dictionary)
            {
                Type[] kv = GenericArguments(type, typeof(IDictionary<,>)) ?? new[] { typeof(object), typeof(object) };
                var pairs = new List<KeyValuePair<fsData, fsData>>();
                foreach (DictionaryEntry entry in dictionary)
                {
                    result += TrySerialize(kv[0], entry.Key, out fsData key);
                    result += TrySerialize(kv[1], entry.Value, out fsData item);
                    pairs.Add(new KeyValuePair<fsData, fsData>(key, item));
                }
                data = pairs.All(p => p.Key.IsString)
                    ? new fsData(pairs.ToDictionary(p => p.Key.AsString, p => p.Value))
                    : new fsData(pairs.Select(p => new fsData(new Dictionary<string, fsData> { ["Key"] = p.Key, ["Value"] = p.Value })).ToList());
                return result;
            }
            Type element = ElementType(type);
            if (element != null && value is IEnumerable items)
            {
                var list = new List<fsData>();
                foreach (object item in items)
                {
                    result += TrySerialize(element, item, out fsData itemData);
                    list.Add(itemData);
                }
                data = new fsData(list);
                return result;
            }
            var fields = new Dictionary<string, fsData>();
            foreach (Member member in MembersOf(type))
            {
                result += TrySerialize(member.Type, member.Get(value), out fsData memberData);
                fields[member.Name] = memberData;
            }
            data = new fsData(fields);
            return result;
        }

        // ------------------------------------------------------------------ deserialize

        public fsResult TryDeserialize<T>(fsData data, ref T instance)
        {
            object storage = instance;
            fsResult result = TryDeserialize(data, typeof(T), null, ref storage);
            instance = storage == null ? default : (T)storage;
            return result;
        }

        public fsResult TryDeserialize(fsData data, Type storageType, ref object result) => TryDeserialize(data, storageType, null, ref result);

        /// <summary>
        /// Reads data as storageType (or the type its "$type" names), into result when result already holds an
        /// instance of that type (objects only; collections are made anew).
        /// </summary>
        public fsResult TryDeserialize(fsData data, Type storageType, Type overrideConverterType, ref object result)
        {
            if (data is null || data.IsNull)
            {
                result = null;
                return fsResult.Success;
            }
            Type type = Nullable.GetUnderlyingType(storageType) ?? storageType;
            fsResult outcome = fsResult.Success;
            if (data.IsDictionary && data.AsDictionary.TryGetValue(TypeKey, out fsData typeName))
            {
                Type named = typeName.IsString ? FindType(typeName.AsString) : null;
                if (named != null && type.IsAssignableFrom(named))
                {
                    type = named;
                }
                else
                {
                    outcome += fsResult.Warn("Ignored \"$type\" " + typeName + ", which is no " + type);
                }
                Dictionary<string, fsData> rest = data.AsDictionary.Where(e => e.Key != TypeKey).ToDictionary(e => e.Key, e => e.Value);
                data = rest.Count == 1 && rest.TryGetValue(ContentKey, out fsData content) ? content : new fsData(rest);
            }
            else if (type == typeof(object))
            {
                type = data.IsBool ? typeof(bool) : data.IsInt64 ? typeof(long) : data.IsDouble ? typeof(double) : data.IsString ? typeof(string)
                    : data.IsList ? typeof(List<object>) : typeof(Dictionary<string, object>);
            }
            if (type.IsAbstract || type.IsInterface)
            {
                return outcome + fsResult.Fail("No \"$type\" tells which " + type + " to make from " + data);
            }
            List<fsObjectProcessor> hooks = ProcessorsFor(type);
            foreach (fsObjectProcessor hook in hooks)
            {
                hook.OnBeforeDeserialize(type, ref data);
            }
            fsBaseConverter converter = ConverterFor(type, overrideConverterType);
            if (converter != null)
            {
                if (result == null || !type.IsInstanceOfType(result))
                {
                    result = converter.CreateInstance(data, type);
                }
                outcome += converter.TryDeserialize(data, ref result, type);
            }
            else
            {
                outcome += ReadValue(data, type, ref result);
            }
            foreach (fsObjectProcessor hook in hooks)
            {
                hook.OnAfterDeserialize(type, result);
            }
            return outcome;
        }

        fsResult ReadValue(fsData data, Type type, ref object result)
        {
            TypeCode code = type.IsEnum ? TypeCode.Object : Type.GetTypeCode(type);
            try
            {
                if (type.IsEnum)
                {
                    if (data.IsInt64)
                    {
                        result = Enum.ToObject(type, data.AsInt64);
                        return fsResult.Success;
                    }
                    if (data.IsString && Enum.TryParse(type, data.AsString, out object parsed))
                    {
                        result = parsed;
                        return fsResult.Success;
                    }
                    return fsResult.Fail(data + " names no " + type);
                }
                switch (code)
                {
                    case TypeCode.Boolean:
                        if (!data.IsBool)
                        {
                            return Expected(data, type);
                        }
                        result = data.AsBool;
                        return fsResult.Success;
                    case TypeCode.String:
                        if (!data.IsString)
                        {
                            return Expected(data, type);
                        }
                        result = data.AsString;
                        return fsResult.Success;
                    case TypeCode.Char:
                        if (!data.IsString || data.AsString.Length != 1)
                        {
                            return Expected(data, type);
                        }
                        result = data.AsString[0];
                        return fsResult.Success;
                    case TypeCode.Single:
                    case TypeCode.Double:
                    case TypeCode.Decimal:
                        if (!data.IsDouble && !data.IsInt64 && !data.IsString)
                        {
                            return Expected(data, type);
                        }
                        // A string holds what JSON cannot: NaN and the infinities.
                        double d = data.IsDouble ? data.AsDouble : data.IsInt64 ? data.AsInt64 : double.Parse(data.AsString, CultureInfo.InvariantCulture);
                        result = Convert.ChangeType(d, type, CultureInfo.InvariantCulture);
                        return fsResult.Success;
                    case TypeCode.SByte:
                    case TypeCode.Byte:
                    case TypeCode.Int16:
                    case TypeCode.UInt16:
                    case TypeCode.Int32:
                    case TypeCode.UInt32:
                    case TypeCode.Int64:
                    case TypeCode.UInt64:
                        if (!data.IsInt64 && !data.IsDouble && !data.IsString)
                        {
                            return Expected(data, type);
                        }
                        long l = data.IsInt64 ? data.AsInt64 : data.IsDouble ? (long)data.AsDouble : long.Parse(data.AsString, CultureInfo.InvariantCulture);
                        result = code == TypeCode.UInt64 ? unchecked((ulong)l) : Convert.ChangeType(l, type, CultureInfo.InvariantCulture);
                        return fsResult.Success;
                }
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException)
            {
                return fsResult.Fail("Could not read " + data + " as " + type + ": " + e.Message);
            }
            fsResult outcome = fsResult.Success;
            if (typeof(IDictionary).IsAssignableFrom(type))
            {
                Type[] kv = GenericArguments(type, typeof(IDictionary<,>)) ?? new[] { typeof(object), typeof(object) };
                var dictionary = (IDictionary)NewInstance(type);
                IEnumerable<KeyValuePair<fsData, fsData>> pairs;
                if (data.IsDictionary)
                {
                    pairs = data.AsDictionary.Select(e => new KeyValuePair<fsData, fsData>(new fsData(e.Key), e.Value));
                }
                else if (data.IsList && data.AsList.All(e => e.IsDictionary && e.AsDictionary.ContainsKey("Key")))
                {
                    pairs = data.AsList.Select(e => new KeyValuePair<fsData, fsData>(e.AsDictionary["Key"], e.AsDictionary.GetValueOrDefault("Value")));
                }
                else
                {
                    return Expected(data, type);
                }
                foreach (KeyValuePair<fsData, fsData> pair in pairs)
                {
                    object key = null;
                    object item = null;
                    fsResult keyResult = TryDeserialize(pair.Key, kv[0], null, ref key);
                    outcome += keyResult;
                    outcome += TryDeserialize(pair.Value, kv[1], null, ref item);
                    if (keyResult.Succeeded && key != null)
                    {
                        dictionary[key] = item;
                    }
                }
                result = dictionary;
                return outcome;
            }
            Type element = ElementType(type);
            if (element != null)
            {
                if (!data.IsList)
                {
                    return Expected(data, type);
                }
                List<fsData> items = data.AsList;
                Array array = Array.CreateInstance(element, items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    object item = null;
                    outcome += TryDeserialize(items[i], element, null, ref item);
                    array.SetValue(item, i);
                }
                if (type.IsArray)
                {
                    result = array;
                    return outcome;
                }
                MethodInfo add = type.GetMethod("Add", new[] { element });
                if (add == null)
                {
                    return outcome + fsResult.Fail(type + " has no Add(" + element + ") to fill it with");
                }
                result = NewInstance(type);
                foreach (object item in array)
                {
                    add.Invoke(result, new[] { item });
                }
                return outcome;
            }
            if (!data.IsDictionary)
            {
                return Expected(data, type);
            }
            if (result == null || result.GetType() != type)
            {
                result = NewInstance(type);
            }
            Dictionary<string, fsData> fields = data.AsDictionary;
            foreach (Member member in MembersOf(type))
            {
                if (fields.TryGetValue(member.Name, out fsData memberData))
                {
                    object value = null;
                    fsResult memberResult = TryDeserialize(memberData, member.Type, null, ref value);
                    outcome += memberResult;
                    if (memberResult.Succeeded)
                    {
                        member.Set(result, value);
                    }
                }
            }
            return outcome;
        }

        static fsResult Expected(fsData data, Type type) => fsResult.Fail("Could not read " + data.Type + " " + data + " as " + type);

        // ------------------------------------------------------------------ lookups

        fsBaseConverter ConverterFor(Type type, Type overrideConverterType)
        {
            if (overrideConverterType != null)
            {
                return overrideConverters.GetOrAdd(overrideConverterType, t =>
                {
                    var converter = (fsBaseConverter)Activator.CreateInstance(t);
                    converter.Serializer = this;
                    return converter;
                });
            }
            // Only an override or a converter registered for exactly this type is found; the
            // Converter named on a type's fsObject attribute is never consulted, unlike the real
            // library.
            return converters.TryGetValue(type, out fsBaseConverter found) ? found : null;
        }

        List<fsObjectProcessor> ProcessorsFor(Type type)
        {
            return processorsByType.GetOrAdd(type, t =>
            {
                List<fsObjectProcessor> list = processors.Where(p => p.CanProcess(t)).ToList();
                var named = t.GetCustomAttribute<fsObjectAttribute>(true);
                if (named?.Processor != null)
                {
                    list.Add((fsObjectProcessor)Activator.CreateInstance(named.Processor));
                }
                return list;
            });
        }

        static Type FindType(string name)
        {
            return typesByName.GetOrAdd(name, n => Type.GetType(n)
                ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(n)).FirstOrDefault(t => t != null));
        }

        static Type[] GenericArguments(Type type, Type genericInterface)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == genericInterface)
            {
                return type.GetGenericArguments();
            }
            Type found = type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == genericInterface);
            return found?.GetGenericArguments();
        }

        /// <summary>The item type of an array or of a collection (IEnumerable&lt;T&gt;, not string), else null.</summary>
        static Type ElementType(Type type)
        {
            if (type.IsArray)
            {
                return type.GetElementType();
            }
            return type == typeof(string) ? null : GenericArguments(type, typeof(IEnumerable<>))?[0];
        }

        internal static object NewInstance(Type type)
        {
            if (type == typeof(string))
            {
                return "";
            }
            if (type.IsArray)
            {
                return Array.CreateInstance(type.GetElementType(), 0);
            }
            if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
            {
                return Activator.CreateInstance(type, true);
            }
            return RuntimeHelpers.GetUninitializedObject(type);
        }

        static bool IsEngineType(Type type) => type.Namespace != null && (type.Namespace == "UnityEngine" || type.Namespace.StartsWith("UnityEngine."));

        static bool HasAttribute(MemberInfo member, string name) => member.GetCustomAttributes(true).Any(a => a.GetType().Name == name || a.GetType().Name == name + "Attribute");

        static Member[] MembersOf(Type type)
        {
            return membersByType.GetOrAdd(type, t =>
            {
                var list = new List<Member>();
                const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                for (Type level = t; level != null && level != typeof(object) && level != typeof(ValueType); level = level.BaseType)
                {
                    if (!level.IsValueType && IsEngineType(level))
                    {
                        break;
                    }
                    foreach (FieldInfo field in level.GetFields(Declared))
                    {
                        // Only SerializeField and NonSerialized are looked at here, unlike the
                        // real library, which also includes members marked fsProperty and skips
                        // those marked fsIgnore.
                        if ((field.IsPublic || HasAttribute(field, "SerializeField")) && !field.IsDefined(typeof(NonSerializedAttribute)) && !field.IsLiteral)
                        {
                            list.Add(new Member(field.Name, field.FieldType, field, null));
                        }
                    }
                    foreach (PropertyInfo property in level.GetProperties(Declared))
                    {
                        bool auto = level.GetField("<" + property.Name + ">k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic) != null;
                        if (auto && property.GetMethod?.IsPublic == true && property.SetMethod?.IsPublic == true && property.GetIndexParameters().Length == 0)
                        {
                            list.Add(new Member(property.Name, property.PropertyType, null, property));
                        }
                    }
                }
                return list
                    .Where(m => !typeof(Delegate).IsAssignableFrom(m.Type) && !m.Type.IsPointer)
                    .GroupBy(m => m.Name).Select(g => g.First()).ToArray();
            });
        }

        sealed class Member
        {
            public readonly string Name;
            public readonly Type Type;
            readonly FieldInfo field;
            readonly PropertyInfo property;

            public Member(string name, Type type, FieldInfo field, PropertyInfo property)
            {
                Name = name;
                Type = type;
                this.field = field;
                this.property = property;
            }

            public object Get(object instance) => field != null ? field.GetValue(instance) : property.GetValue(instance);

            public void Set(object instance, object value)
            {
                if (field != null)
                {
                    field.SetValue(instance, value);
                }
                else
                {
                    property.SetValue(instance, value);
                }
            }
        }
    }
}
