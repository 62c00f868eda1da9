/*
 * Builds a relative URL for a dynamically generated image from subclass query arguments plus the
 * generator type and size. It hashes that URL into an id and turns the id into a .png file name
 * inside the cache directory given at construction. Subclasses produce the image through
 * GenerateImage and can add query arguments or change the file name. Because the id comes from the
 * URL, changing any argument changes the string that is hashed.
 */
using Fit.Base.Utils;
using System;
using System.Collections.Generic;
using System.Web;
using System.Collections.Specialized;
using System.IO;
using System.Threading.Tasks;

namespace Fit.ZenmeNix.Application.OrderCreator;
public abstract class AsyncImageGenerator
{
	private DirectoryInfo cacheDirectory;

	public class ImageArgs
	{
		int width;
		int height;
		public ImageArgs(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		public int Height { get => height; }
		public int Width { get => width; }
	}

	protected AsyncImageGenerator(DirectoryInfo directory)
	{
		this.cacheDirectory = directory;
	}

	public string GetImageId(ImageArgs args)
	{
		return StringUtils.Hash(this.GetUrl(args)).ToString();
	}

	public string GetKey()
	{
		// A fixed 1x1 size gives a key that depends only on the generator type and its query
		// arguments, not on any requested size.
		return this.GetImageId(new ImageArgs(1, 1));
	}

	public string GetUrl(ImageArgs args)
	{
		NameValueCollection query = HttpUtility.ParseQueryString(string.Empty);

		foreach (var arg in GetQueryArgs())
		{
			query[arg.Key] = arg.Value;
		}

		// These three keys are set after the subclass arguments, so they overwrite any subclass
		// entries with the same names.
		query["generatorType"] = this.GetType().Name;
		query["width"] = args.Width.ToString();
		query["height"] = args.Height.ToString();

		UriBuilder uriBuilder = new UriBuilder();
		uriBuilder.Scheme = null;
		uriBuilder.Host = null;
		uriBuilder.Path = "/api/files/GetDynamicImage";
		uriBuilder.Query = query.ToString();

		return uriBuilder.ToString();
	}

	public abstract Task GenerateImage(ImageArgs args);

	public FileInfo GetFile(ImageArgs args)
	{
		var fileName = this.GetFileName(args);
		return this.cacheDirectory.GetChildFile(fileName);
	}

	protected virtual string GetFileName(ImageArgs args)
	{
		// The hashed id gets a .png extension, so an id of 12345 becomes 12345.png.
		return Path.ChangeExtension(GetImageId(args), ".png");
	}

	protected virtual IDictionary<string, string> GetQueryArgs()
	{
		return new Dictionary<string, string>();
	}
}
