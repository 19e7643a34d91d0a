/*
 * Runs jobs one at a time on a WPF Dispatcher thread. Each job is a delegate plus a completion
 * check that is polled until it reports Completed or Failed. EnqueueJob adds a JobInfo to a FIFO
 * queue and posts ExecuteJob, which re-posts itself at Background priority while the queue is
 * non-empty and posts JobExecute whenever the head job is not running. JobExecute starts the head
 * job on its first pass and polls its check on later passes: Completed dequeues the job, Failed
 * clears the whole queue, and Incompleted polls again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using System.Diagnostics.Contracts;

namespace XapDeploymentTool.BackgroundTasks
{
    /// <summary>
    /// Executes job one after another
    /// </summary>
    public class WPFJobManager : IJobManager
    {
        class JobInfo
        {
            public Delegate JobHandler;
            public object[] Parameters;

            /// <summary>
            /// First param, the current parameters, result, job should write the next parameters to this
            /// </summary>
            public Func<object[], object[]> DynamicObtainParameters;
            public Func<JobCompletionCheckParameter, JobCompletionResult> JobCompletionCheck;
            /// <summary>
            /// One instance per job, handed to every poll of its check, so state the check writes
            /// survives between polls.
            /// </summary>
            public JobCompletionCheckParameter JobCompletionCheckParameter = new JobCompletionCheckParameter();
            /// <summary>
            /// Marks that the head job's handler has been started; it stays true while the
            /// completion check is being polled.
            /// </summary>
            public volatile bool IsExecuting = false;
        }
        private delegate void ExecuteJobHandler();

        private Dispatcher _dispatcher;
        private Queue<JobInfo> _jobList;

        public WPFJobManager(Dispatcher dispatcher)
        {
            if (dispatcher == null)
                throw new ArgumentNullException("dispatcher");

            _jobList = new Queue<JobInfo>();
            this._dispatcher = dispatcher;
        }

        /// <summary>
        /// The parameter transform is optional here; the job and its completion check must be
        /// given.
        /// </summary>
        public void EnqueueJob(
            Delegate job,
            Func<JobCompletionCheckParameter, JobCompletionResult> jobCompletionCheck,
            Func<object[], object[]> dynamicObtainParameters, params object[] parameters)
        {

            if (job == null)
                throw new ArgumentNullException("job");
            if (jobCompletionCheck == null)
                throw new ArgumentNullException("jobCompletionCheck");

            lock (_jobList)
            {
                _jobList.Enqueue(new JobInfo()
                {
                    JobHandler = job,
                    Parameters = parameters,
                    DynamicObtainParameters = dynamicObtainParameters,
                    JobCompletionCheck = jobCompletionCheck
                });
            }
            // Each enqueue posts its own ExecuteJob, and each one keeps re-posting itself, so
            // several polling loops can be live at once. All of them act only on the head of the
            // queue.
            _dispatcher.BeginInvoke(new ExecuteJobHandler(this.ExecuteJob), DispatcherPriority.Background, null);
        }

        public void EnqueueJob(Delegate job, Func<JobCompletionCheckParameter, JobCompletionResult> jobCompletionCheck, params object[] parameters)
        {
            if (job == null)
                throw new ArgumentNullException("job");
            if (jobCompletionCheck == null)
                throw new ArgumentNullException("jobCompletionCheck");

            lock (_jobList)
            {
                _jobList.Enqueue(new JobInfo() { JobHandler = job, Parameters = parameters, JobCompletionCheck = jobCompletionCheck });
            }
            _dispatcher.BeginInvoke(new ExecuteJobHandler(this.ExecuteJob), DispatcherPriority.Background, null);
        }

        private void JobExecute()
        {
            if (_jobList.Count > 0)
            {
                JobInfo jobInfo = _jobList.Peek();
                if (jobInfo.IsExecuting == false)
                {
                    object[] actualParameters = jobInfo.Parameters;

                    jobInfo.IsExecuting = true;
                    // The transform gets the stored parameters and returns the array actually
                    // passed to the handler. The stored Parameters field is not changed.
                    if (jobInfo.DynamicObtainParameters != null)
                        actualParameters = jobInfo.DynamicObtainParameters(actualParameters);

                    // The job runs synchronously on the UI thread. If it starts asynchronous work,
                    // the completion check is what detects the end. A job that throws fails as a
                    // failed completion check does, before the exception goes on.
                    try
                    {
                        // This is called from the dispatcher's own thread, so Invoke runs the
                        // handler inline and any exception surfaces here.
                        _dispatcher.Invoke(jobInfo.JobHandler, actualParameters);
                    }
                    catch
                    {
                        jobInfo.IsExecuting = false;
                        lock (_jobList)
                        {
                            _jobList.Clear();
                        }
                        throw;
                    }
                    // Posting the next pass, rather than checking inline, lets the dispatcher
                    // process other work before the first completion check.
                    _dispatcher.BeginInvoke(new ExecuteJobHandler(this.JobExecute));
                }
                else
                {
                    if (jobInfo.JobCompletionCheck != null)
                    {
                        // Example: a check that returns Incompleted twice and then Completed gives
                        // three polls, and the third dequeues the job. The next ExecuteJob pass
                        // then starts the following job.
                        switch (jobInfo.JobCompletionCheck(jobInfo.JobCompletionCheckParameter))
                        {
                            case JobCompletionResult.Completed:
                                jobInfo.IsExecuting = false;
                                lock (_jobList)
                                {
                                    _jobList.Dequeue();
                                }
                                break;
                            case JobCompletionResult.Failed:
                                jobInfo.IsExecuting = false;
                                lock (_jobList)
                                {
                                    // A failure drops every queued job, not only this one. The
                                    // ExecuteJob loops then stop because the queue is empty.
                                    _jobList.Clear();
                                }
                                break;
                            case JobCompletionResult.Incompleted:
                                _dispatcher.BeginInvoke(new ExecuteJobHandler(this.JobExecute), DispatcherPriority.Background, null);
                                break;
                        }
                    }
                    else
                    {
                        jobInfo.IsExecuting = false;
                        lock (_jobList)
                        {
                            _jobList.Dequeue();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns at once while the head job is executing, but the finally block re-posts this
        /// method either way, so polling continues until the queue empties.
        /// </summary>
        private void ExecuteJob()
        {
            if (_jobList.Count > 0)
            {
                JobInfo jobInfo = _jobList.Peek();
                try
                {
                    if (jobInfo.IsExecuting == true)
                    {
                        return;
                    }

                    _dispatcher.BeginInvoke(new ExecuteJobHandler(this.JobExecute), DispatcherPriority.Background, null);
                }
                finally
                {
                    //Pending until no job is pending
                    this._dispatcher.BeginInvoke(new ExecuteJobHandler(this.ExecuteJob), DispatcherPriority.Background, null);
                }
            }
        }

        /// <summary>
        /// True both after every job has finished and after a failure or an exception has cleared
        /// the queue.
        /// </summary>
        public bool IsCompleted
        {
            get { return _jobList.Count <= 0; }
        }
    }
}
