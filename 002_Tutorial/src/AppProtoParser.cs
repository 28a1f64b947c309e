/*
 * Turns a framed byte stream into message bodies. Each frame has a 12-byte header (length,
 * sequence, message id, room number, checksum), with every field big-endian, followed by a body.
 * Do(NetworkStream) is a resumable state machine: phase_ and offset_ survive between calls, so a
 * read that stops partway through a field returns null and the next call continues from the same
 * byte. Do(byte[]) decodes one whole frame already held in memory. Both methods fill the same
 * header fields, and the getters expose them.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

public class AppProtoParser
{
    /// <summary>
    /// Phases run in declared order, one per header field and then the body; after a body is
    /// returned the parser wraps back to LENGTH.
    /// </summary>
    enum ParsePhase
    {
        LENGTH = 0,
        SEQ = 1,
        MSGID = 2,
        ROOMNO = 3,
        CHECKSUM = 4,
        BODY = 5,
    }

    //格式: 长度(2字节)  序列号(2字节,uint16,保护socket的多路复用) 消息ID(2字节) 房间号(2字节) CheckSum(4字节) 消息体
    //长度包括长度这2字节,也就是说最小值为12

    ParsePhase phase_ = ParsePhase.LENGTH;

    /// <summary>
    /// Header values of the last frame decoded. len_ is the whole frame size, including its own two
    /// bytes, with the 0x4000 flag bit removed.
    /// </summary>
    ushort len_ = 0;
    ushort seq_ = 0;
    ushort msgId_ = 0;
    ushort roomNo_ = 0;

    //已读取的字节数
    ushort offset_ = 0;

    //从socket读出来的数据
    byte[] recvBuf_ = new byte[16384];

    public ushort GetMsgId() { return msgId_; }
    public ushort GetRoomNo() { return roomNo_; }
    public ushort GetSeq() { return seq_; }

    /// <summary>
    /// Each Read asks only for the bytes still missing from the current field, so it never consumes
    /// part of the next frame. Returns null when more data is needed, when Read yields no bytes, or
    /// when the length is under 12. Returns an empty stream for a header-only frame, and otherwise
    /// a stream holding the body.
    /// </summary>
    public MemoryStream Do(NetworkStream s)
    {
        //read length
        if (phase_ == ParsePhase.LENGTH)
        {
            // offset_ counts bytes of the current field only, and each field is decoded from index
            // 0 of recvBuf_, so the buffer is reused field by field.
            int nbytes = s.Read(recvBuf_, offset_, 2 - offset_);
            if (nbytes <= 0)
            {
                return null;
            }
            offset_ += (ushort)nbytes;
            if (offset_ < 2)
            {
                DebugConsole.Log(string.Format("AppProtoParser: need more bytes (pahse:{0})", phase_));
                return null;
            }
            // ToInt16 followed by NetworkToHostOrder reads the two bytes as big-endian; for
            // example, bytes 0x40 0x14 give 0x4014, and removing the flag leaves a length of 20.
            len_ = (ushort)IPAddress.NetworkToHostOrder(BitConverter.ToInt16(recvBuf_, 0));
            if ((len_ & 0x4000) > 0)
            {
                //长度超过16383时会拆包.长度未到16k时,此位为0,拆包时则设为1.
                len_ -= 0x4000;
            }

            offset_ = 0;
            phase_ = ParsePhase.SEQ;
        }

        //read seq
        if (phase_ == ParsePhase.SEQ)
        {
            int nbytes = s.Read(recvBuf_, offset_, 2 - offset_);
            if (nbytes <= 0)
            {
                return null;
            }
            offset_ += (ushort)nbytes;
            if (offset_ < 2)
            {
                DebugConsole.Log(string.Format("AppProtoParser: need more bytes (pahse:{0})", phase_));
                return null;
            }
            seq_ = (ushort)IPAddress.NetworkToHostOrder(BitConverter.ToInt16(recvBuf_, 0));

            offset_ = 0;
            phase_ = ParsePhase.MSGID;
        }

        //read msgid
        if (phase_ == ParsePhase.MSGID)
        {
            int nbytes = s.Read(recvBuf_, offset_, 2 - offset_);
            if (nbytes <= 0)
            {
                return null;
            }
            offset_ += (ushort)nbytes;
            if (offset_ < 2)
            {
                DebugConsole.Log(string.Format("AppProtoParser: need more bytes (pahse:{0})", phase_));
                return null;
            }
            msgId_ = (ushort)IPAddress.NetworkToHostOrder(BitConverter.ToInt16(recvBuf_, 0));

            offset_ = 0;
            phase_ = ParsePhase.ROOMNO;
        }

        //read roomno
        if (phase_ == ParsePhase.ROOMNO)
        {
            int nbytes = s.Read(recvBuf_, offset_, 2 - offset_);
            if (nbytes <= 0)
            {
                return null;
            }
            offset_ += (ushort)nbytes;
            if (offset_ < 2)
            {
                DebugConsole.Log(string.Format("AppProtoParser: need more bytes (pahse:{0})", phase_));
                return null;
            }
            roomNo_ = (ushort)IPAddress.NetworkToHostOrder(BitConverter.ToInt16(recvBuf_, 0));

            offset_ = 0;
            phase_ = ParsePhase.CHECKSUM;
        }

        //read checksum
        if (phase_ == ParsePhase.CHECKSUM)
        {
            int nbytes = s.Read(recvBuf_, offset_, 4 - offset_);
            if (nbytes <= 0)
            {
                return null;
            }
            offset_ += (ushort)nbytes;
            if (offset_ < 4)
            {
                DebugConsole.Log(string.Format("AppProtoParser: need more bytes (pahse:{0})", phase_));
                return null;
            }

            // The four checksum bytes are read but not kept; only the phase moves on.
            offset_ = 0;
            phase_ = ParsePhase.BODY;//先不读body
        }

        if (phase_ == ParsePhase.BODY)
        {
            // The header takes 12 bytes (2+2+2+2+4) of len_, so a length of 20 leaves an 8-byte
            // body.
            int expectNumBytes = len_ - 8 - 4; //body size

            if (expectNumBytes < 0)
            {
                return null;
            }
            else if (expectNumBytes == 0)
            { //protocols like HB
                offset_ = 0;
                phase_ = ParsePhase.LENGTH;
                // Returning a fresh empty stream rather than null tells the caller that a complete
                // frame arrived.
                return new MemoryStream();
            }

            int nbytes = s.Read(recvBuf_, offset_, expectNumBytes - offset_);
            if (nbytes <= 0)
            {
                return null;
            }

            offset_ += (ushort)nbytes;
            if (offset_ < expectNumBytes)
            {
                DebugConsole.Log(string.Format("AppProtoParser: need more bytes (pahse:{0})", phase_));
                return null;
            }

            // The body is copied out so recvBuf_ can be reused; Write leaves Position at the end,
            // so a reader must rewind or copy the stream first.
            MemoryStream ms = new MemoryStream();
            ms.Write(recvBuf_, 0, expectNumBytes);

            offset_ = 0;
            phase_ = ParsePhase.LENGTH;
            return ms;
        }

        return null;
    }

    /// <summary>
    /// Parses a frame at the start of buffer in one pass without touching phase_. It overwrites
    /// offset_ and the header fields, so it must not run while a stream parse is partway through.
    /// </summary>
    public MemoryStream Do(byte[] buffer)
    {
        len_ = (ushort)IPAddress.NetworkToHostOrder(BitConverter.ToInt16(buffer, 0));
        offset_ = 2;

        // Masking with 0x3FFF keeps the low 14 bits, so 0x4014 becomes 20.
        len_ &= 0x3FFF;

        if (len_ > buffer.Length)
        {
            return null;
        }

        seq_ = (ushort)IPAddress.NetworkToHostOrder(BitConverter.ToInt16(buffer, offset_));
        offset_ += 2;

        msgId_ = (ushort)IPAddress.NetworkToHostOrder(BitConverter.ToInt16(buffer, offset_));
        offset_ += 2;

        roomNo_ = (ushort)IPAddress.NetworkToHostOrder(BitConverter.ToInt16(buffer, offset_));
        offset_ += 2;

        offset_ += 4;//跳过checksum

        // offset_ is 12 here, the header size, so expectNumBytes is the body length.
        int expectNumBytes = len_ - offset_;
        if (expectNumBytes < 0)
        {
            return null;
        }

        MemoryStream ms = new MemoryStream();
        ms.Write(buffer, offset_, expectNumBytes);

        offset_ = 0;
        return ms;
    }
}
