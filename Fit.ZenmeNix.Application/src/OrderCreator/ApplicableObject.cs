/*
 * Holds the display and behavior settings of one selectable item: name, badge and colors, image
 * sources, drag behavior, and two asynchronous callbacks that receive the AppFacade.
 */
using Fit.Base.Abstractions;
using Fit.Base.Utils;
using System;
using System.Text.Json;
using System.Threading.Tasks;

namespace Fit.ZenmeNix.Application.OrderCreator;

public class ApplicableObject
{
	/// <summary>
	/// Each instance gets a fresh id from IdGenerator unless an object initializer supplies one.
	/// </summary>
	public string UniqueId { get; init; } = IdGenerator.GenerateId();
	public string Name { get; set; }
	public bool IsSelected { get; set; }
	public string BadgeContent { get; set; }
	public string BadgeColor { get; set; } = "Primary";
	public string BackgroundColor { get; set; }
	public ISvgProvider SvgProvider { get; set; }
	public AsyncImageGenerator AsyncImageGenerator { get; set; }
	public DragBehavior DragBehavior { get; set; }
	public bool GetAsync { get; set; } = false;
	public Func<AppFacade, Task> OnApply { get; set; }
	public Func<AppFacade, Task> OnApplyToAll { get; set; }
}
