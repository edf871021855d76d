/*
 * Wraps another exception, reusing its message and keeping it as the inner exception.
 */
using System;

namespace Devart.DbForge.SchemaExport
{
    public class SchemaExportException : Exception
    {
        /// <summary>
        /// The argument must not be null, because its Message is read here.
        /// </summary>
        public SchemaExportException(Exception innerException)
            : base(innerException.Message, innerException)
        {
        }
    }
}
