/*
 * Maps database column type names to .NET types for SQL Server, MySQL and Oracle, and maps value
 * types to their nullable forms. The static constructor creates four dictionaries and fills them
 * once, before any member can run; after that they are only read. GetSqlType picks the dictionary
 * by database kind and returns null for an unknown name or kind, while GetNullable looks up the
 * nullable form of a .NET type and throws when that type is absent.
 */
using System;
using System.Collections.Concurrent;

namespace TorvaLin.Sql.Domains
{
    internal static class TypeMapper
    {
        /// <summary>
        /// Keys are lower-case MySQL type names, with separate entries for the unsigned variants;
        /// lookups compare exactly, so "INT" finds nothing.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Type> mySQLTypes;

        /// <summary>
        /// Keys are upper-case Oracle type names; a lower-case name finds no entry.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Type> oracleTypes;

        /// <summary>
        /// Keys are SQL Server type names, including the literal spellings "varchar(MAX)" and
        /// "nvarchar(MAX)"; a length-bearing name such as "varchar(50)" has no entry.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Type> sqlServerTypes;

        /// <summary>
        /// Maps a .NET type to the type used when a column may hold null; string maps to itself
        /// because a reference type already takes null.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, Type> nullableTypes;

        /// <summary>
        /// Several SQL names share one .NET type, e.g. numeric, decimal, money and smallmoney all
        /// map to decimal.
        /// </summary>
        private static void InitMySQLTypes()
        {
            mySQLTypes.TryAdd("tinyint", typeof(byte));
            mySQLTypes.TryAdd("tinyint unsigned", typeof(sbyte));
            mySQLTypes.TryAdd("bigint", typeof(long));
            mySQLTypes.TryAdd("bigint unsigned", typeof(ulong));
            mySQLTypes.TryAdd("int", typeof(int));
            mySQLTypes.TryAdd("int unsigned", typeof(uint));
            mySQLTypes.TryAdd("smallint", typeof(int));
            mySQLTypes.TryAdd("smallint unsigned", typeof(uint));
            mySQLTypes.TryAdd("smalldatetime", typeof(DateTime));
            mySQLTypes.TryAdd("date", typeof(DateTime));
            mySQLTypes.TryAdd("datetime", typeof(DateTime));
            mySQLTypes.TryAdd("timestamp", typeof(DateTime));
            mySQLTypes.TryAdd("float", typeof(float));
            mySQLTypes.TryAdd("double", typeof(double));
            mySQLTypes.TryAdd("numeric", typeof(decimal));
            mySQLTypes.TryAdd("smallmoney", typeof(decimal));
            mySQLTypes.TryAdd("decimal", typeof(decimal));
            mySQLTypes.TryAdd("money", typeof(decimal));
            mySQLTypes.TryAdd("bit", typeof(bool));
            mySQLTypes.TryAdd("boolean", typeof(bool));
            mySQLTypes.TryAdd("bool", typeof(bool));
            mySQLTypes.TryAdd("char", typeof(string));
            mySQLTypes.TryAdd("varchar", typeof(string));
            mySQLTypes.TryAdd("text", typeof(string));
            mySQLTypes.TryAdd("longtext", typeof(string));
            mySQLTypes.TryAdd("mediumtext", typeof(string));
        }

        private static void InitOracleTypes()
        {
            oracleTypes.TryAdd("CLOB", typeof(string));
            oracleTypes.TryAdd("NCLOB", typeof(string));
            oracleTypes.TryAdd("VARCHAR", typeof(string));
            oracleTypes.TryAdd("NVARCHAR", typeof(string));
            oracleTypes.TryAdd("VARCHAR2", typeof(string));
            oracleTypes.TryAdd("NVARCHAR2", typeof(string));
            oracleTypes.TryAdd("CHAR", typeof(string));
            oracleTypes.TryAdd("NCHAR", typeof(string));
            oracleTypes.TryAdd("DOUBLE PRECISION", typeof(double));
            oracleTypes.TryAdd("INTEGER", typeof(long));
            oracleTypes.TryAdd("DECIMAL", typeof(decimal));
            oracleTypes.TryAdd("FLOAT", typeof(float));
            oracleTypes.TryAdd("DATE", typeof(DateTime));
            oracleTypes.TryAdd("NUMBER", typeof(int));
            oracleTypes.TryAdd("TIMESTAMP", typeof(DateTime));
        }

