/*
 * Contract for progress runners that extends IOperationProgress. One Execute overload runs a
 * ProgressAction under a window, the other reports into a caller-supplied IOperationProgress, and
 * Abort cancels.
 */
using System;
using System.Windows;
using com.galnoria.jaltelix.Utils;

namespace com.galnoria.jaltelix.UserControls.Progress
{
    internal interface IOperationProgressAction : IOperationProgress
    {
        event Action Completed;

        void Execute(Window window, OperationProgressActionBase.ProgressAction action);

        void Execute(OperationProgressActionBase.ProgressAction action, IOperationProgress progress);

        void Abort();
    }
}
