namespace GalraNo.Manager.Mobile.UserSecurity
{
    using System.Globalization;
    using System.Linq;
    using System.ServiceModel;
    using GalraNo.Audit.Client;
    using GalraNo.Contract.Mobile;
    using GalraNo.Contract.Mobile.UserSecurity;
    using GalraNo.Contract.Mobile.UserTimeZone;
    using GalraNo.DataAccess.Mobile.UserSecurity;
    using GalraNo.Engine.Mobile.UserTimeZone;
    using GalraNo.iFX.Cache;
    using GalraNo.iFX.Contract;
    using GalraNo.iFX.PermissionSets;
    using GalraNo.SigEvents;
    using RenvoVo.Server;
    using RenvoVo.Server.Security;
    using GalraNo.Core.Logging;

    [IntranetServiceBehavior]
    public sealed class UserSecurityManager : ServiceBase, IUserSecurityManager
    {
        /// <summary>
        /// Shared by every instance and session of the service, because it is static. Each login
        /// audit entry increments it before writing, and a successful login resets it to 0. For
        /// example, two failures log 1 and 2, and the next success logs 3 and then resets it.
        /// </summary>
        private static int _attemptNumber = 0;

        /// <summary>
        /// Releases unmanaged and managed resources.
        /// </summary>
        [IntranetOperationBehavior(false)]
        [OperationBehavior(TransactionScopeRequired = false)]
        public override void Dispose()
        {
            // Runs the base dispose only once, even if Dispose is called again.
            if (!Disposed)
            {
                base.Dispose();
            }
        }

        /// <summary>
        /// Determines if the user credentials are valid.
        /// </summary>
        /// <param name="loginId">The login name.</param>
        /// <param name="encryptedPassword">The encrypted password.</param>
        /// <param name="enterpriseId">The enterprise ID.</param>
        /// <param name="practiceId">The practice ID.</param>
        /// <param name="locationId">The location ID.</param>
        /// <param name="providerId">The provider ID.</param>
        /// <param name="timeZone"> practiceID TimeZone.</param>
        /// <returns>True if is a valid user; otherwise, false.</returns>
        [IntranetOperationBehavior(false)]
        [OperationBehavior(TransactionScopeRequired = false)]
        public bool Login(string loginId, string encryptedPassword, string enterpriseId, string practiceId, System.Guid locationId, System.Guid providerId, string timeZone)
        {
            return this.LoginUserPractice(loginId, encryptedPassword, enterpriseId, practiceId, locationId, providerId, timeZone);
        }

        /// <summary>
        /// Determines if the user credentials are valid.
        /// </summary>
        /// <param name="loginId">The login name.</param>
        /// <param name="encryptedPassword">The encrypted password.</param>
        /// <returns>True if is a valid user; otherwise, false.</returns>
        [IntranetOperationBehavior(false)]
        [OperationBehavior(TransactionScopeRequired = false)]
        public bool Login(string loginId, string encryptedPassword)
        {
            return this.LoginUser(loginId, encryptedPassword);
        }

        /// <summary>
        /// Selects the specified enterprise, practice, and location.
        /// </summary>
        /// <param name="enterpriseId">The enterprise identifier.</param>
        /// <param name="practiceId">The practice identifier.</param>
        /// <param name="locationId">The location identifier.</param>
        /// <param name="providerId">The provider identifier.</param>
        /// <param name="timeZone"> practiceID TimeZone.</param>
        /// <returns>True if the practice is succesfully selected; otherwise, false.</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public bool SelectSettings(string enterpriseId, string practiceId, System.Guid locationId, System.Guid providerId, string timeZone)
        {
            // Settings can only be selected after a successful Login, because the user id comes
            // from the current session user.
            if (this.Session.User == null)
            {
                throw new System.InvalidOperationException("An enterprise and practice cannot be selected. The user has not been successfully authenticated.");
            }

            bool validPractice;

            using (IUserSecurityDataAccess da = this.CreateService<IUserSecurityDataAccess>())
            {
                validPractice = da.ValidateSelectPractice(this.Session.User.UserId, practiceId);
            }

            if (validPractice)
            {
                // Replaces the session user with one that carries the enterprise and practice. The
                // new object starts without the permissions of the previous one, so
                // LoadPermissions must run afterwards.
                this.Session.User = new RenvoVo.Server.Security.User(this.Session.User.UserId, enterpriseId, practiceId);
                this.Session.GetContext<MobileContext>().LocationId = locationId;
                this.Session.GetContext<MobileContext>().ProviderId = providerId;
                this.Session.ProductId = SourceApplication.Mobile;
                this.Session.TimeZone = timeZone;
                this.LoadPermissions();
            }
            else
            {
                // Force fatal fault
                throw new System.InvalidOperationException("The user does not have access to the selected practice.");
            }

            // Only reached when the practice is valid, so this always returns true.
            return validPractice;
        }

