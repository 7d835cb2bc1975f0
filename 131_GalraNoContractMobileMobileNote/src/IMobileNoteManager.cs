/*
 * WCF contract whose single operation accepts a mobile note save request and returns a
 * PatientDocument.
 */
using GalraNo.Contract.ElectronicContentLib;
using GalraNo.iFX.Contract;
using System.ServiceModel;

namespace GalraNo.Contract.Mobile.MobileNote
{
    [ServiceContract(Namespace = "http://www.galrano.com")]
    public interface IMobileNoteManager : IService
    {
        [OperationContract]
        PatientDocument SaveMobileNote(MobileNoteSaveRequest mobileNoteSaveRequest);
    }
}
