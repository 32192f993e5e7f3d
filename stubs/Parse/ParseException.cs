// Stand-in for the Parse SDK's ParseException: the error a failed Parse task holds, with its Code.
using System;

namespace Parse
{
    public class ParseException : Exception
    {
        // The causes the callers tell apart; ConnectionFailed when no server answers.
        public enum ErrorCode
        {
            OtherCause,
            ConnectionFailed,
            ObjectNotFound,
            InvalidEmailAddress,
            UsernameTaken
        }

        public ErrorCode Code { get; private set; }

        internal ParseException(ErrorCode code, string message, Exception inner)
            : base(message, inner)
        {
            Code = code;
        }
    }
}
