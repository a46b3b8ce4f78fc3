using System;
using System.Collections.Generic;
using System.Globalization;
using FullSerializer;

/// <summary>
/// One stored property value: a bool, a whole number, a fraction, a string, a list or a keyed
/// table of further values. It keeps the kind it was given, so it writes back in the same form.
/// </summary>
[Serializable]
public class FlexData
{
	private readonly object value;

	public FlexData(bool value)
	{
		this.value = value;
	}

	public FlexData(int value)
	{
		this.value = (long)value;
	}

	public FlexData(long value)
	{
		this.value = value;
	}

	public FlexData(float value)
	{
		this.value = (double)value;
	}

	public FlexData(double value)
	{
		this.value = value;
	}

	public FlexData(string value)
	{
		this.value = value;
	}

	public FlexData(List<FlexData> value)
	{
		this.value = value;
	}

	public FlexData(Dictionary<string, FlexData> value)
	{
		this.value = value;
	}

	public bool TryAsBool(out bool result)
	{
		if (value is bool b)
		{
			result = b;
			return true;
		}
		result = false;
		return false;
	}

	/// <summary>
	/// Only a whole number within int's range counts; a fraction does not.
	/// </summary>
	public bool TryAsInt(out int result)
	{
		if (value is long l && l >= int.MinValue && l <= int.MaxValue)
		{
			result = (int)l;
			return true;
		}
		result = 0;
		return false;
	}

	/// <summary>
	/// A fraction or a whole number counts.
	/// </summary>
	public bool TryAsFloat(out float result)
	{
		if (value is double d)
		{
			result = (float)d;
			return true;
		}
		if (value is long l)
		{
			result = l;
			return true;
		}
		result = 0f;
		return false;
	}

	public bool TryAsString(out string result)
	{
		result = value as string;
		return result != null;
	}

	public bool TryAsList(out List<FlexData> result)
	{
		result = value as List<FlexData>;
		return result != null;
	}

	public bool TryAsDictionary(out Dictionary<string, FlexData> result)
	{
		result = value as Dictionary<string, FlexData>;
		return result != null;
	}

	/// <summary>
	/// Numbers as they are, a string parsed with invariant culture, true as 1; anything else is 0.
	/// </summary>
	public float AsFloat()
	{
		if (TryAsFloat(out float result))
		{
			return result;
		}
		if (value is string s && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
		{
			return result;
		}
		if (value is bool b)
		{
			return b ? 1f : 0f;
		}
		return 0f;
	}

	public fsData Serialized()
	{
		switch (value)
		{
			case bool b:
				return new fsData(b);
			case long l:
				return new fsData(l);
			case double d:
				return new fsData(d);
			case string s:
				return new fsData(s);
			case List<FlexData> list:
				var dataList = new List<fsData>(list.Count);
				foreach (FlexData item in list)
				{
					dataList.Add(item == null ? fsData.Null : item.Serialized());
				}
				return new fsData(dataList);
			case Dictionary<string, FlexData> dictionary:
				var dataDictionary = new Dictionary<string, fsData>();
				foreach (KeyValuePair<string, FlexData> entry in dictionary)
				{
					dataDictionary[entry.Key] = entry.Value == null ? fsData.Null : entry.Value.Serialized();
				}
				return new fsData(dataDictionary);
			default:
				return fsData.Null;
		}
	}

	public static FlexData Deserialized(fsData data)
	{
		if (data == null)
		{
			return new FlexData((string)null);
		}
		switch (data.Type)
		{
			case fsDataType.Boolean:
				return new FlexData(data.AsBool);
			case fsDataType.Int64:
				return new FlexData(data.AsInt64);
			case fsDataType.Double:
				return new FlexData(data.AsDouble);
			case fsDataType.String:
				return new FlexData(data.AsString);
			case fsDataType.Array:
				var list = new List<FlexData>(data.AsList.Count);
				foreach (fsData item in data.AsList)
				{
					list.Add(Deserialized(item));
				}
				return new FlexData(list);
			case fsDataType.Object:
				var dictionary = new Dictionary<string, FlexData>();
				foreach (KeyValuePair<string, fsData> entry in data.AsDictionary)
				{
					dictionary[entry.Key] = Deserialized(entry.Value);
				}
				return new FlexData(dictionary);
			default:
				return new FlexData((string)null);
		}
	}

	public override string ToString()
	{
		return Serialized().ToString();
	}
}
