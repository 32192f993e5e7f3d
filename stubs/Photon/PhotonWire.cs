// Stand-in for the Photon client's wire format, for the stand-in server: a message is a kind byte
// (1 operation, 2 operation response, 3 event) and a code byte, then for a response its return code
// (Int16) and debug message, then the parameters; values are tagged with a type byte.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace ExitGames.Client.Photon.LoadBalancing
{
    /// <summary>
    /// This layout is not the SDK's Photon protocol, so it works only with a server that reads and
    /// writes through these same methods.
    /// </summary>
    internal static class PhotonWire
    {
        const byte Operation = 1, Response = 2, Event = 3;

        internal static void WriteOperation(BinaryWriter w, byte operationCode, Dictionary<byte, object> parameters)
        {
            w.Write(Operation);
            w.Write(operationCode);
            WriteValue(w, parameters);
            w.Flush();
        }

        internal static object Read(BinaryReader r)
        {
            byte kind = r.ReadByte();
            byte code = r.ReadByte();
            if (kind == Response)
                return new OperationResponse
                {
                    OperationCode = code, ReturnCode = r.ReadInt16(), DebugMessage = (string) ReadValue(r),
                    Parameters = (Dictionary<byte, object>) ReadValue(r)
                };
            if (kind == Event)
                return new EventData { Code = code, Parameters = (Dictionary<byte, object>) ReadValue(r) };
            throw new IOException("Unknown message kind " + kind);
        }

        // The server's halves: an operation read from a client, a response and an event sent to it.
        internal static byte ReadOperation(BinaryReader r, out Dictionary<byte, object> parameters)
        {
            byte kind = r.ReadByte();
            byte code = r.ReadByte();
            if (kind != Operation)
                throw new IOException("Unknown message kind " + kind);
            parameters = (Dictionary<byte, object>) ReadValue(r);
            return code;
        }

        internal static void WriteResponse(BinaryWriter w, byte operationCode, short returnCode, string debugMessage, Dictionary<byte, object> parameters)
        {
            w.Write(Response);
            w.Write(operationCode);
            w.Write(returnCode);
            WriteValue(w, debugMessage);
            WriteValue(w, parameters);
            w.Flush();
        }

        internal static void WriteEvent(BinaryWriter w, byte eventCode, Dictionary<byte, object> parameters)
        {
            w.Write(Event);
            w.Write(eventCode);
            WriteValue(w, parameters);
            w.Flush();
        }

        // The types that the operations and the game's events carry.
        internal static void WriteValue(BinaryWriter w, object value)
        {
            // Only these types can be sent; any other, such as a long, float or object[], throws
            // ArgumentException, whereas the SDK's serializer also carries those.
            if (value == null) w.Write((byte) 0);
            else if (value is bool) { w.Write((byte) 1); w.Write((bool) value); }
            else if (value is byte) { w.Write((byte) 2); w.Write((byte) value); }
            else if (value is int) { w.Write((byte) 3); w.Write((int) value); }
            else if (value is string) { w.Write((byte) 4); w.Write((string) value); }
            else if (value is byte[])
            {
                var bytes = (byte[]) value;
                w.Write((byte) 5); w.Write(bytes.Length); w.Write(bytes);
            }
            else if (value is string[])
            {
                var strings = (string[]) value;
                w.Write((byte) 6); w.Write(strings.Length);
                foreach (string s in strings) w.Write(s);
            }
            else if (value is Dictionary<byte, object>)
            {
                var parameters = (Dictionary<byte, object>) value;
                w.Write((byte) 7); w.Write(parameters.Count);
                foreach (KeyValuePair<byte, object> p in parameters) { w.Write(p.Key); WriteValue(w, p.Value); }
            }
            else if (value is Hashtable)
            {
                var table = (Hashtable) value;
                w.Write((byte) 8); w.Write(table.Count);
                foreach (DictionaryEntry e in table) { WriteValue(w, e.Key); WriteValue(w, e.Value); }
            }
            else throw new ArgumentException("Can't send a " + value.GetType());
        }

        internal static object ReadValue(BinaryReader r)
        {
            byte type = r.ReadByte();
            switch (type)
            {
                case 0: return null;
                case 1: return r.ReadBoolean();
                case 2: return r.ReadByte();
                case 3: return r.ReadInt32();
                case 4: return r.ReadString();
                case 5: return r.ReadBytes(r.ReadInt32());
                case 6:
                    var strings = new string[r.ReadInt32()];
                    for (int i = 0; i < strings.Length; i++) strings[i] = r.ReadString();
                    return strings;
                case 7:
                    var parameters = new Dictionary<byte, object>();
                    for (int n = r.ReadInt32(); n > 0; n--) { byte key = r.ReadByte(); parameters[key] = ReadValue(r); }
                    return parameters;
                case 8:
                    var table = new Hashtable();
                    for (int n = r.ReadInt32(); n > 0; n--) { object key = ReadValue(r); table[key] = ReadValue(r); }
                    return table;
                default: throw new IOException("Unknown value type " + type);
            }
        }
    }
}
