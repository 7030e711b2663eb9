// Engine stand-in (UnityEngine): JsonUtility, reading JSON into an object's serialized fields by
// name; enums as numbers, as Unity writes them.
using System;
using System.Collections;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
	public static class JsonUtility
	{
		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			// Malformed JSON throws System.Text.Json's JsonException here, while Unity throws an
			// ArgumentException.
			using (var document = JsonDocument.Parse(json))
				Fill(objectToOverwrite, document.RootElement);
		}

		private static void Fill(object target, JsonElement json)
		{
			foreach (var field in Object.SerializedFields(target.GetType(), target is Object ? typeof(Object) : typeof(object)))
				if (json.TryGetProperty(field.Name, out var value))
					field.SetValue(target, Read(value, field.FieldType));
		}

		private static object Read(JsonElement json, Type type)
		{
			if (type == typeof(string))
				return json.GetString();
			if (type == typeof(bool))
				return json.GetBoolean();
			if (type.IsEnum)
				return Enum.ToObject(type, json.GetInt32());
			if (type.IsPrimitive)
				return Convert.ChangeType(json.GetDouble(), type);
			var elementType = type.IsArray ? type.GetElementType() : typeof(IList).IsAssignableFrom(type) ? type.GetGenericArguments()[0] : null;
			if (elementType != null)
			{
				var items = json.EnumerateArray().Select(item => Read(item, elementType)).ToArray();
				var list = type.IsArray ? Array.CreateInstance(elementType, items.Length) : (IList)Activator.CreateInstance(type);
				for (int i = 0; i < items.Length; i++)
					if (type.IsArray)
						list[i] = items[i];
					else
						list.Add(items[i]);
				return list;
			}
			var result = Activator.CreateInstance(type, true);
			Fill(result, json);
			return result;
		}
	}
}
