/*
 * A process-wide string-to-int map, null until some code assigns it.
 */
using System.Collections.Generic;

static class SharedCounters
{
    public static Dictionary<string, int> Counters;
}
