/*
 * Contract for a message exposing its type title and data text.
 */
using System;

namespace RalneLio.CE.Network
{
    /// <summary>
    /// 以“标题:内容”发送的消息
    /// </summary>
    public interface IMessage
    {
        String Type { get; }
        String Data { get; }
    }
}
