using System;
using Allabex.Core.DomainObjects;
using Allabex.Core.Logging;

namespace Allabex.Core.DomainObjectsManagers
{
    /// <summary>
    /// Позволяет создавать и заполнять модель данных для построения контекстного
    /// меню.
    /// </summary>
    public class TreeContextMenuController
    {
        private ITreeStruct<ILeaf> m_menu = null;
        private CommandArguments m_menuArguments = null;
        private DomainCommand<ITreeStruct<ILeaf>> m_menuHelperCommand = null;

        /// <summary>
        /// Полученная модель меню.
        /// </summary>
        public ITreeStruct<ILeaf> Menu
        {
            get
            {
                return m_menu;
            }
        }

        /// <summary>
        /// Построить модель контекствного меню.
        /// </summary>
        /// <param name="menuArguments">Аргументы метода получения модели меню.</param>
        public void BuildMenuModel(CommandArguments menuArguments)
        {
            // A missing command is both logged and thrown. This check runs even when the arguments
            // are null.
            if (m_menuHelperCommand == null)
            {
                Loggers.Main.Error("Пытались создать модель данных контекстного меню - команда не задана.");
                throw new Exception("Не задана команда работы с контекстным меню");
            }

            // Null arguments are silently ignored. The menu keeps its previous value, which is
            // null if it was never built.
            if (m_menuHelperCommand != null && menuArguments != null)
            {
                DomainProxy<ITreeStruct<ILeaf>> proxy = new DomainProxy<ITreeStruct<ILeaf>>();
                Loggers.Main.Info("Получение контекствного меню " + menuArguments);
                m_menu = proxy.ExecuteCommand(m_menuHelperCommand, menuArguments);
            }
        }

        /// <summary>
        /// Построить модель контекствного меню.
        /// </summary>
        public void BuildMenuModel()
        {
            // This uses the arguments saved by ConfigureContextMenuHelper. Without that call the
            // command check above throws.
            BuildMenuModel(m_menuArguments);
        }

        /// <summary>
        /// Сконфигурировать получение меню.
        /// </summary>
        /// <param name="domainCommand">Метод получения модели меню.</param>
        /// <param name="commandArguments">Аргументы метода.</param>
        public void ConfigureContextMenuHelper(DomainCommand<ITreeStruct<ILeaf>> domainCommand, CommandArguments commandArguments)
        {
            // Nothing is checked here. A null command fails only when the menu is built, and null
            // arguments make the build do nothing.
            m_menuHelperCommand = domainCommand;
            m_menuArguments = commandArguments;
        }
    }
}
