/*
 * Stand-in for the one Windows API call the site makes: QueryPerformanceCounter from Kernel32.dll
 * (ResetPassword.aspx.cs times its page with it). Mono's own config sends Kernel32.dll calls to the
 * process itself, so tools/services.sh builds this as bin/libkernel32.so and preloads it into the site's
 * process. The counter is the monotonic clock in 100-ns ticks.
 */
#include <stdint.h>
#include <time.h>

int QueryPerformanceCounter(int64_t *ticks)
{
    struct timespec now;
    clock_gettime(CLOCK_MONOTONIC, &now);
    *ticks = (int64_t)now.tv_sec * 10000000 + now.tv_nsec / 100;
    return 1;
}
