/*
 * Runs the helpers and controllers in direct mode against the test database. The tests cover
 * registration and grid settings, navigator folders, object methods read from OBJECT_METHODS, and
 * the ELM event log presenter. DirectModeTest sets the global direct-mode switch and the shared
 * connection string, and xUnit creates a new instance for every test, so each test starts with
 * those settings. Several tests change shared tables and restore them in finally blocks; this
 * relies on tests not running in parallel.
 */
using System;
using System.Data;
using System.Linq;
using Allabex.Core.Configuration;
using Allabex.Core.Data;
using Allabex.Core.DomainControllers;
using Allabex.Core.DomainObjects;
using Allabex.Core.DomainObjectsManagers;
using Allabex.Core.Exceptions;
using Allabex.Core.ObjectMethodsManager;
using Xunit;
using Presenter = Allabex.Core.DomainObjectsManagers.ELMPresenter.ELMPresenter;
using Methods = Allabex.Core.ObjectMethodsManager.ObjectMethodsManager;

namespace Allabex.Tests
{
    /// <summary>
    /// Клиентская программа теста: прямой режим, строка соединения с заглушкой SQL Server.
    /// </summary>
    public abstract class DirectModeTest
    {
        /// <summary>
        /// A base constructor runs before the derived constructor body, so ObjectMethodsTests can
        /// already use the connection in its own constructor.
        /// </summary>
        protected DirectModeTest()
        {
            CoreSettings.App.IsDirectWorking = true;
            ConnectionString.Instance = TestDb.ConnectionString;
        }
    }

    public class RegAndGridTests : DirectModeTest
    {
        [Fact]
        public void GetUserTypeSetsTheRegisteredUsersType()
        {
            RegController.GetUserType();
            // Expects the test login to be registered in USERS with type Administrator.
            Assert.Equal(UserTypeEnum.Administrator, ConnectionString.UserType);
        }

        [Fact]
        public void GetUserTypeThrowsForAnUnregisteredUser()
        {
            // Without the login, GetUserType must throw with the login name in its message. The
            // finally block inserts the login again with USER_TYPE 0 for the other tests.
            TestDb.Scalar("DELETE FROM USERS WHERE LOGIN_NAME = 'allabex'");
            try
            {
                IncorrectSqlResultException e = Assert.Throws<IncorrectSqlResultException>(() => RegController.GetUserType());
                Assert.Contains("allabex", e.Message);
            }
            finally
            {
                TestDb.Scalar("INSERT INTO USERS (LOGIN_NAME, USER_TYPE) VALUES ('allabex', 0)");
            }
        }

        [Fact]
        public void VersionCheckReportsAMismatchAndNothingWhenTheVersionsMatch()
        {
            Assert.Contains("Debug", RegController.VerifyDataBaseClickOnceVersion());
            TestDb.Scalar("UPDATE CLIENT_VERSION SET VERSION_NO = 'Debug'");
            try
            {
                Assert.Equal("", RegController.VerifyDataBaseClickOnceVersion());
            }
            finally
            {
                TestDb.Scalar("UPDATE CLIENT_VERSION SET VERSION_NO = '1.0.0.0'");
            }
        }

        [Fact]
        public void SaveGridSettingsReplacesTheUsersSetting()
        {
            // Saving twice under the same login, document code and key must read back the later
            // value, 250.
            new GridController().SaveGridSettings("DOC_GRID", "Width", "100");
            new GridController().SaveGridSettings("DOC_GRID", "Width", "250");
            Assert.Equal("250", TestDb.Scalar("SELECT SETTING_VALUE FROM GRID_SETTINGS WHERE LOGIN_NAME = 'allabex' AND DOC_CODE = 'DOC_GRID'"));
        }

        [Fact]
        public void GetProjectClassReadsTheInitializationObject()
        {
            Assert.Equal("ALLABEX", ProjectClassController.GetProjectClass().Code);
        }
    }

