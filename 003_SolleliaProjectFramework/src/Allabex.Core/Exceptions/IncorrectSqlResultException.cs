/*
 * An exception for an unexpected database query result, serializable so it can travel inside
 * serialized results.
 */
using System;
using System.Runtime.Serialization;

namespace Allabex.Core.Exceptions
{
    /// <summary>
    /// Некорректный результат запроса к базе данных.
    /// </summary>
    [Serializable]
    public class IncorrectSqlResultException : Exception
    {
        public IncorrectSqlResultException(string message) : base(message)
        {
        }

        /// <summary>
        /// Rebuilds the exception during deserialization.
        /// </summary>
        protected IncorrectSqlResultException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
