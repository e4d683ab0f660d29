/*
 * Signs in and exits with code 1 if sign-in fails, then lists each friend's name, state and
 * groups, messages one friend, prints that friend's messages and sends the Away status.
 */
using System;
using System.Linq;
using FacebookXmpp;

// Example of the chat library: signs in, lists the friends, sends a message, prints the replies
// and sends a status.   ChatExample.exe API_KEY ACCESS_TOKEN [FRIEND_NAME] [MESSAGE]
class ChatExample
{
    static int Main(string[] args)
    {
        using (var dashboard = new Dashboard(args[0], args[1]))
        {
            // Each worker state report is printed in brackets.
            dashboard.WorkerState = s => Console.WriteLine("[" + s + "]");
            dashboard.Authenticate();
            if (!dashboard.IsAuthenticated)
            {
                Console.WriteLine("Sign-in failed: " + string.Join(", ", dashboard.Errors));
                return 1;
            }
            dashboard.UpdateFriends();
            Console.WriteLine("Signed in as " + dashboard.Me.Id);
            foreach (Person friend in dashboard.Friends)
                Console.WriteLine("  {0,-10} {1,-10} {2}", friend.Name, friend.State, string.Join(", ", friend.Groups));

            // With no name argument the test compares each name with itself, so the first friend
            // is chosen; an empty friend list yields null and the program returns 1.
            Person to = dashboard.Friends.FirstOrDefault(f => f.Name == (args.Length > 2 ? args[2] : f.Name));
            if (to == null) return 1;
            string text = args.Length > 3 ? args[3] : "Hello from the example";
            Console.WriteLine("To {0}: {1}", to.Name, text);
            to.SendMessage(text);
            // Only messages whose sender is the chosen friend are printed.
            foreach (Response reply in to.MessagesWhere(r => r.From == to))
                Console.WriteLine("From {0}: {1}", reply.From.Name, reply.Message);

            dashboard.SendStatus(Status.Away);
            Console.WriteLine("Status sent.");
        }
        return 0;
    }
}
