using System.IO;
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
        using (FileStream fileStream = new FileStream(path, FileMode.Create))
        {
            BinaryFormatter formatter = new BinaryFormatter();
            formatter.Serialize(fileStream, obj);
        }
    }

    /// <summary>
    /// Читает сериализованный по указанному пути файл и возвращает его. Не записывает его.
    /// </summary>
    /// <param name="path">Путь к файлу для чтения</param>
    public T Deserialize<T>(string path)
    {
        byte[] file = File.ReadAllBytes(path);
        using (MemoryStream memStream = new MemoryStream(file))
        {
            BinaryFormatter binForm = new BinaryFormatter();
            return (T)binForm.Deserialize(memStream);
        }
    }
}
