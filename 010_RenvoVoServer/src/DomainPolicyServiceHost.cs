/*
 * A ServiceHost that first loads the config-file service entry whose name equals the service
 * type's full name, if there is one. It then always adds a WebHttpBinding endpoint for
 * IDomainPolicyRetriever at the first base address.
 */
using System;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.ServiceModel.Configuration;
using GalraNo.iFX.Core;

namespace RenvoVo.Server
{
    public class DomainPolicyServiceHost : ServiceHost
    {
        #region Construct(s)

        public DomainPolicyServiceHost(Type serviceType, params Uri[] baseAddresses)
            : base(serviceType, baseAddresses)
        { }

        #endregion

        #region Override(s)

        #region protected override void ApplyConfiguration()
        protected override void ApplyConfiguration()
        {
            // Any guards the case with no matching entry. Two entries with the same name would
            // make Single throw.
            if (Settings.Services.Any(se => se.Name == Description.ServiceType.FullName))
            {
                ServiceElement serviceSettings =
                    Settings.Services.Single(se => se.Name == Description.ServiceType.FullName);
                LoadConfigurationSection(serviceSettings);
            }

            // At least one base address must be given to the constructor, or BaseAddresses[0]
            // throws. WebHttpBehavior lets the endpoint answer plain HTTP requests.
            AddServiceEndpoint(typeof(IDomainPolicyRetriever),
                new WebHttpBinding(), BaseAddresses[0])
                .Behaviors.Add(new WebHttpBehavior());
        }
        #endregion
        #endregion
    }
}
