/*
 * Three ordered priority levels, implicitly numbered 0 (Low) through 2 (High).
 */
namespace KellermanSoftware.WinRTDemo.ViewModels
{
    public enum GoalPriority { Low, Medium, High }
}