    public class NavigatorTests : DirectModeTest
    {
        [Fact]
        public void FoldersAreCreatedRenamedAndDeletedWithTheirSubfolders()
        {
            // Starts from an empty folder table so that Single() finds the one folder created
            // below.
            TestDb.Scalar("DELETE FROM NAVIGATOR_FOLDERS");
            TreeController tree = new TreeController();
            tree.ConfigureTreeHelper(new NavigatorHelper().GetNavigatorTree, CommandArgumentsBuilder.Create(false));

            tree.CreateFolder("Договоры");
            tree.BuildDataModel();
            ILeaf folder = tree.Tree.Leaves.Single();
            // The subfolder and the rename use the folder code read from the built tree.
            // RefreshTree then reloads the tree before the name and the child are checked.
            tree.CreateSubFolder("2026", folder.Code);
            tree.RenameFolder("Контракты", folder.Code);
            tree.RefreshTree();
            Assert.Equal("Контракты", tree.Tree.Leaves.Single().Text);
            Assert.Equal("2026", tree.Tree.Leaves.Single().Leaves.Single().Text);

            // Deleting the parent must also remove its subfolder, leaving no rows in the table.
            tree.DeleteFolder(folder.Code);
            Assert.Equal(0L, TestDb.Scalar("SELECT COUNT(*) FROM NAVIGATOR_FOLDERS"));
        }
    }

    public class ObjectMethodsTests : DirectModeTest, IObjectMethodParamProvider
    {
        public object GetParamVal(string parName)
        {
            return parName == "@cMessage" ? (object)"Событие из теста" : 2;
        }

        public ObjectMethodsTests()
        {
            // Adds two TEST methods. BAD_TYPE declares a datetime parameter. SPACED lists two
            // parameters separated by a comma and a space. InitMethodsTable runs after the insert
            // so that both methods are loaded.
            TestDb.Scalar("DELETE FROM OBJECT_METHODS WHERE OBJ_CODE = 'TEST'; INSERT INTO OBJECT_METHODS (OBJ_CODE, OBJ_METHOD, ACCESS, SQL_PARAMS, PROC_NAME) VALUES ('TEST', 'BAD_TYPE', 1, '@d datetime', 'P_ELM_COUNT_EVENTS'), ('TEST', 'SPACED', 1, '@cMessage nvarchar(400), @nType int', 'P_ELM_WRITE_EVENT')");
            Methods.InitMethodsTable();
        }

        [Fact]
        public void MethodsAreDescribedAndRunWithAndWithoutParameters()
        {
            // Permission is 1 for a known method and -1 for an unknown one. The single-argument
            // form takes the object and method joined in one "METHOD#..." key.
            Assert.Equal(1, Methods.GetMethodPermission("METHOD#ELM.WRITE_EVENT"));
            Assert.Equal(-1, Methods.GetMethodPermission("ELM", "NO_SUCH"));
            Assert.Equal("Запись события в журнал", Methods.GetMethodDescription("METHOD#ELM.WRITE_EVENT"));

            object[] pars = Methods.GetMethodParams("ELM", "WRITE_EVENT", this);
            DataSet written = (DataSet)Methods.ExecMethod("ELM", "WRITE_EVENT", pars);
            long id = Convert.ToInt64(written.Tables[0].Rows[0]["EVENT_ID"]);
            Assert.Equal("Событие из теста", TestDb.Scalar("SELECT MESSAGE FROM EVENT_LOG WHERE EVENT_ID = @id", new System.Data.SqlClient.SqlParameter("@id", id)));

            // The message contains quotes, a comma and spaces, and must reach EVENT_LOG unchanged
            // when passed as direct values.
            written = (DataSet)Methods.ExecMethod("TEST", "SPACED", "Событие 'из' теста, с пробелами", 3);
            id = Convert.ToInt64(written.Tables[0].Rows[0]["EVENT_ID"]);
            Assert.Equal("Событие 'из' теста, с пробелами", TestDb.Scalar("SELECT MESSAGE FROM EVENT_LOG WHERE EVENT_ID = @id", new System.Data.SqlClient.SqlParameter("@id", id)));

            // COUNT_EVENTS has no parameters, so GetMethodParams returns null even with a null
            // provider, and ExecMethod runs with no values.
            Assert.Null(Methods.GetMethodParams("ELM", "COUNT_EVENTS", null));
            DataSet count = (DataSet)Methods.ExecMethod("ELM", "COUNT_EVENTS");
            Assert.True(Convert.ToInt64(count.Tables[0].Rows[0][0]) >= 1);
        }

