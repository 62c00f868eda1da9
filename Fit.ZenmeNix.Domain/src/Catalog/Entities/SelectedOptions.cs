/*
 * Maps option keys to chosen value ids; the debugger shows the pairs sorted by key as "key=value"
 * joined with commas.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Fit.ZenmeNix.Domain.Catalog.Entities;


[DebuggerDisplay("{DebuggerDisplay} ")]
public class SelectedOptions : Dictionary<string, string>
{
    public string DebuggerDisplay
    {
        get
        {
            return string.Join(", ",
                this.OrderBy(x => x.Key)
                    .Select(x => $"{x.Key}={x.Value}")
            );
        }
    }
}
