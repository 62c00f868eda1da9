/*
 * Lets the user manage image files under MainDirectory: a left pane lists its direct subfolders,
 * leaving out any folder named cache in any letter case, and a right pane shows the files of the
 * selected folder as a virtualized grid of image tiles. Toolbar buttons add, rename and delete
 * folders through dialogs, upload files by picker or by dropping them on the grid, and delete the
 * selected file. All handlers share currentDirectory, currentFile, subDirectories and
 * selectedDirName, and BuildRenderTree draws only from these fields. Every folder change re-reads
 * subDirectories from disk before the handler asks for a re-render. Nothing is drawn while State
 * is null.
 */
using Fit.Base.Services;
using Fit.Base.Utils;
using Fit.ZenmeNix.Application;
using Fit.ZenmeNix.Base;
using Fit.ZenmeNix.BlazorApp.Components.Dialogs;
using Fit.Flazor;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

#pragma warning disable CS0649

namespace Fit.ZenmeNix.BlazorApp.Components.Parts;

public class ThemesAndClipartsPart : OrderCreatorViewBase
{
    #region FIELDS

    /// <summary>
    /// Base CSS class of the drop overlay, and the value that ClearDragClass restores.
    /// </summary>
    private const string DefaultDragClass = "";
    /// <summary>
    /// Full path of the folder highlighted in the list. It is the MudList value, so it has to equal
    /// the FullName of a subDirectories entry for SelectDirectory to find it. It is null once no
    /// folder is left.
    /// </summary>
    private string selectedDirName;
    /// <summary>
    /// Extra CSS classes for the grid overlay. SetDragClass switches them on when a drag enters,
    /// and ClearDragClass resets them on drop, leave or end.
    /// </summary>
    private string _dragClass = DefaultDragClass;

    #endregion


    #region PARAMETERS

    /// <summary>
    /// Used as the Accept attribute of both file inputs and again as a substring test in
    /// OnInputFileChanged. That test lowercases the file's extension, so an entry written in upper
    /// case never matches.
    /// </summary>
    [Parameter]
    public string AcceptedExtensions { get; set; }

    /// <summary>
    /// Root of the managed tree, read in OnInitialized. New and renamed folders must resolve to
    /// direct children of it, as IsChildOfMainDirectory checks.
    /// </summary>
    [Parameter]
    public DirectoryInfo MainDirectory { get; set; }

    #endregion


    #region PROPERTIES

    /// <summary>
    /// Folder whose files fill the grid and where uploads are written. It is MainDirectory itself
    /// when there were no listed subfolders at start, and null after the last subfolder is deleted.
    /// </summary>
    private DirectoryInfo currentDirectory { get; set; }
    /// <summary>
    /// Tile picked in the grid. It is matched to tiles by Name only, which is unique within one
    /// folder.
    /// </summary>
    private FileInfo currentFile { get; set; }
    /// <summary>
    /// Direct subfolders of MainDirectory except cache, in the order GetDirectories returns them.
    /// It stays null when none existed at start, which hides the whole left pane until AddDirectory
    /// fills it.
    /// </summary>
    private List<DirectoryInfo> subDirectories { get; set; }

    #endregion


    #region METHODS

    protected override void OnInitialized()
    {
        base.OnInitialized();
        currentDirectory = MainDirectory;

        // Only when at least one subfolder other than cache exists is the list built and its first
        // entry selected. Otherwise currentDirectory stays MainDirectory and subDirectories stays
        // null. For example, children cache and Logos give the list [Logos], and Logos is
        // selected.
        if (MainDirectory.GetDirectories().Where(d => !d.Name.Equals("cache", StringComparison.OrdinalIgnoreCase)).Count() > 0)
        {
            subDirectories = MainDirectory.GetDirectories().Where(d => !d.Name.Equals("cache", StringComparison.OrdinalIgnoreCase)).ToList();
            currentDirectory = subDirectories.First();
            selectedDirName = currentDirectory.FullName;
        }
    }

