// Stand-in only (no host counterpart): the record of what the add-ins asked the CAD host to do
// (menus loaded, processes started, objects written, windows shown). The host runner prints it.
using System;
using System.Collections.Generic;

namespace HostStandIn
{
    public static class HostLog
    {
        public static List<string> Requests { get; } = new List<string>();

        public static void Record(string request)
        {
            Requests.Add(request);
            Console.WriteLine("host: " + request);
        }
    }
}