        /// <summary>
        /// Logs out of the service.
        /// </summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void Logout()
        {
            // Requires a logged-in user. The name is "Last, First M", and Trim drops the trailing
            // space when there is no middle initial. SingleOrDefault yields null when the user is
            // not in the cached list.
            Logger.Info("iFX - " + string.Format(CultureInfo.CurrentUICulture, "LoggerUserLogout", ListCache.Lists.Users.Where(u => u.UserId == this.Session.User.UserId).Select(u => (u.LastName + ", " + u.FirstName + " " + u.MiddleInitial).Trim()).SingleOrDefault(), this.Session.User.EnterpriseId, this.Session.User.PracticeId, this.Session.User.UserId));
            // The audit and sig event contexts are looked up by session id and written while the
            // user is still set.
            AuditLog.Context[this.Session.SessionId].ApplicationAccess.UserLogOff();
            SigEventClient.Context[this.Session.SessionId].ApplicationAccess.ValidLogoutEHR();

            // Cleared last, because the log calls above read the current user.
            this.Session.User = null;
        }

        /// <summary>
        /// Updates the password.
        /// </summary>
        /// <param name="originalEncryptedPassword">The original encrypted password.</param>
        /// <param name="updatedEncryptedPassword">The updated encrypted password.</param>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void UpdatePassword(string originalEncryptedPassword, string updatedEncryptedPassword)
        {
            using (IUserSecurityDataAccess da = this.CreateService<IUserSecurityDataAccess>())
            {
                // Requires an authenticated session user.
                da.UpdatePassword(this.Session.User.UserId, originalEncryptedPassword, updatedEncryptedPassword);
            }
        }

        /// <summary>keepalive session with the service</summary>
        [OperationBehavior(TransactionScopeRequired = false)]
        public void KeepAlive()
        {
        }

        /// <summary>
        /// Determines if the encrypted PIN is valid.
        /// </summary>
        /// <param name="encryptedPin">The encrypted PIN.</param>
        /// <returns>True if a valid PIN; otherwise, false.</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public bool ValidatePin(string encryptedPin)
        {
            using (IUserSecurityDataAccess da = this.CreateService<IUserSecurityDataAccess>())
            {
                // Requires an authenticated session user.
                return da.ValidatePin(this.Session.User.UserId, encryptedPin);
            }
        }

        /// <summary>
        /// Pings this instance.
        /// </summary>
        /// <returns>True if ping is successfull; otherwise, false.</returns>
        [OperationBehavior(TransactionScopeRequired = false)]
        public bool Ping()
        {
            using (IUserSecurityDataAccess da = this.CreateService<IUserSecurityDataAccess>())
            {
                // Requires an authenticated session user.
                return da.Ping(this.Session.User.UserId);
            }
        }

        /// <summary>
        /// Logins the user.
        /// </summary>
        /// <param name="loginId">The login id.</param>
        /// <param name="encryptedPassword">The encrypted password.</param>
        /// <returns>true if the user is logged in; else false.</returns>
        private bool LoginUser(string loginId, string encryptedPassword)
        {
            // Logs out any existing user first, so that user's logoff is recorded before
            // Session.User is replaced.
            if (this.Session.User != null)
            {
                this.Logout();
            }

            int userId = -1;
            bool success = false;

            using (IUserSecurityDataAccess da = this.CreateService<IUserSecurityDataAccess>())
            {
                userId = da.AuthenticateUser(loginId, encryptedPassword);

                // The data access returns -1 when the credentials do not match.
                if (userId != -1)
                {
                    success = true;
                    // Enterprise and practice stay empty until SelectSettings supplies them. The
                    // audit entry substitutes "00000" and "0000" for the empty values.
                    this.Session.User = new RenvoVo.Server.Security.User(userId, string.Empty, string.Empty);
                    this.WriteSuccessfulLoginEventToLogs();
                    // Runs after the success entry has been written with the incremented count.
                    _attemptNumber = 0;
                }
               else
                {
                    // Passes the same placeholder ids that the success audit uses when enterprise
                    // and practice are missing.
                    this.WriteFailedLoginEventToLogs(loginId, encryptedPassword, "00000", "0000", System.Convert.ToString(SourceApplication.Mobile));
                }
            }

            return success;
        }

