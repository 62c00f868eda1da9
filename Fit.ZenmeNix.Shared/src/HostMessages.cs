/*
 * Groups plain data classes for dialogs, key and text input, opening a directory and quitting.
 * Each dialog class nests its own Response class holding the chosen path. The other classes have
 * no nested Response.
 */
namespace Fit.ZenmeNix.Shared
{
	public static class HostMessages
	{

		public class SelectDirectory
		{
			public class Response
			{
				public string SelectedDirectory { get; set; }
			}

			public string Description { get; set; }
			public string InitialDirectory { get; set; }
			public bool ShowNewFolderButton { get; set; }
		}

		public class SelectFileToOpen
		{
			public class Response
			{
				public string FilePath { get; set; }
			}

			public string DefaultExt { get; set; }
			public string FileName { get; set; }
			public string Filter { get; set; }
			public string InitialDirectory { get; set; }
			public string Title { get; set; }
		}

		/// <summary>
		/// Has the same properties as SelectFileToOpen but is a separate type with its own
		/// Response.
		/// </summary>
		public class SelectFileToSave
		{
			public class Response
			{
				public string FilePath { get; set; }
			}

			public string DefaultExt { get; set; }
			public string FileName { get; set; }
			public string Filter { get; set; }
			public string InitialDirectory { get; set; }
			public string Title { get; set; }
		}

		public class SendKey
		{

			/// <summary>
			/// Unlike the dialog options, the key code is set only here.
			/// </summary>
			public SendKey( string keyCode )
			{
				KeyCode = keyCode;
			}

			public string KeyCode { get; private set; }

		}

		public class SendText
		{

			public SendText( string text )
			{
				Text = text;
			}

			public string Text { get; private set; }

		}

		public class OpenDirectory
		{
			public string DirectoryPath { get; set; }
		}

		/// <summary>
		/// Has no members, so the type alone carries the message.
		/// </summary>
		public class QuitApplication
		{

		}

	}
}
