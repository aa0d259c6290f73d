/*
 * Holds a session token with the user's id and user record, and the time the session started.
 */
using System;

namespace Garveno.Client.Models
{
    public class SessionSummary
    {
        public string Token { get; set; }

        public string UserId { get; set; }

        public User User { get; set; }

        public DateTime StartupTime { get; set; }
    }
}