        /// <summary>
        /// Logins the user practice.
        /// </summary>
        /// <param name="loginId">The login id.</param>
        /// <param name="encryptedPassword">The encrypted password.</param>
        /// <param name="enterpriseId">The enterprise id.</param>
        /// <param name="practiceId">The practice id.</param>
        /// <param name="locationId">The location id.</param>
        /// <param name="providerId">The provider id.</param>
        /// <param name="timeZone">The Time zone.</param>
        /// <returns>true if the user practice is logged in; else false.</returns>
        private bool LoginUserPractice(string loginId, string encryptedPassword, string enterpriseId, string practiceId, System.Guid locationId, System.Guid providerId, string timeZone)
        {
            // Both ids are checked before any current user is logged out. Bad arguments therefore
            // leave the existing session untouched.
            if (string.IsNullOrEmpty(practiceId))
            {
                throw new System.ArgumentNullException("PracticeId", "The parameter is required.");
            }

            if (string.IsNullOrEmpty(enterpriseId))
            {
                throw new System.ArgumentNullException("EnterpriseId", "The parameter is required.");
            }

            if (this.Session.User != null)
            {
                this.Logout();
            }

            bool success = false;

            int userId = -1;

            using (IUserSecurityDataAccess da = this.CreateService<IUserSecurityDataAccess>())
            {
                userId = da.AuthenticateUserPractice(loginId, encryptedPassword, practiceId);
            }

            if (userId != -1)
            {
                success = true;
                // Session.User must be set before LoadPermissions and the success log, because
                // both read it. LoadPermissions throws when it is null.
                this.Session.User = new RenvoVo.Server.Security.User(userId, enterpriseId, practiceId);
                this.Session.GetContext<MobileContext>().LocationId = locationId;
                this.Session.GetContext<MobileContext>().ProviderId = providerId;
                this.Session.ProductId = SourceApplication.Mobile;
                TimeZoneSettings timeZoneSettings;
                // Only this login path resolves the time zone settings. SelectSettings stores just
                // the time zone string.
                using (ITimeZoneSettingsEngine engine = this.CreateService<ITimeZoneSettingsEngine>())
                {
                    timeZoneSettings = engine.GetTimeZoneSettings(timeZone);
                }

                this.Session.GetContext<MobileContext>().TimeZoneSettings = timeZoneSettings;
                // Copies the resolved flags onto the session as well as keeping the full settings
                // on the mobile context.
                this.Session.TimeZonesEnabled = timeZoneSettings.TimeZonesEnabled;
                this.Session.TimeZoneReferenceId = timeZoneSettings.TimeZoneReferenceId;
                this.Session.TimeZone = timeZone;
                this.LoadPermissions();
                this.WriteSuccessfulLoginEventToLogs();
                // Runs after the success entry has been written with the incremented count.
                _attemptNumber = 0;
            }
            else
            {
                // Unlike the plain login, this passes the caller's ids as given and an empty
                // product id.
                this.WriteFailedLoginEventToLogs(loginId, encryptedPassword, enterpriseId, practiceId, string.Empty);
            }

            return success;
        }

        /// <summary>Writes the successful login event to iFX, GalraNo, and Sig Event logs.</summary>
        private void WriteSuccessfulLoginEventToLogs()
        {
            string logInUserFullName = ListCache.Lists.Users.Where(u => u.UserId == this.Session.User.UserId).Select(u => (u.LastName + ", " + u.FirstName + " " + u.MiddleInitial).Trim()).SingleOrDefault();
            Logger.Info("iFX - " + string.Format(CultureInfo.CurrentUICulture, "LoggerUserLogin", logInUserFullName, this.Session.User.EnterpriseId, this.Session.User.PracticeId, this.Session.User.UserId));
            // Empty enterprise and practice ids are replaced with placeholders in the audit entry
            // only. The sig event below receives them unchanged.
            AuditLog.Context[this.Session.SessionId].ApplicationAccess.SuccessfulLogOn(SourceApplication.Mobile.ToString(), string.IsNullOrEmpty(this.Session.User.EnterpriseId) ? "00000" : this.Session.User.EnterpriseId, string.IsNullOrEmpty(this.Session.User.PracticeId) ? "0000" : this.Session.User.PracticeId, this.Session.User.UserId, ++_attemptNumber, logInUserFullName);
            SigEventClient.Context[this.Session.SessionId].ApplicationAccess.ValidLogin(this.Session.User.EnterpriseId, this.Session.User.PracticeId, this.Session.User.UserId, logInUserFullName, string.Empty, string.Empty);
        }

        /// <summary>Writes the failed login event to iFX and GalraNo logs.</summary>
        /// <param name="loginId">The login identifier.</param>
        /// <param name="encryptedPassword">The encrypted password.</param>
        /// <param name="enterpriseId">The enterprise identifier.</param>
        /// <param name="practiceId">The practice identifier.</param>
        /// <param name="productId">The product identifier.</param>
        private void WriteFailedLoginEventToLogs(string loginId, string encryptedPassword, string enterpriseId, string practiceId, string productId)
        {
            // The encrypted password is not forwarded to the audit log. Only the login id is
            // recorded.
            AuditLog.Context[this.Session.SessionId].ApplicationAccess.LogOnAttemptInvalidLoginIdOrPassword(productId, enterpriseId, practiceId, ++_attemptNumber, loginId, string.Empty);
        }

        /// <summary>
        /// Loads the permission specific to the logged in user to the ISession object.
        /// </summary>
        private void LoadPermissions()
        {
            if (this.Session.User == null)
            {
                throw new System.InvalidOperationException("Permissions cannnot be loaded. The user has not been successfully authenticated.");
            }

            // Load Permissions
            using (IUserSecurityDataAccess da = this.CreateService<IUserSecurityDataAccess>())
            {
                // ToArray enumerates the result while the data access is still open. The
                // permission set is stored on the current User object, so replacing the user
                // discards it.
                var permissions = da.LoadPermissions(this.Session.User.UserId, this.Session.User.PracticeId).ToArray();
                this.Session.User.Permissions = new PermissionSet(permissions);
            }
        }
    }
}
