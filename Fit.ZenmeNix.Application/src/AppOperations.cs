/*
 * Performs maintenance on the application's files and database: reversibly scrambling order files,
 * copying bundled fonts on macOS, trimming log folders and purging aged or orphaned order records.
 * The database context supplies the LiteDB collections and the orders directory, and the app file
 * system supplies the fonts, catalog and logs directories. ApplyProtection hands each file under
 * the orders directory to ProtectOrUnprotect, which keeps a head-byte backup beside the file so
 * the next call can roll back an interrupted run. The Task-returning methods do their work
 * synchronously and return an already completed task.
 */
using LiteDB;
using Fit.Base.Utils;
using Fit.ZenmeNix.Data;
using Fit.ZenmeNix.Domain.Catalog.Entities;
using Fit.ZenmeNix.Domain.Orders;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Fit.ZenmeNix.Application
{
  /// <summary>
  /// Application operations
  /// </summary>
  public class AppOperations
  {
    /// <summary>
    /// Provides the LiteDB database used by PurgeOrders and the orders directory used by
    /// ApplyProtection and PurgeOrders.
    /// </summary>
    IDatabaseContext databaseContext;
    /// <summary>
    /// Provides the fonts, catalog and logs directories.
    /// </summary>
    AppFileSystem fileSystem;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="databaseContext">Database context</param>
    /// <param name="fileSystem">File system</param>
    public AppOperations(IDatabaseContext databaseContext, AppFileSystem fileSystem)
    {
      this.databaseContext = databaseContext;
      this.fileSystem = fileSystem;
    }

    /// <summary>
    /// Apply or remove file protection
    /// </summary>
    /// <param name="apply">Apply</param>
    public void ApplyProtection(bool apply)
    {
      try
      {
        // Files in every subfolder of the orders directory are processed in parallel, and each
        // call touches only its own file and its "_uh", "_ph" and "_t" siblings.
        Parallel.ForEach(Directory.GetFiles(this.databaseContext.OrdersDirectory.FullName, "*.*", SearchOption.AllDirectories).Distinct().ToList(), filePath =>
        {
          try
          {
            // Per-file errors are logged and swallowed, so one locked file does not stop the
            // others.
            ProtectOrUnprotect(filePath, apply);
          }
          catch (Exception e)
          {
            LogManager.GetCurrentClassLogger().Error(e);
          }
        });
      }
      catch (Exception e)
      {
        // Catches failures of the enumeration itself, such as a missing orders directory.
        LogManager.GetCurrentClassLogger().Error(e);
      }
    }

    /// <summary>
    /// Install fonts on MacOS
    /// </summary>
    /// <returns>Task</returns>
    public Task InstallFontsOnMacOS()
    {
      if (OperatingSystem.IsMacOS())
      {
        var fontsSources = new List<DirectoryInfo>();
        fontsSources.Add(this.fileSystem.FontsDirectory);
        // The second source is the Fonts folder inside the catalog's Calendars folder.
        fontsSources.Add(DirectoryUtils.GetChildDirectory(DirectoryUtils.GetChildDirectory(this.fileSystem.CatalogDirectory, "Calendars"), "Fonts"));
        var fileSearchPatterns = new List<string>() { "*.ttf", "*.otf" };

        foreach (DirectoryInfo fontsSource in fontsSources)
        {
          foreach (string fileSearchPattern in fileSearchPatterns)
          {
            List<FileInfo> systemFonts = fontsSource.GetFiles(fileSearchPattern).ToList();
            DirectoryInfo systemFontsDestination = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.Fonts));
            foreach (FileInfo systemFont in systemFonts)
            {
              FileInfo destinationFont = systemFontsDestination.GetChildFile(systemFont.Name);
              // A font whose name already exists in the user's Fonts special folder is skipped,
              // not replaced.
              if (!destinationFont.SafeExists())
              {
                systemFont.CopyTo(destinationFont.FullName, true);
              }
            }
          }
        }
      }

      return Task.CompletedTask;
    }

    /// <summary>
    /// Purge logs
    /// </summary>
    public Task PurgeLogs()
    {
      #region Delete log folders other than the latest ten

      DirectoryInfo logsDirectory = this.fileSystem.LogsDirectory;

      if (logsDirectory.Exists)
      {
        // Keeps the ten subfolders whose names sort last, so with twelve folders the two with the
        // lowest names are deleted.
        var keepLogsDirectories = logsDirectory.GetDirectories().OrderByDescending(x => x.Name).Take(10).Select(x => x.Name);

        foreach (DirectoryInfo logDirectory in logsDirectory.GetDirectories())
        {
          if (!keepLogsDirectories.Contains(logDirectory.Name))
          {
            logDirectory.SafeDelete();
          }
        }
      }
      #endregion

      return Task.CompletedTask;
    }

    /// <summary>
    /// Purge orders
    /// </summary>
    public Task PurgeOrders()
    {
      var appFacade = ServiceLocator.GetService<AppFacade>();

      var ordersCollection = databaseContext.Database.GetCollection<Order>();
      // The IDs are captured before any deletion and are used below to find envelopes and printer
      // pages whose order is gone.
      var ordersCollectionIDs = ordersCollection.Query().Select(x => x.Id).ToList();
      var orderEnvelopesCollection = databaseContext.Database.GetCollection<OrderEnvelope>();
      var printerQueueDocumentPagesCollection = databaseContext.Database.GetCollection<PrinterQueueDocumentPage>();

      // Zero or less turns off age-based deletion, but the orphan cleanup below still runs. With
      // the default of 10, each order dated more than ten days before now loses its folder (named
      // by order Id), its entry, its envelopes and its printer queue pages.
      if (appFacade.Settings.NumberOfDaysBeforeOrderElimination > 0)
      {
        // Delete old entries in the database and their child directories
        foreach (var order in ordersCollection.FindAll().Where(x => x.DateTime < DateTime.Now.AddDays(-1 * appFacade.Settings.NumberOfDaysBeforeOrderElimination)).ToList())
        {
          // Delete directory
          DirectoryUtils.GetChildDirectory(databaseContext.OrdersDirectory, order.Id, false).SafeDelete();

          // Delete entry
          ordersCollection.Delete(order.Id);

          // Delete also the orderEnvelopes
          orderEnvelopesCollection.Find(x => x.OrderId == order.Id).ToList().ForEach(x => orderEnvelopesCollection.Delete(x.Id));

          // Delete also the printerQueueDocumentPages
          printerQueueDocumentPagesCollection.Find(x => x.OrderId == order.Id).ToList().ForEach(x =>
            printerQueueDocumentPagesCollection.Delete(x.Id));
        }
      }

      // Delete entries in orderEnvelopes which for some reason (an unmanaged exception that exits the process, for example) doesn't have an associated order
      foreach (var orderEnvelope in orderEnvelopesCollection.FindAll().ToList())
        if (!ordersCollectionIDs.Contains(orderEnvelope.OrderId))
          orderEnvelopesCollection.Delete(orderEnvelope.Id);

      // Delete entries in printerQueueDocumentPages which for some reason (an unmanaged exception that exits the process, for example) doesn't have an associated order
      foreach (var printerQueueDocumentPage in printerQueueDocumentPagesCollection.FindAll().ToList())
        if (!ordersCollectionIDs.Contains(printerQueueDocumentPage.OrderId))
          printerQueueDocumentPagesCollection.Delete(printerQueueDocumentPage.Id);

      return Task.CompletedTask;
    }

    #region Help
    /// <summary>
    /// Toggles a file by XOR-ing at most its first 1024 bytes with a fixed key and renaming it, so
    /// "a.jpg" becomes "a.jpg_p" when protected. Until the rename finishes, the head as it was
    /// before the change is kept in "_uh" when applying or "_ph" when removing.
    /// </summary>
    void ProtectOrUnprotect(string path, bool apply)
    {
      // Ensure the original file is not READ ONLY
      File.SetAttributes(path, FileAttributes.Normal);
      var file = new FileInfo(path);

      if ((file.Attributes & FileAttributes.System) == FileAttributes.System) return;

      // A 300-byte file has all 300 bytes changed, and a 5000-byte file only its first 1024.
      int bytesSize = Convert.ToInt32(Math.Min(1 * 1024, file.Length));
      const int xor = 0x07;

      // Existent variables
      string originalFilePath = path.EndsWith("_p") ? path.Substring(0, path.Length - 2) : path;
      // For "a.jpg_p" or "a.jpg" the siblings are "a.jpg_uh", "a.jpg_ph" and the temporary
      // "a.jpg_t".
      var unprotectedFile = new FileInfo(originalFilePath + "_uh");
      var protectedFile = new FileInfo(originalFilePath + "_ph");
      // Temporary variables
      var temporaryFile = new FileInfo(originalFilePath + "_t");

      // Backup and temporary files found by the scan are never processed themselves.
      if (new string[] { "_uh", "_ph", "_t" }.Any(x => file.Extension.EndsWith(x))) return;

      if (file.Extension.EndsWith("_p")) // Removing protection
      {
        // A leftover "_ph" beside a "_p" file means an earlier removal stopped after writing but
        // before renaming, so the protected head is put back to match the name.
        if (protectedFile.Exists)
        {
          // Copying the original content to the file
          var protectedFilebytes = File.ReadAllBytes(protectedFile.FullName);
          using (var fs = File.Open(file.FullName, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
          {
            fs.Position = 0;
            fs.Write(protectedFilebytes, 0, protectedFilebytes.Length);
          }
          protectedFile.Delete();
        }
      }
      else // Applying protection
      {
        // A leftover "_uh" likewise means an earlier apply stopped before renaming, so the
        // original head is restored.
        if (unprotectedFile.Exists)
        {
          // Copying the original content to the file
          var unprotectedFilebytes = File.ReadAllBytes(unprotectedFile.FullName);
          using (var fs = File.Open(file.FullName, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
          {
            fs.Position = 0;
            fs.Write(unprotectedFilebytes, 0, unprotectedFilebytes.Length);
          }
          unprotectedFile.Delete();
        }
      }

      // After any recovery, a file already in the requested state is left as it is.
      if (apply == file.Extension.EndsWith("_p")) return;

      var inverseFile = apply ? unprotectedFile : protectedFile;

      // Processing
      using (var fs = File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
      {
        var bytes = new byte[bytesSize];
        fs.Position = 0;
        fs.Read(bytes, 0, bytes.Length);

        // The head goes to a temporary file first and is then moved to the backup name, so the
        // backup appears only once it is complete.
        File.WriteAllBytes(temporaryFile.FullName, bytes);
        inverseFile.Delete();
        temporaryFile.MoveTo(inverseFile.FullName);

        // Protection
        for (int i = 0; i < bytes.Length; ++i)
        {
          // XOR with the same key undoes itself, so this one loop both protects and unprotects.
          bytes[i] ^= xor;
        }

        fs.Position = 0;
        fs.Write(bytes, 0, bytes.Length);
      }

      if (apply)
      {
        file.MoveTo(Path.ChangeExtension(file.FullName, file.Extension + "_p"));
      }
      else
      {
        // ".jpg_p" becomes ".jpg".
        file.MoveTo(Path.ChangeExtension(file.FullName, file.Extension.Replace("_p", string.Empty)));
      }
      // The backup is deleted only after the rename, which lets the recovery steps above detect an
      // unfinished run.
      inverseFile.Delete();
    }
    #endregion
  }
}
