/*
 * Holds the state of one request/response exchange: error codes, the answer stream and caller
 * data. Handler matches the OnPacket shape used by NetDispatcher, so it can receive an answer
 * body. For room-entry and room-change answers it also resets the client's room state when the
 * server reports success.
 */
using System.IO;
using obritia.Game;
using obritia.Common;
using obritia.MessageId;

public class RPCContext
{
    public enum RPCError
    {
        OK = 0,
        TIMEOUT = 1,
        SOCKET_ERROR = 2,
        NoError = OK,
        NO_ERROR = OK,
        NONE = OK,
        None = OK,
        Success = OK,
        NO_ERROR_RESULT = OK,
        RPC_ERROR_RESPONSE = OK,
    }
    private bool _autoReconnect = true;
    public RPCContext()
    {
    }

    public bool AutoReconnect
    {
        get { return _autoReconnect; }
        set { _autoReconnect = value; }
    }
    public RPCError _errorCode;
    public MemoryStream _ans;
    public uint _userErrorCode;
    public bool _reconnected;
    public bool _encrypt;

    public object Data;

    public MessageId _reqId;
    public MessageId _ansId;
    public void Handler(MemoryStream s)
    {
        _errorCode = RPCError.OK;
        _ans = s;

        if (_ansId == MessageId.MESSAGE_ID_ENTER_ROOM_ANS)
        {
            // WriteTo copies the whole underlying buffer regardless of Position, and rewinding the
            // copy lets it be deserialized from the start while _ans is left untouched.
            MemoryStream os = new MemoryStream();
            s.WriteTo(os);
            os.Position = 0;

            EnterRoomAns ans = Network.Instance.Deserialize<EnterRoomAns>(os);
            // On success the room context is always cleared, but objects are destroyed only when
            // the room type is not quick; a successful room change destroys them unconditionally.
            if (ans.errorCode == ErrorCode.ErrorNone)
            { //进房间成功
                //清空房间上下文
                Network.Instance._roomContext.Clear();

                if (ans.type != RoomType.ROOM_TYPE_QUICK)
                { //不是快速开始/准备开始/观战房间/挑战房间,回到了等待房间
                    //清空所有对象
                    ObjectManager.Instance.DestroyAllObjects(true);
                }
            }
        }
        else if (_ansId == MessageId.MESSAGE_ID_CHANGE_ROOM_ANS)
        {
            MemoryStream os = new MemoryStream();
            s.WriteTo(os);
            os.Position = 0;

            ChangeRoomAns ans = Network.Instance.Deserialize<ChangeRoomAns>(os);
            if (ans.ans.errorCode == ErrorCode.ErrorNone)
            { //进房间成功
                //清空房间上下文
                Network.Instance._roomContext.Clear();

                //清空所有对象
                ObjectManager.Instance.DestroyAllObjects(true);
            }
        }
    }

    /// <summary>
    /// Resets the context for reuse. _encrypt becomes true, unlike a new instance where it starts
    /// false, and _reqId and _ansId keep their values.
    /// </summary>
    public void Clear()
    {
        _errorCode = RPCError.OK;
        _ans = null;
        _userErrorCode = 0;
        _reconnected = false;
        _encrypt = true;
        Data = null;
        _autoReconnect = true;
    }

}
