/*
 * Declares the callback pairs and failure reasons for the IClient operations: each operation
 * receives a success delegate and a failure delegate that carries one of these enums.
 */
using System.Collections.Generic;

namespace GaldaTec.CloudDB
{
    //==============================================================
    public delegate void CreateSuccessDelegate();
    public delegate void CreateFailureDelegate(CreateFailureReason reason);
    /// <summary>
    /// Of the two clients shown, only ParseClient produces BadEmail; BrainCloudClient reports
    /// Unknown or AccountExists.
    /// </summary>
    public enum CreateFailureReason { Unknown, AccountExists, BadEmail }

    //==============================================================
    public delegate void CreateGameSuccessDelegate(UserStatus userStatus, GameCode code);
    public delegate void CreateGameFailureDelegate(CreateGameFailureReason reason);
    /// <summary>
    /// SessionExpired in these enums is produced only by BrainCloudClient, from its reason codes.
    /// </summary>
    public enum CreateGameFailureReason { Unknown, SessionExpired }

    //==============================================================
    public delegate void AcceptInviteSuccessDelegate(UserStatus userStatus);
    public delegate void AcceptInviteFailureDelegate(AcceptInviteFailureReason reason);
    public enum AcceptInviteFailureReason { Unknown, Full, AlreadyAccepted, SessionExpired }

    //==============================================================
    public delegate void GetGamesSuccessDelegate(UserStatus userStatus, List<ClientGameDetails> games);
    public delegate void GetGamesFailureDelegate(GetGamesFailureReason reason);
    public enum GetGamesFailureReason { Unknown, SessionExpired }
}
