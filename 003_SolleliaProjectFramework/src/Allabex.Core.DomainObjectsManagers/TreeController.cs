using System;
using System.Collections.Generic;
using Allabex.Core.DomainObjects;
using Allabex.Core.Logging;
using System.Windows.Forms;
using Allabex.Core.Configuration;

namespace Allabex.Core.DomainObjectsManagers
{
    /// <summary>
    /// Класс, для работы с разделом (деревом) в соответсвии с концепций MVC
    /// </summary>
    public class TreeController
    {
        /// <summary>
        /// Контроллер для контекстного меню узла
        /// </summary>
        private readonly TreeContextMenuController m_contextMenuController = new TreeContextMenuController();

        /// <summary>
        /// Контроллер для контекстного меню узла
        /// </summary>
        public TreeContextMenuController ContextMenuController
        {
            // Created with the controller and never replaced, so the same instance is returned for
            // the controller's whole lifetime.
            get { return m_contextMenuController; }
        }

        /// <summary>
        /// Хроанилище данных для дерева (выбранный пользователем узовел)
        /// </summary>
        private ITreeStruct<ILeaf> m_tree;

        /// <summary>
        /// Хроанилище данных для дерева (выбранный пользователем узовел)
        /// </summary>
        public ITreeStruct<ILeaf> Tree
        {
            get { return m_tree; }
        }

        /// <summary>
        /// Текущий буфер обмена для раздела (дерева)
        /// </summary>
        private List<ILeaf> buffer;

        /// <summary>
        /// Текущий буфер обмена для раздела (дерева)
        /// </summary>
        public List<ILeaf> Buffer
        {
            get { return buffer; }
        }

        #region Команды и аргументы для построения навигатора (дерева)

        /// <summary>
        /// Команда обработки дерева
        /// </summary>
        private DomainCommand<ITreeStruct<ILeaf>> m_treeHelperCommand;

        /// <summary>
        /// Аргументы обработки дерева
        /// </summary>
        private CommandArguments m_treeArguments;

        /// <summary>
        /// Конфигурирование получения данных по дереву
        /// </summary>
        /// <param name="domainCommand">Команда обработки дерева</param>
        /// <param name="commandArguments">Аргументы обработки дерева</param>
        public void ConfigureTreeHelper(DomainCommand<ITreeStruct<ILeaf>> domainCommand, CommandArguments commandArguments)
        {
            m_treeHelperCommand = domainCommand;
            m_treeArguments = commandArguments;
            // This is the only place the buffer is created. CopyNavigatorNode, PasteNavigatorNode
            // and Filter all need this call first, and reconfiguring discards anything already
            // copied.
            buffer = new List<ILeaf>();
        }

        #endregion

        /// <summary>
        /// Создание папки
        /// </summary>
        /// <param name="folderName">Название создваемой папки</param>
        public void CreateFolder(string folderName)
        {
            DomainProxy<ITreeStruct<ILeaf>> dp = new DomainProxy<ITreeStruct<ILeaf>>();

            NavigatorHelper helper = new NavigatorHelper();
            DomainCommand<ITreeStruct<ILeaf>> domainCommand = new DomainCommand<ITreeStruct<ILeaf>>(helper.CreateFolder);

            // The folder name is the only argument. The identifier "FAKE_ID" is shared by all
            // folder operations here. The returned tree is discarded, so Tree changes only after
            // BuildDataModel or RefreshTree.
            CommandArguments commandArguments = CommandArgumentsBuilder.Create(new object[] { folderName }, "FAKE_ID", false);

            Loggers.Main.Info("Создание узла" + commandArguments);
            dp.ExecuteCommand(domainCommand, commandArguments);
        }

        /// <summary>
        /// Создание папки (подкаталога)
        /// </summary>
        /// <param name="folderName">Название создваемой папки</param>
        /// <param name="parentLink">Родительская папка</param>
        public void CreateSubFolder(string folderName, string parentLink)
        {
            DomainProxy<ITreeStruct<ILeaf>> dp = new DomainProxy<ITreeStruct<ILeaf>>();

            NavigatorHelper helper = new NavigatorHelper();
            DomainCommand<ITreeStruct<ILeaf>> domainCommand = new DomainCommand<ITreeStruct<ILeaf>>(helper.CreateSubFolder);

            // The parent link goes first and the folder name second, the reverse of the parameter
            // order.
            CommandArguments commandArguments = CommandArgumentsBuilder.Create(new object[] { parentLink, folderName }, "FAKE_ID", false);

            Loggers.Main.Info("Создание подузла" + commandArguments);
            dp.ExecuteCommand(domainCommand, commandArguments);
        }

