// Stand-in for the two helpers of the Microsoft.Data.Extensions sample library that the payroll
// component calls (CreateStoreCommand, CreateConnectionScope); that library is served by no
// package registry. Only these two members, written from their callers.
using System;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Core.Objects;

namespace Microsoft.Data.Extensions
{
    public static class EFExtensions
    {
        /// <summary>
        /// A command on the context's store connection (SqlClient), with the given parameters.
        /// </summary>
        public static DbCommand CreateStoreCommand(this ObjectContext context, string commandText, CommandType commandType, params object[] parameters)
        {
            DbCommand command = ((EntityConnection)context.Connection).StoreConnection.CreateCommand();
            command.CommandText = commandText;
            command.CommandType = commandType;
            foreach (DbParameter parameter in parameters)
                command.Parameters.Add(parameter);
            return command;
        }

        /// <summary>
        /// Opens the connection if it is closed, and closes it again when the scope is disposed.
        /// </summary>
        public static IDisposable CreateConnectionScope(this DbConnection connection)
        {
            bool opened = connection.State == ConnectionState.Closed;
            if (opened) connection.Open();
            return new Scope(() => { if (opened) connection.Close(); });
        }

        private class Scope : IDisposable
        {
            private readonly Action close;
            public Scope(Action close) { this.close = close; }
            public void Dispose() { close(); }
        }
    }
}
