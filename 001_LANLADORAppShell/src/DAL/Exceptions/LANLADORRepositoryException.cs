/*
 * Exception wrapping a repository failure, building a message that names the repository and the
 * record parameter. For example, repository "Limit" and record "abc" give a newline, "Repository:
 * Limit", a newline, "Parameter: abc", then a trailing newline.
 */
using System;

namespace LANLADOR.AppShell.DAL.Exceptions
{
    public class LANLADORRepositoryException : Exception
    {
        /// <summary>
        /// An exception thrown by a repository
        /// </summary>
        /// <param name="repository"></param>
        /// <param name="record"></param>
        /// <param name="innerException"></param>
        public LANLADORRepositoryException(string repository, string record, Exception innerException)
            : base(
                string.Format("{0}Repository: {1}{2}Parameter: {3}{4}", Environment.NewLine, repository,
                    Environment.NewLine, record, Environment.NewLine), innerException)
        {
            this.Repository = repository;
            // The record argument is exposed under the name Parameter, matching the label in the
            // message.
            this.Parameter = record;
        }

        public string Parameter { get; private set; }
        public string Repository { get; private set; }
    }
}
