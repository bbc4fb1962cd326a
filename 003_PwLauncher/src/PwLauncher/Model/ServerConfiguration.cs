/*
 * Carries the launcher settings read from a mirror's JSON configuration; the loader overwrites
 * UpdatesUrl with whichever mirror answered.
 */
using System.Collections.Generic;

namespace PwLauncher.Model
{
    public class ServerConfiguration
    {
        public List<string> UpdatesUrls { get; set; }

        public string UpdatesUrl { get; set; }

        public string UpdatesFileName { get; set; }
        public string UpdatesFolder { get; set; }

        public List<string> Sites { get; set; }

        public string Site { get; set; }
    }
}
