/*
 * Reads the project code and name from the first row of PROJECT_CLASS; any further rows are
 * ignored.
 */
using System.Data;

namespace Allabex.Core.DomainObjects
{
    /// <summary>
    /// Объект инициализации комплекса из базы данных.
    /// </summary>
    public class ProjectClassHelper
    {
        public ProjectClass GetProjectClass(CommandArguments args)
        {
            DataTable table = SqlRunner.Table(args, "SELECT CODE, NAME FROM PROJECT_CLASS");
            return new ProjectClass { Code = table.Rows[0]["CODE"].ToString(), Name = table.Rows[0]["NAME"].ToString() };
        }
    }
}
