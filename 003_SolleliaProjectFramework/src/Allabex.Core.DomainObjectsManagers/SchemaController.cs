/*
 * Loads a document schema from the server with a command and arguments given to the constructor or
 * to ConfigureSchemaHelper. It then overlays grid settings saved per document code in the user's
 * local file storage. BuildDataModel must run before DocumentSchema is read, because until then
 * the property is null.
 */
using System;
using Allabex.Core.DomainObjects;
using Allabex.Core.Logging;
using Allabex.Core.Caching;
using Allabex.Core.Configuration;
using Allabex.Core.Communication;


namespace Allabex.Core.DomainObjectsManagers
{
    public class SchemaController
    {
        /// <summary>
        /// Схема 
        /// </summary>
        private DocumentSchema m_documentSchema;

        /// <summary>
        /// Схема 
        /// </summary>
        public DocumentSchema DocumentSchema
        {
            get { return m_documentSchema; }
        }

        #region Команды и аргументы для построения схемы

        /// <summary>
        /// Аргументы получения схемы
        /// </summary>
        private CommandArguments m_schemaCommandArguments;

        /// <summary>
        /// Команда получения схемы
        /// </summary>
        private DomainCommand<DocumentSchema> m_schemaHelperCommand;

        /// <summary>
        /// Конфигурирование получения схемы
        /// </summary>
        /// <param name="domainCommand">Команда получения схемы</param>
        /// <param name="commandArguments">Аргументы получения схемы</param>
        public void ConfigureSchemaHelper(DomainCommand<DocumentSchema> domainCommand, CommandArguments commandArguments)
        {
            m_schemaHelperCommand = domainCommand;
            m_schemaCommandArguments = commandArguments;
        }

        public SchemaController(DomainCommand<DocumentSchema> schemaHelperCommand, CommandArguments schemaArguments)
        {
            m_schemaCommandArguments = schemaArguments;
            m_schemaHelperCommand = schemaHelperCommand;
        }


        #endregion

        /// <summary>
        /// Получение данных
        /// </summary>
        public void BuildDataModel()
        {
            if (m_schemaHelperCommand == null)
                throw new Exception("Невозможно выполнить неинициализированную команду.");
            if (m_schemaCommandArguments == null)
                throw new Exception("Невозможно выполнить команду, аргументы не инициализированны.");
            
            DomainProxy<DocumentSchema> dp = new DomainProxy<DocumentSchema>();

            Loggers.Main.Info("Получение схемы объекта " + m_schemaCommandArguments);
            // The server schema is assigned before the local settings are read. If loading them
            // fails afterwards, the exception is thrown but DocumentSchema still holds the server
            // copy.
            m_documentSchema = dp.ExecuteCommand(m_schemaHelperCommand,
                                            m_schemaCommandArguments);

            // The document code is taken from the first element of Arguments, so the arguments
            // must be an object array with at least one item, or this cast or index throws.
            string documentCode = (((object[])m_schemaCommandArguments.Arguments)[0]).ToString();
                #region Загрузка настроек таблицы

            UserFileStorageService serviceInstance = new UserFileStorageService();

            try
            {
                // The local settings are stored under the document code, for example "INV". A null
                // result leaves the server's ListGridSettings in place.
                var gridSettings = serviceInstance.Get<GridSettings>(documentCode);
                if (gridSettings != null)
                    m_documentSchema.ListGridSettings = gridSettings;
            }
            catch (Exception ex)
            {
                // Any error from the storage service is wrapped, with the original exception kept
                // as the inner exception.
                throw new Exception("Не удалось инициализировать грид настройками из локального хранилища",ex);
                
            }

            #endregion
        }

    }
}
