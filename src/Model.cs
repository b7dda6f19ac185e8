/*
 * Declares plain data holders with auto-properties and no behavior of their own: settings, an
 * account/name/amount triple, a brand record with field mappings, a table schema with its columns,
 * an error record and a job message. The only links between types are list properties:
 * Brand.FieldRelation holds FieldRelationTable items and DbScheme.Columns holds DbColumn items. No
 * constructors set defaults, so lists and strings stay null until assigned.
 */
using System;
using System.Collections.Generic;

namespace MySystem{
    /// <summary>
    /// Every value here is an unparsed, unvalidated string, so a missing entry stays null.
    /// </summary>
    public class Setting
    {
        public string AppKey { get; set; }
        public string AppId { get; set; }
        public string CheckUrl { get; set; }
        public string WebServiceUrl{ get; set; }
        public string ConnectionStrings { get; set; }

        public string Host { get; set; }

        public string Database { get; set; }
        /// <summary>
        /// OSS key
        /// </summary>
        public string OSSKey { get; set; }
        /// <summary>
        /// OSS secret
        /// </summary>
        public string OSSSecret { get; set; }
        /// <summary>
        /// OSS EndPoint
        /// </summary>
        public string OSSEndpoint { get; set; }
        /// <summary>
        /// OSS Bucket Name
        /// </summary>
        public string OSSBucketName { get; set; }
    }

    public class RoyaltyParameters
    {
        public string Account { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Amount is kept as text; nothing in this class converts or checks it as a number.
        /// </summary>
        public string Amount { get; set; }
    }

    public class Brand
    {

        public int Id { get; set; }
        public string QueueName { get; set; }

        /// <summary>
        /// Null until a caller assigns a list; each item pairs a source field name with a target
        /// field name and target type text.
        /// </summary>
        public List<FieldRelationTable> FieldRelation { get; set; }

        public string TargetTableName { get; set; }

        public int DataType { get; set; }

        public string ReqType { get; set; }

        public string Url { get; set; }

        public string ReqParam { get; set; }

        public string FtpUserName { get; set; }

        public string FtpPassword { get; set; }

        public string CheckKey { get; set; }

        public bool IsCheck { get; set; }

    }

    /// <summary>
    /// The target type is held as a string, so no type check happens when a mapping is built.
    /// </summary>
    public class FieldRelationTable {

        public string SourceFieldName { get; set; }

        public string TargetFieldName { get; set; }

        public string TargetFieldType { get; set; } 
    }


    public class DbScheme
    {
        public int TableId { get; set; }
        public string TableEnName { get; set; }
        public string TableName { get; set; }
        /// <summary>
        /// Flag-like values here and in DbColumn are ulong rather than bool, so readers compare
        /// numbers, and the default is 0.
        /// </summary>
        public ulong IsTask { get; set; }
        public List<DbColumn> Columns { get; set; }
    }

    /// <summary>
    /// TableId is the only value that can match a column to a DbScheme, and nothing here makes it
    /// agree with the schema whose list holds the column.
    /// </summary>
    public class DbColumn
    {
        public int Id { get; set; }
        public int DatabaseId { get; set; }
        public int TableId { get; set; }
        public string ColumnName { get; set; }
        public string ColumnEnName { get; set; }
        public string ColumnType { get; set; }
        public string ColumnLength { get; set; }
        public string Control { get; set; }
        public string Col { get; set; }
        public string ColList { get; set; }
        public ulong ShowTitle { get; set; }
        public ulong ShowQuery { get; set; }
        public ulong ShowEdit { get; set; }
        public string DataRule { get; set; }
        public string TabName { get; set; }
        public string PicRuleNote { get; set; }
        public ulong IsPrimaryKey { get; set; }
        public ulong IsExcel { get; set; }
        public ulong CheckRepeat { get; set; }
        public string RelationData { get; set; }
        public int Status { get; set; }
        /// <summary>
        /// 外联表
        /// </summary>
        public int LinkTableId { get; set; }
        /// <summary>
        /// 外联字段
        /// </summary>
        public int LinkColumnId { get; set; }

        public ulong IsTask { get; set; }

    }


    public class ErrorMsg
    {
        public DateTime Time { get; set; }
        public string ErrorContent { get; set; }
        /// <summary>
        /// Typed as object, so any value, including null, can travel with the message.
        /// </summary>
        public object Obj { get; set; }
    }

    public class JobMqMsg
    {
        public int Id { get; set; }

        public int Status { get; set; }

        public string Msg { get; set; }

        public string Note { get; set; }

        public string OrderString { get; set; }

        /// <summary>
        /// StartId and FinishId are independent ints; no check keeps StartId at or below FinishId.
        /// </summary>
        public int StartId { get; set; }

        public int FinishId { get; set; }
    }
}
