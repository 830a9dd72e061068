/*
 * Tells the two installer kinds apart: ExeFile and MsiFile.
 */
namespace com.cyvilix.xc.api.client 
{
				public enum InstallFileType 
				{
								ExeFile,
								MsiFile
				};
}
