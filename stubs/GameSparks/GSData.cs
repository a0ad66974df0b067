// Stand-in for the GameSparks SDK data types (GameSparks.Core): GSData, GSRequestData, GSJson, GSEnumerable, GSTypedResponse.
using System;
using System.Collections;
using System.Collections.Generic;

namespace GameSparks.Core
{
	// A view over a JSON object (Dictionary<string, object> as GSJson.From gives it).
	public class GSData
	{
		private IDictionary<string, object> data;

		public GSData(IDictionary<string, object> data)
		{
			this.data = data;
		}

		public GSData(GSData data) : this(data.BaseData)
		{
		}

		public IDictionary<string, object> BaseData { get { return data; } }

		public string JSON { get { return GSJson.To(data); } }

		public bool ContainsKey(string key)
		{
			return data.ContainsKey(key);
		}

		private object Get(string key)
		{
			object value;
			data.TryGetValue(key, out value);
			return value;
		}

		// Null unless the value is a string.
		public string GetString(string key)
		{
			return Get(key) as string;
		}

		// Null unless the value is a number.
		public long? GetNumber(string key)
		{
			object value = Get(key);
			if (value is long || value is int || value is double || value is float)
				return Convert.ToInt64(value);
			return null;
		}

		public long? GetLong(string key)
		{
			return GetNumber(key);
		}

		public int? GetInt(string key)
		{
			return (int?)GetNumber(key);
		}

		public bool? GetBoolean(string key)
		{
			object value = Get(key);
			if (value is bool)
				return (bool)value;
			return null;
		}

		public GSData GetObject(string key)
		{
			IDictionary<string, object> value = Get(key) as IDictionary<string, object>;
			return value == null ? null : new GSData(value);
		}

		public List<GSData> GetObjectList(string key)
		{
			IList<object> value = Get(key) as IList<object>;
			if (value == null)
				return null;
			List<GSData> list = new List<GSData>();
			foreach (object item in value)
				list.Add(new GSData((IDictionary<string, object>)item));
			return list;
		}
	}

	public class GSRequestData : GSData
	{
		public GSRequestData() : base(new Dictionary<string, object>())
		{
		}

		public GSRequestData(IDictionary<string, object> data) : base(data)
		{
		}

		public GSRequestData AddString(string key, string value)
		{
			BaseData[key] = value;
			return this;
		}

		public GSRequestData AddNumber(string key, long value)
		{
			BaseData[key] = value;
			return this;
		}

		public GSRequestData AddObject(string key, GSData value)
		{
			BaseData[key] = value.BaseData;
			return this;
		}
	}

	public static class GSJson
	{
		// Dictionary<string, object>, List<object>, long, double, string, bool or null.
		public static object From(string json)
		{
			return ServiceStub.Parse(json);
		}

		public static string To(object value)
		{
			return ServiceStub.Write(value, false);
		}
	}

	// Each GSData of the list (none when it is null) as a T.
	public class GSEnumerable<T> : IEnumerable<T>
	{
		private IList<GSData> data;
		private Func<GSData, T> build;

		public GSEnumerable(IList<GSData> data, Func<GSData, T> build)
		{
			this.data = data ?? new List<GSData>();
			this.build = build;
		}

		public IEnumerator<T> GetEnumerator()
		{
			foreach (GSData item in data)
				yield return build(item);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	// A server answer: the whole JSON object, with "scriptData" and "error" (present when it failed) inside.
	public class GSTypedResponse
	{
		protected GSData response;

		public GSTypedResponse(GSData data)
		{
			response = data;
		}

		public GSData BaseData { get { return response; } }
		public IDictionary<string, object> JSONData { get { return response.BaseData; } }
		public string JSONString { get { return response.JSON; } }
		public bool HasErrors { get { return response.ContainsKey("error"); } }
		public GSData Errors { get { return response.GetObject("error"); } }
		public GSData ScriptData { get { return response.GetObject("scriptData"); } }
	}
}
