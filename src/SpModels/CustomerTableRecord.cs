using System;

namespace MySystem.SpModels
{
    /// <summary>
    /// Records a dynamically added table by name. It has no key property, and both dates are
    /// nullable.
    /// </summary>
    public class CustomerTableRecord
    {

        /// <summary>
        /// TableEnName
        ///</summary>
        public string TableEnName { get; set; }

        /// <summary>
        /// CreateDate
        ///</summary>
        public DateTime? CreateDate { get; set; }

        /// <summary>
        /// AddTableDate
        ///</summary>
        public DateTime? AddTableDate { get; set; }

 
    }
}
