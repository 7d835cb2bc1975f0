using System;
using System.ServiceModel;

namespace GalraNo.iFX.Contract
{
    /// <summary>
    /// Base of every service contract: managers, engines and data access services are disposed by their callers.
    /// </summary>
    [ServiceContract(Namespace = "http://www.galrano.example")]
    public interface IService : IDisposable
    {
    }
}
