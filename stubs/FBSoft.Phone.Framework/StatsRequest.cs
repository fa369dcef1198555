// Stand-in for FBSoft.Phone.Framework's StatsRequest: the stats server is not rebuilt, so BeginSend writes the
// request as one line to standard output.
using System;

namespace FBSoft.Phone.Framework
{
    public class StatsRequest
    {
        public enum RequestType { EXCEPTION, INSTALL, UPDATE, Saves }

        private string line;

        public StatsRequest(object state) { }

        public void SetData(RequestType type, string id, string data) => line = type + " " + id + " " + data;

        public void SetData(RequestType type, string id, string action, string data) => line = type + " " + id + " " + action + " " + data;

        public void BeginSend() => Console.WriteLine("stats: " + line);
    }
}
