/*
 * Records statement and payment events under category Account, with the account id as the item and
 * the account number in the trail.
 */
using System;
using GalraNo.Contract.Audit.Common;

namespace GalraNo.Audit.Client
{
    /// <summary>Events about a patient account: statements and payments.</summary>
    public sealed class AccountEvents : AuditEvents
    {
        internal AccountEvents(AuditContext context) : base(context, "Account") { }

        public void StatementsSentToPatient(Guid accountId, string fullName, int accountNumber, Guid personId) => Record(personId, fullName, accountId, null, new[] { Value("accountNumber", accountNumber) });
        /// <summary>
        /// No person id is passed here, so the payment row names the person only by fullName.
        /// </summary>
        public void PaymentReceived(Guid accountId, string fullName, int accountNumber, string amount) => Record(null, fullName, accountId, null, new[] { Value("accountNumber", accountNumber), Value("amount", amount) });
    }
}
