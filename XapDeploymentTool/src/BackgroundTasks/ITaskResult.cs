/*
 * Describes a task outcome: a settable result and captured exception, plus the task object.
 */
using System;

namespace XapDeploymentTool.BackgroundTasks
{
    public interface ITaskResult
    {
        object Result
        {
            get;
            set;
        }

        Exception CapturedException
        {
            get;
            set;
        }

        object BackgroundTask
        {
            get;
        }

    }
}
