/*
 * Starts the game inside a using block, so the game is disposed when Run returns. Before that, it
 * registers a handler for unhandled exceptions on the current application domain. The handler logs
 * the exception text and then runs an error reporter with a fixed message.
 */
using System;
using System.Security.Permissions;
using Microsoft.Xna.Framework;

namespace SpaceGame
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.ControlAppDomain)]
        static void Main(string[] args)
        {
            // The handler is attached before the game is constructed, so exceptions thrown during
            // construction also reach it.
            var currentDomain = AppDomain.CurrentDomain;

            // attach handler
            currentDomain.UnhandledException += new UnhandledExceptionEventHandler(MyHandler);

            // Launch
            using (SpaceGame game = new SpaceGame())
            {
                game.Run();
            }
        }


        static void MyHandler(object sender, UnhandledExceptionEventArgs args)
        {
            Exception e = (Exception)args.ExceptionObject;
            Logger.WriteLine("###Crash###");
            Logger.WriteLine(e.ToString());

            // The reporter is disposed as soon as its Run call returns.
            using (var err = new UnhandledExceptionReporter.MyErrorHandler())
            {
                err._errorText = "The game crashed, I'm sorry. I put a log file in your install directory.";
                err.Run();
            }
        }
    }

 
}
