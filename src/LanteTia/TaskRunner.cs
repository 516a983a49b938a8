using System.Reflection;
using System.Text.Json;
using System.Timers;
using LanteTia.Interfaces;
using LanteTia.UniversalTasks;
using Microsoft.Extensions.Logging;

namespace LanteTia
{
    /// <summary>
    /// One item of the task list file: the task's class name in LanteTia.UniversalTasks, its ids,
    /// the timer interval in ms, whether it runs and its Additional text.
    /// </summary>
    class TaskListItem
    {
        public string Name { get; set; }
        public int Id { get; set; }
        public int Type { get; set; }
        public double Interval { get; set; }
        public bool Enabled { get; set; }
        public string Additional { get; set; }
    }

    /// <summary>
    /// Sets up the universal tasks from the task list and runs each on its own timer: a tick sends
    /// the task's result, if any, through its Sender. A failing task is logged and the others go on.
    /// </summary>
    class TaskRunner
    {
        private readonly ILogger _logger;
        private readonly Dictionary<IUniversalTask, ElapsedEventHandler> _handlers = new Dictionary<IUniversalTask, ElapsedEventHandler>();

        private readonly List<IUniversalTask> _tasks = new List<IUniversalTask>();

        public TaskRunner(string taskListPath, IMonitoringInformationSender sender, int compId, ILogger logger)
        {
            _logger = logger;
            var items = JsonSerializer.Deserialize<List<TaskListItem>>(File.ReadAllText(taskListPath));
            foreach (var item in items)
            {
                try
                {
                    // Every task is a singleton reached through its static getInstance().
                    var task = (IUniversalTask)typeof(TaskRunner).Assembly
                        .GetType("LanteTia.UniversalTasks." + item.Name, true)
                        .GetMethod("getInstance", BindingFlags.Public | BindingFlags.Static)
                        .Invoke(null, null);
                    task.Id = item.Id;
                    task.Type = item.Type;
                    task.CompId = compId;
                    task.Sender = sender;
                    task.Enabled = item.Enabled;
                    if (task is IUseAdditional useAdditional)
                    {
                        useAdditional.Additional = item.Additional;
                    }
                    task.Timer.Interval = item.Interval;
                    ElapsedEventHandler handler = (_, _) => Run(task);
                    task.Timer.Elapsed += handler;
                    _handlers[task] = handler;
                    _tasks.Add(task);
                }
                catch (Exception e)
                {
                    _logger.LogError(e, $"Task {item.Name} {item.Id} was not set up: {e.Message}");
                }
            }
        }

        /// <summary>Starts the timers of the enabled tasks.</summary>
        public void Start()
        {
            foreach (var task in _tasks)
            {
                try
                {
                    // DiskQMonitoring starts its timer and its counter sampler itself.
                    if (task is DiskQMonitoring diskQMonitoring)
                    {
                        diskQMonitoring.ApplySettings();
                    }
                    else if (task.Enabled)
                    {
                        task.Timer.Start();
                    }
                }
                catch (Exception e)
                {
                    _logger.LogError(e, $"Task {task.GetType().Name} {task.Id} did not start: {e.Message}");
                }
            }
        }

        /// <summary>Stops the timers and detaches the ticks, so the singletons can be set up again.</summary>
        public void Stop()
        {
            foreach (var task in _tasks)
            {
                task.Timer.Stop();
                task.Timer.Elapsed -= _handlers[task];
                if (task is DiskQMonitoring diskQMonitoring)
                {
                    // Disabled, ApplySettings ends the sampler.
                    diskQMonitoring.Enabled = false;
                    try
                    {
                        diskQMonitoring.ApplySettings();
                    }
                    catch (Exception e)
                    {
                        _logger.LogError(e, $"Task DiskQMonitoring {task.Id} did not stop cleanly: {e.Message}");
                    }
                }
            }
        }

        /// <summary>
        /// One tick; a tick that comes while the task's previous one still runs is skipped, and a
        /// limited task's timer stops once it has run.
        /// </summary>
        private void Run(IUniversalTask task)
        {
            if (!Monitor.TryEnter(task))
            {
                return;
            }
            try
            {
                if (task is IRunsLimited { WasRunned: true })
                {
                    return;
                }
                var model = task.GetMonitoringModelToSend();
                task.TimesTaken++;
                if (model != null)
                {
                    task.Sender.Send(model);
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"Task {task.GetType().Name} {task.Id} failed: {e.Message}");
            }
            finally
            {
                if (task is IRunsLimited { WasRunned: true })
                {
                    task.Timer.Stop();
                }
                Monitor.Exit(task);
            }
        }
    }
}
