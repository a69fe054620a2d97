// Stand-in of the Easy Save 3 plug-in for this project: the [ES3NonSerializable] attribute and the
// ES3 save/load calls the game makes. A file is one JSON object (key -> value) written through
// System.Text.Json. Objects are written as the fields Unity serializes, less [ES3NonSerializable]
// ones; values are primitives, strings, enums, DateTime, arrays/lists/sets of values, and structs
// or [Serializable] classes as objects of their fields. A relative path is taken under
// Application.persistentDataPath.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using UnityEngine;

/// <summary>
/// Leaves a field out of what ES3 saves and loads.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class ES3NonSerializableAttribute : Attribute
{
}

/// <summary>
/// Saves values under keys in JSON files and loads them back.
/// </summary>
public static class ES3
{
	private static readonly JsonSerializerOptions s_jsonOptions = new JsonSerializerOptions
	{
		WriteIndented = true,
		NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals,
	};

	/// <summary>
	/// Writes the value under the key into the file, keeping the file's other keys.
	/// </summary>
	public static void Save<T>(string key, T value, string filePath)
	{
		string fullPath = GetFullPath(filePath);
		JsonObject file = ReadFile(fullPath) ?? new JsonObject();
		file[key] = ToNode(value, value?.GetType() ?? typeof(T));

		Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
		File.WriteAllText(fullPath, file.ToJsonString(s_jsonOptions));
	}

	/// <summary>
	/// Loads the value under the key into the fields of the given object. Throws when the file or
	/// the key does not exist.
	/// </summary>
	public static void LoadInto<T>(string key, string filePath, T obj) where T : class
	{
		string fullPath = GetFullPath(filePath);
		JsonObject file = ReadFile(fullPath) ?? throw new FileNotFoundException($"File \"{fullPath}\" could not be found.", fullPath);
		if (!file.TryGetPropertyValue(key, out JsonNode node))
			throw new KeyNotFoundException($"Key \"{key}\" was not found in file \"{fullPath}\".");

		ReadFieldsInto(node as JsonObject ?? throw new JsonException($"Key \"{key}\" in \"{fullPath}\" does not hold an object."), obj);
	}

	/// <summary>
	/// Loads the value under the key, or returns the default value when the file or the key does
	/// not exist.
	/// </summary>
	public static T Load<T>(string key, string filePath, T defaultValue)
	{
		JsonObject file = ReadFile(GetFullPath(filePath));
		if (file == null || !file.TryGetPropertyValue(key, out JsonNode node))
			return defaultValue;

		return (T)FromNode(node, typeof(T));
	}

	/// <summary>
	/// Whether the file exists.
	/// </summary>
	public static bool FileExists(string filePath)
	{
		return File.Exists(GetFullPath(filePath));
	}

	/// <summary>
	/// Deletes the file if it exists.
	/// </summary>
	public static void DeleteFile(string filePath)
	{
		File.Delete(GetFullPath(filePath));
	}

	/// <summary>
	/// The names of the files in the directory, sorted; empty when the directory does not exist.
	/// </summary>
	public static string[] GetFiles(string directoryPath)
	{
		string fullPath = GetFullPath(directoryPath);
		if (!Directory.Exists(fullPath))
			return Array.Empty<string>();

		return Directory.GetFiles(fullPath).Select(Path.GetFileName).OrderBy(x => x, StringComparer.Ordinal).ToArray();
	}

	private static string GetFullPath(string path)
	{
		return Path.IsPathRooted(path) ? path : Path.Combine(Application.persistentDataPath, path);
	}

	private static JsonObject ReadFile(string fullPath)
	{
		if (!File.Exists(fullPath))
			return null;

		return JsonNode.Parse(File.ReadAllText(fullPath)) as JsonObject;
	}

	private static IEnumerable<FieldInfo> SavedFields(Type type)
	{
		return SerializedFields.Of(type).Where(x => !x.IsDefined(typeof(ES3NonSerializableAttribute), true));
	}

	private static bool IsPlainValue(Type type)
	{
		return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime);
	}

	private static Type CollectionElementType(Type type)
	{
		if (type.IsArray)
			return type.GetElementType();

		Type collection = type.IsGenericType && type.GetGenericTypeDefinition() == typeof(ICollection<>)
			? type
			: type.GetInterfaces().FirstOrDefault(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(ICollection<>));
		return collection?.GetGenericArguments()[0];
	}

	#region Writing
	private static JsonNode ToNode(object value, Type type)
	{
		if (value == null)
			return null;

		if (IsPlainValue(type))
			return JsonSerializer.SerializeToNode(value, type, s_jsonOptions);

		Type elementType = CollectionElementType(type);
		if (elementType != null)
		{
			JsonArray array = new JsonArray();
			foreach (object element in (IEnumerable)value)
			{
				array.Add(ToNode(element, elementType));
			}
			return array;
		}

		// The root object saved may be a Unity object (its fields are written); references to
		// Unity objects inside it are not saved by this stand-in.
		JsonObject obj = new JsonObject();
		foreach (FieldInfo field in SavedFields(type))
		{
			if (typeof(UnityEngine.Object).IsAssignableFrom(field.FieldType))
				throw new NotSupportedException($"Field {type.Name}.{field.Name} references a Unity object; mark it [ES3NonSerializable].");

			obj[field.Name] = ToNode(field.GetValue(value), field.FieldType);
		}
		return obj;
	}
	#endregion Writing

	#region Reading
	private static object FromNode(JsonNode node, Type type)
	{
		if (node == null)
			return type.IsValueType ? Activator.CreateInstance(type) : null;

		if (IsPlainValue(type))
			return node.Deserialize(type, s_jsonOptions);

		Type elementType = CollectionElementType(type);
		if (elementType != null)
		{
			JsonArray array = node.AsArray();
			if (type.IsArray)
			{
				Array result = Array.CreateInstance(elementType, array.Count);
				for (int i = 0; i < array.Count; i++)
				{
					result.SetValue(FromNode(array[i], elementType), i);
				}
				return result;
			}

			// Interface-typed fields (ICollection<T>, ISet<T>...) get a List<T> or HashSet<T>.
			Type concreteType = !type.IsInterface ? type
				: type.IsGenericType && type.GetGenericTypeDefinition() == typeof(ISet<>) ? typeof(HashSet<>).MakeGenericType(elementType)
				: typeof(List<>).MakeGenericType(elementType);
			object collection = Activator.CreateInstance(concreteType);
			MethodInfo add = typeof(ICollection<>).MakeGenericType(elementType).GetMethod(nameof(ICollection<object>.Add));
			foreach (JsonNode elementNode in array)
			{
				add.Invoke(collection, new[] { FromNode(elementNode, elementType) });
			}
			return collection;
		}

		object obj = type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
			? Activator.CreateInstance(type, true)
			: RuntimeHelpers.GetUninitializedObject(type);
		ReadFieldsInto(node.AsObject(), obj);
		return obj;
	}

	/// <summary>
	/// Sets the saved fields of the object that the JSON object holds; fields it lacks keep their
	/// value. A boxed struct is changed in place.
	/// </summary>
	private static void ReadFieldsInto(JsonObject node, object obj)
	{
		foreach (FieldInfo field in SavedFields(obj.GetType()))
		{
			if (node.TryGetPropertyValue(field.Name, out JsonNode fieldNode))
			{
				field.SetValue(obj, FromNode(fieldNode, field.FieldType));
			}
		}
	}
	#endregion Reading
}
