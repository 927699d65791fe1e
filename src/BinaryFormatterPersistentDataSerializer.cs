using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

/// <summary>
/// В целом это можно рассматривать, как локальное хранилище данных. Например, в виде файлов.
/// Этот класс использует бинарный сериализатор для работы с данными.
/// </summary>
public class BinaryFormatterPersistentDataSerializer : IPersistentDataSerializer
{
    /// <summary>
    /// Cериализует объект, записывает по указанному пути.
    /// </summary>
    /// <param name="path">Путь к файлу для записи</param>
    /// <param name="obj">Объект для сериализации</param>
    public void Serialize<T>(string path, T obj)
    {
        // FileMode.Create truncates an existing file, so each save replaces the previous one
        // whole.
        using (FileStream fileStream = new FileStream(path, FileMode.Create))
        {
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Serialize(fileStream, obj);
        }
    }

    /// <summary>
    /// Читает сериализованный по указанному пути файл и возвращает его. Не записывает его.
    /// Читает только типы, которые хранит сохранение игры; другой тип в файле даёт SerializationException.
    /// </summary>
    /// <param name="path">Путь к файлу для чтения</param>
    public T Deserialize<T>(string path)
    {
        // The whole file is read into memory first, so the file is closed before deserializing
        // starts.
        byte[] file = File.ReadAllBytes(path);
        using (MemoryStream memStream = new MemoryStream(file))
        {
            BinaryFormatter binForm = new BinaryFormatter();
            // Without the binder any type named in the file would be loaded; with it, only the
            // listed ones are.
            binForm.Binder = new SavedTypesBinder();
            return (T)binForm.Deserialize(memStream);
        }
    }

    /// <summary>
    /// Пропускает только типы, которые игра записывает в сохранение (строки, числа, bool и даты
    /// пишутся как примитивы и сюда не приходят).
    /// </summary>
    private class SavedTypesBinder : SerializationBinder
    {
        /// <summary>
        /// Exact types only. A save holding, say, List&lt;string&gt; or Dictionary&lt;string,
        /// int&gt; fails to load until that type is added here.
        /// </summary>
        private static readonly Type[] s_savedTypes =
        {
            typeof(Dictionary<string, object>), typeof(KeyValuePair<string, object>), typeof(List<int>),
            // Компаратор ключей словаря, под этим именем он и пишется.
            Type.GetType("System.Collections.Generic.GenericEqualityComparer`1[System.String]")
        };

        public override Type BindToType(string assemblyName, string typeName)
        {
            // The type is resolved from the names that the file itself supplies.
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (Array.IndexOf(s_savedTypes, type) < 0)
            {
                throw new SerializationException("A save may not hold " + typeName);
            }
            return type;
        }
    }
}
