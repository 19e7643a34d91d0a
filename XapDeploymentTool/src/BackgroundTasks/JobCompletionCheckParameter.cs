/*
 * Holds one untyped value in a public field and has no other members.
 */
namespace XapDeploymentTool.BackgroundTasks
{
	public class JobCompletionCheckParameter
	{
		public object Parameter;
	}
}
