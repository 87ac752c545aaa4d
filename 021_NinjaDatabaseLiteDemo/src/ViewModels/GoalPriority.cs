/*
 * Goal priority levels; their order gives PriorityInt its values 0, 1 and 2.
 */
namespace NinjaDatabaseLite.Demo.ViewModels
{
    public enum GoalPriority { Low, Medium, High }
}
