using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Xml.Serialization;

namespace Fit.ZenmeNix.Application
{
  /// <summary>
  /// Application settings
  /// </summary>
  [Serializable]
  public class AppSettings
  {
    #region Display properties
    /// <summary>
    /// Available options
    /// </summary>
    public List<AvailableOption> AvailableOptions { get; set; } = new();

    /// <summary>
    /// Image quality in percentage
    /// </summary>
    public int ImageQualityValue { get; set; } = 80;

    /// <summary>
    /// Display common directories
    /// </summary>
    public bool DisplayCommonDirectories { get; set; } = true;

    /// <summary>
    /// Display removable device
    /// </summary>
    public bool DisplayRemovableDevice { get; set; } = true;

    /// <summary>
    /// Display select directory
    /// </summary>
    public bool DisplaySelectDirectory { get; set; } = true;

    /// <summary>
    /// Display select files
    /// </summary>
    public bool DisplaySelectFiles { get; set; } = true;
    #endregion

    #region Other properties
    /// <summary>
    /// Print resolution
    /// </summary>
    public int PrintResolution { get; set; } = 300;

    /// <summary>
    /// Number of days before order elimination
    /// </summary>
    public int NumberOfDaysBeforeOrderElimination { get; set; } = 10;

    /// <summary>
    /// Custom directory #1
    /// </summary>
    public string CustomDirectory1 { get; set; }

    /// <summary>
    /// Custom directory #2
    /// </summary>
    public string CustomDirectory2 { get; set; }

    /// <summary>
    /// Custom color profile
    /// </summary>
    public string CustomColorProfile { get; set; }

    /// <summary>
    /// Unit of measure
    /// </summary>
    public string UnitOfMeasure { get; set; } = "Centimeters";

    /// <summary>
    /// Interface language
    /// </summary>
    public string Language { get; set; }

    /// <summary>
    /// Support photo sorting
    /// </summary>
    public bool SupportsPhotoSorting { get; set; }

    /// <summary>
    /// Enable Light Matte on 8x10's
    /// </summary>
    public bool EnableLightMatteOn8x10 { get; set; }
    #endregion

    #region AvailableOption
    /// <summary>
    /// Available option
    /// </summary>
    [Serializable]
    public class AvailableOption
    {
      /// <summary>
      /// Option key
      /// </summary>
      public string OptionKey { get; set; }

      /// <summary>
      /// Option value
      /// </summary>
      public string OptionValue { get; set; }

      /// <summary>
      /// Parent option key
      /// </summary>
      public string ParentOptionKey { get; set; }

      /// <summary>
      /// Parent option value
      /// </summary>
      public string ParentOptionValue { get; set; }

      /// <summary>
      /// Product identifier
      /// </summary>
      public string ProductId { get; set; }

      /// <summary>
      /// Value
      /// </summary>
      public bool Value { get; set; }
    }
    #endregion
  }
}