        [Fact]
        public void ExecMethodRejectsAWrongParameterCountAndAnUnknownParameterType()
        {
            // One value for a two-parameter method must fail with a message naming the count
            // passed, and the BAD_TYPE call must fail with a message naming datetime.
            Exception count = Assert.Throws<Exception>(() => Methods.ExecMethod("ELM", "WRITE_EVENT", "один"));
            Assert.Contains("(1)", count.Message);
            Exception type = Assert.Throws<Exception>(() => Methods.ExecMethod("TEST", "BAD_TYPE", "2026-01-01"));
            Assert.Contains("datetime", type.Message);
        }
    }

    public class EventLogTests : DirectModeTest
    {
        [Fact]
        public void EventsArePagedFilteredAndCleaned()
        {
            TestDb.Scalar("DELETE FROM EVENT_LOG WHERE CATEGORY = 'TEST_ELM'");
            // Inserts five events at 10:00 on 1 to 5 January, each with an id one past the current
            // maximum.
            for (int day = 1; day <= 5; day++)
                TestDb.Scalar(string.Format("INSERT INTO EVENT_LOG (EVENT_ID, EVENT_TYPE, EVENT_TIME, MESSAGE, CATEGORY) SELECT COALESCE(MAX(EVENT_ID), 0) + 1, 1, '2001-01-0{0} 10:00:00', 'Событие {0}', 'TEST_ELM' FROM EVENT_LOG", day));

            Presenter presenter = new Presenter { Category = "TEST_ELM", SortColumn = "EVENT_TIME", SortAsc = true };
            presenter.RefreshCategories();
            Assert.Contains("SYSTEM", presenter.Categories.Rows.Cast<DataRow>().Select(r => r[0]));

            // Two per page over five events gives three pages. Sorted ascending by time, the first
            // row is "Событие 1", and column 9 carries the message caption.
            presenter.GetFirstEvents(2);
            Assert.Equal(3, presenter.PagesAvailable);
            Assert.Equal("Событие 1", presenter.Events.Rows[0]["MESSAGE"]);
            Assert.Equal("Сообщение", presenter.Events.Columns[9].Caption);
            presenter.GetNextEvents(3);
            Assert.Equal("Событие 5", presenter.Events.Rows.Cast<DataRow>().Single()["MESSAGE"]);

            // The period from 2 January to noon on 4 January covers the 10:00 events of days 2, 3
            // and 4, which is three rows.
            presenter.Periodstart = new DateTime(2001, 1, 2);
            presenter.Periodend = new DateTime(2001, 1, 4, 12, 0, 0);
            presenter.GetFirstEvents(10);
            Assert.Equal(3, presenter.Events.Rows.Count);

            CommandArguments badBound = CommandArgumentsBuilder.Create(new object[] { "не дата", null }, false);
            // Clear called through the proxy with a bound that is not a date must throw
            // FormatException.
            Assert.Throws<FormatException>(() => new DomainProxy<object>().ExecuteCommand(new ELMHelper().Clear, badBound));
            // A future period removes 0 events. The period from 1 January to noon on 2 January
            // removes the two 10:00 events on those days. The overload without bounds then empties
            // EVENT_LOG completely, whatever the category.
            Assert.Equal(0, presenter.CleanEvents(DateTime.Today.AddDays(1), DateTime.Today.AddDays(2)));
            Assert.Equal(2, presenter.CleanEvents(new DateTime(2001, 1, 1), new DateTime(2001, 1, 2, 12, 0, 0)));
            presenter.CleanEvents();
            Assert.Equal(0L, TestDb.Scalar("SELECT COUNT(*) FROM EVENT_LOG"));
        }

        [Fact]
        public void PagingNeedsAFirstQuery()
        {
            Presenter presenter = new Presenter();
            // Before GetFirstEvents has run there is no query to page, so both members throw
            // ApplicationException.
            Assert.Throws<ApplicationException>(() => presenter.PagesAvailable);
            Assert.Throws<ApplicationException>(() => presenter.GetNextEvents(2));
        }
    }
}
