/*
 * Writes an object of any type to a path and reads it back.
 */
using System.Xml.Serialization;
using UnityEngine;

public interface IPersistentDataSerializer
{
    void Serialize<T>(string path, T obj);
    T Deserialize<T>(string path);
}
