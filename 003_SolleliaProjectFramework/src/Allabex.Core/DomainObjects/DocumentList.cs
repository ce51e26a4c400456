using System;
using System.Data;

namespace Allabex.Core.DomainObjects
{
    /// <summary>
    /// Список документов.
    /// </summary>
    [Serializable]
    public class DocumentList
    {
        /// <summary>
        /// Таблица документов.
        /// </summary>
        public DataTable Documents { get; set; }

        /// <summary>
        /// Количество документов.
        /// </summary>
        public int Count
        {
            get { return Documents == null ? 0 : Documents.Rows.Count; }
        }
    }

    /// <summary>
    /// Записи справочника.
    /// </summary>
    [Serializable]
    public class DictionaryEntries
    {
        /// <summary>
        /// Таблица записей.
        /// </summary>
        public DataTable Entries { get; set; }

        /// <summary>
        /// Количество записей.
        /// </summary>
        public int Count
        {
            get { return Entries == null ? 0 : Entries.Rows.Count; }
        }
    }

    /// <summary>
    /// Объект инициализации комплекса (проекта).
    /// </summary>
    [Serializable]
    public class ProjectClass
    {
        /// <summary>
        /// Код проекта.
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Наименование проекта.
        /// </summary>
        public string Name { get; set; }
    }
}
