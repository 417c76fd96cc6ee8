/*
 * Describes one table column for building a schema. The constructor sets defaults (nullable,
 * length 255, no key, identity or unique flag) and fills a per-instance map from .NET type names
 * to DbType. GetDbTypeFromDataType looks DataType up in that map. GetFormatedString asks the given
 * IDatabase for the SQL type and wraps it in a bracketed column definition.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace ASRepository
{
    public class ColumnInfo
    {
        /// <summary>
        /// Keys are Type.ToString() results such as "System.Int32" or "System.Byte[]", so DataType
        /// must hold these full type names to be found.
        /// </summary>
        private Dictionary<String, DbType> typeMap = new Dictionary<string, DbType>();

        public ColumnInfo()
        {
            Name = "";
            DataType = "";
            SqlDataType = "";
            AllowNull = true;
            MaxLength = 255;
            AutoIncrement = false;
            Unique = false;
            IsKey = false;
            Default = null;
            Value = null;
            InitTypeMap();
        }

        private void InitTypeMap()
        {
            typeMap[typeof(byte).ToString()] = DbType.Byte;
            typeMap[typeof(sbyte).ToString()] = DbType.SByte;
            typeMap[typeof(short).ToString()] = DbType.Int16;
            typeMap[typeof(ushort).ToString()] = DbType.UInt16;
            typeMap[typeof(int).ToString()] = DbType.Int32;
            typeMap[typeof(uint).ToString()] = DbType.UInt32;
            typeMap[typeof(long).ToString()] = DbType.Int64;
            typeMap[typeof(ulong).ToString()] = DbType.UInt64;
            typeMap[typeof(float).ToString()] = DbType.Single;
            typeMap[typeof(double).ToString()] = DbType.Double;
            typeMap[typeof(decimal).ToString()] = DbType.Decimal;
            typeMap[typeof(bool).ToString()] = DbType.Boolean;
            typeMap[typeof(string).ToString()] = DbType.String;
            typeMap[typeof(char).ToString()] = DbType.StringFixedLength;
            typeMap[typeof(Guid).ToString()] = DbType.Guid;
            typeMap[typeof(DateTime).ToString()] = DbType.DateTime;
            typeMap[typeof(DateTimeOffset).ToString()] = DbType.DateTimeOffset;
            typeMap[typeof(byte[]).ToString()] = DbType.Binary;
        }

        public String Name { get; set; }
        public String DataType { get; set; }
        public String SqlDataType { get; set; }
        public bool AllowNull { get; set; }
        public int MaxLength { get; set; }
        public bool AutoIncrement { get; set; }
        public String Default { get; set; }
        public bool Unique { get; set; }
        public bool IsKey { get; set; }
        public Object Value { get; set; }
        public DbType GetDbTypeFromDataType()
        {
            // The dictionary indexer throws KeyNotFoundException when DataType is not a mapped
            // name, including the empty string the constructor sets.
            return typeMap[DataType];
        }

        public string GetFormatedString(IDatabase db)
        {
            // Default is placed between the parentheses verbatim, and this text is used only when
            // Default is not null.
            string defaultCol = string.Format(" DEFAULT({0})", Default);
            string dataType = db.GetSQLTypeFromColumnInfo(this);
            
            // Example: Name "Id", SQL type "INT", AutoIncrement true, AllowNull false and Default
            // "0" give "[Id] INT IDENTITY(0,1)  NOT NULL DEFAULT(0)"; the double space comes from
            // the trailing blank of the identity text.
            return String.Format("[{0}] {1}{2}{3}{4}{5}", Name, dataType, AutoIncrement ? " IDENTITY(0,1) " : "", AllowNull ? "" : " NOT NULL", Unique ? " UNIQUE" : "", Default != null ? defaultCol : "");
        }
    }
}
