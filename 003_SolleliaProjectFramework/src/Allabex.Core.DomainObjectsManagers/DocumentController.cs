using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Allabex.Core.DomainObjects;
using System.Windows.Forms;
using Allabex.Core.Configuration;
using Allabex.Core.Logging;

namespace Allabex.Core.DomainObjectsManagers
{
    /// <summary>
    /// Класс необходимый для получения структур документов и работы с ними.
    /// </summary>
    public class DocumentController
    {
        private CommandArguments m_documentControlCommandArguments  = null;
        private CommandArguments m_documentLoadCommandArguments     = null;
        private CommandArguments m_documentSaveCommandArguments     = null;
        private SchemaController m_schemaController                 = null;
        private ToolbarController m_toolbarController               = null;

        /// <summary>
        /// This stays null until BuildDataModel has run. SaveDocument and ControlDocument both read
        /// it through PrepareSqlScripts, so they must not be called before a successful build.
        /// </summary>
        private Document m_document                                 = null;
        private DomainCommand<Document.ControlResult> m_documentControlCommand  = null;
        private DomainCommand<Document> m_DocumentLoadHelperCommand = null;
        private DomainCommand<Document.SaveResult> m_documentSaveCommand        = null;
        /// <summary>
        /// Each save or control call replaces these results. Each stays null until its first call.
        /// </summary>
        private Document.ControlResult m_lastControlResult          = null;
        private Document.SaveResult m_lastSaveResult                = null;

        /// <summary>
        /// Предоставляет интерфейс  взаимодействия с окном отображения документа.
        /// </summary>
        public IDocumentUI DocUI { get; set; }

        /// <summary>
        /// Получить контроллер отвечающий за работу со схемами документа.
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
        /// Получить модель данных схемы документа.
        /// </summary>
        public DocumentSchema DocumentSchema
        {
            get
            {
                if(m_schemaController == null)
                    throw new Exception("Ошибка получения схемы документа, не инициализирован контроллер схемы.");

                return m_schemaController.DocumentSchema;
            }
        }

        /// <summary>
        /// Получить модель документа.
        /// </summary>
        public Document Document
        {
            get
            {
                return m_document;
            }
        }

        /// <summary>
        /// Предоставляет полученную панель инструментов документов.
        /// </summary>
        public ITreeStruct<ILeaf> Toolbar
        {
            get 
            {
                if (m_toolbarController == null)
                    throw new Exception("Ошибка получения панели инструментов, не инициализирован контроллер панели инструментов.");

                return m_toolbarController.Toolbar;
            }
        }

        /// <summary>
        /// Получить контроллер отвечающий за получение модели панели инструментов для документов
        /// поддиректории.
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
        /// Возвращает результат проверки документов.
        /// </summary>
        public Document.ControlResult LastControlResult
        {
            get
            {
                return m_lastControlResult;
            }
        }

        /// <summary>
        /// Возвращает результат сохранения документов.
        /// </summary>
        public Document.SaveResult LastSaveResult
        {
            get
            {
                return m_lastSaveResult;
            }
        }

        /// <summary>
        /// Выставление контроллеру команды на получение объекта, для заполнения модели данных.
        /// </summary>
        /// <param name="domainCommand">Вебметод получения документа.</param>
        /// <param name="commandArguments">Аргументы отправляемы в запросе написанному
        /// на стороне сервера.</param>
        public void ConfigureDocumentLoadHelper( DomainCommand<Document> domainCommand, CommandArguments commandArguments )
        {
            // The command is stored before the arguments are checked. A null argument set
            // therefore throws with the new command kept and the old arguments still in place.
            if(domainCommand == null)
                throw new Exception("Невозможно сконфигурировать контроллер документа, команда получения документа не инициализирована.");

            m_DocumentLoadHelperCommand = domainCommand;

            if(commandArguments == null)
                throw new Exception("Невозможно сконфигурировать контроллер документа, аргументы команды получения документа не инициализированы.");

            m_documentLoadCommandArguments = commandArguments;
        }

