/*
 * Entity that ElmahContexto maps to a singular ElmahError table, with ErrorId as key; StatusCode
 * and TimeUtc may be null, the remaining columns are strings.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Infraestrutura.ElmahLog
{
    public class ElmahError
    {
        public string AllXml { get; set; }

        public string Application { get; set; }

        [Key]
        public long ErrorId { get; set; }

        public string Host { get; set; }

        public string Message { get; set; }

        public string Source { get; set; }

        public int? StatusCode { get; set; }

        public DateTime? TimeUtc { get; set; }

        public string Type { get; set; }
    }
}
