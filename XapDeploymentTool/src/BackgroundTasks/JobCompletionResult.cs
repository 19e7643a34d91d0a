/*
 * The three states a completion check reports: incompleted, completed, failed.
 */
namespace XapDeploymentTool.BackgroundTasks
{
    public enum JobCompletionResult
    {
        Incompleted,
        Completed,
        Failed
    }
}
