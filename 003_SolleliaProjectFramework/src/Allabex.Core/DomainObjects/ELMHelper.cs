using System;
using System.Data;
using System.Data.SqlTypes;

namespace Allabex.Core.DomainObjects
{
    /// <summary>
    /// Журнал событий: категории, постраничная выборка событий и очистка.
    /// </summary>
    public class ELMHelper
    {
        /// <summary>
        /// Колонки выборки в порядке заголовков журнала.
        /// </summary>
        private static readonly string[] Columns = { "ROW_NUM", "EVENT_ID", "EVENT_TYPE", "EVENT_TIME", "LOGIN_NAME", "PC_NAME", "MESSAGE", "CATEGORY", "OBJECT_NAME", "ACTION_NAME" };

        private const string PeriodFilter = "(@begin IS NULL OR EVENT_TIME >= @begin) AND (@end IS NULL OR EVENT_TIME <= @end)";

        private const string Filter = PeriodFilter + " AND (@type IS NULL OR EVENT_TYPE = @type) AND (@category IS NULL OR CATEGORY = @category) " +
            "AND (@pc IS NULL OR PC_NAME LIKE @pc) AND (@login IS NULL OR LOGIN_NAME LIKE @login) " +
            "AND (@message IS NULL OR MESSAGE LIKE @message) AND (@object IS NULL OR OBJECT_NAME LIKE @object) " +
            "AND (@action IS NULL OR ACTION_NAME LIKE @action)";

        /// <summary>
        /// Категории событий (первая таблица).
        /// </summary>
        public DataSet SelectCatalogs(CommandArguments args)
        {
            return SqlRunner.Fill(args, "SELECT CATEGORY, DESCR FROM ELM_CATEGORIES ORDER BY CATEGORY");
        }

        /// <summary>
        /// Страница событий (таблица 0) и число подходящих событий (таблица 1) по аргументам ELMPresenter:
        /// признак первого запроса, страница, строк на странице, начало и конец периода, тип, категория,
        /// компьютер, пользователь, сообщение, объект, действие, колонка сортировки, 0 - по возрастанию / 1 - по убыванию.
        /// </summary>
        public DataSet SelectEvents(CommandArguments args)
        {
            object[] a = (object[])args.Arguments;
            int page = Convert.ToInt32(a[1]);
            int size = Convert.ToInt32(a[2]);
            string sort = Array.IndexOf(Columns, a[12]) > 0 ? (string)a[12] : "EVENT_ID";
            string sql = string.Format("SELECT * FROM (SELECT ROW_NUMBER() OVER (ORDER BY {0} {1}) AS ROW_NUM, {2} FROM EVENT_LOG WHERE {3}) E " +
                "WHERE ROW_NUM > @from AND ROW_NUM <= @to ORDER BY ROW_NUM; SELECT COUNT(*) AS EVENT_COUNT FROM EVENT_LOG WHERE {3}",
                sort, Convert.ToInt32(a[13]) == 0 ? "ASC" : "DESC", string.Join(", ", Columns, 1, Columns.Length - 1), Filter);

            return SqlRunner.Fill(args, sql, "@from", (page - 1) * size, "@to", page * size,
                "@begin", Period(a[3]), "@end", Period(a[4]), "@type", a[5], "@category", string.IsNullOrEmpty((string)a[6]) ? null : a[6],
                "@pc", Like(a[7]), "@login", Like(a[8]), "@message", Like(a[9]), "@object", Like(a[10]), "@action", Like(a[11]));
        }

        /// <summary>
        /// Удаляет события периода [начало, конец] (оба null - все) и возвращает их число.
        /// </summary>
        public object Clear(CommandArguments args)
        {
            object[] a = (object[])args.Arguments;
            return SqlRunner.Execute(args, "DELETE FROM EVENT_LOG WHERE " + PeriodFilter, "@begin", Period(a[0]), "@end", Period(a[1]));
        }

        /// <summary>
        /// Граница периода из DateTime.ToString(); пустая или ниже диапазона datetime - без ограничения,
        /// нераспознанная - ошибка команды (FormatException).
        /// </summary>
        private static object Period(object value)
        {
            if (string.IsNullOrEmpty(value as string))
                return null;
            DateTime date = DateTime.Parse((string)value);
            return date < SqlDateTime.MinValue.Value ? null : (object)date;
        }

        private static object Like(object value)
        {
            return string.IsNullOrEmpty(value as string) ? null : "%" + value + "%";
        }
    }
}
