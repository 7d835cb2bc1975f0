using System;
using System.ServiceModel;
using GalraNo.iFX.Contract;

namespace GalraNo.Contract.Mobile.UserSecurity
{
    /// <summary>
    /// Sign-in of the mobile client: the session named by the SessionHeader is signed in by Login
    /// and out by Logout.
    /// </summary>
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IUserSecurityManager : IService
    {
        /// <summary>Signs in within a practice; false for unknown credentials, no group in the practice, an expired password or a deactivated user.</summary>
        [OperationContract(Name = "LoginUserPractice")]
        bool Login(string loginId, string encryptedPassword, string enterpriseId, string practiceId, Guid locationId, Guid providerId, string timeZone);

        /// <summary>Signs in with no practice selected; false for unknown credentials.</summary>
        [OperationContract]
        bool Login(string loginId, string encryptedPassword);

        /// <summary>Selects enterprise, practice, location and provider for the signed-in user; a practice the user lacks is refused.</summary>
        [OperationContract]
        bool SelectSettings(string enterpriseId, string practiceId, Guid locationId, Guid providerId, string timeZone);

        [OperationContract]
        void Logout();

        /// <summary>Refused when the original password is not the stored one.</summary>
        [OperationContract]
        void UpdatePassword(string originalEncryptedPassword, string updatedEncryptedPassword);

        /// <summary>Keeps the session from expiring.</summary>
        [OperationContract]
        void KeepAlive();

        [OperationContract]
        bool ValidatePin(string encryptedPin);

        /// <summary>True while the database answers for the signed-in user.</summary>
        [OperationContract]
        bool Ping();
    }
}