    private async Task AddDirectory()
    {
        DialogParameters<TextFieldDialog> parameters = new();
        string titleTranslation = "Name";
        string defaultValue = string.Empty;
        parameters.Add(x => x.Lines, 1);
        parameters.Add(x => x.TextValue, defaultValue);

        DialogOptions options = new()
        {
            FullWidth = false,
            BackdropClick = true,
            CloseOnEscapeKey = true,
            MaxWidth = MaxWidth.Small,
            CloseButton = true
        };

        // The dialog returns the typed text in DialogResult.Data. Cancelling or closing the dialog
        // sets Canceled and skips creation.
        IDialogReference dialog = await DialogService.ShowAsync<TextFieldDialog>(T[titleTranslation], parameters, options);

        DialogResult dialogResult = await dialog.Result;
        if (dialogResult.Canceled == false)
        {
            string? dirName = dialogResult.Data?.ToString() ?? string.Empty;

            // An empty name, or one that does not resolve to a direct child of MainDirectory, is
            // ignored without a message. For example, Logos passes, while ../x or a/b fail.
            if (string.IsNullOrEmpty(dirName) == false && IsChildOfMainDirectory(Path.Combine(MainDirectory.FullName, dirName)))
            {
                DirectoryInfo dir = new(Path.Combine(MainDirectory.FullName, dirName));
                // An existing folder with that name is not reused; the user gets an error box
                // instead.
                if (dir.Exists == false)
                {
                    dir.Create();
                    subDirectories = MainDirectory.GetDirectories().Where(d => !d.Name.Equals("cache", StringComparison.OrdinalIgnoreCase)).ToList();
                    // The folder has just been created, so the re-read list normally holds it and
                    // it is found by name. A folder that the list filters out keeps the selection.
                    currentDirectory = subDirectories.FirstOrDefault(d => d.Name == dir.Name) ?? currentDirectory;
                    selectedDirName = currentDirectory?.FullName;
                }
                else
                {
                    _ = await DialogService.ShowMessageBox(
                    new MessageBoxOptions
                    {
                        Title = T["Error"],
                        Message = T["DirectoryAlreadyExists"],
                        YesText = T["Ok"]
                    });
                }
            }
        }

        // Re-renders in every case, including cancel and rejected names.
        await InvokeAsync(StateHasChanged);
    }

    private void ClearDragClass()
    {
        _dragClass = DefaultDragClass;
    }

