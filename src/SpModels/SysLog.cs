using System;

namespace MySystem.SpModels
{
    /// <summary>
    /// SysLog
    /// </summary>
    public class SysLog {

		/// <summary>Id</summary>
		public int Id { get; set; }

		/// <summary>Contents</summary>
		public string Contents { get; set; }

		/// <summary>CreateDate</summary>
		public DateTime? CreateDate { get; set; }

		/// <summary>CreateMan</summary>
		public string CreateMan { get; set; }


    }
}
