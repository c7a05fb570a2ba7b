using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using HouseClient;
using Newtonsoft.Json;
using SiteStandIn;

namespace Nortaza.Tests
{
    /// <summary>What a run of a site class gave: the login's result and the statuses.</summary>
    public class RunResult
    {
        public bool Finished;
        public bool LoggedIn;
        public string LoginMessage;
        public List<HousePostStatus> Statuses;
        public List<string> CaptchaAnswers = new List<string>();
    }

    /// <summary>
    /// The stand-in sites, started once in-process on a free loopback port and set as the proxy,
    /// and runs of site classes through HousePostBase's flow as Program runs them.
    /// </summary>
    public static class StandIn
    {
        public const string User = "jhwang";
        public const string Password = "pass1234";

        private static readonly Lazy<StandInServer> _server = new Lazy<StandInServer>(() =>
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            StandInServer server = new StandInServer(User, Password);
            server.Start(port);
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + port);
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            HouseGlobal.CurrentUser = new ClientUser { DisplayName = "王先生", MobileNo = "13800000000", Telephone = "0579-80000000", Email = "wang@example.com", OICQ = "10000", City = "金华", CompanyName = "金华安家" };
            return server;
        });

        public static T Site<T>() where T : Site
        {
            return _server.Value.Site<T>();
        }

        /// <summary>The sale and the rent listing of examples/listings.json.</summary>
        public static List<HouseData> Listings()
        {
            return JsonConvert.DeserializeObject<List<HouseData>>(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "examples", "listings.json")));
        }

        /// <summary>
        /// Runs the action with the account, answering each captcha with code(), which by default
        /// reads the captcha that the site TSite drew last.
        /// </summary>
        public static RunResult Run<TSite>(HousePostBase poster, HousePostAction action, List<HouseData> items, List<string> ids = null, string password = Password, Func<string> code = null, string user = User) where TSite : Site
        {
            TSite site = _server.Value.Site<TSite>();
            RunResult result = new RunResult();
            poster.UserInputImageCode = captcha =>
            {
                string answer = code != null ? code() : site.LastCaptcha;
                if (answer != null)
                    poster.InputImageCodeCallback(answer, (success, message) => result.CaptchaAnswers.Add(success ? "OK" : message));
            };
            poster.Start(new SiteUser { UserName = user, Password = password }, action, items, ids ?? new List<string>(), (login, message, statuses) =>
            {
                result.Finished = true;
                result.LoggedIn = login;
                result.LoginMessage = message;
            });
            result.Statuses = poster.Statuses;
            return result;
        }
    }
}
