/*
 * Declares paired get and set methods for three values: a byte array payload, the Type that
 * payload describes, and a long version number.
 */
using System;

namespace App.IndexManagement
{
  internal interface IVersionedPayload
  {
    [System.Runtime.CompilerServices.SpecialName]
    byte[] GetData();
    [System.Runtime.CompilerServices.SpecialName]
    void SetData(byte[] data);

    [System.Runtime.CompilerServices.SpecialName]
    Type GetPayloadType();
    [System.Runtime.CompilerServices.SpecialName]
    void SetPayloadType(Type payloadType);

    [System.Runtime.CompilerServices.SpecialName]
    long GetVersion();
    [System.Runtime.CompilerServices.SpecialName]
    void SetVersion(long version);
  }
}
