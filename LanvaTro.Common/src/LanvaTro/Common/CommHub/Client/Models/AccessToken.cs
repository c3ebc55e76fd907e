/*
 * Holds a bearer token string and turns its relative lifetime in seconds into an absolute expiry
 * time.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace LanvaTro.Common.CommHub.Client.Models
{
    [ExcludeFromCodeCoverage]
    public class AccessToken
    {
        private long _expires;

        public string token { get; set; }

        public long expires
        {
            get => _expires;
            set
            {
                // Expiry is measured from the moment of assignment: a value of 3600 set at time t
                // gives an expiry of t + 3600 s.
                ExpiresOn = DateTimeOffset.Now.AddSeconds(value);
                _expires = value;
            }
        }

        public DateTimeOffset ExpiresOn { get; private set; }

        public bool IsExpired => ExpiresOn < DateTimeOffset.Now;
        /// <summary>
        /// Becomes true five seconds before IsExpired does, leaving time to renew.
        /// </summary>
        public bool IsExpiring => ExpiresOn.AddSeconds(-5) < DateTimeOffset.Now;
    }
}
