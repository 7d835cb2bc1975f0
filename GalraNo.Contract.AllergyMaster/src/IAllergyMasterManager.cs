using System.Collections.Generic;
using System.ServiceModel;
using GalraNo.iFX.Contract;

namespace GalraNo.Contract.AllergyMaster
{
    /// <summary>
    /// Looks up the allergy master for the mobile clients.
    /// </summary>
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IAllergyMasterManager : IService
    {
        /// <summary>
        /// Drug allergies and non-drug allergies whose description starts with (or, when startWith
        /// is false, contains) the search phrase.
        /// </summary>
        [OperationContract]
        IEnumerable<AllergyMaster> Search(string searchPhrase, bool startWith);

        /// <summary>
        /// The base ingredients of a drug allergy.
        /// </summary>
        [OperationContract]
        IEnumerable<AllergyMaster> GetBaseIngredients(AllergyMaster allergyMaster);
    }
}
