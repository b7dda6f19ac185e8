/*
 * Holds a Contents string, a nullable CreateDate and a CreateMan string, with no behaviour.
 */
using System;

namespace MySystem.CashModels
{
    public class SysLog
    {
        public int Id { get; set; }
        public string Contents { get; set; }

        public DateTime? CreateDate { get; set; }
        public string CreateMan { get; set; }
    }
}
