/*
 * Holds one text label with its text value.
 */
namespace TaskManager
{
    public class TaskHeader
    {
        public string label { get; set; }
        public string Value { get; set; }
    }
}
