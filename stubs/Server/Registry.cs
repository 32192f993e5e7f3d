// Stand-in for the back end's stored data, shared by every service of the server stand-in: accounts
// (e-mail as user name, password, display name, Facebook link), sessions, the online games (invite
// code, config, seats, status, the hosted game between rooms) and password-reset requests. Each
// change is written to the data file at once, so a restart keeps it all. Every public member locks
// the registry.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text.Json;

namespace Server
{
    public class User
    {
        public string Id { get; set; }
        public string Username { get; set; }
        public string Email { get; set; }
        public string DisplayName { get; set; }
        public string FacebookId { get; set; }
        public string PasswordSalt { get; set; }
        public string PasswordHash { get; set; }
        public DateTime UpdatedAt { get; set; }
    }

    public class Game
    {
        public string Id { get; set; }
        // The invite code (licence plate), upper case; the room name of the game.
        public string Code { get; set; }
        // The create-game config "players~name~…" that Precinct_Init reads.
        public string Config { get; set; }
        public string Name { get; set; }
        // User ids by seat; seat 0 is the creator, null a free seat.
        public string[] Seats { get; set; }
        // "seatIndex~text" from the game's status builder; null until the game has one.
        public string Status { get; set; }
        public DateTime UpdatedAt { get; set; }
        // The hosted game between room lifetimes (RoomService.cs): its serialized state, event list and
        // server custodian; null until a room first opens.
        public string State { get; set; }
        public string Events { get; set; }
        public string Custodian { get; set; }
    }

    public class PasswordReset
    {
        public string Email { get; set; }
        public DateTime At { get; set; }
    }

    public class RegistryException : Exception
    {
        public enum Reason { BadRequest, InvalidEmail, UsernameTaken, BadLogin, NoSession, NotFound, BadCode, Full, AlreadyIn }

        public readonly Reason Why;

        public RegistryException(Reason why, string message) : base(message)
        {
            Why = why;
        }
    }

    public class Registry
    {
        class Data
        {
            public List<User> Users { get; set; } = new List<User>();
            public Dictionary<string, string> Sessions { get; set; } = new Dictionary<string, string>();
            public List<Game> Games { get; set; } = new List<Game>();
            public List<PasswordReset> PasswordResets { get; set; } = new List<PasswordReset>();
        }

        const string CodeLetters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

        readonly string file;
        readonly Data data;

        public Registry(string file)
        {
            this.file = file;
            data = File.Exists(file) ? JsonSerializer.Deserialize<Data>(File.ReadAllText(file)) : new Data();
        }

        // Accounts and sessions

        public User SignUp(string username, string password, string email, string displayName)
        {
            lock (data)
            {
                if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
                    throw new RegistryException(RegistryException.Reason.BadRequest, "A user name and a password are needed");
                CheckEmail(email);
                if (data.Users.Any(u => u.Username == username))
                    throw new RegistryException(RegistryException.Reason.UsernameTaken, "Account already exists for this username");
                var user = new User { Id = NewId(), Username = username, Email = email, DisplayName = displayName };
                SetPassword(user, password);
                data.Users.Add(user);
                Save();
                return user;
            }
        }

        public User LogIn(string username, string password)
        {
            lock (data)
            {
                User user = data.Users.FirstOrDefault(u => u.Username == username);
                if (user == null)
                    throw new RegistryException(RegistryException.Reason.NotFound, "No user is named " + username);
                if (user.PasswordHash == null || Hash(password ?? "", user.PasswordSalt) != user.PasswordHash)
                    throw new RegistryException(RegistryException.Reason.BadLogin, "Invalid username/password");
                return user;
            }
        }

        // The account linked to a Facebook id; a new one (created true) the first time.
        public User FacebookLogIn(string facebookId, out bool created)
        {
            lock (data)
            {
                if (string.IsNullOrEmpty(facebookId))
                    throw new RegistryException(RegistryException.Reason.BadRequest, "A Facebook id is needed");
                User user = data.Users.FirstOrDefault(u => u.FacebookId == facebookId);
                created = user == null;
                if (created)
                {
                    user = new User { Id = NewId(), FacebookId = facebookId, UpdatedAt = DateTime.UtcNow };
                    data.Users.Add(user);
                    Save();
                }
                return user;
            }
        }

        // Changes the given fields of an account (null leaves a field as it is).
        public User UpdateUser(User user, string username, string email, string displayName, string password)
        {
            lock (data)
            {
                if (username != null && data.Users.Any(u => u.Username == username && u != user))
                    throw new RegistryException(RegistryException.Reason.UsernameTaken, "Account already exists for this username");
                CheckEmail(email);
                user.Username = username ?? user.Username;
                user.Email = email ?? user.Email;
                user.DisplayName = displayName ?? user.DisplayName;
                if (password != null)
                    SetPassword(user, password);
                user.UpdatedAt = DateTime.UtcNow;
                Save();
                return user;
            }
        }

