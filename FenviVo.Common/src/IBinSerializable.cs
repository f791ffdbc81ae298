/*
 * Contract for types turned into bytes and read back from an array offset.
 */
using System;

namespace FenviVo.Common
{
    public interface IBinSerializable
    {
        Int32 MinSerializedLength { get; }
        byte[] Serialize();
        Int32 DeSerialize(byte[] arr, Int32 offset);
    }
}
