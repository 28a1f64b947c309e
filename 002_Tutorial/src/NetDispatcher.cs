/*
 * Routes each decoded message body to the callback registered for its message id.
 */
using System.IO;
using System.Collections.Generic;

public class NetDispatcher
{
    public delegate void OnPacket(MemoryStream stream);

    Dictionary<ushort, OnPacket> _packetHandlerMap = new Dictionary<ushort, OnPacket>();

    /// <summary>
    /// Registering an id that already has a handler replaces it, so each id keeps one handler.
    /// </summary>
    public void SetPacketHandler(ushort msgId, OnPacket handler)
    {
        if (_packetHandlerMap.ContainsKey(msgId))
        {
            _packetHandlerMap[msgId] = handler;
        }
        else
        {
            _packetHandlerMap.Add(msgId, handler);
        }
    }

    public void RemovePacketHandler(ushort msgId)
    {
        _packetHandlerMap.Remove(msgId);
    }

    /// <summary>
    /// An id with no entry, or with a null entry, is dropped silently; the handler runs
    /// synchronously on the caller's thread.
    /// </summary>
    public void Dispatch(ushort msgId, MemoryStream s)
    {
        if (_packetHandlerMap.ContainsKey(msgId))
        {
            OnPacket onPacket = _packetHandlerMap[msgId];
            if (onPacket != null)
            {
                onPacket(s);
            }
        }
    }
}
