using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Allabex.Core.Schemas.DocumentMetadata
{
    /// <summary>
    /// Схема таблицы документа: имя и колонки с типами T-SQL.
    /// </summary>
    [Serializable]
    public class TableSchema
    {
        private readonly Dictionary<string, string> m_columns = new Dictionary<string, string>();

        /// <summary>
        /// Имя таблицы.
        /// </summary>
        public string TableName { get; set; }

        /// <summary>
        /// Типы колонок по именам.
        /// </summary>
        public Dictionary<string, string> Columns
        {
            get { return m_columns; }
        }
    }

    /// <summary>
    /// Схемы таблиц документа по ключам (номерам таблиц данных документа).
    /// </summary>
    [Serializable]
    public class TableSchemaCollection
    {
        private readonly Dictionary<string, TableSchema> m_tables = new Dictionary<string, TableSchema>();

        /// <summary>
        /// Добавляет схему таблицы.
        /// </summary>
        public void Add(string key, TableSchema table)
        {
            m_tables.Add(key, table);
        }

        public TableSchema this[string key]
        {
            get { return m_tables[key]; }
        }

        /// <summary>
        /// Скрипт CREATE TABLE для каждой таблицы.
        /// </summary>
        public string SqlScriptCreate
        {
            get
            {
                StringBuilder script = new StringBuilder();
                foreach (TableSchema table in m_tables.Values)
                {
                    script.AppendLine(string.Format("CREATE TABLE [{0}] ({1});", table.TableName,
                        string.Join(", ", table.Columns.Select(c => "[" + c.Key + "] " + c.Value))));
                }
                return script.ToString();
            }
        }
    }
}
