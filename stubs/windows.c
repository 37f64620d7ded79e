/* Stand-in for the two Windows calls in Starter.cs, built into libuser32.so and libkernel32.so. */
#include <stdio.h>

int SetProcessDPIAware(void)
{
    return 1;
}

static unsigned int tilstand = 0x80000000;

/* Shows the flags asked for and returns the previous ones, as Windows does. */
unsigned int SetThreadExecutionState(unsigned int flagg)
{
    unsigned int forrige = tilstand;
    fprintf(stderr, "SetThreadExecutionState(0x%08x)\n", flagg);
    tilstand = flagg;
    return forrige;
}
