/*
 * Describes one activity entry with an effective start and end date, a condition string, a product
 * name and type, and a delay in days. No rule here checks that the start date comes before the end
 * date.
 */
using System;


namespace MySystem.Models
{
    public class PullNewAct
    {
        #region  Basic Attribute

        public int Id { get; set; }//Id
        public int Sort { get; set; }//Sort
        public int QueryCount { get; set; }//QueryCount
        public int Status { get; set; }//Status
        public int Version { get; set; }//Version
        public DateTime? CreateDate { get; set; }//CreateDate
        public DateTime? UpdateDate { get; set; }//UpdateDate
        public string CreateMan { get; set; }//CreateMan
        public string UpdateMan { get; set; }//UpdateMan
        public string SeoTitle { get; set; }//SeoTitle
        public string SeoKeyword { get; set; }//SeoKeyword
        public string SeoDescription { get; set; }//SeoDescription
        public string Remark { get; set; }//Remark
        public DateTime? ActEffectEndDate { get; set; }//ActEffectEndDate
        public DateTime? ActEffectStartDate { get; set; }//ActEffectStartDate
        /// <summary>
        /// ActStdCond is free text, and any structure in it is up to the code that reads it.
        /// </summary>
        public string ActStdCond { get; set; }//ActStdCond
        public string ProductName { get; set; }//ProductName
        public int ProductType { get; set; }//ProductType
        /// <summary>
        /// SnDelayDay is an int day count with no range check, so a negative value is stored as
        /// given.
        /// </summary>
        public int SnDelayDay { get; set; }//SnDelayDay
        #endregion
    }
}
