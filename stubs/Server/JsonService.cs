// Part of the back-end stand-in: the HTTP listener on 127.0.0.1 that the Parse and brainCloud back ends share.
// Each request is answered on a task of its own with a JSON body.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace Server
{
    public abstract class JsonService : IDisposable
    {
        readonly HttpListener listener = new HttpListener();

        /// <summary>Starts answering the requests under the prefix (called last in the derived constructor).</summary>
        protected void Listen(string prefix)
        {
            listener.Prefixes.Add(prefix);
            listener.Start();
            Task.Run(Serve);
        }

        public void Dispose()
        {
            // Closing also closes the responses still being answered; one being written just then can make
            // Close throw, after the port is already free.
            try
            {
                listener.Close();
            }
            catch (Exception e) when (e is ArgumentException || e is InvalidOperationException)
            {
            }
        }

        async Task Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                _ = Task.Run(() => Answer(context));
            }
        }

        protected abstract void Answer(HttpListenerContext context);

        protected static string Body(HttpListenerContext context)
        {
            return new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
        }

        protected static void Reply(HttpListenerContext context, JsonNode answer)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(answer.ToJsonString());
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
