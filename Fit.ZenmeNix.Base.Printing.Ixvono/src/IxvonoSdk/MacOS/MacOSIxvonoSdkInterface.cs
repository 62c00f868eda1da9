/*
 * Drives Ixvono printers on macOS. USB devices are found through LibUsbDotNet by matching vendor
 * and product ids, and every other operation goes to native PrintCommands calls keyed by port
 * number. Those calls pass through SafeGet, which serializes them on one lock and refuses them
 * once Stop has run. ConfigurePrinter must set a media size for a port before Print works there,
 * because it creates the per-port data saying how many images make one sheet and where they go.
 * Print queues copies of images until a sheet is full, then composes, sends and starts one print.
 */
using Fit.Base.Utils;
using Fit.ZenmeNix.Base.Printing;
using ImageMagick;
using LibUsbDotNet.LibUsb;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace Fit.ZenmeNix.Base.Printing.Ixvono.IxvonoSdk.MacOS
{
	public class MacOSIxvonoSdkInterface : IIxvonoSdkInterface
	{
		private IxvonoSystemOptions options;

		/// <summary>
		/// Per-port sheet state, created or replaced only when ConfigurePrinter is given a media
		/// size. It is also the lock for queueing and printing, and it is taken before locker
		/// whenever both are held.
		/// </summary>
		private readonly Dictionary<long, PrinterLocalData> localDataByPrinter = new Dictionary<long, PrinterLocalData>();

		/// <summary>
		/// Serializes every native call made through SafeGet. C# locks are re-entrant, so
		/// UpdateFirmware can hold it while its own SafeGet calls take it again.
		/// </summary>
		private readonly object locker = new object();

		/// <summary>
		/// GetPrinters matches deviceId against the USB vendor id and baseAddress against the
		/// product id; memorySize is passed to the printer object.
		/// </summary>
		private readonly List<(int deviceId, int baseAddress, int memorySize)> SupportedDevices = new List<(int deviceId, int baseAddress, int memorySize)>
		{
			(0x1452, 0x9401, 40)
		};

		/// <summary>
		/// Shared by all ports: ConfigurePrinter sets it, and Print uses it for the next sheet and
		/// then puts it back to 300.
		/// </summary>
		private int resolution;

		/// <summary>
		/// Once true it is never reset, so every later SafeGet call on this instance throws.
		/// </summary>
		private bool stopped;

		public MacOSIxvonoSdkInterface(IxvonoSystemOptions options)
		{
			this.options = options;
			resolution = 300;
		}

		public void AllocatePrinting(bool printing)
		{
		}

		public void ConfigurePrinter(long lPortNum, IxvonoSdkPrinterConfiguration configuration)
		{
			if (configuration.CutterMode.HasValue)
			{
				SafeSet(() => PrintCommands.SetCutterMode(lPortNum, configuration.CutterMode.Value));
			}
			if (configuration.FullCutterSetUp.HasValue)
			{
				CommonUtils.Use(configuration.FullCutterSetUp.Value, (x) =>
				{
					return SafeGet(() => PrintCommands.SetFullCutterSetUp(lPortNum, x.Item1, x.Item2, x.Item3, x.Item4), result => result == 1);
				});
			}
			if (configuration.MediaSize.HasValue)
			{
				SafeGet(() => PrintCommands.SetMediaSize(lPortNum, configuration.MediaSize.Value), result => result == 1);
			}
			if (configuration.PrintSpeed.HasValue)
			{
				SafeSet(() => PrintCommands.SetPrintSpeed(lPortNum, configuration.PrintSpeed.Value));
			}
			if (configuration.Resolution.HasValue)
			{
				SafeGet(() => PrintCommands.SetResolution(lPortNum, configuration.Resolution.Value), result => result == 1);
				// Stored only after the call returns, so a call refused after Stop leaves the
				// previous value.
				resolution = configuration.Resolution.Value;
			}
			if (configuration.RetryControl.HasValue)
			{
				SafeSet(() => PrintCommands.SetRetryControl(lPortNum, configuration.RetryControl.Value));
			}
			if (configuration.OvercoatFinish.HasValue)
			{
				SafeSet(() => PrintCommands.SetOvercoatFinish(lPortNum, configuration.OvercoatFinish.Value));
			}
			if (configuration.CreaseLines != null)
			{
				CommonUtils.Use(configuration.CreaseLines, (x) =>
				{
					return SafeGet(() => PrintCommands.SetCreaseLine(lPortNum, x.NumOfCreaseLine, x.NumOfPerPos, x.PitchOfPerPos, x.PosOfCreaseLine), result => result);
				});
			}
			if (configuration.SlitterPosition.HasValue)
			{
				SafeGet(() => PrintCommands.SetSlitterCtrl(lPortNum, configuration.SlitterPosition.Value), result => result);
			}
			if (configuration.USBTimeout.HasValue)
			{
				SafeGet(() => PrintCommands.SetUSBTimeout(lPortNum, configuration.USBTimeout.Value), result => result == 1);
			}
			// Rebuilds the port's entry from the options. The media-size entry whose SetMediaSize
			// equals the value gives PrintsPerSheet, and the rule for that entry's Id gives the
			// area; First throws when either lookup finds nothing.
			if (configuration.MediaSize.HasValue)
			{
				lock (localDataByPrinter)
				{
					var mediaSizeEntry = options.MediaSizes.First(x => x.SetMediaSize == configuration.MediaSize.Value);
					var rule = options.Rules.First(x => x.MediaSize == mediaSizeEntry.Id);
					localDataByPrinter[lPortNum] = new PrinterLocalData
					{
						PrintsPerSheet = mediaSizeEntry.PrintsPerSheet,
						TransmissionDataArea = rule.TransmissionDataAreaRect
					};
				}
			}
		}

		public IxvonoSdkPrinterBaseInfo GetBaseInfo(long lPortNum)
		{
			// Media has leading zeros stripped, so "0012" becomes "12" and an all-zero value
			// becomes empty.
			return new IxvonoSdkPrinterBaseInfo
			{
				FirmwVersion = SafeGetString(sb => PrintCommands.GetFirmwVersion(lPortNum, sb)),
				Media = SafeGetString(sb => PrintCommands.GetMedia(lPortNum, sb)).TrimStart('0'),
				MediaCounter = SafeGetInt64(() => PrintCommands.GetMediaCounter(lPortNum)),
				MediaLotNo = SafeGetString(sb => PrintCommands.GetMediaLotNo(lPortNum, sb)),
				RfidMediaClass = SafeGetString(sb => PrintCommands.GetRfidMediaClass(lPortNum, sb)),
				SerialNo = SafeGetString(sb => PrintCommands.GetSerialNo(lPortNum, sb)),
				Status = GetStatus(lPortNum)
			};
		}

		public uint GetExtensionStatus(long lPortNum)
		{
			return SafeGet(() => PrintCommands.GetExtensionStatus(lPortNum), result => result >= 0);
		}

		public string GetFirmwVersion(long lPortNum)
		{
			return SafeGetString((sb) => PrintCommands.GetFirmwVersion(lPortNum, sb));
		}

		public List<IxvonoSdkPrinter> GetPrinters()
		{
			List<IxvonoSdkPrinter> result = new List<IxvonoSdkPrinter>();
			using (UsbContext context = new UsbContext())
			using (var devices = context.List())
			{
				foreach (UsbDevice device in devices)
				{
					// With no match, FirstOrDefault returns the tuple's default, which the next
					// line treats as unsupported.
					var supportedData = SupportedDevices.FirstOrDefault(x => x.deviceId == device.VendorId && x.baseAddress == device.ProductId);
					if (supportedData != default((int, int, int)))
					{
						// The USB port number becomes the port id later passed to PrintCommands,
						// and the search stops after 12 matched devices.
						IxvonoSdkPrinter printer = new IxvonoSdkPrinter(this, device.PortNumber, supportedData.memorySize, 0);
						result.Add(printer);
						if (result.Count >= 12)
						{
							break;
						}
					}
				}
				return result;
			}
		}

		public IxvonoSdkPrinterPrintingInfo GetPrintingInfo(long lPortNum)
		{
			return new IxvonoSdkPrinterPrintingInfo
			{
				CounterP = SafeGetInt64(() => PrintCommands.GetCounterP(lPortNum)),
				CounterH = SafeGetInt64(() => PrintCommands.GetMediaCounterH(lPortNum)),
				FreeBuffer = SafeGetInt64(() => PrintCommands.GetFreeBuffer(lPortNum)),
				CounterA = SafeGetInt64(() => PrintCommands.GetCounterA(lPortNum)),
				CounterB = SafeGetInt64(() => PrintCommands.GetCounterB(lPortNum)),
				CounterL = SafeGetInt64(() => PrintCommands.GetCounterL(lPortNum)),
				CounterM = SafeGetInt64(() => PrintCommands.GetCounterM(lPortNum)),
				CounterMatte = SafeGetInt64(() => PrintCommands.GetCounterMatte(lPortNum)),
				Status = GetStatus(lPortNum)
			};
		}

		long IIxvonoSdkInterface.GetStatus(long lPortNum) => GetStatus(lPortNum);

		public void Print(long lPortNum, MagickImage bitmap)
		{
			try
			{
				// One lock covers queueing and printing, so no image joins a sheet while it is sent.
				lock (localDataByPrinter)
				{
					// Throws when ConfigurePrinter has not yet set a media size for this port; the
					// catch below then passes the exception on to the caller.
					localDataByPrinter[lPortNum].Queue.Add(new MagickImage(bitmap));
					// The sheet goes out when the queue size reaches PrintsPerSheet. With 2 per
					// sheet, the first call only queues and the second composes and prints both.
					bool printLastImage = localDataByPrinter[lPortNum].PrintsPerSheet - localDataByPrinter[lPortNum].Queue.Count == 0;
					if (printLastImage)
					{
						var printerLocalData = localDataByPrinter[lPortNum];
						try
						{
							// At any resolution other than 300 the composed height is twice the
							// area height; for example, an area 1200 high becomes a 2400-high
							// image.
							int columns = (resolution == 300 ? 1 : 2);
							using (var composedImage = Compose(printerLocalData.Queue, printerLocalData.TransmissionDataArea.X, printerLocalData.TransmissionDataArea.Y, printerLocalData.TransmissionDataArea.Width, printerLocalData.TransmissionDataArea.Height * columns))
							{
								SafeGet(() => PrintCommands.SendImageData(lPortNum, composedImage, resolution), result => result == 1);
								SafeGet(() => PrintCommands.PrintStart(lPortNum), result => result == 1);
								// Reset after each sent sheet, so a configured resolution applies
								// only to the next sheet printed.
								resolution = 300;
							}
						}
						finally
						{
							// Runs even when sending fails, so the queued copies are disposed and
							// the next call starts a fresh sheet.
							printerLocalData.Queue.ForEach(x => x.Dispose());
							printerLocalData.Queue.Clear();
						}
					}
				}
			}
			catch (Exception)
			{
				throw;
			}
		}

		public void SetCounterP(long lPortNum, long lCounter)
		{
			SafeSet(() => PrintCommands.SetCounterP(lPortNum, lCounter));
		}

		/// <summary>
		/// Only sets the flag. A running UpdateFirmware wait loop then ends with the next status
		/// exception instead of retrying.
		/// </summary>
		public void Stop()
		{
			Volatile.Write(ref stopped, true);
		}

		public void UpdateFirmware(long lPortNum, IxvonoFirmwareUpdateData data)
		{
			// Holding the lock for the whole update blocks all other calls on this instance until
			// it ends.
			lock (locker)
			{
				SafeGet(() => PrintCommands.SetFirmwUpdateMode(lPortNum), result => result == 1);
				// Fixed pauses give the printer time to switch mode and take the data before
				// status polling starts.
				Thread.Sleep(TimeSpan.FromSeconds(11));

				SafeGet(() => PrintCommands.SetFirmwDataWrite(lPortNum, data.FirmwareData, data.FirmwareData.Length), result => result == 1);
				Thread.Sleep(TimeSpan.FromSeconds(5));

				var done = false;
				// Status is polled every two seconds until the printer reports idle, with no limit
				// on attempts; errors while it restarts are swallowed, and only "Stopped" ends the wait.
				while (!done)
				{
					try
					{
						var status = GetStatus(lPortNum);
						done = options.GetStatus(status).Code == "STATUS_USUALLY_IDLE";
					}
					catch (Exception) when (!Volatile.Read(ref stopped))
					{
					}
					Thread.Sleep(TimeSpan.FromSeconds(2));
				}
				if (data.ColorDataList.Count > 0)
				{
					// Called directly, without the Stop check that SafeGet adds. Then each color
					// data set writes its version and its data, with a one-second pause after
					// each.
					PrintCommands.SetColorDataClear(lPortNum);
					foreach (var colorData in data.ColorDataList)
					{
						SafeSet(() => PrintCommands.SetColorDataVersion(lPortNum, colorData.Version, colorData.Version.Length));
						Thread.Sleep(TimeSpan.FromSeconds(1));
						SafeSet(() => PrintCommands.SetColorDataWrite(lPortNum, colorData.Data, colorData.Data.Length));
						Thread.Sleep(TimeSpan.FromSeconds(1));
					}
				}
			}
		}

		/// <summary>
		/// Stacks the images top to bottom on one white w by h canvas, each resized and padded to
		/// full width and an equal share of the height. For example, h 1200 with three images gives
		/// 400-high slots at y, y+400 and y+800.
		/// </summary>
		private MagickImage Compose(List<MagickImage> images, double x, double y, double w, double h)
		{
			var result = new MagickImage(MagickColors.White, (uint)w, (uint)h);
			double startX = x;
			double startY = y;
			double imageHeight = h / images.Count;
			foreach (var image in images)
			{
				image.Resize((uint)w, (uint)imageHeight);
				image.Extent((uint)w, (uint)imageHeight, Gravity.Center);
				result.Composite(image, Gravity.North, (int)startX, (int)startY);
				startY += imageHeight;
			}
			return result;
		}

		private long GetStatus(long lPortNum)
		{
			return SafeGet(() => PrintCommands.GetStatus(lPortNum), (result) => result != 3000 && result != 4000);
		}

		/// <summary>
		/// Runs func under locker, but throws ApplicationException("Stopped") instead once Stop has
		/// been called. accept is invoked on the result, which is then returned.
		/// </summary>
		private T SafeGet<T>(Func<T> func, Predicate<T> accept)
		{
			lock (locker)
			{
				if (stopped)
				{
					throw new ApplicationException("Stopped");
				}
				var result = func.Invoke();
				accept.Invoke(result);
				return result;
			}
		}

		private long SafeGetInt64(Func<long> func)
		{
			return SafeGet(func, result => result >= 0);
		}

		/// <summary>
		/// The native call fills a builder of capacity 256. Text without content per
		/// StringUtils.HasContent yields an empty string; anything else is trimmed.
		/// </summary>
		private string SafeGetString(Func<StringBuilder, long> func)
		{
			var sb = new StringBuilder(256);
			SafeGet(() => func.Invoke(sb), result => result >= 0);
			var s = sb.ToString();
			if (!StringUtils.HasContent(s))
			{
				return string.Empty;
			}
			return s.Trim();
		}

		private void SafeSet(Func<bool> func)
		{
			SafeGet(func, result => result);
		}

		/// <summary>
		/// Sheet state for one port: the queue of owned image copies waiting for a full sheet, how
		/// many images make one sheet, and the area Compose fills.
		/// </summary>
		private class PrinterLocalData
		{
			public List<MagickImage> Queue { get; } = new List<MagickImage>();

			public int PrintsPerSheet { get; set; }

			public Fit.Base.Geometry.Rect TransmissionDataArea { get; set; }
		}
	}
}
