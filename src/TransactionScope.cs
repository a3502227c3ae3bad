/*
 * Runs an action inside a database transaction, getting an IDatabaseExecutor from the service
 * accessor on each call.
 */
using EPiServer.Data;
using EPiServer.ServiceLocation;
using System;

namespace Dalnonix.Cms.Preview1.Content
{
    internal class TransactionScope
    {
        private readonly ServiceAccessor<IDatabaseExecutor> _db;

        public TransactionScope(ServiceAccessor<IDatabaseExecutor> databaseExecutorAccessor)
        {
            // A null accessor fails at construction rather than on the first Execute.
            _db = databaseExecutorAccessor ?? throw new ArgumentNullException(nameof(databaseExecutorAccessor));
        }

        public void Execute(Action action)
        {
            _db.Invoke().ExecuteTransaction(action);
        }
    }
}
