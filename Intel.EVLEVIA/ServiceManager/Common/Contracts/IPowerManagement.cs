using System;




using System.Runtime.InteropServices;

using Intel.EVLEVIA.Utils;



namespace Intel.EVLEVIA.ServiceManager.Common.Contracts

{
    /// <summary>

    /// Specifies the interface of a system power management

    /// </summary>    

    public interface IPowerManagement

    {
        /// <summary>

        /// Suspends the system after the given number of seconds has elapsed

        /// </summary>

        /// <param name="secondsToSleepAfter">seconds to defer sleep mode </param>

        /// <param name="forceCritical">if true the system sleeps even when an application or the user is active</param>

        void Suspend(UInt64 secondsToSleepAfter, bool forceCritical);



        /// <summary>

        /// Deferes the suspend state

        /// </summary>        

        void DeferUnattendedIdleTimer();

        /// <param name="app">Specifies the application requesting the mode</param>

        /// <param name="required">Specifies a value indicating whether the system is required</param>

        void SetSystemRequiredMode(Guid app, bool required);

        /// <summary>
        /// Drops every request that keeps the system awake, as at an unconfigure.
        /// </summary>
        void ForceRevertPowerSchemeSettings();

    }

}
