using System;
using Allabex.Core.DomainObjects;
using Allabex.Core.Logging;
using Allabex.Core.Data;

namespace Allabex.Core.DomainObjectsManagers
{
    /// <summary>
    /// Класс, для работы с таблицей в соответсвии с концепций MVC
    /// </summary>
    public class ListController
    {
        /// <summary>
        /// Хранилище данных для таблицы (список документов)
        /// </summary>
        private DocumentList m_documentList;

        /// <summary>
        /// Хранилище данных для таблицы (список документов)
        /// </summary>
        public DocumentList DocumentList
        {
            get { return m_documentList; }
        }

        #region Команды и аргументы для построения таблицы

        /// <summary>
        /// Команда обработки списка документов
        /// </summary>
        private DomainCommand<DocumentList> m_listHelperCommand;

        /// <summary>
        /// Аргументы обработки списка документов
        /// </summary>
        private CommandArguments m_listCommandArguments;

        /// <summary>
        /// Конфигурирование получения данных из списка документов
        /// </summary>
        /// <param name="domainCommand">Команда обработки списка документов</param>
        /// <param name="commandArguments">Аргументы обработки списка документов</param>
        public void ConfigureListHelper(DomainCommand<DocumentList> domainCommand, CommandArguments commandArguments)
        {
            // This replaces the pair given to the constructor. Nulls are accepted here and only
            // rejected when BuildDataModel runs.
            m_listHelperCommand = domainCommand;
            m_listCommandArguments = commandArguments;
        }

        /// <summary>
        /// Only the list command is set here. The delete pair stays null until
        /// ConfigureListDeleteHelper is called, so Delete throws before that.
        /// </summary>
        public ListController(DomainCommand<DocumentList> listHelperCommand, CommandArguments listArguments)
        {
            m_listCommandArguments = listArguments;
            m_listHelperCommand = listHelperCommand;
        }

        #endregion

        /// <summary>
        /// Получение данных (списка документов)
        /// </summary>
        public void BuildDataModel()
        {
            // Both checks run before any logging or server call, so a misconfigured controller
            // leaves DocumentList as it was.
            if (m_listHelperCommand == null)
                throw new Exception("Невозможно выполнить неинициализированную команду.");
            if (m_listCommandArguments == null)
                throw new Exception("Невозможно выполнить команду, аргументы не инициализированны.");

            DomainProxy<DocumentList> dp = new DomainProxy<DocumentList>();

            Loggers.Main.Info("Получение списка документов " + m_listCommandArguments);
            // DocumentList is null until the first call returns. If ExecuteCommand throws, the
            // previous list is kept.
            m_documentList = dp.ExecuteCommand(m_listHelperCommand,
                                            m_listCommandArguments);
        }

        /// <summary>
        /// Документы, которые не были удалены
        /// </summary>
        private string[] m_notDeleted;

        /// <summary>
        /// Документы, которые не были удалены
        /// </summary>
        public string[] NotDeleted
        {
            // This is null until Delete has run. After that it holds whatever the delete command
            // returned.
            get { return m_notDeleted; }
        }
        
        #region Команды и аргументы для удаления документов

        /// <summary>
        /// Аргументы обработки удаления документов
        /// </summary>
        private CommandArguments m_listDeleteCommandArguments;

        /// <summary>
        /// Команда обработки удаления документов
        /// </summary>
        private DomainCommand<string[]> m_listDeleteHelperCommand;

        /// <summary>
        /// Конфигурирование удаления документов
        /// </summary>
        /// <param name="domainCommand">Команда обработки удаления документов</param>
        /// <param name="commandArguments">Аргументы обработки удаления документов</param>
        public void ConfigureListDeleteHelper(DomainCommand<string[]> domainCommand, CommandArguments commandArguments)
        {
            m_listDeleteHelperCommand = domainCommand;
            m_listDeleteCommandArguments = commandArguments;
        }

        #endregion

        /// <summary>
        /// Удаление документов и получение списка неудалённых
        /// </summary>
        public void Delete()
        {
            if (m_listDeleteHelperCommand == null)
                throw new Exception("Невозможно выполнить неинициализированную команду.");
            if (m_listDeleteCommandArguments == null)
                throw new Exception("Невозможно выполнить команду, аргументы не инициализированны.");

            DomainProxy<string[]> dp = new DomainProxy<string[]>();

            Loggers.Main.Info("Удаление списка документов "+m_listDeleteCommandArguments);
            // Each call replaces NotDeleted with the latest result; results from earlier deletes
            // are not merged in.
            m_notDeleted = dp.ExecuteCommand(m_listDeleteHelperCommand,
                                            m_listDeleteCommandArguments);
        }
        
    }
}
