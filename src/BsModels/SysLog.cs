using System;

namespace MySystem.BsModels
{
    /// <summary>
    /// Operation log entry; only text, time and author are recorded.
    /// </summary>
    public class SysLog
    {
        public int Id { get; set; }

        public string Contents { get; set; }

        public DateTime? CreateDate { get; set; }

        public string CreateMan { get; set; }
    }
}
