/*
 * Keeps navigator folders in the NAVIGATOR_FOLDERS table and builds them into a tree of Leaf nodes
 * under a fixed root. Each change method runs its SQL through SqlRunner, using the connection
 * string and timeout from the command arguments. It then rereads every folder and returns the
 * rebuilt tree, so the caller always receives the state after the change.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Allabex.Core.DomainObjects
{
    /// <summary>
    /// Папки навигатора: дерево (Code - ссылка на папку, Text - имя) и его изменение.
    /// </summary>
    public class NavigatorHelper
    {
        /// <summary>
        /// The new id is computed inside the INSERT as the current maximum plus one, or 1 on an
        /// empty table; for example, ids 1, 2 and 5 give 6.
        /// </summary>
        private const string InsertFolder = "INSERT INTO NAVIGATOR_FOLDERS (FOLDER_ID, PARENT_ID, NAME) " +
            "SELECT COALESCE(MAX(FOLDER_ID), 0) + 1, @parent, @name FROM NAVIGATOR_FOLDERS";

        /// <summary>
        /// Rows come sorted by NAME, so each parent gets its children in name order.
        /// </summary>
        private static DataTable Folders(CommandArguments args)
        {
            return SqlRunner.Table(args, "SELECT FOLDER_ID, PARENT_ID, NAME FROM NAVIGATOR_FOLDERS ORDER BY NAME");
        }

        /// <summary>
        /// Дерево папок навигатора.
        /// </summary>
        public ITreeStruct<ILeaf> GetNavigatorTree(CommandArguments args)
        {
            DataTable folders = Folders(args);
            // The root has an empty code. Folders whose PARENT_ID matches no loaded folder,
            // including NULL, attach to it.
            Leaf root = new Leaf("", "Навигатор");
            // Keys are the string form of FOLDER_ID so they compare with PARENT_ID.ToString(). A
            // duplicate id makes ToDictionary throw.
            Dictionary<string, Leaf> leaves = folders.Rows.Cast<DataRow>().ToDictionary(r => r["FOLDER_ID"].ToString(), r => new Leaf(r["FOLDER_ID"].ToString(), r["NAME"].ToString()));
            foreach (DataRow row in folders.Rows)
            {
                Leaf parent;
                if (!leaves.TryGetValue(row["PARENT_ID"].ToString(), out parent))
                    parent = root;
                // This runs as a second pass because a parent can appear after its child in name
                // order.
                parent.Leaves.Add(leaves[row["FOLDER_ID"].ToString()]);
            }
            return root;
        }

        /// <summary>
        /// Создает папку верхнего уровня [имя].
        /// </summary>
        public ITreeStruct<ILeaf> CreateFolder(CommandArguments args)
        {
            // A NULL parent makes the folder top level.
            SqlRunner.Execute(args, InsertFolder, "@parent", null, "@name", ((object[])args.Arguments)[0]);
            return GetNavigatorTree(args);
        }

        /// <summary>
        /// Создает подпапку [ссылка на родителя, имя].
        /// </summary>
        public ITreeStruct<ILeaf> CreateSubFolder(CommandArguments args)
        {
            object[] a = (object[])args.Arguments;
            // The parent reference is parsed from its text, so a non-numeric value throws before
            // any SQL runs.
            SqlRunner.Execute(args, InsertFolder, "@parent", int.Parse(a[0].ToString()), "@name", a[1]);
            return GetNavigatorTree(args);
        }

        /// <summary>
        /// Переименовывает папку [новое имя, ссылка].
        /// </summary>
        public ITreeStruct<ILeaf> RenameFolder(CommandArguments args)
        {
            object[] a = (object[])args.Arguments;
            // The arguments are ordered new name first, then folder id.
            SqlRunner.Execute(args, "UPDATE NAVIGATOR_FOLDERS SET NAME = @name WHERE FOLDER_ID = @id", "@name", a[0], "@id", int.Parse(a[1].ToString()));
            return GetNavigatorTree(args);
        }

        /// <summary>
        /// Удаляет папку [ссылка] вместе с подпапками.
        /// </summary>
        public ITreeStruct<ILeaf> DeleteFolder(CommandArguments args)
        {
            DataTable folders = Folders(args);
            // The list grows while the loop walks it, collecting descendants level by level; for
            // example, deleting 1 with folder 2 under 1 and folder 3 under 2 yields [1, 2, 3].
            List<int> ids = new List<int> { int.Parse(((object[])args.Arguments)[0].ToString()) };
            for (int i = 0; i < ids.Count; i++)
            {
                ids.AddRange(folders.Rows.Cast<DataRow>()
                    .Where(r => r["PARENT_ID"] != DBNull.Value && Convert.ToInt32(r["PARENT_ID"]) == ids[i])
                    .Select(r => Convert.ToInt32(r["FOLDER_ID"])));
            }
            // One statement removes the whole collected subtree.
            SqlRunner.Execute(args, "DELETE FROM NAVIGATOR_FOLDERS WHERE FOLDER_ID IN (" + string.Join(", ", ids) + ")");
            return GetNavigatorTree(args);
        }
    }
}
