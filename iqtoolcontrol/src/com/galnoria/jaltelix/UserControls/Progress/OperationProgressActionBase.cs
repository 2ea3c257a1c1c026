/*
 * Shared base for progress runners. It turns a fixed number of actions into percentages, times
 * each run, and writes the percentage and a remaining-time estimate into a ProgressWindow.
 * Subclasses override Execute, Report and Abort, which throw NotImplementedException here. Next
 * adds one step and passes the truncated total to the subclass's Report. BeforeExecute must run
 * before AfterExecute or UpdateEstimation, since both read the stopwatch that it creates.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Logger = com.galnoria.jaltelix.Init.Logger;
using com.galnoria.jaltelix.Utils;

namespace com.galnoria.jaltelix.UserControls.Progress
{
    public abstract class OperationProgressActionBase : IOperationProgressAction
    {
        protected const Logger.ModuleName _currentModule = Logger.ModuleName.Controls;

        public delegate void ProgressAction(IOperationProgress progress);

        /// <summary>
        /// Set and used by subclasses; UpdateEstimation dereferences it without a null check.
        /// </summary>
        protected ProgressWindow _progressWindow;
        protected string _taskName;
        protected ulong _actionsQuantity;
        protected double _step;
        protected double _actionsProcessed;
        private Stopwatch _watchTimer;


        /// <summary>
        /// Leaves _step and _actionsProcessed as they were. On a fresh instance _step is 0, so Next
        /// then always reports 0.
        /// </summary>
        public void Init(string taskName)
        {
            if (taskName.IsNullOrEmpty())
                Logger.ActiveLogger.Warning(_currentModule, "operation progress name is empty");
            _taskName = taskName;
            _actionsQuantity = 0;
        }

        public void Init(string taskName, ulong actionsQuantity)
        {
            Init(taskName);
            // actionsQuantity is unsigned, so this rejects only zero, which would otherwise make
            // _step infinite.
            if (actionsQuantity <= 0)
                throw new Exception("operation process class was not correctly initialized. action quantity should be more, than zero");
            _actionsQuantity = actionsQuantity;
            _actionsProcessed = 0;
            // _step is the percent per action, e.g. 100 / 8 = 12.5.
            _step = 100.0d / _actionsQuantity;
        }

        public virtual void Execute(Window window, ProgressAction action)
        {
            throw new NotImplementedException();
        }

        public virtual void Execute(ProgressAction action, IOperationProgress progress)
        {
            throw new NotImplementedException();
        }

        public virtual void Report(int percentProcessed, string message = "")
        {
            throw new NotImplementedException();
        }

        public virtual void Abort()
        {
            throw new NotImplementedException();
        }

        public void Next(string message = "")
        {
            // The running total keeps its fractions and only the reported value is truncated: with
            // 8 actions the reports are 12, 25, 37, 50 and so on.
            _actionsProcessed += _step;
            Report((int)_actionsProcessed, message);
        }

        public bool IsCanceled { get; set; }
        public event Action Completed;

        protected void BeforeExecute()
        {
            _watchTimer = Stopwatch.StartNew();
        }

        protected void AfterExecute()
        {
            TimeSpan ts = _watchTimer.Elapsed;
            // Milliseconds use at least two digits, so 5 ms prints as 05 and 123 ms as 123. Whole
            // days are not shown because only the Hours component is formatted.
            string elapsedTime = $"{ts.Hours:00}:{ts.Minutes:00}:{ts.Seconds:00}.{ts.Milliseconds:00}";
            Logger.ActiveLogger.Debug(_currentModule, "Task elapsed time: " + elapsedTime);
            _watchTimer.Reset();
        }


        /// <summary>
        /// Must run on the window's thread, because it sets WPF control properties directly.
        /// </summary>
        protected void UpdateEstimation(int percentage)
        {
            double estimatedMilliTime = 0;
            if (percentage > 0)
                estimatedMilliTime = _watchTimer.Elapsed.TotalMilliseconds * 100 / percentage - _watchTimer.Elapsed.TotalMilliseconds + 1000;
            var ts = TimeSpan.FromMilliseconds(estimatedMilliTime);
            var estimatedTime = $"{ts.Hours:00}:{ts.Minutes:00}:{ts.Seconds:00}";

            _progressWindow.ParsingProgressBar.Value = percentage;
            _progressWindow.EstimatedTimeLabel.Content = estimatedTime;
        }
    }
}
