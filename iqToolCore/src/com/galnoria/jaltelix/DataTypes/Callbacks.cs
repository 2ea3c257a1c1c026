/*
 * Declares a handler for an error code and message, and a one-value conversion.
 */
using System;
using System.Linq;

namespace com.galnoria.jaltelix.DataTypes
{
    public delegate void ErrRspHandler(UInt16 errorCode, string errorMessage);
    public delegate T2 Conversion<T1, T2>(T1 from);
}
