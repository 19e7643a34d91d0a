namespace XapDeploymentTool.BackgroundTasks
{
    /// <summary>
    /// Marks a background task; nothing is called through it.
    /// </summary>
    public interface IBackgroundTask
    {
    }
}