        /// <summary>
        /// Загружает документ, формирует данные для построения визуальной составляющей.
        /// </summary>
        public void BuildDataModel()
        {
            if (m_schemaController == null)
                throw new Exception("Контроллер для получения схемы не инициализирован.");
              
            // The schema is built first and stays built even if loading the document fails later.
            SchemaController.BuildDataModel();
               
            if(m_DocumentLoadHelperCommand == null)
                throw new Exception("Невозможно получить документ, не инициализирована команда получения документа.");

            if(m_documentLoadCommandArguments == null)
                throw new Exception("Невозможно получить документ, не инициализированы аргументы команды получения документа.");

            DomainProxy<Document> proxy = new DomainProxy<Document>();
            // The log line uses whatever the CommandArguments string conversion produces.
            Loggers.Main.Info("Получение документа" + m_documentLoadCommandArguments);

            // Each call replaces the current document with a newly fetched one.
            m_document = proxy.ExecuteCommand(m_DocumentLoadHelperCommand, m_documentLoadCommandArguments);

            // Unlike the list controllers, this one requires a toolbar. The check runs only after
            // the document has been fetched, so a missing toolbar controller throws with the new
            // document already stored.
            if (m_toolbarController == null)
                throw new Exception("Невозможно получить панель инструментов, не инициализирован контроллер панели инструментов.");

            ToolbarController.BuildDataModel();
            
        }

        /// <summary>
        /// Сконфигурировать указанный делегат получения результата сохранения документа.
        /// </summary>
        /// <param name="domainCommand">Команда сохранения документа.</param>
        public void ConfigureDocumentSaveHelper(DomainCommand<Document.SaveResult> domainCommand)
        {
            // This overload drops any extra arguments set earlier, so later saves send only the
            // object code and the scripts. The command is not checked for null here.
            m_documentSaveCommand = domainCommand;
            m_documentSaveCommandArguments = null;
        }

        /// <summary>
        /// Сконфигурировать указанный делегат получения результата сохранения документа.
        /// </summary>
        /// <param name="domainCommand">Команда сохранения документа.</param>
        /// <param name="commandArguments">Аргументы команды.</param>
        public void ConfigureDocumentSaveHelper(DomainCommand<Document.SaveResult> domainCommand, CommandArguments commandArguments)
        {
            // The extra arguments set here are appended after the object code and the scripts on
            // every save.
            m_documentSaveCommand = domainCommand;
            m_documentSaveCommandArguments = commandArguments;
        }

        /// <summary>
        /// Сконфигурировать делегат контроля документа.
        /// </summary>
        /// <param name="domainCommand">Команда контроля документа.</param>
        public void ConfigureDocumentControlHelper(DomainCommand<Document.ControlResult> domainCommand)
        {
            if(domainCommand == null)
                throw new Exception("Невозможно сконфигурировать контроллер документа, команда контроля документа не инициализирована.");

            m_documentControlCommand = domainCommand;
        }

        /// <summary>
        /// Выполняет сохранения текущего документа.
        /// </summary>
        public void SaveDocument()
        {
            // This needs a loaded document and a schema controller, because PrepareSqlScripts
            // reads both.
            DomainProxy<Document.SaveResult> proxy = new DomainProxy<Document.SaveResult>();
            String sqlScripts = PrepareSqlScripts();
    
            /* подготовка аргументов */
            CommandArguments cArguments = CommandArgumentsBuilder.Create(false);
            List<object> args;
            // The argument order is fixed: object code, then the SQL text, then any configured
            // extras. With extras {a, b} the call sends {ObjectCode, scripts, a, b}.
            args = new List<object>() { DocumentSchema.ObjectCode, sqlScripts };
            if (m_documentSaveCommandArguments != null)
            {
                // The cast requires the configured Arguments to hold an object array at run time.
                args.AddRange((object[])m_documentSaveCommandArguments.Arguments);
            }
            // New arguments are built with caching off and no Code on every save. The configured
            // argument object itself is never sent.
            cArguments.Arguments = args.ToArray();

            Loggers.Main.Info("Сохранение документа" + cArguments);

            m_lastSaveResult = proxy.ExecuteCommand(m_documentSaveCommand, cArguments);
        }

