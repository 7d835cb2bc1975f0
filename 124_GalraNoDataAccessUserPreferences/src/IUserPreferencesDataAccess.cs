using System.Collections.Generic;
using System.ServiceModel;

namespace GalraNo.DataAccess.UserPreferences
{
    //Data access User preferences.
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IUserPreferencesDataAccess
    {
        [OperationContract]
        bool GetBool(bool defaultValue, string itemName, int userId, bool includePractice);

        [OperationContract]
        int GetInt(int defaultValue, string itemName, int userId, bool includePractice);

        [OperationContract]
        string GetString(string defaultValue, string itemName, int userId, bool includePractice);

        [OperationContract]
        IEnumerable<string> GetValues(string itemName, int userId, bool includePractice);

        [OperationContract]
        void Add(string itemName, string itemValue, int userId, bool includePractice);

        [OperationContract]
        void Update(string itemName, string itemValue, int userId, bool includePractice);

        [OperationContract]
        void Delete(string itemName, int userId, bool includePractice);
    }

}
