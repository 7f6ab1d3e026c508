/*
 * Drives health-center tasks from TasksFactory through this process's scheduler. It checks the
 * next run time and interval that each frequency gives, and the status a task reads back after
 * runs, disabling and a backdated setting date. Every test schedules under the one name in _name,
 * so a later Scheduled call overwrites what the scheduler holds for task objects made earlier.
 * Dispose deletes that task and then releases the exclusive hold on the service taken when the
 * instance is built. Scheduled builds and registers a task; RunToEnd starts a run and polls until
 * the state leaves Running.
 */
using System;
using System.Linq;
using Intel.EVLEVIA.PCHealthCenter.Common;
using Intel.EVLEVIA.Tests;
using Intel.EVLEVIA.Utils;
using TaskScheduler;
using Xunit;
using static Intel.EVLEVIA.ServiceManager.Tests.Service;

namespace Intel.EVLEVIA.PCHealthCenter.Tests
{
    /// <summary>
    /// How a health-center task is scheduled from its data and what state it reports from the
    /// scheduler's record, on the stand-in scheduler of this process (the service's folder, held
    /// exclusively).
    /// </summary>
    public sealed class TaskRulesTests : IDisposable
    {
        /// <summary>
        /// The hold is taken when the test instance is built and released last in Dispose, after
        /// the task under _name is deleted.
        /// </summary>
        private readonly IDisposable _exclusive = RunningService.Exclusive();
        private readonly string _name = "evlevia-rules";

        public void Dispose()
        {
            try
            {
                // A FileNotFoundException from the delete is ignored, so Dispose goes on to
                // release the exclusive hold.
                HealthCenterTests.Scheduler().DeleteTask(_name, 0);
            }
            catch (System.IO.FileNotFoundException)
            {
            }
            _exclusive.Dispose();
        }

        /// <summary>
        /// Builds a Default-type task that runs /bin/sh with the given arguments at the given whole
        /// hour, with its setting date now, and registers it. The day counts for weekly and monthly
        /// schedules; the daily test passes Sunday and still expects a run within a day.
        /// </summary>
        private WindowsTaskSchedulerTask Scheduled(TaskFrequency frequency, DayOfWeek day, int hour, string arguments = "-c true")
        {
            var task = (WindowsTaskSchedulerTask)TasksFactory.GetTask(new TaskData
            {
                Name = _name, TaskType = TaskType.Default, TaskFrequency = frequency, DayOfWeek = day, TimeOfDay = TimeSpan.FromHours(hour),
                ExecutionCommand = "/bin/sh", ExecutionCommandArguments = arguments, TaskSchedulingSettingDate = DateTime.Now
            }, EvleviaLogger.Instance);
            task.ScheduleTask();
            return task;
        }

        private static TaskStatus RunToEnd(HealthCenterTaskBase task)
        {
            Assert.True(task.Run());
            // WaitFor polls the state until it stops reading Running and returns that final state,
            // such as Success or Failure.
            return WaitFor(() => task.State, state => state != TaskStatus.Running);
        }

