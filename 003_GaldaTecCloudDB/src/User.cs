namespace GaldaTec.CloudDB
{
    //==============================================================
    // The signed-in user of a back end.
    public interface IUser
    {
        string Id { get; }
    }

    //==============================================================
    // A user is known by its Id: two User objects with the same Id are the same user.
    public class User : IUser
    {
        //==============================================================
        public string Id { get; private set; }

        //==============================================================
        public User(string id)
        {
            Id = id;
        }

        //==============================================================
        public override bool Equals(object obj)
        {
            var other = obj as User;
            return other != null && other.Id == Id;
        }

        public override int GetHashCode()
        {
            return Id != null ? Id.GetHashCode() : 0;
        }

        public static bool operator ==(User a, User b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(User a, User b)
        {
            return !(a == b);
        }
    }

    //==============================================================
    // A brainCloud profile (its profile id).
    public class BrainCloudUser : User
    {
        public BrainCloudUser(string profileId) : base(profileId)
        {
        }
    }

    //==============================================================
    // A Parse user (its objectId).
    public class ParseUser : User
    {
        public ParseUser(string objectId) : base(objectId)
        {
        }
    }
}
