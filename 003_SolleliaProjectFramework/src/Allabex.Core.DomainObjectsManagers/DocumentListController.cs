using Allabex.Core.DomainObjects;
using Allabex.Core.DomainObjectsManagers;
using System;
using System.Windows.Forms;
using System.Data;

namespace Allabex.Core.DomainObjectsManagers
{
    /// <summary>
    /// Класс выполняющий взаимодействие с нспраами документов. 
    /// </summary>
    public class DocumentListController : IListController
    {
        private ListController m_listController = null;
        private SchemaController m_schemaController = null;
        private ToolbarController m_toolbarController = null;

        /// <summary>
        /// Поиск инициализированного объекта для работы со списком документов. 
        /// </summary>
        public ListController ListController
        {
            get
            {
                return m_listController;
            }
            set
            {
                m_listController = value;
            }
        }

        /// <summary>
        /// Поиск инициализированного объекта для работы со схемами документов.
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
        /// Предоставляет модель данных списка документов.
        /// </summary>
        public DocumentList DocumentList
        {
            get
            {
                // Entries and Count both go through this property, so they also throw when the
                // list controller is unset.
                if (m_listController == null)
                    throw new Exception("Невозможно получить список документов, контроллер списка не инициализирован.");

                return m_listController.DocumentList;
            }
        }

        /// <summary>
        /// Предоставляет модель данных схемы документа.
        /// </summary>
        public DocumentSchema DocumentSchema
        {
            get
            {
                if (m_schemaController == null)
                    throw new Exception("Невозможно получить схему документа, контроллер схемы не инициализирован.");

                return m_schemaController.DocumentSchema;
            }
        }

        /// <summary>
        /// Возвразщает инициализированный компонент для работы с панелью инструментов
        /// документов.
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

        #region IListController implementation

        /// <summary>
        /// Контроллер отвечающий за работу со схемами документа.
        /// </summary>
        public DocumentSchema Schema
        {
            get
            {
                return DocumentSchema;
            }
        }

        /// <summary>
        /// Записи списка.
        /// </summary>
        public DataTable Entries
        {
            get
            {
                return DocumentList.Documents;
            }
        }

        /// <summary>
        /// Количество записей.
        /// </summary>
        public int Count
        {
            get
            {
                return DocumentList.Count;
            }
        }

        /// <summary>
        /// Контроллер отвечающий за получение модели панели инструментов для документов
        /// списка.
        /// </summary>
        public ITreeStruct<ILeaf> Toolbar
        {
            get
            {
                if(m_toolbarController == null)
                    throw new Exception("Невозможно получить панель инструментов, контроллер панели инструментов не инициализирован.");

                return m_toolbarController.Toolbar;
            }
        }

        /// <summary>
        /// Загружает список документов, схему и панель инструментов.
        /// </summary>
        public void BuildDataModel()
        {
            // The list is fetched before the schema controller is checked. If the schema
            // controller is missing, this throws after the list has already been loaded.
            if (m_listController == null)
                throw new Exception("Контроллер списка документов не инициализирован.");
            
            m_listController.BuildDataModel();    

            if (m_schemaController == null)
                throw new Exception("Контроллер схемы документа не инициализирован.");

            m_schemaController.BuildDataModel();

            // Captions are looked up in the schema's ListColumnNames by column name. Any column
            // with no key there gets the caption "MARKED_FOR_DELETION". This loop has to run after
            // both the list and the schema are built.
            foreach (DataColumn dc in DocumentList.Documents.Columns)
            {
                if (DocumentSchema.ListColumnNames.ContainsKey(dc.ColumnName))
                    dc.Caption = DocumentSchema.ListColumnNames[dc.ColumnName];
                else
                    dc.Caption = "MARKED_FOR_DELETION";
            }

            // The toolbar is optional when building, but reading Toolbar without a controller
            // throws.
            if (m_toolbarController != null)
                m_toolbarController.BuildDataModel();
        }
        #endregion

    }
}
