/*
 * Declares a contract for types that turn themselves into a byte array and restore themselves from
 * one.
 */
using UnityEngine;

public interface Serializable
{
    byte[] Serialize();
    void Deserialize(byte[] serialized);
}
