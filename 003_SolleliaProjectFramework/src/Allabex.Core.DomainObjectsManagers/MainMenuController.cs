using System;
using Allabex.Core.DomainObjects;
using Allabex.Core.Logging;

namespace Allabex.Core.DomainObjectsManagers
{
    /// <summary>
    /// Класс, для получения кэрева для главного меню
    /// </summary>
    public class MainMenuController
    {
        /// <summary>
        /// Хроанилище данных для главного меню
        /// </summary>
        private ITreeStruct<ILeaf> m_mainMenu;

        /// <summary>
        /// Хроанилище данных для главного меню
        /// </summary>
        public ITreeStruct<ILeaf> MainMenu
        {
            get { return m_mainMenu; }
        }

        #region Команды и аргументы для построения дерева 

        /// <summary>
        /// Команда обработки меню
        /// </summary>
        private DomainCommand<ITreeStruct<ILeaf>> m_mainMenuHelperCommand;

        /// <summary>
        /// Аргументы обработки дерева
        /// </summary>
        private CommandArguments m_mainMenuArguments;

        /// <summary>
        /// Конфигурирование получения данных меню
        /// </summary>
        /// <param name="domainCommand">Команда обработки меню</param>
        /// <param name="commandArguments">Аргументы обработки дерева</param>
        public void ConfigureMainMenu(DomainCommand<ITreeStruct<ILeaf>> domainCommand, CommandArguments commandArguments)
        {
            // There is no constructor taking the command, so this must be called before
            // BuildDataModel, which otherwise throws.
            m_mainMenuHelperCommand = domainCommand;
            m_mainMenuArguments = commandArguments;
        }

        #endregion

        /// <summary>
        /// Получение данных (дерева)
        /// </summary>
        public void BuildDataModel()
        {
            // Checked at call time because ConfigureMainMenu accepts nulls.
            if (m_mainMenuHelperCommand == null)
                throw new Exception("Невозможно выполнить неинициализированную команду.");
            if (m_mainMenuArguments == null)
                throw new Exception("Невозможно выполнить команду, аргументы не инициализированны.");

            DomainProxy<ITreeStruct<ILeaf>> dp = new DomainProxy<ITreeStruct<ILeaf>>();

            Loggers.Main.Info("Получение главного меню " + m_mainMenuArguments);
            // MainMenu stays null until this returns. If ExecuteCommand throws, the previous tree
            // is kept.
            m_mainMenu = dp.ExecuteCommand(m_mainMenuHelperCommand,
                                            m_mainMenuArguments);
        }
    }
}
