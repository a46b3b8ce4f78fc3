// Stand-in for FullSerializer's converter bases fsBaseConverter, fsDirectConverter and fsDirectConverter<T> (not the library).
using System;
using System.Collections.Generic;

namespace FullSerializer
{
    public abstract class fsBaseConverter
    {
        /// <summary>The serializer this converter was added to; set by fsSerializer.</summary>
        public fsSerializer Serializer;

        public virtual object CreateInstance(fsData data, Type storageType) => fsSerializer.NewInstance(storageType);

        public abstract fsResult TrySerialize(object instance, out fsData serialized, Type storageType);

        public abstract fsResult TryDeserialize(fsData data, ref object instance, Type storageType);

        protected fsResult FailExpectedType(fsData data, params fsDataType[] types)
        {
            return fsResult.Fail(GetType().Name + " expected " + string.Join(" or ", types) + " but got " + data.Type + " in " + data);
        }

        protected fsResult CheckType(fsData data, fsDataType type) => data.Type == type ? fsResult.Success : FailExpectedType(data, type);

        protected fsResult CheckKey(fsData data, string key, out fsData subitem) => CheckKey(data.AsDictionary, key, out subitem);

        protected fsResult CheckKey(Dictionary<string, fsData> data, string key, out fsData subitem)
        {
            return data.TryGetValue(key, out subitem) ? fsResult.Success : fsResult.Fail(GetType().Name + " found no key \"" + key + "\"");
        }

        /// <summary>Writes value under name as storage type T, with the given converter type or the serializer's own choice when null.</summary>
        protected fsResult SerializeMember<T>(Dictionary<string, fsData> data, Type overrideConverterType, string name, T value)
        {
            fsResult result = Serializer.TrySerialize(typeof(T), overrideConverterType, value, out fsData memberData);
            if (result.Succeeded)
            {
                data[name] = memberData;
            }
            return result;
        }

        /// <summary>Reads name as a T; a missing name fails and gives default.</summary>
        protected fsResult DeserializeMember<T>(Dictionary<string, fsData> data, Type overrideConverterType, string name, out T value)
        {
            value = default;
            if (!data.TryGetValue(name, out fsData memberData))
            {
                return fsResult.Fail(GetType().Name + " found no member \"" + name + "\"");
            }
            object storage = null;
            fsResult result = Serializer.TryDeserialize(memberData, typeof(T), overrideConverterType, ref storage);
            // Unlike FullSerializer, which casts the result to T directly and so throws when a
            // value type is left null, this stub leaves value at its default when the result is
            // null.
            if (storage != null)
            {
                value = (T)storage;
            }
            return result;
        }
    }

    /// <summary>A converter for exactly one type, ModelType.</summary>
    public abstract class fsDirectConverter : fsBaseConverter
    {
        public abstract Type ModelType { get; }
    }

    /// <summary>A converter that reads and writes TModel as a JSON object's entries.</summary>
    public abstract class fsDirectConverter<TModel> : fsDirectConverter
    {
        public override Type ModelType => typeof(TModel);

        public override fsResult TrySerialize(object instance, out fsData serialized, Type storageType)
        {
            var dict = new Dictionary<string, fsData>();
            fsResult result = DoSerialize((TModel)instance, dict);
            serialized = new fsData(dict);
            return result;
        }

        public override fsResult TryDeserialize(fsData data, ref object instance, Type storageType)
        {
            if (!data.IsDictionary)
            {
                return FailExpectedType(data, fsDataType.Object);
            }
            var model = (TModel)instance;
            fsResult result = DoDeserialize(data.AsDictionary, ref model);
            instance = model;
            return result;
        }

        protected abstract fsResult DoSerialize(TModel model, Dictionary<string, fsData> serialized);

        protected abstract fsResult DoDeserialize(Dictionary<string, fsData> data, ref TModel model);
    }
}
