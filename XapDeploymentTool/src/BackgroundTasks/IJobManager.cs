/*
 * Declares a job queue that takes any delegate with arguments, paired with a completion check
 * returning a JobCompletionResult, and reports overall completion.
 */
using System;

namespace XapDeploymentTool.BackgroundTasks
{
    public interface IJobManager
    {
        void EnqueueJob(Delegate job, Func<JobCompletionCheckParameter, JobCompletionResult> jobCompletionCheck, Func<object[], object[]> dynamicObtainParameters, params object[] parameters);

        void EnqueueJob(Delegate job, Func<JobCompletionCheckParameter, JobCompletionResult> jobCompletionCheck, params object[] parameters);

        bool IsCompleted
        {
            get;
        }
    }
}