    /// <summary>
    /// Returns true only when path, after full-path normalization and trimming a trailing
    /// separator, has MainDirectory as its immediate parent. For example, with MainDirectory
    /// /data/themes, the path /data/themes/Logos/ has parent /data/themes and passes, while
    /// /data/themes/a/b has parent /data/themes/a and fails. The ordinal comparison is
    /// case-sensitive.
    /// </summary>
    private bool IsChildOfMainDirectory(string path)
    {
        string? parent = Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(Path.GetFullPath(path)));
        string main = Path.TrimEndingDirectorySeparator(Path.GetFullPath(MainDirectory.FullName));
        // Path.GetDirectoryName gives null for a root path, and that result counts as not a child.
        return parent != null && string.Equals(Path.TrimEndingDirectorySeparator(parent), main, StringComparison.Ordinal);
    }

    private async void OnInputFileChanged(InputFileChangeEventArgs e)
    {
        // int.MaxValue lifts the default count limit of GetMultipleFiles, which throws when more
        // files are chosen than its limit.
        foreach (IBrowserFile file in e.GetMultipleFiles(int.MaxValue))
        {
            // Contains on the AcceptedExtensions string is a substring test, and the lowercasing
            // lets Logo.PNG match an entry .png. Files that fail the test are skipped without
            // notice.
            if (AcceptedExtensions.Contains(Path.GetExtension(file.Name).ToLower()))
            {
                // The target folder is read again for each file, so a folder change during a
                // multi-file upload sends the later files to the new folder.
                DirectoryInfo? dir = currentDirectory;
                // long.MaxValue lifts the default size limit of OpenReadStream, which otherwise
                // throws on larger files.
                Stream? stream = file.OpenReadStream(long.MaxValue);
                try
                {
                    // The folder and the browser's file name go to
                    // DirectoryUtils.GetUniqueChildFile, and the FileInfo it returns is the target
                    // that gets staged.
                    FileInfo? uploadedFile = DirectoryUtils.GetUniqueChildFile(dir, file.Name);
                    using (StagedFile? stagedFile = FileUtils.Stage(uploadedFile))
                    {
                        // Bytes go to the staged path. The inner using closes this stream before
                        // Commit runs, so the file is complete and closed when it is committed. If
                        // the copy throws, Commit is never reached and the StagedFile is disposed
                        // without it.
                        using (FileStream? fileStream = System.IO.File.OpenWrite(stagedFile.Staged.FullName))
                        {
                            await stream.CopyToAsync(fileStream);
                        }
                        stagedFile.Commit();
                    }
                }
                catch
                { }
                finally
                {
                    // The browser read stream is released here whether or not the write succeeded.
                    if (stream != null)
                    {
                        await stream.DisposeAsync();
                    }
                }

                // Re-rendering after each file lets the grid show uploads as they finish.
                await InvokeAsync(StateHasChanged);
            }
        }
    }

    private async Task RemoveDirectory()
    {
        // Only an explicit Ok result (true) deletes. Cancel or the close button give a result that
        // is not true, and noText null means there is no No button.
        bool? result = await DialogService.ShowMessageBox(
            T["Confirmation"],
            T["Confirmation.Delete"],
            yesText: T["Ok"], noText: null, cancelText: T["Cancel"], options: new DialogOptions { CloseButton = true });

        if (result == true)
        {
            if (currentDirectory != null && currentDirectory.Exists)
            {
                // Deletes the folder together with all its files, then selects the first remaining
                // folder. With none left it selects null, and the grid falls back to an empty
                // array.
                currentDirectory.Delete(true);
                subDirectories = MainDirectory.GetDirectories().Where(d => !d.Name.Equals("cache", StringComparison.OrdinalIgnoreCase)).ToList();
                currentDirectory = subDirectories.FirstOrDefault();
                selectedDirName = currentDirectory?.FullName;
            }
        }

        _ = InvokeAsync(StateHasChanged);
    }

    private async Task RemoveFile()
    {
        bool? result = await DialogService.ShowMessageBox(
            T["Confirmation"],
            T["Confirmation.Delete"],
            yesText: T["Ok"], noText: null, cancelText: T["Cancel"], options: new DialogOptions { CloseButton = true });

        if (result == true)
        {
            // The button that calls this is rendered only while currentFile is set. Clearing
            // currentFile after the delete hides that button again.
            if (FileUtils.SafeExists(currentFile))
            {
                currentFile.Delete();
                currentFile = null;
            }
        }

        _ = InvokeAsync(StateHasChanged);
    }

    private async Task RenameDirectory()
    {
        // With no existing selected folder no dialog appears, though the method still re-renders.
        if (currentDirectory != null && currentDirectory.Exists)
        {
            DialogParameters<TextFieldDialog> parameters = new();
            string titleTranslation = "Name";
            string defaultValue = currentDirectory.Name;
            parameters.Add(x => x.Lines, 1);
            parameters.Add(x => x.TextValue, defaultValue);

            DialogOptions options = new()
            {
                FullWidth = false,
                BackdropClick = true,
                CloseOnEscapeKey = true,
                MaxWidth = MaxWidth.Small,
                CloseButton = true
            };

            IDialogReference dialog = await DialogService.ShowAsync<TextFieldDialog>(T[titleTranslation], parameters, options);

            DialogResult dialogResult = await dialog.Result;
            if (dialogResult.Canceled == false)
            {
                string? dirName = dialogResult.Data?.ToString() ?? string.Empty;

                // The new name is resolved next to the current folder. There are three outcomes: a
                // free path that is not a direct child of MainDirectory does nothing, a free child
                // path moves the folder, and any existing path shows the error. For example,
                // renaming Logos to Icons gives MainDirectory/Icons, which is free and a child, so
                // the folder moves.
                string? newDirName = Path.Combine(currentDirectory.Parent.FullName, dirName);
                if (Directory.Exists(newDirName) == false && IsChildOfMainDirectory(newDirName) == false)
                {
                }
                else if (Directory.Exists(newDirName) == false)
                {
                    currentDirectory.MoveTo(newDirName);
                    // The list is re-read because the old entry no longer exists on disk. Setting
                    // selectedDirName to the new path keeps the renamed folder highlighted.
                    subDirectories = MainDirectory.GetDirectories().Where(d => !d.Name.Equals("cache", StringComparison.OrdinalIgnoreCase)).ToList();
                    selectedDirName = newDirName;
                }
                else
                {
                    _ = await DialogService.ShowMessageBox(
                    new MessageBoxOptions
                    {
                        Title = T["Error"],
                        Message = T["DirectoryAlreadyExists"],
                        CancelText = T["Ok"]
                    });
                }
            }
        }

        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// The list calls this with the chosen item's Value, which is a FullName taken from
    /// subDirectories, so First finds it. The selected file is cleared because it belonged to the
    /// previous folder.
    /// </summary>
    private void SelectDirectory(string name)
    {
        currentDirectory = subDirectories.First(d => d.FullName == name);
        selectedDirName = currentDirectory.FullName;
        currentFile = null;
    }

    private void SetCurrentDirectory(DirectoryInfo dir)
    {
        currentDirectory = dir;

        InvokeAsync(StateHasChanged);
    }

    private void SetDragClass()
    {
        // Adds a dashed primary border to the overlay while files are dragged over it, appended
        // after DefaultDragClass.
        _dragClass = $"{DefaultDragClass} border-2 border-dashed mud-border-primary ignore-pointer-events";
    }

    private void ToggleSelectedFile(FileInfo file)
    {
        // Clicking the selected tile again unselects it, and clicking any other tile makes that
        // tile the selection.
        if (currentFile != null && currentFile.Name == file.Name)
        {
            currentFile = null;
        }
        else
        {
            currentFile = file;
        }
    }

    /// <summary>
    /// Builds the render tree by hand. Each sequence number is a fixed constant tied to one source
    /// position, which Blazor's diffing relies on, so new nodes need new numbers and existing
    /// numbers must stay with their nodes. The outer DockPart gets a Left pane with the folder list
    /// and a Center pane with the file toolbar and grid.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (State != null)
        {
            builder.OpenComponent<DockPart>(0);
            builder.AddAttribute(1, "Left", (RenderFragment)(left =>
            {
                // The left pane is left out entirely while subDirectories is null.
                if (subDirectories != null)
                {
                    left.OpenElement(2, "div");
                    left.AddAttribute(3, "style", "height: 100%;border-right: 1px solid var(--mud-palette-lines-default)");
                    left.OpenComponent<DockPart>(4);
                    left.AddAttribute(5, "Top", (RenderFragment)(top =>
                    {
                        top.OpenComponent<MudAppBar>(6);
                        top.AddComponentParameter(7, "Fixed", false);
                        top.AddComponentParameter(8, "Elevation", 0);
                        top.AddComponentParameter(9, "Color", Color.Transparent);
                        top.AddComponentParameter(10, "Gutters", false);
                        top.AddComponentParameter(11, "Class", "px-2");
                        top.AddComponentParameter(12, "Style", "overflow: visible; z-index: 1; margin-bottom: 2px");
                        top.AddAttribute(13, "ChildContent", (RenderFragment)(bar =>
                        {
                            bar.OpenComponent<MudSpacer>(14);
                            bar.CloseComponent();
                            bar.AddMarkupContent(15, "\r\n                ");
                            // The three buttons of this bar call AddDirectory, RenameDirectory and
                            // RemoveDirectory in that order.
                            bar.OpenComponent<MudIconButton>(16);
                            bar.AddComponentParameter(17, "Class", "rounded-circle");
                            bar.AddComponentParameter(18, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>");
                            bar.AddComponentParameter(19, "Color", Color.Inherit);
                            bar.AddComponentParameter(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, AddDirectory));
                            bar.CloseComponent();
                            bar.AddMarkupContent(21, "\r\n                ");
                            bar.OpenComponent<MudIconButton>(22);
                            bar.AddComponentParameter(23, "Class", "rounded-circle");
                            bar.AddComponentParameter(24, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 17.25V21h3.75L17.81 9.94l-3.75-3.75L3 17.25zM20.71 7.04c.39-.39.39-1.02 0-1.41l-2.34-2.34c-.39-.39-1.02-.39-1.41 0l-1.83 1.83 3.75 3.75 1.83-1.83z\"/>");
                            bar.AddComponentParameter(25, "Color", Color.Inherit);
                            bar.AddComponentParameter(26, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RenameDirectory));
                            bar.CloseComponent();
                            bar.AddMarkupContent(27, "\r\n                ");
                            bar.OpenComponent<MudIconButton>(28);
                            bar.AddComponentParameter(29, "Class", "rounded-circle");
                            bar.AddComponentParameter(30, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>");
                            bar.AddComponentParameter(31, "Color", Color.Inherit);
                            bar.AddComponentParameter(32, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RemoveDirectory));
                            bar.CloseComponent();
                        }));
                        top.CloseComponent();
                    }));
                    left.AddAttribute(33, "Center", (RenderFragment)(center =>
                    {
                        center.OpenComponent<MudList<string>>(34);
                        // SelectedValue shows selectedDirName, and a pick is routed through
                        // SelectDirectory, which updates the folder and the selection together.
                        center.AddComponentParameter(35, "SelectedValue", selectedDirName);
                        center.AddComponentParameter(36, "SelectionMode", SelectionMode.SingleSelection);
                        center.AddComponentParameter(37, "Style", "height: 100%;");
                        center.AddComponentParameter(38, "SelectedValueChanged", EventCallback.Factory.Create<string>(this, SelectDirectory));
                        center.AddAttribute(39, "ChildContent", (RenderFragment)(list =>
                        {
                            foreach (DirectoryInfo directory in subDirectories)
                            {
                                list.OpenComponent<MudListItem<string>>(40);
                                list.AddComponentParameter(41, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M10 4H4c-1.1 0-1.99.9-1.99 2L2 18c0 1.1.9 2 2 2h16c1.1 0 2-.9 2-2V8c0-1.1-.9-2-2-2h-8l-2-2z\"/>");
                                list.AddComponentParameter(42, "Text", directory.Name);
                                list.AddComponentParameter(43, "Value", directory.FullName);
                                list.AddComponentParameter(44, "Style", "justify-content: start");
                                list.CloseComponent();
                            }
                        }));
                        // The key is all full paths joined together, so adding, renaming or
                        // deleting a folder changes it and Blazor replaces the list component
                        // instead of patching it. For example, /t/A and /t/B give the key
                        // /t/A/t/B.
                        center.SetKey(subDirectories.Select(d => d.FullName).Aggregate(string.Empty, (a, b) => a + b));
                        center.CloseComponent();
                    }));
                    left.CloseComponent();
                    left.CloseElement();
                }
            }));
            builder.AddAttribute(45, "Center", (RenderFragment)(main =>
            {
                main.OpenComponent<DockPart>(46);
                main.AddAttribute(47, "Top", (RenderFragment)(top =>
                {
                    top.OpenComponent<MudAppBar>(48);
                    top.AddComponentParameter(49, "Fixed", false);
                    top.AddComponentParameter(50, "Elevation", 0);
                    top.AddComponentParameter(51, "Color", Color.Transparent);
                    top.AddComponentParameter(52, "Gutters", false);
                    top.AddComponentParameter(53, "Style", "overflow: visible; z-index: 1; margin-bottom: 2px");
                    top.AddAttribute(54, "ChildContent", (RenderFragment)(bar =>
                    {
                        bar.OpenComponent<MudSpacer>(55);
                        bar.CloseComponent();
                        bar.AddMarkupContent(56, "\r\n            ");
                        // This toolbar upload opens the file picker. It uses the same handler and
                        // Accept value as the drop area below.
                        bar.OpenComponent<MudFileUpload<IReadOnlyList<IBrowserFile>>>(57);
                        bar.AddComponentParameter(58, "OnFilesChanged", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnInputFileChanged));
                        bar.AddComponentParameter(59, "Accept", AcceptedExtensions);
                        bar.AddComponentParameter(60, "MaximumFileCount", int.MaxValue);
                        bar.AddAttribute(61, "ActivatorContent", (RenderFragment)(activator =>
                        {
                            activator.OpenComponent<MudIconButton>(62);
                            activator.AddComponentParameter(63, "Class", "rounded-circle");
                            activator.AddComponentParameter(64, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>");
                            activator.AddComponentParameter(65, "Color", Color.Inherit);
                            activator.CloseComponent();
                        }));
                        bar.CloseComponent();
                        // The file delete button appears only while a tile is selected, which
                        // RemoveFile depends on.
                        if (currentFile != null)
                        {
                            bar.OpenComponent<MudIconButton>(66);
                            bar.AddComponentParameter(67, "Class", "rounded-circle");
                            bar.AddComponentParameter(68, "Icon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M6 19c0 1.1.9 2 2 2h8c1.1 0 2-.9 2-2V7H6v12zM19 4h-3.5l-1-1h-5l-1 1H5v2h14V4z\"/>");
                            bar.AddComponentParameter(69, "Color", Color.Inherit);
                            bar.AddComponentParameter(70, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, RemoveFile));
                            bar.CloseComponent();
                        }
                    }));
                    top.CloseComponent();
                }));
                main.AddAttribute(71, "Center", (RenderFragment)(center =>
                {
                    center.OpenElement(72, "div");
                    center.AddAttribute(73, "class", "c-fill relative themes-cliparts-dialog-input-container");
                    // A second upload component, whose input is invisible through opacity 0 and
                    // sized over the whole area, so files dropped on the grid reach this input.
                    // Its drag events switch _dragClass for the dashed highlight.
                    center.OpenComponent<MudFileUpload<IReadOnlyList<IBrowserFile>>>(74);
                    center.AddComponentParameter(75, "OnFilesChanged", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, OnInputFileChanged));
                    center.AddComponentParameter(76, "Hidden", false);
                    center.AddComponentParameter(77, "Class", "c-fill");
                    center.AddComponentParameter(78, "InputClass", "absolute mud-width-full mud-height-full overflow-hidden z-10");
                    center.AddComponentParameter(79, "InputStyle", "opacity:0");
                    center.AddComponentParameter(80, "Accept", AcceptedExtensions);
                    center.AddComponentParameter(81, "MaximumFileCount", int.MaxValue);
                    center.AddComponentParameter(82, "tabindex", "-1");
                    center.AddComponentParameter(83, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, ClearDragClass));
                    center.AddComponentParameter(84, "ondragenter", EventCallback.Factory.Create<DragEventArgs>(this, SetDragClass));
                    center.AddComponentParameter(85, "ondragleave", EventCallback.Factory.Create<DragEventArgs>(this, ClearDragClass));
                    center.AddComponentParameter(86, "ondragend", EventCallback.Factory.Create<DragEventArgs>(this, ClearDragClass));
                    center.AddAttribute(87, "ActivatorContent", (RenderFragment)(activator =>
                    {
                        // One value sets both the chunk size of the virtualized rows and the CSS
                        // grid column count, which keeps the two in step.
                        int columns = 10;
                        activator.OpenElement(88, "div");
                        activator.AddAttribute(89, "class", "absolute " + _dragClass);
                        activator.AddAttribute(90, "style", "z-index:11;top:0;bottom:0;overflow-y:auto;");
                        activator.AddAttribute(91, "ondragenter", EventCallback.Factory.Create<DragEventArgs>(this, SetDragClass));
                        activator.OpenComponent<Virtualize<FileInfo[]>>(92);
                        activator.AddComponentParameter(93, "ItemSize", 200f);
                        // Files are read from disk on every render and split into rows of ten. For
                        // example, 23 files give three rows of 10, 10 and 3. A null
                        // currentDirectory gives no rows, and ItemSize 200 is the row height
                        // Virtualize assumes.
                        activator.AddComponentParameter(94, "Items", (currentDirectory?.GetFiles() ?? Array.Empty<FileInfo>()).Chunk(columns).ToList());
                        activator.AddAttribute(95, "ItemContent", (RenderFragment<FileInfo[]>)(files => row =>
                        {
                            row.OpenElement(96, "div");
                            row.AddAttribute(97, "class", "grid-container gap-2 pb-2");
                            row.AddAttribute(98, "style", "display: grid; grid-template-columns: repeat(" + columns.ToString() + ", 1fr);");
                            // Stops click bubbling at the row, so clicking a tile does not also
                            // reach the enclosing upload component.
                            row.AddEventStopPropagationAttribute(99, "onclick", true);
                            foreach (FileInfo file in files)
                            {
                                // The image URL carries the whole escaped path. For example,
                                // /t/A/x.png becomes /api/files/%2Ft%2FA%2Fx.png.
                                string href = "/api/files/" + Uri.EscapeDataString(file.FullName);
                                string style = "padding:10px;";
                                // The selected tile gets a purple background and all others a
                                // light gray one.
                                if (currentFile != null && currentFile.Name == file.Name)
                                {
                                    style = style + "background-color: " + Colors.DeepPurple.Lighten4;
                                }
                                else
                                {
                                    style = style + "background-color: " + Colors.Gray.Lighten5;
                                }

                                row.OpenComponent<MudPaper>(100);
                                row.AddComponentParameter(101, "Class", "mud-width-full mud-height-full");
                                row.AddComponentParameter(102, "Style", style);
                                row.AddComponentParameter(103, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (MouseEventArgs e) => ToggleSelectedFile(file)));
                                row.AddAttribute(104, "ChildContent", (RenderFragment)(paper =>
                                {
                                    paper.OpenComponent<MudStack>(105);
                                    paper.AddComponentParameter(106, "Class", "mud-width-full mud-height-full");
                                    paper.AddComponentParameter(107, "Justify", Justify.Center);
                                    paper.AddComponentParameter(108, "AlignItems", AlignItems.Center);
                                    paper.AddAttribute(109, "ChildContent", (RenderFragment)(stack =>
                                    {
                                        stack.OpenComponent<MudImage>(110);
                                        // pointer-events:none lets clicks on the image fall
                                        // through to the MudPaper and its toggle handler.
                                        stack.AddComponentParameter(111, "Style", "pointer-events:none;max-height:200px;max-width:100%;");
                                        stack.AddComponentParameter(112, "Src", href);
                                        stack.AddComponentParameter(113, "ObjectFit", ObjectFit.Contain);
                                        stack.CloseComponent();
                                    }));
                                    paper.CloseComponent();
                                }));
                                // Keying each tile by full path keeps every MudPaper tied to its
                                // file when files are added or removed.
                                row.SetKey(file.FullName);
                                row.CloseComponent();
                            }
                            row.CloseElement();
                        }));
                        activator.CloseComponent();
                        activator.CloseElement();
                    }));
                    center.CloseComponent();
                    center.CloseElement();
                }));
                main.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }

    #endregion
}
