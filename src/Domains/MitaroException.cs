/*
 * Exception carrying a message, raised for example by MethodVisitor on unsupported methods.
 */
using System;

namespace TorvaLin.Sql.Domains
{
    /// <summary>
    /// 数据异常模块
    /// </summary>
    public class MitaroException : Exception
    {
        public MitaroException(string message) : base(message)
        {
        }
    }
}