        /// <summary>
        /// Подготавливает скрипты SQL для вызывыва на стороне сервера.
        /// </summary>
        private String PrepareSqlScripts()
        {
            Int32 i;
            // The schema collection must hold an entry under the key "0", "1", … for each document
            // table. That entry's table name is overwritten with the document table's name.
            for (i = 0; i < m_document.Data.Tables.Count; i++)
            {
                this.SchemaController.DocumentSchema.TableSchemaCollection[i.ToString()].TableName
                    = m_document.Data.Tables[i].TableName;
            }

            // SqlScriptCreate is read only after the renaming above, so the value it returns is
            // taken after the renaming. The result is the create script followed by each insert
            // script, each ending with a line break. With no insert scripts, only the create
            // script is returned.
            StringBuilder sqlScripts = new StringBuilder(this.SchemaController.DocumentSchema.TableSchemaCollection.SqlScriptCreate);

            foreach (String t in m_document.SQLScriptsInsert)
            {
                sqlScripts.AppendLine(t);
            }

            return sqlScripts.ToString();
        }

        /// <summary>
        /// Выполняется контроль попторяемости кода документа.
        /// </summary>
        public void ControlDocument()
        {
            DomainProxy<Document.ControlResult> proxy = new DomainProxy<Document.ControlResult>();
            String sqlScripts = PrepareSqlScripts();

            // The control arguments are rebuilt on every call. Unlike a save, Code is set to the
            // object code and configured extra arguments are never added.
            m_documentControlCommandArguments = CommandArgumentsBuilder.Create(false);
                
            m_documentControlCommandArguments.Code          = DocumentSchema.ObjectCode;
            m_documentControlCommandArguments.Arguments     = new Object[] { DocumentSchema.ObjectCode, sqlScripts };

            Loggers.Main.Info("Контроль документа " + m_documentControlCommandArguments);
            
            // This requires ConfigureDocumentControlHelper to have been called, because the
            // control command is not checked here.
            m_lastControlResult = proxy.ExecuteCommand(m_documentControlCommand, m_documentControlCommandArguments);
        }
    }

    /// <summary>
    /// Статический класс позволяющий создать аргументы вызова
    /// </summary>
    public static class CommandArgumentsBuilder
    {
        /// <summary>
        /// Создает аргументы вызова.
        /// </summary>
        /// <param name="arguments">Массив объектов аргументов вызова.</param>
        /// <param name="code">Код вызова (должен быть уникален, фукнции и методы 
        /// предназначенные для кэширования должны иметь уникальный код вызова 
        /// в ином случае будут находится в кэше по одному ключу.</param>
        /// <param name="isCaching">Является ли кэшируемым.</param>
        public static CommandArguments Create(Object[] arguments, String code, Boolean isCaching)
        {
            // Every overload reads the connection string and the command timeout from the global
            // settings at call time. Each call returns a new instance.
            CommandArguments commandArguments = new CommandArguments();

            commandArguments.ConnectionString   = Data.ConnectionString.Instance;
            commandArguments.CommandTimeout     = CoreSettings.App.CommandTimeout;
            commandArguments.Arguments          = arguments;
            commandArguments.Code               = code;
            commandArguments.IsCaching          = isCaching;
            AddClickOnceVersion(commandArguments);

            return commandArguments;
        }

