/*
 * Turns start-at-logon on or off by adding or removing a Task Scheduler task through the
 * Microsoft.Win32.TaskScheduler library. Reading IsStartWithOS reports whether a task with the
 * fixed name exists. Setting it creates the task only when it is absent and deletes it only when
 * it is present.
 */
using Microsoft.Win32.TaskScheduler;
using System.Diagnostics;
using System.IO;

namespace ELeetX.Models
{
    class Utility
    {
        /// <summary>
        /// The path of the running executable, captured once when the class is first used; the task
        /// launches this file from its own folder.
        /// </summary>
        private static string _taskPath = Process.GetCurrentProcess().MainModule.FileName;
        private static string _taskName = "EVGAELeetX1";
        public static bool IsStartWithOS
        {
            get
            {
                return isOnTaskScheduler();
            }
            set
            {
                addTaskScheduler(value);
            }
        }
        private static bool isOnTaskScheduler()
        {
            bool bFound = false;
            using (TaskService ts = new TaskService())
            {
                Task? task = ts.GetTask(_taskName);
                if (task != null)
                    bFound = true;
            }
            return bFound;
        }
        private static void addTaskScheduler(bool isAdd = true)
        {
            bool bFound = isOnTaskScheduler();
            if (isAdd)
            {
                if (!bFound)
                {
                    using (TaskService ts = new TaskService())
                    {
                        TaskDefinition td = ts.NewTask();
                        // The task is registered to run the app with the highest run level at each
                        // user logon.
                        td.Principal.RunLevel = TaskRunLevel.Highest;
                        td.Triggers.Add(new LogonTrigger());
                        td.Actions.Add(new ExecAction(_taskPath, "", Path.GetDirectoryName(_taskPath)));
                        // A zero execution time limit tells Task Scheduler not to stop the app
                        // after any fixed time.
                        td.Settings.ExecutionTimeLimit = new System.TimeSpan(0);
                        ts.RootFolder.RegisterTaskDefinition(_taskName, td);
                    }
                }
            }
            else
            {
                if (bFound)
                {
                    using (TaskService ts = new TaskService())
                    {
                        ts.RootFolder.DeleteTask(_taskName, true);
                    }
                }
            }
        }
    }
}
