/*
 * Records log-on attempts and log-off under category ApplicationAccess. Two members also change
 * the context's identity: the SuccessfulLogOn that takes identity arguments, and UserLogOff.
 */
using System;
using GalraNo.Contract.Audit.Common;

namespace GalraNo.Audit.Client
{
    /// <summary>Log on and log off events.</summary>
    public sealed class ApplicationAccessEvents : AuditEvents
    {
        internal ApplicationAccessEvents(AuditContext context) : base(context, "ApplicationAccess") { }

        /// <summary>The user signed in: the context's later events are recorded for this user.</summary>
        public void SuccessfulLogOn(string productId, string enterpriseId, string practiceId, int userId, int attemptNumber, string userName)
        {
            // Identity is set before Record, so the log-on row itself already carries the new
            // user.
            Context.SetIdentity(productId, enterpriseId, practiceId, userId, userName);
            Record(null, null, null, null, new[] { Value("attemptNumber", attemptNumber) });
        }

        /// <summary>
        /// Leaves the identity as it is; the attempt number comes first in the trail, then the
        /// caller's entries.
        /// </summary>
        public void SuccessfulLogOn(int attemptNumber, params DataTrail[] dataTrail) => Record(null, null, null, null, With(dataTrail, Value("attemptNumber", attemptNumber)));

        /// <summary>
        /// Failed attempts put product, enterprise, practice, login and station into the trail as
        /// values and leave the context's identity untouched.
        /// </summary>
        public void LogOnAttemptInvalidLoginIdOrPassword(string productId, string enterpriseId, string practiceId, int attemptNumber, string loginId, string clientStationId) =>
            Record(null, null, null, null, Attempt(productId, enterpriseId, practiceId, attemptNumber, loginId, clientStationId));

        public void LogOnAttemptInvalidLoginId(string productId, string enterpriseId, string practiceId, int attemptNumber, string invalidLoginId, string clientStationId, params DataTrail[] dataTrail) =>
            Record(null, null, null, null, With(dataTrail, Attempt(productId, enterpriseId, practiceId, attemptNumber, invalidLoginId, clientStationId)));

        /// <summary>The user signed out: recorded for the user, who is then forgotten.</summary>
        public void UserLogOff()
        {
            // Recorded before the identity is cleared, so the log-off row still names the user who
            // signed out.
            Record(null, null, null, null, null);
            Context.SetIdentity(null, null, null, null, null);
        }

        private static DataTrail[] Attempt(string productId, string enterpriseId, string practiceId, int attemptNumber, string loginId, string clientStationId)
        {
            return new[] { Value("productId", productId), Value("enterpriseId", enterpriseId), Value("practiceId", practiceId), Value("attemptNumber", attemptNumber), Value("loginId", loginId), Value("clientStationId", clientStationId) };
        }
    }
}
