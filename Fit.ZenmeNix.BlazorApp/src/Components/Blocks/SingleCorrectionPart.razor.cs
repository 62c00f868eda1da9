/*
 * Shows one labelled numeric input for a correction value as a MudNumericField<double>. Label,
 * step and bounds come straight from the parameters, and each edit is sent to the OnSet callback.
 * The component keeps no copy of the edited number, so the field shows a new value only when the
 * parent passes it back through Value.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;
using System;
using System.Threading.Tasks;

namespace Fit.ZenmeNix.BlazorApp.Components.Blocks;

/// <summary>
/// Одиночная корректирующая часть.
/// </summary>
public class SingleCorrectionPart : ViewBase
{
    #region Параметры

    /// <summary>
    /// Обработчик изменения значения.
    /// </summary>
    [Parameter]
    public Func<double, Task> OnChange { get; set; }

    /// <summary>
    /// Обработчик установки значения.
    /// </summary>
    [Parameter]
    public Func<double, Task> OnSet { get; set; }

    /// <summary>
    /// Наименование.
    /// </summary>
    [Parameter]
    public string Text { get; set; }

    /// <summary>
    /// Текущее значение.
    /// </summary>
    [Parameter]
    public double Value { get; set; }

    /// <summary>
    /// Минимальная граница.
    /// </summary>
    [Parameter]
    public double Min { get; set; } = -100;

    /// <summary>
    /// Максимальная граница.
    /// </summary>
    [Parameter]
    public double Max { get; set; } = 100;

    /// <summary>
    /// Шаг.
    /// </summary>
    [Parameter]
    public double Step { get; set; } = 1;

    #endregion

    /// <summary>
    /// Построение разметки: числовое поле с очисткой.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers 0–9 are fixed literals so the renderer can match frames between
        // renders; they must stay constant and unique within this method.
        builder.OpenComponent<MudNumericField<double>>(0);
        builder.AddComponentParameter(1, "Value", Value);
        builder.AddComponentParameter(2, "Label", Text);
        builder.AddComponentParameter(3, "Step", Step);
        builder.AddComponentParameter(4, "Min", Min);
        builder.AddComponentParameter(5, "Max", Max);
        // Clearable adds a clear button to the field, and ClearIcon gives that button's SVG path
        // markup.
        builder.AddComponentParameter(6, "Clearable", true);
        builder.AddComponentParameter(7, "ClearIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 6.41L17.59 5 12 10.59 6.41 5 5 6.41 10.59 12 5 17.59 6.41 19 12 13.41 17.59 19 19 17.59 13.41 12z\"/>");
        builder.AddComponentParameter(8, "Variant", Variant.Outlined);
        // The field raises ValueChanged with the new double on each edit. The handler awaits OnSet
        // with it, and this component is the callback receiver.
        builder.AddComponentParameter(9, "ValueChanged", EventCallback.Factory.Create<double>(this, async (double value) =>
        {
            await OnSet.Invoke(value);
        }));
        builder.CloseComponent();
    }
}
