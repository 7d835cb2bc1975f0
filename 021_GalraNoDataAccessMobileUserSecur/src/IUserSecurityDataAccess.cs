using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.iFX.Contract;

namespace GalraNo.DataAccess.Mobile.UserSecurity
{
    /// <summary>
    /// User security data access.
    /// </summary>
    [ServiceContract(Namespace = "http://www.vendor.example")]
    public interface IUserSecurityDataAccess : IService
    {
        /// <summary>
        /// Authenticate the particular user.
        /// </summary>
        /// <param name="loginId">login id</param>
        /// <param name="encryptedPassword">encrypted password</param>
        /// <returns>user id</returns>
        [OperationContract]
        int AuthenticateUser(string loginId, string encryptedPassword);

        /// <summary>
        /// Authenticate the particular user within the practice.
        /// </summary>
        /// <param name="loginId">login id</param>
        /// <param name="encryptedPassword">encrypted password</param>
        /// <param name="practiceId">practice id</param>
        /// <returns>user id</returns>
        [OperationContract]
        int AuthenticateUserPractice(string loginId, string encryptedPassword, string practiceId);

        /// <summary>
        /// Load permissions of the particular user and practice.
        /// </summary>
        /// <param name="userId">user id</param>
        /// <param name="practiceId">practice id</param>
        /// <returns>permissions</returns>
        [OperationContract]
        IEnumerable<string> LoadPermissions(int userId, string practiceId);

        /// <summary>
        /// Update the password.
        /// </summary>
        /// <param name="userId">user id</param>
        /// <param name="originalEncyptedPassword">original encrypted password</param>
        /// <param name="updatedEncryptedPassword">updated encrypted password</param>
        [OperationContract]
        void UpdatePassword(int userId, string originalEncyptedPassword, string updatedEncryptedPassword);

        /// <summary>
        /// Validate the select practice.
        /// </summary>
        /// <param name="userId">user id</param>
        /// <param name="practiceId">practice id</param>
        /// <returns>valid practice for the user</returns>
        [OperationContract]
        bool ValidateSelectPractice(int userId, string practiceId);

        /// <summary>
        /// Validate the pin for the particular user.
        /// </summary>
        /// <param name="userId">user id</param>
        /// <param name="pin">pin</param>
        /// <returns>true if valid pin, otherwise false</returns>
        [OperationContract]
        bool ValidatePin(int userId, string pin);

        /// <summary>
        /// Check whether the database connection is alive.
        /// </summary>
        /// <param name="userId">user id</param>
        /// <returns>true or false</returns>
        [OperationContract]
        bool Ping(int userId);
    }
}
