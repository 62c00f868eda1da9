using Fit.ZenmeNix.Application.UserInterface.Steps;
using Fit.ZenmeNix.Domain.Diagnostics.Entities;

namespace Fit.ZenmeNix.Application.UserInterface.Flows;

/// <summary>
/// Yields no steps of its own here.
/// </summary>
public class OperatorModeFlow : Flow {
}