        /// <summary>
        /// Maps smallint to int rather than short, so a SQL Server smallint column is read as int.
        /// </summary>
        private static void InitSqlServerTypes()
        {
            sqlServerTypes.TryAdd("char", typeof(string));
            sqlServerTypes.TryAdd("nchar", typeof(string));
            sqlServerTypes.TryAdd("varchar", typeof(string));
            sqlServerTypes.TryAdd("varchar(MAX)", typeof(string));
            sqlServerTypes.TryAdd("nvarchar", typeof(string));
            sqlServerTypes.TryAdd("nvarchar(MAX)", typeof(string));
            sqlServerTypes.TryAdd("text", typeof(string));
            sqlServerTypes.TryAdd("ntext", typeof(string));
            sqlServerTypes.TryAdd("int", typeof(int));
            sqlServerTypes.TryAdd("smallint", typeof(int));
            sqlServerTypes.TryAdd("tinyint", typeof(byte));
            sqlServerTypes.TryAdd("bigint", typeof(long));
            sqlServerTypes.TryAdd("float", typeof(float));
            sqlServerTypes.TryAdd("numeric", typeof(decimal));
            sqlServerTypes.TryAdd("decimal", typeof(decimal));
            sqlServerTypes.TryAdd("money", typeof(decimal));
            sqlServerTypes.TryAdd("real", typeof(float));
            sqlServerTypes.TryAdd("bit", typeof(bool));
            sqlServerTypes.TryAdd("datetime", typeof(DateTime));
        }

        /// <summary>
        /// Covers the numeric types, bool, DateTime and TimeSpan, plus string; any other type, such
        /// as Guid, is not a key.
        /// </summary>
        private static void InitNullableTypes()
        {
            nullableTypes.TryAdd(typeof(string), typeof(string));
            nullableTypes.TryAdd(typeof(float), typeof(float?));
            nullableTypes.TryAdd(typeof(double), typeof(double?));
            nullableTypes.TryAdd(typeof(decimal), typeof(decimal?));
            nullableTypes.TryAdd(typeof(float), typeof(float?));
            nullableTypes.TryAdd(typeof(double), typeof(double?));
            nullableTypes.TryAdd(typeof(decimal), typeof(decimal?));
            nullableTypes.TryAdd(typeof(int), typeof(int?));
            nullableTypes.TryAdd(typeof(short), typeof(short?));
            nullableTypes.TryAdd(typeof(int), typeof(int?));
            nullableTypes.TryAdd(typeof(long), typeof(long?));
            nullableTypes.TryAdd(typeof(uint), typeof(uint?));
            nullableTypes.TryAdd(typeof(ushort), typeof(ushort?));
            nullableTypes.TryAdd(typeof(uint), typeof(uint?));
            nullableTypes.TryAdd(typeof(ulong), typeof(ulong?));
            nullableTypes.TryAdd(typeof(long), typeof(long?));
            nullableTypes.TryAdd(typeof(ulong), typeof(ulong?));
            nullableTypes.TryAdd(typeof(byte), typeof(byte?));
            nullableTypes.TryAdd(typeof(sbyte), typeof(sbyte?));
            nullableTypes.TryAdd(typeof(short), typeof(short?));
            nullableTypes.TryAdd(typeof(ushort), typeof(ushort?));
            nullableTypes.TryAdd(typeof(TimeSpan), typeof(TimeSpan?));
            nullableTypes.TryAdd(typeof(DateTime), typeof(DateTime?));
            nullableTypes.TryAdd(typeof(bool), typeof(bool?));
        }

        /// <summary>
        /// Uses the indexer, so a type not added in InitNullableTypes throws KeyNotFoundException
        /// rather than returning null; e.g. typeof(int) gives typeof(int?).
        /// </summary>
        public static Type GetNullable(Type type)
        {
            return nullableTypes[type];
        }

        /// <summary>
        /// Each dictionary must be created before the Init methods run, because they add straight
        /// into the static fields; the runtime runs this once, before the class is first used.
        /// </summary>
        static TypeMapper()
        {
            mySQLTypes = new ConcurrentDictionary<string, Type>();
            oracleTypes = new ConcurrentDictionary<string, Type>();
            sqlServerTypes = new ConcurrentDictionary<string, Type>();
            nullableTypes = new ConcurrentDictionary<Type, Type>();
            InitSqlServerTypes();
            InitOracleTypes();
            InitMySQLTypes();
            InitNullableTypes();
        }

        /// <summary>
        /// Looks up the exact type name in the dictionary for dbType, e.g. ("int unsigned", MySQL)
        /// gives uint and ("INT", SqlServer) gives null; a DataBaseType with no case here also
        /// gives null.
        /// </summary>
        public static Type GetSqlType(string type, DataBaseType dbType)
        {
            switch (dbType)
            {
                case DataBaseType.SqlServer:
                    // ContainsKey runs before the indexer so that an unknown name yields null
                    // instead of throwing.
                    if (!sqlServerTypes.ContainsKey(type))
                        return null;
                    return sqlServerTypes[type];

                case DataBaseType.MySQL:
                    if (!mySQLTypes.ContainsKey(type))
                        return null;
                    return mySQLTypes[type];

                case DataBaseType.Oracle:
                    if (!oracleTypes.ContainsKey(type))
                        return null;
                    return oracleTypes[type];

            }
            return null;
        }
    }
}
