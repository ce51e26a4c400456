using System;
using Allabex.Core.DomainObjects;
using Allabex.Core.Logging;
using Allabex.Core.Configuration;

namespace Allabex.Core.DomainObjectsManagers
{
    /// <summary>
    /// Позволяет вызывать и получать справочные данные из машины домена.
    /// </summary>
    public class EntriesController
    {
        private CommandArguments m_dictionaryCommandArguments = null;
        private DictionaryEntries m_dictionaryEntries = null;
        private DomainCommand<DictionaryEntries> m_dictionaryHelperCommand = null;


        /// <summary>
        /// Конструктор. Инициализирует команду получения списка и параметры вызова.
        /// </summary>
        /// <param name="dictionaryHelperCommand">Лямбда выражение выполняющее
        /// инициализацию делегата бизнес логики на стороне сервера.</param>
        /// <param name="dictionaryCommandArguments">Аргументы вызова.</param>
        public EntriesController(DomainCommand<DictionaryEntries> dictionaryHelperCommand,
            CommandArguments dictionaryCommandArguments)
        {
            // Null values are accepted here. The checks only happen in BuildDataModel, which
            // throws if either value is still missing.
            m_dictionaryCommandArguments = dictionaryCommandArguments;
            m_dictionaryHelperCommand = dictionaryHelperCommand;
        }

        /// <summary>
        /// Инфомрация о списке.
        /// </summary>
        public DictionaryEntries Entries
        {
            get
            {
                // This stays null until BuildDataModel succeeds, and each later build replaces it.
                return m_dictionaryEntries;
            }
        }

        /// <summary>
        /// Выставление контроллеру команды на получение объекта, для заполнения модели данных.
        /// </summary>
        /// <param name="domainCommand">Делагат бизнес логики получения объекта.</param>
        /// <param name="commandArguments">Аргументы отправляемы в запросе.</param>
        public void ConfigureListHelper(DomainCommand<DictionaryEntries> domainCommand, CommandArguments commandArguments)
        {
            // Both values are replaced without checks. Already loaded entries stay as they are
            // until the next BuildDataModel call.
            m_dictionaryHelperCommand = domainCommand;
            m_dictionaryCommandArguments = commandArguments;
        }

        /// <summary>
        /// Загружает модель данных записей справочника.
        /// </summary>
        public void BuildDataModel()
        {
            // The command is checked before the arguments, so a missing command is reported even
            // when the arguments are missing too.
            if (m_dictionaryHelperCommand == null)
            {
                throw new Exception("Не инициализирован делегат получения справочника.");
            }

            if (m_dictionaryCommandArguments == null)
            {
                throw new Exception("Не инициализированы аргументы метода получения справочника.");
            }

            DomainProxy<DictionaryEntries> proxy = new DomainProxy<DictionaryEntries>();
            Loggers.Main.Info("Получение справочных значений " + m_dictionaryCommandArguments);

            m_dictionaryEntries = proxy.ExecuteCommand(m_dictionaryHelperCommand, m_dictionaryCommandArguments);
        }
    }
}
