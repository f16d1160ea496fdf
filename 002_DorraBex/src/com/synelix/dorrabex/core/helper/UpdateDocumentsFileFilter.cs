/*
 * Accepts a file only when its lower-cased name ends with "bmp" or "pdf", returning true at the
 * first matching extension.
 */
namespace com.synelix.dorrabex.core.helper
{
	using File				= Java.IO.File;
	using IFileFilter		= Java.IO.IFileFilter;

	public class UpdateDocumentsFileFilter : Java.Lang.Object, IFileFilter
	{
		/* 
		 * Internals
		 */
		private readonly string[] _acceptedFileExtensions = { "bmp", "pdf" };

		public bool Accept(File file)
		{
			foreach (string extension in _acceptedFileExtensions)
			{
				if (file.Name.ToLower().EndsWith(extension))
				{
					return true;
				}
			}
			return false;
		}
	}
}
