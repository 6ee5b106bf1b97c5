/*
 * Holds a decoded content key and its optional key ID.
 */
using System;

namespace Alsavex.WebApi.Security
{
  internal class KeyMaterial
  {
    public Guid? KeyId { get; set; }
    public byte[] ContentKey { get; set; }
  }
}
