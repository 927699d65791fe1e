// Stand-in for Unity's JsonUtility: fills public and [SerializeField] fields from JSON, into
// [Serializable] classes, lists, arrays, curves and colours; an asset field (Material,
// AudioClip) becomes a blank asset with the given name and fields.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            using (JsonDocument document = JsonDocument.Parse(json, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true }))
            {
                Fill(document.RootElement, objectToOverwrite);
            }
        }

        private static void Fill(JsonElement element, object target)
        {
            var fields = new Dictionary<string, FieldInfo>();
            foreach (FieldInfo field in Cloner.SerializedFields(target.GetType()))
            {
                if (!fields.ContainsKey(field.Name))
                {
                    fields.Add(field.Name, field);
                }
            }
            foreach (JsonProperty property in element.EnumerateObject())
            {
                FieldInfo field;
                if (fields.TryGetValue(property.Name, out field))
                {
                    field.SetValue(target, Read(property.Value, field.FieldType, field.GetValue(target)));
                }
                else if (property.Name == "name" && target is Object)
                {
                    ((Object)target).name = property.Value.GetString();
                }
                else
                {
                    // A JSON key with no matching serialized field throws in this stub, unlike
                    // Unity, which skips such keys silently.
                    throw new ArgumentException("JsonUtility: " + target.GetType().Name + " has no serialized field " + property.Name);
                }
            }
        }

        private static object Read(JsonElement element, Type type, object existing)
        {
            if (element.ValueKind == JsonValueKind.Null)
            {
                return null;
            }
            if (type == typeof(string))
            {
                return element.GetString();
            }
            if (type == typeof(bool))
            {
                return element.GetBoolean();
            }
            if (type.IsEnum)
            {
                return element.ValueKind == JsonValueKind.String ? Enum.Parse(type, element.GetString()) : Enum.ToObject(type, element.GetInt32());
            }
            if (type.IsPrimitive)
            {
                return Convert.ChangeType(element.GetDouble(), type);
            }
            if (type.IsArray)
            {
                Type elementType = type.GetElementType();
                var array = Array.CreateInstance(elementType, element.GetArrayLength());
                int i = 0;
                foreach (JsonElement item in element.EnumerateArray())
                {
                    array.SetValue(Read(item, elementType, null), i++);
                }
                return array;
            }
            if (typeof(IList).IsAssignableFrom(type) && type.IsGenericType)
            {
                Type elementType = type.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(type);
                foreach (JsonElement item in element.EnumerateArray())
                {
                    list.Add(Read(item, elementType, null));
                }
                return list;
            }
            // A Component or GameObject field throws here, unlike Unity, which stores object
            // references as instance IDs and reads those IDs back.
            if (typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject))
            {
                throw new ArgumentException("JsonUtility: a scene reference of type " + type.Name + " cannot be read from JSON");
            }
            object target = existing ?? Activator.CreateInstance(type, true);
            Fill(element, target);
            return target;
        }
    }
}