        /// <summary>
        /// Переименование папки
        /// </summary>
        /// <param name="folderName">Новое имя</param>
        /// <param name="link">Переимновываемая папка</param>
        public void RenameFolder(string folderName, string link)
        {
            DomainProxy<ITreeStruct<ILeaf>> dp = new DomainProxy<ITreeStruct<ILeaf>>();

            NavigatorHelper helper = new NavigatorHelper();
            DomainCommand<ITreeStruct<ILeaf>> domainCommand = new DomainCommand<ITreeStruct<ILeaf>>(helper.RenameFolder);

            // The new name goes first and the link second, matching the parameter order.
            CommandArguments commandArguments = CommandArgumentsBuilder.Create(new object[] { folderName, link }, "FAKE_ID", false);

            Loggers.Main.Info("Переименование подузла" + commandArguments);

            dp.ExecuteCommand(domainCommand, commandArguments);
        }

        public void DeleteFolder(string link)
        {
            DomainProxy<ITreeStruct<ILeaf>> dp = new DomainProxy<ITreeStruct<ILeaf>>();

            NavigatorHelper helper = new NavigatorHelper();
            DomainCommand<ITreeStruct<ILeaf>> domainCommand = new DomainCommand<ITreeStruct<ILeaf>>(helper.DeleteFolder);

            // Only the link is sent. As with the other folder operations, the returned tree is
            // discarded.
            CommandArguments commandArguments = CommandArgumentsBuilder.Create(new object[] { link }, "FAKE_ID", false);

            Loggers.Main.Info("Удаление подузла" + commandArguments);

            dp.ExecuteCommand(domainCommand, commandArguments);
        }

        /// <summary>
        /// Получение данных (дерева)
        /// </summary>
        public void BuildDataModel()
        {
            if (m_treeHelperCommand == null)
                throw new Exception("Невозможно выполнить неинициализированную команду.");
            if (m_treeArguments == null)
                throw new Exception("Невозможно выполнить команду, аргументы не инициализированны.");

            DomainProxy<ITreeStruct<ILeaf>> dp = new DomainProxy<ITreeStruct<ILeaf>>();

            Loggers.Main.Info("Получение дерева " + m_treeArguments);
            m_tree = dp.ExecuteCommand(m_treeHelperCommand,
                                            m_treeArguments);
        }

        /// <summary>
        /// Обновление данных (дерева) без изменения аргументов (просто обновление)
        /// </summary>
        public void RefreshTree()
        {
            // Reuses the command and arguments from the last ConfigureTreeHelper call, so that
            // call must come first.
            DomainProxy<ITreeStruct<ILeaf>> dp = new DomainProxy<ITreeStruct<ILeaf>>();

            Loggers.Main.Info("Обновление дерева " + m_treeArguments);
            m_tree = dp.ExecuteCommand(m_treeHelperCommand,
                                            m_treeArguments);
        }

        /// <summary>
        /// Копирование узла в буфер
        /// </summary>
        /// <param name="leaf">Копируемый узел</param>
        public void CopyNavigatorNode(ILeaf leaf)
        {
            // The same leaf can be added more than once. Duplicates stay in copy order and each
            // one is shown on paste.
            buffer.Add(leaf);
        }

        /// <summary>
        /// Вставка узла из буфера
        /// </summary>
        public void PasteNavigatorNode(ILeaf leaf)
        {
            // Each buffered node produces one modal message box, in copy order. An empty buffer
            // shows nothing.
            foreach (ILeaf node in buffer)
            {
                MessageBox.Show(String.Format("Вставка узла [{0}] в подкаталог [{1}]",node.Text,leaf.Text),"Сообщение", MessageBoxButtons.OK,MessageBoxIcon.Information);
            }

            // The buffer is emptied after a paste, so each copied node is pasted only once.
            buffer.Clear();
        }

        /// <summary>
        /// Функция для фильтрации контекстного меню
        /// </summary>
        public bool Filter(ILeaf item)
        {
            // Hides the "node_paste" item while the buffer is empty. The code is trimmed and
            // lowercased first, so " Node_Paste " also matches. Every other item is always shown.
            if (item.Code.Trim().ToLower() == "node_paste" && buffer.Count == 0)
                return false;

            return true;
        }
    }
}
