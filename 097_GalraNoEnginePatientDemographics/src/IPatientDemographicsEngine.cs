/*
 * Declares a WCF service contract through which clients fetch a patient's demographic profile by
 * person identifier.
 */
namespace GalraNo.Engine.PatientDemographics
{
  using System;
  using System.ServiceModel;
  
  using GalraNo.Contract.ClinicalChart;
  using GalraNo.Contract.Persons;
  using GalraNo.Contract.Pharmacies;

  using PatientProfile = GalraNo.Contract.ClinicalChart.PatientDemographics;


  /// <summary>
  /// The Namespace value sets the XML namespace for this contract's messages and metadata.
  /// </summary>
  [ServiceContract(Namespace = "http://www.galrano.com")]
  public interface IPatientDemographicsEngine : GalraNo.iFX.Contract.IService
  {
    #region Get Patient Demographics

    /// <summary>
    /// Returns the ClinicalChart PatientDemographics type, referred to here through the
    /// PatientProfile alias.
    /// </summary>
    [OperationContract]
    PatientProfile Get(Guid personId);

    #endregion
  }
}
