/*
 * Packs one int parent ID into four bytes and reads it back through object-typed static
 * converters.
 */
using System;

namespace CreatorSpace {
public struct AdoptionMagicToken {
    public int ParentId;
    
    /// <summary>
    /// Unboxing throws if the argument is not this struct; the byte order is the machine's, as
    /// BitConverter uses it.
    /// </summary>
    public static byte[] Serialize(object toSerialize) {
       AdoptionMagicToken startData = (AdoptionMagicToken) toSerialize;
       
       byte[] buffer = new byte[sizeof(int)];
       
       byte[] parentIdData = BitConverter.GetBytes(startData.ParentId);
       Array.Copy(parentIdData, 0, buffer, 0, parentIdData.Length);
       
       return buffer;
   }
   
   public static object Deserialize(byte[] bytes) {
       AdoptionMagicToken startData = new AdoptionMagicToken();
       
       startData.ParentId = BitConverter.ToInt32(bytes, 0);
       
       return startData;
   }
}
}
