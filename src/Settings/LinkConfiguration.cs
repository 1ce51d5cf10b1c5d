/*
 * Holds the notify service URLs from configuration and joins them into one comma-separated string
 * that names a health check.
 */
using System;
using System.Collections.Generic;

namespace ShareService.Settings
{
    public class LinkConfiguration
    {
        public List<string> NotifyService { get; set; }

        public string PrintUrlsNotify()
        {
            return String.Join(",", NotifyService);
        }
    }
}
