/*
 * Runs the assembly's entry point with poster name, user, password and "check", feeding typed
 * lines through Console.In and catching Console.Out. Console and HouseGlobal.CurrentUser are
 * process-wide, so the Program collection turns off parallel runs, and the test restores both in a
 * finally block. The printed lines must show a refused first code, a second prompt, and a check
 * that prints True with exit code 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using HouseClient;
using SiteStandIn;
using Xunit;

namespace Nortaza.Tests
{
    /// <summary>Runs that swap the console and the profile, so they run alone.</summary>
    [CollectionDefinition("Program", DisableParallelization = true)]
    public class ProgramCollection
    {
    }

    /// <summary>The start, run through Nortaza.exe's entry point as its users run it.</summary>
    [Collection("Program")]
    public class ProgramTests
    {
        /// <summary>Standard input whose lines are typed when the program reads them.</summary>
        private class Typed : TextReader
        {
            private readonly Queue<Func<string>> _lines;

            public Typed(params Func<string>[] lines)
            {
                _lines = new Queue<Func<string>>(lines);
            }

            public override string ReadLine()
            {
                // Each line is produced only when read, so the second answer takes
                // site.LastCaptcha after the program has fetched the new image; an empty queue
                // gives null, which TextReader uses for end of input.
                return _lines.Count > 0 ? _lines.Dequeue()() : null;
            }
        }

        [Fact]
        public void AWrongCaptchaIsAskedAgainWithANewImage()
        {
            TmsfSite site = StandIn.Site<TmsfSite>();
            // Saved before the swap so that the finally block can put the profile and console back
            // even if the entry point throws.
            ClientUser profile = HouseGlobal.CurrentUser;
            TextReader input = Console.In;
            TextWriter output = Console.Out;
            StringWriter printed = new StringWriter();
            object exit;
            try
            {
                HouseGlobal.CurrentUser = new ClientUser();
                Console.SetIn(new Typed(() => "0000", () => site.LastCaptcha));
                Console.SetOut(printed);
                // The arguments name the poster, give the login and ask for "check"; the entry
                // point is static, so the target is null.
                exit = typeof(HousePostBase).Assembly.EntryPoint.Invoke(null, new object[] { new[] { "TmsfPost", StandIn.User, StandIn.Password, "check" } });
            }
            finally
            {
                HouseGlobal.CurrentUser = profile;
                Console.SetIn(input);
                Console.SetOut(output);
            }

            // Empty entries are dropped so that blank printed lines don't shift the comparison.
            string[] lines = printed.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            // Only the part before the first colon is compared, so any text printed after a colon
            // doesn't affect the match.
            Assert.Equal(new[] { "请输入登录验证码", "验证码错误！", "请输入登录验证码", "True" }, lines.Select(line => line.Split(':')[0]));
            Assert.Equal(0, exit);
        }
    }
}
