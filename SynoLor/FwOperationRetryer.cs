using System;
using Intel.EVLEVIA.Utils;
using System.Threading;

namespace SynoLor
{
    /// <summary>
    /// Stateless helper that repeats a firmware call while the returned status counts as transient.
    /// </summary>
    public class FwOperationRetryer
    {
        /// <summary>
        /// Calls the fwOperation function up to the number of Retries or until the fwOperation function returns a status that does not allow a Retry.
        /// In the middle puts the current thread to sleep (TimeToWait).
        /// </summary>
        /// <param name="fwOperation">The function we will retry in case it fails returning a status that allows a retry.</param>
        /// <returns>
        /// The status returned from the fwOperation that is ethier an error status that could not be retried within the current parameters or Success.
        /// </returns>
        public static Status RetryIfFail(string operationName, Func<Status> fwOperation, TimeSpan timeToWait, int numOfRetries, ILogger logger)
        {
            // numOfRetries is the total number of attempts, not extra attempts after the first.
            // With 3 there are at most 3 calls and 2 sleeps. With 0 or less the call still runs
            // once.
            int numOfIterations = numOfRetries;
            Status status;
            // The loop always runs at least once, so status is always assigned before the return.
            while (true)
            {
                /*Here we catch all exceptions that could be thrown from the fwOperation under try.
                 * If an exception was thrown we want to do a RetryIfFail so we set the Status to InternalError which is a valid status for retrying*/
                try
                {
                    status = fwOperation();
                }
                catch (Exception ex)
                {
                    // The logger may be null; logging is skipped but the retries still happen.
                    if (logger != null)
                    {
                        logger.Error(ex);
                    }
                    // Exceptions are turned into InternalError, which the switch treats as
                    // retryable, so a throwing call is retried instead of escaping.
                    status = Status.InternalError;
                }

                if (logger != null)
                {
                    // The attempt counter starts at 1. With 3 retries the lines read 1/3, 2/3,
                    // 3/3.
                    logger.Log(LoggingLevel.Debug, "{0} {1}/{2}: {3}", operationName, numOfRetries - numOfIterations + 1, numOfRetries, status);
                }
                if (!StatusRequiresRetry(status))
                {
                    break;
                }

                // The counter is checked after the status test, so a final failing attempt ends
                // the loop without a pointless sleep.
                numOfIterations--;
                if (numOfIterations <= 0)
                {
                    break;
                }

                // The wait only happens between attempts, never after the last one. This blocks
                // the calling thread.
                Thread.Sleep(timeToWait);
            }
            return status;
        }

        /// <summary>
        /// Returns false for statuses that another attempt cannot change. Any status not listed
        /// falls to default and is retried.
        /// </summary>
        private static bool StatusRequiresRetry(Status status)
        {
            switch (status)
            {
                case Status.Success:
                case Status.Expired:
                case Status.InputDataNotExistInFw:
                case Status.MachineDoesNotSupportEvlevia:
                case Status.MaxLimitReached:
                case Status.MeiDllBadFormat:
                case Status.MeiDllFunctionNotFound:
                case Status.MeiDllFwReturnMalformedData:
                case Status.MeiDllInvalidParameter:
                case Status.MeiDllNotFound:
                case Status.UnAuthorizedEvleviaFwUser:
                case Status.UnAuthorizedSystemUser:
                case Status.WsManFeatureNotSupportedByTheFw:
                case Status.WsManInvalidInput:
                    return false;

                case Status.InternalError:
                case Status.MeiDllFwConnectionError:
                case Status.MeiDllFwInternalError:
                case Status.MeiDllFwReturnStatusBlockingComponent:
                case Status.MeiDllFwReturnStatusNotFound:
                case Status.MeiDllFwReturnStatusNotReady:
                case Status.MeiDllInternalError:
                case Status.MeiDllMemoryAllocationError:
                case Status.WsManInternalError:
                case Status.WsManManageabilityError:
                // Unlisted codes such as MachineIsAlreadyConfigured, IsEvleviaInternalError and
                // LmsIsNotInstalled are retried through this default.
                default:
                    return true;
            }
        }
    }
}
