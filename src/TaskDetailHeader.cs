/*
 * Pairs one task with its list of label and value header entries.
 */
using System.Collections.Generic;

namespace TaskManager
{
    public class TaskDetailHeader
    {
        public Task TaskDetail { get; set; }
        public List<TaskHeader> TaskHeader { get; set; }
    }
}
