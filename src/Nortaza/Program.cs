/*
 * Command-line front end that picks a HousePostBase subclass by its simple type name and fills
 * HouseGlobal.CurrentUser from app settings. It then hands one action and the listings from a JSON
 * file to that subclass's Start. Captcha requests from the site class are served through the
 * console: the image is written to a PNG file and the typed code is passed back. Start's
 * completion callback sets finished and any login error, and these decide the printed lines and
 * the exit code.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using HouseClient;
using Newtonsoft.Json;

namespace Nortaza
{
    class Program
    {
        private const string Usage = @"usage:
  Nortaza <SiteClass> <user> <password> check
  Nortaza <SiteClass> <user> <password> post <listings.json>
  Nortaza <SiteClass> <user> <password> refresh <listings.json> <site-id>...
  Nortaza <SiteClass> <user> <password> delete <listings.json> <site-id>...";

        /// <summary>
        /// Maps the action word in the fourth argument to the enum; "check" is handled on its own
        /// and is not a key here.
        /// </summary>
        private static readonly Dictionary<string, HousePostAction> Actions = new Dictionary<string, HousePostAction>
        {
            { "post", HousePostAction.Post }, { "refresh", HousePostAction.Refresh }, { "delete", HousePostAction.Delete }
        };

        /// <summary>
        /// Logs in to the site of the named site class and runs one action on the listings,
        /// printing one line for each listing.
        /// </summary>
        static int Main(string[] args)
        {
            // The type must be a HousePostBase subclass in the same assembly, matched by exact
            // simple name. Fewer than four arguments leaves site null, which forces the usage
            // text.
            Type site = args.Length < 4 ? null : typeof(HousePostBase).Assembly.GetTypes().FirstOrDefault(t => t.Name == args[0] && t.IsSubclassOf(typeof(HousePostBase)));
            bool check = args.Length == 4 && args[3] == "check";
            HousePostAction action = HousePostAction.Post;
            // Usage is printed when no class matched. Outside check mode it is also printed when
            // the listings path is missing or the action word is not a key of Actions, so "check"
            // followed by extra arguments fails here too.
            if (site == null || !check && (args.Length < 5 || !Actions.TryGetValue(args[3], out action)))
            {
                Console.WriteLine(Usage);
                return 1;
            }
            // Every public ClientUser property is set from the app setting of the same name; a
            // missing key sets it to null.
            foreach (PropertyInfo property in typeof(ClientUser).GetProperties())
                property.SetValue(HouseGlobal.CurrentUser, ConfigurationManager.AppSettings[property.Name]);
            List<HouseData> listings = check ? new List<HouseData>() : JsonConvert.DeserializeObject<List<HouseData>>(File.ReadAllText(args[4]));
            List<string> ids = args.Skip(5).ToList();
            // Refresh and delete pair each site id with the listing at the same position, so only
            // that many listings are kept; for example, 4 listings and 2 ids keep the first 2.
            if (action != HousePostAction.Post)
                listings = listings.Take(ids.Count).ToList();

            HousePostBase poster = (HousePostBase)Activator.CreateInstance(site);
            bool finished = false;
            string loginError = null;
            // A wrong code is answered with false and the site's message; while the run goes on,
            // the code is asked again with a new image.
            poster.UserInputImageCode = captcha =>
            {
                Image image = captcha.Image;
                while (true)
                {
                    if (image != null)
                        image.Save("captcha.png", ImageFormat.Png);
                    Console.WriteLine(captcha.Prompt + ": " + Path.GetFullPath("captcha.png"));
                    string code = Console.ReadLine();
                    // End of console input abandons the prompt without answering.
                    if (code == null)
                        return;
                    bool wrong = false;
                    // wrong is read right after this call, so only a result delivered before
                    // InputImageCodeCallback returns decides whether to retry.
                    poster.InputImageCodeCallback(code.Trim(), (success, message) =>
                    {
                        if (!success)
                            Console.WriteLine(message);
                        wrong = !success;
                    });
                    // Once Start's callback has run, a wrong code is not retried.
                    if (!wrong || finished)
                        return;
                    poster.ReGetImageCode(newImage => image = newImage);
                }
            };
            poster.Start(new SiteUser { UserName = args[1], Password = args[2] }, action, listings, ids, (login, message, statuses) =>
            {
                finished = true;
                if (!login)
                    loginError = message;
            });

            if (loginError != null)
            {
                Console.WriteLine("FAIL " + loginError);
                return 1;
            }
            // Check mode has no listings; after the login completes, it asks the site class
            // directly whether the session is logged in.
            if (check && finished)
            {
                bool loggedIn = poster.CheckLogin();
                Console.WriteLine(loggedIn);
                return loggedIn ? 0 : 1;
            }
            foreach (HousePostStatus status in poster.Statuses)
                Console.WriteLine(status.Success ? "OK " + status.RemoteId + " " + status.Message : "FAIL " + status.Message);
            if (!finished)
                Console.WriteLine("FAIL the site class stopped before it finished");
            // Exit code 0 requires completion, one status per kept listing and every status
            // successful.
            return finished && poster.Statuses.Count == listings.Count && poster.Statuses.All(s => s.Success) ? 0 : 1;
        }
    }
}