        [Fact]
        public void DailyWeeklyAndMonthlySchedules()
        {
            // Weekly on Wednesday at 3: the next run falls on a Wednesday at hour 3, and the
            // interval is 7 days.
            var weekly = Scheduled(TaskFrequency.Weekly, DayOfWeek.Wednesday, 3);
            Assert.Equal(TaskFrequency.Weekly, weekly.ScheduledTaskData.ScheduledInterval);
            Assert.Equal(DayOfWeek.Wednesday, weekly.NextTimeScheduled.DayOfWeek);
            Assert.Equal(3, weekly.NextTimeScheduled.Hour);
            Assert.Equal(7, weekly.NextScheduleInterval);

            var daily = Scheduled(TaskFrequency.Daily, DayOfWeek.Sunday, 5);
            // Daily at hour 5 is due within the next 24 hours whatever day is passed, with an
            // interval of 1 day.
            Assert.InRange(daily.NextTimeScheduled, DateTime.Now, DateTime.Now.AddDays(1));
            Assert.Equal(1, daily.NextScheduleInterval);

            // Monthly: the first of the task's weekdays in the month.
            var monthly = Scheduled(TaskFrequency.Monthly, DayOfWeek.Tuesday, 22);
            Assert.Equal(DayOfWeek.Tuesday, monthly.NextTimeScheduled.DayOfWeek);
            // A month's first Tuesday always falls on day 1 to 7, and the gap to the next month's
            // first Tuesday is 28 or 35 days.
            Assert.InRange(monthly.NextTimeScheduled.Day, 1, 7);
            Assert.InRange(monthly.NextScheduleInterval, 28, 35);
            Assert.True(monthly.IsConfigurationConsistent);

            // Another schedule set outside is a misconfiguration, not tampering; another program is.
            monthly.SaveTaskSignDetails();
            Scheduled(TaskFrequency.Daily, DayOfWeek.Tuesday, 22);
            Assert.False(monthly.IsConfigurationConsistent);
            Assert.True(monthly.CheckTaskSignature());
            Scheduled(TaskFrequency.Monthly, DayOfWeek.Tuesday, 22, "-c false");
            Assert.False(monthly.CheckTaskSignature());
        }

        [Fact]
        public void StateFollowsTheRunsTheDisablingAndAMissedRun()
        {
            // A task built from data but never scheduled reads NotConfigured.
            var task = (WindowsTaskSchedulerTask)TasksFactory.GetTask(new TaskData { Name = _name, TaskFrequency = TaskFrequency.Daily }, EvleviaLogger.Instance);
            Assert.Equal(TaskStatus.NotConfigured, task.State);

            // Daily, an hour ago, with a shell command that exits with code 3.
            task = Scheduled(TaskFrequency.Daily, DayOfWeek.Sunday, DateTime.Now.AddHours(-1).Hour, "-c \"exit 3\"");
            Assert.Equal(TaskStatus.Configured, task.State);
            // Scheduled two days ago and never run: the last daily run was missed.
            task.TaskSchedulingSettingDate = DateTime.Now.AddDays(-2);
            // Moving only the setting date back two days, with no run recorded, flips the state
            // from Configured to Unsuccessful.
            Assert.Equal(TaskStatus.Unsuccessful, task.State);
            Assert.True(task.IsIncomplete);

            Assert.Equal(TaskStatus.Failure, RunToEnd(task));
            // Exit code 3 comes back as LastError in eight-digit hexadecimal, 0x00000003.
            Assert.Equal("0x00000003", task.LastError);
            Assert.True(task.LogErrorMessage);
            // Marking the failure message as sent, with the warning time one second ahead, turns
            // LogErrorMessage off. The two-second sleep moves the clock past that time, so the
            // next failed run counts as failing again and logging resumes.
            task.TaskData.TaskFailedErrorMessageWasSent = true;
            task.TaskData.LastUnsucesfullWarning = DateTime.Now.AddSeconds(1);
            Assert.False(task.LogErrorMessage);
            System.Threading.Thread.Sleep(2000);
            RunToEnd(task);
            Assert.True(task.TaskFailedAgain);
            Assert.True(task.LogErrorMessage);

            // The changed arguments take effect only after rescheduling; the next run exits 0 and
            // reads Success.
            task.TaskData.ExecutionCommandArguments = "-c true";
            task.ScheduleTask();
            Assert.Equal(TaskStatus.Success, RunToEnd(task));

            // Disable reschedules the task into a Disabled state that still matches its data, and
            // Run then refuses with false.
            task.TaskData.TaskFrequency = TaskFrequency.Disable;
            task.ScheduleTask();
            Assert.Equal(TaskStatus.Disabled, task.State);
            Assert.True(task.IsConfigurationConsistent);
            Assert.False(task.Run());
        }
    }
}
