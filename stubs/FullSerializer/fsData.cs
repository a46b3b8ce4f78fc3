// Stand-in for FullSerializer's fsData and fsDataType (not the library): one JSON value, compared by content.
using System;
using System.Collections.Generic;
using System.Linq;

namespace FullSerializer
{
    public enum fsDataType { Array, Object, Double, Int64, Boolean, String, Null }

    public sealed class fsData : IEquatable<fsData>
    {
        readonly object value;

        public fsDataType Type { get; }

        public fsData() { Type = fsDataType.Null; }
        public fsData(bool boolean) { value = boolean; Type = fsDataType.Boolean; }
        public fsData(double f) { value = f; Type = fsDataType.Double; }
        public fsData(long i) { value = i; Type = fsDataType.Int64; }
        public fsData(string str) { value = str; Type = str == null ? fsDataType.Null : fsDataType.String; }
        public fsData(List<fsData> list) { value = list; Type = list == null ? fsDataType.Null : fsDataType.Array; }
        public fsData(Dictionary<string, fsData> dict) { value = dict; Type = dict == null ? fsDataType.Null : fsDataType.Object; }

        public static readonly fsData Null = new fsData();
        public static readonly fsData True = new fsData(true);
        public static readonly fsData False = new fsData(false);
        public static readonly fsData TrueFlag = True;

        public static fsData CreateDictionary() => new fsData(new Dictionary<string, fsData>());
        public static fsData CreateList() => new fsData(new List<fsData>());

        public bool IsNull => Type == fsDataType.Null;
        public bool IsBool => Type == fsDataType.Boolean;
        public bool IsDouble => Type == fsDataType.Double;
        public bool IsInt64 => Type == fsDataType.Int64;
        public bool IsString => Type == fsDataType.String;
        public bool IsList => Type == fsDataType.Array;
        public bool IsDictionary => Type == fsDataType.Object;

        public bool AsBool => As<bool>(fsDataType.Boolean);
        public double AsDouble => As<double>(fsDataType.Double);
        public long AsInt64 => As<long>(fsDataType.Int64);
        public string AsString => As<string>(fsDataType.String);
        public List<fsData> AsList => As<List<fsData>>(fsDataType.Array);
        public Dictionary<string, fsData> AsDictionary => As<Dictionary<string, fsData>>(fsDataType.Object);

        T As<T>(fsDataType wanted)
        {
            if (Type != wanted)
            {
                throw new InvalidCastException("fsData holds " + Type + ", not " + wanted + ": " + this);
            }
            return (T)value;
        }

        public bool TryAsBool(out bool result) => TryAs(fsDataType.Boolean, out result);
        public bool TryAsString(out string result) => TryAs(fsDataType.String, out result);
        public bool TryAsList(out List<fsData> result) => TryAs(fsDataType.Array, out result);
        public bool TryAsDictionary(out Dictionary<string, fsData> result) => TryAs(fsDataType.Object, out result);

        /// <summary>Only a whole number (Int64) within int's range counts.</summary>
        public bool TryAsInt(out int result)
        {
            bool fits = IsInt64 && AsInt64 >= int.MinValue && AsInt64 <= int.MaxValue;
            result = fits ? (int)AsInt64 : 0;
            return fits;
        }

        /// <summary>A fraction or a whole number counts.</summary>
        public bool TryAsFloat(out float result)
        {
            result = IsDouble ? (float)AsDouble : IsInt64 ? AsInt64 : 0f;
            return IsDouble || IsInt64;
        }

        bool TryAs<T>(fsDataType wanted, out T result)
        {
            result = Type == wanted ? (T)value : default;
            return Type == wanted;
        }

        public bool Equals(fsData other)
        {
            if (other is null || other.Type != Type)
            {
                return false;
            }
            switch (Type)
            {
                case fsDataType.Null:
                    return true;
                case fsDataType.Array:
                    return AsList.SequenceEqual(other.AsList);
                case fsDataType.Object:
                    var mine = AsDictionary;
                    var theirs = other.AsDictionary;
                    return mine.Count == theirs.Count && mine.All(kv => theirs.TryGetValue(kv.Key, out var v) && kv.Value == v);
                default:
                    return value.Equals(other.value);
            }
        }

        public override bool Equals(object obj) => Equals(obj as fsData);

        /// <summary>
        /// Null gives 0, and lists and dictionaries give their entry count, so equal content hashes
        /// alike. FullSerializer hashes the held value itself, which for a list or dictionary is
        /// that instance's hash.
        /// </summary>
        public override int GetHashCode()
        {
            switch (Type)
            {
                case fsDataType.Null: return 0;
                case fsDataType.Array: return AsList.Count;
                case fsDataType.Object: return AsDictionary.Count;
                default: return value.GetHashCode();
            }
        }

        /// <summary>
        /// In this stub, two separate lists or dictionaries with equal entries are ==, because ==
        /// goes through Equals. FullSerializer's own operator compares doubles within
        /// double.Epsilon and compares any other held values with object ==, which means the same
        /// instance.
        /// </summary>
        public static bool operator ==(fsData a, fsData b) => ReferenceEquals(a, b) || (a is not null && a.Equals(b));
        public static bool operator !=(fsData a, fsData b) => !(a == b);

        public override string ToString() => fsJsonPrinter.CompressedJson(this);
    }
}
