using System;
using System.IO;
using Allabex.Core.Utils;

namespace Allabex.Core.Communication
{
    /// <summary>
    /// Локальное хранилище пользователя: объекты в файлах каталога Allabex папки LocalApplicationData.
    /// </summary>
    public class UserFileStorageService
    {
        /// <summary>
        /// Объект, сохранённый под ключом (файл ключ.bin), или null, если его нет.
        /// </summary>
        public T Get<T>(string key) where T : class
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Allabex", key + ".bin");
            if (!File.Exists(path))
                return null;

            return ObjectSerializer.Deserialize(File.ReadAllBytes(path), typeof(T)) as T;
        }
    }
}
