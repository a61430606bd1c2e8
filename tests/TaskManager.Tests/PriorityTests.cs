/*
 * Checks that priority and severity codes, values and texts map onto each other, with client,
 * vertical and language 0. A value is looked up only by its exact code: "h" and the text "Major"
 * both give 0. A value with no code gives an empty code and an empty text.
 */
using Xunit;

namespace TaskManager.Tests
{
    public class PriorityTests
    {
        private readonly Task task = new Task();

        [Fact]
        public void PriorityCodesValuesAndTextsMatch()
        {
            Assert.Equal(new[] { "H", "M", "L" }, task.GetAllPriorities(0, 0, 0, 0).Keys);
            Assert.Equal("M", task.GetPriorityCode(task.GetPriorityValue("M")));
            Assert.Equal("Low", task.GetPriorityText(0, 0, 0, 3));
            Assert.Equal(0, task.GetPriorityValue("h"));
            Assert.Equal("", task.GetPriorityCode(0));
            Assert.Equal("", task.GetPriorityText(0, 0, 0, 4));
        }

        [Fact]
        public void SeverityCodesValuesAndTextsMatch()
        {
            Assert.Equal(new[] { "CR", "MA", "MI" }, task.GetAllSeverities(0, 0, 0, 0).Keys);
            Assert.Equal("CR", task.GetSeverityCode(task.GetSeverityValue("CR")));
            Assert.Equal("Critcal", task.GetSeverityText(0, 0, 0, 1));
            Assert.Equal(0, task.GetSeverityValue("Major"));
            Assert.Equal("", task.GetSeverityCode(7));
            Assert.Equal("", task.GetSeverityText(0, 0, 0, 0));
        }
    }
}
