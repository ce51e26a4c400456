// Заглушка SQL Server: выполнение пакетов T-SQL, хранимых процедур и EXEC в SQLite.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace Allabex.Stubs.SqlServer
{
    /// <summary>
    /// Результирующий набор: имена колонок и строки.
    /// </summary>
    internal class ResultSet
    {
        public string[] Names;
        public List<object[]> Rows = new List<object[]>();
    }

    /// <summary>
    /// Результат выполнения: наборы строк и число изменённых строк (-1 - в SQL нет INSERT, UPDATE, DELETE).
    /// </summary>
    internal class Outcome
    {
        public List<ResultSet> Sets = new List<ResultSet>();
        public int Affected = -1;
    }

    /// <summary>
    /// Выполняет SQL в файле SQLite; процедуры хранятся в таблице __procedures.
    /// </summary>
    internal class Engine
    {
        /// <summary>
        /// Procedure text is stored without its body being parsed, so syntax errors only show up on
        /// EXEC, unlike SQL Server, which checks syntax at CREATE.
        /// </summary>
        private static readonly Regex CreateProc = new Regex(@"^\s*CREATE\s+PROC(?:EDURE)?\s+(?:\[?dbo\]?\.)?\[?(\w+)\]?(.*?)\bAS\b(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex Exec = new Regex(@"^\s*EXEC(?:UTE)?\s+(?:\[?dbo\]?\.)?\[?(\w+)\]?(.*?);?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex ParamName = new Regex(@"@\w+");
        private const string StringLiteral = @"'(?:[^']|'')*'";
        private static readonly Regex TsqlLiteral = new Regex(StringLiteral + @"|\bN(?=')|\b0x([0-9A-F]*)", RegexOptions.IgnoreCase);
        private static readonly Regex Dml = new Regex(StringLiteral + @"|\b(INSERT|UPDATE|DELETE)\b", RegexOptions.IgnoreCase);

        private readonly SqliteConnection m_db;
        private readonly object m_lock = new object();

        public Engine(string file, string schemaScript)
        {
            bool isNew = !File.Exists(file);
            m_db = new SqliteConnection("Data Source=" + file + ";Version=3");
            m_db.Open();
            Run("CREATE TABLE IF NOT EXISTS __procedures (name TEXT PRIMARY KEY, params TEXT, body TEXT)", null);
            if (!isNew)
                return;

            foreach (string batch in Regex.Split(File.ReadAllText(schemaScript), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                if (batch.Trim().Length > 0)
                    ExecuteBatch(batch);
            }
        }

        /// <summary>
        /// Пакет SQL: CREATE PROCEDURE сохраняет процедуру, EXEC вызывает её, остальное выполняется в SQLite.
        /// Параметры запроса (sp_executesql) могут быть аргументами EXEC.
        /// </summary>
        public Outcome ExecuteBatch(string sql, Dictionary<string, object> parameters = null)
        {
            Match create = CreateProc.Match(sql);
            if (create.Success)
            {
                Run("INSERT OR REPLACE INTO __procedures (name, params, body) VALUES (@n, @p, @b)", new Dictionary<string, object>
                {
                    { "@n", create.Groups[1].Value.ToUpperInvariant() }, { "@p", create.Groups[2].Value }, { "@b", create.Groups[3].Value }
                });
                return new Outcome();
            }

            Match exec = Exec.Match(sql);
            if (exec.Success)
            {
                List<object> positional = new List<object>();
                Dictionary<string, object> named = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                foreach (string arg in SplitArguments(exec.Groups[2].Value))
                {
                    Match pair = Regex.Match(arg, @"^\s*(@\w+)\s*=\s*(.*)$", RegexOptions.Singleline);
                    if (pair.Success)
                        named[pair.Groups[1].Value] = Argument(pair.Groups[2].Value, parameters);
                    else
                        positional.Add(Argument(arg, parameters));
                }
                return ExecuteProcedure(exec.Groups[1].Value, positional, named);
            }

            return Run(sql, parameters);
        }

        /// <summary>
        /// Аргумент EXEC: параметр запроса по имени или литерал.
        /// </summary>
        private static object Argument(string text, Dictionary<string, object> parameters)
        {
            object value;
            return parameters != null && parameters.TryGetValue(text.Trim(), out value) ? value : ParseLiteral(text);
        }

        /// <summary>
        /// Вызов сохранённой процедуры: параметры по именам, иначе по порядку объявления, иначе NULL.
        /// </summary>
        public Outcome ExecuteProcedure(string name, List<object> positional, Dictionary<string, object> named)
        {
            string procName = name.Substring(name.LastIndexOf('.') + 1).Trim('[', ']').ToUpperInvariant();
            ResultSet proc = Run("SELECT params, body FROM __procedures WHERE name = @n", new Dictionary<string, object> { { "@n", procName } }).Sets[0];
            if (proc.Rows.Count == 0)
                throw new ApplicationException(string.Format("Could not find stored procedure '{0}'.", name));

            Dictionary<string, object> values = new Dictionary<string, object>();
            int index = 0;
            foreach (Match declared in ParamName.Matches((string)proc.Rows[0][0]))
            {
                object value;
                // A parameter that is not passed gets NULL, its declared default is ignored and no
                // error is raised, unlike SQL Server, which uses the default or fails with a
                // missing-parameter error.
                if (!named.TryGetValue(declared.Value, out value))
                    value = index < positional.Count ? positional[index] : null;
                values[declared.Value] = value;
                index++;
            }
            return Run((string)proc.Rows[0][1], values);
        }

        /// <summary>
        /// Выполняет SQL в SQLite с параметрами и собирает все наборы строк; литералы N'...' и 0x... переводятся для SQLite.
        /// </summary>
        public Outcome Run(string sql, Dictionary<string, object> parameters)
        {
            lock (m_lock)
            {
                Outcome outcome = new Outcome();
                long changesBefore = TotalChanges();
                // Only N'...' and 0x... literals are rewritten; all other T-SQL syntax goes to
                // SQLite unchanged and fails or behaves as SQLite does.
                using (SqliteCommand command = new SqliteCommand(TsqlLiteral.Replace(sql, ToSqliteLiteral), m_db))
                {
                    if (parameters != null)
                    {
                        foreach (KeyValuePair<string, object> p in parameters)
                            command.Parameters.Add(new SqliteParameter(p.Key, p.Value ?? DBNull.Value));
                    }
                    using (SqliteDataReader reader = command.ExecuteReader())
                    {
                        do
                        {
                            if (reader.FieldCount == 0)
                                continue;
                            ResultSet set = new ResultSet { Names = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray() };
                            while (reader.Read())
                            {
                                object[] row = new object[reader.FieldCount];
                                reader.GetValues(row);
                                set.Rows.Add(row);
                            }
                            outcome.Sets.Add(set);
                        }
                        while (reader.NextResult());
                    }
                }
                // The count is one total for the whole batch or procedure, whereas SQL Server
                // reports a row count for each statement.
                if (Dml.Matches(sql).Cast<Match>().Any(m => m.Groups[1].Success))
                    outcome.Affected = (int)(TotalChanges() - changesBefore);
                return outcome;
            }
        }

        /// <summary>
        /// Число строк, изменённых DML с открытия соединения (RecordsAffected учитывает и устаревшие значения после DDL).
        /// </summary>
        private long TotalChanges()
        {
            using (SqliteCommand command = new SqliteCommand("SELECT total_changes()", m_db))
                return (long)command.ExecuteScalar();
        }

        /// <summary>
        /// Литерал T-SQL для SQLite: N'...' - '...', 0x... - X'...', строки без изменений.
        /// </summary>
        private static string ToSqliteLiteral(Match literal)
        {
            if (literal.Groups[1].Success)
                return "X'" + literal.Groups[1].Value + "'";
            return literal.Value.StartsWith("'") ? literal.Value : "";
        }

        /// <summary>
        /// Делит аргументы EXEC по запятым вне строковых литералов.
        /// </summary>
        private static IEnumerable<string> SplitArguments(string text)
        {
            int start = 0;
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\'')
                    quoted = !quoted;
                else if (text[i] == ',' && !quoted)
                {
                    yield return text.Substring(start, i - start);
                    start = i + 1;
                }
            }
            if (text.Trim().Length > 0)
                yield return text.Substring(start);
        }

        /// <summary>
        /// Литерал T-SQL: NULL, N'строка', 'строка', 0x..., число.
        /// </summary>
        private static object ParseLiteral(string literal)
        {
            string text = literal.Trim();
            if (text.Equals("NULL", StringComparison.OrdinalIgnoreCase))
                return null;
            if (text.StartsWith("N'", StringComparison.OrdinalIgnoreCase))
                text = text.Substring(1);
            if (text.StartsWith("'"))
                return text.Substring(1, text.Length - 2).Replace("''", "'");
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                return Enumerable.Range(0, (text.Length - 2) / 2).Select(i => Convert.ToByte(text.Substring(2 + i * 2, 2), 16)).ToArray();
            long number;
            if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                return number;
            return double.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
