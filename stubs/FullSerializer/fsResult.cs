// Stand-in for FullSerializer's fsResult (not the library): success or failure plus the messages gathered on the way.
using System;
using System.Collections.Generic;
using System.Linq;

namespace FullSerializer
{
    public struct fsResult
    {
        bool failed;
        List<string> messages;

        /// <summary>
        /// A default fsResult counts as a success in this stub, unlike FullSerializer, where
        /// success is a flag that defaults to false, so a default value reads as failed.
        /// </summary>
        public static readonly fsResult Success = default;

        public static fsResult Warn(string warning) => new fsResult { messages = new List<string> { warning } };
        public static fsResult Fail(string error) => new fsResult { failed = true, messages = new List<string> { error } };

        public bool Succeeded => !failed;
        public bool Failed => failed;
        public bool HasWarnings => messages != null && messages.Count > 0;
        public IEnumerable<string> RawMessages => messages ?? Enumerable.Empty<string>();
        public string FormattedMessages => string.Join(",\n", RawMessages);

        /// <summary>Adds the other result's failure and messages into this one (the lists are copied, never shared).</summary>
        public fsResult Merge(fsResult other)
        {
            failed |= other.failed;
            if (other.HasWarnings)
            {
                messages = RawMessages.Concat(other.messages).ToList();
            }
            return this;
        }

        public static fsResult operator +(fsResult a, fsResult b) => a.Merge(b);

        public fsResult AssertSuccess()
        {
            if (failed)
            {
                throw new Exception(FormattedMessages);
            }
            return this;
        }

        public fsResult AssertSuccessWithoutWarnings()
        {
            if (failed || HasWarnings)
            {
                throw new Exception(FormattedMessages);
            }
            return this;
        }

        public override string ToString() => (failed ? "Failed" : "Succeeded") + (HasWarnings ? ": " + FormattedMessages : "");
    }
}
