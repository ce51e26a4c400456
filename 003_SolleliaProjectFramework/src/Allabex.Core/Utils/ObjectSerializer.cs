using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace Allabex.Core.Utils
{
    /// <summary>
    /// Двоичная сериализация объектов, передаваемых между клиентом и сервером приложений.
    /// </summary>
    public static class ObjectSerializer
    {
        /// <summary>
        /// Сериализует объект в поток.
        /// </summary>
        public static MemoryStream Serialize(object obj)
        {
            MemoryStream stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, obj);
            return stream;
        }

        /// <summary>
        /// Восстанавливает объект заданного типа; ошибка, если данные содержат объект другого типа.
        /// </summary>
        public static object Deserialize(byte[] data, Type type)
        {
            using (MemoryStream stream = new MemoryStream(data))
            {
                object obj = new BinaryFormatter().Deserialize(stream);
                if (obj != null && !type.IsInstanceOfType(obj))
                    throw new SerializationException(string.Format("Данные содержат {0}, а не {1}.", obj.GetType(), type));
                return obj;
            }
        }
    }
}
