using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Allabex.Core.Schemas.DocumentMetadata;

namespace Allabex.Core.DomainObjects
{
    /// <summary>
    /// Схема документа: заголовки колонок списка, код объекта, настройки грида, таблицы.
    /// </summary>
    [Serializable]
    public class DocumentSchema
    {
        private readonly Dictionary<string, string> m_listColumnNames = new Dictionary<string, string>();
        private readonly TableSchemaCollection m_tableSchemaCollection = new TableSchemaCollection();

        /// <summary>
        /// Заголовки колонок списка по именам колонок.
        /// </summary>
        public Dictionary<string, string> ListColumnNames
        {
            get { return m_listColumnNames; }
        }

        /// <summary>
        /// Код объекта.
        /// </summary>
        public string ObjectCode { get; set; }

        /// <summary>
        /// Настройки грида списка.
        /// </summary>
        public GridSettings ListGridSettings { get; set; }

        /// <summary>
        /// Схемы таблиц документа.
        /// </summary>
        public TableSchemaCollection TableSchemaCollection
        {
            get { return m_tableSchemaCollection; }
        }
    }

    /// <summary>
    /// Настройки грида списка: значения по именам настроек.
    /// </summary>
    [Serializable]
    public class GridSettings : Dictionary<string, string>
    {
        public GridSettings()
        {
        }

        protected GridSettings(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
