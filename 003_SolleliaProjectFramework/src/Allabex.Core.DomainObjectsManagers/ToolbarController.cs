using System;
using Allabex.Core.DomainObjects;
using Allabex.Core.Logging;

namespace Allabex.Core.DomainObjectsManagers
{
    /// <summary>
    /// Класс, для работы с панелью инструментом в соответсвии с концепциями MVC
    /// </summary>
    public class ToolbarController
    {
        /// <summary>
        /// Хроанилище данных для панели инструментарий 
        /// </summary>
        private ITreeStruct<ILeaf> m_toolbar;

        /// <summary>
        /// Хроанилище данных для панели инструментарий 
        /// </summary>
        public ITreeStruct<ILeaf> Toolbar
        {
            get { return m_toolbar; }
        }

        #region Команды и аргументы для построения панели инструментов

        /// <summary>
        /// Аргументы обработки панели инструментов
        /// </summary>
        private CommandArguments m_toolbarArguments;

        /// <summary>
        /// Команда обработки панели инструментов
        /// </summary>
        private DomainCommand<ITreeStruct<ILeaf>> m_toolbarHelperCommand;

        /// <summary>
        /// Конфигурирование получения данных панели инструментов
        /// </summary>
        /// <param name="domainCommand">Команда обработки панели инструментов</param>
        /// <param name="commandArguments">Аргументы обработки панели инструментов</param>
        public void ConfigureToolbarHelper(DomainCommand<ITreeStruct<ILeaf>> domainCommand, CommandArguments commandArguments)
        {
            // Replaces the pair given to the constructor. Toolbar keeps the old tree until the
            // next BuildDataModel.
            m_toolbarHelperCommand = domainCommand;
            m_toolbarArguments = commandArguments;
        }

        /// <summary>
        /// Holds the same pair as ConfigureToolbarHelper. Either route works as long as neither
        /// value is null when BuildDataModel runs.
        /// </summary>
        public ToolbarController(DomainCommand<ITreeStruct<ILeaf>> toolbarHelperCommand, CommandArguments toolbarArguments)
        {
            m_toolbarArguments = toolbarArguments;
            m_toolbarHelperCommand = toolbarHelperCommand;
        }


        #endregion

        /// <summary>
        /// Получение данных
        /// </summary>
        public void BuildDataModel()
        {
            // Validated here, because both the constructor and the configure method accept null.
            if (m_toolbarHelperCommand == null)
                throw new Exception("Невозможно выполнить неинициализированную команду.");
            if (m_toolbarArguments == null)
                throw new Exception("Невозможно выполнить команду, аргументы не инициализированны.");

            DomainProxy<ITreeStruct<ILeaf>> dp = new DomainProxy<ITreeStruct<ILeaf>>();

            Loggers.Main.Info("Получение тулбара " + m_toolbarArguments);
            // If ExecuteCommand throws, Toolbar keeps the previous tree.
            m_toolbar = dp.ExecuteCommand(m_toolbarHelperCommand,
                                            m_toolbarArguments);
        }
    }
}
