// Plays Windows Installer's part, which does not run here: creates the session, sets APPDIR and
// calls one custom action with it.
using System;
using WixToolset.Dtf.WindowsInstaller;

namespace IroncadConfigModifier
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: mono example/bin/Debug/net48/RunCustomAction.exe ACTION [APPDIR]");
                return 1;
            }
            Session session = new Session();
            if (args.Length > 1)
            {
                session["APPDIR"] = args[1];
            }
            // An exception thrown by the action ends the program, as Windows Installer fails the action.
            var action = (Func<Session, ActionResult>)Delegate.CreateDelegate(
                typeof(Func<Session, ActionResult>), typeof(CustomActions), args[0]);
            Console.WriteLine(args[0] + " returned " + action(session));
            return 0;
        }
    }
}
