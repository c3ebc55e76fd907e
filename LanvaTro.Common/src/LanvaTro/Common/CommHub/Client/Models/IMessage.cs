/*
 * Declares a hub message: its ids, request and response text, success flag, creation time and
 * delivery flags.
 */
using System;

namespace LanvaTro.Common.CommHub.Client.Models
{
    public interface IMessage
    {
        string Id { get; }
        string ToSubscriberId { get; }
        string Request { get; }
        string Response { get; }
        bool IsSuccess { get; }
        DateTimeOffset CreatedDateTime { get; }
        bool WaitOnResponse { get; }
        bool SentToDestination { get; }
    }
}