        // Records a reset request for the account with this e-mail (the stand-in sends no mail).
        public void RequestPasswordReset(string email)
        {
            lock (data)
            {
                if (email == null || !data.Users.Any(u => u.Email == email))
                    throw new RegistryException(RegistryException.Reason.NotFound, "No user found with email " + email);
                data.PasswordResets.Add(new PasswordReset { Email = email, At = DateTime.UtcNow });
                Save();
            }
        }

        public string NewSession(User user)
        {
            lock (data)
            {
                string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
                data.Sessions[token] = user.Id;
                Save();
                return token;
            }
        }

        public void EndSession(string token)
        {
            lock (data)
            {
                if (token != null && data.Sessions.Remove(token))
                    Save();
            }
        }

        // The signed-in user of a session token; NoSession when there is none.
        public User UserOfSession(string token)
        {
            lock (data)
            {
                string id;
                if (token == null || !data.Sessions.TryGetValue(token, out id))
                    throw new RegistryException(RegistryException.Reason.NoSession, "Invalid session token");
                return FindUser(id);
            }
        }

        public User FindUser(string id)
        {
            lock (data)
                return data.Users.FirstOrDefault(u => u.Id == id);
        }

        // Games

        // A new game with a new code: the creator in seat 0, the other seats free.
        public Game CreateGame(User creator, string config, int players)
        {
            lock (data)
            {
                if (config == null || players < 1 || players > 6)
                    throw new RegistryException(RegistryException.Reason.BadRequest, "A config and 1 to 6 players are needed");
                string code;
                do
                    code = RandomNumberGenerator.GetString(CodeLetters, 6);
                while (data.Games.Any(g => g.Code == code));
                // The game's name is the config's second field, as Precinct_Init reads it.
                string[] fields = config.Split('~');
                var game = new Game
                {
                    Id = NewId(), Code = code, Config = config, Name = fields.Length > 1 ? fields[1] : null,
                    Seats = new string[players], UpdatedAt = DateTime.UtcNow
                };
                game.Seats[0] = creator.Id;
                data.Games.Add(game);
                Save();
                return game;
            }
        }

        // Seats the user in the next free seat of the game with this code.
        public Game AcceptInvite(User user, string code)
        {
            lock (data)
            {
                Game game = Find(code);
                if (game == null)
                    throw new RegistryException(RegistryException.Reason.BadCode, "No game has the code " + code);
                if (game.Seats.Contains(user.Id))
                    throw new RegistryException(RegistryException.Reason.AlreadyIn, "Already accepted invite to " + game.Code);
                int seat = Array.IndexOf(game.Seats, null);
                if (seat < 0)
                    throw new RegistryException(RegistryException.Reason.Full, "Game " + game.Code + " is full");
                game.Seats[seat] = user.Id;
                game.UpdatedAt = DateTime.UtcNow;
                Save();
                return game;
            }
        }

        public Game Find(string code)
        {
            lock (data)
                return code == null ? null : data.Games.FirstOrDefault(g => g.Code == code.ToUpperInvariant());
        }

        // The games where the user holds a seat.
        public List<Game> GamesOf(User user)
        {
            lock (data)
                return data.Games.Where(g => g.Seats.Contains(user.Id)).ToList();
        }

        public void SetStatus(Game game, string status)
        {
            lock (data)
            {
                game.Status = status;
                game.UpdatedAt = DateTime.UtcNow;
                Save();
            }
        }

        public void SaveGame(Game game, string state, string events, string custodian)
        {
            lock (data)
            {
                game.State = state;
                game.Events = events;
                game.Custodian = custodian;
                Save();
            }
        }

        // Helpers

        static void CheckEmail(string email)
        {
            MailAddress address;
            if (email != null && !(MailAddress.TryCreate(email, out address) && address.Address == email))
                throw new RegistryException(RegistryException.Reason.InvalidEmail, "Invalid email address " + email);
        }

        static void SetPassword(User user, string password)
        {
            user.PasswordSalt = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));
            user.PasswordHash = Hash(password, user.PasswordSalt);
            user.UpdatedAt = DateTime.UtcNow;
        }

        static string Hash(string password, string salt)
        {
            return Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(password, Convert.FromBase64String(salt), 10000, HashAlgorithmName.SHA256, 32));
        }

        static string NewId()
        {
            return RandomNumberGenerator.GetString("abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789", 10);
        }

        void Save()
        {
            string temp = file + ".tmp";
            File.WriteAllText(temp, JsonSerializer.Serialize(data, new JsonSerializerOptions { WriteIndented = true }));
            File.Move(temp, file, true);
        }
    }
}
