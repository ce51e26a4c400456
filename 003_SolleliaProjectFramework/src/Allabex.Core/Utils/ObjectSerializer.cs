using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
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
        /// Таблицы и наборы данных - только в формате XML.
        /// </summary>
        private static readonly SurrogateSelector XmlDataOnly = CreateXmlDataOnly();

        /// <summary>
        /// Сериализует объект в поток.
        /// </summary>
        public static MemoryStream Serialize(object obj)
        {
            MemoryStream stream = new MemoryStream();
            // The stream is returned positioned at its end. Callers must reset Position before
            // reading from it.
            new BinaryFormatter().Serialize(stream, obj);
            return stream;
        }

        /// <summary>
        /// Восстанавливает объект заданного типа; ошибка, если данные содержат объект другого типа
        /// или тип, которым клиент и сервер приложений не обмениваются (он не создаётся), или таблицу не в формате XML.
        /// </summary>
        public static object Deserialize(byte[] data, Type type)
        {
            using (MemoryStream stream = new MemoryStream(data))
            {
                // The binder and the surrogates run during reading, before any object of a refused
                // type is created. The type check below comes after.
                object obj = new BinaryFormatter { Binder = new ExchangedTypesBinder(), SurrogateSelector = XmlDataOnly }.Deserialize(stream);
                // A null result passes whatever type was requested.
                if (obj != null && !type.IsInstanceOfType(obj))
                    throw new SerializationException(string.Format("Данные содержат {0}, а не {1}.", obj.GetType(), type));
                return obj;
            }
        }

        private static SurrogateSelector CreateXmlDataOnly()
        {
            SurrogateSelector selector = new SurrogateSelector();
            // The All context makes the surrogates apply whatever context the formatter uses.
            StreamingContext all = new StreamingContext(StreamingContextStates.All);
            selector.AddSurrogate(typeof(DataSet), all, new XmlDataSurrogate());
            selector.AddSurrogate(typeof(DataTable), all, new XmlDataSurrogate());
            return selector;
        }

        /// <summary>
        /// Восстанавливает DataSet и DataTable, переданные в формате XML: в двоичном формате DataSet читает свои таблицы
        /// отдельным BinaryFormatter, без проверки типов.
        /// </summary>
        private class XmlDataSurrogate : ISerializationSurrogate
        {
            public void GetObjectData(object obj, SerializationInfo info, StreamingContext context)
            {
                ((ISerializable)obj).GetObjectData(info, context);
            }

            public object SetObjectData(object obj, SerializationInfo info, StreamingContext context, ISurrogateSelector selector)
            {
                foreach (SerializationEntry entry in info)
                {
                    // DataSet and DataTable record their format in an entry ending in
                    // ".RemotingFormat". Any value other than Xml is rejected before the object is
                    // built.
                    if (entry.Name.EndsWith(".RemotingFormat") && Convert.ToInt32(entry.Value) != (int)SerializationFormat.Xml)
                        throw new SerializationException(string.Format("{0} передан не в формате XML.", obj.GetType()));
                }
                // Calls the type's (SerializationInfo, StreamingContext) constructor, including a
                // non-public one, and returns that new instance in place of obj.
                return Activator.CreateInstance(obj.GetType(), BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null,
                    new object[] { info, context }, null);
            }
        }

        /// <summary>
        /// Допускает только типы обмена: простые значения и строки, их массивы и коллекции, таблицы и наборы данных (с их версией),
        /// исключения и типы Allabex.Core.
        /// </summary>
        private class ExchangedTypesBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // throwOnError is false, so a name that does not resolve gets the same rejection
                // as a type that is not allowed.
                Type type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type == null || !IsExchanged(type))
                    throw new SerializationException(string.Format("Тип {0} не допускается при восстановлении данных.", typeName));
                return type;
            }

            private static bool IsExchanged(Type type)
            {
                // Arrays are judged by their element type. Example: int[][] recurses down to int.
                if (type.IsArray)
                    return IsExchanged(type.GetElementType());
                // Every generic argument must be allowed, and the generic type itself must also
                // pass the list below. Example: List<string> passes through
                // System.Collections.Generic.
                if (type.IsGenericType && !type.GetGenericArguments().All(IsExchanged))
                    return false;
                return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
                    || type == typeof(TimeSpan) || type == typeof(Guid) || type == typeof(Version) || type == typeof(DataSet) || type == typeof(DataTable)
                    || typeof(Exception).IsAssignableFrom(type) || type.Assembly == typeof(ObjectSerializer).Assembly
                    || (type.Assembly == typeof(object).Assembly && (type.Namespace == "System.Collections" || type.Namespace == "System.Collections.Generic"));
            }
        }
    }
}
