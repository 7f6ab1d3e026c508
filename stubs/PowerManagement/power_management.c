/*
 * Stand-in for the system's power management as the service calls it through P/Invoke:
 * powrprof.dll IsPwrSuspendAllowed (Intel.EVLEVIA.EnergySaver.Service, WindowsPowerManagement),
 * powrprof.dll SetSuspendState and kernel32.dll SetThreadExecutionState (both
 * Intel.SmallBusinessAdvantage.General.Enrollment, PowerManagement). The dllmaps in those two
 * assemblies' .dll.config files map these three entry points to libPowerManagement.so.
 *
 * The stand-in machine can sleep (IsPwrSuspendAllowed answers true), but it is never suspended:
 * SetSuspendState writes one line to standard error saying a suspend was requested, with its
 * arguments, and succeeds. SetThreadExecutionState keeps the execution state as the real call does
 * and answers the previous one; the state is kept for the whole process (the callers set it from
 * several threads, and only through this one entry point).
 *
 * The C signatures follow the DllImports, not the system's headers: IsPwrSuspendAllowed returns
 * [MarshalAs(UnmanagedType.U1)] bool (1 byte, the system's BOOLEAN); SetSuspendState takes and
 * returns the default bool marshalling (4-byte BOOL); SetThreadExecutionState takes and returns uint.
 */
#include <stdint.h>
#include <stdio.h>

/* EXECUTION_STATE flags. */
#define ES_CONTINUOUS 0x80000000u

/* The state of a process that has set none: continuous, nothing required. */
static uint32_t execution_state = ES_CONTINUOUS;

/* powrprof.dll: BOOLEAN IsPwrSuspendAllowed(void). */
unsigned char IsPwrSuspendAllowed(void)
{
    return 1;
}

/* powrprof.dll: BOOLEAN SetSuspendState(BOOLEAN, BOOLEAN, BOOLEAN), marshalled as BOOL. */
int32_t SetSuspendState(int32_t hibernate, int32_t forceCritical, int32_t disableWakeEvent)
{
    fprintf(stderr, "PowerManagement stand-in: suspend requested (hibernate=%d, forceCritical=%d, disableWakeEvent=%d); this machine is not suspended\n",
            hibernate != 0, forceCritical != 0, disableWakeEvent != 0);
    fflush(stderr);
    return 1;
}

/*
 * kernel32.dll: EXECUTION_STATE SetThreadExecutionState(EXECUTION_STATE). With ES_CONTINUOUS the
 * flags become the kept state; without it the call only resets the idle timers once and the kept
 * state stays. Either way it answers the state before the call.
 */
uint32_t SetThreadExecutionState(uint32_t flags)
{
    if (flags & ES_CONTINUOUS)
        return __atomic_exchange_n(&execution_state, flags, __ATOMIC_SEQ_CST);
    return __atomic_load_n(&execution_state, __ATOMIC_SEQ_CST);
}
