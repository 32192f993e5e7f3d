// Each cloud client against the server stand-in (start it first: dotnet run --project stubs/Server):
// ann signs up and creates a game, bob signs up and accepts it, bob lists his games.
using System;
using System.Threading;
using GaldaTec.CloudDB;

class Handler : IBrainCloudClientHandler
{
    public string AnonymousId { get; set; }
    public string ProfileId { get; set; }
}

static class Program
{
    static IClient client;

    // Starts a call, pumps the client until it answers, prints the answer.
    static void Step(string what, Action<Action<string>> start)
    {
        string answer = null;
        var done = new ManualResetEventSlim();
        start(a => { answer = a; done.Set(); });
        while (!done.Wait(10))
            client.Update();
        Console.WriteLine("{0}: {1} -> {2}", client.GetType().Name, what, answer);
    }

    static void Main()
    {
        string run = DateTime.UtcNow.Ticks.ToString();
        foreach (IClient c in new IClient[] { new ParseClient(new ParseAppInfo(), 6),
            new BrainCloudClient(new BrainCloudAppInfo("precinct", "secret", "1"), new Handler()) })
        {
            client = c;
            string tag = c.GetType().Name + run, ann = "ann" + tag + "@example.com", bob = "bob" + tag + "@example.com", code = null;
            Step("sign up " + ann, done => c.CreateAccount(ann, "Ann", "pw", () => done("ok"), r => done(r.ToString())));
            Step("create game", done => c.CreateOnlineGame("2~Night shift~7~15~1~8~2~False~rookie", 2,
                (s, g) => { code = (string)g; done(s + " " + code); }, r => done(r.ToString())));
            c.SignOut();
            Step("sign up " + bob, done => c.CreateAccount(bob, "Bob", "pw", () => done("ok"), r => done(r.ToString())));
            Step("accept " + code, done => c.AcceptInvite(new GameCode(code), s => done(s.ToString()), r => done(r.ToString())));
            Step("list", done => c.GetMyOnlineGames((s, games) => done(string.Join("; ", games)), r => done(r.ToString())));
            c.SignOut();
        }
    }
}
