/*
 * Holds one log entry: an int id, free-text contents, an optional date and the creating user's
 * name.
 */
using System;

#nullable disable

namespace MySystem.Models
{
    public partial class SysLog
    {
        public int Id { get; set; }
        public string Contents { get; set; }
        public DateTime? CreateDate { get; set; }
        public string CreateMan { get; set; }
    }
}
