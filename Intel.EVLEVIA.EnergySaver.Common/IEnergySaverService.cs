namespace Intel.EVLEVIA.EnergySaver.Common
{
    /// <summary>
    /// The energy saver as the UI reaches it: the weekly wake and sleep schedule.
    /// </summary>
    public interface IEnergySaverService
    {
        /// <summary>
        /// The schedule the service keeps and whether it is configured.
        /// </summary>
        EnergySaverConfiguration Load();

        /// <summary>
        /// The schedule a first setup starts from.
        /// </summary>
        EnergySaverConfiguration LoadDefaults();

        /// <summary>
        /// Saves every day of the schedule; a refusal of the service throws
        /// CommunicationLayerException.
        /// </summary>
        void Save(EnergySaverConfiguration configuration);
    }
}
