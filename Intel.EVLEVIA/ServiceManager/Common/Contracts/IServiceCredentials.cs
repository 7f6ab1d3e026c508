using Intel.EVLEVIA.ServiceManager.Common;



namespace Intel.EVLEVIA.ServiceManager.Common.Contracts

{
    /// <summary>

    /// Specifies the interface of the service state

    /// </summary>

    public interface IServiceCredentials

    {

        /// <summary>

        /// Gets the service credentials

        /// </summary>

        ServiceCredentials Credentials { get; }

        /// <summary>

        /// Gets a value indicating whether the service is configured

        /// </summary>

        bool ServiceConfigured { get; }

    }

}
