/*
 * Request body shape for the post action: a recipient, a subject, a comment and a list of
 * attachments, each of which carries an extra Md5 byte array.
 */
using Sector.Notify.Models;
using System.Collections.Generic;

namespace ShareService.Models
{
    public class Attache : Attachment
    {
        public byte[] Md5 { get; set; }
    }

    public class PackageData
    {
        public string EmailTo { get; set; }

        public string Subject { get; set; }

        public string Comment { get; set; }

        public List<Attache> Attaches { get; set; }
    }
}
