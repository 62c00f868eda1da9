using Fit.ZenmeNix.Application.OrderCreator;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;

namespace Fit.ZenmeNix.Application.UserInterface
{
  /// <summary>
  /// Represents a message to be displayed in the user interface.
  /// </summary>
  /// <remarks>
  /// This class defines the structure for messages that can be shown
  /// in the application's UI, including the title, text, and an optional image.
  /// </remarks>
  public class Message
  {
		/// <summary>
		/// Title of the message.
		/// </summary>
		public string Title { get; init; }

		/// <summary>
		/// Text of the message.
		/// </summary>
		public string Text { get; init; }

		/// <summary>
		/// Image name of the message.
		/// </summary>
		public string ImageName { get; init; }

		/// <summary>
		/// Buttons.
		/// </summary>
		public IReadOnlyList<Button> Buttons { get; init; } = Array.Empty<Button>();
    
		/// <summary>
    /// Represents the AutoAction as a virtual property.
    /// </summary>
    public virtual Func<AppFacade, Task> AutoAction { get; set; }

		/// <summary>
		/// Represents the delay before the AutoAction runs.
		/// </summary>
		public TimeSpan? AutoActionDelay { get; set; }

		/// <summary>
		/// Indicates whether the user can move to the next step.
		/// </summary>
		public bool CanGoToNextStep { get; set; }

		/// <summary>
		/// Indicates whether the user can go back to the previous step.
		/// </summary>
		public bool CanGoToPreviousStep { get; set; }

		#region Button
    /// <summary>
    /// Button.
    /// </summary>
    public class Button
    {
      /// <summary>
      /// Text.
      /// </summary>
      public string Text { get; set; }

      /// <summary>
      /// Action.
      /// </summary>
      public Func<AppFacade, Task> Action { get; set; }
    }
    #endregion
  }

	#region State
	/// <summary>
	/// Represents the state of the flow in the user interface.
	/// </summary>
	/// <remarks>
	/// This record defines the structure for the flow state, including
	/// the layers, the media source selection and the progress.
	/// </remarks>
	public record State
	{
		/// <summary>
		/// Gets or sets the list of layers in the UI state.
		/// </summary>
		public IImmutableList<Layer> Layers { get; init; } = ImmutableList<Layer>.Empty;

		/// <summary>
		/// Indicates if the state is currently running actions.
		/// </summary>
		public bool RunningActions { get; init; }

		/// <summary>
		/// Indicates if the state is currently changing the media directory.
		/// </summary>
		public bool ChangingMediaDirectory { get; init; }

		/// <summary>
		/// Gets or sets the selected media directory loader.
		/// </summary>
		public MediaDirectoryLoader SelectedMediaDirectoryLoader { get; init; }

		/// <summary>
		/// Gets or sets the selected media source.
		/// </summary>
		public Subflows.MediaSources.MediaSource SelectedMediaSource { get; init; }

		/// <summary>
		/// Gets or sets the previous selected media source.
		/// </summary>
		public Subflows.MediaSources.MediaSource PreviousSelectedMediaSource { get; init; }

		/// <summary>
		/// Gets or sets the error message for the next step.
		/// </summary>
		public string NextStepError { get; init; }

		/// <summary>
		/// Gets or sets the refresh guid.
		/// </summary>
		public Guid Refresh { get; init; } = Guid.NewGuid();

		/// <summary>
		/// Gets or sets the one-time message.
		/// </summary>
		public string OneTimeMessage { get; init; } = string.Empty;

		/// <summary>
		/// Gets or sets the progress percentage.
		/// </summary>
		public double? ProgressPercentage { get; init; } = null;

		/// <summary>
		/// Gets or sets the AllFonts.
		/// </summary>
		public ImmutableList<Fit.Base.Utils.CustomFont> AllFonts { get; init; } = ImmutableList<Fit.Base.Utils.CustomFont>.Empty;
	}
	#endregion

	#region LanguageState
	/// <summary>
	/// Represents the state of the language in the user interface.
	/// </summary>
	public record LanguageState
	{
		/// <summary>
		/// Gets or sets the refresh guid.
		/// </summary>
		public Guid Refresh { get; init; }
	}
	#endregion
	
  /// <summary>
  /// Represents a layer in the UI state.
  /// </summary>
  /// <remarks>
  /// This record defines the structure for a layer, including
  /// the flow info identifier, the step component and the step.
  /// </remarks>
  public record Layer(Guid FlowInfoId, StepComponent Component, Step Step);

	#region Extensions
	/// <summary>
	/// Extension methods.
	/// </summary>
	public static class StateExtensions
	{
		/// <summary>
		/// Supports next step.
		/// </summary>
		public static bool SupportsNextStep(this State state)
		{
			// The last layer is the one on top, and only its step decides. Last() throws on an
			// empty Layers list, which is the default, so at least one layer is required.
			return state.Layers.Last().Step.SupportsNextStep();
		}

		/// <summary>
		/// Supports previous step.
		/// </summary>
		public static bool SupportsPreviousStep(this State state)
		{
			// Same rule as SupportsNextStep: this throws when no layer exists.
			return state.Layers.Last().Step.SupportsPreviousStep();
		}

		/// <summary>
		/// Supports step control.
		/// </summary>
		public static bool SupportsStepControl(this State state)
		{
			// Same rule: this reads only the top layer and throws when Layers is empty.
			return state.Layers.Last().Step.SupportsStepControl();
		}
	}
	#endregion
}
