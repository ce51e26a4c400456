/*
 * Exercises the client-side controllers through hand-written command delegates. Each controller
 * receives a delegate plus CommandArguments, and BuildDataModel (or BuildMenuModel) runs the
 * delegate and exposes its result. Rows, Schema and Toolbar are the shared fake commands. Schema
 * and Toolbar read their first argument, so a code passed through Args shows up in the built
 * object, which proves the arguments were forwarded. The document test also creates and fills a
 * table in the test database through TestDb, and the last test expects every controller to throw
 * when used before it is configured.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using Allabex.Core.DomainObjects;
using Allabex.Core.DomainObjectsManagers;
using Allabex.Core.Schemas.DocumentMetadata;
using Allabex.Core.Utils;
using Xunit;

namespace Allabex.Tests
{
    /// <summary>
    /// Команды клиентской программы теста: схема, данные, панель инструментов.
    /// </summary>
    public class ControllerTests : DirectModeTest
    {
        /// <summary>
        /// Every command in this file is built through CommandArgumentsBuilder.Create with false as
        /// its second parameter; Schema and Toolbar rely on Arguments being the object array passed
        /// here.
        /// </summary>
        private static CommandArguments Args(params object[] arguments)
        {
            return CommandArgumentsBuilder.Create(arguments, false);
        }

        /// <summary>
        /// Fixed identifier written into the UID column of the first row and read back from the
        /// database as text to check the uniqueidentifier round trip.
        /// </summary>
        private static readonly Guid RowUid = new Guid("0f8fad5b-d9cb-469f-a165-70867728950e");

        /// <summary>
        /// Two rows covering the cases the document test reads back: Cyrillic text, a null HIDDEN
        /// value that must reach the database as DBNull, and a name containing an apostrophe that
        /// must survive being put into SQL text.
        /// </summary>
        private static DataTable Rows()
        {
            DataTable table = new DataTable("DOC_ROWS");
            table.Columns.Add("ID", typeof(int));
            table.Columns.Add("NAME", typeof(string));
            table.Columns.Add("HIDDEN", typeof(string));
            table.Rows.Add(1, "Первый", null);
            table.Rows.Add(2, "O'Brien", "x");
            return table;
        }

        /// <summary>
        /// ObjectCode comes from the first argument, and the list grid width defaults to "80". Only
        /// ID and NAME get list captions, which is why AssertCaptions expects just those two plus
        /// MARKED_FOR_DELETION. The table schema under key "0" also declares DATA and UID with SQL
        /// types, and the document test reads those columns back from DOC_ROWS.
        /// </summary>
        private static DocumentSchema Schema(CommandArguments args)
        {
            DocumentSchema schema = new DocumentSchema { ObjectCode = (string)((object[])args.Arguments)[0], ListGridSettings = new GridSettings { { "Width", "80" } } };
            schema.ListColumnNames.Add("ID", "Номер");
            schema.ListColumnNames.Add("NAME", "Наименование");
            TableSchema table = new TableSchema();
            table.Columns.Add("ID", "int");
            table.Columns.Add("NAME", "nvarchar(100)");
            table.Columns.Add("HIDDEN", "nvarchar(10)");
            table.Columns.Add("DATA", "varbinary(10)");
            table.Columns.Add("UID", "uniqueidentifier");
            schema.TableSchemaCollection.Add("0", table);
            return schema;
        }

        /// <summary>
        /// The second leaf's code is taken from the first argument, so an assertion on
        /// Leaves[1].Code proves that the test's own argument was passed through.
        /// </summary>
        private static ITreeStruct<ILeaf> Toolbar(CommandArguments args)
        {
            Leaf root = new Leaf("", "Панель");
            root.Leaves.Add(new Leaf("node_paste", "Вставить"));
            root.Leaves.Add(new Leaf((string)((object[])args.Arguments)[0], "Открыть"));
            return root;
        }

        private static SchemaController SchemaController(string code)
        {
            return new SchemaController(Schema, Args(code));
        }

        private static ToolbarController ToolbarController()
        {
            return new ToolbarController(Toolbar, Args("open"));
        }

        /// <summary>
        /// After the list is built, the schema captions replace ID and NAME. HIDDEN, which has no
        /// list caption, does not appear, and MARKED_FOR_DELETION is the last column.
        /// </summary>
        private static void AssertCaptions(DataTable table)
        {
            Assert.Equal(new[] { "Номер", "Наименование", "MARKED_FOR_DELETION" }, table.Columns.Cast<DataColumn>().Select(c => c.Caption));
        }

        [Fact]
        public void DocumentListHasSchemaCaptionsAndToolbarAndDeleteKeepsTheNotDeleted()
        {
            ListController list = new ListController(a => new DocumentList { Documents = Rows() }, Args());
            DocumentListController controller = new DocumentListController { ListController = list, SchemaController = SchemaController("DOC_LIST"), ToolbarController = ToolbarController() };
            controller.BuildDataModel();

            Assert.Equal(2, controller.Count);
            AssertCaptions(controller.Entries);
            Assert.Equal("open", controller.Toolbar.Leaves[1].Code);

            // From the ids "1" and "2", the delete helper returns only "2". The test expects the
            // ids it returns to end up in NotDeleted.
            list.ConfigureListDeleteHelper(a => ((object[])a.Arguments).Cast<string>().Where(id => id == "2").ToArray(), Args("1", "2"));
            list.Delete();
            Assert.Equal(new[] { "2" }, list.NotDeleted);
        }

        [Fact]
        public void DictionaryHasEntriesWithSchemaCaptionsAndToolbar()
        {
            DictionaryController controller = new DictionaryController
            {
                EntriesController = new EntriesController(a => new DictionaryEntries { Entries = Rows() }, Args()),
                SchemaController = SchemaController("DICT"),
                ToolbarController = ToolbarController()
            };
            controller.BuildDataModel();

            Assert.Equal(2, controller.Count);
            Assert.Equal("DICT", controller.Schema.ObjectCode);
            AssertCaptions(controller.Entries);
            Assert.Equal(2, controller.Toolbar.Leaves.Count);
        }

        [Fact]
        public void MenusAreBuiltByTheirCommandsAndAContextMenuWithoutOneThrows()
        {
            MainMenuController mainMenu = new MainMenuController();
            mainMenu.ConfigureMainMenu(Toolbar, Args("menu"));
            mainMenu.BuildDataModel();
            Assert.Equal("menu", mainMenu.MainMenu.Leaves[1].Code);

            TreeContextMenuController contextMenu = new TreeContextMenuController();
            // Building the context menu before ConfigureContextMenuHelper must throw; after that
            // call, the same instance builds normally.
            Assert.Throws<Exception>(() => contextMenu.BuildMenuModel());
            contextMenu.ConfigureContextMenuHelper(Toolbar, Args("node_delete"));
            contextMenu.BuildMenuModel();
            Assert.Equal("node_delete", contextMenu.Menu.Leaves[1].Code);
        }

        [Fact]
        public void SchemaTakesTheGridSettingsFromTheUsersLocalStore()
        {
            // Stores a serialized GridSettings with width 120 as DOC_STORED.bin in the user's
            // local application data folder. The controller is expected to prefer this file over
            // the schema's 80, while DOC_NOT_STORED has no file and keeps 80.
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Allabex");
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, "DOC_STORED.bin");
            File.WriteAllBytes(file, ObjectSerializer.Serialize(new GridSettings { { "Width", "120" } }).ToArray());
            try
            {
                SchemaController stored = SchemaController("DOC_STORED");
                stored.BuildDataModel();
                Assert.Equal("120", stored.DocumentSchema.ListGridSettings["Width"]);

                SchemaController notStored = SchemaController("DOC_NOT_STORED");
                notStored.BuildDataModel();
                Assert.Equal("80", notStored.DocumentSchema.ListGridSettings["Width"]);
            }
            finally
            {
                // Runs even when an assertion fails, so later runs start without a stored file.
                File.Delete(file);
            }
        }

        [Fact]
        public void DocumentIsLoadedControlledAndSavedByItsScriptsOnTheDatabase()
        {
            // Drops DOC_ROWS first, so the saved script has to create the table again on every
            // run.
            TestDb.Scalar("DROP TABLE IF EXISTS DOC_ROWS");
            DataSet data = new DataSet();
            data.Tables.Add(Rows());
            // DATA and UID are added after Rows() builds the table, and the first row is
            // overwritten so that it carries the byte array and the fixed Guid; the second row
            // keeps nulls in both columns.
            data.Tables[0].Columns.Add("DATA", typeof(byte[]));
            data.Tables[0].Columns.Add("UID", typeof(Guid));
            data.Tables[0].Rows[0].ItemArray = new object[] { 1, "Первый", null, new byte[] { 0x41, 0x00, 0xFF }, RowUid };
            DocumentController controller = new DocumentController { SchemaController = SchemaController("DOC"), ToolbarController = ToolbarController() };
            controller.ConfigureDocumentLoadHelper(a => new Document { Data = data }, Args());
            // Control succeeds only when the second argument creates [DOC_ROWS] and writes the
            // first name as an N-prefixed literal. This checks the shape of the script without
            // running it.
            controller.ConfigureDocumentControlHelper(a => new Document.ControlResult { Success = ((string)((object[])a.Arguments)[1]).Contains("CREATE TABLE [DOC_ROWS]") && ((string)((object[])a.Arguments)[1]).Contains("N'Первый'") });
            // Save runs the second argument as SQL on the connection string carried in
            // CommandArguments. It succeeds only if exactly two rows are affected, matching the
            // two table rows. The message joins the first and third arguments, and "DOC!" is
            // expected from the object code and the "!" passed to Args.
            controller.ConfigureDocumentSaveHelper(a =>
            {
                object[] arguments = (object[])a.Arguments;
                using (SqlConnection connection = new SqlConnection(a.ConnectionString))
                using (SqlCommand command = new SqlCommand((string)arguments[1], connection))
                {
                    connection.Open();
                    return new Document.SaveResult { Success = command.ExecuteNonQuery() == 2, Message = (string)arguments[0] + arguments[2] };
                }
            }, Args("!"));

            // BuildDataModel must come first so that Document is loaded. Assert.Same shows that
            // control and save then work on the very data set the load helper returned.
            controller.BuildDataModel();
            Assert.Same(data, controller.Document.Data);
            Assert.Equal(2, controller.Toolbar.Leaves.Count);
            controller.ControlDocument();
            Assert.True(controller.LastControlResult.Success);
            controller.SaveDocument();

            Assert.True(controller.LastSaveResult.Success);
            Assert.Equal("DOC!", controller.LastSaveResult.Message);
            // Each read-back by ID checks one case: the apostrophe, the null, the Cyrillic text,
            // the bytes and the Guid.
            Assert.Equal("O'Brien", TestDb.Scalar("SELECT NAME FROM DOC_ROWS WHERE ID = 2"));
            Assert.Equal(DBNull.Value, TestDb.Scalar("SELECT HIDDEN FROM DOC_ROWS WHERE ID = 1"));
            Assert.Equal("Первый", TestDb.Scalar("SELECT NAME FROM DOC_ROWS WHERE ID = 1"));
            Assert.Equal(new byte[] { 0x41, 0x00, 0xFF }, TestDb.Scalar("SELECT DATA FROM DOC_ROWS WHERE ID = 1"));
            Assert.Equal(RowUid.ToString(), TestDb.Scalar("SELECT UID FROM DOC_ROWS WHERE ID = 1").ToString());
        }

        [Fact]
        public void ControllersUsedBeforeTheyAreConfiguredThrow()
        {
            // ListController is given a null delegate and null arguments explicitly; each of the
            // other controllers is left exactly as constructed.
            Assert.Throws<Exception>(() => new ListController(null, null).BuildDataModel());
            Assert.Throws<Exception>(() => new ListController(null, null).Delete());
            Assert.Throws<Exception>(() => new DocumentListController().BuildDataModel());
            Assert.Throws<Exception>(() => new DictionaryController().BuildDataModel());
            Assert.Throws<Exception>(() => new DocumentController().BuildDataModel());
            Assert.Throws<Exception>(() => new MainMenuController().BuildDataModel());
            Assert.Throws<Exception>(() => new TreeController().BuildDataModel());
        }
    }
}
