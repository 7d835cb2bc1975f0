/*
 * Declares the service contract for reading, writing and removing a user's named preference items,
 * with each operation exposed under the contract namespace. Every operation is scoped by userId
 * and is narrowed to the current practice when includePractice is true.
 */
using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.iFX.Contract;

namespace GalraNo.DataAccess.UserPreferences
{
    //Data access User preferences. includePractice defaults to false: the item is the user's, whatever the practice.
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IUserPreferencesDataAccess : IService
    {
        [OperationContract]
        bool GetBool(bool defaultValue, string itemName, int userId, bool includePractice = false);

        /// <summary>
        /// GetInt, GetValues, Add and Delete declare includePractice with no default, so callers
        /// must always pass it.
        /// </summary>
        [OperationContract]
        int GetInt(int defaultValue, string itemName, int userId, bool includePractice);

        [OperationContract]
        string GetString(string defaultValue, string itemName, int userId, bool includePractice = false);

        [OperationContract]
        IEnumerable<string> GetValues(string itemName, int userId, bool includePractice);

        [OperationContract]
        void Add(string itemName, string itemValue, int userId, bool includePractice);

        [OperationContract]
        void Update(string itemName, string itemValue, int userId, bool includePractice = false);

        [OperationContract]
        void Delete(string itemName, int userId, bool includePractice);
    }

}
