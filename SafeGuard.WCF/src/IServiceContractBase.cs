using System.ServiceModel;

namespace SafeGuard.WCF
{
    /// <summary>
    /// The operations every service of the product offers.
    /// </summary>
    [ServiceContract]
    public interface IServiceContractBase
    {
        /// <summary>
        /// Does nothing; lets a client check that the service answers.
        /// </summary>
        [OperationContract]
        void Ping();
    }
}
