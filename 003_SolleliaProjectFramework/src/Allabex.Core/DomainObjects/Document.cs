using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace Allabex.Core.DomainObjects
{
    /// <summary>
    /// Документ: данные и скрипты их сохранения.
    /// </summary>
    [Serializable]
    public class Document
    {
        /// <summary>
        /// Данные документа.
        /// </summary>
        public DataSet Data { get; set; }

        /// <summary>
        /// Скрипт INSERT для каждой строки данных документа.
        /// </summary>
        public List<string> SQLScriptsInsert
        {
            get
            {
                List<string> scripts = new List<string>();
                foreach (DataTable table in Data.Tables)
                {
                    string columns = string.Join(", ", table.Columns.Cast<DataColumn>().Select(c => "[" + c.ColumnName + "]"));
                    foreach (DataRow row in table.Rows)
                    {
                        if (row.RowState != DataRowState.Deleted)
                            scripts.Add(string.Format("INSERT INTO [{0}] ({1}) VALUES ({2});", table.TableName, columns,
                                string.Join(", ", row.ItemArray.Select(ToSqlLiteral))));
                    }
                }
                return scripts;
            }
        }

        /// <summary>
        /// Значение в виде литерала T-SQL: числа без кавычек, строки N'...', двоичные 0x..., прочее в кавычках.
        /// </summary>
        private static string ToSqlLiteral(object value)
        {
            if (value == null || value == DBNull.Value)
                return "NULL";
            if (value is bool)
                return (bool)value ? "1" : "0";
            if (value is byte[])
                return "0x" + BitConverter.ToString((byte[])value).Replace("-", "");
            if (value is DateTime)
                return "'" + ((DateTime)value).ToString("s", CultureInfo.InvariantCulture) + "'";
            TypeCode code = Type.GetTypeCode(value.GetType());
            if (code >= TypeCode.SByte && code <= TypeCode.Decimal)
                return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
            return (value is string ? "N'" : "'") + Convert.ToString(value, CultureInfo.InvariantCulture).Replace("'", "''") + "'";
        }

        /// <summary>
        /// Результат контроля документа.
        /// </summary>
        [Serializable]
        public class ControlResult
        {
            /// <summary>
            /// Документ прошёл контроль.
            /// </summary>
            public bool Success { get; set; }

            /// <summary>
            /// Сообщение контроля.
            /// </summary>
            public string Message { get; set; }
        }

        /// <summary>
        /// Результат сохранения документа.
        /// </summary>
        [Serializable]
        public class SaveResult
        {
            /// <summary>
            /// Документ сохранён.
            /// </summary>
            public bool Success { get; set; }

            /// <summary>
            /// Сообщение о сохранении.
            /// </summary>
            public string Message { get; set; }
        }
    }
}
