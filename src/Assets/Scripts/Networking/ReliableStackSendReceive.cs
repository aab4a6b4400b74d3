/*
 * Gives each connection reliable, ordered delivery using a 256-slot ring on each side. The sender
 * stamps each message's last byte with its slot index and keeps a copy. update resends any copy
 * that stays unconfirmed too long, and confirm frees slots. The receiver reads the same byte,
 * parks early messages in that slot and passes them to Process strictly in slot order. Either side
 * calls Disconnect and closes when its window nearly fills; the sender also does so when retries
 * run out.
 */
using UnityEngine;
internal class ReliableStackSend
{
    /// <summary>
    /// Pending copy of one message: len is the byte count in use, time is the base of the 2-second
    /// resend timer, and retry counts resends already made.
    /// </summary>
    class MsgData
    {
        public byte[] msg;
        public int len;
        public float time;
        public int retry;
        public MsgData(byte[] _msg, int _len, float _time, int _retry)
        {
            msg = _msg; len = _len; time = _time; retry = _retry;
        }
    }
    MsgData[] queue;
    /// <summary>
    /// start is the oldest unconfirmed slot and end the next free one; start == end means nothing
    /// is pending.
    /// </summary>
    int start;
    int end;
    bool enabled;
    readonly int conid;
    byteArrIntIntDelegate Resend;
    stringIntDelegate Disconnect;
    public void close()
    {
        enabled = false;
        Disconnect = null;
        Resend = null;
    }
    public ReliableStackSend(stringIntDelegate _Disconnect, byteArrIntIntDelegate _Resend, int _conid)
    {
        queue = new MsgData[256];
        enabled = true;
        Disconnect = _Disconnect;
        Resend = _Resend;
        conid = _conid;
    }
    /// <summary>
    /// ADDS A RELIABLE ENQUEED SEND MSG
    /// </summary>
    public bool enquee(byte[] msg, int length)
    {
        if (!enabled)
            return false;
        if (queue[end] != null)
            Debug.LogWarning("OVERWRITTING A ENQUEED MSG!!!!");

        // The slot index goes in the last used byte so the receiver can file the message under the
        // same slot; it is written before the copy, so the caller's array holds it too.
        msg[length - 1] = (byte)end;
        byte[] backup_msg = msg;
        msg = new byte[backup_msg.Length];
        System.Array.Copy(backup_msg, msg, msg.Length);

        // Types 1 and 2 get four extra seconds: one queued at t=10 is first resent after t=16, any
        // other type after t=12.
        queue[end] = new MsgData(msg, length, Time.realtimeSinceStartup + ((msg[0] == 1 || msg[0] == 2) ? 4 : 0), 0);
        end = (end + 1) % 256;
        // The queue counts as full once end reaches start or sits one slot behind it; the
        // connection is dropped, yet this call still returns true.
        if (start == end || (end + 1) % 256 == start)
        {
            if (Disconnect != null)
                Disconnect("MSG QUEUE FULL FOR SENDING start=" + start + " end=" + end, conid);
            close();
        }
        return true;

    }
    /// <summary>
    /// CONFIRMS A RELIABLE ENQUEED SEND MSG
    /// </summary>
    public void confirm(int index)
    {
        if (!enabled)
            return;
        // Out-of-order confirmations only clear their slot; start moves only when the oldest slot
        // is confirmed, then skips every cleared slot after it, at most one lap.
        queue[index] = null;
        if (index == start)
        {
            start = (start + 1) % 256;
            for (int i = 0; i < 257; i++)
            {
                if (start == end || queue[start] != null)
                    break;
                start = (start + 1) % 256;
            }
        }
    }
    public void update()
    {
        if (!enabled)
            return;
        if (start == end)
            return;
        float time = Time.realtimeSinceStartup;
        // Walks only the live range, in two pieces when it wraps past slot 255; a false from check
        // means the sender just closed, so the scan stops.
        if (start < end)
        {
            for (int i = start; i < end; i++)
            {
                if (!check(i, time))
                    return;
            }
        }
        else
        {
            for (int i = start; i < 256; i++)
                if (!check(i, time))
                    return;
            for (int i = 0; i < end; i++)
                if (!check(i, time))
                    return;
        }
    }
    bool check(int index, float time)
    {
        if (queue[index] == null)
            return true;
        MsgData msg = queue[index];
        if (time - msg.time > 2)
        {
            // retry reaches 4 after four resends, so the fifth expiry disconnects.
            if (msg.retry > 3)
            {
                if (Disconnect != null)
                    Disconnect("TIMEOUT on msg:" + msg.msg[0], conid);
                close();
                return false;
            }
            msg.time = time + ((msg.msg[0] == 1 || msg.msg[0] == 2) ? 4 : 0);
            msg.retry++;
            msg.msg[msg.len - 1] = (byte)index;
            Debug.Log("RESENDING:" + index + " type:" + msg.msg[0] + " len:" + msg.len);
            if (Resend != null)
                Resend(msg.msg, msg.len, conid);
        }
        return true;
    }
    public int getnetwindowsize()
    {
        if (start > end)
        {
            return 255 - (start - end);
        }
        else
        {
            return end - start;
        }
    }
}
/// <summary>
/// start is the next slot to deliver and end is one past the highest slot seen; quee and queemsglen
/// hold messages that arrived early.
/// </summary>
internal class ReliableStackReceive
{
    int start;
    int end;
    byte[][] quee;
    int[] queemsglen;
    bool enabled;
    int conid;
    byteArrIntIntDelegate Process;
    stringIntDelegate Disconnect;
    public ReliableStackReceive(byteArrIntIntDelegate _Process, stringIntDelegate _Disconnect, int _conid)
    {
        quee = new byte[256][];
        queemsglen = new int[256];
        enabled = true;
        Process = _Process;
        Disconnect = _Disconnect;
        conid = _conid;
    }
    public void close()
    {
        enabled = false;
        Process = null;
        Disconnect = null;
    }
    public bool canprocessonspot()
    {
        return start == end;
    }
    public bool Received(byte[] msg, int length)
    {
        if (!enabled)
            return false;
        if (msg == null || length < 1 || length > msg.Length)
            return false;
        byte[] backup_msg = msg;
        msg = new byte[backup_msg.Length];
        System.Array.Copy(backup_msg, msg, msg.Length);
        int msgindex = msg[length - 1];
        quee[msgindex] = msg;
        queemsglen[msgindex] = length;
        // end grows only for an index in the free part of the ring ahead of it, so a slot behind
        // start leaves it unchanged.
        if (start <= end)
        {
            if (msgindex >= end)
            {
                end = (msgindex + 1) % 256;
            }
        }
        else
        {
            if (msgindex >= end && msgindex < start)
            {
                end = (msgindex + 1) % 256;
            }
        }
        // Full when end comes within two slots of start; for example, with start=10, an end of 8
        // or 9 drops the connection and rejects the message.
        if ((end + 1) % 256 == start || (end + 2) % 256 == start)
        {
            if (Disconnect != null)
                Disconnect("MSG QUEUE FULL FOR RECEIVING", conid);
            close();
            return false;
        }
        // Only the expected slot is delivered at once; later slots wait for the gap, and then the
        // loops below deliver the contiguous run up to the first empty slot.
        if (msgindex == start)
        {
            //direct call Process
            quee[msgindex] = null;
            if (Process != null)
                Process(msg, length, conid);
            start = (start + 1) % 256;
            if (start == end)
                return true;
            if (start < end)
            {
                for (int i = start; i < end; i++)
                {
                    if (!check(i))
                        break;
                    start = (start + 1) % 256;
                }
            }
            else
            {
                for (int i = start; i < 256; i++)
                {
                    if (!check(i))
                        break;
                    start = (start + 1) % 256;
                }
                // Runs only if the first pass wrapped start to 0, so the run continues from slot
                // 0.
                for (int i = 0; start == i && i < end; i++)
                {
                    if (!check(i))
                        break;
                    start = (start + 1) % 256;
                }
            }
        }
        return true;
    }
    /// <summary>
    /// process enquee if good
    /// </summary>
    bool check(int index)
    {
        if (quee[index] == null)
            return false;
        byte[] queued = quee[index];
        quee[index] = null;
        if (Process != null)
            Process(queued, queemsglen[index], conid);
        return true;
    }
    public int getnetwindowsize()
    {
        if (start > end)
        {
            return 255 - (start - end);
        }
        else
        {
            return end - start;
        }
    }

}
