/*
 * Wraps the TaskScheduler library to check, create and remove a named task that starts an
 * application with given parameters. The static members open their own ScheduledTasks and turn any
 * failure into false or into nothing. The instance members share the ScheduledTasks built in the
 * constructor and catch only ArgumentException from OpenTask. Every creation goes through
 * CreateTask(List<Trigger>, TaskFlags?), which creates or reopens the task, sets it to run as the
 * current user only while logged on, replaces its triggers and saves it. CreateLogonTask is the
 * logon-trigger entry that AutostartManager uses.
 */
using System;
using System.Collections.Generic;

using TaskScheduler;


namespace AbAutostartManager
{
    internal class TaskInfo
    {
        public DateTime time;
    }


    public class  ScheduleTask
    {

        public Boolean JobIsScheduled
        {
            get
            {


                Task resultOpenTask;

                try
                {
                    // An ArgumentException from OpenTask and a null result both count as "not
                    // scheduled". Other exceptions reach the caller.
                    resultOpenTask = st.OpenTask(taskName);
                }
                catch (ArgumentException ex)
                {
                    return false;
                }

                if (resultOpenTask == null)
                {
                    return false;
                }
                else
                {
                    return true;
                }


            }

        }

        public static Boolean StaticJobIsScheduled(String taskName)
        {

           

            Task resultOpenTask;


            try
            {
                // A fresh ScheduledTasks is made on each call, so no ScheduleTask instance is
                // needed. Any exception, including failure to reach the scheduler, reports false.
                ScheduledTasks st = new ScheduledTasks();
                resultOpenTask = st.OpenTask(taskName);
            }
            catch (Exception ex)
            {
                return false;
            }
           

            if (resultOpenTask == null)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        public static void RemoveJobFromScheduler(String taskName)
        {

           
            try
            {
                // A missing task or any other failure is swallowed, so callers cannot tell whether
                // the task was removed.
                ScheduledTasks st = new ScheduledTasks();
                st.DeleteTask(taskName);
            }
            catch (Exception ex)
            {
               


            }


        }

        public void RemoveScheduleJob()
        {
           
          
            // Unlike RemoveJobFromScheduler, this uses the shared st and lets exceptions through.
            st.DeleteTask(taskName);

        }

      


        private ScheduledTasks st;
        private String applicationPath;
        private String taskName;
        private String parameters;

        public ScheduleTask(String applicationPath, String taskName, String parameters)
        {

            this.applicationPath = applicationPath;

            // The name is a task name, not a file name, matching the check in AutostartManager.
            if (taskName.EndsWith(".exe"))
            {
                throw new ArgumentException("taskName must not end with \".exe\".");
            }




            this.taskName = taskName;
            this.parameters = parameters;
            
                // A failure here is swallowed and leaves st null. The static members never use st.
                try
                {
                    st = new ScheduledTasks();
                }
                catch (Exception e)
                {

                }

        }



        public String GetTaskInfo()
        {
            
            Task resultOpenTask;

            try
            {
                resultOpenTask = st.OpenTask(taskName);
            }
            catch (ArgumentException ex)
            {
                return null;
            }

            // Only the first trigger is described. The result is null when the task cannot be
            // opened.
            if (resultOpenTask != null && resultOpenTask.Triggers[0] != null)
            {

                return resultOpenTask.Triggers[0].ToString();

            }

            return null;

        }


        public DateTime? GetNextRunTime()
        {


            Task resultOpenTask;

            try
            {
                resultOpenTask = st.OpenTask(taskName);
            }
            catch (ArgumentException ex)
            {
                return null;
            }


            if (resultOpenTask == null)
            {
                return null;
            }

            // A logon trigger has no fixed time, so a task whose first trigger is one reports no
            // next run.
            if (resultOpenTask.Triggers[0].GetType() == typeof(OnLogonTrigger))
            {
                return null;
            }

            return resultOpenTask.NextRunTime;


        }

        public DateTime? GetMostRecentRunTime()
        {

        

            Task resultOpenTask;

            try
            {
                resultOpenTask = st.OpenTask(taskName);
            }
            catch (ArgumentException ex)
            {
                return null;
            }


            if (resultOpenTask == null)
            {
                return null;
            }

            // This is the same logon check as in GetNextRunTime, so logon tasks report no last run
            // either.
            if (resultOpenTask.Triggers[0].GetType() == typeof(OnLogonTrigger))
            {
                return null;
            }

            return resultOpenTask.GetMostRecentRunTime();


        }



        public void CreateTask(Trigger trigger)
        {
            // Null flags mean only the default RunOnlyIfLoggedOn is set.
            CreateTask(trigger, null);
        }

        public void CreateTask(Trigger trigger, TaskFlags? taskFlags)
        {
            List<Trigger> triggers = new List<Trigger>();
            triggers.Add(trigger);
            CreateTask(triggers, taskFlags);
        }

        public void CreateTask(List<Trigger> triggers, TaskFlags? taskFlags)
        {

            Task t;

            try
            {
                // An ArgumentException from CreateTask is taken to mean the name already exists.
                // That task is then opened and overwritten below.
                t = st.CreateTask(taskName);
            }
            catch (ArgumentException ex)
            {
                t = st.OpenTask(taskName);
            }

            try
            {

                t.ApplicationName = applicationPath;

                // Flags are reset rather than merged with those of a reopened task, and extra
                // flags are then ORed on. For example, DontStartIfOnBatteries gives
                // RunOnlyIfLoggedOn | DontStartIfOnBatteries.
                t.Flags = TaskFlags.RunOnlyIfLoggedOn;

                if (taskFlags != null)
                {
                    t.Flags = t.Flags | (TaskFlags)taskFlags;
                }

                // The task is tied to the user running this code, with a null password.
                t.SetAccountInformation(Environment.UserName, null);

                t.IdleWaitMinutes = 0;

                t.Priority = System.Diagnostics.ProcessPriorityClass.Normal;

                // Parameters are left untouched when null, so a reopened task keeps its old ones.
                if (parameters != null)
                {

                    t.Parameters = parameters;
                }


                // Clear out the existing triggers and add the new triggers to the
                // scheduled task.
                t.Triggers.Clear();

                foreach (Trigger trigger in triggers)
                {
                    t.Triggers.Add(trigger);
                }

                //Ins Schedule eintragen
                t.Save();
            }
            finally
            {
                // The task is released whether or not it could be set up and saved; a failure
                // reaches the caller.
                t?.Close();
            }
        }

        /// <summary>
        /// Starting at the current month, this adds a month after every periodicity steps across 12
        /// steps, wrapping past December once. For example, periodicity 3 in November: the count
        /// starts at 3, so November is added and the month 14 wraps to 2. February, May and August
        /// follow, giving four months. Periodicity 1 gives all twelve months. Periodicity 0, or 12
        /// and above, gives only the current month. The result depends on the date when it is
        /// called.
        /// </summary>
        public MonthsOfTheYear GetMonthsByPeriodicity(int periodicity)
        {
            MonthsOfTheYear result = 0;
            int currentMonth = DateTime.Now.Month;
            int currentCount = periodicity;

            //während ein Jahr
            for (int i = 0; i < 12; i++)
            {

                if (currentCount >= periodicity)
                {
                    result = result | GetMonthOfTheYear(currentMonth);
                    currentMonth = currentMonth + periodicity;
                    currentCount = 0;
                }

                if (currentMonth > 12)
                {
                    currentMonth = currentMonth - 12;
                }

                currentCount = currentCount + 1;

            }

            return result;

        }


        public MonthsOfTheYear GetMonthOfTheYear(int month)
        {


            switch (month)
            {
                case 1: return MonthsOfTheYear.January;
                case 2: return MonthsOfTheYear.February;
                case 3: return MonthsOfTheYear.March;
                case 4: return MonthsOfTheYear.April;
                case 5: return MonthsOfTheYear.May;
                case 6: return MonthsOfTheYear.June;
                case 7: return MonthsOfTheYear.July;
                case 8: return MonthsOfTheYear.August;
                case 9: return MonthsOfTheYear.September;
                case 10: return MonthsOfTheYear.October;
                case 11: return MonthsOfTheYear.November;
                case 12: return MonthsOfTheYear.December;
                // Any value outside 1 to 12 maps to January rather than failing.
                default: return MonthsOfTheYear.January;
            }
        }

        

        public void CreateLogonTask()
        {
            CreateLogonTask(false);
        }


        /// <summary>
        /// The task gets only a logon trigger. With true it also gets DontStartIfOnBatteries.
        /// </summary>
        public void CreateLogonTask(bool dontStartOnBatteries)
        {

            OnLogonTrigger triggerOnLogon = new OnLogonTrigger();
            if (dontStartOnBatteries == true)
            {
                CreateTask(triggerOnLogon, TaskFlags.DontStartIfOnBatteries);
            }
            else
            {
                CreateTask(triggerOnLogon);
            }
        }



    }


}
