// GoalViewModel.cs has "using KellermanSoftware.WinRTDemo.Models;" but uses nothing from it and no part holds the
// namespace: declared here (empty) so the using resolves.
namespace KellermanSoftware.WinRTDemo.Models
{
}
