/*
 * A hub message carrying a request and its response state; each new instance gets a fresh GUID
 * string as its Id.
 */
using System;

namespace LanvaTro.Common.CommHub.Client.Models
{
    public class Message : IMessage
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();

        public string ToSubscriberId { get; set; }

        public string Request { get; set; }
        /// <summary>
        /// The setter is private and no member here assigns it, so it keeps the value given when
        /// the object is created.
        /// </summary>
        public string Response { get; private set; }
        public bool IsSuccess { get; private set; }
        public DateTimeOffset CreatedDateTime { get; set; }
        /// <summary>
        /// Defaults to true, so a message waits for a response unless this is turned off.
        /// </summary>
        public bool WaitOnResponse { get; set; } = true;
        public bool SentToDestination { get; set; }
    }



}
