/*
 * Runs the migration from the console: creates a Migrator for the default path, prints its
 * progress and errors, blocks until it reports completion, then returns 0 on success or 1
 * otherwise.
 */
using ACSEventsMSSQLToSQLiteMigrator;
using ACSEventsMSSQLToSQLiteMigratorBase;
using System;
using System.Threading;

namespace ACSEventsMSSQLToSQLiteMigratorConsole
{
    class Program
    {
        /// <summary>
        /// Set only in OnMoveComplete, so Main cannot return before the migrator finishes.
        /// </summary>
        private static AutoResetEvent _event = new AutoResetEvent(false);
        /// <summary>
        /// Written before the event is set, so Main reads the final value.
        /// </summary>
        private static int _errorCode;

        static int Main(string[] args)
        {
            var jalsanorPath = Connector.GetDefaultJalsanorPath();
            Console.WriteLine("VNPath: " + jalsanorPath);
            // With no path there is no Migrator at all and the exit code is 1.
            if (String.IsNullOrEmpty(jalsanorPath))
            {
                return 1;
            }

            var migrator = new Migrator(Connector.GetDefaultParameters(jalsanorPath), jalsanorPath);
            migrator.MoveComplete += OnMoveComplete;
            migrator.MoveProcess += OnMoveProcess;
            migrator.Error += OnError;
            migrator.StartMove();

            _event.WaitOne();
            
            Console.ReadKey();

            return _errorCode;
        }

        /// <summary>
        /// Errors are only logged and printed; Main keeps waiting for MoveComplete.
        /// </summary>
        private static void OnError(object sender, Exception e)
        {   
            Logger.Log(e);
            Console.WriteLine(e.Message);
        }

        private static void OnMoveProcess(object sender, MoveDescription descr)
        {
            string txt = descr.OperationName;
            // Count 10 at Iteration 3 prints "name 3 / 10"; Count 0 prints just the name.
            if (descr.Count > 0)
            {
                txt = $"{descr.OperationName} {descr.Iteration} / {descr.Count}";
            }
            Console.WriteLine(txt);
        }

        private static void OnMoveComplete(object sender, bool complete)
        {
            if (complete)
            {
                Logger.Log("Обновление завершено успешно");
            }

            _errorCode = complete ? 0 : 1;
            Console.WriteLine(complete ? TextResourcesHelper.GetString(TextResources.SuccessMigrationComplete) : TextResourcesHelper.GetString(TextResources.BreakMigration));
            _event.Set();
        }
    }
}
