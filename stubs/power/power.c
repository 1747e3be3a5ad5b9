/*
 * Stand-in for the one kernel32.dll function the program calls, SetThreadExecutionState,
 * which Mono on Linux does not have: the program's App.config maps it here (dllmap).
 * There is no power manager to tell, so it keeps the flags and returns the previous ones,
 * as the Windows call does.
 */
static unsigned int state = 0x80000000u; /* ES_CONTINUOUS */

unsigned int SetThreadExecutionState(unsigned int flags)
{
    unsigned int previous = state;
    state = flags;
    return previous;
}
