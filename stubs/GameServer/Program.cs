// Stands in for the game's server: the console program. It listens on 127.0.0.1 at the port given
// as the first argument, else GAME_SERVER_PORT, else 7780, and reads host commands from standard
// input (type "help").
using System;
using System.Globalization;

namespace GameServer
{
    public static class Program
    {
        const string Help =
            "commands:\n" +
            "  alert <text>                  push SERVER_ALERT to every client\n" +
            "  push <SERVER_MSG_CODE> [tokens...]  push a code (tokens separated by spaces)\n" +
            "  mail <uid> <title> | <text>   put a mail in an account's box\n" +
            "  week                          close the week's ranking now (reward mails)\n" +
            "  public <key> <value>          set a public value (banner_time round:seconds)\n" +
            "  block <uid> <hours> <reason>  bar an account from logging in\n" +
            "  maint <detail> | maint off    answer every request with DB_MAINTENANCE\n" +
            "  quit";

        public static int Main(string[] args)
        {
            int port = 7780;
            string text = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_SERVER_PORT");
            if (!string.IsNullOrEmpty(text) && !int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out port))
            {
                Console.Error.WriteLine("usage: GameServer [port]");
                return 2;
            }
            var server = new Server { Log = Console.Out };
            server.Start(port);
            Console.WriteLine(Help);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] w = line.Trim().Split(new[] { ' ' }, 2);
                string rest = w.Length > 1 ? w[1].Trim() : string.Empty;
                switch (w[0])
                {
                    case "": break;
                    case "alert": server.Alert(rest); break;
                    case "push":
                    {
                        string[] p = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        if (p.Length == 0) { Console.WriteLine("push <CODE> [tokens...]"); break; }
                        string[] tokens = new string[p.Length - 1];
                        Array.Copy(p, 1, tokens, 0, tokens.Length);
                        server.Push(p[0], tokens);
                        break;
                    }
                    case "mail":
                    {
                        string[] p = rest.Split(new[] { ' ' }, 2);
                        string[] tc = p.Length > 1 ? p[1].Split(new[] { '|' }, 2) : new string[0];
                        if (tc.Length < 2) { Console.WriteLine("mail <uid> <title> | <text>"); break; }
                        Console.WriteLine(server.SendMail(p[0], "admin", tc[0].Trim(), tc[1].Trim()) ? "sent" : "no such account");
                        break;
                    }
                    case "week": server.CloseWeek(); break;
                    case "public":
                    {
                        string[] p = rest.Split(new[] { ' ' }, 2);
                        if (p.Length < 2) { Console.WriteLine("public <key> <value>"); break; }
                        server.SetPublic(p[0], p[1]);
                        break;
                    }
                    case "block":
                    {
                        string[] p = rest.Split(new[] { ' ' }, 3);
                        if (p.Length < 2 || !double.TryParse(p[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double hours))
                        {
                            Console.WriteLine("block <uid> <hours> <reason>");
                            break;
                        }
                        Console.WriteLine(server.Block(p[0], DateTime.UtcNow.AddHours(hours), p.Length > 2 ? p[2] : string.Empty) ? "blocked" : "no such account");
                        break;
                    }
                    case "maint": server.Maintenance(rest == "off" || rest.Length == 0 ? null : rest); break;
                    case "quit": server.Stop(); return 0;
                    default: Console.WriteLine(Help); break;
                }
            }
            // No console (run in the background): serve until the process is ended.
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            return 0;
        }
    }
}
