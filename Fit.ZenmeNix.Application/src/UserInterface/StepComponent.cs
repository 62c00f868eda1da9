/*
 * Names a view and carries an argument object that GetViewArgs flattens into a name-to-value map
 * for that view. Each instance gets its own Guid, which is passed along as StepComponentId.
 */
using System.Reflection;

namespace Fit.ZenmeNix.Application.UserInterface;

public record StepComponent(string ViewName, object Args)
{
    public Dictionary<string, object> GetViewArgs()
    {
        Dictionary<string, object> viewArgs = new()
        {
            {"StepComponentId", Id}
        };

        // For example, Args = new { Title = "x", Count = (int?)null } yields StepComponentId and
        // Title, because properties whose value is null are left out.
        if (Args != null)
        {
            object args = Args;
            PropertyInfo[] properties = args.GetType()
                .GetProperties().Where(x => x.CanRead).ToArray();

            foreach (PropertyInfo property in properties)
            {
                object value = property.GetValue(args);
                if (value != null)
                {
                    // A property named StepComponentId would overwrite the Id entry added above.
                    viewArgs[property.Name] = value;
                }
            }
        }

        return viewArgs;
    }

    public Guid Id { get; } = Guid.NewGuid();
}
