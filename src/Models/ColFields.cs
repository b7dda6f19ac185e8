/*
 * Carries one field definition as plain settable properties with no logic or checks; CreateDate
 * and UpdateDate are nullable, so either may be unset.
 */
using System;

namespace MySystem.Models
{
    public class ColFields
    {
        public int Id { get; set; }
        public int Sort { get; set; }
        public int QueryCount { get; set; }
        public int Status { get; set; }
        public DateTime? CreateDate { get; set; }
        public DateTime? UpdateDate { get; set; }
        public string SeoTitle { get; set; }
        public string SeoKeyword { get; set; }
        public string SeoDescription { get; set; }
        /// <summary>
        /// These three settings are unsigned 64-bit numbers rather than bool, so nothing here
        /// limits them to 0 or 1.
        /// </summary>
        public ulong IsRequired { get; set; }
        public ulong IsQuery { get; set; }
        public ulong IsAdmin { get; set; }
        public string FieldSelectValues { get; set; }
        public string FieldCheck { get; set; }
        public string FieldName { get; set; }
        public int FieldType { get; set; }
        public int ColId { get; set; }
        public string FieldTag { get; set; }
    }
}
