// Stands in for the Windows kernel32.dll calls of HighStopwatch: the performance counter is the
// system's monotonic clock in nanoseconds.
#include <time.h>

extern "C" int QueryPerformanceCounter(long long* count)
{
	struct timespec ts;
	if (clock_gettime(CLOCK_MONOTONIC, &ts) != 0)
	{
		return 0;
	}
	*count = (long long)ts.tv_sec * 1000000000LL + ts.tv_nsec;
	return 1;
}

extern "C" int QueryPerformanceFrequency(long long* frequency)
{
	*frequency = 1000000000LL;
	return 1;
}