        /// <summary>
        /// Создает аргументы вызова.
        /// </summary>
        /// <param name="arguments">Набор аргументов.</param>
        /// <param name="code">Код вызова (должен быть уникален, фукнции и методы 
        /// предназначенные для кэширования должны иметь уникальный код вызова 
        /// в ином случае будут находится в кэше по одному ключу.</param>
        public static CommandArguments Create(Object[] arguments, String code)
        {
            CommandArguments commandArguments = new CommandArguments();

            commandArguments.ConnectionString   = Data.ConnectionString.Instance;
            commandArguments.CommandTimeout     = CoreSettings.App.CommandTimeout;
            commandArguments.Arguments          = arguments;
            commandArguments.Code               = code;
            // This overload always turns caching on. By the parameter rule above, cached calls
            // need a unique code, or they end up under one cache key.
            commandArguments.IsCaching          = true;
            AddClickOnceVersion(commandArguments);

            return commandArguments;
        }

        /// <summary>
        /// Создает аргументы вызова.
        /// </summary>
        /// <param name="arguments">Массив объектов аргументов вызова.</param>
        /// <param name="isCaching">Является ли кэшируемым.</param>
        public static CommandArguments Create(Object[] arguments, Boolean isCaching)
        {
            CommandArguments commandArguments = new CommandArguments();

            commandArguments.ConnectionString   = Data.ConnectionString.Instance;
            commandArguments.CommandTimeout     = CoreSettings.App.CommandTimeout;
            commandArguments.Arguments          = arguments;
            // Code is left unset by this overload.
            commandArguments.IsCaching          = isCaching;
            AddClickOnceVersion(commandArguments);

            return commandArguments;
        }

        /// <summary>
        /// Создает аргументы вызова.
        /// </summary>
        /// <param name="isCaching">Является ли кэшируемым.</param>
        public static CommandArguments Create(Boolean isCaching)
        {
            CommandArguments commandArguments = new CommandArguments();

            // Arguments and Code are left unset, so callers fill them in afterwards.
            commandArguments.ConnectionString = Data.ConnectionString.Instance;
            commandArguments.CommandTimeout = CoreSettings.App.CommandTimeout;
            commandArguments.IsCaching = isCaching;

            AddClickOnceVersion(commandArguments);

            return commandArguments;
        }

        private static void AddClickOnceVersion( CommandArguments commandArguments)
        {
            // A network-deployed application sends its deployment version and update location.
            // Otherwise it sends "Debug" with no location.
            if (System.Deployment.Application.ApplicationDeployment.IsNetworkDeployed)
            {
                commandArguments.ClickOnceVersion = System.Deployment.Application.ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString();
                String location  = System.Deployment.Application.ApplicationDeployment.CurrentDeployment.UpdateLocation.AbsoluteUri;
                // AbsoluteUri always contains '/', so the index is never negative. Everything from
                // the last '/' onward is cut off, which drops the final path segment.
                commandArguments.ClickOnceUpdateLocation = location.Substring( 0, location.LastIndexOf('/'));
            }
            else
            {
                commandArguments.ClickOnceVersion = "Debug";
                commandArguments.ClickOnceUpdateLocation = null;
            }
        }
    }

    /// <summary>
    /// Интерфейс  реализуемый контроллерами списков 
    /// (документов, справочников) и поддерживающий
    /// дальнейшую абстракцию.
    /// </summary>
    public interface IListController
    {
        /// <summary>
        /// Схема данных в списке.
        /// </summary>
        DocumentSchema Schema { get; }

        /// <summary>
        /// Записи в списке.
        /// </summary>
        System.Data.DataTable Entries { get; }

        /// <summary>
        /// Количество записей.
        /// </summary>
        Int32 Count { get; }

        /// <summary>
        /// Модель данных панели инструментов системы.
        /// </summary>
        ITreeStruct<ILeaf> Toolbar { get; }

    }


    /// <summary>
    /// Интерфейс реализуемый формами отображения документов.
    /// </summary>
    public interface IDocumentUI
    {
        /// <summary>
        /// Рассылка события о том что документ сохранен.
        /// </summary>
        void OnDocumentSaved();
    }
}
