/*
 * Pairs a numeric task id with a task name, both fixed at construction.
 */
namespace Privobex.Security
{
	public class SecuredTask
	{
		public SecuredTask(int taskId, string taskName)
		{
			this.TaskId = taskId;

			this.TaskName = taskName;
		}

		public int TaskId { get; private set; }
		public string TaskName { get; private set; }
	}
}
