// Stand-in for the real-estate websites: one HttpListener that answers for every site host it
// knows, dispatching on the request's host. The program reaches it as its HTTP proxy.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;

namespace SiteStandIn
{
    public class StandInServer
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly List<Site> _sites;

        /// <summary>Every site accepts this one account.</summary>
        public StandInServer(string user, string password)
        {
            User = user;
            Password = password;
            _sites = typeof(Site).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(Site)) && !t.IsAbstract)
                .Select(t => (Site)Activator.CreateInstance(t)).ToList();
            _sites.ForEach(s => s.Server = this);
        }

        public string User { get; private set; }

        public string Password { get; private set; }

        public IEnumerable<string> Hosts
        {
            get { return _sites.SelectMany(s => s.Hosts); }
        }

        public T Site<T>() where T : Site
        {
            return _sites.OfType<T>().Single();
        }

        public void Start(int port)
        {
            _listener.Prefixes.Add("http://*:" + port + "/");
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        private void Listen()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            string host = context.Request.Url.Host;
            Site site = _sites.FirstOrDefault(s => s.Hosts.Contains(host));
            Response response;
            if (site == null)
            {
                response = new Response { Status = 502, Body = System.Text.Encoding.UTF8.GetBytes("no stand-in for " + host) };
            }
            else
            {
                lock (site)
                {
                    if (site.Fails(context.Request.Url, out response))
                    {
                        if (response == null)
                        {
                            Drop(context);
                            return;
                        }
                    }
                    else
                    {
                        Request request = new Request(context.Request, site);
                        response = site.Serve(request);
                        if (request.NewSessionId != null)
                            response.Headers.Add(new KeyValuePair<string, string>("Set-Cookie", site.SessionCookie + "=" + request.NewSessionId + "; path=/"));
                    }
                }
            }
            try
            {
                context.Response.StatusCode = response.Status;
                context.Response.ContentType = response.ContentType;
                foreach (KeyValuePair<string, string> header in response.Headers)
                    context.Response.AppendHeader(header.Key, header.Value);
                context.Response.ContentLength64 = response.Body.Length;
                context.Response.OutputStream.Write(response.Body, 0, response.Body.Length);
                context.Response.Close();
            }
            catch (HttpListenerException)
            {
            }
        }

        /// <summary>
        /// Closes the request's connection with no answer. HttpListener has no call for it (Mono's
        /// Abort still answers an empty 200), so the socket of Mono's connection is closed.
        /// </summary>
        private static void Drop(HttpListenerContext context)
        {
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
            object connection = typeof(HttpListenerContext).GetProperty("Connection", flags).GetValue(context);
            ((Socket)connection.GetType().GetField("sock", flags).GetValue(connection)).Close();
        }
    }
}
