/*
 * Runs a console pass over the application server client. It assigns the connection string from
 * app settings before any controller call, then prints the user type and the project's name and
 * code. Next it configures a navigator tree, creates a folder, builds and prints the tree, and
 * finally prints the first page of the event log.
 */
using System;
using System.Configuration;
using System.Data;
using Allabex.Core.Data;
using Allabex.Core.DomainControllers;
using Allabex.Core.DomainObjects;
using Allabex.Core.DomainObjectsManagers;
using Presenter = Allabex.Core.DomainObjectsManagers.ELMPresenter.ELMPresenter;

namespace Allabex.Examples.Client
{
    /// <summary>
    /// Клиент сервера приложений: тип пользователя, проект, новая папка и дерево навигатора, первая страница журнала.
    /// </summary>
    internal static class Program
    {
        private static void Main()
        {
            ConnectionString.Instance = ConfigurationManager.AppSettings["ConnectionString"];

            RegController.GetUserType();
            Console.WriteLine("Тип пользователя: " + ConnectionString.UserType);
            ProjectClass project = ProjectClassController.GetProjectClass();
            Console.WriteLine("Проект: {0} ({1})", project.Name, project.Code);

            TreeController tree = new TreeController();
            // The tree helper is configured before CreateFolder, and BuildDataModel runs after it,
            // so the printed tree is the one built after the folder was created.
            tree.ConfigureTreeHelper(new NavigatorHelper().GetNavigatorTree, CommandArgumentsBuilder.Create(false));
            // The time stamp makes the folder name differ for runs started in different seconds,
            // for example "Папка 14:05:09".
            tree.CreateFolder("Папка " + DateTime.Now.ToString("HH:mm:ss"));
            tree.BuildDataModel();
            Print(tree.Tree, "");

            Presenter presenter = new Presenter();
            presenter.GetFirstEvents(10);
            // PagesAvailable is printed only when RecInPage is positive; otherwise 0 is shown.
            Console.WriteLine("Журнал событий (страниц: {0}):", presenter.RecInPage > 0 ? presenter.PagesAvailable : 0);
            foreach (DataRow row in presenter.Events.Rows)
                Console.WriteLine("  {0} {1} [{2}] {3}", row["EVENT_ID"], row["EVENT_TIME"], row["CATEGORY"], row["MESSAGE"]);
        }

        /// <summary>
        /// Walks the tree depth first and adds two spaces of indent per level. The root is printed
        /// only if it is itself an ILeaf, and each child is cast to ILeaf and walked as a subtree.
        /// </summary>
        private static void Print(ITreeStruct<ILeaf> tree, string indent)
        {
            ILeaf leaf = tree as ILeaf;
            if (leaf != null)
                Console.WriteLine("{0}{1} [{2}]", indent, leaf.Text, leaf.Code);
            foreach (ILeaf child in tree.Leaves)
                Print(child, indent + "  ");
        }
    }
}
