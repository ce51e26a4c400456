using System;
using System.Collections.Generic;
using Allabex.Core.DomainObjects;
using System.Windows.Forms;
using System.Data;

namespace Allabex.Core.DomainObjectsManagers
{
    /// <summary>
    /// Класс для работы со справочниками.
    /// </summary>
    public class DictionaryController : IListController
    {
        private EntriesController     m_entriesController = null;
        private SchemaController      m_schemaController  = null;
        private ToolbarController     m_toolbarController = null;

        /// <summary>
        /// Получить объект, производящий получение схемы справочника и заполнение его
        /// внутренней модели данных.
        /// </summary>
        public SchemaController SchemaController
        {
            get
            {
                return m_schemaController;
            }
            set
            {
                m_schemaController = value;
            }
        }

        /// <summary>
        /// Получить объект, производящий работу с панелью инструментов.
        /// </summary>
        public ToolbarController ToolbarController
        {
            get
            {
                return m_toolbarController;
            }
            set
            {
                m_toolbarController = value;
            }
        }

        /// <summary>
        /// Предаствляет контроллер выполняющий работу со списком справочника.
        /// </summary>
        public EntriesController EntriesController
        {
            get
            {
                return m_entriesController;
            }
            set
            {
                m_entriesController = value;
            }
        }

        /// <summary>
        /// Предоставляет модель данных справочника.
        /// </summary>
        public DictionaryEntries Dictionary
        {
            get
            {
                // Entries and Count both go through this property, so they throw the same way when
                // the entries controller is unset. Before BuildDataModel this returns null, and
                // reading through it then fails.
                if(m_entriesController == null)
                    throw new Exception("Ошибка получения записей справочника, не инициализирован контроллер записей справочника.");

                return m_entriesController.Entries;
            }
        }

        /// <summary>
        /// Предоставляет модель данных схемы справочника.
        /// </summary>
        public DocumentSchema DictionarySchema
        {
            get
            {
                if(m_schemaController == null)
                    throw new Exception("Ошибка получения схемы справочника, не инициализирован контроллер справочника.");

                return m_schemaController.DocumentSchema;
            }
        }

        /// <summary>
        /// Получить модель данных панели инструментов системы.
        /// </summary>
        public ITreeStruct<ILeaf> Toolbar
        {
            get 
            {
                if(m_toolbarController == null)
                    throw new Exception("Ошибка получения панели инструментов, не инициализирован контроллер панели инструментов.");

                return m_toolbarController.Toolbar;
            }
        }

        #region IListController implementation

        /// <summary>
        /// Контроллер отвечающий за работу со схемами документа.
        /// </summary>
        public DocumentSchema Schema 
        {
            get
            {
                return DictionarySchema;
            }
        }

        /// <summary>
        /// Возвращает таблицу записей справочника.
        /// </summary>
        public DataTable Entries
        {
            get
            {
                return Dictionary.Entries;
            }
        }

        /// <summary>
        /// Количество записей.
        /// </summary>
        public int Count
        {
            get
            {
                return Dictionary.Count;
            }
        }

        /// <summary>
        /// Загружает документ, формирует данные для построения визуальной составляющей.
        /// </summary>
        public void BuildDataModel()
        {
            // The entries are fetched before the schema controller is checked. If the schema
            // controller is missing, this throws after the entries have already been loaded.
            if(m_entriesController == null)
                throw new Exception("Контроллер для работы со справочником не инициализирован.");
        
            m_entriesController.BuildDataModel();

            if(m_schemaController == null)
                throw new Exception("Контроллер для получения схемы справочника не инициализирован.");

            m_schemaController.BuildDataModel();

            // Captions are looked up in the schema's ListColumnNames by column name. This loop
            // needs both the entries and the schema, so it has to run after both BuildDataModel
            // calls.
            foreach (DataColumn dc in this.EntriesController.Entries.Entries.Columns)
            {
                // Every column with no key in ListColumnNames gets the caption
                // "MARKED_FOR_DELETION" instead of a display name.
                if (DictionarySchema.ListColumnNames.ContainsKey(dc.ColumnName))
                    dc.Caption = DictionarySchema.ListColumnNames[dc.ColumnName];
                else
                    dc.Caption = "MARKED_FOR_DELETION";
            }

            // The toolbar is optional here, so building skips it when no controller is set.
            // Reading Toolbar still throws in that case.
            if (m_toolbarController != null)
                m_toolbarController.BuildDataModel();
        }
        #endregion

    }
}
