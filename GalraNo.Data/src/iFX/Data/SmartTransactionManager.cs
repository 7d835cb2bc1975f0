using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using GalraNo.Core;
using GalraNo.Data;

namespace GalraNo.iFX.Data
{
    /// <summary>
    /// Transactions that span several data-access calls: Begin opens a client of the main database
    /// with a transaction and hands out its id; calls given the id run on that client
    /// (GetDatabaseClient, DbClients); Commit or Rollback ends it and closes the client.
    /// </summary>
    public static class SmartTransactionManager
    {
        private static readonly ConcurrentDictionary<Guid, DatabaseClient> clients = new ConcurrentDictionary<Guid, DatabaseClient>();

        /// <summary>The clients of the open transactions, by transaction id.</summary>
        public static IReadOnlyDictionary<Guid, DatabaseClient> DbClients
        {
            get { return clients; }
        }

        public static SmartTransaction Begin()
        {
            var client = new DatabaseClient(InstanceMgr.ProcessInstance);
            try
            {
                client.BeginSmartTransaction();
            }
            catch
            {
                client.Dispose();
                throw;
            }
            var id = Guid.NewGuid();
            clients[id] = client;
            return new SmartTransaction(id);
        }

        /// <summary>The client of an open transaction.</summary>
        public static DatabaseClient GetDatabaseClient(Guid transactionId)
        {
            DatabaseClient client;
            if (!clients.TryGetValue(transactionId, out client))
            {
                throw new InvalidOperationException("No open transaction has the id " + transactionId + ".");
            }
            return client;
        }

        public static void Commit(Guid transactionId)
        {
            End(transactionId, true);
        }

        public static void Rollback(Guid transactionId)
        {
            End(transactionId, false);
        }

        internal static bool IsOpen(Guid transactionId)
        {
            return clients.ContainsKey(transactionId);
        }

        private static void End(Guid transactionId, bool commit)
        {
            DatabaseClient client;
            if (!clients.TryRemove(transactionId, out client))
            {
                throw new InvalidOperationException("No open transaction has the id " + transactionId + ".");
            }
            using (client)
            {
                if (commit)
                {
                    client.CommitSmartTransaction();
                }
                else
                {
                    client.RollbackSmartTransaction();
                }
            }
        }
    }

    /// <summary>An open SmartTransactionManager transaction; disposing it uncommitted rolls it back.</summary>
    public sealed class SmartTransaction : IDisposable
    {
        internal SmartTransaction(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; private set; }

        public void Commit()
        {
            SmartTransactionManager.Commit(Id);
        }

        public void Rollback()
        {
            SmartTransactionManager.Rollback(Id);
        }

        public void Dispose()
        {
            if (SmartTransactionManager.IsOpen(Id))
            {
                SmartTransactionManager.Rollback(Id);
            }
        }
    }
}
