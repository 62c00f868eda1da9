using Fit.Base.Services;
using System;

namespace Fit.ZenmeNix.Application
{
  /// <summary>
  /// Translation keys
  /// </summary>
  public static class TranslationKeys
  {
    /// <summary>
    /// Option description
    /// </summary>
    /// <param name="optionKey">Option key</param>
    public static TranslationRequest OptionDescription(string optionKey)
    {
      return new TranslationRequest($"{optionKey}.Description", null);
    }

    /// <summary>
    /// Option label
    /// </summary>
    /// <param name="optionKey">Option key</param>
    public static TranslationRequest OptionLabel(string optionKey)
    {
      return new TranslationRequest($"{optionKey}.Label", null);
    }

    /// <summary>
    /// Option value description
    /// </summary>
    /// <param name="optionKey">Option key</param>
    /// <param name="optionValueId">Option value identifier</param>
    public static TranslationRequest OptionValueDescription(string optionKey, string optionValueId)
    {
      // Spaces become underscores so that "Glossy Paper" gives key
      // "Finish.Glossy_Paper.Description". A null optionValueId throws.
      return new TranslationRequest($"{optionKey}.{optionValueId.Replace(" ", "_")}.Description", null);
    }

    /// <summary>
    /// Option value name
    /// </summary>
    /// <param name="optionKey">Option key</param>
    /// <param name="optionValueId">Option value identifier</param>
    /// <param name="title">Option value title</param>
    public static TranslationRequest OptionValueName(string optionKey, string optionValueId, string title)
    {
      // If the key has no translation, the title is set as the default value. The key shape
      // matches OptionValueDescription except for the final segment.
      return new TranslationRequest($"{optionKey}.{optionValueId.Replace(" ", "_")}.Name", null) { DefaultValue = title };
    }

    /// <summary>
    /// Product name
    /// </summary>
    /// <param name="productId">Product identifier</param>
    public static TranslationRequest ProductName(string productId)
    {
      // Keys take the form "Product.{id}.Name". Option keys carry no prefix, so an option key
      // "Product" would share this namespace.
      return new TranslationRequest($"Product.{productId}.Name", null);
    }
  }
}
